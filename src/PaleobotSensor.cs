/*
 * Casts a fan of rays in front of its object and reports, per ray, 1 for a hit within sensorRange
 * and 0 otherwise. Start sizes the result buffer from numberOfSensors, and Sense fills and returns
 * that same buffer.
 */
using UnityEngine;

namespace EvolvingModularRobots
{
    public class PaleobotSensor : MonoBehaviour
    {
        private float[] sensoryData;
        public int numberOfSensors = 9;
        
        public float minAngle = -45;
        public float maxAngle = 45;

        public float sensorOffset = 1f;
        public float sensorRange = 1f;
        /// <summary>
        /// Initialize must be called first (Start does so), or sensoryData is null. The returned array
        /// is reused and overwritten on every call.
        /// </summary>
        public float[] Sense()
        {
            Vector3 originPosition = transform.position;
            Quaternion originRotation = transform.rotation;
            
            
            for (int i = 0; i < sensoryData.Length; i++)
            {
                // Spreads rays evenly from minAngle to maxAngle. With 9 sensors and the defaults,
                // alpha steps by 1/8 and the angle by 11.25 degrees, so ray 4 points straight
                // along local forward (z).
                float alpha = (1f / (sensoryData.Length - 1f)) * i;
                
                float angle = Mathf.Lerp(minAngle, maxAngle, alpha) * Mathf.PI / 180f;

                Vector3 direction = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));


                Vector3 directionOffset = direction * sensorOffset;
                Vector3 rotatedDirection = originRotation * direction;
                // Each ray starts sensorOffset units out along its own direction from the object's
                // position, rotated into world space.
                Vector3 rotatedDirectionOffset = originRotation * directionOffset  + originPosition;
                
                
                
                // The debug line is one unit long whatever sensorRange is.
                Debug.DrawLine(rotatedDirectionOffset,rotatedDirectionOffset + rotatedDirection,Color.red);
                    
                    
                if (Physics.Raycast(rotatedDirectionOffset, rotatedDirection,out RaycastHit hit,sensorRange))
                {
                    sensoryData[i] = 1f;

                }
                else
                {
                    sensoryData[i] = 0f;
                }

            }

            return sensoryData;
        }

        

        public void Initialize(int numberOfSensors)
        {
            this.numberOfSensors = numberOfSensors;
            sensoryData = new float[numberOfSensors];
        }

        void Start()
        {
            Initialize(numberOfSensors);
        }

        void Update()
        {
        
        }
    }
}
