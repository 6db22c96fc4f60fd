/*
 * Builds a robot from a RobotGraph by spawning module prefabs breadth-first from the root,
 * snapping each child onto its parent's connection site and rejecting any child that sits too low
 * or overlaps existing colliders, then drives the accepted modules' joints. AddRobotPart fills two
 * maps in step: name to module, and insertion index to name, so the i-th continuous action from
 * ML-Agents reaches the i-th module added. Each CollectObservations call computes fitness from the
 * root, sets it as the reward and requests the next decision. When dummy controllers are enabled,
 * FixedUpdate also drives every module's joint from its own controller. DestroyRobot tears down
 * the spawned hierarchy before another Create.
 */
using System;
using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace EvolvingModularRobots
{
    
    public class ModularRobot : TreeBasedAnimat
    {

        /// <summary>
        /// Keys come from createdRobotParts.Count just before each insert, so the n-th part added
        /// gets key n, with the root at 0. OnActionReceived and GetCreatedRobotComponents read this
        /// map in key order.
        /// </summary>
        private Dictionary<int, string> indexToModuleNameDictionary = new Dictionary<int, string>();
        private Dictionary<string, Module> createdRobotParts = new Dictionary<string, Module>();
        
        
        /// <summary>
        /// During Create, a candidate module whose collider box centre lies below this world height
        /// is destroyed, as is one that overlaps another collider.
        /// </summary>
        [Header("General settings")]
        [Tooltip("If a module is created below this height, it will be removed. Default value = 0.6f")]
        [SerializeField]
        private float minimumModuleHeight = 0.6f;

        /// <summary>
        /// World position of the root module, one unit above the origin that GetFitness measures
        /// from.
        /// </summary>
        private Vector3 initialModulePosition = new Vector3(0,1,0);

        [SerializeField] 
        private Gradient controllerColorGradient;
        private EnvironmentParameters resetParameters;
        /// <summary>
        /// Position, scale and rotation of each collider box checked in Create, recorded only when
        /// debugMode is Full.
        /// </summary>
        private List<(Vector3, Vector3, Quaternion)> collisionCubes = new List<(Vector3, Vector3, Quaternion)>();
            
        public Dictionary<string, Module> CreatedRobotParts => createdRobotParts;
        public void Awake()
        {
            // LazyInitialize runs the ML-Agents agent setup, which calls Initialize and so caches
            // the environment parameters, before the singleton check may destroy this object.
            LazyInitialize();

            CheckModularRobotExistence();
        }



        /// <summary>
        /// Runs each physics step. When dummy controllers are on, each module whose first child has
        /// a ConfigurableJoint is swung about X by its controller's output at the current time
        /// times 90 degrees; an output of 0.5 gives a 45 degree target. Create adds a controller
        /// under each part's name, so the lookup by key finds one.
        /// </summary>
        private void FixedUpdate()
        {
            if (createDummyControllers)
            {
                foreach (KeyValuePair<string,Module> pair in createdRobotParts)
                {
                    string key = pair.Key;
                    
                    ConfigurableJoint j = null;
                    pair.Value.transform.GetChild(0).TryGetComponent<ConfigurableJoint>(out j);
                    if (j != null)
                    {

                        float action = dummyControllers[key].Update(Time.time) * 90f;

                        j.targetRotation = Quaternion.Euler(new Vector3(action, 0, 0));
                    }
                }
            }
        }
        

        /// <summary>
        /// Continuous action i drives the module added i-th. The action times 90 becomes the
        /// joint's target angle about X, and the action rescaled from [-1,1] to [0,1] picks the
        /// controller colour. For example, an action of -0.5 gives -45 degrees and gradient point
        /// 0.25.
        /// </summary>
        public override void OnActionReceived(ActionBuffers vectorAction)
        { 
            base.OnActionReceived(vectorAction);

            for (int i = 0; i < vectorAction.ContinuousActions.Length; i++)
            {
                float action = vectorAction.ContinuousActions[i];
                
                // Actions beyond the number of created parts are ignored.
                if (createdRobotParts.Count <= i)
                {
                    break;
                }

                string moduleName = indexToModuleNameDictionary[i];
                Module selectedModule = createdRobotParts[moduleName];

                selectedModule.SetJointTargetRotation(new Vector3(action * 90f,0,0));
                selectedModule.SetControllerColor(controllerColorGradient.Evaluate((action * 0.5f)+0.5f));
                
            }
        }


        

        public override void OnEpisodeBegin()
        {
            
        }


        /// <summary>
        /// Fitness is -1 when no part named root has been created. SetReward replaces rather than
        /// adds to the reward, so each call reflects only the current position.
        /// </summary>
        public override void CollectObservations(VectorSensor sensor)
        {
            if (!createdRobotParts.ContainsKey("root"))
            {
                fitness = -1f;
            }
            else
            {
                fitness = GetFitness(createdRobotParts["root"].transform);
            }
            
            SetReward(fitness);

            // The observation vector holds one constant entry and carries no information about the
            // robot.
            sensor.AddObservation(0f);
            
            // Requesting a decision from inside observation collection queues the next decision,
            // so the agent keeps stepping.
            RequestDecision();
        }

        public override  void Initialize()
        {
            resetParameters = Academy.Instance.EnvironmentParameters;
        }

        /// <summary>
        /// Destroys every registered module and then every child of this transform. Unity defers
        /// Destroy to the end of the frame, so the objects still exist until then. Only
        /// createdRobotParts is cleared here; indexToModuleNameDictionary is replaced at the start
        /// of Create.
        /// </summary>
        public override void DestroyRobot()
        {
            foreach (KeyValuePair<string,Module> modulePair in createdRobotParts)
            {
                Destroy(modulePair.Value.gameObject);
            }

            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
            
            createdRobotParts.Clear();
        }

        /// <summary>
        /// Returns part names in the order they were added, root first, by walking index keys 0 to
        /// Count-1.
        /// </summary>
        public override List<string> GetCreatedRobotComponents()
        {
            List<string> componentList = new List<string>();

            for (int i = 0; i < indexToModuleNameDictionary.Count; i++)
            {
                string moduleName = indexToModuleNameDictionary[i];

                componentList.Add(moduleName);
            }
            return componentList;
        }


        /// <summary>
        /// Both Dictionary.Add calls throw on a duplicate key, so each part name may be added once.
        /// The index recorded is the part count before insertion.
        /// </summary>
        public void AddRobotPart(string partName,Module module)
        {
            indexToModuleNameDictionary.Add(createdRobotParts.Count, partName);
            createdRobotParts.Add(partName,module);
        }
         

        /// <summary>
        /// The root is spawned at initialModulePosition. Each queued node is then placed on its
        /// parent's connection site and checked for collisions; if kept, it is registered, jointed
        /// to its parent and has its own children queued. Children of a rejected or skipped node
        /// are never queued, so the whole branch disappears with it. Every node type must be a key
        /// of ComponentReferences or the indexer throws, and robotGraph must contain a node named
        /// root.
        /// </summary>
        public override void Create(Dictionary<string, Module> ComponentReferences, RobotGraph robotGraph)
        {
            indexToModuleNameDictionary = new Dictionary<int, string>();

            if (createDummyControllers)
            {
                dummyControllers = new Dictionary<string, DummyController>();
            }
            
            collisionCubes = new List<(Vector3, Vector3, Quaternion)>();
            
            Node root = robotGraph.Nodes["root"];

            if (debugMode == DebugMode.Full)
            {
                Debug.Log(root.name);
                Debug.Log(root.type);
            }

            if (ComponentReferences.ContainsKey(root.type) && debugMode == DebugMode.Full)
            {
                Debug.Log("Found root node type " + root.type);
            }

            
            
            Dictionary<string,string> parentConnections = new Dictionary<string, string>();

            // Map parents for easy spawning

            int moduleCounter;
            
            
            foreach (KeyValuePair<string, Node> pair in robotGraph.Nodes)
            {
                Node node = pair.Value;
                parentConnections.Add(node.name, node.parent);
            }
            if (debugMode == DebugMode.Full)
            {
                Debug.Log("Successful parent-child mapping");
            }
            
            // Create the root 

            moduleCounter = 1;
            
            
            // The root counts as the first module toward maximumNumberOfModulesAllowed. It is
            // parented to this transform so DestroyRobot reaches it.
            GameObject newRobotComponent = Instantiate(ComponentReferences[root.type].gameObject, initialModulePosition,Quaternion.identity,transform);
            Module robotModule = newRobotComponent.GetComponent<Module>();
            robotModule.SetModuleColor(RGBToColor(root.rgb));
            
            
            
            AddRobotPart(root.name,robotModule);

            // Moving the root and its whole hierarchy onto the robot layer makes it visible to
            // later overlap checks, which skip only layer 8.
            SetGameObjectLayerForSelfAndChildren(newRobotComponent, physicsLayerOfCreatedRobot);
            
            // For root
            robotModule.RemoveFixedJoint();
            
            if(createDummyControllers)
                dummyControllers.Add(root.name, DummyController.RandomDummyController());

            // We have added our root node. Now spawn the rest
            
            if(debugMode == DebugMode.Full)
                Debug.Log("About to make child nodes");
            
            

            Queue<Node> nodesToCreate = new Queue<Node>();

            
            foreach (Node node in FindChildrenFromGraph(root.name,robotGraph.Nodes))
            {
                nodesToCreate.Enqueue(node);
            }

            // Stops once the queue empties or the count of accepted modules reaches the cap. With
            // a cap of 50, the root plus 49 accepted children end the loop and any nodes still
            // queued are dropped. Only accepted modules raise the counter, so rejected ones do not
            // use up the cap.
            while (nodesToCreate.Count > 0 && moduleCounter < maximumNumberOfModulesAllowed)
            {
                Node node = nodesToCreate.Dequeue();

                // Check if we have created a module with the same name as the parent
                if (!createdRobotParts.ContainsKey(node.parent))
                {
                    if(debugMode == DebugMode.Full)
                        Debug.LogError("Could not find the parent of the robot part! " + node.name);
                    continue;
                }
                
                Module parent = createdRobotParts[node.parent];
                // Get the corresponding connection site (should be an empty game object) to use in transform.position and transform.rotation
                Transform toChildConnectionSite = createdRobotParts[node.parent].GetConnectionSite(int.Parse(node.connection_site));
               
                // When the parent returns no site, the node and its subtree are skipped. int.Parse
                // just above throws on a non-numeric connection_site.
                if (toChildConnectionSite == null)
                {
                    
                    Debug.LogWarning("toChildConnectionSite was null");
                    continue;
                }
                
                
                if (debugMode == DebugMode.Full)
                {
                    Debug.Log(string.Format("A node should create {0} and connect it to {1} at {2}",
                        node.type, toChildConnectionSite.name,
                        toChildConnectionSite.position));
                }


                // Find the corresponding reference to instantiate. 
                Module moduleReference = ComponentReferences[node.type];

                // The offset from the prefab's parentConnectionSite to its origin is rotated by
                // the site's rotation and added to the site's position, so the new module's own
                // parent site lands on the parent's connection site. Example: a prefab origin at
                // (0,0,0) with its parent site at (0,0,-0.5) gives offset (0,0,0.5); a site at
                // (0,1,1) with identity rotation puts the new module at (0,1,1.5).
                Vector3 newPositionOffset = moduleReference.gameObject.transform.position - moduleReference.parentConnectionSite.transform.position;
                
                
                // Define where this module should be attached to its parent
                Vector3 newToChildPosition = toChildConnectionSite.rotation * newPositionOffset + toChildConnectionSite.position;
            
                // The new module takes the connection site's rotation as its own and is parented
                // to this transform.
                GameObject newChildComponent = Instantiate(moduleReference.gameObject, newToChildPosition, toChildConnectionSite.rotation,transform);

                Module newRobotModule = newChildComponent.GetComponent<Module>();
                newRobotModule.SetModuleColor(RGBToColor(node.rgb));
                
                // Only the Y entry of euler_angles is applied, as a spin about the module's own up
                // axis.
                newChildComponent.transform.Rotate(Vector3.up, node.euler_angles[1],Space.Self);


                // On rejection the module is already destroyed and this node's children are never
                // queued.
                if (CheckWhetherNewModuleCollided(ref moduleCounter, newChildComponent, newRobotModule))
                {
                    continue;
                }
                

                AddRobotPart(node.name,newRobotModule);
                
                
                AddDummyController(node);

                // Only accepted modules get a joint, a controller and a registered name.
                AddFixedJointBetweenParentAndNewModule(parent, newRobotModule);
                
                foreach (Node child in FindChildrenFromGraph(node.name,robotGraph.Nodes))
                {
                    nodesToCreate.Enqueue(child);
                }
            }
            
            if(debugMode == DebugMode.Full)
                Debug.Log("Done Creating Robot");
        }

        /// <summary>
        /// Returns true and destroys the new module when its collider box centre is below
        /// minimumModuleHeight or the box overlaps any collider outside layer 8. Otherwise it
        /// increments moduleCounter and moves the module and its box onto the robot layer, so later
        /// candidates test against it. A module with no BoxCollider on colliderBox passes unchecked
        /// and is not counted.
        /// </summary>
        private bool CheckWhetherNewModuleCollided(ref int moduleCounter, GameObject newRobotComponent,Module moduleToCheckCollisionWith)
        {
            BoxCollider collisionCube;
            moduleToCheckCollisionWith.colliderBox.TryGetComponent<BoxCollider>(out collisionCube);
            // Check whether the new module collided with something in the environment. If so, remove it
            
            
            if (collisionCube != null)
            {
                // Builds a mask of every layer except 8: 1 << 8 is 256, and its complement clears
                // just that bit.
                int layerMask = 1 << 8;
                layerMask = ~layerMask;
                
                // OverlapBox takes half extents, so the box's local scale is used as its full
                // size. A scale of (1,0.5,1) tests a 1 by 0.5 by 1 box around the collider's
                // centre.
                Collider[] hitColliders = Physics.OverlapBox(collisionCube.transform.position, collisionCube.transform.localScale * 0.5f, collisionCube.transform.rotation, layerMask);
                
                if (debugMode == DebugMode.Full)
                {
                    collisionCubes.Add((collisionCube.transform.position,collisionCube.transform.localScale,collisionCube.transform.rotation));
                }

                if (collisionCube.transform.position.y < minimumModuleHeight || hitColliders.Length != 0)
                {
                    if(debugMode == DebugMode.Full)
                        Debug.Log("Object collided");
                    Destroy(newRobotComponent);
                    return true;
                }
                else
                {
                    moduleCounter++;

                    SetGameObjectLayerForSelfAndChildren(newRobotComponent, physicsLayerOfCreatedRobot);
                    collisionCube.gameObject.layer = physicsLayerOfCreatedRobot;

                }
            }

            return false;
        }

        /// <summary>
        /// Links the new module's attachment joint to the Rigidbody on the parent's first child,
        /// which carries the parent's body.
        /// </summary>
        private static void AddFixedJointBetweenParentAndNewModule(Module parent, Module m)
        {
            Rigidbody connectedBody = parent.transform.GetChild(0).gameObject.GetComponent<Rigidbody>();
            m.attachmentJoint.connectedBody = connectedBody;
        }
    }
}
