/*
 * Hooks the rite panel's lifecycle, keyboard movement, card submission, card dropping and help
 * buttons into one accessibility module held in RitePanelLifecyclePatch. Activate follows
 * OnActive, Suspend runs before OnDeactive, and Deactivate runs before OnClose. The initial slot
 * selection is reported once SelectFirstSlot finishes. Move prefixes let the module consume a
 * navigation step, CardSubmit is bracketed by Begin and End calls, ChooseSlotCard records its
 * target first, and DropCard's handler can be swapped before the drop is applied. Every hook does
 * nothing while no module is configured.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches
{
    internal static class RitePanelLifecyclePatch
    {
        private static RitePanelAccessibilityModule? _module;

        internal static void Configure(RitePanelAccessibilityModule module) => _module = module;

        internal static void Reset() => _module = null;

        internal static RitePanelAccessibilityModule? GetModule() => _module;
    }

    [HarmonyPatch(typeof(RitePanelShowController), nameof(RitePanelShowController.OnActive))]
    internal static class RitePanelActivePatch
    {
        [HarmonyPostfix]
        private static void Postfix(RitePanelShowController __instance)
        {
            RitePanelLifecyclePatch.GetModule()?.Activate(__instance);
        }
    }

    [HarmonyPatch(typeof(RitePanelShowController), nameof(RitePanelShowController.OnDeactive))]
    internal static class RitePanelDeactivePatch
    {
        [HarmonyPrefix]
        private static void Prefix(RitePanelShowController __instance)
        {
            RitePanelLifecyclePatch.GetModule()?.Suspend(__instance);
        }
    }

    [HarmonyPatch(typeof(RitePanelShowController), nameof(RitePanelShowController.OnClose))]
    internal static class RitePanelClosePatch
    {
        [HarmonyPrefix]
        private static void Prefix(RitePanelShowController __instance)
        {
            RitePanelLifecyclePatch.GetModule()?.Deactivate(__instance);
        }
    }

    [HarmonyPatch(typeof(RitePanelShowController), nameof(RitePanelShowController.SelectFirstSlot))]
    internal static class RitePanelInitialSelectionPatch
    {
        [HarmonyPostfix]
        private static void Postfix(RitePanelShowController __instance)
        {
            RitePanelLifecyclePatch.GetModule()?.HandleInitialSelectionCompleted(__instance);
        }
    }

    [HarmonyPatch(typeof(CardController), nameof(CardController.OnMove))]
    internal static class RitePanelHandCardMovePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(CardController __instance, AxisEventData eventData)
        {
            // Returns false, skipping the card's own OnMove, only when the module reports that it
            // handled the move. With no module, ?? false makes this return true, so the game moves
            // as usual.
            return !(RitePanelLifecyclePatch.GetModule()?.HandleHandCardMove(__instance, eventData) ?? false);
        }
    }

    [HarmonyPatch(typeof(CardSlotController), nameof(CardSlotController.OnMove))]
    internal static class RitePanelSlotMovePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(CardSlotController __instance, AxisEventData eventData)
        {
            // Same consume rule as the hand card hook: a handled move suppresses the slot's native
            // navigation.
            return !(RitePanelLifecyclePatch.GetModule()?.HandleSlotMove(__instance, eventData) ?? false);
        }
    }

    [HarmonyPatch(typeof(RitePanelShowController), nameof(RitePanelShowController.CardSubmit))]
    internal static class RitePanelCardSubmitPatch
    {
        [HarmonyPrefix]
        private static void Prefix(RitePanelShowController __instance, CardController cardController)
        {
            // Begin runs before CardSubmit and End runs after it, so state the module sets for the
            // submitted card covers the original call. If CardSubmit throws, the postfix does not
            // run and End is skipped.
            RitePanelLifecyclePatch.GetModule()?.BeginTargetedCardSubmit(__instance, cardController);
        }

        [HarmonyPostfix]
        private static void Postfix(RitePanelShowController __instance)
        {
            RitePanelLifecyclePatch.GetModule()?.EndTargetedCardSubmit(__instance);
        }
    }

    [HarmonyPatch(typeof(RitePanelShowController), nameof(RitePanelShowController.ChooseSlotCard))]
    internal static class RitePanelChooseSlotCardPatch
    {
        [HarmonyPrefix]
        private static void Prefix(RitePanelShowController __instance, CardSlotController controller)
        {
            // Recorded in a prefix, so the target is known before ChooseSlotCard acts on it.
            RitePanelLifecyclePatch.GetModule()?.RememberChosenTarget(__instance, controller);
        }
    }

    [HarmonyPatch(typeof(CardDropManager), nameof(CardDropManager.DropCard))]
    internal static class RitePanelCardDropPatch
    {
        [HarmonyPrefix]
        private static void Prefix(ref IDropHandler dropHandler, PointerEventData eventData)
        {
            // dropHandler is passed by ref, so the module can replace the handler that DropCard
            // then uses for this pointer event.
            RitePanelLifecyclePatch.GetModule()?.TryRedirectTargetedDrop(ref dropHandler, eventData);
        }
    }

    [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnMove))]
    internal static class RitePanelToolMovePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Selectable __instance, AxisEventData eventData)
        {
            // Patches Selectable.OnMove for every selectable in the game. A true result from
            // HandleToolMove cancels the native move for that step.
            return !(RitePanelLifecyclePatch.GetModule()?.HandleToolMove(__instance, eventData) ?? false);
        }
    }

    [HarmonyPatch(typeof(Button), nameof(Button.OnSubmit))]
    internal static class RitePanelHelpSubmitPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Button __instance)
        {
            // Runs after every Button submit, and the module is handed whichever button it was.
            RitePanelLifecyclePatch.GetModule()?.HandleHelpActivated(__instance);
        }
    }

    [HarmonyPatch(typeof(Button), nameof(Button.OnPointerClick))]
    internal static class RitePanelHelpPointerPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Button __instance, PointerEventData eventData)
        {
            // Only left clicks count, so right or middle clicks on a button never reach the help
            // handler.
            if (eventData.button == PointerEventData.InputButton.Left)
                RitePanelLifecyclePatch.GetModule()?.HandleHelpActivated(__instance);
        }
    }
}
