using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Gives the already-created help panel an explicit accessibility owner.
/// </summary>
internal static class HelpPanelAccessibilityPatch
{
    /// <summary>
    /// Null until Configure and after Reset; all help hooks are inert without it.
    /// </summary>
    private static HelpPanelAccessibilityModule _module;

    internal static void Configure(HelpPanelAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static HelpPanelAccessibilityModule GetModule()
    {
        return _module;
    }
}

/// <summary>
/// Starts the existing desktop help presentation from the game's own lifecycle.
/// </summary>
[HarmonyPatch(typeof(GameController), "OnActive")]
internal static class DesktopMainHelpReadyPatch
{
    /// <summary>
    /// Shares GameController.OnActive with DesktopActivePatch; both postfixes run.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(GameController __instance)
    {
        HelpPanelAccessibilityPatch.GetModule()
            ?.HandleDesktopReady(__instance);
    }
}

/// <summary>
/// Finalizes help ownership when the active desktop scene is destroyed.
/// </summary>
[HarmonyPatch(typeof(GameController), "OnDestroy")]
internal static class DesktopMainHelpDestroyPatch
{
    /// <summary>
    /// Prefix so help ownership ends before desktop objects are destroyed.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(GameController __instance)
    {
        HelpPanelAccessibilityPatch.GetModule()
            ?.HandleDesktopDestroyed(__instance);
    }
}

/// <summary>
/// Observes the game's own help-panel activation instead of duplicating its
/// slideshow or gamepad event handling.
/// </summary>
[HarmonyPatch(typeof(HelpPanelController), "OnShow")]
internal static class HelpPanelShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(HelpPanelController __instance)
    {
        HelpPanelAccessibilityPatch.GetModule()
            ?.HandlePanelShown(__instance);
    }
}

/// <summary>
/// Confirms that the visible page and shared announcement belong together.
/// </summary>
[HarmonyPatch(typeof(HelpPanelController), "ShowSlide")]
internal static class HelpPanelSlidePatch
{
    [HarmonyPostfix]
    private static void Postfix(HelpPanelController __instance, string type)
    {
        HelpPanelAccessibilityPatch.GetModule()
            ?.HandleSlideShown(__instance, type);
    }
}

/// <summary>
/// Reports page changes after the game's own previous and next handlers.
/// </summary>
[HarmonyPatch(typeof(HelpPanelController), "OnPrev")]
internal static class HelpPanelPreviousPatch
{
    [HarmonyPostfix]
    private static void Postfix(HelpPanelController __instance)
    {
        // The direction string tells the module which handler fired.
        HelpPanelAccessibilityPatch.GetModule()
            ?.HandlePageChanged(__instance, "previous");
    }
}

[HarmonyPatch(typeof(HelpPanelController), "OnNext")]
internal static class HelpPanelNextPatch
{
    [HarmonyPostfix]
    private static void Postfix(HelpPanelController __instance)
    {
        HelpPanelAccessibilityPatch.GetModule()
            ?.HandlePageChanged(__instance, "next");
    }
}

/// <summary>
/// Settles after the inherited panel's close animation and deactivation path.
/// </summary>
[HarmonyPatch(typeof(PanelBase), "OnDisable")]
internal static class HelpPanelDisablePatch
{
    /// <summary>
    /// Fires for every PanelBase; the module must recognise its own panel.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(PanelBase __instance)
    {
        HelpPanelAccessibilityPatch.GetModule()
            ?.HandlePanelDisabled(__instance);
    }
}
