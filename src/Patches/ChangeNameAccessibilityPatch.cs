/*
 * Feeds the rename prompt's life cycle into a ChangeNameAccessibilityModule. The module is
 * activated after Show, updated after each name change, and notified once OnConfirm completes.
 * Deactivate runs as a prefix on OnDisable, so the module is released before the game's own
 * disable logic runs.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

internal static class ChangeNameAccessibilityPatch
{
    private static ChangeNameAccessibilityModule? _module;

    internal static void Configure(ChangeNameAccessibilityModule module) => _module = module;
    internal static void Reset() => _module = null;
    internal static ChangeNameAccessibilityModule? GetModule() => _module;
}

[HarmonyPatch(typeof(PromptChangeNameController), nameof(PromptChangeNameController.Show))]
internal static class ChangeNameShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(PromptChangeNameController __instance)
        => ChangeNameAccessibilityPatch.GetModule()?.Activate(__instance);
}

[HarmonyPatch(typeof(PromptChangeNameController), nameof(PromptChangeNameController.OnNameChanged))]
internal static class ChangeNameValuePatch
{
    [HarmonyPostfix]
    private static void Postfix(PromptChangeNameController __instance)
        => ChangeNameAccessibilityPatch.GetModule()?.HandleNameChanged(__instance);
}

[HarmonyPatch(typeof(PromptChangeNameController), nameof(PromptChangeNameController.OnConfirm))]
internal static class ChangeNameConfirmPatch
{
    [HarmonyPostfix]
    private static void Postfix(PromptChangeNameController __instance)
        => ChangeNameAccessibilityPatch.GetModule()?.HandleConfirmCompleted(__instance);
}

[HarmonyPatch(typeof(PromptChangeNameController), nameof(PromptChangeNameController.OnDisable))]
internal static class ChangeNameDisablePatch
{
    [HarmonyPrefix]
    private static void Prefix(PromptChangeNameController __instance)
        => ChangeNameAccessibilityPatch.GetModule()?.Deactivate(__instance);
}
