// Stand-in for the Unity player (no engine here): the frame loop that the host drives. One frame is
// the objects marked by Destroy since the last frame gone, a pending scene load, Start, one physics
// step (Academy step, FixedUpdate, WaitForFixedUpdate coroutines), Update with the null coroutines,
// then the objects that Destroy marked are gone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        internal sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        private static readonly List<Routine> fixedRoutines = new List<Routine>();
        private static readonly List<Routine> frameRoutines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static int frameCount;

        /// <summary>
        /// The scenes in build order, each a method that makes its objects.
        /// </summary>
        public static readonly List<(string name, Action build)> Scenes = new List<(string, Action)>();

        /// <summary>
        /// While set, new GameObjects are assets (prefabs): outside every scene, never found, hit,
        /// updated or destroyed by a scene load.
        /// </summary>
        public static bool MakingAssets { get; set; }

        /// <summary>
        /// Runs one frame.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            Time.time = Time.fixedTime = frameCount * Time.fixedDeltaTime;
            DestroyMarked();
            SceneManager.LoadPendingScene();

            foreach (MonoBehaviour b in Behaviours(false))
            {
                if (!b.started && b.awoken)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }

            Guard(() => Unity.MLAgents.Academy.StepIfInitialized());
            foreach (MonoBehaviour b in Behaviours(true))
            {
                Call(b, "FixedUpdate");
            }
            ResumeAll(fixedRoutines);

            foreach (MonoBehaviour b in Behaviours(true))
            {
                Call(b, "Update");
            }
            ResumeAll(frameRoutines);

            DestroyMarked();
            Input.EndFrame();
        }

        internal static void DestroyNow(GameObject go)
        {
            foreach (Transform child in go.transform)
            {
                DestroyNow(child.gameObject);
            }
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            go.destroyed = true;
            go.transform.parent?.RemoveChild(go.transform);
            objects.Remove(go);
        }

        private static void DestroyMarked()
        {
            var marked = new List<Object>(toDestroy);
            toDestroy.Clear();
            foreach (Object obj in marked)
            {
                if (obj is GameObject go)
                {
                    DestroyNow(go);
                }
                else if (obj is Component c && !c.destroyed)
                {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
            }
        }

        /// <summary>
        /// The live behaviours of the scene and the kept objects (only the started ones when asked),
        /// in creation order.
        /// </summary>
        private static List<MonoBehaviour> Behaviours(bool started)
        {
            return new List<MonoBehaviour>(Object.FindObjectsOfType<MonoBehaviour>()).FindAll(b => b.started || !started);
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (!b.awoken && !b.gameObject.asset && b.gameObject.activeInHierarchy)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    Awake(b);
                }
            }
            foreach (Transform child in go.transform)
            {
                AwakeHierarchy(child.gameObject);
            }
        }

        /// <summary>
        /// Calls a message method (Awake, Start, FixedUpdate, Update) found by name, private or
        /// public; an exception goes to standard error and the frame goes on.
        /// </summary>
        internal static void Call(MonoBehaviour b, string name)
        {
            if (b.destroyed)
            {
                return;
            }
            Type type = b.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = method;
            }
            if (method != null)
            {
                Guard(() => method.Invoke(b, null));
            }
        }

        /// <summary>
        /// Runs a script's code as the player does: an exception goes to standard error and the
        /// player goes on.
        /// </summary>
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine((e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).ToString());
            }
        }

        internal static void Resume(Routine routine)
        {
            if (routine.owner.destroyed || !routine.owner.gameObject.activeInHierarchy)
            {
                return;
            }
            bool running = false;
            Guard(() => running = routine.body.MoveNext());
            if (running)
            {
                routine.frame = frameCount;
                (routine.body.Current is WaitForFixedUpdate ? fixedRoutines : frameRoutines).Add(routine);
            }
        }

        private static void ResumeAll(List<Routine> waiting)
        {
            var due = waiting.FindAll(r => r.frame < frameCount || waiting == fixedRoutines);
            waiting.RemoveAll(due.Contains);
            foreach (Routine routine in due)
            {
                Resume(routine);
            }
        }
    }

    public static class Time
    {
        public const float fixedDeltaTime = 0.02f;

        public static float time { get; internal set; }

        public static float fixedTime { get; internal set; }

        /// <summary>
        /// One fixed step a frame.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
    }
}
