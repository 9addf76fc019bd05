using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Settles focus after the inherited completion waterfall loads its first step.
/// </summary>
internal static class GameEndAccessibilityPatch
{
    /// <summary>
    /// Null until Configure and after Reset; all end-screen hooks go through it.
    /// </summary>
    private static GameEndAccessibilityModule _module;

    internal static void Configure(GameEndAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static GameEndAccessibilityModule GetModule()
    {
        return _module;
    }
}

/// <summary>
/// Patches the compiler-generated iterator behind DoInit; the nested type name is build-specific.
/// </summary>
[HarmonyPatch(typeof(OverNewController._DoInit_d__18), "MoveNext")]
internal static class GameEndInitializationPatch
{
    [HarmonyPostfix]
    private static void Postfix(
        OverNewController._DoInit_d__18 __instance,
        bool __result)
    {
        // MoveNext returns false only once the coroutine has finished, so initialization is
        // reported once, after the last step.
        if (!__result)
        {
            GameEndAccessibilityPatch.GetModule()
                ?.HandleInitialized(__instance.__4__this);
        }
    }
}

/// <summary>
/// Clears stale reward speech and records a transient presentation state.
/// </summary>
[HarmonyPatch(typeof(OverNewController), "DoNext")]
internal static class GameEndAdvancePatch
{
    [HarmonyPrefix]
    private static void Prefix(
        OverNewController __instance,
        out OverNewController.Stage __state)
    {
        // Captures the stage before DoNext changes it, so the postfix can compare the old stage
        // with the new one.
        __state = __instance.stage;
        GameEndAccessibilityPatch.GetModule()?.PrepareForAdvance(__instance);
    }

    [HarmonyPostfix]
    private static void Postfix(
        OverNewController __instance,
        OverNewController.Stage __state)
    {
        GameEndAccessibilityPatch.GetModule()
            ?.HandleAdvanced(__instance, __state);
    }
}

/// <summary>
/// Moves from the inherited advance button into story navigation.
/// </summary>
[HarmonyPatch(typeof(OverNewController), "StartStory")]
internal static class GameEndStoryPatch
{
    [HarmonyPostfix]
    private static void Postfix(OverNewController __instance)
    {
        GameEndAccessibilityPatch.GetModule()?.HandleStoryStarted(__instance);
    }
}

/// <summary>
/// Starts after-story speech from the inherited text-completion callback.
/// </summary>
[HarmonyPatch(typeof(OverNewController), "OnAfterStoryShowed")]
internal static class GameEndAfterStoryPatch
{
    [HarmonyPostfix]
    private static void Postfix(OverNewController __instance)
    {
        GameEndAccessibilityPatch.GetModule()
            ?.HandleAfterStoryShown(__instance);
    }
}

/// <summary>
/// Refreshes progress and the inherited button after either inline chevron.
/// </summary>
[HarmonyPatch(typeof(OverNewStep2StoryController), "OnPrev")]
internal static class GameEndAfterStoryPreviousPatch
{
    [HarmonyPostfix]
    private static void Postfix(OverNewStep2StoryController __instance)
    {
        GameEndAccessibilityPatch.GetModule()
            ?.HandleAfterStoryChanged(__instance);
    }
}

/// <summary>
/// Same refresh as OnPrev, so both chevrons keep progress in step.
/// </summary>
[HarmonyPatch(typeof(OverNewStep2StoryController), "OnNext")]
internal static class GameEndAfterStoryNextPatch
{
    [HarmonyPostfix]
    private static void Postfix(OverNewStep2StoryController __instance)
    {
        GameEndAccessibilityPatch.GetModule()
            ?.HandleAfterStoryChanged(__instance);
    }
}

/// <summary>
/// Replays level-up speech through the inherited result page.
/// </summary>
[HarmonyPatch(typeof(OverNewController), "OnResultShowed")]
internal static class GameEndResultPatch
{
    /// <summary>
    /// The prefix prepares before the result page runs and the postfix speaks after it, so the
    /// speech matches the shown content.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(OverNewController __instance)
    {
        GameEndAccessibilityPatch.GetModule()?.PrepareResult(__instance);
    }

    [HarmonyPostfix]
    private static void Postfix(OverNewController __instance)
    {
        GameEndAccessibilityPatch.GetModule()
            ?.HandleResultShown(__instance);
    }
}

/// <summary>
/// Giving the player full focus ownership.
/// </summary>
[HarmonyPatch(typeof(OverNewStep3Controller), "OnMain")]
internal static class GameEndMainPatch
{
    /// <summary>
    /// Prefix so the module can act before the game's OnMain continues.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(OverNewStep3Controller __instance)
    {
        GameEndAccessibilityPatch.GetModule()?.HandleMain(__instance);
    }
}

/// <summary>
/// Finalizes the inherited waterfall at the end of its small hide animation.
/// </summary>
[HarmonyPatch(typeof(OverNewController), "Hide")]
internal static class GameEndHidePatch
{
    /// <summary>
    /// Prefix so finalization happens while the waterfall can still be read.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(OverNewController __instance)
    {
        GameEndAccessibilityPatch.GetModule()?.Deactivate(__instance);
    }
}
