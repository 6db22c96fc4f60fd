/*
 * Builds a snake-like chain of a head, numberOfSegments scaled body segments and a tail. Each
 * module is placed so its parent connection site meets the previous module's first connection
 * site, then jointed to the previous module's first rigid body. The modules list keeps that order,
 * with the head at index 0 and the tail last, and both actuation methods index it, so Create must
 * run first. Actuation maps five clamped inputs per body segment onto its attachment joint and
 * four inner joints. ManualActuation drives every module with phase-shifted sine waves that travel
 * along the chain.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvolvingModularRobots
{
    public class Paleobot : MonoBehaviour
    {
        [SerializeField] 
        private GameObject headPrefab;
        [SerializeField] 
        private GameObject segmentPrefab;
        [SerializeField] 
        private GameObject tailPrefab;

        
        [SerializeField] 
        private AnimationCurve ScaleCurve;

        [SerializeField]
        private Gradient colorGradient;

        [SerializeField] 
        private int numberOfSegments = 5;

        [SerializeField] 
        private float frequency = 1f;
        
        /// <summary>
        /// Peak target angle, in degrees, of each segment's attachment joint.
        /// </summary>
        [Range(0.0f,30.0f)]
        [SerializeField] 
        private float amplitude = 10.0f;
        
        /// <summary>
        /// Peak angle in degrees for joints at index 2 and above.
        /// </summary>
        [Range(0.0f,30.0f)]
        [SerializeField] 
        private float yamplitude = 10.0f;
        
        /// <summary>
        /// Peak angle in degrees for joints 0 and 1.
        /// </summary>
        [Range(0.0f,30.0f)]
        [SerializeField] 
        private float xamplitude = 10.0f;
        
        /// <summary>
        /// Phase step in radians between neighbouring modules; module j lags by j times this.
        /// </summary>
        [Range(-Mathf.PI,Mathf.PI)]
        [SerializeField] 
        private float phase = 0.2f;

        
        [Range(-1f,1f)]
        [SerializeField] 
        private float rightFreq = 1f;
        
        [Range(-1f,1f)]
        [SerializeField] 
        private float leftAmplitude = 1f;

        
        [SerializeField] 
        private List<Module> modules = new List<Module>();

        [SerializeField] 
        private GameObject head;

        private float time;

        /// <summary>
        /// Extra phase, in radians, added to the odd-indexed joints in ManualActuation.
        /// </summary>
        [Range(-Mathf.PI,Mathf.PI)]
        [SerializeField] 
        private float rightLeftOffset = 0f;

        [SerializeField]
        public Transform Root => headPrefab != null ? headPrefab.transform : null;

        /// <summary>
        /// The instantiated head, null until Create runs.
        /// </summary>
        public Transform Head => head != null ? head.transform : null;

        [SerializeField]
        public int NumberOfSegments
        {
            set => numberOfSegments = value;
        }

        /// <summary>
        /// Expects modules to be empty on entry: the loop treats modules[i] as the module before
        /// segment i, which holds only when the head lands at index 0.
        /// </summary>
        public void Create()
        {
            head = Instantiate(headPrefab, transform.position, transform.rotation, transform);

            modules.Add(head.GetComponent<Module>());

            GameObject currentSegment;
            for (int i = 0; i < numberOfSegments; i++)
            {
                currentSegment = Instantiate(segmentPrefab, modules[i].transform.position, modules[i].transform.rotation, transform);
                // Segment i is scaled by the curve at i / numberOfSegments, so with 5 segments the
                // curve is sampled at 0, 0.2, 0.4, 0.6 and 0.8, never at 1.
                currentSegment.transform.localScale = Vector3.one * ScaleCurve.Evaluate((1f / numberOfSegments) * i);

                modules.Add(currentSegment.GetComponent<Module>());
            
                Vector3 pos = modules[i].connectionSites[0].transform.position;
            

                Vector3 offset = modules[i + 1].parentConnectionSite.transform.position - pos;

                // The segment was spawned at the previous module's position. Shifting it back by
                // the gap between its own parent site and the previous module's first connection
                // site brings the two sites together.
                currentSegment.transform.position = modules[i].transform.position - offset;
            
                modules[i + 1].attachmentJoint.connectedBody = modules[i].rigidBodies[0].GetComponent<Rigidbody>();
            }

            // The tail is attached the same way to the last module, without scaling. With zero
            // segments, that module is the head.
            currentSegment = Instantiate(tailPrefab, modules[modules.Count - 2].transform.position, modules[modules.Count - 2].transform.rotation, transform);
            modules.Add(currentSegment.GetComponent<Module>());
        
        
            Vector3 posn = modules[modules.Count - 2].connectionSites[0].transform.position;
        
        
            Vector3 offsetn = modules[modules.Count - 1].parentConnectionSite.transform.position - posn;

            currentSegment.transform.position = modules[modules.Count - 1].transform.position - offsetn;
        
            modules[modules.Count - 1].attachmentJoint.connectedBody = modules[modules.Count - 2].rigidBodies[0].GetComponent<Rigidbody>();

        }


        /// <summary>
        /// Needs at least 5 * numberOfSegments actions and four joints per segment; the head and
        /// tail are not driven. Segment i reads actions (i-1)*5 to (i-1)*5+4, so segment 2 uses
        /// actions 5 to 9.
        /// </summary>
        public void Actuation(float [] actions)
        {
            for (int i = 1; i < modules.Count - 1; i++)
            {
                Module m = modules[i];

                int jointSectionIndex = (i - 1) * 5;


                float[] relevantJointRotationActions = new float[5];


                for (int j = 0; j < relevantJointRotationActions.Length; j++)
                {
                    // Clamping keeps each angle within its amplitude: an input of 1.7 with
                    // amplitude 10 gives 10 degrees.
                    relevantJointRotationActions[j] = Mathf.Clamp(actions[jointSectionIndex + j],-1,1);
                }
                
                float bodyControllerAction = relevantJointRotationActions[0];

                float x1 = relevantJointRotationActions[1];
                float x2 = relevantJointRotationActions[2];

                float y1 = relevantJointRotationActions[3];
                float y2 = relevantJointRotationActions[4];


                // Slot 0 swings the segment against its predecessor. Slots 1 and 2 set joints 0
                // and 1 scaled by xamplitude, and slots 3 and 4 set joints 2 and 3 scaled by
                // yamplitude, all about the local X axis.
                if (m.attachmentJoint != null)
                {
                    m.attachmentJoint.targetRotation = Quaternion.Euler(new Vector3(bodyControllerAction * amplitude, 0, 0));
                }


                
                m.joints[0].targetRotation = Quaternion.Euler(new Vector3(x1 * xamplitude, 0, 0));
                m.joints[1].targetRotation = Quaternion.Euler(new Vector3(x2 * xamplitude, 0, 0));
                
                m.joints[2].targetRotation = Quaternion.Euler(new Vector3(y1 * yamplitude, 0, 0));
                m.joints[3].targetRotation = Quaternion.Euler(new Vector3(y2 * yamplitude, 0, 0));
            }
        }

        /// <summary>
        /// Each module j follows sin(Time.time * frequency + j * phase), a wave that moves along
        /// the chain. The controller colour maps the wave's -1..1 onto the gradient's 0..1.
        /// </summary>
        public void ManualActuation()
        {
            for (int j = 0; j < modules.Count; j++)
            {
                Module m = modules[j];

                float angle = Mathf.Sin(Time.time * frequency + j * phase);
                float angle2 = Mathf.Sin(Time.time * frequency + j * phase);
                // A quarter period ahead of angle, used for even joints from index 2 onward.
                float angle3 = Mathf.Sin(Time.time * frequency + j * phase + (Mathf.PI / 2f));

                
                float rightangle = Mathf.Sin(Time.time * frequency + j * phase + rightLeftOffset);
                float rightangle2 = Mathf.Sin(Time.time * frequency + j * phase + rightLeftOffset + (Mathf.PI / 2f));

                m.SetControllerColor(colorGradient.Evaluate(angle * .5f + .5f));
                
                
                
                // The head, at j = 0, has no attachment joint driven.
                if (j > 0)
                {
                    m.attachmentJoint.targetRotation = Quaternion.Euler(new Vector3(angle * amplitude, 0, 0));
                }
                
                for (int i = 0; i < m.joints.Count; i++)
                {
                    // Even joint indices follow the base wave and odd ones the wave shifted by
                    // rightLeftOffset. Indices 0 and 1 use xamplitude; higher ones use yamplitude
                    // and the quarter-period-shifted waves.
                    if (i % 2 == 0)
                    {
                        if (i >= 2)
                        {
                            m.joints[i].targetRotation = Quaternion.Euler(new Vector3(angle3 * yamplitude, 0, 0));

                        }
                        else
                        {
                            m.joints[i].targetRotation = Quaternion.Euler(new Vector3(angle2 * xamplitude, 0, 0));
                        }
                    }
                    else
                    {
                        if (i >= 2)
                        {
                            m.joints[i].targetRotation = Quaternion.Euler(new Vector3(rightangle2 * yamplitude, 0, 0));
                        }
                        else
                        {
                            m.joints[i].targetRotation = Quaternion.Euler(new Vector3(rightangle * xamplitude, 0, 0));

                        }
                    }
                }
                
            }
        }
        
        
        private void FixedUpdate()
        {
        }

        /// <summary>
        /// What the head's sensor senses, or null when the head has no sensor.
        /// </summary>
        public float[] GetSensorInput()
        {
            PaleobotSensor sensor = head != null ? head.GetComponent<PaleobotSensor>() : null;
            return sensor != null ? sensor.Sense() : null;
        }
    }
}
