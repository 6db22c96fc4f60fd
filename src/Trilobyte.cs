/*
 * Agent that hands body building and actuation to a Paleobot created from a prefab. Create uses
 * the graph only for its node names, which become the reported component list, and for its node
 * count, which sets the number of segments. Each observation call sets the reward from the
 * Paleobot head's fitness, or -1 when no Paleobot exists. Each action either runs the Paleobot's
 * manual actuation under dummy controllers or passes it the raw continuous action array.
 */
using System;
using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace EvolvingModularRobots
{
    /// <summary>
    /// Unity adds a DecisionRequester automatically when this component is added.
    /// </summary>
    [RequireComponent(typeof(DecisionRequester))]
    public class Trilobyte : TreeBasedAnimat
    {
        [SerializeField] private GameObject paleobotPrefab;

        /// <summary>
        /// A list of all the names of created components.
        /// </summary>
        private List<string> createdComponents;

        [SerializeField] private Paleobot paleobot;

        private int numberOfSegmentsGenerated;
        private EnvironmentParameters resetParameters;

        private void Awake()
        {
            LazyInitialize();

            CheckModularRobotExistence();
        }

        public override void CollectObservations(VectorSensor sensor)
        {
            if (paleobot != null)
            {
                paleobot.GetSensorInput();
                var fitness = GetFitness(paleobot.Head);
                SetReward(fitness);
            } else
            {
                SetReward(-1f);
            }

            sensor.AddObservation(0f);
            RequestDecision();
        }

        public override void OnActionReceived(ActionBuffers actions)
        {
            base.OnActionReceived(actions);

            if (paleobot != null)
            {
                if (createDummyControllers)
                    paleobot.ManualActuation();
                else
                    paleobot.Actuation(actions.ContinuousActions.Array);
            }
        }


        public override void DestroyRobot()
        {
            // Once Destroy takes effect, Unity's null comparison treats paleobot as null, so
            // observations fall back to the -1 reward.
            if(paleobot != null)
                Destroy(paleobot.gameObject);
        }

        public override List<string> GetCreatedRobotComponents()
        {
            // Null until Create has run.
            return createdComponents;
        }

        public override void Initialize()
        {
            resetParameters = Academy.Instance.EnvironmentParameters;
        }

        public override void Create(Dictionary<string, Module> ComponentReferences, RobotGraph robotGraph)
        {
            if(robotGraph == null)
            {
                // Without a graph, one is built from the component references alone.
                robotGraph = new RobotGraph(ComponentReferences);
            }
            paleobot = Instantiate(paleobotPrefab, transform).GetComponent<Paleobot>();

            createdComponents = new List<string>();

            foreach (var (moduleName, _) in robotGraph.Nodes)
            {
                createdComponents.Add(moduleName);
            }

            if (debugMode == DebugMode.Full)
                Debug.Log($"Received a graph with {robotGraph.Nodes.Count} nodes");

            // One segment per graph node, so a five-node graph gives five segments.
            paleobot.NumberOfSegments = robotGraph.Nodes.Count;
            paleobot.Create();
        }
    }
}
