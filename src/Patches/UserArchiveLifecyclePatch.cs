using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

/// <summary>
///     Routes User Archive native lifecycle confirmations into their retained accessibility module.
/// </summary>
internal static class UserArchiveLifecyclePatch
{
    /// <summary>
    /// The archive module gets first claim on confirmations; the shared dialog module only gets
    /// what it declines.
    /// </summary>
    private static UserArchiveAccessibilityModule? _module;
    private static ConfirmDialogAccessibilityModule? _confirmDialog;

    internal static void Configure(
            UserArchiveAccessibilityModule module,
            ConfirmDialogAccessibilityModule confirmDialog)
    {
        _module = module;
        _confirmDialog = confirmDialog;
    }

    /// <summary>
    /// Clears both references together so neither module receives events after teardown.
    /// </summary>
    internal static void Reset()
    {
        _module = null;
        _confirmDialog = null;
    }

    internal static UserArchiveAccessibilityModule? GetModule()
    {
        return _module;
    }

    internal static ConfirmDialogAccessibilityModule? GetConfirmDialog()
    {
        return _confirmDialog;
    }
}

/// <summary>
///     Announces the archive after its native show completes.
/// </summary>
[HarmonyPatch(typeof(UserArchiveController), nameof(UserArchiveController.Show))]
internal static class UserArchiveShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(UserArchiveController __instance)
    {
        UserArchiveLifecyclePatch.GetModule()?.Activate(__instance);
    }
}

/// <summary>
///     Announces repositioning through the native item move event.
/// </summary>
[HarmonyPatch(typeof(UserArchiveController), nameof(UserArchiveController.OnItemMoved))]
internal static class UserArchiveItemMovedPatch
{
    /// <summary>
    /// __0 binds the native method's first argument by position, the item that was moved.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(
            UserArchiveController __instance,
            UserArchiveItemController __0)
    {
        UserArchiveLifecyclePatch.GetModule()?.HandleArchiveItemMoved(__instance, __0);
    }
}

/// <summary>
///     Routes archive confirmations away from the shared dialog module.
/// </summary>
[HarmonyPatch(typeof(ConfirmController), nameof(ConfirmController.Show))]
internal static class UserArchiveConfirmationShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(ConfirmController __instance)
    {
        // A true result means the archive module owns this dialog, so the shared dialog module
        // must not announce it too.
        if (UserArchiveLifecyclePatch.GetModule()?.HandleConfirmationShown(__instance) == true)
        {
            return;
        }

        UserArchiveLifecyclePatch.GetConfirmDialog()?.HandleShown(__instance);
    }
}

/// <summary>
///     Clears confirmation state immediately before native confirmation handling begins.
/// </summary>
[HarmonyPatch(typeof(ConfirmController), nameof(ConfirmController.Done))]
internal static class UserArchiveConfirmationDonePatch
{
    /// <summary>
    /// Prefix so both modules release state before native Done runs its callbacks and may open
    /// another dialog.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(ConfirmController __instance, bool result)
    {
        // Both modules are told unconditionally; each must ignore a controller it does not track.
        UserArchiveLifecyclePatch.GetModule()?.HandleConfirmationClosing(__instance);
        UserArchiveLifecyclePatch.GetConfirmDialog()?.HandleClosing(__instance, result);
    }
}

/// <summary>
///     Announces native name entry after it is shown.
/// </summary>
[HarmonyPatch(typeof(UserArchiveNameInputController), nameof(UserArchiveNameInputController.Show))]
internal static class UserArchiveNameInputShowPatch
{
    [HarmonyPostfix]
    private static void Postfix(UserArchiveNameInputController __instance)
    {
        UserArchiveLifecyclePatch.GetModule()?.HandleNameInputShown(__instance);
    }
}

/// <summary>
///     Marks that the native input field has been shown for editing.
/// </summary>
[HarmonyPatch(typeof(UserArchiveNameInputController), nameof(UserArchiveNameInputController.ShowInput))]
internal static class UserArchiveNameInputEditingPatch
{
    /// <summary>
    /// Separate from Show: the input field becomes editable later, only when ShowInput runs.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(UserArchiveNameInputController __instance)
    {
        UserArchiveLifecyclePatch.GetModule()?.HandleNameEditingStarted(__instance);
    }
}

/// <summary>
///     Clears name-input state before native disable callbacks run.
/// </summary>
[HarmonyPatch(typeof(UserArchiveNameInputController), nameof(UserArchiveNameInputController.OnDisable))]
internal static class UserArchiveNameInputDisablePatch
{
    /// <summary>
    /// Prefix so state is cleared before native disable callbacks run.
    /// </summary>
    [HarmonyPrefix]
    private static void Prefix(UserArchiveNameInputController __instance)
    {
        UserArchiveLifecyclePatch.GetModule()?.HandleNameInputClosing(__instance);
    }
}

/// <summary>
///     Reads the value after the native text-change callback completes.
/// </summary>
[HarmonyPatch(typeof(UserArchiveNameInputController), nameof(UserArchiveNameInputController.OnNameChanged))]
internal static class UserArchiveNameChangedPatch
{
    /// <summary>
    /// Postfix so the field holds the updated text when it is read.
    /// </summary>
    [HarmonyPostfix]
    private static void Postfix(UserArchiveNameInputController __instance)
    {
        UserArchiveLifecyclePatch.GetModule()?.HandleNameChanged(__instance);
    }
}
