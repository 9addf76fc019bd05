using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Gives difficulty selection explicit ownership of the desktop menu.
/// </summary>
internal static class DifficultyAccessibilityPatch
{
    /// <summary>
    /// Null until Configure and after Reset; every patch uses ?. so hooks are inert without a
    /// module.
    /// </summary>
    private static DifficultyAccessibilityModule _module;

    internal static void Configure(DifficultyAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static DifficultyAccessibilityModule GetModule()
    {
        return _module;
    }
}

/// <summary>
/// Starts tutorial selection only after the game has populated its items.
/// </summary>
[HarmonyPatch(typeof(GameController), "ShowDifficulty")]
internal static class DifficultyAccessibilityShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(GameController __instance)
    {
        // Fetches the component again from the GameObject rather than using the field directly; a
        // missing panel skips activation.
        DifficultyPanelController panel = __instance
            ?.difficultyPanelController
            ?.gameObject
            ?.GetComponent<DifficultyPanelController>();
        if (panel != null)
        {
            DifficultyAccessibilityPatch.GetModule()?.Activate(panel);
        }
    }
}

/// <summary>
/// Observes the game's own selection result without taking item events over.
/// </summary>
[HarmonyPatch(typeof(DifficultyItemController), "OnSelect")]
internal static class DifficultyAccessibilityItemPatch
{
    [HarmonyPostfix]
    private static void Postfix(DifficultyItemController __instance)
    {
        DifficultyAccessibilityPatch.GetModule()
            ?.HandleNarratorSelection(__instance);
    }
}

/// <summary>
/// Finalizes cancellation before the inherited back page reports closure.
/// </summary>
[HarmonyPatch(typeof(PanelBase), "OnDisable")]
internal static class DifficultyAccessibilityDisablePatch
{
    /// <summary>
    /// PanelBase.OnDisable fires for every panel, so the module must filter by instance itself.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(PanelBase __instance)
    {
        DifficultyAccessibilityPatch.GetModule()
            ?.HandlePanelDisabled(__instance);
    }
}
