/*
 * Connects the card info panel's equipment actions to a shared CardEquipmentAccessibilityModule
 * held in CardEquipmentAccessibilityPatch. Show activates the module, and both OnDeactive and
 * OnClose deactivate it before the game's code runs. ToggleEquip and CardSubmit are each bracketed
 * by a Begin prefix and an End postfix, so the module sees every action start and finish. The two
 * cancel patches can skip the game's cancel handling whenever the module reports the cancel
 * handled. Like the other patches, everything is a no-op while no module is configured.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;

namespace SultansGameAccessibility.Patches;

internal static class CardEquipmentAccessibilityPatch
{
    private static CardEquipmentAccessibilityModule? _module;

    internal static void Configure(CardEquipmentAccessibilityModule module) => _module = module;
    internal static void Reset() => _module = null;
    internal static CardEquipmentAccessibilityModule? GetModule() => _module;
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.Show))]
internal static class CardEquipmentShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(CardInfoNewController __instance)
        => CardEquipmentAccessibilityPatch.GetModule()?.Activate(__instance);
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.OnDeactive))]
internal static class CardEquipmentDeactivePatch
{
    [HarmonyPrefix]
    private static void Prefix(CardInfoNewController __instance)
        => CardEquipmentAccessibilityPatch.GetModule()?.Deactivate(__instance);
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.OnClose))]
internal static class CardEquipmentClosePatch
{
    [HarmonyPrefix]
    private static void Prefix(CardInfoNewController __instance)
        => CardEquipmentAccessibilityPatch.GetModule()?.Deactivate(__instance);
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.ToggleEquip))]
internal static class CardEquipmentTogglePatch
{
    [HarmonyPrefix]
    private static void Prefix(CardInfoNewController __instance, CardEquipSlotController equipSlot)
        => CardEquipmentAccessibilityPatch.GetModule()?.BeginToggle(__instance, equipSlot);

    [HarmonyPostfix]
    private static void Postfix(CardInfoNewController __instance, CardEquipSlotController equipSlot)
        => CardEquipmentAccessibilityPatch.GetModule()?.EndToggle(__instance, equipSlot);
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.CardSubmit))]
internal static class CardEquipmentSubmitPatch
{
    [HarmonyPrefix]
    private static void Prefix(CardInfoNewController __instance, CardController cardController)
        => CardEquipmentAccessibilityPatch.GetModule()?.BeginCardSubmit(__instance, cardController);

    [HarmonyPostfix]
    private static void Postfix(CardInfoNewController __instance)
        => CardEquipmentAccessibilityPatch.GetModule()?.EndCardSubmit(__instance);
}

/// <summary>
/// Patches the base PanelBase.OnCancel, so the module receives each panel that reaches this method
/// and decides which cancels to consume.
/// </summary>
[HarmonyPatch(typeof(PanelBase), nameof(PanelBase.OnCancel))]
internal static class CardEquipmentPanelCancelPatch
{
    [HarmonyPrefix]
    private static bool Prefix(PanelBase __instance, BaseEventData baseEventData)
        => CardEquipmentAccessibilityPatch.GetModule()?.HandlePanelCancel(__instance) != true;
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.GamepadCancel))]
internal static class CardEquipmentGamepadCancelPatch
{
    /// <summary>
    /// When BeginGamepadCancel returns true, the original GamepadCancel is skipped. Harmony still
    /// runs postfixes after a skipping prefix, so EndGamepadCancel is called in both cases.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(CardInfoNewController __instance)
        => CardEquipmentAccessibilityPatch.GetModule()?.BeginGamepadCancel(__instance) != true;

    [HarmonyPostfix]
    private static void Postfix(CardInfoNewController __instance)
        => CardEquipmentAccessibilityPatch.GetModule()?.EndGamepadCancel(__instance);
}
