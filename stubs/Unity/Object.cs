// Stand-in for UnityEngine.Object: instance identity, name, Destroy and DontDestroyOnLoad.
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int s_lastInstanceId;
        private readonly int _instanceId = Interlocked.Increment(ref s_lastInstanceId);
        private string _name = string.Empty;
        private bool _destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value ?? string.Empty;
        }

        /// <summary>True once Destroy has run on this object.</summary>
        internal bool IsDestroyed => _destroyed;

        public int GetInstanceID() => _instanceId;

        /// <summary>Destroys the object at once (the engine does it at the end of the frame).</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed || !obj.CanBeDestroyed)
                return;
            obj._destroyed = true;
            obj.OnDestroyed();
        }

        /// <summary>Keeps the object across scene loads; with no scenes here there is nothing to move.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>False where the engine refuses Destroy (a Transform while its GameObject lives).</summary>
        internal virtual bool CanBeDestroyed => true;

        /// <summary>Lets a destroyed object take itself out of the hierarchy.</summary>
        internal virtual void OnDestroyed()
        {
        }

        // As in Unity, a destroyed object compares equal to null.
        private static bool IsAlive(Object obj) => obj is not null && !obj._destroyed;

        public static bool operator ==(Object left, Object right)
        {
            if (left is null || right is null)
                return !IsAlive(left) && !IsAlive(right);
            return ReferenceEquals(left, right);
        }

        public static bool operator !=(Object left, Object right) => !(left == right);

        public override bool Equals(object other) => other is Object obj ? this == obj : other is null && !IsAlive(this);

        public override int GetHashCode() => _instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }
}
