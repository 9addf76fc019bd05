// Stand-in for UnityEngine.Events.UnityEvent: an event with runtime listeners and persistent calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call is not null)
                _listeners.Add(call);
        }

        /// <summary>
        /// Only the first matching listener is removed here, whereas Unity removes every runtime
        /// listener with the same target and method.
        /// </summary>
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        /// <summary>Runs the persistent calls, then the runtime listeners, as the engine does.</summary>
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction listener in _listeners.ToArray())
                listener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            if (call is not null)
                _listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> listener in _listeners.ToArray())
                listener(arg0);
        }
    }
}
