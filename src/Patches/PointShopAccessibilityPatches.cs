/*
 * Connects the point shop controller to its accessibility module. Enabling the shop activates the
 * module, toggling a filter is reported after the filter has been applied, and disabling any panel
 * is reported before that panel's own logic runs. The module sits in a static slot that Configure
 * sets and Reset clears, so every hook does nothing outside that window.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches
{
    [HarmonyPatch(typeof(PointShopController), nameof(PointShopController.OnEnable))]
    internal static class PointShopAccessibilityEnablePatch
    {
        [HarmonyPostfix]
        private static void Postfix(PointShopController __instance)
        {
            PointShopAccessibilityPatch.GetModule()?.Activate(__instance);
        }
    }

    [HarmonyPatch(typeof(PointShopController), nameof(PointShopController.ToggleFilter))]
    internal static class PointShopAccessibilityFilterPatch
    {
        [HarmonyPostfix]
        private static void Postfix(PointShopController __instance)
        {
            PointShopAccessibilityPatch.GetModule()?.HandleFilterChanged(__instance);
        }
    }

    /// <summary>
    /// Patches PanelBase.OnDisable for every panel in the game, so the module is handed each panel
    /// being disabled and not only the shop.
    /// </summary>
    [HarmonyPatch(typeof(PanelBase), nameof(PanelBase.OnDisable))]
    internal static class PointShopAccessibilityDisablePatch
    {
        [HarmonyPrefix]
        private static void Prefix(PanelBase __instance)
        {
            PointShopAccessibilityPatch.GetModule()?.HandlePanelDisabled(__instance);
        }
    }

    internal static class PointShopAccessibilityPatch
    {
        private static PointShopAccessibilityModule? _module;

        internal static void Configure(PointShopAccessibilityModule module) => _module = module;

        internal static void Reset() => _module = null;

        internal static PointShopAccessibilityModule? GetModule() => _module;
    }
}
