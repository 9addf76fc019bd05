using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;

namespace SultansGameAccessibility.Patches;

/// <summary>
///     Holds the active redraw module for native entrance-flow patches.
/// </summary>
internal static class SudanRedrawAccessibilityPatch
{
    /// <summary>
    /// Shared by the prompt lifecycle and the card move patch; null lets native movement run
    /// untouched.
    /// </summary>
    private static SudanRedrawAccessibilityModule? _module;

    internal static void Configure(SudanRedrawAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static SudanRedrawAccessibilityModule? GetModule()
    {
        return _module;
    }
}

/// <summary>
///     Captures the native redraw prompt after it becomes active.
/// </summary>
[HarmonyPatch(typeof(WizardRedrawDropper), nameof(WizardRedrawDropper.OnActive))]
internal static class SudanRedrawActivePatch
{
    [HarmonyPostfix]
    private static void Postfix(WizardRedrawDropper __instance)
    {
        SudanRedrawAccessibilityPatch.GetModule()?.Activate(__instance);
    }
}

/// <summary>
///     Clears redraw state before the native prompt deactivates.
/// </summary>
[HarmonyPatch(typeof(WizardRedrawDropper), nameof(WizardRedrawDropper.OnDeactive))]
internal static class SudanRedrawDeactivePatch
{
    [HarmonyPrefix]
    private static void Prefix(WizardRedrawDropper __instance)
    {
        SudanRedrawAccessibilityPatch.GetModule()?.Deactivate(__instance);
    }
}

/// <summary>
///     Consumes cursor input when the redraw module handles the move.
/// </summary>
[HarmonyPatch(typeof(CardController), nameof(CardController.OnMove))]
internal static class SudanRedrawMovePatch
{
    /// <summary>
    /// First priority so the redraw module can claim the move before other prefixes act on it.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    private static bool Prefix(CardController __instance, AxisEventData? eventData)
    {
        // Anything but a confirmed true, including a missing module, falls through to the native
        // handler.
        if (SudanRedrawAccessibilityPatch.GetModule()?.HandleMove(__instance, eventData) != true)
            return true;

        // Marks the axis event used so later listeners ignore it, then skips the native OnMove.
        eventData?.Use();
        return false;
    }
}
