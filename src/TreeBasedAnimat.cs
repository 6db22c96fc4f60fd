/*
 * Base for ML-Agents agents that build a robot from a RobotGraph. Subclasses supply Create,
 * DestroyRobot, the component list and Initialize, while this class holds the settings they share.
 * It keeps a single live instance in a static field and scores the robot by where the root's first
 * child has moved relative to the world origin. It also offers helpers for finding a node's
 * children, setting layers over a whole hierarchy and giving each node a random sine-wave
 * controller.
 */
using System.Collections.Generic;
using EvolvingModularRobots.Recording;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using UnityEngine;

namespace EvolvingModularRobots
{
    public abstract class TreeBasedAnimat : Agent
    {
        [Header("Animat Settings")]
        [Tooltip("Components or modules to use for constructing the robot")]
        [SerializeField] 
        private List<GameObject> componentPrefabsToUse = new List<GameObject>();

        /// <summary>
        /// Create stops adding modules once this many, root included, have been accepted.
        /// </summary>
        [Tooltip("Should correspond with maximum number of modules allowed in python")]
        [SerializeField] 
        protected int maximumNumberOfModulesAllowed = 50;
        
        
        [Header("Physics layer options")]
        [Tooltip("The physics layer that the robot will be created on (Make sure that the layer exists)")]
        [SerializeField] 
        protected int physicsLayerOfCreatedRobot = 6;

        [Tooltip("The physics layer of robot components that are being added. (Make sure that the layer exists)")]
        [SerializeField] 
        protected int physicsLayerOfModulesThatAreBeingAdded = 8;
        
        [Tooltip("Prints log statements")]
        [SerializeField]
        protected DebugMode debugMode;

        
        [Tooltip("Only supports two types now")]
        [SerializeField]
        protected DefaultFitnessFunction fitnessFunction;

        [Tooltip("To make the individuals move with random sine wave controllers")]
        [SerializeField] 
        protected bool createDummyControllers;
        /// <summary>
        /// Keyed by node name. Create allocates it only when createDummyControllers is set, and
        /// AddDummyController fills it.
        /// </summary>
        protected Dictionary<string, DummyController> dummyControllers;

        [SerializeField] 
        protected float fitness;

        
        private Recording.Recording recording = new Recording.Recording();
        /// <summary>
        /// The first agent to run CheckModularRobotExistence.
        /// </summary>
        public static TreeBasedAnimat instance;


        protected enum DefaultFitnessFunction
        {
            Distance,
            Forward
        }
        public abstract override void Initialize();
        public abstract void DestroyRobot();
        public abstract void Create(Dictionary<string, Module> ComponentReferences,RobotGraph robotGraph);
        public abstract List<string> GetCreatedRobotComponents();

        public static TreeBasedAnimat Instance => instance;

        public List<GameObject> ComponentPrefabsToUse => componentPrefabsToUse;

        [SerializeField]
        public bool CreateDummyControllers
        {
            get => createDummyControllers;
            set => createDummyControllers = value;
        }

        public float Fitness => fitness;

        /// <summary>
        /// Keeps the first agent as the instance; any later one is deactivated and destroyed.
        /// DontDestroyOnLoad keeps the object across scene loads.
        /// </summary>
        public void CheckModularRobotExistence()
        {
            if (instance != null && instance != this)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
            else if (instance == null)
            {
                instance = this;
            }

            DontDestroyOnLoad(gameObject);
        }

        public override void Heuristic(in ActionBuffers actionsOut)
        {

        }

        /// <summary>
        /// Scans all nodes on every call, so building a robot of n nodes costs on the order of n
        /// squared comparisons. Root's parent is empty text, so asking for the children of ""
        /// returns root.
        /// </summary>
        protected List<Node> FindChildrenFromGraph(string parentName, Dictionary<string,Node> nodes)
        {
            List<Node> children = new List<Node>();

            foreach (KeyValuePair<string,Node> pair in nodes)
            {
                if (pair.Value.parent == parentName)
                {
                    children.Add(pair.Value);
                }
            }
            return children;
        }
        
        /// <summary>
        /// Breadth-first walk that sets the layer on g and every descendant, not just its direct
        /// children.
        /// </summary>
        protected void SetGameObjectLayerForSelfAndChildren(GameObject g, int layer)
        {
            Queue<Transform> q = new Queue<Transform>();
            q.Enqueue(g.transform);
            
            while (q.Count > 0)
            {
                Transform current = q.Dequeue();
                current.gameObject.layer = layer;
                foreach (Transform childCube in current)
                {
                    q.Enqueue(childCube);
                }
            }
        }

        public void Record()
        {
            recording.Record(gameObject,Time.fixedTime);
        }
        
        public override void OnActionReceived(ActionBuffers actions)
        {

        }
        
        /// <summary>
        /// Measured on the root's first child: at (3,0,4), Distance gives 5 and Forward gives 4.
        /// The result is also stored in fitness.
        /// </summary>
        public virtual float GetFitness(Transform rootTransform)
        {
            

            if (fitnessFunction == DefaultFitnessFunction.Distance)
            {
                fitness = Vector3.Distance(Vector3.zero, rootTransform.GetChild(0).position);
            }
            else if(fitnessFunction == DefaultFitnessFunction.Forward)
            {
                fitness = rootTransform.GetChild(0).position.z;
            }
            return fitness;
        }

        /// <summary>
        /// Needs at least three entries; alpha is 1.
        /// </summary>
        protected Color RGBToColor(float [] rgb)
        {
            return new Color(rgb[0],rgb[1],rgb[2]);
        }

        /// <summary>
        /// Dictionary.Add throws if a controller for this name already exists.
        /// </summary>
        protected void AddDummyController(Node node)
        {
            if (createDummyControllers)
            {
                if (debugMode == DebugMode.Full)
                {
                    Debug.Log("Should add a new dummy controller");
                }

                dummyControllers.Add(node.name,DummyController.RandomDummyController());
            }
        }

        internal void SetDebugMode(DebugMode debugMode)
        {
            this.debugMode = debugMode;
        }
    }

}
