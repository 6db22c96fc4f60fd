// Stand-in for UnityEngine.SceneManagement (no engine here): scenes are made by the host's builders
// in Player.Scenes; a load happens at the start of the next frame.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }

        public int buildIndex { get; internal set; }

        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene activeScene;
        private static int pendingScene = -1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return activeScene;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            pendingScene = sceneBuildIndex;
        }

        /// <summary>
        /// Destroys the scene's objects that are not kept, makes the new scene's objects, then
        /// raises sceneLoaded.
        /// </summary>
        internal static void LoadPendingScene()
        {
            if (pendingScene < 0)
            {
                return;
            }
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject go in new List<GameObject>(Player.objects))
            {
                if (!go.destroyed && go.transform.parent == null && !go.kept)
                {
                    Player.DestroyNow(go);
                }
            }
            activeScene = new Scene { name = Player.Scenes[index].name, buildIndex = index, isLoaded = true };
            Player.Guard(Player.Scenes[index].build);
            Player.Guard(() => sceneLoaded?.Invoke(activeScene, LoadSceneMode.Single));
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
