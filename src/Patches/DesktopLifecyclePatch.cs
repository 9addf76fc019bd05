using HarmonyLib;
using UnityEngine.EventSystems;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Reports the real lifecycle of the desktop rite scene.
/// </summary>
[HarmonyPatch(typeof(GameController), "OnActive")]
internal static class DesktopActivePatch
{
    [HarmonyPostfix]
    private static void Postfix(GameController __instance)
    {
        DesktopLifecyclePatch.GetModule()?.Activate(__instance);
    }
}

/// <summary>
/// Reports the real pause boundary of the desktop rite scene.
/// </summary>
[HarmonyPatch(typeof(GameController), "OnDeactive")]
internal static class DesktopDeactivePatch
{
    /// <summary>
    /// Runs as a prefix so the module suspends while the scene is still active.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(GameController __instance)
    {
        DesktopLifecyclePatch.GetModule()?.Suspend(__instance);
    }
}

/// <summary>
/// Reports the real destruction boundary of the desktop rite scene.
/// </summary>
[HarmonyPatch(typeof(GameController), "OnDestroy")]
internal static class DesktopDestroyPatch
{
    /// <summary>
    /// Prefix so the module can deactivate before the controller's objects are torn down.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(GameController __instance)
    {
        DesktopLifecyclePatch.GetModule()?.Deactivate(__instance);
    }
}

/// <summary>
/// Announces a desktop rite when it takes the selection.
/// </summary>
[HarmonyPatch(typeof(RiteController), "OnSelect")]
internal static class DesktopRiteSelectionPatch
{
    [HarmonyPostfix]
    private static void Postfix(RiteController __instance)
    {
        DesktopLifecyclePatch.GetModule()
            ?.HandleRiteSelection(__instance);
    }
}

/// <summary>
/// Replaces the game's silent left/right boundary handling.
/// </summary>
[HarmonyPatch(typeof(RiteController), "OnMove")]
internal static class DesktopRiteMovePatch
{
    [HarmonyPrefix]
    private static bool Prefix(
        RiteController __instance,
        AxisEventData eventData)
    {
        // Returning false skips the game's OnMove; the original still runs when no module is
        // configured or the module does not claim the move.
        return DesktopLifecyclePatch.GetModule()
            ?.HandleRiteMove(__instance, eventData) != true;
    }
}
