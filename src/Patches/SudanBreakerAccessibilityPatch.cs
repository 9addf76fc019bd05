using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
///     Holds the active Sudan notice module for native lifecycle patches.
/// </summary>
internal static class SudanBreakerAccessibilityPatch
{
    /// <summary>
    /// A single static slot shared by every breaker patch below; Reset makes all of them no-ops at
    /// once.
    /// </summary>
    private static SudanBreakerAccessibilityModule? _module;

    internal static void Configure(SudanBreakerAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static SudanBreakerAccessibilityModule? GetModule()
    {
        return _module;
    }
}

/// <summary>
///     Observes the completed notice validation without altering native branching.
/// </summary>
[HarmonyPatch(typeof(SudanBreakerNewController), nameof(SudanBreakerNewController.ValidateNotice))]
internal static class SudanBreakerNoticePatch
{
    /// <summary>
    /// A postfix, so the module sees the notice only after native validation has finished and
    /// cannot change its branching.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(SudanBreakerNewController __instance)
    {
        SudanBreakerAccessibilityPatch.GetModule()?.HandleNoticeValidated(__instance);
    }
}

/// <summary>
///     Observes entry into native wait state.
/// </summary>
[HarmonyPatch(typeof(SudanBreakerNewController), nameof(SudanBreakerNewController.WaitClick))]
internal static class SudanBreakerWaitClickPatch
{
    /// <summary>
    /// Observes after WaitClick returns, when the controller has entered its wait state.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(SudanBreakerNewController __instance)
    {
        SudanBreakerAccessibilityPatch.GetModule()?.HandleWaitClick(__instance);
    }
}

/// <summary>
///     Sends native clicks through the module before the native handler runs.
/// </summary>
[HarmonyPatch(typeof(SudanBreakerNewController), nameof(SudanBreakerNewController.OnPointerClick))]
internal static class SudanBreakerPointerClickPatch
{
    /// <summary>
    ///     Captures completion before the native click handler runs.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(SudanBreakerNewController __instance)
    {
        // Must run before the native click handler, which may advance or complete the notice and
        // lose the state the module reads.
        SudanBreakerAccessibilityPatch.GetModule()?.HandleNativeClick(__instance);
    }
}

/// <summary>
///     Clears accessibility target references when the native controller is destroyed.
/// </summary>
[HarmonyPatch(typeof(SudanBreakerNewController), nameof(SudanBreakerNewController.OnDestroy))]
internal static class SudanBreakerDestroyPatch
{
    /// <summary>
    /// Prefix so the module releases its references while the controller object is still alive.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(SudanBreakerNewController __instance)
    {
        SudanBreakerAccessibilityPatch.GetModule()?.HandleDestroyed(__instance);
    }
}
