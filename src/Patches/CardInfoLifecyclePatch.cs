/*
 * Sends the card info panel's show, deactivate, close and move events to a shared
 * CardInfoAccessibilityModule, and notifies it after the beginner guide closes. The same
 * CardInfoNewController methods are also patched for the equipment module, so the two modules
 * receive these events independently of each other.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches;

internal static class CardInfoLifecyclePatch
{
    private static CardInfoAccessibilityModule? _module;

    internal static void Configure(CardInfoAccessibilityModule module) => _module = module;
    internal static void Reset() => _module = null;
    internal static CardInfoAccessibilityModule? GetModule() => _module;
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.Show))]
internal static class CardInfoShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(CardInfoNewController __instance)
        => CardInfoLifecyclePatch.GetModule()?.Activate(__instance);
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.OnDeactive))]
internal static class CardInfoDeactivePatch
{
    [HarmonyPrefix]
    private static void Prefix(CardInfoNewController __instance)
        => CardInfoLifecyclePatch.GetModule()?.Deactivate(__instance);
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.OnClose))]
internal static class CardInfoClosePatch
{
    [HarmonyPrefix]
    private static void Prefix(CardInfoNewController __instance)
        => CardInfoLifecyclePatch.GetModule()?.Deactivate(__instance);
}

[HarmonyPatch(typeof(CardInfoNewController), nameof(CardInfoNewController.HandleMove))]
internal static class CardInfoMovePatch
{
    /// <summary>
    /// Returns false, skipping the game's HandleMove, only when the module reports that it handled
    /// the move from the given selectable.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(CardInfoNewController __instance, Selectable selectable,
        AxisEventData eventData)
        => CardInfoLifecyclePatch.GetModule()?.HandleMove(__instance, selectable, eventData) != true;
}

[HarmonyPatch(typeof(BeginGuideController), nameof(BeginGuideController.OnClose))]
internal static class CardInfoBeginGuideClosePatch
{
    /// <summary>
    /// Takes no instance, because the module is only told that a guide has closed.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix() => CardInfoLifecyclePatch.GetModule()?.HandleBeginGuideClosed();
}
