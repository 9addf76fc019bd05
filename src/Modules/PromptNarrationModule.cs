/*
 * Sets the game's Cancel input action on a prompt before it shows, and speaks the prompt's content
 * text after it shows. PrepareShow overwrites the prompt's cancel settings, logging only what they
 * were; HandleShown normalizes the visible content text and speaks it. Both catch and log
 * failures.
 */
using System;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SultansGameAccessibility.Modules;

/// <summary>Narrates native prompt text after the panel is shown. Handles no input.</summary>
public sealed class PromptNarrationModule
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;

    /// <summary>Creates the module from tested or live dependencies.</summary>
    public PromptNarrationModule(ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    internal void PrepareShow(PromptController? controller)
    {
        try
        {
            if (controller?.gameObject == null)
            {
                Log("PROMPT_CANCEL_UNAVAILABLE:no_controller");
                return;
            }

            var nativeCancel = GameApplication.input?.GetInputActionReference("Cancel");
            if (nativeCancel?.action == null)
            {
                Log("PROMPT_CANCEL_UNAVAILABLE:no_native_action");
                return;
            }

            // The earlier values are logged only and are not restored later.
            var previousEnabled = controller.EnableCancel;
            var previousAction = controller.CancelAction?.action != null;
            controller.EnableCancel = true;
            controller.CancelAction = nativeCancel;
            Log("PROMPT_CANCEL_PREPARED previous_enabled=" + previousEnabled +
                " previous_action=" + previousAction);
        }
        catch (Exception exception)
        {
            Log("PROMPT_CANCEL_PREPARE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleShown(PromptController? controller, bool interrupt = true)
    {
        try
        {
            if (controller?.gameObject == null || !controller.gameObject.activeInHierarchy)
            {
                Log("PROMPT_CONTEXT_INACTIVE");
                return;
            }

            var content = controller.Content;
            // Disabled or hidden content is not read, so nothing is spoken.
            if (content?.gameObject == null || !content.enabled || !content.gameObject.activeInHierarchy)
            {
                Log("PROMPT_CONTENT_INACTIVE");
                return;
            }

            var announcement = NativeButtonTextReader.Normalize(content.text);
            // Text that normalizes to empty is logged and never sent to speech.
            if (announcement.Length == 0)
            {
                Log("PROMPT_TEXT_MISSING");
                return;
            }

            var accepted = _speech.Speak(announcement, interrupt);
            Log(accepted ? "PROMPT_SPEECH_OK length=" + announcement.Length : "PROMPT_SPEECH_FAILED");
        }
        catch (Exception exception)
        {
            Log("PROMPT_HANDLER_FAILED:" + exception.GetType().Name);
        }
    }

    private void Log(string message)
    {
        try { _diagnostic(message); } catch { /* diagnostics must not crash the game */ }
    }
}
