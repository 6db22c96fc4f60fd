// Stand-in for ML-Agents' Academy, Agent and DecisionRequester (no trainer here): the host plays
// the Python trainer, resetting the environment and handing each step its continuous actions.
using System;
using System.Collections.Generic;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace Unity.MLAgents
{
    public sealed class EnvironmentParameters
    {
    }

    public class Academy
    {
        private static Academy instance;
        private readonly List<Agent> agents = new List<Agent>();
        private int stepCount;

        public static Academy Instance => instance ??= new Academy();

        public event Action OnEnvironmentReset;

        public event Action<int> AgentPreStep;

        public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

        /// <summary>
        /// The trainer's continuous actions, handed to every agent that asks for a decision.
        /// </summary>
        public float[] ContinuousActions { get; set; } = new float[0];

        /// <summary>
        /// The reward that the last agent to decide set, as the trainer receives it.
        /// </summary>
        public float LastReward { get; private set; }

        internal void Register(Agent agent)
        {
            agents.Add(agent);
        }

        /// <summary>
        /// The trainer's reset.
        /// </summary>
        public void EnvironmentReset()
        {
            OnEnvironmentReset?.Invoke();
        }

        internal static void StepIfInitialized()
        {
            instance?.EnvironmentStep();
        }

        /// <summary>
        /// AgentPreStep, then every live agent that asked for a decision collects its observations
        /// and receives the actions.
        /// </summary>
        private void EnvironmentStep()
        {
            AgentPreStep?.Invoke(stepCount);
            agents.RemoveAll(a => a == null);
            foreach (Agent agent in agents.ToArray())
            {
                if (agent.gameObject.activeInHierarchy && (agent.decisionRequested || agent.GetComponent<DecisionRequester>() != null))
                {
                    agent.decisionRequested = false;
                    agent.CollectObservations(new VectorSensor());
                    LastReward = agent.reward;
                    agent.OnActionReceived(new ActionBuffers((float[])ContinuousActions.Clone()));
                }
            }
            stepCount++;
        }
    }

    public class Agent : MonoBehaviour
    {
        private bool initialized;
        internal bool decisionRequested;
        internal float reward;

        /// <summary>
        /// Registers the agent with the Academy once and calls Initialize.
        /// </summary>
        public void LazyInitialize()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            Academy.Instance.Register(this);
            Initialize();
        }

        public virtual void Initialize()
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(ActionBuffers actions)
        {
        }

        public virtual void Heuristic(in ActionBuffers actionsOut)
        {
        }

        public void SetReward(float reward)
        {
            this.reward = reward;
        }

        public void RequestDecision()
        {
            decisionRequested = true;
        }
    }

    /// <summary>
    /// Asks for a decision for the agent on its object every step.
    /// </summary>
    public class DecisionRequester : MonoBehaviour
    {
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSegment<T>
    {
        public ActionSegment(T[] array)
        {
            Array = array;
        }

        public T[] Array { get; }

        public int Length => Array.Length;

        public T this[int index]
        {
            get => Array[index];
            set => Array[index] = value;
        }
    }

    public readonly struct ActionBuffers
    {
        public ActionBuffers(float[] continuousActions)
        {
            ContinuousActions = new ActionSegment<float>(continuousActions);
        }

        public ActionSegment<float> ContinuousActions { get; }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        private readonly List<float> observations = new List<float>();

        public void AddObservation(float observation)
        {
            observations.Add(observation);
        }
    }
}
