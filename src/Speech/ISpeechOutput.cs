namespace SultansGameAccessibility.Speech;

/// <summary>
/// Speech as every module uses it. A screen or focus announcement interrupts unless the caller
/// asks to queue it.
/// </summary>
public interface ISpeechOutput
{
    bool Speak(string text, bool interrupt = true);
}
