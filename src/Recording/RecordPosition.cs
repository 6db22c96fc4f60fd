using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.IO;


namespace EvolvingModularRobots.Recording
{
    /// <summary>
    /// Used to save the position of a debugging body and the effector of a debugging module in a csv file.
    /// Mainly used for research.
    /// Doesn't really record the position and rotation of a module but more custom stuff for research purposes.
    /// </summary>
    public class RecordPosition : MonoBehaviour
    {
        /// <summary>
        /// List of all positions recorded for the body and effector.
        /// </summary>
        List<float> yPositions;

        public int count;

        [SerializeField]
        private string fileName;

        [SerializeField]
        private Transform endEffectorTransform;

        private void Start()
        {
            count = 0;
            yPositions = new List<float>();
        }

        /// <summary>
        /// Adds two values per physics step: body height first, then end-effector height. After
        /// 2000 steps the list holds 4000 values.
        /// </summary>
        private void FixedUpdate()
        {
            count += 1;
            yPositions.Add(transform.position.y);
            yPositions.Add(endEffectorTransform.position.y);
            // The file is written only on the 2000th step. Later samples still grow the list but
            // are not written.
            if (count == 2000)
            {
                StringBuilder sb = new StringBuilder();
                foreach (float yPos in yPositions)
                {
                    sb.Append(yPos.ToString() + ",");
                }
                try
                {
                    // Appends to the existing file, so each run adds its values after the previous
                    // run's values, with no line break between them.
                    File.AppendAllText(fileName + ".csv", sb.ToString());
                }
                catch (Exception e)
                {
                    Debug.LogError("Data could not be written to the CSV file: " + e.Message);
                }
            }
        }


        // Update is called once per frame
        void Update()
        {

        }
    }
}
