// Stand-in for UnityEngine.Input and KeyCode (no engine here): the host holds keys for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A,
        D,
        H,
        R,
        S,
        W,
        Alpha1,
        Alpha2,
        Alpha3,
        LeftShift,
        Mouse0,
        Mouse1,
        Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static float mouseX;
        private static float mouseY;

        /// <summary>
        /// Holds these keys and mouse buttons, and moves the mouse by these axes, for the next frame.
        /// </summary>
        public static void Hold(IEnumerable<KeyCode> keys, float mouseXAxis, float mouseYAxis)
        {
            held.UnionWith(keys);
            mouseX = mouseXAxis;
            mouseY = mouseYAxis;
        }

        internal static void EndFrame()
        {
            held.Clear();
            mouseX = mouseY = 0f;
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        /// <summary>
        /// The host holds a key for one frame, so it goes down in the frame it is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return held.Contains(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// Horizontal is D minus A, Vertical W minus S; Mouse X and Mouse Y as the host set them.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return (GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical":
                    return (GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X":
                    return mouseX;
                case "Mouse Y":
                    return mouseY;
                default:
                    return 0f;
            }
        }
    }
}
