// Stand-in for UnityEngine.Camera and UnityEngine.UI.Text (no engine here, nothing is rendered).
namespace UnityEngine
{
    public class Camera : Component
    {
        /// <summary>
        /// The first active camera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
