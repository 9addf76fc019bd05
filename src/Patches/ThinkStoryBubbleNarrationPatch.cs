/*
 * After a think controller's native ShowPop runs, passes only that controller to the shared story
 * bubble narration module.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

[HarmonyPatch(typeof(ThinkController), nameof(ThinkController.ShowPop))]
internal static class ThinkStoryBubbleNarrationPatch
{
    private static DesktopStoryBubbleNarrationModule? _module;

    internal static void Configure(DesktopStoryBubbleNarrationModule module)
    {
        _module = module;
    }

    /// <summary>
    /// Clearing the module makes the postfix do nothing until Configure runs again.
    /// </summary>
    internal static void Reset()
    {
        _module = null;
    }

    [HarmonyPostfix]
    private static void Postfix(ThinkController __instance)
    {
        _module?.HandleThinkShown(__instance);
    }
}
