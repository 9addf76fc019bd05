/*
 * Reports the story screen's activity to its accessibility module. Enabling the screen activates
 * the module, and item clicks, sort changes and reward claims are passed on after the game has
 * handled them. The reward click is bracketed, so the module prepares before OnRewardClicked and
 * reacts after it.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches
{
    internal static class StoryAccessibilityPatch
    {
        private static StoryAccessibilityModule? _module;

        internal static void Configure(StoryAccessibilityModule module) => _module = module;

        internal static void Reset() => _module = null;

        internal static StoryAccessibilityModule? GetModule() => _module;
    }

    [HarmonyPatch(typeof(StoryController), nameof(StoryController.OnEnable))]
    internal static class StoryAccessibilityEnablePatch
    {
        [HarmonyPostfix]
        private static void Postfix(StoryController __instance)
        {
            StoryAccessibilityPatch.GetModule()?.Activate(__instance);
        }
    }

    [HarmonyPatch(typeof(StoryController), "OnItemClicked")]
    internal static class StoryAccessibilityItemPatch
    {
        [HarmonyPostfix]
        private static void Postfix(StoryController __instance, StoryItemController item)
        {
            // OnItemClicked is patched by its string name. The clicked item is passed through, so
            // the module knows which entry was chosen.
            StoryAccessibilityPatch.GetModule()?.HandleItemClicked(__instance, item);
        }
    }

    [HarmonyPatch(typeof(StoryController), nameof(StoryController.OnSortClicked))]
    internal static class StoryAccessibilitySortPatch
    {
        [HarmonyPostfix]
        private static void Postfix(StoryController __instance)
        {
            StoryAccessibilityPatch.GetModule()?.HandleSortChanged(__instance);
        }
    }

    [HarmonyPatch(typeof(StoryController), nameof(StoryController.OnRewardClicked))]
    internal static class StoryAccessibilityRewardPatch
    {
        [HarmonyPrefix]
        private static void Prefix(StoryController __instance)
        {
            // PrepareReward runs before OnRewardClicked, so the module can record the screen as it
            // was before the click is handled.
            StoryAccessibilityPatch.GetModule()?.PrepareReward(__instance);
        }

        [HarmonyPostfix]
        private static void Postfix(StoryController __instance)
        {
            StoryAccessibilityPatch.GetModule()?.HandleReward(__instance);
        }
    }
}
