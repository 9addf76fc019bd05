/*
 * After a rite's native ShowPop runs, passes only the rite controller to the shared story bubble
 * narration module.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

[HarmonyPatch(typeof(RiteController), nameof(RiteController.ShowPop))]
internal static class RiteStoryBubbleNarrationPatch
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
    private static void Postfix(RiteController __instance)
    {
        _module?.HandleRiteShown(__instance);
    }
}
