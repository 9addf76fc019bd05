/*
 * Drives narration for the two dice prompts of a rite result: a preparation prompt that is only
 * announced, and a count prompt that becomes interactive. Show on either controller prepares the
 * module, and the end of each animation then announces or activates. Closing is reported
 * separately for each prompt. While the count prompt is active, the module can consume Selectable
 * moves and veto the native confirm. It is also told after gold is added or canceled and after a
 * redraw is chosen or canceled. Hide and both confirm handlers all lead to HandleClosed.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches
{
    internal static class RiteResultDiceAccessibilityPatch
    {
        private static RiteResultDiceAccessibilityModule? _module;

        internal static void Configure(RiteResultDiceAccessibilityModule module) => _module = module;

        internal static void Reset() => _module = null;

        internal static RiteResultDiceAccessibilityModule? GetModule() => _module;
    }

    /// <summary>
    /// The preparation prompt and the count prompt both call PreparePrompt on Show, but only the count
    /// prompt's animation end calls Activate; the preparation prompt only announces.
    /// </summary>
    [HarmonyPatch(typeof(RiteResultDicePromptController), nameof(RiteResultDicePromptController.Show))]
    internal static class RiteResultDicePreparationShowPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDicePromptController __instance)
        {
            RiteResultDiceAccessibilityPatch.GetModule()?.PreparePrompt(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDicePromptController), nameof(RiteResultDicePromptController.OnAnimationDone))]
    internal static class RiteResultDicePreparationAnimationPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDicePromptController __instance)
        {
            // Fires after the preparation animation ends, so the announcement comes after the
            // animation rather than at Show, where PreparePrompt already ran.
            RiteResultDiceAccessibilityPatch.GetModule()?.AnnouncePreparation(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDicePromptController), nameof(RiteResultDicePromptController.Hide))]
    internal static class RiteResultDicePreparationHidePatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDicePromptController __instance)
        {
            // The two prompts report closing through separate methods: HandlePreparationClosed
            // here, and HandleClosed for the count prompt.
            RiteResultDiceAccessibilityPatch.GetModule()?.HandlePreparationClosed(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), nameof(RiteResultDiceCountPromptController.Show))]
    internal static class RiteResultDiceShowPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            RiteResultDiceAccessibilityPatch.GetModule()?.PreparePrompt(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), nameof(RiteResultDiceCountPromptController.OnAnimationDone))]
    internal static class RiteResultDiceAnimationPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            // Activation waits for OnAnimationDone, so input handling starts only once the count
            // prompt's animation has finished.
            RiteResultDiceAccessibilityPatch.GetModule()?.Activate(__instance);
        }
    }

    [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnMove))]
    internal static class RiteResultDiceMovePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Selectable __instance, AxisEventData eventData)
        {
            // Consumes a move when HandleMove returns true. With no module, the ?? false default
            // lets every Selectable move normally. The rite panel and settings hooks also add
            // prefixes to Selectable.OnMove.
            return !(RiteResultDiceAccessibilityPatch.GetModule()?.HandleMove(__instance, eventData) ?? false);
        }
    }

    /// <summary>
    /// The method is named by string because nameof cannot reference it from here. If no method of
    /// that name is found, Harmony cannot apply this patch.
    /// </summary>
    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), "OnConfirm")]
    internal static class RiteResultDicePanelConfirmPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(RiteResultDiceCountPromptController __instance)
        {
            // Unlike the move hooks, this defaults to true: without a module the native confirm
            // always runs, and with one it runs only when ShouldRunNativePanelConfirm allows it.
            return RiteResultDiceAccessibilityPatch.GetModule()?.ShouldRunNativePanelConfirm(__instance) ?? true;
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), "OnGoldAdd")]
    internal static class RiteResultDiceGoldAddPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            // A postfix, so the module sees the prompt after the game has applied the added gold.
            RiteResultDiceAccessibilityPatch.GetModule()?.HandleGoldAdded(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), "OnGoldCancel")]
    internal static class RiteResultDiceGoldCancelPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            // Gold and redraw each have separate select and cancel handlers, and all four run
            // after the game's own method.
            RiteResultDiceAccessibilityPatch.GetModule()?.HandleGoldCanceled(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), "OnRedraw")]
    internal static class RiteResultDiceRedrawPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            RiteResultDiceAccessibilityPatch.GetModule()?.HandleRedrawSelected(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), "OnRedrawCancel")]
    internal static class RiteResultDiceRedrawCancelPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            RiteResultDiceAccessibilityPatch.GetModule()?.HandleRedrawCanceled(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), nameof(RiteResultDiceCountPromptController.Hide))]
    internal static class RiteResultDiceHidePatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            // Hide, OnGoldConfirm and OnRedrawConfirm all end in HandleClosed. If a confirm path
            // also hides the prompt, HandleClosed is reached twice for one prompt.
            RiteResultDiceAccessibilityPatch.GetModule()?.HandleClosed(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), "OnGoldConfirm")]
    internal static class RiteResultDiceGoldConfirmPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            RiteResultDiceAccessibilityPatch.GetModule()?.HandleClosed(__instance);
        }
    }

    [HarmonyPatch(typeof(RiteResultDiceCountPromptController), "OnRedrawConfirm")]
    internal static class RiteResultDiceRedrawConfirmPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RiteResultDiceCountPromptController __instance)
        {
            RiteResultDiceAccessibilityPatch.GetModule()?.HandleClosed(__instance);
        }
    }
}
