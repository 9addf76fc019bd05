/*
 * Speaks the game's end-of-run screens through the speech output, following one OverNewController
 * through its stages. HandleInitialized attaches to a controller, replacing any current one, while
 * later handlers act only for that same controller. Stage text comes from GameEndTextReader, and
 * SpeakStage skips repeating identical text for the same stage. During STORY_END an input helper
 * is enabled and its move events page the story back or forward; it is disabled on advancing out
 * of STORY_END, when the result shows, and on deactivation. HandleSelection speaks focus only in
 * story stages, or on the main menu button once the result is ready.
 */
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class GameEndAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly GameEndTextReader _textReader;
    private readonly GameEndAfterStoryInput _afterStoryInput;
    private OverNewController? _controller;
    /// <summary>
    /// Zero means no controller is attached; comparisons against it decide attach, replace and
    /// ignore.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// Minus one cast to the stage type marks that no stage text has been spoken yet; Deactivate
    /// resets it to this value.
    /// </summary>
    private OverNewController.Stage _lastStage = (OverNewController.Stage)(-1);
    private string _lastStageAnnouncement = string.Empty;
    /// <summary>
    /// Last focused control and its text, used so repeated selection events for an unchanged
    /// control stay silent.
    /// </summary>
    private int _lastSelectionId;
    private string _lastSelectionAnnouncement = string.Empty;
    /// <summary>
    /// Set only when the result has been shown; it gates the main menu button announcement.
    /// </summary>
    private bool _resultReady;
    private bool _disposed;

    public GameEndAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new GameEndTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
        _afterStoryInput = new GameEndAfterStoryInput(diagnostic);
        // The handler is removed in Dispose before the input helper is disposed.
        _afterStoryInput.MoveRequested += OnAfterStoryMoveRequested;
    }

    internal void HandleInitialized(OverNewController controller)
    {
        try
        {
            // replaceCurrent lets a new end screen take over from any earlier one.
            if (!TryAttach(controller, replaceCurrent: true))
                return;

            SpeakStage(_textReader.ReadOpening(_controller!), OverNewController.Stage.INIT, "GAME_END_OPENING_SPEECH");
            Log("GAME_END_MODULE_ACTIVE controller=" + _controllerId +
                " record=" + _controller!.isRecord);
        }
        catch (Exception exception)
        {
            Log("GAME_END_INITIALIZE_FAILED:" + exception.GetType().Name);
            // Deactivate with this controller does nothing if a different controller is attached.
            Deactivate(controller);
        }
    }

    internal void PrepareForAdvance(OverNewController controller)
    {
        // Turns off story paging before the controller leaves STORY_END.
        if (IsCurrent(controller) &&
            controller.stage == OverNewController.Stage.STORY_END)
        {
            _afterStoryInput.Disable();
        }
    }

    internal void HandleAdvanced(OverNewController controller, OverNewController.Stage previousStage)
    {
        try
        {
            if (!TryAttach(controller, replaceCurrent: false))
                return;

            // Clearing focus memory lets the first focus on the new stage be spoken even if it is
            // the same control.
            _resultReady = false;
            ResetFocusSpeech();

            // The CG text is spoken only for the INIT to CG_STEP transition.
            if (previousStage == OverNewController.Stage.INIT &&
                controller.stage == OverNewController.Stage.CG_STEP)
            {
                SpeakStage(_textReader.ReadCg(controller), OverNewController.Stage.CG_STEP, "GAME_END_CG_SPEECH");
            }
        }
        catch (Exception exception)
        {
            Log("GAME_END_ADVANCE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleStoryStarted(OverNewController controller)
    {
        try
        {
            // Needs the attached controller and STORY_STEP.
            if (!TryAttach(controller, replaceCurrent: false) ||
                controller.stage != OverNewController.Stage.STORY_STEP)
            {
                return;
            }

            SpeakStage(_textReader.ReadStory(controller), OverNewController.Stage.STORY_STEP, "GAME_END_STORY_SPEECH");
        }
        catch (Exception exception)
        {
            Log("GAME_END_STORY_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleAfterStoryShown(OverNewController controller)
    {
        try
        {
            if (!TryAttach(controller, replaceCurrent: false) ||
                controller.stage != OverNewController.Stage.STORY_END)
            {
                return;
            }

            // Input is enabled before the text is spoken.
            _afterStoryInput.Enable();
            SpeakStage(
                _textReader.ReadAfterStory(controller),
                OverNewController.Stage.STORY_END,
                "GAME_END_AFTER_STORY_SPEECH");
        }
        catch (Exception exception)
        {
            Log("GAME_END_AFTER_STORY_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleAfterStoryChanged(OverNewStep2StoryController story)
    {
        try
        {
            var controller = _controller;
            // Reacts only when the changed story belongs to the attached controller in STORY_END,
            // then reads the current page again.
            if (controller is null || !IsCurrent(controller) ||
                controller.stage != OverNewController.Stage.STORY_END ||
                controller.overNewStep2StoryController?.GetInstanceID() != story.GetInstanceID())
            {
                return;
            }

            SpeakStage(
                _textReader.ReadAfterStory(controller),
                OverNewController.Stage.STORY_END,
                "GAME_END_AFTER_STORY_PAGE_SPEECH");
        }
        catch (Exception exception)
        {
            Log("GAME_END_AFTER_STORY_PAGE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void PrepareResult(OverNewController controller)
    {
        // Clears the result flag ahead of the result being shown, so the main menu button stays
        // silent until then.
        if (TryAttach(controller, replaceCurrent: false))
            _resultReady = false;
    }

    internal void HandleResultShown(OverNewController controller)
    {
        try
        {
            if (!TryAttach(controller, replaceCurrent: false) ||
                controller.stage != OverNewController.Stage.RESULT)
            {
                return;
            }

            // _resultReady is set before the selection is remembered, but the gate only matters
            // for later HandleSelection calls.
            _afterStoryInput.Disable();
            _resultReady = true;
            var announcement = _textReader.ReadResult(controller);
            SpeakStage(announcement, OverNewController.Stage.RESULT, "GAME_END_RESULT_SPEECH");
            // Stores the main menu button as already announced when it is focused as the result
            // appears, so its name does not cut off the result text.
            RememberResultSelection(controller);
        }
        catch (Exception exception)
        {
            Log("GAME_END_RESULT_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSelection(Selectable selectable)
    {
        try
        {
            var controller = _controller;
            // Only the current selection inside the attached controller's hierarchy is considered.
            if (_disposed || controller?.gameObject is null ||
                !IsCurrent(controller) ||
                selectable?.gameObject is null ||
                !IsWithin(selectable.gameObject, controller.gameObject) ||
                !IsCurrentSelection(selectable))
            {
                return;
            }

            if (controller.stage == OverNewController.Stage.RESULT)
            {
                // In RESULT only the main menu button is spoken, and only after the result is
                // ready.
                if (!_resultReady || controller.MainMenuButton is null ||
                    selectable.gameObject.GetInstanceID() != controller.MainMenuButton.GetInstanceID())
                    return;
            }
            else if (controller.stage != OverNewController.Stage.STORY_STEP &&
                     controller.stage != OverNewController.Stage.STORY_END)
            {
                return;
            }

            var announcement = _textReader.ReadControl(selectable);
            var selectionId = selectable.GetInstanceID();
            // Empty text is skipped, as is the same text again for the same control; a new text
            // for the same control is spoken.
            if (announcement.Length == 0 || (
                    _lastSelectionId == selectionId &&
                    string.Equals(_lastSelectionAnnouncement, announcement, StringComparison.Ordinal)))
            {
                return;
            }

            _lastSelectionId = selectionId;
            _lastSelectionAnnouncement = announcement;
            Speak(announcement, "GAME_END_FOCUS_SPEECH");
        }
        catch (Exception exception)
        {
            Log("GAME_END_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Detaches only when the step-3 controller belongs to the attached controller.
    /// </summary>
    internal void HandleMain(OverNewStep3Controller controller)
    {
        var current = _controller;
        if (current?.overNewStep3Controller?.GetInstanceID() == controller.GetInstanceID())
            Deactivate(current);
    }

    /// <summary>
    /// With no argument, or with nothing attached, it always resets; with a different controller
    /// while one is attached, it returns without changes.
    /// </summary>
    internal void Deactivate(OverNewController? controller = null)
    {
        if (controller is not null && _controllerId != 0 &&
            controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        if (_controllerId != 0)
            Log("GAME_END_MODULE_INACTIVE controller=" + _controllerId);
        _afterStoryInput.Disable();
        _controller = null;
        _controllerId = 0;
        _lastStage = (OverNewController.Stage)(-1);
        _lastStageAnnouncement = string.Empty;
        _resultReady = false;
        ResetFocusSpeech();
    }

    public void Dispose()
    {
        // The flag is set after cleanup, and a second Dispose returns early.
        if (_disposed)
            return;

        Deactivate();
        _afterStoryInput.MoveRequested -= OnAfterStoryMoveRequested;
        _afterStoryInput.Dispose();
        _disposed = true;
    }

    /// <summary>
    /// Pages the story only in STORY_END for the attached controller; previous chooses OnPrev,
    /// otherwise OnNext, and the log records the index before and after.
    /// </summary>
    private void OnAfterStoryMoveRequested(bool previous)
    {
        var controller = _controller;
        var story = controller?.overNewStep2StoryController;
        if (controller?.gameObject is null || story?.gameObject is null ||
            !IsCurrent(controller) ||
            controller.stage != OverNewController.Stage.STORY_END)
        {
            return;
        }

        var oldIndex = story.AfterStoryItemIndex;
        if (previous)
            story.OnPrev();
        else
            story.OnNext();
        Log("GAME_END_AFTER_STORY_INPUT_ACTIVATED direction=" +
            (previous ? "previous" : "next") +
            " old_index=" + oldIndex +
            " new_index=" + story.AfterStoryItemIndex);
    }

    /// <summary>
    /// Resolves the OverNewController on the given object. The same id only refreshes the
    /// reference. A different id is refused unless replaceCurrent is set, in which case Deactivate
    /// clears the old state first. Example: with id 10 attached, HandleAdvanced for id 12 returns
    /// false, while HandleInitialized for 12 replaces it.
    /// </summary>
    private bool TryAttach(OverNewController controller, bool replaceCurrent)
    {
        if (_disposed || controller?.gameObject is null ||
            !controller.gameObject.activeInHierarchy)
        {
            return false;
        }

        var candidate = controller.gameObject.GetComponent<OverNewController>();
        if (candidate?.gameObject is null || !candidate.gameObject.activeInHierarchy)
            return false;

        var candidateId = candidate.GetInstanceID();
        if (_controllerId == candidateId)
        {
            _controller = candidate;
            return true;
        }
        if (_controllerId != 0 && !replaceCurrent)
            return false;

        Deactivate();
        _controller = candidate;
        _controllerId = candidateId;
        return true;
    }

    private bool IsCurrent(OverNewController controller)
    {
        try
        {
            // Any exception while checking counts as not current.
            return !_disposed && controller?.gameObject is not null &&
                controller.gameObject.activeInHierarchy &&
                controller.GetInstanceID() == _controllerId;
        }
        catch
        {
            return false;
        }
    }

    private void SpeakStage(string announcement, OverNewController.Stage stage, string marker)
    {
        // Example: the same STORY_END text arriving twice is spoken once; a new page text for the
        // same stage is spoken.
        if (announcement.Length == 0 || (
                _lastStage == stage && string.Equals(
                    _lastStageAnnouncement,
                    announcement,
                    StringComparison.Ordinal)))
        {
            return;
        }

        _lastStage = stage;
        _lastStageAnnouncement = announcement;
        Speak(announcement, marker);
    }

    private void RememberResultSelection(OverNewController controller)
    {
        var selection = CurrentSelection();
        var mainButton = controller.MainMenuButton;
        if (selection is null || mainButton is null ||
            selection.GetInstanceID() != mainButton.GetInstanceID())
            return;

        // Returns without remembering when the button has no Selectable.
        if (mainButton.GetComponent<Selectable>() is not { } selectable)
            return;

        _lastSelectionId = selectable.GetInstanceID();
        _lastSelectionAnnouncement = _textReader.ReadControl(selectable);
    }

    private static bool IsCurrentSelection(Selectable selectable) =>
        CurrentSelection() is { } current &&
        current.GetInstanceID() == selectable.gameObject.GetInstanceID();

    /// <summary>
    /// Same lookup order as the gallery module: game input, game selection event system, then
    /// Unity's EventSystem.
    /// </summary>
    private static GameObject? CurrentSelection() =>
        GameApplication.input?.currentSelectionGameObject ??
        GameApplication.selection?.eventSystem?.currentSelectedGameObject ??
        UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;

    /// <summary>
    /// Counts the root itself as well as any object beneath it.
    /// </summary>
    private static bool IsWithin(GameObject candidate, GameObject root) =>
        candidate.GetInstanceID() == root.GetInstanceID() ||
        candidate.transform.IsChildOf(root.transform);

    private void ResetFocusSpeech()
    {
        _lastSelectionId = 0;
        _lastSelectionAnnouncement = string.Empty;
    }

    private void Speak(string announcement, string marker)
    {
        // Each announcement is sent with interrupt set, and the log records whether the speech
        // output accepted it.
        var accepted = _speech.Speak(announcement, interrupt: true);
        Log(accepted
            ? marker + "_OK length=" + announcement.Length
            : marker + "_FAILED");
    }

    private void Log(string message)
    {
        try { _diagnostic(message); }
        catch { /* Diagnostics must never affect gameplay. */ }
    }
}
