// Stand-in for Il2CppInterop.Runtime.DelegateSupport: converts a managed delegate to the delegate type a Unity event takes.
using System;

namespace Il2CppInterop.Runtime
{
    public static class DelegateSupport
    {
        /// <summary>
        /// A delegate of type TIl2Cpp that calls the same method on the same target as the given delegate
        /// (same parameters; e.g. an Action becomes a UnityAction).
        /// </summary>
        public static TIl2Cpp ConvertDelegate<TIl2Cpp>(Delegate @delegate) where TIl2Cpp : Delegate
        {
            if (@delegate is null)
            {
                return null;
            }
            if (@delegate is TIl2Cpp same)
            {
                return same;
            }
            return (TIl2Cpp)Delegate.CreateDelegate(typeof(TIl2Cpp), @delegate, "Invoke");
        }
    }
}
