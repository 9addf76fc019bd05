// Stand-in for Il2CppInterop's Il2CppObjectBase.Cast<T>/TryCast<T> and Il2CppSystem.Object.GetIl2CppType(): here every object is managed, so they are plain casts and GetType().
using System;

/// <summary>
/// In the real interop layer these are instance members of every wrapped game and Unity object, so callers
/// need no using directive; as extension methods in the global namespace they are in scope everywhere too.
/// </summary>
public static class Il2CppObjectExtensions
{
    /// <summary>The object as T; throws InvalidCastException when it is not one.</summary>
    public static T Cast<T>(this object obj) where T : class
    {
        if (obj is null)
        {
            throw new NullReferenceException();
        }
        return obj as T ?? throw new InvalidCastException(
            "Can't cast object of type " + obj.GetType().Name + " to type " + typeof(T).Name);
    }

    /// <summary>The object as T, or null when it is not one.</summary>
    public static T TryCast<T>(this object obj) where T : class => obj as T;

    /// <summary>The object's runtime type.</summary>
    public static Type GetIl2CppType(this object obj) => obj.GetType();
}
