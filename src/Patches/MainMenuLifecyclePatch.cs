using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Connects the main menu's concrete UI lifecycle to its accessibility module.
/// </summary>
[HarmonyPatch(typeof(StartController), "Start")]
internal static class MainMenuStartPatch
{
    /// <summary>
    /// Kept on the patch class so sibling patches reach both modules through its getters.
    /// </summary>
    private static MainMenuAccessibilityModule _module;
    private static MainMenuNoticeNarrationModule _noticeModule;

    internal static void Configure(
        MainMenuAccessibilityModule module,
        MainMenuNoticeNarrationModule noticeModule)
    {
        _module = module;
        _noticeModule = noticeModule;
    }

    internal static void Reset()
    {
        _module = null;
        _noticeModule = null;
    }

    internal static MainMenuAccessibilityModule GetModule()
    {
        return _module;
    }

    internal static MainMenuNoticeNarrationModule GetNoticeModule()
    {
        return _noticeModule;
    }

    [HarmonyPostfix]
    private static void AfterStart(StartController __instance)
    {
        _module?.Activate(__instance);
        // The menu module activates first so its NoticeControl exists when the notice module
        // starts.
        _noticeModule?.Activate(__instance, _module?.NoticeControl);
    }
}

/// <summary>
/// Removes module references when the inherited menu occurrence is destroyed.
/// </summary>
[HarmonyPatch(typeof(StartController), "OnDestroy")]
internal static class MainMenuDestroyPatch
{
    [HarmonyPrefix]
    private static void BeforeDestroy(StartController __instance)
    {
        // The notice module is torn down in the prefix, before the menu module in the postfix,
        // reversing the activation order.
        MainMenuStartPatch.GetNoticeModule()?.Deactivate(__instance);
    }

    [HarmonyPostfix]
    private static void AfterDestroy(StartController __instance)
    {
        MainMenuStartPatch.GetModule()?.Deactivate(__instance);
    }
}

/// <summary>
/// Intercepts the inherited mask's disable continuation without bypassing its
/// page visibility and focus management.
/// </summary>
[HarmonyPatch(typeof(PanelBase), "OnDisable")]
internal static class MainMenuBlockingMaskDisabledPatch
{
    /// <summary>
    /// Postfix, unlike the other OnDisable hooks, so the module reacts after the game's own disable
    /// handling.
    /// </summary>
    [HarmonyPostfix]
    private static void AfterDisable(PanelBase __instance)
    {
        MainMenuStartPatch.GetModule()?.HandlePanelDisabled(__instance);
    }
}
