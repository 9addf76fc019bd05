/*
 * Speaks a beginner guide callout's text once its controller is active in the hierarchy,
 * interrupting current speech. Each outcome, including skips and failures, is reported as a short
 * code through the diagnostic callback.
 */
using System;
using SultansGameAccessibility.Speech;

namespace SultansGameAccessibility.Modules;

/// <summary>
///     Reads beginner guide callouts when they become active.
/// </summary>
public sealed class BeginGuideNarrationModule
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;

    public BeginGuideNarrationModule(ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    /// <summary>
    ///     Speaks the controller's label text when the controller is active.
    /// </summary>
    internal void HandleShown(BeginGuideItemController controller)
    {
        try
        {
            // A null or inactive controller is skipped, so hidden callouts are never read.
            if (controller is null || controller.gameObject is null || !controller.gameObject.activeInHierarchy)
            {
                Log("BEGIN_GUIDE_CONTEXT_INACTIVE");
                return;
            }

            string text = TutorialNarrationText.Read(controller.Text);
            if (text.Length == 0) { Log("BEGIN_GUIDE_TEXT_MISSING"); return; }
            // The returned flag only says whether speech started, not whether it finished.
            bool started = _speech.Speak(text, interrupt: true);
            Log(started ? $"BEGIN_GUIDE_SPEECH_OK length={text.Length}" : "BEGIN_GUIDE_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged, and the exception goes no further.
            Log($"BEGIN_GUIDE_HANDLER_FAILED:{ex.GetType().Name}");
        }
    }

    private void Log(string message)
    {
        // Errors thrown by the diagnostic callback are swallowed so logging cannot break
        // narration.
        try { _diagnostic(message); }
        catch (Exception) { }
    }
}
