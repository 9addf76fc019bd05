using System;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>
/// Speaks the desk's ESC menu of one controller at a time, identified by instance id; an id of 0
/// means no menu is bound. Mutable state is touched only from the Unity main thread.
/// </summary>
public sealed class EscGameMenuAccessibilityModule : IDisposable
{
    private const string UnreadableControlKey = "esc_menu.unreadable_control";
    private const string DisabledSuffixKey = "esc_menu.disabled_suffix";

    private readonly LocalizationCatalog _localization;
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;

    private ESCGameController? _controller;
    private int _controllerId;
    private int _lastSelectionId;
    private string _lastAnnouncement = string.Empty;
    private bool _disposed;

    public EscGameMenuAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    internal void Activate(ESCGameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject == null)
        {
            return;
        }

        try
        {
            // The component is looked up again on the controller's own game object, and the ids
            // that are compared later come from this lookup.
            var native = controller.gameObject.GetComponent<ESCGameController>();
            if (native?.gameObject == null || !native.gameObject.activeInHierarchy)
            {
                Log("ESC_MENU_CONTEXT_INACTIVE");
                return;
            }

            // Any earlier binding is released first, so the dedupe state never carries over from
            // an earlier opening of the menu.
            Deactivate();
            _controller = native;
            _controllerId = native.GetInstanceID();
            Log("ESC_MENU_MODULE_ACTIVE controller=" + _controllerId);

            // The control the game focused when it opened the menu is spoken through the same
            // path as a focus change.
            var selected = GetCurrentSelection()?.GetComponent<Selectable>();
            if (selected == null)
            {
                Log("ESC_MENU_INITIAL_SELECTION_NONE");
                return;
            }

            HandleSelection(selected);
        }
        catch (Exception exception)
        {
            Log("ESC_MENU_MODULE_ACTIVATE_FAILED:" + exception.GetType().Name);
            // Passing the controller limits the cleanup to the binding it made.
            Deactivate(controller);
        }
    }

    internal void Deactivate(ESCGameController? controller = null)
    {
        // A call for some other menu does nothing; a call with no controller, or made while
        // nothing is bound, always resets.
        if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        if (_controllerId != 0)
        {
            Log("ESC_MENU_MODULE_INACTIVE controller=" + _controllerId);
        }
        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            var controller = _controller;
            if (controller == null || !IsActivePanelTop())
            {
                return;
            }

            // Selections outside the menu, or on inactive or disabled objects, are ignored; focus
            // elsewhere in the game belongs to other modules.
            if (selectable == null
                || selectable.transform == null
                || selectable.gameObject == null
                || !selectable.gameObject.activeInHierarchy
                || !selectable.enabled
                || controller.transform == null
                || !selectable.transform.IsChildOf(controller.transform))
            {
                return;
            }

            // The label falls back to the unreadable-control text, so it never ends up empty.
            string label = NativeButtonTextReader.Read(selectable.gameObject);
            if (label.Length == 0)
            {
                Log("ESC_MENU_TEXT_MISSING");
                label = _localization.Get(UnreadableControlKey);
            }

            // The disabled suffix is added after the fallback, so a fallback label also gets it.
            if (!selectable.IsInteractable())
            {
                label = NativeButtonTextReader.JoinSections(label, _localization.Get(DisabledSuffixKey));
            }

            // The same control with the same text is spoken once. A changed text on the same
            // control, such as becoming disabled, is spoken again.
            int selectionId = selectable.GetInstanceID();
            if (_lastSelectionId == selectionId
                && string.Equals(_lastAnnouncement, label, StringComparison.Ordinal))
            {
                return;
            }

            _lastSelectionId = selectionId;
            _lastAnnouncement = label;
            Speak(label, "ESC_MENU_FOCUS_SPEECH", "name=" + (selectable.gameObject.name ?? string.Empty));
        }
        catch (Exception exception)
        {
            Log("ESC_MENU_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        Deactivate();
        _disposed = true;
    }

    private bool IsActivePanelTop()
    {
        var controller = _controller;
        if (_disposed || controller?.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }

        // Without an active control stack the menu is treated as top-most. With one, the bound
        // menu must be on top, so a dialog opened over it keeps the menu silent.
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
        // The input selection is preferred; the selection manager's event system, then the
        // current event system, are used only when the earlier source has none.
        var selected = GameApplication.input?.currentSelectionGameObject;
        selected ??= GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        selected ??= EventSystem.current?.currentSelectedGameObject;
        return selected;
    }

    private void Speak(string announcement, string marker, string detail)
    {
        // Empty text is only logged and never sent to speech.
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        var spoke = _speech.Speak(announcement);
        Log(marker + (spoke ? "_OK" : "_FAILED") + (detail.Length > 0 ? " " + detail : string.Empty)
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
            // Diagnostics must never affect the native ESC menu.
        }
    }
}
