using System.Collections.Generic;
using UnityEngine;


namespace EvolvingModularRobots.Recording
{
    /// <summary>
    /// Records every transform under each part of modularRobot.CreatedRobotParts, keyed first by
    /// part key and then by transform name.
    /// </summary>
    public class IndividualRecorder : MonoBehaviour
    {
        [System.Serializable]
        public struct PositionAndRotation
        {
            public float posx;
            public float posy;
            public float posz;
            public float rotx;
            public float roty;
            public float rotz;
            public float time;
        }

        [SerializeField]
        private Transform parent;

        /// <summary>
        /// Modular Robot currently simulated.
        /// </summary>
        [SerializeField]
        private ModularRobot modularRobot;

        /// <summary>
        /// A dictionary containing a dictionary of the name of a modular robot part containing the list of its position and rotation.
        /// So it is a recording of the movement of a whole modular robot creature.
        /// </summary>
        [SerializeField]
        private Dictionary<string, Dictionary<string, List<PositionAndRotation>>> recordedSequence;

        /// <summary>
        /// Create a PositionAndRotation.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="euler"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public PositionAndRotation SetPositionAndRotation(Vector3 position, Vector3 euler, float time)
        {
            PositionAndRotation pr;
            pr.posx = position.x;
            pr.posy = position.y;
            pr.posz = position.z;

            pr.rotx = euler.x;
            pr.roty = euler.y;
            pr.rotz = euler.z;

            pr.time = time;
            return pr;
        }

        /// <summary>
        /// Initialize the recordedSequence.
        /// </summary>
        public void Start()
        {
            // Record must not run before Start, because recordedSequence is only created here.
            recordedSequence = new Dictionary<string, Dictionary<string, List<PositionAndRotation>>>();
        }

        /// <summary>
        /// Record the position and rotation of all robot parts for the current simulation.
        /// </summary>
        /// <param name="time"></param>
        public void Record(float time)
        {
            // Breadth-first search starting at each part. The queue is always empty when the inner
            // loop ends, so it is reused across parts.
            Queue<Transform> searchQueue = new Queue<Transform>();
            foreach(var kp in modularRobot.CreatedRobotParts)
            {
                searchQueue.Enqueue(modularRobot.CreatedRobotParts[kp.Key].transform);
                while (searchQueue.Count > 0)
                {

                    Transform p = searchQueue.Dequeue();
                    foreach (Transform child in p)
                    {
                        searchQueue.Enqueue(child);
                    }

                    // The part's own transform is recorded too. Transforms are keyed by name, so
                    // same-named descendants share one list and their samples interleave.
                    AddPositionAndRotationToTimelineFor(time, kp, p);
                }
            }
        }

        /// <summary>
        /// Creates the outer and inner entries the first time a key is seen, then appends one
        /// sample. Repeated calls keep samples in call order.
        /// </summary>
        private void AddPositionAndRotationToTimelineFor(float time, KeyValuePair<string, Module> kp, Transform p)
        {
            if (recordedSequence.ContainsKey(kp.Key))
            {
                if (recordedSequence[kp.Key].ContainsKey(p.name))
                {
                    recordedSequence[kp.Key][p.name].Add(SetPositionAndRotation(p.position, p.rotation.eulerAngles, time));
                }
                else
                {
                    recordedSequence[kp.Key].Add(p.name, new List<PositionAndRotation>());
                    recordedSequence[kp.Key][p.name].Add(SetPositionAndRotation(p.position, p.rotation.eulerAngles, time));
                }
            }
            else
            {
                recordedSequence.Add(kp.Key, new Dictionary<string, List<PositionAndRotation>>());
                recordedSequence[kp.Key].Add(p.name, new List<PositionAndRotation>());
                recordedSequence[kp.Key][p.name].Add(SetPositionAndRotation(p.position, p.rotation.eulerAngles, time));
            }
        }
    }
}
