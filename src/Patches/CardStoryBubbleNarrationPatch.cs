/*
 * After a card's native ShowPop runs, forwards the card and its popup content string to the story
 * bubble narration module.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

[HarmonyPatch(typeof(CardController), nameof(CardController.ShowPop))]
internal static class CardStoryBubbleNarrationPatch
{
    private static DesktopStoryBubbleNarrationModule? _module;

    internal static void Configure(DesktopStoryBubbleNarrationModule module)
    {
        _module = module;
    }

    /// <summary>
    /// After Reset, popups go unread until Configure is called again.
    /// </summary>
    internal static void Reset()
    {
        _module = null;
    }

    [HarmonyPostfix]
    private static void Postfix(CardController __instance, string content)
    {
        _module?.HandleCardShown(__instance, content);
    }
}
