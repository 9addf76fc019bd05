/*
 * Keeps one mod panel module in a static field that Configure sets and Reset clears. The patch
 * classes forward events from ModPanelController, ModItemController and PanelBase to that module
 * through GetModule. Each forward is skipped when no module is configured. OnEnable and
 * RefreshMods are hooked as prefixes, so the module acts before the game's body. Listing, action,
 * detail and item-completion hooks are postfixes that act after it. The two item hooks share one
 * handler and differ only by a string tag.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Activates the already-created mod browser only when its panel becomes visible.
/// </summary>
internal static class ModPanelAccessibilityPatch
{
    /// <summary>
    /// Null before Configure and after Reset. Every patch reads it only through GetModule.
    /// </summary>
    private static ModPanelAccessibilityModule _module;

    internal static void Configure(ModPanelAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static ModPanelAccessibilityModule GetModule()
    {
        return _module;
    }
}

[HarmonyPatch(typeof(ModPanelController), "OnEnable")]
internal static class ModPanelAccessibilityEnablePatch
{
    /// <summary>
    /// As a prefix, activation happens before the panel's own OnEnable body runs.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(ModPanelController __instance)
    {
        ModPanelAccessibilityPatch.GetModule()?.Activate(__instance);
    }
}

/// <summary>
/// Announces the visible network boundary without replacing the callback that
/// later draws the inherited list.
/// </summary>
[HarmonyPatch(typeof(ModPanelController), "RefreshMods")]
internal static class ModPanelAccessibilityRefreshStartPatch
{
    /// <summary>
    /// Runs before the game starts its refresh, so the module sees the start before any later
    /// ShowMods call.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(ModPanelController __instance)
    {
        ModPanelAccessibilityPatch.GetModule()?.HandleRefreshStarted(__instance);
    }
}

[HarmonyPatch(typeof(ModPanelController), "ShowMods")]
internal static class ModPanelAccessibilityRefreshResultPatch
{
    /// <summary>
    /// Postfix, so the module reads the list after the game has drawn it.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(ModPanelController __instance)
    {
        ModPanelAccessibilityPatch.GetModule()?.HandleModsShown(__instance);
    }
}

[HarmonyPatch(typeof(ModPanelController), "ActiveOrDeactiveCurrentSelection")]
internal static class ModPanelAccessibilityPrimaryActionPatch
{
    /// <summary>
    /// Runs after the game's own activate or deactivate step for the current selection.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(ModPanelController __instance)
    {
        ModPanelAccessibilityPatch.GetModule()?.HandlePrimaryAction(__instance);
    }
}

[HarmonyPatch(typeof(ModPanelController), "UploadOrDownloadCurrentSelection")]
internal static class ModPanelAccessibilitySecondaryActionPatch
{
    [HarmonyPostfix]
    private static void Postfix(ModPanelController __instance)
    {
        ModPanelAccessibilityPatch.GetModule()?.HandleSecondaryAction(__instance);
    }
}

[HarmonyPatch(typeof(ModPanelController), "ShowCurrentSelectionDetail")]
internal static class ModPanelAccessibilityDetailPatch
{
    [HarmonyPostfix]
    private static void Postfix(ModPanelController __instance)
    {
        ModPanelAccessibilityPatch.GetModule()?.HandleDetailShown(__instance);
    }
}

[HarmonyPatch(typeof(ModItemController), "OnModActived")]
internal static class ModPanelAccessibilityActivationCompletedPatch
{
    [HarmonyPostfix]
    private static void Postfix(ModItemController __instance)
    {
        // The "activation" tag separates this completion from the "download" one, since both go
        // through HandleItemChanged.
        ModPanelAccessibilityPatch.GetModule()
            ?.HandleItemChanged(__instance, "activation");
    }
}

[HarmonyPatch(typeof(ModItemController), "OnItemDownloaded")]
internal static class ModPanelAccessibilityDownloadCompletedPatch
{
    [HarmonyPostfix]
    private static void Postfix(ModItemController __instance)
    {
        ModPanelAccessibilityPatch.GetModule()
            ?.HandleItemChanged(__instance, "download");
    }
}

/// <summary>
/// Performs the module cleanup after the inherited disable animation finishes.
/// </summary>
[HarmonyPatch(typeof(PanelBase), "OnDisable")]
internal static class ModPanelAccessibilityDisablePatch
{
    /// <summary>
    /// Patches the shared PanelBase base, so every disabling panel is passed in, not only the mod
    /// panel.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(PanelBase __instance)
    {
        ModPanelAccessibilityPatch.GetModule()?.HandlePanelDisabled(__instance);
    }
}
