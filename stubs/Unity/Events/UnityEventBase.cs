// Stand-in for UnityEngine.Events.UnityEventBase: the persistent (scene-serialized) calls of an event.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        private readonly List<(Object Target, string MethodName, object[] Arguments)> _persistentCalls =
            new List<(Object, string, object[])>();

        public int GetPersistentEventCount() => _persistentCalls.Count;

        public Object GetPersistentTarget(int index) => _persistentCalls[index].Target;

        public string GetPersistentMethodName(int index) => _persistentCalls[index].MethodName;

        /// <summary>
        /// What a scene's serialized listener is: a target object, a method name on it and, for a
        /// method with a parameter, the argument saved with it. Stands for the Unity editor.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, params object[] arguments)
        {
            if (string.IsNullOrEmpty(methodName))
                throw new ArgumentException("A persistent call needs a method name.", nameof(methodName));
            _persistentCalls.Add((target, methodName, arguments ?? Array.Empty<object>()));
        }

        /// <summary>
        /// Runs the persistent calls: each saved argument list, or else the event's own arguments, is
        /// passed to the public method of that name on the target. Destroyed targets are skipped.
        /// </summary>
        protected void InvokePersistent(object[] eventArguments)
        {
            foreach (var call in _persistentCalls.ToArray())
            {
                if (call.Target == null)
                    continue;
                object[] arguments = call.Arguments.Length > 0 ? call.Arguments : eventArguments;
                MethodInfo method = FindMethod(call.Target.GetType(), call.MethodName, arguments);
                if (method is null)
                    continue;
                if (method.GetParameters().Length == 0)
                    arguments = Array.Empty<object>();
                method.Invoke(call.Target, arguments);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] arguments)
        {
            MethodInfo fallback = null;
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.Name != name)
                    continue;
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == arguments.Length && Matches(parameters, arguments))
                    return method;
                if (parameters.Length == 0)
                    fallback = method;
            }

            return fallback;
        }

        private static bool Matches(ParameterInfo[] parameters, object[] arguments)
        {
            for (int index = 0; index < parameters.Length; index++)
            {
                object argument = arguments[index];
                Type type = parameters[index].ParameterType;
                if (argument is null ? type.IsValueType : !type.IsInstanceOfType(argument))
                    return false;
            }

            return true;
        }
    }
}
