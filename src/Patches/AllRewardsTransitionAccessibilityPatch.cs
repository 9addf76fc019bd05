using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Paired prefix and postfix let the module see controller state both before and after the native
/// reward branch, so it can compare the two.
/// </summary>
[HarmonyPatch(typeof(StoryController), nameof(StoryController.OnRewardAllClicked))]
internal static class StoryAccessibilityAllRewardsPatch
{
    /// <summary>
    ///     Prepares reward tracking before the native branch runs.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(StoryController __instance)
    {
        StoryAccessibilityPatch.GetModule()?.PrepareAllRewards(__instance);
    }

    /// <summary>
    ///     Synchronizes reward handling after the native branch returns.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(StoryController __instance)
    {
        StoryAccessibilityPatch.GetModule()?.HandleAllRewards(__instance);
    }
}

/// <summary>
///     Releases story accessibility state when the native story view closes.
/// </summary>
[HarmonyPatch(typeof(StoryController), nameof(StoryController.OnClose))]
internal static class StoryAccessibilityClosePatch
{
    /// <summary>
    ///     Clears controller references before the native close runs.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(StoryController __instance)
    {
        // Runs as a prefix so module references are dropped while the controller's fields are
        // still intact.
        StoryAccessibilityPatch.GetModule()?.Deactivate(__instance);
    }
}
