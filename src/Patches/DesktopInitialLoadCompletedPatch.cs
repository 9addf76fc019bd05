/*
 * Uses reflection over GameController's nested types to find one parameterless void method whose
 * name starts with the start-continuation prefix, on a type that has a bool need_save property and
 * a property reaching a GameController, and patches it with a postfix. While searching,
 * TargetMethod stores the two property hops in static fields. Postfix later follows those hops
 * from the patched instance to its GameController and reports initial load completion to the
 * desktop lifecycle module. If the path is missing or reading it throws, Postfix logs a marker
 * instead.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Marks the establishment of initial desktop gameplay ownership.
/// </summary>
[HarmonyPatch]
internal static class DesktopInitialLoadCompletedPatch
{
    /// <summary>
    /// Ordinal name prefix for the continuation. A method must also return void and take no
    /// parameters to match.
    /// </summary>
    private const string StartLambdaPrefix = "_Start_b__";
    private const BindingFlags InstanceMembers =
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Written only when TargetMethod accepts a method. Postfix goes from the patched instance to
    /// the outer object with this property, then to the controller with the next one.
    /// </summary>
    private static PropertyInfo _outerClosureProperty;
    private static PropertyInfo _controllerProperty;

    [HarmonyTargetMethod]
    private static MethodBase TargetMethod()
    {
        // Stays null until the first match. A later match then throws instead of being chosen
        // silently.
        MethodInfo target = null;
        Type[] nestedTypes = typeof(GameController).GetNestedTypes(
            BindingFlags.NonPublic | BindingFlags.Public);
        for (int index = 0; index < nestedTypes.Length; index++)
        {
            Type closureType = nestedTypes[index];
            if (!closureType.Name.StartsWith(
                    "__c__DisplayClass", System.StringComparison.Ordinal))
            {
                continue;
            }

            PropertyInfo needSaveProperty = closureType.GetProperty(
                "need_save", InstanceMembers);
            // A type without need_save yields null here, which never equals typeof(bool), so that
            // type is skipped.
            if (needSaveProperty?.PropertyType != typeof(bool)
                || !TryFindControllerPath(
                    closureType,
                    out PropertyInfo outerClosureProperty,
                    out PropertyInfo controllerProperty))
            {
                continue;
            }

            MethodInfo[] methods = closureType.GetMethods(InstanceMembers);
            for (int methodIndex = 0; methodIndex < methods.Length; methodIndex++)
            {
                MethodInfo method = methods[methodIndex];
                if (!method.Name.StartsWith(
                        StartLambdaPrefix, System.StringComparison.Ordinal)
                    || method.ReturnType != typeof(void)
                    || method.GetParameters().Length != 0)
                {
                    continue;
                }

                // The check spans every nested type searched, so two candidates anywhere, in one
                // type or split across two, stop patching with an exception.
                if (target != null)
                {
                    throw new AmbiguousMatchException(
                        "Multiple GameController load completion continuations found.");
                }

                target = method;
                _outerClosureProperty = outerClosureProperty;
                _controllerProperty = controllerProperty;
            }
        }

        // When no nested type yields a candidate, patching fails here rather than hooking nothing.
        return target
            ?? throw new MissingMethodException(
                "GameController load completion continuation was not found.");
    }

    [HarmonyPostfix]
    private static void Postfix(object __instance)
    {
        // Any reflection failure is caught and logged by exception type name, so no exception
        // leaves the postfix.
        try
        {
            // If TargetMethod never set the fields, both reads give null and the else branch logs
            // the missing context.
            object outerClosure = _outerClosureProperty?.GetValue(__instance);
            if (_controllerProperty?.GetValue(outerClosure)
                is GameController controller)
            {
                // A null module means nothing is marked and nothing is logged.
                DesktopLifecyclePatch.GetModule()
                    ?.MarkInitialLoadCompleted(controller);
            }
            else
            {
                DesktopLifecyclePatch.Log("DESKTOP_INITIAL_LOAD_CONTEXT_MISSING");
            }
        }
        catch (System.Exception error)
        {
            DesktopLifecyclePatch.Log(
                $"DESKTOP_INITIAL_LOAD_CONTEXT_FAILED:{error.GetType().Name}");
        }
    }

    /// <summary>
    /// Returns the first non-indexed instance property whose type has an instance __4__this
    /// property of exactly GameController, since a derived type fails the != test. On failure both
    /// outputs are null.
    /// </summary>
    private static bool TryFindControllerPath(
        Type closureType,
        out PropertyInfo outerClosureProperty,
        out PropertyInfo controllerProperty)
    {
        PropertyInfo[] properties = closureType.GetProperties(InstanceMembers);
        for (int index = 0; index < properties.Length; index++)
        {
            PropertyInfo outerProperty = properties[index];
            if (outerProperty.GetIndexParameters().Length != 0)
            {
                continue;
            }

            PropertyInfo outerControllerProperty =
                outerProperty.PropertyType.GetProperty("__4__this", InstanceMembers);
            if (outerControllerProperty?.PropertyType != typeof(GameController))
            {
                continue;
            }

            outerClosureProperty = outerProperty;
            controllerProperty = outerControllerProperty;
            return true;
        }

        outerClosureProperty = null;
        controllerProperty = null;
        return false;
    }
}
