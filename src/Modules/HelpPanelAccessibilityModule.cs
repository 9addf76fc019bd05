/*
 * Speaks the game's help screens aloud through two separate flows. The first adds a click listener
 * to the desktop help button and reads the overlay object that the button shows. The second tracks
 * one help panel controller and reads either pages of a typed slide or the visible panel,
 * depending on which show hook ran last. Each Handle method is called from outside with game
 * objects, matches them by instance ID against the stored binding, and catches and logs its own
 * exceptions. Page-change speech is skipped when the page index and text match the last
 * announcement.
 */
using System;
using Il2CppInterop.Runtime;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class HelpPanelAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly HelpPanelTextReader _textReader;
    private readonly Action _desktopHelpOpenedManaged;
    /// <summary>
    /// One converted action is reused, so RemoveListener in UnbindDesktopHelp receives the same
    /// instance that AddListener registered.
    /// </summary>
    private readonly UnityEngine.Events.UnityAction _desktopHelpOpened;
    private HelpPanelController _controller;
    /// <summary>
    /// Zero means no current panel, and IsCurrent rejects every controller while it is zero.
    /// </summary>
    private int _controllerId;
    private GameObject _desktopHelpRoot;
    private Button _desktopHelpButton;
    /// <summary>
    /// Both IDs are zero when nothing is bound; HandleDesktopReady skips rebinding when both match
    /// the incoming controller and button.
    /// </summary>
    private int _desktopControllerId;
    private int _desktopHelpButtonId;
    private bool _disposed;
    /// <summary>
    /// Reset to -1 whenever the panel is switched, reset to overview mode or deactivated.
    /// </summary>
    private int _lastPageIndex = -1;
    /// <summary>
    /// A non-empty type makes HandlePageChanged read typed pages; empty makes it read the visible
    /// panel.
    /// </summary>
    private string _type = string.Empty;
    private string _lastAnnouncement = string.Empty;

    /// <summary>
    /// Throws ArgumentNullException for a null dependency and InvalidOperationException if the
    /// callback cannot be converted to a Unity action.
    /// </summary>
    public HelpPanelAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new HelpPanelTextReader(
            localization ?? throw new ArgumentNullException(nameof(localization)));
        _desktopHelpOpenedManaged = HandleDesktopHelpOpened;
        _desktopHelpOpened = DelegateSupport.ConvertDelegate<UnityEngine.Events.UnityAction>(
            _desktopHelpOpenedManaged)
            ?? throw new InvalidOperationException("Desktop help callback conversion failed.");
    }

    /// <summary>
    /// Repeated ready calls for the same controller and button return early, so the listener is not
    /// added twice. Any exception drops the whole binding.
    /// </summary>
    internal void HandleDesktopReady(GameController controller)
    {
        try
        {
            var gui = controller?.gameObject?.GetComponent<GameController>();
            var button = ResolveDesktopHelpButton(gui?.HelpBtn);
            if (_disposed || gui is null || button is null)
                return;

            var root = ResolveSetActiveTarget(gui, button);
            if (root is null)
            {
                Log("MAIN_HELP_OVERLAY_BIND_FAILED:target");
                return;
            }

            var instanceId = gui.GetInstanceID();
            var buttonId = button.GetInstanceID();
            if (_desktopControllerId == instanceId && _desktopHelpButtonId == buttonId)
                return;

            // Removes the listener from a previously bound button before binding the new one.
            UnbindDesktopHelp();
            _desktopControllerId = gui.GetInstanceID();
            _desktopHelpButtonId = buttonId;
            _desktopHelpButton = button;
            _desktopHelpRoot = root;
            button.onClick.AddListener(_desktopHelpOpened);
            Log("MAIN_HELP_OVERLAY_READY");
        }
        catch (Exception error)
        {
            Log("MAIN_HELP_OVERLAY_BIND_FAILED:" + error.GetType().Name);
            UnbindDesktopHelp();
        }
    }

    /// <summary>
    /// Unbinds only when the destroyed controller is the bound one; if that throws, the fields are
    /// still cleared, though the listener may remain.
    /// </summary>
    internal void HandleDesktopDestroyed(GameController controller)
    {
        try
        {
            var candidate = controller?.gameObject?.GetComponent<GameController>();
            if (candidate is not null && candidate.GetInstanceID() == _desktopControllerId)
                UnbindDesktopHelp();
        }
        catch (Exception error)
        {
            Log("MAIN_HELP_OVERLAY_UNBIND_FAILED:" + error.GetType().Name);
            ClearDesktopHelp();
        }
    }

    /// <summary>
    /// A different controller replaces the current one and drops its state; the type is then stored
    /// and its current page is always spoken, bypassing the duplicate check.
    /// </summary>
    internal void HandleSlideShown(HelpPanelController controller, string type)
    {
        try
        {
            var candidate = controller?.gameObject?.GetComponent<HelpPanelController>();
            if (_disposed || candidate is null || string.IsNullOrWhiteSpace(type) || !IsActive(candidate))
                return;

            var instanceId = candidate.GetInstanceID();
            if (instanceId != _controllerId)
            {
                Deactivate();
                _controller = candidate;
                _controllerId = instanceId;
            }

            _type = type;
            SpeakCurrent(force: true, reason: "shown");
        }
        catch (Exception error)
        {
            Log("HELP_PANEL_SHOW_FAILED:" + error.GetType().Name);
            // Clears state only if the failing controller is the current one.
            Deactivate(controller);
        }
    }

    /// <summary>
    /// Uses the same controller switch as HandleSlideShown but clears the type and page, so later
    /// page changes read the visible panel.
    /// </summary>
    internal void HandlePanelShown(HelpPanelController controller)
    {
        try
        {
            var candidate = controller?.gameObject?.GetComponent<HelpPanelController>();
            if (_disposed || candidate is null || !IsActive(candidate))
                return;

            var instanceId = candidate.GetInstanceID();
            if (instanceId != _controllerId)
            {
                Deactivate();
                _controller = candidate;
                _controllerId = instanceId;
            }

            _type = string.Empty;
            _lastPageIndex = -1;
            SpeakVisiblePanel(force: true, reason: "shown");
        }
        catch (Exception error)
        {
            Log("HELP_PANEL_OVERVIEW_FAILED:" + error.GetType().Name);
            Deactivate(controller);
        }
    }

    /// <summary>
    /// Speaks without force, so if the read returns the same page index and identical text as last
    /// time, it logs UNCHANGED and says nothing.
    /// </summary>
    internal void HandlePageChanged(HelpPanelController controller, string direction)
    {
        try
        {
            if (!IsCurrent(controller) || !IsActive(_controller))
                return;
            if (_type.Length > 0)
                SpeakCurrent(force: false, reason: direction);
            else
                SpeakVisiblePanel(force: false, reason: direction);
        }
        catch (Exception error)
        {
            Log("HELP_PANEL_PAGE_CHANGE_FAILED:" + error.GetType().Name);
        }
    }

    /// <summary>
    /// Runs for any panel, but acts only when the panel carries the current help controller.
    /// </summary>
    internal void HandlePanelDisabled(PanelBase panel)
    {
        try
        {
            var candidate = panel?.gameObject?.GetComponent<HelpPanelController>();
            if (candidate is not null && IsCurrent(candidate))
            {
                Log("HELP_PANEL_MODULE_INACTIVE");
                Deactivate(candidate);
            }
        }
        catch (Exception error)
        {
            Log("HELP_PANEL_DISABLE_FAILED:" + error.GetType().Name);
        }
    }

    /// <summary>
    /// The flag is set last; the hooks check it and stop working after disposal.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        UnbindDesktopHelp();
        Deactivate();
        _disposed = true;
    }

    /// <summary>
    /// Runs on button click and reads the overlay root found at bind time, but only if that root is
    /// active in the hierarchy at click time.
    /// </summary>
    private void HandleDesktopHelpOpened()
    {
        try
        {
            var root = _desktopHelpRoot;
            if (_disposed || root is null || !root.activeInHierarchy)
            {
                Log("MAIN_HELP_OVERLAY_SPEECH_FAILED:inactive");
                return;
            }

            var text = _textReader.ReadDesktopOverlay(root, out var source);
            if (text.Length == 0)
            {
                Log("MAIN_HELP_OVERLAY_SPEECH_FAILED:empty");
                return;
            }

            var spoken = _speech.Speak(text, interrupt: true);
            Log(spoken
                ? "MAIN_HELP_OVERLAY_SPEECH_OK source=" + source + " length=" + text.Length
                : "MAIN_HELP_OVERLAY_SPEECH_FAILED");
        }
        catch (Exception error)
        {
            Log("MAIN_HELP_OVERLAY_SPEECH_FAILED:" + error.GetType().Name);
        }
    }

    private void SpeakCurrent(bool force, string reason)
    {
        var controller = _controller;
        if (controller is null || _type.Length == 0)
            return;

        var text = _textReader.ReadPage(controller, _type, out var pageIndex, out var pageCount, out var source);

        // A forced call skips this check; a non-forced call needs both the index and the ordinal
        // text to match.
        if (!force && pageIndex == _lastPageIndex && string.Equals(text, _lastAnnouncement, StringComparison.Ordinal))
        {
            Log("HELP_PANEL_PAGE_UNCHANGED direction=" + reason);
            return;
        }

        // Index and text are stored before the empty check, so a following identical empty read is
        // logged as unchanged rather than failed.
        _lastPageIndex = pageIndex;
        _lastAnnouncement = text;
        if (text.Length == 0)
        {
            Log("HELP_PANEL_PAGE_SPEECH_FAILED:empty");
            return;
        }

        var spoken = _speech.Speak(text, interrupt: true);
        Log(spoken
            ? "HELP_PANEL_PAGE_SPEECH_OK reason=" + reason
              + " page=" + (pageIndex + 1) + " pages=" + pageCount
              + " source=" + source + " length=" + text.Length
            : "HELP_PANEL_PAGE_SPEECH_FAILED");
    }

    private void SpeakVisiblePanel(bool force, string reason)
    {
        var controller = _controller;
        if (controller is null)
            return;

        var text = _textReader.ReadVisiblePanel(controller);
        // Unlike page reading, the overview comparison uses the text alone.
        if (!force && string.Equals(text, _lastAnnouncement, StringComparison.Ordinal))
        {
            Log("HELP_PANEL_OVERVIEW_UNCHANGED direction=" + reason);
            return;
        }

        _lastAnnouncement = text;
        if (text.Length == 0)
        {
            Log("HELP_PANEL_OVERVIEW_SPEECH_FAILED:empty");
            return;
        }

        var spoken = _speech.Speak(text, interrupt: true);
        Log(spoken
            ? "HELP_PANEL_OVERVIEW_SPEECH_OK reason=" + reason + " source=visible_ui length=" + text.Length
            : "HELP_PANEL_OVERVIEW_SPEECH_FAILED");
    }

    /// <summary>
    /// False after disposal, for null, and while no panel is held.
    /// </summary>
    private bool IsCurrent(HelpPanelController controller)
    {
        return !_disposed
            && controller is not null
            && _controllerId != 0
            && controller.GetInstanceID() == _controllerId;
    }

    private static bool IsActive(HelpPanelController controller)
    {
        return controller.gameObject is not null
            && controller.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Prefers a Button on the root itself, otherwise the first one among its children, including
    /// inactive ones.
    /// </summary>
    private static Button ResolveDesktopHelpButton(GameObject root)
    {
        var button = root?.GetComponent<Button>();
        if (button is null)
        {
            if (root is null)
                return null;
            button = root.GetComponentInChildren<Button>(true);
        }

        return button;
    }

    /// <summary>
    /// Returns the GameObject that a persistent onClick entry calls SetActive on, but only if it is
    /// the controller's own object or one of its descendants, matched by instance ID. Entries are
    /// tried in order and the first match wins; with no match the result is null.
    /// </summary>
    private static GameObject ResolveSetActiveTarget(GameController controller, Button button)
    {
        var clickEvent = button.onClick;
        var persistentCount = clickEvent?.GetPersistentEventCount() ?? 0;
        var candidates = controller.gameObject.GetComponentsInChildren<Transform>(true);
        for (var index = 0; index < persistentCount; index++)
        {
            var target = clickEvent.GetPersistentTarget(index);
            // Persistent targets are plain Unity objects, so the IL2CPP type name tells whether
            // the target is a GameObject.
            if (target is null
                || !string.Equals(clickEvent.GetPersistentMethodName(index), "SetActive", StringComparison.Ordinal)
                || !string.Equals(target.GetIl2CppType().Name, "GameObject", StringComparison.Ordinal))
            {
                continue;
            }

            var targetId = target.GetInstanceID();
            for (var candidateIndex = 0; candidateIndex < candidates.Length; candidateIndex++)
            {
                var candidate = candidates[candidateIndex]?.gameObject;
                if (candidate is not null && candidate.GetInstanceID() == targetId)
                    return candidate;
            }
        }

        return null;
    }

    private void UnbindDesktopHelp()
    {
        try
        {
            _desktopHelpButton?.onClick?.RemoveListener(_desktopHelpOpened);
        }
        catch
        {
            // Native Unity objects can already be destroyed during scene teardown.
        }

        // Fields are cleared even when removing the listener failed.
        ClearDesktopHelp();
    }

    private void ClearDesktopHelp()
    {
        _desktopHelpRoot = null;
        _desktopHelpButton = null;
        _desktopControllerId = 0;
        _desktopHelpButtonId = 0;
    }

    /// <summary>
    /// With a controller argument, state is reset only if it is the current one, so callbacks from
    /// another panel cannot clear it; without an argument the reset always happens.
    /// </summary>
    private void Deactivate(HelpPanelController controller = null)
    {
        if (controller is not null && !IsCurrent(controller))
            return;

        _controller = null;
        _controllerId = 0;
        _lastPageIndex = -1;
        _type = string.Empty;
        _lastAnnouncement = string.Empty;
    }

    /// <summary>
    /// Swallows failures of the diagnostic callback, so logging cannot break a hook or its catch
    /// block.
    /// </summary>
    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics configuration is owned by the entry point.
        }
    }
}
