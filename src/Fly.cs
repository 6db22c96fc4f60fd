/*
 * While the right mouse button is held, moves the main camera each frame along its own forward and
 * right axes from the Horizontal and Vertical input axes and turns it from mouse movement, all
 * scaled by frame time. Left Shift multiplies the speed for that frame only.
 */
using UnityEngine;

namespace EvolvingModularRobots
{
    /// <summary>
    /// Simple script to fly around in simulation to manually inspect evolution.
    /// </summary>
    public class Fly : MonoBehaviour
    {
        /// <summary>
        /// Speed the camera will fly at when pressing the WASD keys.
        /// </summary>
        [Range(1f, 100f)]
        [SerializeField]
        private float flySpeed = 1;

        /// <summary>
        /// Multiplies flySpeed while left Shift is held.
        /// </summary>
        [Range(1.1f, 4)]
        [SerializeField]
        private float flySprintSpeedModifier = 2;

        [Range(10f, 100f)]
        [SerializeField]
        private float rotationSpeed = 1;

        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            if (Input.GetMouseButton(1))
            {
                HandleFly();
            }
        }

        public void HandleFly()
        {
            // Works on a local copy so sprinting never changes the stored flySpeed.
            float currentFlySpeed = flySpeed;

            if (Input.GetKey(KeyCode.LeftShift))
            {
                currentFlySpeed *= flySprintSpeedModifier;
            }
            float strafing = Input.GetAxis("Horizontal");
            float forwardBackward = Input.GetAxis("Vertical");
            Vector3 newPos = Camera.main.transform.position;
            // Scaling by Time.deltaTime makes speed per second: flySpeed 1, modifier 2, axis 1
            // gives 2 units per second.
            newPos += Camera.main.transform.forward * currentFlySpeed * Time.deltaTime * forwardBackward;
            newPos += Camera.main.transform.right * currentFlySpeed * Time.deltaTime * strafing;
            Camera.main.transform.position = newPos;

            #region move camera
            Vector3 up = Camera.main.transform.up * Input.GetAxis("Mouse Y") * Time.deltaTime * rotationSpeed;
            Vector3 right = Camera.main.transform.right * Input.GetAxis("Mouse X") * Time.deltaTime * rotationSpeed;

            // Turns by nudging the forward vector toward the mouse offsets; passing world up as
            // the up hint keeps the camera from rolling.
            Camera.main.transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward + up + right, Vector3.up);
            #endregion
        }
    }
}
