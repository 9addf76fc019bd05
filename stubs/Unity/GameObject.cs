// Stand-in for UnityEngine.GameObject: a named node of the scene holding components, active or not.
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; private set; }

        public bool activeSelf => _activeSelf;

        /// <summary>Active itself and through every parent.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || IsDestroyed)
                    return false;
                Transform parent = transform.parent;
                return parent is null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value) => _activeSelf = value;

        /// <summary>
        /// Creates a component on this object. A Transform subclass (RectTransform) takes the place of
        /// the plain Transform, keeping its parent and children, as in the engine.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            if (component is Transform replacement)
            {
                Transform old = transform;
                replacement.TakeHierarchyOf(old);
                _components[_components.IndexOf(old)] = replacement;
                replacement.gameObject = this;
                old.gameObject = null;
                transform = replacement;
                return component;
            }

            Attach(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T match)
                    return match;
            }

            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, firstOnly: true);
            return found.Count > 0 ? found[0] : default;
        }

        /// <summary>This object's components and then each child's, depth first, in hierarchy order.</summary>
        public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive, firstOnly: false);
            return new Il2CppArrayBase<T>(found.ToArray());
        }

        /// <summary>The components on this object alone that are a T, in order (for the event system).</summary>
        internal T[] GetComponentsOnSelf<T>()
        {
            var found = new List<T>();
            foreach (Component component in _components)
            {
                if (component is T match)
                    found.Add(match);
            }

            return found.ToArray();
        }

        private bool Collect<T>(List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy)
                return false;
            foreach (Component component in _components)
            {
                if (component is T match)
                {
                    found.Add(match);
                    if (firstOnly)
                        return true;
                }
            }

            for (int index = 0; index < transform.childCount; index++)
            {
                if (transform.GetChild(index).gameObject.Collect(found, includeInactive, firstOnly) && firstOnly)
                    return true;
            }

            return false;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }

        internal void RemoveComponent(Component component)
        {
            if (component is Transform)
                return;
            _components.Remove(component);
        }

        /// <summary>Destroying an object destroys its components and children and detaches it.</summary>
        internal override void OnDestroyed()
        {
            for (int index = transform.childCount - 1; index >= 0; index--)
                Destroy(transform.GetChild(index).gameObject);
            transform.SetParent(null);
            foreach (Component component in _components.ToArray())
                Destroy(component);
        }
    }
}
