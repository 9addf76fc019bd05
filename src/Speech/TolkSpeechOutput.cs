/*
 * Wraps the native Tolk screen-reader library and speaks text through it. TolkNativeApi maps each
 * ITolkApi method directly onto a Tolk.dll export. TolkSpeechOutput takes that interface, loads
 * the library once in its constructor and records whether speech is available. Speak and Dispose
 * check that recorded state. Every native call is wrapped so that a failure becomes a diagnostic
 * message and a false result rather than an exception.
 */
using System.Runtime.InteropServices;
using SultansGameAccessibility.Contracts;

namespace SultansGameAccessibility.Speech;

public sealed class TolkNativeApi : ITolkApi
{
    [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    private static extern void Tolk_Load();

    [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool Tolk_IsLoaded();

    [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool Tolk_HasSpeech();

    /// <summary>
    /// The text is passed as a null-terminated UTF-16 string.
    /// </summary>
    [DllImport("Tolk.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl,
        ExactSpelling = true)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool Tolk_Output([MarshalAs(UnmanagedType.LPWStr)] string text,
        [MarshalAs(UnmanagedType.I1)] bool interrupt);

    [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    private static extern void Tolk_Unload();

    public void Load() => Tolk_Load();
    public bool IsLoaded() => Tolk_IsLoaded();
    public bool HasSpeech() => Tolk_HasSpeech();
    public bool Output(string text, bool interrupt) => Tolk_Output(text, interrupt);
    public void Unload() => Tolk_Unload();
}

public sealed class TolkSpeechOutput : ISpeechOutput
{
    private readonly ITolkApi _api;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Set only after Load returns without throwing, so Dispose calls Unload only when Load
    /// succeeded.
    /// </summary>
    private bool _loadCompleted;
    private bool _disposed;

    public TolkSpeechOutput(ITolkApi api, Action<string> diagnostic)
    {
        _api = api ?? throw new ArgumentNullException(nameof(api));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        try
        {
            _api.Load();
            _loadCompleted = true;
            var loaded = _api.IsLoaded();
            // HasSpeech is queried only when the library reports itself loaded. IsAvailable
            // becomes true only when both checks pass.
            var speech = loaded && _api.HasSpeech();
            IsAvailable = speech;
            _diagnostic($"TOLK_STATUS loaded={(loaded ? "1" : "0")} speech={(speech ? "1" : "0")}");
        }
        catch (Exception exception)
        {
            IsAvailable = false;
            _diagnostic($"TOLK_LOAD_FAILED:{exception.GetType().Name}");
        }
    }

    public bool IsAvailable { get; private set; }

    public bool Speak(string text, bool interrupt)
    {
        // Returns false without a native call when the object is disposed, speech is unavailable,
        // or the text is null, empty or whitespace.
        if (_disposed || !IsAvailable || string.IsNullOrWhiteSpace(text)) return false;
        try
        {
            var ok = _api.Output(text, interrupt);
            _diagnostic(ok ? $"TOLK_OUTPUT_OK length={text.Length}" : "TOLK_OUTPUT_FAILED");
            return ok;
        }
        catch (Exception exception)
        {
            // An exception from Output disables speech for the rest of this object's life, so
            // every later Speak call returns false at once.
            IsAvailable = false;
            _diagnostic($"TOLK_OUTPUT_EXCEPTION:{exception.GetType().Name}");
            return false;
        }
    }

    public void Dispose()
    {
        // Repeated calls do nothing, so Unload runs at most once.
        if (_disposed) return;
        if (_loadCompleted)
        {
            try
            {
                _api.Unload();
                _diagnostic("TOLK_UNLOAD_OK");
            }
            catch (Exception exception)
            {
                _diagnostic($"TOLK_UNLOAD_FAILED:{exception.GetType().Name}");
            }
        }

        IsAvailable = false;
        _disposed = true;
    }
}
