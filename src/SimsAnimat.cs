/*
 * Builds a robot body from a RobotGraph and drives it as an ML-Agents agent. Create instantiates
 * the root module, then walks the graph breadth-first, placing each child at its parent's
 * connection site. Parts below a minimum height are dropped, and the rest are joined to their
 * parent's rigidbody. Each accepted part gets a creation index, and continuous action i sets the
 * joint targets and controller colour of the part with index i; with dummy controllers,
 * FixedUpdate drives the joints instead. The reward is a fitness taken from the root part's
 * transform, and DestroyRobot has to empty the parts before the next Create.
 */
using EvolvingModularRobots;
using System;
using System.Collections.Generic;
using System.Drawing;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

namespace EvolvingModularRobots
{
    public class SimsAnimat : TreeBasedAnimat
    {
        public const string Path = "D:/OneDrive/2_Projects/Unity/Sims_Unity/Assets/";
        [Header("Specific for Sims evolution")]
        public bool createRandomIndividual;
        public Camera cam;
        public float timer;
        public Text genome;
        public GameObject main;
        [SerializeField] private float minimumHeight = 0.2f;
        public int frameCounter;
        public int numberOfModules = 1;
        private float speed = 4f;
        public Text text;

        /// <summary>
        /// Position, scale and rotation of each collider box checked while in Full debug mode.
        /// </summary>
        private List<(Vector3, Vector3, Quaternion)> collisionCubes = new List<(Vector3, Vector3, Quaternion)>();

        [Tooltip(
            "number of frames before waiting to simulate (necessary for physics garbage collection that can influence the random operators when resetting a scene)")]
        public int warmup = 5;

        [SerializeField] private Gradient controllerColorGradient;

        private EnvironmentParameters resetParameters;

        /// <summary>
        /// Maps a creation index to a part name. The index is the continuous action slot that moves
        /// that part, and AddRobotPart keeps it in step with createdRobotParts.
        /// </summary>
        private Dictionary<int, string> indexToModuleNameDictionary = new Dictionary<int, string>();

        /// <summary>
        /// Created parts keyed by graph node name, including "root". Only DestroyRobot empties it.
        /// </summary>
        private Dictionary<string, Module> createdRobotParts = new Dictionary<string, Module>();

        public void Awake()
        {
            LazyInitialize();

            CheckModularRobotExistence();
        }

        public override void OnActionReceived(ActionBuffers vectorAction)
        {
            base.OnActionReceived(vectorAction);

            // Actions beyond the number of created parts are ignored. For example, 8 actions with
            // 5 parts drive only indices 0 to 4.
            for (var i = 0; i < vectorAction.ContinuousActions.Length; i++)
            {
                var action = vectorAction.ContinuousActions[i];

                if (createdRobotParts.Count <= i)
                    break;

                {
                    var moduleName = indexToModuleNameDictionary[i];
                    var module = createdRobotParts[moduleName];
                    // For actions in [-1, 1], the gradient position is action * 0.5 + 0.5, so -0.5
                    // gives 0.25. The joint target is action * 90 degrees about x, so -0.5 gives
                    // -45.
                    module.SetControllerColor(controllerColorGradient.Evaluate(Mathf.Abs(action * 0.5f + 0.5f)));
                    foreach (var joint in module.joints)
                        joint.targetRotation = Quaternion.Euler(action * 90, 0f, 0f);
                }
            }
        }

        public override void Initialize()
        {
            resetParameters = Academy.Instance.EnvironmentParameters;
        }

        public override void CollectObservations(VectorSensor sensor)
        {
            // Without a root part, the fitness is -1. The reward is set on each observation call,
            // and the only observation is the constant 0.
            if (!createdRobotParts.ContainsKey("root"))
            {
                fitness = -1;
            }
            else
            {
                fitness = GetFitness(createdRobotParts["root"].transform);
            }

            SetReward(fitness);

            sensor.AddObservation(0f);
            RequestDecision();
        }

        public void AddRobotPart( string partName, Module module)
        {
            // The new part's index is the part count before adding, so indices run 0, 1, 2 in
            // creation order. A repeated name makes Dictionary.Add throw.
            indexToModuleNameDictionary.Add(createdRobotParts.Count, partName);
            createdRobotParts.Add(partName, module);
        }

        private bool CheckWhetherNewModuleCollided(ref int moduleCounter, GameObject newRobotComponent, Module m, Module parentModule)
        {
            m.colliderBox.TryGetComponent<BoxCollider>(out var collider);

            if (collider != null)
            {
                // Mask of every layer except layer 8, which OverlapBox then ignores.
                int layerMask = 1 << 8;
                layerMask = ~layerMask;

                // The box's local scale is taken as its full size, so half of it gives the half
                // extents.
                Collider[] hitColliders = Physics.OverlapBox(collider.transform.position, collider.transform.localScale * 0.5f, collider.transform.rotation, layerMask);

                if (debugMode == DebugMode.Full)
                    collisionCubes.Add((collider.transform.position, collider.transform.localScale, collider.transform.rotation));

                // Check that the body part is not below the ground plane, otherwise destroy it.
                if (collider.transform.position.y < minimumHeight)
                {
                    if(debugMode == DebugMode.Full)
                    {
                        Debug.Log("Object was below minimum height");
                    }
                    // A part whose collider centre is below minimumHeight is destroyed and
                    // reported as collided; for example, a y of 0.15 against 0.2. This is the only
                    // case that returns true.
                    Destroy(newRobotComponent);
                    return true;
                }

                // Overlaps do not reject the part. When nothing overlaps, its whole hierarchy
                // moves to the robot layer here.
                if (hitColliders.Length != 0)
                {
                    foreach (var col in hitColliders)
                    {
                        if (col.transform == parentModule.colliderBox.transform ||
                            col.transform == parentModule.transform.GetChild(0))
                        {
                            if (debugMode == DebugMode.Full)
                            {
                                Debug.Log("Collided with parent, which is allowed");
                            }
                        }
                    }
                }
                else
                {
                    // Create counts the part once it is registered, so the counter is not raised here.
                    SetGameObjectLayerForSelfAndChildren(newRobotComponent, physicsLayerOfCreatedRobot);
                }
                
                // The collider box itself goes to the robot layer in either case.
                collider.gameObject.layer = physicsLayerOfCreatedRobot;
            }

            return false;
        }

        /// <summary>
        /// Gets the names of the robot components
        /// </summary>
        /// <returns></returns>
        public override List<string> GetCreatedRobotComponents()
        {
            var componentList = new List<string>();
            // Names are read in index order, so they match the continuous action slots.
            for (var i = 0; i < indexToModuleNameDictionary.Count; i++)
            {
                var moduleName = indexToModuleNameDictionary[i];

                componentList.Add(moduleName);
            }

            return componentList;
        }

        public override void Create(Dictionary<string, Module> ComponentReferences, RobotGraph robotGraph)
        {
            // The index map starts empty, but createdRobotParts is not reset here, so DestroyRobot
            // has to run first for indices to start at 0.
            indexToModuleNameDictionary = new Dictionary<int, string>();

            if (createDummyControllers)
                dummyControllers = new Dictionary<string, DummyController>();

            var node = robotGraph.Nodes["root"];

            if (debugMode == DebugMode.Full)
            {
                Debug.Log(node.name);
                Debug.Log(node.type);
            }

            if (ComponentReferences.ContainsKey(node.type) && debugMode == DebugMode.Full)
                Debug.Log("Found root node type " + node.type);

            // Set node to parent relations:
            var nodeParentRelations = new Dictionary<string, string>();
            foreach (var (_, connectionNode) in robotGraph.Nodes)
                nodeParentRelations.Add(connectionNode.name, connectionNode.parent);

            // Instantiate the main (root) body.
            var startPosition = new Vector3(0, 1.5f, 0);
            // The root is spawned at (0, 1.5, 0) under this agent, so DestroyRobot's child sweep
            // also removes it. Its own joint is removed because it has no parent to attach to.
            var newRobotComponent = Instantiate(ComponentReferences[node.type].gameObject, startPosition,
                Quaternion.identity, transform);
            var newModuleAsComponent = newRobotComponent.GetComponent<Module>();
            newModuleAsComponent.SetModuleColor(RGBToColor(node.rgb));
            newModuleAsComponent.RemoveConfigurableJoint();
            AddRobotPart(node.name, newModuleAsComponent);
            SetGameObjectLayerForSelfAndChildren(newRobotComponent, physicsLayerOfCreatedRobot);
            if (createDummyControllers)
                dummyControllers.Add(node.name, DummyController.RandomDummyController());

            // The number of components in the createdRobot.
            var moduleCounter = 1;

            // Breadth-first order. A node's children are queued only after the node itself is
            // accepted, so a rejected part's whole subtree is dropped.
            var nodesToProcess = new Queue<Node>();
            foreach (var childNode in FindChildrenFromGraph(node.name, robotGraph.Nodes))
                nodesToProcess.Enqueue(childNode);

            if (debugMode == DebugMode.Full)
            {
                Debug.Log($"Processing {nodesToProcess.Count} nodes");
            }

            // The root counts as one module, so with maximumNumberOfModulesAllowed at 4, at most
            // three children are added and any nodes still queued are discarded.
            while (nodesToProcess.Count > 0 && moduleCounter < maximumNumberOfModulesAllowed)
            {
                var robotComponent = nodesToProcess.Dequeue();

                if (!createdRobotParts.ContainsKey(robotComponent.parent))
                {
                    if (debugMode == DebugMode.Full)
                    {
                        Debug.LogError($"Could not find the parent of the robot part!");
                    }

                    continue;
                }

                var parentModule = createdRobotParts[robotComponent.parent];
                // Calculate the new rotation of the childModule by including the parent module rotation + the child rotation.
                var modifiedRotation = parentModule.transform.rotation.eulerAngles;
                // Euler angles add componentwise. For example, a parent at (0, 90, 0) and a node
                // angle of (0, 0, 45) give (0, 90, 45).
                modifiedRotation += new Vector3(robotComponent.euler_angles[0], robotComponent.euler_angles[1], robotComponent.euler_angles[2]);

                var prefab = ComponentReferences[robotComponent.type];
                // Offset from the prefab's own connection site to its origin, used to place the
                // child relative to the parent's site.
                var offsetFromConnectionSite = prefab.gameObject.transform.position - prefab.parentConnectionSite.transform.position;
                var parentScale = parentModule.transform.localScale;
                var scale = new Vector3(robotComponent.scale[0], robotComponent.scale[1], robotComponent.scale[2]);

                // Create the new body part, rotate it and apply the correct scale.
                var reference = Instantiate(prefab.gameObject, transform);
                reference.transform.localScale = scale;


                // The parent's first child serves as its connection site, and
                // ConnectRevoluteJointBetweenParentAndChild takes the Rigidbody from that same
                // child.
                var parentConnectionSite = parentModule.transform.GetChild(0);

                // The child sits half the site's x scale along the site's up direction, rotated by
                // the new rotation, plus the rotated prefab offset.
                var positionOfConnectionSite =
                    parentConnectionSite.position +
                    Quaternion.Euler(modifiedRotation) * parentConnectionSite.up * (0.5f * parentConnectionSite.localScale.x) +
                    Quaternion.Euler(modifiedRotation) * offsetFromConnectionSite;

                reference.transform.SetPositionAndRotation(positionOfConnectionSite,
                    Quaternion.Euler(modifiedRotation));

                var newRobotModule = reference.GetComponent<Module>();
                newRobotModule.SetModuleColor(RGBToColor(robotComponent.rgb));

                var hasCollided = CheckWhetherNewModuleCollided(ref moduleCounter, reference, newRobotModule, parentModule);

                // Rejected parts are skipped before registration, so they get no index,
                // controller, joint or queued children.
                if (hasCollided)
                    continue;
                
                AddRobotPart(robotComponent.name, newRobotModule);
                AddDummyController(robotComponent);

                // Connect the new body part to the parent through the revolute joint and specify the anchors.
                ConnectRevoluteJointBetweenParentAndChild(parentModule, newRobotModule);

                foreach (var grandChild in FindChildrenFromGraph(robotComponent.name, robotGraph.Nodes))
                    nodesToProcess.Enqueue(grandChild);

                moduleCounter++;
            }

            // Moves the whole agent hierarchy, including each accepted part, to the robot layer.
            SetGameObjectLayerForSelfAndChildren(gameObject, physicsLayerOfCreatedRobot);
        }

        private static void ConnectRevoluteJointBetweenParentAndChild(Module parent, Module m)
        {
            // Retrieve the connected body of the parent module
            var parentConnectedBody = parent.transform.GetChild(0).gameObject.GetComponent<Rigidbody>();

            // If the parent's first child has no Rigidbody, GetComponent gives null, and Unity
            // then anchors the joint to the world.
            m.attachmentJoint.connectedBody = parentConnectedBody;
        }

        /// <summary>
        /// Random sine controllers drive every joint of each part on each physics step.
        /// </summary>
        private void FixedUpdate()
        {
            if (createDummyControllers)
            {
                foreach (var (moduleName, module) in createdRobotParts)
                {
                    // A dummy controller must exist for each created part. Its output is scaled to
                    // degrees, so 0.5 gives a 45-degree target about x.
                    var action = dummyControllers[moduleName].Update(Time.time) * 90f;
                    foreach (var joint in module.joints)
                        joint.targetRotation = Quaternion.Euler(action, 0f, 0f);
                }
            }
        }

        public override void DestroyRobot()
        {
            foreach (var module in createdRobotParts)
            {
                // Tracked parts are destroyed first, then each remaining child of the agent.
                // Destroy takes effect at the end of the frame, so the objects still exist until
                // then.
                Destroy(module.Value.gameObject);
            }

            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }

            // The index map is left as is until the next Create replaces it.
            createdRobotParts.Clear();
        }
    }
}
