/*
 * Forwards option item selection and panel disabling to the option narration module; each hook
 * does nothing while no module is configured.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches
{
    [HarmonyPatch(typeof(OptionItemController), nameof(OptionItemController.OnSelect))]
    internal static class OptionNarrationItemPatch
    {
        [HarmonyPostfix]
        private static void Postfix(OptionItemController __instance)
        {
            OptionNarrationPatch.GetModule()?.HandleItemSelected(__instance);
        }
    }

    [HarmonyPatch(typeof(PanelBase), nameof(PanelBase.OnDisable))]
    internal static class OptionNarrationDisablePatch
    {
        /// <summary>
        /// A prefix, so the module sees the panel before OnDisable tears it down; it fires for
        /// every PanelBase, not only option panels.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(PanelBase __instance)
        {
            OptionNarrationPatch.GetModule()?.HandlePanelDisabled(__instance);
        }
    }
}
