using HarmonyLib;
using SultansGameAccessibility.Modules;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Patches;

/// <summary>
/// Gives the already-created gallery an explicit accessibility owner.
/// </summary>
internal static class GalleryAccessibilityPatch
{
    /// <summary>
    /// Shared by every gallery hook; null disables them all.
    /// </summary>
    private static GalleryAccessibilityModule _module;

    internal static void Configure(GalleryAccessibilityModule module)
    {
        _module = module;
    }

    internal static void Reset()
    {
        _module = null;
    }

    internal static GalleryAccessibilityModule GetModule()
    {
        return _module;
    }
}

/// <summary>
/// Owns focus only after the inherited gallery controller has configured it.
/// </summary>
[HarmonyPatch(typeof(GalleryPanelController), "OnEnable")]
internal static class GalleryAccessibilityEnablePatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryPanelController __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.Activate(__instance);
    }
}

/// <summary>
/// Finalizes the module while the closing page can still provide readable state.
/// </summary>
[HarmonyPatch(typeof(GalleryPanelController), "OnClose")]
internal static class GalleryAccessibilityClosePatch
{
    /// <summary>
    /// Prefix so the closing page's state is still readable.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(GalleryPanelController __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.Deactivate(__instance);
    }
}

/// <summary>
/// Keeps history page changes under the outer panel's ownership.
/// </summary>
[HarmonyPatch(typeof(Selectable), "OnMove")]
internal static class GalleryAccessibilityPageMovePatch
{
    /// <summary>
    /// This patches the base Selectable.OnMove, so it sees every selectable's move; the module must
    /// ignore unrelated instances. A true result suppresses the game's own move.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(Selectable __instance, AxisEventData eventData)
    {
        // Without a module, != true leaves the original move running.
        return GalleryAccessibilityPatch.GetModule()
            ?.HandlePageMove(__instance, eventData) != true;
    }
}

/// <summary>
/// Starts history navigation after its inherited page has been populated.
/// </summary>
[HarmonyPatch(typeof(OverRecordController), "OnEnable")]
internal static class GalleryAccessibilityHistoryPatch
{
    [HarmonyPostfix]
    private static void Postfix(OverRecordController __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleHistoryOpened(__instance);
    }
}

/// <summary>
/// Reads the finished character after its portrait and stats exist.
/// </summary>
[HarmonyPatch(typeof(GalleryCGPanelController), "OnEnable")]
internal static class GalleryAccessibilityCgPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCGPanelController __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleCgOpened(__instance);
    }
}

/// <summary>
/// Handles direct and gamepad-click enlargement without changing the game's
/// original button or navigation component.
/// </summary>
[HarmonyPatch(typeof(GalleryCGPanelController), "ShowBigCG")]
internal static class GalleryAccessibilityBigCgPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCGPanelController __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleBigCg(__instance);
    }
}

/// <summary>
/// Starts plot navigation after the original panel has reset its content.
/// </summary>
[HarmonyPatch(typeof(GalleryCardPanel), "InitTypes")]
internal static class GalleryAccessibilityCardsPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCardPanel __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleCardsOpened(__instance);
    }
}

/// <summary>
/// Reads search results after the original grid has been populated.
/// </summary>
[HarmonyPatch(typeof(GalleryCardPanel), "BuildOverNodeNavigation")]
internal static class GalleryAccessibilityCardNavigationPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCardPanel __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleCardNavigationBuilt(__instance);
    }
}

/// <summary>
/// Reads text typed through the game's own search field.
/// </summary>
[HarmonyPatch(typeof(GalleryCardPanel), "SearchCard")]
internal static class GalleryAccessibilitySearchPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCardPanel __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleCardResultsChanged(__instance);
    }
}

/// <summary>
/// Reads a selected plot through the inherited panel metadata.
/// </summary>
[HarmonyPatch(typeof(GalleryCardInfo), "Show")]
internal static class GalleryAccessibilityCardInfoPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCardInfo __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleCardInfoShown(__instance);
    }
}

/// <summary>
/// Publishes the game's own spoiler prompt after it has content to describe.
/// </summary>
[HarmonyPatch(typeof(GalleryCardInfo), "OnItemClicked")]
internal static class GalleryAccessibilityPlotPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCardInfo __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandlePlotSelected(__instance);
    }
}

/// <summary>
/// Observes the confirmation path that reveals a spoiler-gated plot.
/// </summary>
[HarmonyPatch(typeof(GalleryCardInfo), "AddShowedGalleryCard")]
internal static class GalleryAccessibilitySpoilerPatch
{
    [HarmonyPostfix]
    private static void Postfix(GalleryCardInfo __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleSpoilerConfirmed(__instance);
    }
}

/// <summary>
/// Settles the reading boundary before the inherited page reports closure.
/// </summary>
[HarmonyPatch(typeof(GalleryCardInfo), "OnClose")]
internal static class GalleryAccessibilityCardInfoClosePatch
{
    /// <summary>
    /// Prefix so the card info still holds its content when the reading boundary settles.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(GalleryCardInfo __instance)
    {
        GalleryAccessibilityPatch.GetModule()?.HandleCardInfoClosing(__instance);
    }
}
