/*
 * Holds a robot description as nodes keyed by name. Each node names its parent, the connection
 * site on that parent, a module type, and its rotation, scale and colour. A graph comes either
 * from a JSON blueprint or from a random tree over the given module prefabs, and the static events
 * tell listeners which way construction ended. ModularRobot.Create reads Nodes, starting from the
 * node named root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace EvolvingModularRobots
{
    [Serializable]
    public class Node
    {
         [SerializeField]
        public string name;
        
        [SerializeField]
        public string parent;

        /// <summary>
        /// Index of the connection site on the parent, kept as text and parsed with int.Parse when
        /// the robot is built.
        /// </summary>
        [SerializeField]
        public string connection_site;

        [SerializeField]
        public string type;

        /// <summary>
        /// ModularRobot uses only the entry at index 1, the yaw, when the module is placed.
        /// </summary>
        [SerializeField]
        public float[] euler_angles;

        [SerializeField]
        public float[] scale;

        /// <summary>
        /// Colour as red, green and blue floats; RGBToColor reads the first three entries.
        /// </summary>
        [SerializeField]
        public float[] rgb;

        public Node(string name, string parent, string connection_site, string type, float[] eulerAngle=null, float[] scale=null,float[] rgb = null)
        {
            this.name = name;
            this.parent = parent;
            this.connection_site = connection_site;
            this.type = type;
            this.euler_angles = eulerAngle;
            this.scale = scale;
            this.rgb = rgb;
        }

        

    }


    /// <summary>
    /// The shape JsonUtility fills: a top-level nodes array.
    /// </summary>
    public class Blueprint
    {
        public List<Node> nodes;

        
    }

    
    [Serializable]
    public class RobotGraph
    {
        /// <summary>
        /// Yaw choices, in degrees, for random nodes.
        /// </summary>
        private List<float> defaultConnectionOptions;

        /// <summary>
        /// Connection site indices offered to random nodes, as text so int.Parse accepts them.
        /// </summary>
        private List<string> defaultConnectionSites;


        private Dictionary<string, Node> nodes;

        public static event Action<RobotGraph> OnSuccessGraphGeneration;
        public static event Action OnFailedGraphGeneration;

        public Dictionary<string, Node> Nodes => nodes;

        public Blueprint InterpretJsonBlueprint(string graph)
        {
            return JsonUtility.FromJson<Blueprint>(graph);
        }

        /// <summary>
        /// Parses a {"nodes":[...]} JSON blueprint; text that is not JSON raises OnFailedGraphGeneration
        /// instead. A duplicate node name throws in Add before the
        /// success event is raised.
        /// </summary>
        public RobotGraph(Dictionary<string, Module> moduleReferencePrefabs, string graph)
        {

            defaultConnectionOptions = new List<float>()
            {
                0f,
                90f,
                180f,
                270f
            };
            
            defaultConnectionSites = new List<string>()
            {
                "0",
                "1",
                "2",
            };
        
            
            nodes = new Dictionary<string, Node>();
            

            Blueprint blueprint;
            try
            {
                blueprint = InterpretJsonBlueprint(graph);
            }
            catch (ArgumentException)
            {
                // On failure nodes stays empty and no success event follows.
                OnFailedGraphGeneration?.Invoke();
                return;
            }

            foreach (Node node in blueprint.nodes)
            {
                nodes.Add(node.name,node);
            }
            
            OnSuccessGraphGeneration?.Invoke(this);
            
            return;
        }
        
        public RobotGraph(Dictionary<string, Module> moduleReferencePrefabs)
        {

            defaultConnectionOptions = new List<float>()
            {
                0f,
                90f,
                180f,
                270f
            };
            
            defaultConnectionSites = new List<string>()
            {
                "0",
                "1",
                "2",
            };
            
            
            
            Debug.Log("Creating a random graph");
         
            
            nodes = new Dictionary<string, Node>();

            

            
            

            // Needs at least one prefab: with an empty map, Random.Range(0, 0) returns 0 and
            // ElementAt(0) throws.
            string moduleType = moduleReferencePrefabs.ElementAt(UnityEngine.Random.Range(0, moduleReferencePrefabs.Count)).Key;
            
             Node rootNode = new Node("root", "", "", moduleType, new[] { 0f, 0f, 0f }, new[] { 1f, 1f, 1f },
                 new[] { 1f, 0f, 0f });

             nodes.Add(rootNode.name, rootNode);
             
             
             
             // Integer Random.Range excludes its upper bound, so 0 to 19 extra nodes are added.
             int numberOfCreatedNodes = UnityEngine.Random.Range(0, 20) ;
             
             
            for (int i = 0; i < numberOfCreatedNodes; i++)
            {
                // Grab Random Parent

                string generatedModuleType = moduleReferencePrefabs.ElementAt(UnityEngine.Random.Range(0, moduleReferencePrefabs.Count)).Key;

                // Parents are drawn only from nodes already added, so every node reaches root and
                // the result is a tree.
                string randomParentName = nodes.ElementAt(UnityEngine.Random.Range(0, nodes.Count)).Key;

                string connectionSite = defaultConnectionSites[UnityEngine.Random.Range(0, defaultConnectionSites.Count)];

                float[] euler_angle = new[] {0f, defaultConnectionOptions[UnityEngine.Random.Range(0, defaultConnectionOptions.Count)], 0f};

                // Module types whose name contains CubePrefab get a random integer angle from -45
                // to 44 on each axis instead of a right-angle yaw.
                if (generatedModuleType.Contains("CubePrefab"))
                {
                    euler_angle = new float[] { UnityEngine.Random.Range(-45, 45), UnityEngine.Random.Range(-45, 45), UnityEngine.Random.Range(-45, 45) };
                }

                // A fresh GUID as the name keeps dictionary keys unique.
                Node newNode = new Node(Guid.NewGuid().ToString(), randomParentName, connectionSite,
                    generatedModuleType,
                    euler_angle, new[] { 1f, 1f, 1f }, new[] { 1f, 0f, 0f });

                nodes.Add(newNode.name, newNode);
            }

            
            OnSuccessGraphGeneration?.Invoke(this);
        }

        private void PrintNode(Node node)
        {
            Debug.Log("name " + node.name + ", type : " + node.type +
                      ", parent : " + node.parent + ", connection site : " + node.connection_site);
        }
    }
}
