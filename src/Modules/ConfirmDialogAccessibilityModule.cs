/*
 * Turns a confirmation dialog's appearance, focus changes and closing into spoken announcements.
 * HandleShown binds the module to one visible dialog and records the instance IDs of its confirm
 * and cancel buttons. If one of those buttons already has focus, it hands off to HandleSelection,
 * which puts the dialog overview before the first button announcement; otherwise it speaks the
 * overview by itself. Later focus events are spoken only while the bound dialog stays active and
 * on top of the active control stack, and a repeated focus with unchanged text is skipped.
 * HandleClosing, Dispose and caught failures clear the bound state through Deactivate.
 */
using System;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class ConfirmDialogAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly ConfirmDialogTextReader _textReader;
    /// <summary>
    /// The bound dialog and its two buttons. Each ID is zero when nothing is bound or the button
    /// was not found, and every ID comparison treats zero as "no match".
    /// </summary>
    private ConfirmController? _controller;
    private Button? _confirmButton;
    private Button? _cancelButton;
    private int _controllerId;
    private int _confirmButtonId;
    private int _cancelButtonId;
    /// <summary>
    /// The last spoken selection. It lets a repeated focus event on the same button with the same
    /// text pass silently.
    /// </summary>
    private int _lastSelectionId;
    private string _lastSelectionAnnouncement = string.Empty;
    /// <summary>
    /// Set when a dialog is bound and cleared once its overview has been spoken, so the overview is
    /// heard once per showing.
    /// </summary>
    private bool _needsOverview;
    private bool _disposed;

    public ConfirmDialogAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new ConfirmDialogTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
    }

    internal void HandleShown(ConfirmController controller)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(controller);
            // Hidden dialogs and events that arrive after disposal are ignored, and any existing
            // binding is left alone.
            if (_disposed || !IsActive(controller.gameObject)) { return; }

            // Drops the previous dialog's binding first, so its button IDs cannot match focus
            // events for the new dialog.
            Deactivate();
            // Prefers the ConfirmController component on the controller's own game object and
            // falls back to the instance that was passed in.
            _controller = controller.gameObject?.GetComponent<ConfirmController>() ?? controller;
            _controllerId = _controller.GetInstanceID();
            // Each role button is looked up from its label first and then from its icon, by
            // walking up toward the dialog root.
            _confirmButton = FindRoleButton(_controller, _controller.ConfirmText, _controller.ConfirmIcon);
            _cancelButton = FindRoleButton(_controller, _controller.CancelText, _controller.CancelIcon);
            _confirmButtonId = _confirmButton?.GetInstanceID() ?? 0;
            _cancelButtonId = _cancelButton?.GetInstanceID() ?? 0;
            _needsOverview = true;
            ResetSelection();

            Log("CONFIRM_DIALOG_ACTIVE confirm=" + (_confirmButtonId == 0 ? "0" : "1")
                + " cancel=" + (_cancelButtonId == 0 ? "0" : "1"));

            // When focus already sits on a dialog button, the overview is joined to that button's
            // text in one announcement. The flag is cleared before the standalone overview so that
            // the next button focus speaks only the button.
            var currentSelection = GetCurrentSelection();
            if (currentSelection is not null
                && TryGetRole(currentSelection, out _))
            {
                HandleSelection(currentSelection);
                return;
            }

            _needsOverview = false;
            Speak(_textReader.ReadOverview(_controller), "CONFIRM_DIALOG_OVERVIEW_SPEECH", "none");
        }
        catch (Exception exception)
        {
            Log("CONFIRM_DIALOG_SHOW_FAILED:" + exception.GetType().Name);
            // Passing the controller clears the binding only when it belongs to this dialog or
            // nothing is bound.
            Deactivate(controller);
        }
    }

    internal void HandleClosing(ConfirmController? controller, bool result)
    {
        // Close events for any other dialog, or when nothing is bound, are ignored.
        if (controller is null || _controllerId == 0 || controller.GetInstanceID() != _controllerId) { return; }

        Log("CONFIRM_DIALOG_CLOSED result=" + (result ? "confirm" : "cancel"));
        Deactivate(controller);
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            // IsContextActive can clear the binding as a side effect. TryGetRole tells the confirm
            // button from the cancel button.
            if (!IsContextActive() || !TryGetRole(selectable, out var confirm)) { return; }
            var button = confirm ? _confirmButton : _cancelButton;
            if (button is null) { return; }

            var text = _textReader.ReadSelection(_controller, button, confirm);
            // TryGetRole has already rejected a null selectable.
            int selectionId = selectable!.GetInstanceID();

            if (IsDuplicate(selectionId, text)) { return; }

            string announcement = text;
            string marker = "CONFIRM_DIALOG_FOCUS_SPEECH";
            if (_needsOverview)
            {
                string overview = _textReader.ReadOverview(_controller);
                announcement = NativeButtonTextReader.JoinSections(
                    new[] { overview, text });
                _needsOverview = false;
                marker = "CONFIRM_DIALOG_OVERVIEW_SPEECH";
            }

            // Stores the bare button text rather than the combined overview announcement. As a
            // result, refocusing the same button right after the overview counts as a duplicate
            // and is not spoken.
            Remember(selectionId, text);

            Speak(announcement, marker, confirm ? "confirm" : "cancel");
        }
        catch (Exception exception)
        {
            Log("CONFIRM_DIALOG_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    public void Dispose()
    {
        if (_disposed) { return; }
        Deactivate();
        _disposed = true;
    }

    /// <summary>
    /// With an argument, the binding is cleared only if that controller is the bound one or nothing
    /// is bound. Without an argument, the binding is always cleared.
    /// </summary>
    private void Deactivate(ConfirmController? controller = null)
    {
        if (controller is not null
            && _controllerId != 0
            && controller.GetInstanceID() != _controllerId) { return; }

        _controller = null;
        _confirmButton = null;
        _cancelButton = null;
        _controllerId = 0;
        _confirmButtonId = 0;
        _cancelButtonId = 0;
        _needsOverview = false;
        ResetSelection();
    }

    /// <summary>
    /// A bound dialog that has been destroyed or hidden is unbound here. An active dialog also has
    /// to be on top of the active control stack, although an empty or unavailable stack is
    /// accepted.
    /// </summary>
    private bool IsContextActive()
    {
        if (_disposed
            || _controllerId == 0
            || _controller == null
            || !IsActive(_controller.gameObject))
        {
            Deactivate();
            return false;
        }

        var controls = GameApplication.input?.activePanelManager?.activeControlStack;
        if (controls is null || controls.Count == 0) { return true; }

        var active = controls.Peek();
        return active is not null && active.GetInstanceID() == _controllerId;
    }

    /// <summary>
    /// Matching uses instance IDs, so a disabled or inactive selectable never matches. The out
    /// value is false for the cancel button.
    /// </summary>
    private bool TryGetRole(Selectable? selectable, out bool confirm)
    {
        confirm = false;
        if (selectable?.gameObject is null
            || !selectable.enabled
            || !selectable.gameObject.activeInHierarchy)
        {
            return false;
        }

        int selectableId = selectable.GetInstanceID();
        if (_confirmButtonId != 0 && selectableId == _confirmButtonId)
        {
            confirm = true;
            return true;
        }

        return _cancelButtonId != 0 && selectableId == _cancelButtonId;
    }

    private static Button? FindRoleButton(
        ConfirmController controller,
        TMPro.TMP_Text? text,
        UnityEngine.UI.Image? icon)
    {
        var root = controller.transform;
        return FindButton(text?.transform, root)
            ?? FindButton(icon?.transform, root);
    }

    /// <summary>
    /// Checks start and then each parent in turn, returning the first Button found. The walk stops
    /// after checking the root, and a null start or root gives null.
    /// </summary>
    private static Button? FindButton(Transform? start, Transform? root)
    {
        for (var current = start; current is not null && root is not null; current = current.parent)
        {
            var button = current.gameObject?.GetComponent<Button>();
            if (button is not null) { return button; }
            if (current.GetInstanceID() == root.GetInstanceID()) { break; }
        }
        return null;
    }

    /// <summary>
    /// Prefers the game input's current selection and falls back to the event system's selected
    /// object.
    /// </summary>
    private static Selectable? GetCurrentSelection()
    {
        var selected = GameApplication.input?.currentSelectionGameObject
            ?? GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        return selected?.GetComponent<Selectable>();
    }

    private static bool IsActive(GameObject? gameObject)
        => gameObject is not null && gameObject.activeInHierarchy;

    private bool IsDuplicate(int selectionId, string announcement)
        => _lastSelectionId == selectionId
            && string.Equals(
                _lastSelectionAnnouncement,
                announcement,
                StringComparison.Ordinal);

    private void Remember(int selectionId, string announcement)
    {
        _lastSelectionId = selectionId;
        _lastSelectionAnnouncement = announcement;
    }

    private void ResetSelection()
    {
        _lastSelectionId = 0;
        _lastSelectionAnnouncement = string.Empty;
    }

    private void Speak(
        string announcement,
        string marker,
        string selectedRole)
    {
        // Empty text is logged as a failure instead of being sent to speech.
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        bool spoken = _speech.Speak(announcement, interrupt: true);
        Log(spoken
            ? marker + "_OK selected=" + selectedRole
                + " length=" + announcement.Length
            : marker + "_FAILED");
    }

    private void Log(string message)
    {
        // Exceptions from the diagnostic callback are swallowed, so logging cannot break dialog
        // handling.
        try { _diagnostic(message); }
        catch { }
    }
}
