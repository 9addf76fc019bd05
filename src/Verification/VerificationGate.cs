namespace SultansGameAccessibility.Verification;

/// <summary>
/// Unlocks the plug-in only when the licence signature verifies for this machine. TryUnlock never
/// throws: every failure ends on the locked path.
/// </summary>
public sealed class VerificationGate
{
    private readonly ManagedVerificationApi _api;
    private readonly Action<string> _diagnostic;

    public VerificationGate(ManagedVerificationApi api, Action<string> diagnostic)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    /// <summary>
    /// When locked, logs why, invokes onLocked once so the locked plug-in still announces itself,
    /// and returns false. When unlocked, onLocked is not invoked: the caller announces startup.
    /// </summary>
    public bool TryUnlock(Action onLocked)
    {
        string refusalCode;
        try
        {
            if (_api.VerifyLicense(_diagnostic, out refusalCode))
                return true;
        }
        catch (Exception exception)
        {
            refusalCode = "VERIFICATION_CHECK_FAILED:" + exception.GetType().Name;
        }

        _diagnostic(refusalCode);
        try
        {
            onLocked?.Invoke();
        }
        catch (Exception exception)
        {
            _diagnostic("VERIFICATION_LOCKED_CALLBACK_FAILED:" + exception.GetType().Name);
        }

        return false;
    }
}
