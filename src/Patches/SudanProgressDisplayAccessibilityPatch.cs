using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
///     Holds the active Sudan progress module for the native display patches.
/// </summary>
internal static class SudanProgressAccessibilityPatch
{
    /// <summary>
    /// Shared by the show, hide and disable patches; null disables all three.
    /// </summary>
    private static SudanProgressAccessibilityModule? _module;

    internal static void Configure(SudanProgressAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static SudanProgressAccessibilityModule? GetModule()
    {
        return _module;
    }
}

/// <summary>
///     Starts Sudan progress keyboard focus after the native controller shows its cards.
/// </summary>
[HarmonyPatch(typeof(WizardController), nameof(WizardController.ShowAllSudanCard))]
internal static class SudanProgressShowPatch
{
    /// <summary>
    /// Postfix so the cards exist before keyboard focus starts on them.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(WizardController __instance)
    {
        SudanProgressAccessibilityPatch.GetModule()?.Activate(__instance);
    }
}

/// <summary>
///     Releases Sudan progress focus before the native controller hides its cards.
/// </summary>
[HarmonyPatch(typeof(WizardController), nameof(WizardController.HideAllSudanCard))]
internal static class SudanProgressHidePatch
{
    /// <summary>
    /// Prefix so focus is released while the cards are still present.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(WizardController __instance)
    {
        SudanProgressAccessibilityPatch.GetModule()?.Deactivate(__instance);
    }
}

/// <summary>
///     Clears retained references when Unity disables the controller directly.
/// </summary>
[HarmonyPatch(typeof(WizardController), nameof(WizardController.OnDisable))]
internal static class SudanProgressControllerDisablePatch
{
    /// <summary>
    /// Covers disables that skip HideAllSudanCard; Deactivate may therefore run twice for one
    /// controller.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(WizardController __instance)
    {
        SudanProgressAccessibilityPatch.GetModule()?.Deactivate(__instance);
    }
}
