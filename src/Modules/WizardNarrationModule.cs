/*
 * Narrates a tutorial wizard. It speaks the prompt when the wizard is enabled or the prompt
 * changes, the prompt plus the first option when options appear, and each option the player later
 * moves to. One active controller is tracked by reference and instance ID, and switching to a
 * different controller clears the remembered texts. _lastPageText dedupes prompt announcements,
 * while _lastFocusedControlId and _lastFocusedText dedupe option focus. HandleOptions moves focus
 * itself and raises _placingOptionFocus meanwhile, so selection events during that move are
 * ignored.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SultansGameAccessibility.Speech;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>
/// Speaks the tutorial's prompt and reads the currently selected option.
/// </summary>
public sealed class WizardNarrationModule
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;

    private WizardController? _activeController = null;
    private int _activeControllerId = 0;
    private int _lastFocusedControlId = 0;
    /// <summary>
    /// True only during the SelectFirstOption call. It is reset in a finally block, so an exception
    /// cannot leave selection narration switched off.
    /// </summary>
    private bool _placingOptionFocus = false;
    /// <summary>
    /// The last prompt, or prompt plus option, that was spoken. Announcements equal to it are
    /// skipped.
    /// </summary>
    private string _lastPageText = string.Empty;
    private string _lastFocusedText = string.Empty;

    public WizardNarrationModule(ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    internal void HandleEnabled(WizardController controller)
    {
        try
        {
            // Dedupe state is kept when the same controller is enabled again without a disable in
            // between, so an unchanged prompt is not re-read.
            if (controller is null || controller.gameObject is null || !controller.gameObject.activeInHierarchy) return;
            SetActiveController(controller);
            AnnouncePrompt(controller, "enable");
        }
        catch (Exception exception)
        {
            Log("WIZARD_ENABLE_HANDLER_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandlePromptChanged(WizardController controller)
    {
        try
        {
            if (!IsActive(controller)) return;
            SetActiveController(controller);
            // A later prompt in the same compound tutorial panel must be read even when its
            // visible text is identical to the previous prompt.
            _lastFocusedControlId = 0;
            _lastFocusedText = string.Empty;
            _lastPageText = string.Empty;
            AnnouncePrompt(controller, "prompt");
        }
        catch (Exception exception)
        {
            Log("WIZARD_PROMPT_HANDLER_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleOptions(WizardController controller)
    {
        try
        {
            if (!IsActive(controller))
            {
                Log("WIZARD_CONTEXT_INACTIVE");
                return;
            }

            SetActiveController(controller);
            List<WizardOptionController> options = TutorialNarrationText.GetVisibleWizardOptions(controller);
            // With nothing to choose, only the prompt is spoken.
            if (options.Count == 0)
            {
                AnnouncePrompt(controller, "options");
                return;
            }

            // Cleared so the option the game focuses counts as new, even if the same control was
            // focused before.
            _lastFocusedControlId = 0;
            _lastFocusedText = string.Empty;
            try
            {
                _placingOptionFocus = true;
                // Let the game place focus on its first option.
                controller.SelectFirstOption();
            }
            finally
            {
                _placingOptionFocus = false;
            }

            // Read after the call so the label reflects where the game actually put focus.
            GameObject? selected = EventSystem.current?.currentSelectedGameObject;
            string option = ReadSelectedOptionLabel(controller, selected);
            // If focus landed outside the visible options, the prompt is spoken alone rather than
            // staying silent.
            if (option.Length == 0)
            {
                Log("WIZARD_OPTION_FOCUS_MISSING count=" + options.Count);
                AnnouncePrompt(controller, "options");
                return;
            }
            // Recording the spoken option keeps a later selection event for the same control and
            // text quiet.
            _lastFocusedControlId = selected?.GetInstanceID() ?? 0;
            _lastFocusedText = option;
            Log("WIZARD_OPTION_FOCUS_OK count=" + options.Count);
            AnnouncePromptAndOption(controller, option, options.Count);
        }
        catch (Exception exception)
        {
            Log("WIZARD_OPTIONS_HANDLER_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Announces the label of a newly selected visible option under the active wizard.
    /// </summary>
    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            // Ignored while HandleOptions is placing focus or when no wizard is active. Past this
            // check _activeController is non-null, which the null-forgiving use below relies on.
            if (_placingOptionFocus
                || selectable is null
                || !IsActive(_activeController)
                || selectable.gameObject is null)
            {
                return;
            }

            // Controls outside the wizard's visible options yield an empty label and are not
            // spoken.
            string label = ReadSelectedOptionLabel(_activeController!, selectable.gameObject);
            if (label.Length == 0) return;
            int selectionId = selectable.gameObject.GetInstanceID();
            if (_lastFocusedControlId == selectionId
                && string.Equals(_lastFocusedText, label, StringComparison.Ordinal))
            {
                return;
            }

            _lastFocusedControlId = selectionId;
            _lastFocusedText = label;
            bool spoken = _speech.Speak(label, interrupt: true);
            Log(spoken
                ? "WIZARD_OPTION_SPEECH_OK length=" + label.Length
                : "WIZARD_OPTION_SPEECH_FAILED");
        }
        catch (Exception exception)
        {
            Log("WIZARD_SELECTION_HANDLER_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleDisabled(WizardController controller)
    {
        // A disable from any controller other than the tracked one is ignored, so it cannot clear
        // the current wizard.
        if (controller is null || controller.GetInstanceID() != _activeControllerId) return;
        _activeController = null;
        _activeControllerId = 0;
        _lastPageText = string.Empty;
        _lastFocusedControlId = 0;
        _lastFocusedText = string.Empty;
        _placingOptionFocus = false;
    }

    private void AnnouncePrompt(WizardController controller, string source)
    {
        string prompt = TutorialNarrationText.Read(controller.Prompt);
        if (prompt.Length == 0)
        {
            Log("WIZARD_TEXT_MISSING source=" + source);
            return;
        }
        // Compared against the whole prompt, so a repeated enable or options call with no visible
        // change stays silent.
        if (string.Equals(_lastPageText, prompt, StringComparison.Ordinal))
        {
            Log("WIZARD_DUPLICATE_SKIPPED source=" + source);
            return;
        }

        _lastPageText = prompt;
        bool spoken = _speech.Speak(prompt, interrupt: true);
        Log(spoken
            ? "WIZARD_SPEECH_OK source=" + source
                + " option_count=0 length=" + prompt.Length
                + " spoken_option_count=0"
            : "WIZARD_SPEECH_FAILED source=" + source);
    }

    private void AnnouncePromptAndOption(WizardController controller, string label, int optionCount)
    {
        string prompt = TutorialNarrationText.Read(controller.Prompt);
        // Example: prompt "Choose" and label "Yes" give "Choose\nYes". With an empty prompt the
        // result is just "Yes".
        string composed = TutorialNarrationText.Combine(prompt, [label]);
        if (composed.Length == 0)
        {
            Log("WIZARD_TEXT_MISSING source=options");
            return;
        }
        if (string.Equals(_lastPageText, composed, StringComparison.Ordinal))
        {
            Log("WIZARD_DUPLICATE_SKIPPED source=options");
            return;
        }

        // When the prompt was already spoken, only the label is queued after it;
        // otherwise prompt and label are spoken together.
        bool promptAlreadySpoken = prompt.Length > 0
            && string.Equals(_lastPageText, prompt, StringComparison.Ordinal);
        // Trace: after AnnouncePrompt spoke "Choose", _lastPageText is "Choose", so only "Yes" is
        // queued without interrupting. If it held anything else, "Choose\nYes" is spoken and
        // interrupts.
        string announcement = promptAlreadySpoken ? label : composed;
        bool spoken = _speech.Speak(announcement, interrupt: !promptAlreadySpoken);
        // Only a successful utterance updates the record, so a failed one can be tried again on
        // the next call.
        if (spoken) _lastPageText = composed;
        Log(spoken
            ? "WIZARD_SPEECH_OK source=options option_count=" + optionCount
                + " length=" + announcement.Length
                + " spoken_option_count=1 queued=" + (promptAlreadySpoken ? "1" : "0")
            : "WIZARD_SPEECH_FAILED source=options");
    }

    private static string ReadSelectedOptionLabel(WizardController controller, GameObject? selected)
    {
        RectTransform? container = controller.OptionsContainer;
        // The IsChildOf test rejects selections outside the container before the option list is
        // built.
        if (selected is null || container is null || selected.transform is null || !selected.transform.IsChildOf(container))
        {
            return string.Empty;
        }

        List<WizardOptionController> options = TutorialNarrationText.GetVisibleWizardOptions(controller);
        for (int index = 0; index < options.Count; index++)
        {
            WizardOptionController option = options[index];
            if (option.transform is null) continue;
            // Matches the option itself or any object nested under it.
            if (selected.transform.GetInstanceID() == option.transform.GetInstanceID()
                || selected.transform.IsChildOf(option.transform))
            {
                return TutorialNarrationText.Read(option.Text);
            }
        }
        return string.Empty;
    }

    private void SetActiveController(WizardController controller)
    {
        int controllerId = controller.GetInstanceID();
        // Only a switch to another controller clears dedupe state. Setting the same controller
        // again keeps it.
        if (_activeControllerId != controllerId)
        {
            _lastPageText = string.Empty;
            _lastFocusedControlId = 0;
            _lastFocusedText = string.Empty;
        }
        _activeController = controller;
        _activeControllerId = controllerId;
    }

    private static bool IsActive(WizardController? controller)
    {
        return controller is not null && controller.gameObject is not null && controller.gameObject.activeInHierarchy;
    }

    private void Log(string message)
    {
        try { _diagnostic(message); }
        catch { }
    }
}
