/*
 * Speaks the sultan progress overlay shown by a WizardController and lets the user step through
 * group summaries. Activate requires the ShowSudanCard object to be visible. It then records the
 * top panel id at that moment, reads the group list once, enables the browse and help inputs and
 * speaks an overview. The browse and help handlers act only while that same panel is still the top
 * of the panel stack. Deactivate disables both inputs and clears the cursor and groups.
 */
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;

namespace SultansGameAccessibility.Modules;

public sealed class SudanProgressAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly SudanProgressTextReader _textReader;
    private readonly SudanProgressNavigationInput _navigationInput;
    private readonly PanelHelpInput _helpInput;
    private WizardController? _controller;
    private int _controllerId;
    /// <summary>
    /// This is the instance id of the top panel when Activate ran. It is 0 when the stack was
    /// empty, which keeps browse and help silent for that activation.
    /// </summary>
    private int _overlayPanelId;
    /// <summary>
    /// The group summaries are read at activation and are not read again while the overlay stays
    /// open.
    /// </summary>
    private IReadOnlyList<string> _groups = Array.Empty<string>();
    /// <summary>
    /// A value of -1 means no group has been spoken yet, so the first browse starts at one end of
    /// the list.
    /// </summary>
    private int _cursor = -1;
    private bool _disposed;

    public SudanProgressAccessibilityModule(LocalizationCatalog localization,
        ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new SudanProgressTextReader(
            localization ?? throw new ArgumentNullException(nameof(localization)));
        _navigationInput = new SudanProgressNavigationInput(diagnostic);
        _helpInput = new PanelHelpInput(diagnostic);
        _navigationInput.BrowseRequested += OnBrowseRequested;
        _helpInput.HelpRequested += OnHelpRequested;
    }

    internal void Activate(WizardController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject is null) return;
        try
        {
            WizardController? validController = controller.gameObject
                .GetComponent<WizardController>();
            if (validController?.gameObject is null || !validController.gameObject.activeInHierarchy ||
                validController.ShowSudanCard?.activeInHierarchy != true) return;

            // The inputs and state of any previous overlay are reset before the new one is
            // recorded.
            Deactivate();
            _controller = validController;
            _controllerId = validController.GetInstanceID();
            _overlayPanelId = GetActivePanelTopId();
            _groups = _textReader.ReadGroupSummaries();
            _cursor = -1;
            _navigationInput.Enable();
            _helpInput.Enable();
            // The overview is spoken even when the recorded top panel id is 0.
            Speak(_textReader.ReadOverview(validController), "SUDAN_PROGRESS_OVERVIEW_SPEECH");
            Log("SUDAN_PROGRESS_MODULE_ACTIVE controller=" + _controllerId +
                " panel=" + _overlayPanelId + " group_count=" + _groups.Count);
        }
        catch (Exception exc)
        {
            Log("SUDAN_PROGRESS_ACTIVATE_FAILED:" + exc.GetType().Name);
            // The reset applies only when this controller is tracked or nothing is tracked.
            Deactivate(controller);
        }
    }

    internal void Deactivate(WizardController? controller = null)
    {
        // A call for another controller is ignored. Without an argument, the reset always runs.
        if (controller is not null && _controllerId != 0 &&
            controller.GetInstanceID() != _controllerId) return;
        if (_controllerId != 0)
            Log("SUDAN_PROGRESS_MODULE_INACTIVE controller=" + _controllerId);
        _navigationInput.Disable();
        _helpInput.Disable();
        _controller = null;
        _controllerId = 0;
        _overlayPanelId = 0;
        _groups = Array.Empty<string>();
        _cursor = -1;
    }

    public void Dispose()
    {
        if (_disposed) return;
        Deactivate();
        _navigationInput.BrowseRequested -= OnBrowseRequested;
        _helpInput.HelpRequested -= OnHelpRequested;
        _navigationInput.Dispose();
        _helpInput.Dispose();
        _disposed = true;
    }

    private void OnBrowseRequested(bool reverse)
    {
        try
        {
            if (!IsActiveOverlayTop()) return;
            if (_groups.Count == 0)
            {
                Log("SUDAN_PROGRESS_GROUPS_MISSING");
                return;
            }
            // The cursor wraps in both directions. Example with 3 groups: from -1, forward gives 0
            // and reverse gives 2. From 0, reverse gives (0-1+3)%3 = 2. From 2, forward gives 0.
            _cursor = _cursor < 0
                ? (reverse ? _groups.Count - 1 : 0)
                : (reverse ? (_cursor - 1 + _groups.Count) % _groups.Count
                    : (_cursor + 1) % _groups.Count);
            Speak(_groups[_cursor], "SUDAN_PROGRESS_GROUP_SPEECH");
        }
        catch (Exception exc)
        {
            Log("SUDAN_PROGRESS_BROWSE_FAILED:" + exc.GetType().Name);
        }
    }

    private void OnHelpRequested()
    {
        try
        {
            if (!IsActiveOverlayTop()) return;
            Speak(_textReader.ReadHelp(), "SUDAN_PROGRESS_HELP_SPEECH");
        }
        catch (Exception exc)
        {
            Log("SUDAN_PROGRESS_HELP_FAILED:" + exc.GetType().Name);
        }
    }

    private bool IsActiveOverlayTop()
    {
        // The handlers stop once the overlay card object hides, even if the controller itself
        // stays active.
        if (_disposed || _controllerId == 0 || _overlayPanelId == 0 ||
            _controller?.gameObject is null || !_controller.gameObject.activeInHierarchy ||
            _controller.ShowSudanCard?.activeInHierarchy != true) return false;
        WizardController? validController = _controller.gameObject.GetComponent<WizardController>();
        // The top panel must still be the one recorded at activation. Another panel opened above
        // it mutes browse and help.
        return validController is not null &&
            validController.GetInstanceID() == _controllerId &&
            GetActivePanelTopId() == _overlayPanelId;
    }

    private static int GetActivePanelTopId()
    {
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        // This returns 0 when the input system, panel manager or stack is missing, when the stack
        // is empty, or when the top entry is null.
        return stack is not null && stack.Count > 0
            ? stack.Peek()?.GetInstanceID() ?? 0 : 0;
    }

    private void Speak(string text, string marker)
    {
        // Empty text is logged and not spoken.
        if (text.Length == 0) { Log(marker + "_FAILED:empty"); return; }
        bool success = _speech.Speak(text);
        Log(success ? marker + "_OK length=" + text.Length : marker + "_FAILED");
    }

    private void Log(string message) { try { _diagnostic(message); } catch { } }
}
