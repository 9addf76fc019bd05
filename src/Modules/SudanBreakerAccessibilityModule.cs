/*
 * Lets a submit key trigger the native click on a SudanBreakerNewController that is waiting for
 * one, and speaks that controller's notice text. HandleWaitClick arms the submit input for a
 * controller that has a pending ClickPromise. OnSubmitRequested forwards each key press to the
 * controller's OnPointerClick. HandleNativeClick forgets the target once the click has happened,
 * and HandleDestroyed also disables the input. Each notice text is spoken once per controller.
 */
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;

namespace SultansGameAccessibility.Modules;

public sealed class SudanBreakerAccessibilityModule : IDisposable
{
    private readonly Action<string> _diagnostic;
    private readonly SudanBreakerSubmitInput _submitInput;
    private readonly ISpeechOutput _speech;
    private SudanBreakerNewController? _controller;
    private int _controllerId;
    /// <summary>
    /// These hold the controller and the text of the last notice accepted for speech, and are used
    /// to skip repeats.
    /// </summary>
    private int _lastNoticeControllerId;
    private string _lastNotice = string.Empty;
    private bool _disposed;

    public SudanBreakerAccessibilityModule(ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _submitInput = new SudanBreakerSubmitInput(diagnostic);
        _submitInput.SubmitRequested += OnSubmitRequested;
    }

    internal void HandleNoticeValidated(SudanBreakerNewController controller)
    {
        try
        {
            // The component is fetched again, and the controller, its Notice and the notice's
            // object must all be active and enabled before the text is read.
            SudanBreakerNewController? validController = controller?.gameObject
                ?.GetComponent<SudanBreakerNewController>();
            var notice = validController?.Notice;
            if (_disposed || validController?.gameObject?.activeInHierarchy != true ||
                notice is null || !notice.enabled || notice.gameObject?.activeInHierarchy != true)
            {
                Log("SUDAN_BREAKER_NOTICE_INACTIVE");
                return;
            }

            string announcement = NativeButtonTextReader.Normalize(notice.text);
            if (announcement.Length == 0)
            {
                Log("SUDAN_BREAKER_NOTICE_MISSING");
                return;
            }

            int controllerId = validController.GetInstanceID();
            // Example: when the same controller validates the same text twice, it is spoken once.
            // A new text, or another controller with the same text, is spoken again.
            if (_lastNoticeControllerId == controllerId &&
                string.Equals(_lastNotice, announcement, StringComparison.Ordinal))
            {
                return;
            }

            // These are recorded before speaking, so a failed speech attempt is not retried for
            // the same text.
            _lastNoticeControllerId = controllerId;
            _lastNotice = announcement;
            bool success = _speech.Speak(announcement);
            Log(success
                ? "SUDAN_BREAKER_NOTICE_SPEECH_OK length=" + announcement.Length
                : "SUDAN_BREAKER_NOTICE_SPEECH_FAILED");
        }
        catch (Exception exc)
        {
            Log("SUDAN_BREAKER_NOTICE_HANDLER_FAILED:" + exc.GetType().Name);
        }
    }

    internal void HandleWaitClick(SudanBreakerNewController controller)
    {
        if (_disposed || controller?.gameObject is null) return;

        try
        {
            SudanBreakerNewController? validController = controller.gameObject
                .GetComponent<SudanBreakerNewController>();
            // A controller without a pending ClickPromise has nothing to submit, so the input is
            // not armed. Whether the object is active is only logged here; OnSubmitRequested
            // checks it when the key is pressed.
            if (validController?.gameObject is null || validController.ClickPromise is null)
            {
                Log("SUDAN_BREAKER_WAIT_UNAVAILABLE");
                return;
            }

            _controller = validController;
            _controllerId = validController.GetInstanceID();
            _submitInput.Enable();
            Log("SUDAN_BREAKER_WAIT_READY controller=" + _controllerId +
                " active=" + validController.gameObject.activeInHierarchy);
        }
        catch (Exception exc)
        {
            Log("SUDAN_BREAKER_WAIT_FAILED:" + exc.GetType().Name);
        }
    }

    internal void HandleNativeClick(SudanBreakerNewController controller)
    {
        if (!IsCurrent(controller)) return;
        // Only the target is dropped here. The submit input stays enabled, and later submits are
        // logged as ignored until another wait arms it.
        _controller = null;
        _controllerId = 0;
        Log("SUDAN_BREAKER_WAIT_CONSUMED");
    }

    internal void HandleDestroyed(SudanBreakerNewController controller)
    {
        // The method returns when a different controller is tracked. It resets when the destroyed
        // controller is the target, or when no target is tracked, such as after HandleNativeClick.
        if (!IsCurrent(controller) && _controller is not null) return;
        _controller = null;
        _controllerId = 0;
        _lastNoticeControllerId = 0;
        _lastNotice = string.Empty;
        _submitInput.Disable();
        Log("SUDAN_BREAKER_SUBMIT_INPUT_INACTIVE");
    }

    public void Dispose()
    {
        if (_disposed) return;
        _controller = null;
        _controllerId = 0;
        _lastNoticeControllerId = 0;
        _lastNotice = string.Empty;
        // The handler is unsubscribed before the input is disposed, so no further submits reach
        // this module.
        _submitInput.SubmitRequested -= OnSubmitRequested;
        _submitInput.Dispose();
        _disposed = true;
    }

    private void OnSubmitRequested()
    {
        SudanBreakerNewController? controller = _controller;
        // Each submit checks again that the target is alive, active, still waiting on its
        // ClickPromise and the same instance.
        if (controller?.gameObject is null ||
            !controller.gameObject.activeInHierarchy ||
            controller.ClickPromise is null ||
            controller.GetInstanceID() != _controllerId)
        {
            Log("SUDAN_BREAKER_SUBMIT_IGNORED:no_active_wait");
            return;
        }

        try
        {
            controller.OnPointerClick();
            Log("SUDAN_BREAKER_SUBMIT_ACTIVATED");
        }
        catch (Exception exc)
        {
            Log("SUDAN_BREAKER_SUBMIT_FAILED:" + exc.GetType().Name);
        }
    }

    private bool IsCurrent(SudanBreakerNewController? controller)
    {
        try
        {
            // Any exception while reading the object is treated as "not current".
            return controller?.gameObject is not null &&
                controller.GetInstanceID() == _controllerId;
        }
        catch
        {
            return false;
        }
    }

    private void Log(string message)
    {
        try { _diagnostic(message); }
        catch { }
    }
}
