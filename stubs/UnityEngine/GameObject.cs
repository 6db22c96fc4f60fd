// Stand-in for UnityEngine.GameObject, Component and MonoBehaviour (no engine here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;
        internal readonly bool asset;

        public int layer;

        public Transform transform { get; }

        /// <summary>
        /// A new object goes into the loaded scene, or is an asset while Player.MakingAssets is set.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            asset = Player.MakingAssets;
            transform = new Transform();
            Attach(transform);
            if (!asset)
            {
                Player.objects.Add(this);
            }
        }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                Player.AwakeHierarchy(this);
            }
        }

        /// <summary>
        /// Adds the component; its Awake runs at once when the object is active, else on activation.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                Player.Awake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return owner.TryGetComponent(out component);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Runs the routine to its first yield at once; the player resumes it later.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Player.Resume(new Player.Routine { owner = this, body = routine });
            return new Coroutine();
        }
    }

    public sealed class Coroutine
    {
    }

    public sealed class WaitForFixedUpdate
    {
    }
}
