// Stand-in for UnityEngine.Component: a part attached to a GameObject.
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Component : Object
    {
        /// <summary>The object this component lives on; set by GameObject.AddComponent.</summary>
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject?.transform;

        public override string name
        {
            get => gameObject?.name ?? base.name;
            set
            {
                if (gameObject is not null)
                    gameObject.name = value;
                else
                    base.name = value;
            }
        }

        /// <summary>
        /// A component with no GameObject gives default here; in Unity every component lives on a
        /// GameObject.
        /// </summary>
        public T GetComponent<T>() => gameObject is null ? default : gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) =>
            gameObject is null ? default : gameObject.GetComponentInChildren<T>(includeInactive);

        public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) =>
            gameObject?.GetComponentsInChildren<T>(includeInactive);

        internal override void OnDestroyed()
        {
            gameObject?.RemoveComponent(this);
        }
    }
}
