/*
 * Speaks the mod panel's focus, refresh results, item state and help text while one panel
 * controller is bound. Activate binds a single active controller by instance ID and enables help
 * input, and Deactivate clears that binding. Most handlers first check that the controller or
 * current selection belongs to the bound panel and that the panel is on top of the active control
 * stack. Only then do they read text through the text reader and speak it. A remembered pair of
 * selection ID and text suppresses repeats. A refresh-pending flag mutes focus speech between
 * refresh start and mods shown, so the result is spoken once with the new focus appended. Failures
 * are caught and logged by exception type name only.
 */
using System;
using Il2CppSystem.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;

namespace SultansGameAccessibility.Modules;

public sealed class ModPanelAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Produces every spoken string; the module itself only decides when to speak.
    /// </summary>
    private readonly ModPanelTextReader _textReader;
    /// <summary>
    /// Raises HelpRequested while enabled; enabled on Activate and disabled on every Deactivate.
    /// </summary>
    private readonly PanelHelpInput _helpInput;

    private ModPanelController? _controller;
    /// <summary>
    /// Instance ID of the bound controller; 0 means nothing is bound, and all ownership checks
    /// compare against this ID.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// Last spoken selection ID and text, shared by focus and item-state speech for duplicate
    /// suppression.
    /// </summary>
    private int _lastSelectionId;
    private string _lastAnnouncement = string.Empty;
    /// <summary>
    /// True from HandleRefreshStarted until HandleModsShown on the same controller; focus speech is
    /// held back meanwhile.
    /// </summary>
    private bool _refreshPending;
    private bool _disposed;

    public ModPanelAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new ModPanelTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
        _helpInput = new PanelHelpInput(diagnostic);
        // Subscribed once here and removed only in Dispose, so Deactivate merely disables input
        // rather than unsubscribing.
        _helpInput.HelpRequested += OnHelpRequested;
    }

    internal void Activate(ModPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // A disposed module or a destroyed game object leaves the current binding untouched.
        if (_disposed || controller.gameObject == null)
        {
            return;
        }

        try
        {
            // The stored reference and ID come from the component on the game object, and an
            // inactive panel is never bound.
            var native = controller.gameObject.GetComponent<ModPanelController>();
            if (native?.gameObject == null || !native.gameObject.activeInHierarchy)
            {
                return;
            }

            // Clearing first drops the previous controller's pending refresh and remembered
            // announcement before the new binding starts.
            Deactivate();
            _controller = native;
            _controllerId = native.GetInstanceID();
            _helpInput.Enable();
            Log("MOD_PANEL_MODULE_ACTIVE controller=" + _controllerId);
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_MODULE_ACTIVATE_FAILED:" + exception.GetType().Name);
            // Passing the controller means the teardown proceeds only if nothing is bound or the
            // bound ID matches this controller.
            Deactivate(controller);
        }
    }

    internal void Deactivate(ModPanelController? controller = null)
    {
        // A call naming a different controller than the bound one is ignored; a call with no
        // argument, or with nothing bound, always clears.
        if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        if (_controllerId != 0)
        {
            Log("MOD_PANEL_MODULE_INACTIVE controller=" + _controllerId);
        }
        _helpInput.Disable();
        _controller = null;
        _controllerId = 0;
        _refreshPending = false;
        ResetSelection();
    }

    internal void HandlePanelDisabled(PanelBase panel)
    {
        try
        {
            // Panels without a ModPanelController yield null here and are ignored.
            var native = panel?.gameObject?.GetComponent<ModPanelController>();
            if (native != null)
            {
                Deactivate(native);
            }
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_DISABLE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            // Speech needs the bound panel on top, the selectable to be the current selection, and
            // non-empty text from TryReadFocus.
            if (!IsActivePanelTop() ||
                !TryReadFocus(selectable, out var selectionId, out var announcement, out var role))
            {
                return;
            }

            // Focus during a refresh is neither spoken nor remembered, so HandleModsShown can
            // speak the new focus together with the result.
            if (_refreshPending)
            {
                Log("MOD_PANEL_REFRESH_SELECTION_SUPPRESSED role=" + role);
                return;
            }

            // The same object with unchanged text is skipped, but the same object with new text is
            // spoken again.
            if (IsDuplicate(selectionId, announcement))
            {
                return;
            }

            Remember(selectionId, announcement);
            Speak(announcement, "MOD_PANEL_FOCUS_SPEECH", "role=" + role);
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleRefreshStarted(ModPanelController controller)
    {
        try
        {
            if (!IsCurrentController(controller) || !IsActivePanelTop())
            {
                return;
            }

            // HandleModsShown acts only while this flag is set, so the result is announced only
            // after a refresh this module saw start.
            _refreshPending = true;
            Speak(_textReader.ReadRefreshing(), "MOD_PANEL_REFRESH_START_SPEECH", string.Empty);
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_REFRESH_START_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleModsShown(ModPanelController controller)
    {
        try
        {
            // Mods shown without a matching refresh start on the bound controller are ignored.
            if (!IsCurrentController(controller) || !_refreshPending)
            {
                return;
            }

            _refreshPending = false;
            // The memory is cleared before the top check so stale duplicate state never outlives a
            // refresh, even when nothing is spoken.
            ResetSelection();
            if (!IsActivePanelTop())
            {
                return;
            }

            var announcement = _textReader.ReadRefreshResult(controller);
            var selected = GetCurrentSelection()?.GetComponent<Selectable>();
            if (selected != null &&
                TryReadFocus(selected, out var selectionId, out var focus, out var role))
            {
                // Remembering the focus lets the following HandleSelection for the same object and
                // text be treated as a duplicate instead of repeating it.
                Remember(selectionId, focus);
                announcement = NativeButtonTextReader.JoinSections(announcement, focus);
                Speak(announcement, "MOD_PANEL_REFRESH_RESULT_SPEECH", "count=" + controller.Count + " role=" + role);
            }
            else
            {
                Speak(announcement, "MOD_PANEL_REFRESH_RESULT_SPEECH", "count=" + controller.Count + " role=none");
            }
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_REFRESH_RESULT_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandlePrimaryAction(ModPanelController controller)
    {
        try
        {
            if (!TryGetCurrentItem(controller, out var item))
            {
                return;
            }

            var progress = _textReader.ReadProgress(item);
            // Progress text wins; when it is empty the item's full reading is used, and both still
            // pass the duplicate check.
            var announcement = progress.Length > 0 ? progress : _textReader.ReadItem(item);
            AnnounceItemState(item, announcement, "primary");
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_PRIMARY_ACTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSecondaryAction(ModPanelController controller)
    {
        try
        {
            if (!TryGetCurrentItem(controller, out var item))
            {
                return;
            }

            var progress = _textReader.ReadProgress(item);
            // The secondary action speaks only progress and stays silent when there is none.
            if (progress.Length > 0)
            {
                AnnounceItemState(item, progress, "secondary");
            }
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_SECONDARY_ACTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleDetailShown(ModPanelController controller)
    {
        try
        {
            if (!TryGetCurrentItem(controller, out var item))
            {
                return;
            }

            var announcement = _textReader.ReadDetails(item);
            // The log shows mod=0 when the item has no ModNode.
            Speak(announcement, "MOD_PANEL_DETAIL_SPEECH", "mod=" + (item.ModNode?.Id ?? 0));
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_DETAIL_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleItemChanged(ModItemController item, string source)
    {
        try
        {
            // Only the currently selected item of the bound top panel is announced; changes to
            // other items stay silent.
            if (!TryResolveItem(item, out var nativeItem))
            {
                return;
            }

            AnnounceItemState(nativeItem, _textReader.ReadItem(nativeItem), source);
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_ITEM_CHANGE_FAILED source=" + source + " error=" + exception.GetType().Name);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Clears the binding before unsubscribing and disposing help input; a second call returns
        // early.
        Deactivate();
        _helpInput.HelpRequested -= OnHelpRequested;
        _helpInput.Dispose();
        _disposed = true;
    }

    private void OnHelpRequested()
    {
        try
        {
            // Read once so the null check and the later use see the same reference.
            var controller = _controller;
            if (controller == null || !IsActivePanelTop())
            {
                return;
            }

            var announcement = _textReader.ReadOverview(controller);
            Speak(announcement, "MOD_PANEL_HELP_SPEECH", "count=" + controller.Count);
        }
        catch (Exception exception)
        {
            Log("MOD_PANEL_HELP_FAILED:" + exception.GetType().Name);
        }
    }

    private void AnnounceItemState(ModItemController item, string announcement, string source)
    {
        // Keyed by the item's instance ID, the same ID focus speech uses, so state text identical
        // to the just-spoken focus text is not repeated.
        if (announcement.Length == 0 || IsDuplicate(item.GetInstanceID(), announcement))
        {
            return;
        }

        Remember(item.GetInstanceID(), announcement);
        Speak(announcement, "MOD_PANEL_ITEM_STATE_SPEECH", "source=" + source + " mod=" + (item.ModNode?.Id ?? 0));
    }

    private bool TryReadFocus(
        Selectable? selectable,
        out int selectionId,
        out string announcement,
        out string role)
    {
        selectionId = 0;
        announcement = string.Empty;
        role = string.Empty;

        // Disabled, inactive or not-currently-selected selectables produce nothing.
        if (selectable?.gameObject == null ||
            !selectable.enabled ||
            !selectable.gameObject.activeInHierarchy ||
            !IsCurrentSelection(selectable.gameObject))
        {
            return false;
        }

        // An item component takes precedence over the three panel buttons.
        var item = selectable.gameObject.GetComponent<ModItemController>();
        if (TryResolveItem(item, out var nativeItem))
        {
            selectionId = nativeItem.GetInstanceID();
            announcement = _textReader.ReadItem(nativeItem);
            role = "item";
            // An item with empty text returns false here without falling through to the button
            // checks.
            return announcement.Length > 0;
        }

        var controller = _controller;
        if (controller == null)
        {
            return false;
        }

        // Buttons are matched by their game object's ID, while the remembered selection ID is the
        // Button component's own ID.
        var objectId = selectable.gameObject.GetInstanceID();
        if (IsButtonObject(controller.RefreshModsButton, objectId))
        {
            selectionId = controller.RefreshModsButton.GetInstanceID();
            announcement = _textReader.ReadControl(controller.RefreshModsButton, "MOD_OP_REFRESH");
            role = "refresh";
        }
        else if (IsButtonObject(controller.LocalModsButton, objectId))
        {
            selectionId = controller.LocalModsButton.GetInstanceID();
            announcement = _textReader.ReadControl(controller.LocalModsButton, "MOD_OP_EXPLORER_MODS");
            role = "local";
        }
        else if (IsButtonObject(controller.WorkshopModsButton, objectId))
        {
            selectionId = controller.WorkshopModsButton.GetInstanceID();
            announcement = _textReader.ReadControl(controller.WorkshopModsButton, "MOD_OP_EXPLORER_WORKSHOP");
            role = "workshop";
        }

        // Any other selectable leaves the text empty and returns false.
        return announcement.Length > 0;
    }

    private bool TryGetCurrentItem(
        ModPanelController controller,
        out ModItemController item)
    {
        // Placeholder only; callers must use item only when the method returns true.
        item = null!;
        return IsCurrentController(controller) &&
               IsActivePanelTop() &&
               TryResolveItem(
                   GetCurrentSelection()?.GetComponent<ModItemController>(),
                   out item);
    }

    private bool TryResolveItem(ModItemController? item, out ModItemController nativeItem)
    {
        nativeItem = null!;
        // The item must be enabled, active, the current selection, and on the bound top panel.
        if (item?.gameObject == null ||
            !item.enabled ||
            !item.gameObject.activeInHierarchy ||
            !IsActivePanelTop() ||
            !IsCurrentSelection(item.gameObject))
        {
            return false;
        }

        var native = item.gameObject.GetComponent<ModItemController>();
        // The item's Parent must carry the bound ModPanelController, so items belonging to another
        // panel instance are rejected.
        var owner = native?.Parent?.gameObject?.GetComponent<ModPanelController>();
        if (native?.gameObject == null || owner == null || owner.GetInstanceID() != _controllerId)
        {
            return false;
        }

        nativeItem = native!;
        return true;
    }

    private bool IsCurrentController(ModPanelController controller)
    {
        if (controller?.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }
        var native = controller.gameObject.GetComponent<ModPanelController>();
        return native != null && native.GetInstanceID() == _controllerId;
    }

    private bool IsActivePanelTop()
    {
        var controller = _controller;
        if (_disposed || controller?.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }

        // With no reachable or empty control stack the bound panel counts as top; otherwise the
        // top entry's ID must equal the bound ID.
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        if (stack != null && stack.Count > 0)
        {
            var top = stack.Peek();
            return top != null && top.GetInstanceID() == _controllerId;
        }

        return true;
    }

    private static GameObject? GetCurrentSelection()
    {
        // The input layer's selection is preferred, and the EventSystem selection is used only
        // when that is null.
        var selected = GameApplication.input?.currentSelectionGameObject;
        selected ??= GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        return selected;
    }

    private static bool IsCurrentSelection(GameObject candidate)
    {
        var selected = GetCurrentSelection();
        return selected != null && selected.GetInstanceID() == candidate.GetInstanceID();
    }

    private static bool IsButtonObject(Button button, int gameObjectId)
    {
        return button?.gameObject != null && button.gameObject.GetInstanceID() == gameObjectId;
    }

    private bool IsDuplicate(int selectionId, string announcement)
    {
        // An ID of 0 never counts as a duplicate, so the reset state never blocks speech.
        return selectionId != 0
            && _lastSelectionId == selectionId
            && string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal);
    }

    private void Remember(int selectionId, string announcement)
    {
        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
    }

    private void ResetSelection()
    {
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
    }

    private void Speak(string announcement, string marker, string detail)
    {
        // Empty text is not sent to speech and is logged as a failure under the caller's marker.
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        var queued = _speech.Speak(announcement);
        // For example, a queued focus line logs MOD_PANEL_FOCUS_SPEECH_OK role=item length=42.
        Log(marker + (queued ? "_OK" : "_FAILED") + (detail.Length > 0 ? " " + detail : string.Empty)
            + " length=" + announcement.Length);
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics must never affect native mod panel behavior.
        }
    }
}
