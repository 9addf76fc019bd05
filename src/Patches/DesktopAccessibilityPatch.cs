/*
 * Holds a DesktopAccessibilityModule and a diagnostic callback for two desktop patches. Each patch
 * skips its game method only when the module returns true.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;

namespace SultansGameAccessibility.Patches;

internal static class DesktopLifecyclePatch
{
    private static DesktopAccessibilityModule? _module;
    private static Action<string>? _diagnostic;

    internal static void Configure(DesktopAccessibilityModule module, Action<string> diagnostic)
    {
        _module = module;
        _diagnostic = diagnostic;
    }

    internal static void Reset()
    {
        _module = null;
        _diagnostic = null;
    }

    internal static DesktopAccessibilityModule? GetModule() => _module;

    /// <summary>
    /// Exceptions thrown by the diagnostic callback are caught and discarded, so logging never
    /// propagates an error into a patched game call.
    /// </summary>
    internal static void Log(string message)
    {
        try { _diagnostic?.Invoke(message); }
        catch { }
    }
}

[HarmonyPatch(typeof(ToggleActionBinder), nameof(ToggleActionBinder.OnPerformed))]
internal static class DesktopNativeBagSelectionPatch
{
    /// <summary>
    /// Returns false, skipping the toggle's OnPerformed, only when the module asks to suppress the
    /// native bag selection.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(ToggleActionBinder __instance)
        => DesktopLifecyclePatch.GetModule()?.ShouldSuppressNativeBagSelection(__instance) != true;
}

[HarmonyPatch(typeof(PrestigeItemController), nameof(PrestigeItemController.OnMove))]
internal static class DesktopPrestigeMovePatch
{
    [HarmonyPrefix]
    private static bool Prefix(PrestigeItemController __instance, AxisEventData eventData)
        => DesktopLifecyclePatch.GetModule()?.HandlePrestigeMove(__instance, eventData) != true;
}
