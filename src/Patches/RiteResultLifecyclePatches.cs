/*
 * Reports the rite result panel's flow to its accessibility module. Settlement activates the
 * module, and each DoNext is bracketed, with a call before the step and another after it. Appended
 * dice text, auto-play changes, operation card pop-ups and added rewards are passed on as they
 * happen. OnClose deactivates the module before the panel's own close logic runs. The prompt
 * narration hook also reads the static slot in RiteResultLifecyclePatch, to ask whether the reward
 * queue should be kept.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches
{
    internal static class RiteResultLifecyclePatch
    {
        private static RiteResultAccessibilityModule? _module;

        internal static void Configure(RiteResultAccessibilityModule module) => _module = module;

        internal static void Reset() => _module = null;

        internal static RiteResultAccessibilityModule? GetModule() => _module;
    }

    [HarmonyPatch(typeof(RiteResultPanelController), nameof(RiteResultPanelController.Settlement))]
    internal static class RiteResultSettlementPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultPanelController __instance)
        {
            // Settlement has no initial result text, so an empty one is passed.
            RiteResultLifecyclePatch.GetModule()?.Activate(__instance, string.Empty);
        }
    }

    [HarmonyPatch(typeof(RiteResultPanelController), nameof(RiteResultPanelController.DoNext))]
    internal static class RiteResultDoNextPatch
    {
        [HarmonyPrefix]
        private static void Prefix(RiteResultPanelController __instance)
        {
            RiteResultLifecyclePatch.GetModule()?.PrepareForAdvance(__instance);
        }

        [HarmonyPostfix]
        private static void Postfix(RiteResultPanelController __instance)
        {
            // Runs after DoNext, so the module sees the panel's next state; PrepareForAdvance has
            // already run before it.
            RiteResultLifecyclePatch.GetModule()?.HandleAdvanced(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultPanelController), nameof(RiteResultPanelController.AppendDicePrompt))]
    internal static class RiteResultAppendDicePromptPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultPanelController __instance, string text)
        {
            // Receives the same text argument that AppendDicePrompt was given, after it has been
            // appended.
            RiteResultLifecyclePatch.GetModule()?.HandleVisibleTextAppended(__instance, text);
        }
    }

    [HarmonyPatch(typeof(RiteResultPanelController), nameof(RiteResultPanelController.OnAutoPlay))]
    internal static class RiteResultAutoPlayPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultPanelController __instance)
        {
            RiteResultLifecyclePatch.GetModule()?.HandleAutoPlayChanged(__instance);
        }
    }

    [HarmonyPatch(typeof(OpCardNewController), nameof(OpCardNewController.ShowPop))]
    internal static class RiteResultOperationCardPopPatch
    {
        [HarmonyPostfix]
        private static void Postfix(OpCardNewController __instance)
        {
            RiteResultLifecyclePatch.GetModule()?.HandleOperationCardPop(__instance);
        }
    }

    /// <summary>
    /// AddNote is an extension method found by its string name. Harmony matches the postfix's
    /// parameters to the original's by name, so player, noteType, id, uid and count must keep those
    /// names.
    /// </summary>
    [HarmonyPatch(typeof(PlayerExtensions), "AddNote")]
    internal static class RiteResultRewardAddedPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Player player, NoteType noteType, int id, int uid, int count)
        {
            // Fires for every note added to a player, not only during a rite result, and the
            // module receives each one.
            RiteResultLifecyclePatch.GetModule()?.HandleRewardAdded(player, noteType, id, uid, count);
        }
    }

    [HarmonyPatch(typeof(RiteResultPanelController), nameof(RiteResultPanelController.OnClose))]
    internal static class RiteResultClosePatch
    {
        [HarmonyPrefix]
        private static void Prefix(RiteResultPanelController __instance)
        {
            RiteResultLifecyclePatch.GetModule()?.Deactivate(__instance);
        }
    }
}
