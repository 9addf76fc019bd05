/*
 * Lets a CardStackSplitAccessibilityModule intercept submit, move and cancel events on cards. Each
 * prefix lets the game's handler run unless the module reports the event handled. Submit and
 * cancel also mark the event as used when they take it over.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace SultansGameAccessibility.Patches;

internal static class CardStackSplitAccessibilityPatch
{
    private static CardStackSplitAccessibilityModule? _module;

    internal static void Configure(CardStackSplitAccessibilityModule module) => _module = module;

    internal static void Reset() => _module = null;

    internal static CardStackSplitAccessibilityModule? GetModule() => _module;
}

[HarmonyPatch(typeof(CardController), nameof(CardController.OnSubmit))]
internal static class CardStackSplitSubmitPatch
{
    [HarmonyPrefix]
    private static bool Prefix(CardController __instance, BaseEventData eventData)
    {
        // Reads whether main Enter or numpad Enter is held at this moment and passes the result to
        // the module along with the card. A missing keyboard counts as not pressed.
        var keyboard = Keyboard.current;
        var enterPressed = keyboard?.enterKey?.isPressed == true ||
                            keyboard?.numpadEnterKey?.isPressed == true;
        if (CardStackSplitAccessibilityPatch.GetModule()?.HandleSubmit(__instance, enterPressed) != true)
            return true;
        // Marks the event used before skipping the original, so it is treated as consumed.
        // eventData may be null.
        eventData?.Use();
        return false;
    }
}

[HarmonyPatch(typeof(CardController), nameof(CardController.OnMove))]
internal static class CardStackSplitMovePatch
{
    [HarmonyPrefix]
    private static bool Prefix(CardController __instance, AxisEventData eventData)
        => CardStackSplitAccessibilityPatch.GetModule()?.HandleMove(__instance, eventData) != true;
}

[HarmonyPatch(typeof(CardController), nameof(CardController.OnCancel))]
internal static class CardStackSplitCancelPatch
{
    [HarmonyPrefix]
    private static bool Prefix(CardController __instance, BaseEventData eventData)
    {
        if (CardStackSplitAccessibilityPatch.GetModule()?.HandleCancel(__instance) != true) return true;
        eventData?.Use();
        return false;
    }
}
