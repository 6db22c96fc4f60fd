using System.Collections.Generic;
using System.Linq;
using EvolvingModularRobots.UI;
using Unity.MLAgents;
using UnityEngine;

namespace EvolvingModularRobots.Host
{
    /// <summary>
    /// The scenes in build order: 0 landing, 1 ModularRobot, 2 SimsAnimat, 3 Trilobyte. Each has
    /// the LandingSceneManager (its first child the UI) and a camera that flies.
    /// </summary>
    public static class Scenes
    {
        public static void Register(string[] gameManagerSettings)
        {
            var modules = new List<GameObject> { Prefabs.RobotModule("Module", 1f).gameObject, Prefabs.RobotModule("SmallModule", 0.6f).gameObject };
            var cube = new List<GameObject> { Prefabs.CubePrefab().gameObject };
            Paleobot paleobot = Prefabs.Paleobot();
            var segment = new List<GameObject> { (GameObject)Prefabs.Get(paleobot, "segmentPrefab") };

            Player.Scenes.Add(("Landing", () =>
            {
                Common();
                GameManager gameManager = Make("GameManager").AddComponent<GameManager>();
                foreach (string[] setting in gameManagerSettings.Select(a => a.Split('=', 2)))
                {
                    Prefabs.Set(gameManager, setting[0], setting.Length == 1 ? "true" : setting[1]);
                }
                gameManager.gameObject.SetActive(true);
            }));
            Player.Scenes.Add(("ModularRobot", () => Animat<ModularRobot>(modules, Vector3.zero, a => Prefabs.Set(a, "controllerColorGradient", Prefabs.BlueToRed()))));
            Player.Scenes.Add(("SimsAnimat", () => Animat<SimsAnimat>(cube, Vector3.zero, a => Prefabs.Set(a, "controllerColorGradient", Prefabs.BlueToRed()))));
            Player.Scenes.Add(("Trilobyte", () => Animat<Trilobyte>(segment, Vector3.up, a => Prefabs.Set(a, "paleobotPrefab", paleobot.gameObject))));
        }

        /// <summary>
        /// A new inactive object: its components wake when it is activated, after their fields are set.
        /// </summary>
        private static GameObject Make(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        private static void Common()
        {
            GameObject landing = Make("LandingSceneManager");
            landing.AddComponent<LandingSceneManager>();
            GameObject ui = Make("UI");
            ui.transform.SetParent(landing.transform, false);
            ui.AddComponent<UIHandler>();
            ui.SetActive(true);
            landing.SetActive(true);

            GameObject camera = Make("Main Camera");
            camera.transform.position = new Vector3(0, 3, -10);
            camera.AddComponent<Camera>();
            Prefabs.Set(camera.AddComponent<Fly>(), "flySpeed", 10f);
            camera.SetActive(true);
        }

        private static void Animat<T>(List<GameObject> prefabs, Vector3 position, System.Action<T> setup) where T : TreeBasedAnimat
        {
            Common();
            GameObject go = Make(typeof(T).Name);
            go.transform.position = position;
            go.AddComponent<DecisionRequester>();
            T animat = go.AddComponent<T>();
            Prefabs.Set(animat, "componentPrefabsToUse", new List<GameObject>(prefabs));
            setup(animat);
            go.SetActive(true);
        }
    }
}
