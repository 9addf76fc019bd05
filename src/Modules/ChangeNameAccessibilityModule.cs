/*
 * Makes the change-name prompt accessible. Activate takes the prompt's controller, wires explicit
 * Up and Down navigation around the input field, Confirm and an optional Cancel, enables help
 * input and speaks an overview. Handlers for name changes, confirm completion, selection and help
 * speak text from ChangeNameTextReader; value and focus announcements are skipped when the control
 * and text are the same as last time. Each handler first checks, through CanHandle, for the same
 * active controller with a non-null showPromise. Deactivate puts back the saved navigation,
 * disables help and clears the state.
 */
using System;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class ChangeNameAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly ChangeNameTextReader _textReader;
    private readonly PanelHelpInput _helpInput;

    private PromptChangeNameController? _controller;
    /// <summary>
    /// Controls whose navigation was rewritten, kept so RestoreNavigation can put the saved values
    /// back.
    /// </summary>
    private TMP_InputField? _navigationInput;
    private Button? _navigationConfirm;
    private Button? _navigationCancel;
    /// <summary>
    /// Navigation values saved before rewiring and set to null again after a restore.
    /// </summary>
    private Navigation _originalInputNavigation;
    private Navigation _originalConfirmNavigation;
    private Navigation _originalCancelNavigation;
    private int _controllerId;
    /// <summary>
    /// The last spoken control ID and text, used to skip repeats.
    /// </summary>
    private int _lastSelectionId;
    private bool _disposed;

    private string _lastAnnouncement = string.Empty;

    public ChangeNameAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new ChangeNameTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
        _helpInput = new PanelHelpInput(diagnostic);
        _helpInput.HelpRequested += OnHelpRequested;
    }

    internal void Activate(PromptChangeNameController controller)
    {
        try
        {
            PromptChangeNameController? owner =
                controller?.gameObject?.GetComponent<PromptChangeNameController>();
            if (_disposed || owner?.gameObject is null || !owner.gameObject.activeInHierarchy ||
                owner.showPromise is null)
            {
                return;
            }

            // Restores any earlier prompt's navigation first, so its originals are put back before
            // they are replaced by this prompt's.
            Deactivate();
            _controller = owner;
            _controllerId = owner.GetInstanceID();
            ConfigureNavigation(owner);
            _helpInput.Enable();

            Button? confirm = owner.Confirm;
            if (confirm is not null)
            {
                // Recorded without speaking, so a following focus on Confirm with the same text is
                // not spoken right after the overview.
                Remember(confirm.GetInstanceID(), _textReader.ReadButton(owner, confirm));
            }

            Log($"CHANGE_NAME_MODULE_ACTIVE controller={_controllerId}");
            Speak(_textReader.ReadOverview(owner), "CHANGE_NAME_OVERVIEW_SPEECH");
        }
        catch (Exception error)
        {
            Log($"CHANGE_NAME_ACTIVATE_FAILED:{error.GetType().Name}");
            Deactivate(controller);
        }
    }

    internal void HandleNameChanged(PromptChangeNameController controller)
    {
        try
        {
            if (!CanHandle(controller))
            {
                return;
            }

            string announcement = _textReader.ReadNameField(controller);
            // Keyed on the input field's instance ID, or on the controller's when there is no
            // field.
            int selectionId = controller.Input?.GetInstanceID() ?? _controllerId;
            if (!IsDuplicate(selectionId, announcement))
            {
                Remember(selectionId, announcement);
                Speak(announcement, "CHANGE_NAME_VALUE_SPEECH");
            }
        }
        catch (Exception error)
        {
            Log($"CHANGE_NAME_VALUE_FAILED:{error.GetType().Name}");
        }
    }

    internal void HandleConfirmCompleted(PromptChangeNameController controller)
    {
        try
        {
            if (!CanHandle(controller))
            {
                return;
            }

            // Spoken without the repeat check, so the same result is announced again after each
            // confirm.
            Speak(_textReader.ReadNameField(controller), "CHANGE_NAME_VALIDATION_SPEECH");
        }
        catch (Exception error)
        {
            Log($"CHANGE_NAME_VALIDATION_FAILED:{error.GetType().Name}");
        }
    }

    internal void HandleSelection(Selectable selectable)
    {
        try
        {
            PromptChangeNameController? controller = _controller;
            // The selection must be inside the prompt, and the prompt must be on top of the panel
            // stack.
            if (!IsActiveContextTop(controller) || selectable?.gameObject is null ||
                !IsInside(selectable.transform, controller!.transform))
            {
                return;
            }

            string announcement;
            // Only the prompt's own input field, Confirm and Cancel are announced; any other
            // selectable is ignored.
            if (selectable.gameObject.GetComponent<TMP_InputField>() is { } input &&
                input.GetInstanceID() == controller.Input?.GetInstanceID())
            {
                announcement = _textReader.ReadInput(controller);
            }
            else if (selectable.gameObject.GetComponent<Button>() is { } button &&
                     (button.GetInstanceID() == controller.Confirm?.GetInstanceID() ||
                      button.GetInstanceID() == controller.Cancel?.GetInstanceID()))
            {
                announcement = _textReader.ReadButton(controller, button);
            }
            else
            {
                return;
            }

            int selectionId = selectable.GetInstanceID();
            if (!IsDuplicate(selectionId, announcement))
            {
                Remember(selectionId, announcement);
                Speak(announcement, "CHANGE_NAME_FOCUS_SPEECH");
            }
        }
        catch (Exception error)
        {
            Log($"CHANGE_NAME_SELECTION_FAILED:{error.GetType().Name}");
        }
    }

    internal void Deactivate(PromptChangeNameController? controller = null)
    {
        if (controller is not null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        // Logged only when a controller was actually held.
        if (_controllerId != 0)
        {
            Log($"CHANGE_NAME_MODULE_INACTIVE controller={_controllerId}");
        }

        // Runs before the ID is cleared, even when nothing was rewired.
        RestoreNavigation();
        _helpInput.Disable();

        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        Deactivate();
        _helpInput.HelpRequested -= OnHelpRequested;
        _helpInput.Dispose();
        _disposed = true;
    }

    private void OnHelpRequested()
    {
        try
        {
            PromptChangeNameController? controller = _controller;
            if (!IsActiveContextTop(controller))
            {
                return;
            }

            Speak(_textReader.ReadHelp(controller), "CHANGE_NAME_HELP_SPEECH");
        }
        catch (Exception error)
        {
            Log($"CHANGE_NAME_HELP_FAILED:{error.GetType().Name}");
        }
    }

    private bool CanHandle(PromptChangeNameController? controller)
    {
        return !_disposed && _controllerId != 0 && controller?.gameObject is not null &&
               controller.GetInstanceID() == _controllerId &&
               controller.gameObject.activeInHierarchy && controller.showPromise is not null;
    }

    private bool IsActiveContextTop(PromptChangeNameController? controller)
    {
        if (!CanHandle(controller))
        {
            return false;
        }

        Il2CppSystem.Collections.Generic.Stack<ActiveControl>? stack =
            GameApplication.input?.activePanelManager?.activeControlStack;
        // With no stack or an empty stack, the prompt is treated as being on top.
        return stack is null || stack.Count == 0 || stack.Peek()?.GetInstanceID() == _controllerId;
    }

    private static bool IsInside(Transform transform, Transform root)
    {
        return transform.GetInstanceID() == root.GetInstanceID() || transform.IsChildOf(root);
    }

    private void ConfigureNavigation(PromptChangeNameController controller)
    {
        TMP_InputField? input = controller.Input;
        Button? confirm = controller.Confirm;
        // Without an active input field and Confirm, navigation is left unchanged and nothing is
        // saved to restore.
        if (!IsActive(input) || !IsActive(confirm))
        {
            Log("CHANGE_NAME_NAVIGATION_SKIPPED");
            return;
        }

        // Cancel is optional and is left out when inactive.
        Button? cancel = IsActive(controller.Cancel) ? controller.Cancel : null;
        _navigationInput = input;
        _navigationConfirm = confirm;
        _navigationCancel = cancel;
        _originalInputNavigation = input!.navigation;
        _originalConfirmNavigation = confirm!.navigation;
        if (cancel is not null)
        {
            _originalCancelNavigation = cancel.navigation;
        }

        // With Cancel the three controls form a loop: input Up goes to Cancel and Down to Confirm,
        // Confirm Up goes to input and Down to Cancel, Cancel Up goes to Confirm and Down to
        // input. Without Cancel, input and Confirm point at each other both ways.
        Navigation inputNavigation = input.navigation;
        inputNavigation.mode = Navigation.Mode.Explicit;
        inputNavigation.selectOnUp = cancel ?? confirm;
        inputNavigation.selectOnDown = confirm;
        input.navigation = inputNavigation;

        Navigation confirmNavigation = confirm.navigation;
        confirmNavigation.mode = Navigation.Mode.Explicit;
        confirmNavigation.selectOnUp = input;
        // Replaced by Cancel below when Cancel exists.
        confirmNavigation.selectOnDown = input;
        if (cancel is not null)
        {
            confirmNavigation.selectOnDown = cancel;
        }
        confirm.navigation = confirmNavigation;

        if (cancel is not null)
        {
            Navigation cancelNavigation = cancel.navigation;
            cancelNavigation.mode = Navigation.Mode.Explicit;
            cancelNavigation.selectOnUp = confirm;
            cancelNavigation.selectOnDown = input;
            cancel.navigation = cancelNavigation;
        }

        Log($"CHANGE_NAME_NAVIGATION_APPLIED controls={(cancel is null ? "2" : "3")}");
    }

    private void RestoreNavigation()
    {
        try
        {
            // Each control is restored only when both it and its saved value are present.
            if (_navigationInput is not null && _originalInputNavigation is not null)
            {
                _navigationInput.navigation = _originalInputNavigation;
            }

            if (_navigationConfirm is not null && _originalConfirmNavigation is not null)
            {
                _navigationConfirm.navigation = _originalConfirmNavigation;
            }

            if (_navigationCancel is not null && _originalCancelNavigation is not null)
            {
                _navigationCancel.navigation = _originalCancelNavigation;
            }

            if (_navigationInput is not null || _navigationConfirm is not null || _navigationCancel is not null)
            {
                Log("CHANGE_NAME_NAVIGATION_RESTORED");
            }
        }
        catch (Exception error)
        {
            Log($"CHANGE_NAME_NAVIGATION_RESTORE_FAILED:{error.GetType().Name}");
        }
        finally
        {
            // Cleared even when a restore throws, so a later Deactivate does not write the old
            // values again.
            _navigationInput = null;
            _navigationConfirm = null;
            _navigationCancel = null;
            _originalInputNavigation = null;
            _originalConfirmNavigation = null;
            _originalCancelNavigation = null;
        }
    }

    private static bool IsActive(Selectable? selectable)
    {
        // A selectable counts only when it is enabled and its GameObject is active in the
        // hierarchy.
        return selectable?.gameObject is not null && selectable.enabled && selectable.gameObject.activeInHierarchy;
    }

    private bool IsDuplicate(int selectionId, string announcement)
    {
        // Both the control ID and the exact text must match for an announcement to count as a
        // repeat.
        return _lastSelectionId == selectionId && string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal);
    }

    private void Remember(int selectionId, string announcement)
    {
        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
    }

    private void Speak(string announcement, string marker)
    {
        // Empty text is not sent to speech; the failure is logged with the marker instead.
        if (announcement.Length == 0)
        {
            Log($"{marker}_FAILED:empty");
            return;
        }

        bool spoke = _speech.Speak(announcement, interrupt: true);
        Log(spoke ? $"{marker}_OK length={announcement.Length}" : $"{marker}_FAILED");
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics are strictly fail-soft.
        }
    }
}
