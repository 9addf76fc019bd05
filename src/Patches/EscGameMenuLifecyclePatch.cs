using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Connects the desktop menu's own lifecycle to accessible ownership.
/// </summary>
internal static class EscGameMenuLifecyclePatch
{
    /// <summary>
    /// Null until Configure and after Reset; every hook is inert without a module.
    /// </summary>
    private static EscGameMenuAccessibilityModule _module;

    internal static void Configure(EscGameMenuAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static EscGameMenuAccessibilityModule GetModule()
    {
        return _module;
    }
}

/// <summary>
/// Starts the rite menu only after its slideshow has opened.
/// </summary>
[HarmonyPatch(typeof(GameController), "ShowMenu")]
internal static class EscGameMenuShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(GameController __instance)
    {
        // A null menu controller skips activation.
        ESCGameController controller = __instance.escGameController;
        if (controller != null)
        {
            EscGameMenuLifecyclePatch.GetModule()?.Activate(controller);
        }
    }
}

/// <summary>
/// Finalizes the rite menu while its closing slideshow can still read state.
/// </summary>
[HarmonyPatch(typeof(ESCGameController), "OnClose")]
internal static class EscGameMenuClosePatch
{
    /// <summary>
    /// Prefix so state is read before the game's close logic runs.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(ESCGameController __instance)
    {
        EscGameMenuLifecyclePatch.GetModule()?.Deactivate(__instance);
    }
}
