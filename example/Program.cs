using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Unity.MLAgents;
using Unity.MLAgents.SideChannels;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EvolvingModularRobots.Host
{
    /// <summary>
    /// Starts the program as the Unity player does (scene 0 first), then reads one command a line
    /// from standard input, playing the Python trainer and the person at the keyboard.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The side channel id that MessageHandler listens on.
        /// </summary>
        public static readonly Guid ChannelId = Guid.Parse("621f0a70-4f87-11ea-a6bf-784f4387d1f7");

        /// <summary>
        /// The trainer's actions are padded with zeros to this size: five a segment for a full
        /// paleobot (maximumNumberOfModulesAllowed segments).
        /// </summary>
        public const int ActionSize = 250;

        /// <summary>
        /// Each argument sets an inspector field of scene 0's GameManager: NAME=VALUE, or NAME
        /// alone to switch it on (createTestRobot, loadIndividual individualFilePath=PATH).
        /// </summary>
        public static void Main(string[] args)
        {
            Start(args);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Player.Guard(() => Execute(line, Console.Out));
                Flush(Console.Out);
            }
        }

        public static void Start(string[] gameManagerSettings)
        {
            Scenes.Register(gameManagerSettings);
            SceneManager.LoadScene(0);
            Player.Frame();
        }

        /// <summary>
        /// Runs one command; Main then prints what the program queued for the trainer.
        /// </summary>
        public static void Execute(string line, TextWriter output)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case null:
                    return;
                case "reset":
                    Academy.Instance.EnvironmentReset();
                    Frame(output);
                    break;
                case "step":
                    Step(words.Skip(1).ToList(), output);
                    break;
                case "press":
                    Press(words.Skip(1), output);
                    break;
                case "click":
                    Click(words, output);
                    break;
                case "show":
                    Show(output);
                    break;
                default:
                    SideChannelManager.ProcessMessage(ChannelId, line);
                    break;
            }
        }

        private static void Frame(TextWriter output)
        {
            Player.Frame();
            Flush(output);
        }

        /// <summary>
        /// Prints every string the program queued for the trainer.
        /// </summary>
        private static void Flush(TextWriter output)
        {
            foreach (string message in SideChannelManager.TakeQueuedMessages())
            {
                output.WriteLine(message);
            }
        }

        /// <summary>
        /// step [N] [a1 a2 ...]: N frames (default 1) with those actions, the rest zero; prints the
        /// reward.
        /// </summary>
        private static void Step(List<string> words, TextWriter output)
        {
            int frames = 1;
            if (words.Count > 0 && int.TryParse(words[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
            {
                frames = n;
                words.RemoveAt(0);
            }
            var actions = new float[ActionSize];
            for (int i = 0; i < words.Count && i < ActionSize; i++)
            {
                actions[i] = float.Parse(words[i], CultureInfo.InvariantCulture);
            }
            Academy.Instance.ContinuousActions = actions;
            for (int i = 0; i < frames; i++)
            {
                Frame(output);
            }
            output.WriteLine("reward " + Academy.Instance.LastReward.ToString("0.000", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// press KEY...: one frame with those keys or mouse buttons held; MouseX=v and MouseY=v
        /// move the mouse.
        /// </summary>
        private static void Press(IEnumerable<string> words, TextWriter output)
        {
            var keys = new List<KeyCode>();
            float mouseX = 0f;
            float mouseY = 0f;
            foreach (string word in words)
            {
                if (word.StartsWith("MouseX="))
                {
                    mouseX = float.Parse(word.Substring(7), CultureInfo.InvariantCulture);
                }
                else if (word.StartsWith("MouseY="))
                {
                    mouseY = float.Parse(word.Substring(7), CultureInfo.InvariantCulture);
                }
                else if (Enum.TryParse(word, out KeyCode key))
                {
                    keys.Add(key);
                }
                else
                {
                    output.WriteLine("unknown key " + word);
                }
            }
            Input.Hold(keys, mouseX, mouseY);
            Frame(output);
        }

        /// <summary>
        /// click METHOD [ARG]: a button calls that public method on the scripts of the
        /// LandingSceneManager object and its active UI, or on the GameManager; then one frame.
        /// </summary>
        private static void Click(string[] words, TextWriter output)
        {
            var landing = UnityEngine.Object.FindObjectOfType<LandingSceneManager>();
            var scripts = new List<MonoBehaviour> { landing, UnityEngine.Object.FindObjectOfType<GameManager>() };
            GameObject ui = landing.transform.GetChild(0).gameObject;
            if (ui.activeInHierarchy)
            {
                scripts.Add(ui.GetComponent<MonoBehaviour>());
            }
            var method = scripts.SelectMany(script => script.GetType().GetMethods().Where(m => m.Name == words[1] && m.GetParameters().Length == words.Length - 2).Select(m => (script, method: m))).FirstOrDefault();
            if (method.method == null)
            {
                output.WriteLine("no button " + string.Join(" ", words.Skip(1)));
                return;
            }
            object[] arguments = method.method.GetParameters().Select((p, i) => Convert.ChangeType(words[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            method.method.Invoke(method.script, arguments);
            Frame(output);
        }

        /// <summary>
        /// The scene as text: each active object, indented under its parent, with its position,
        /// its joint target as signed Euler angles, a camera's rotation, and a
        /// module's rotation, scale and colours.
        /// </summary>
        private static void Show(TextWriter output)
        {
            Scene scene = SceneManager.GetActiveScene();
            output.WriteLine($"scene {scene.buildIndex} {scene.name}");
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            {
                Show(root, "", output);
            }
        }

        private static void Show(Transform t, string indent, TextWriter output)
        {
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            var line = new StringBuilder(indent + t.name + " " + t.position);
            if (t.TryGetComponent(out ConfigurableJoint joint))
            {
                line.Append(" joint " + Signed(joint.targetRotation));
            }
            if (t.TryGetComponent(out Module module) || t.TryGetComponent(out Camera _))
            {
                line.Append(" rotation " + Signed(t.rotation));
            }
            if (module != null)
            {
                line.Append(" scale " + t.localScale + " colour " + module.ModuleColor + " controller " + module.ControllerColor);
            }
            output.WriteLine(line);
            foreach (Transform child in t)
            {
                Show(child, indent + "  ", output);
            }
        }

        /// <summary>
        /// The Euler angles of a rotation, each in (-180, 180].
        /// </summary>
        private static string Signed(Quaternion rotation)
        {
            Vector3 e = rotation.eulerAngles;
            return "(" + string.Join(", ", new[] { e.x, e.y, e.z }.Select(a => (a > 180f ? a - 360f : a).ToString("0.0", CultureInfo.InvariantCulture))) + ")";
        }
    }
}
