/*
 * Brackets PromptController.Show: the prefix lets the module prepare before Show runs, and the
 * postfix reports the shown prompt.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches
{
    [HarmonyPatch(typeof(PromptController), nameof(PromptController.Show))]
    internal static class PromptNarrationPatch
    {
        private static PromptNarrationModule? _module;

        internal static void Configure(PromptNarrationModule module) => _module = module;

        internal static void Reset() => _module = null;

        [HarmonyPrefix]
        private static void Prefix(PromptController __instance)
        {
            _module?.PrepareShow(__instance);
        }

        [HarmonyPostfix]
        private static void Postfix(PromptController __instance)
        {
            // True only when this module exists and the rite result module returns true from
            // ShouldPreserveRewardQueue("prompt"). If no rite result module is configured, null ==
            // true is false, so HandleShown receives true.
            var preserveRewardQueue = _module != null
                && RiteResultLifecyclePatch.GetModule()?.ShouldPreserveRewardQueue("prompt") == true;

            _module?.HandleShown(__instance, !preserveRewardQueue);
        }
    }
}
