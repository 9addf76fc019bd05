/*
 * Postfix on OptionController.Show that hands the shown controller to the option narration module.
 * It also passes a flag that is false only when the rite result module asks to keep its reward
 * queue for "option".
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Announces change conditions through the game's own detail presentation.
/// </summary>
[HarmonyPatch(typeof(OptionController), "Show")]
internal static class OptionNarrationPatch
{
    private static OptionNarrationModule _module;

    internal static void Configure(OptionNarrationModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static OptionNarrationModule GetModule()
    {
        return _module;
    }

    [HarmonyPostfix]
    private static void Postfix(OptionController __instance)
    {
        // False when this module is null, since the rite result module is then never asked. A null
        // rite result module gives null, and null == true is false, so HandleShown receives true.
        bool preserveRewardQueue = _module != null
            && RiteResultLifecyclePatch.GetModule()
                ?.ShouldPreserveRewardQueue("option") == true;
        _module?.HandleShown(__instance, !preserveRewardQueue);
    }
}
