using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
///     Observes native wizard lifecycle without changing its flow.
/// </summary>
internal static class WizardNarrationLifecyclePatch
{
    /// <summary>
    /// One slot shared by the enable, disable, options and prompt patches.
    /// </summary>
    private static WizardNarrationModule? _module;

    internal static void Configure(WizardNarrationModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static WizardNarrationModule? GetModule()
    {
        return _module;
    }
}

/// <summary>
///     Notifies the module after the native controller is enabled.
/// </summary>
[HarmonyPatch(typeof(WizardController), nameof(WizardController.OnEnable))]
internal static class WizardNarrationEnablePatch
{
    [HarmonyPostfix]
    private static void Postfix(WizardController __instance)
    {
        WizardNarrationLifecyclePatch.GetModule()?.HandleEnabled(__instance);
    }
}

/// <summary>
///     Releases transient state after the native controller is disabled.
/// </summary>
[HarmonyPatch(typeof(WizardController), nameof(WizardController.OnDisable))]
internal static class WizardNarrationDisablePatch
{
    /// <summary>
    /// This postfix runs on the same OnDisable that the Sudan progress prefix also patches, so both
    /// modules are notified.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(WizardController __instance)
    {
        WizardNarrationLifecyclePatch.GetModule()?.HandleDisabled(__instance);
    }
}

/// <summary>
///     Notifies the module after native options are set.
/// </summary>
[HarmonyPatch(typeof(WizardController), nameof(WizardController.SetOptions))]
internal static class WizardNarrationOptionsPatch
{
    [HarmonyPostfix]
    private static void Postfix(WizardController __instance)
    {
        WizardNarrationLifecyclePatch.GetModule()?.HandleOptions(__instance);
    }
}

/// <summary>
///     Notifies the module after the native prompt changes.
/// </summary>
[HarmonyPatch(typeof(WizardController), nameof(WizardController.SetPrompt))]
internal static class WizardNarrationPromptPatch
{
    [HarmonyPostfix]
    private static void Postfix(WizardController __instance)
    {
        WizardNarrationLifecyclePatch.GetModule()?.HandlePromptChanged(__instance);
    }
}
