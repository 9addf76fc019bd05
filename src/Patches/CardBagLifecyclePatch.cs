/*
 * Routes hand-bag panel lifecycle, navigation, filter and sorting events from the game's UI
 * controllers into one shared CardBagAccessibilityModule. CardBagLifecyclePatch holds that module
 * in a static field, and every patch class fetches it through GetModule and does nothing while it
 * is null. Show and OnActive postfixes activate the module, while the OnDeactive, OnClose and Hide
 * prefixes run before the game tears the panel down. Prefixes that return bool let the module
 * consume an event, because returning false skips the game's own method. Filter opening and
 * closing are bracketed by a Begin call before the game's handler and a Handle call after it.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches;

internal static class CardBagLifecyclePatch
{
    /// <summary>
    /// Set by Configure and cleared by Reset. While it is null, every patch in this file is a no-op
    /// and the game's methods run unchanged.
    /// </summary>
    private static CardBagAccessibilityModule? _module;

    internal static void Configure(CardBagAccessibilityModule module) => _module = module;
    internal static void Reset() => _module = null;
    internal static CardBagAccessibilityModule? GetModule() => _module;
}

[HarmonyPatch(typeof(HandBagPanelController), nameof(HandBagPanelController.Show))]
internal static class CardBagShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(HandBagPanelController __instance)
        => CardBagLifecyclePatch.GetModule()?.Activate(__instance);
}

[HarmonyPatch(typeof(HandBagPanelController), nameof(HandBagPanelController.OnActive))]
internal static class CardBagActivePatch
{
    [HarmonyPostfix]
    private static void Postfix(HandBagPanelController __instance)
        => CardBagLifecyclePatch.GetModule()?.Activate(__instance);
}

[HarmonyPatch(typeof(HandBagPanelController), nameof(HandBagPanelController.OnDeactive))]
internal static class CardBagDeactivePatch
{
    [HarmonyPrefix]
    private static void Prefix(HandBagPanelController __instance)
        => CardBagLifecyclePatch.GetModule()?.HandlePanelDeactivated(__instance);
}

[HarmonyPatch(typeof(HandBagPanelController), nameof(HandBagPanelController.OnClose))]
internal static class CardBagClosePatch
{
    /// <summary>
    /// Returning false skips the game's OnClose entirely. When the module claims the close, the
    /// panel stays open and Deactivate is not called. Otherwise the module is deactivated first and
    /// the game then closes the panel.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(HandBagPanelController __instance)
    {
        var module = CardBagLifecyclePatch.GetModule();
        if (module?.TryHandleClose(__instance) == true) return false;
        module?.Deactivate(__instance);
        return true;
    }
}

[HarmonyPatch(typeof(HandBagPanelController), nameof(HandBagPanelController.Hide))]
internal static class CardBagHidePatch
{
    [HarmonyPrefix]
    private static void Prefix(HandBagPanelController __instance)
        => CardBagLifecyclePatch.GetModule()?.Deactivate(__instance);
}

[HarmonyPatch(typeof(HandBagController), nameof(HandBagController.MakeHandCardNavigation))]
internal static class CardBagNativeNavigationPatch
{
    [HarmonyPostfix]
    private static void Postfix(HandBagController __instance)
    {
        // Walks up the parent chain from the hand bag and refreshes only the nearest
        // HandBagPanelController found. If no ancestor carries that component, nothing is
        // refreshed.
        for (var transform = __instance?.transform; transform != null; transform = transform.parent)
        {
            var panel = transform.gameObject?.GetComponent<HandBagPanelController>();
            if (panel != null)
            {
                CardBagLifecyclePatch.GetModule()?.Refresh(panel);
                return;
            }
        }
    }
}

[HarmonyPatch(typeof(CardController), nameof(CardController.OnMove))]
internal static class CardBagCardFunctionMovePatch
{
    /// <summary>
    /// Skips the game's card move handler only when the module returns true. A null module or a
    /// false result lets the original run.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(CardController __instance, AxisEventData eventData)
        => CardBagLifecyclePatch.GetModule()?.HandleModifiedMove(__instance, eventData) != true;
}

[HarmonyPatch(typeof(Selectable), nameof(Selectable.OnMove))]
internal static class CardBagFunctionMovePatch
{
    /// <summary>
    /// Applies the same rule to Selectable.OnMove, passing the selectable itself to the module.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(Selectable __instance, AxisEventData eventData)
        => CardBagLifecyclePatch.GetModule()?.HandleModifiedMove(__instance, eventData) != true;
}

[HarmonyPatch(typeof(BagButtonController), nameof(BagButtonController.GenerateToggles))]
internal static class CardBagFilterGenerationPatch
{
    [HarmonyPostfix]
    private static void Postfix(BagButtonController __instance)
    {
        // The refresh targets the panel rather than the button controller, so a button without a
        // handBagPanel is ignored.
        if (__instance?.handBagPanel != null)
            CardBagLifecyclePatch.GetModule()?.Refresh(__instance.handBagPanel);
    }
}

[HarmonyPatch(typeof(BagButtonController), nameof(BagButtonController.OnShowClassifyClick))]
internal static class CardBagFilterOpenPatch
{
    /// <summary>
    /// BeginFilterOpen runs before the game's handler and HandleFilterVisibilityChanged runs after
    /// it. The module is therefore told both before the filter opens and again once the game has
    /// finished opening it.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(BagButtonController __instance)
        => CardBagLifecyclePatch.GetModule()?.BeginFilterOpen(__instance);

    [HarmonyPostfix]
    private static void Postfix(BagButtonController __instance)
    {
        if (__instance?.handBagPanel != null)
            CardBagLifecyclePatch.GetModule()?.HandleFilterVisibilityChanged(__instance);
    }
}

[HarmonyPatch(typeof(BagButtonController), nameof(BagButtonController.OnHideClassifyClick))]
internal static class CardBagFilterClosePatch
{
    /// <summary>
    /// Mirrors the open patch: BeginFilterClose runs before the game's close handler and
    /// HandleFilterClosed runs after it.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(BagButtonController __instance)
        => CardBagLifecyclePatch.GetModule()?.BeginFilterClose(__instance);

    [HarmonyPostfix]
    private static void Postfix(BagButtonController __instance)
    {
        if (__instance?.handBagPanel != null)
            CardBagLifecyclePatch.GetModule()?.HandleFilterClosed(__instance);
    }
}

[HarmonyPatch(typeof(BagButtonController), nameof(BagButtonController.OnToggle))]
internal static class CardBagClassificationChangedPatch
{
    [HarmonyPostfix]
    private static void Postfix(BagButtonController __instance, Toggle toggle)
        => CardBagLifecyclePatch.GetModule()?.HandleClassificationChanged(__instance, toggle);
}

[HarmonyPatch(typeof(HandBagPanelController), nameof(HandBagPanelController.SetAutoClassify))]
internal static class CardBagAutoClassifyChangedPatch
{
    [HarmonyPostfix]
    private static void Postfix(HandBagPanelController __instance)
        => CardBagLifecyclePatch.GetModule()?.HandleAutoClassifyChanged(__instance);
}

[HarmonyPatch(typeof(HandBagPanelController), nameof(HandBagPanelController.SortCards))]
internal static class CardBagSortCompletedPatch
{
    [HarmonyPostfix]
    private static void Postfix(HandBagPanelController __instance)
        => CardBagLifecyclePatch.GetModule()?.HandleSortCompleted(__instance);
}
