/*
 * Gives spoken feedback and Up/Down browsing for a dice-count prompt on the rite result panel,
 * driven by game-side calls in a set order: PreparePrompt binds the controller and parent panel
 * and snapshots the counts, Activate sets the ready flag, focuses a starting control and speaks an
 * overview, and HandleClosed unbinds it. Selection, move and confirm handlers work on a browse
 * list that GetBrowseControls rebuilds from the live gold and redraw state on every call. The gold
 * and redraw handlers compare live counts with the CaptureState snapshot to detect pending or
 * cancelled transitions before moving focus and speaking. A separate preparation prompt is tracked
 * by its own instance id and spoken only when its text changes.
 */
using System;
using System.Collections.Generic;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules
{
    /// <summary>
    /// Accessibility layer for the dice-count prompt on the rite result panel. It tracks one prompt
    /// controller at a time by instance id; every handler ignores calls for any other controller,
    /// and nothing for the count prompt is spoken until Activate has set the ready flag.
    /// </summary>
    public sealed class RiteResultDiceAccessibilityModule : IDisposable
    {
        private readonly ISpeechOutput _speech;
        private readonly Action<string> _diagnostic;
        private readonly RiteResultDiceTextReader _textReader;

        /// <summary>
        /// Bound count prompt; null whenever nothing is bound, and then GetBrowseControls returns
        /// an empty list.
        /// </summary>
        private RiteResultDiceCountPromptController _controller;
        private RiteResultPanelController _parent;
        /// <summary>
        /// Zero means unbound, and IsCurrentController and CanHandle both reject every call while
        /// it is zero.
        /// </summary>
        private int _controllerId;
        /// <summary>
        /// Id of the control whose next selection callback must stay silent because its text was
        /// already spoken with another announcement.
        /// </summary>
        private int _selectionToSuppressId;
        /// <summary>
        /// Id and text of the last spoken focus, so HandleSelection skips repeating the same text
        /// for the same control.
        /// </summary>
        private int _lastSelectionId;
        private string _lastSelectionAnnouncement = string.Empty;
        /// <summary>
        /// Snapshot from CaptureState; the gold and redraw handlers compare live values against it
        /// to detect transitions.
        /// </summary>
        private int _lastGoldTotal;
        private int _lastGoldAdd;
        private int _lastRedrawTotal;
        private bool _lastRedrawUsed;
        /// <summary>
        /// Instance id of the preparation prompt; zero when none is tracked, and it is independent
        /// of _controllerId.
        /// </summary>
        private int _preparationControllerId;
        private string _lastPreparationAnnouncement = string.Empty;
        /// <summary>
        /// Set only by Activate and cleared by Deactivate; CanHandle refuses everything while it is
        /// false.
        /// </summary>
        private bool _ready;
        private bool _disposed;

        /// <summary>
        /// Throws ArgumentNullException for any null argument; the text reader is built from the
        /// localization catalog.
        /// </summary>
        public RiteResultDiceAccessibilityModule(LocalizationCatalog localization, ISpeechOutput speech, Action<string> diagnostic)
        {
            _speech = speech ?? throw new ArgumentNullException(nameof(speech));
            _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
            _textReader = new RiteResultDiceTextReader(localization ?? throw new ArgumentNullException(nameof(localization)));
        }

        internal void PreparePrompt(RiteResultDiceCountPromptController controller)
        {
            try
            {
                // A null controller throws inside the try, so it ends in the catch, which logs and
                // then clears all state, because Deactivate with a null argument skips its id
                // check.
                ArgumentNullException.ThrowIfNull(controller, nameof(controller));
                if (_disposed || controller.gameObject == null)
                {
                    return;
                }
                // Clears any earlier prompt, including preparation tracking and the ready flag, so
                // the new prompt stays silent until Activate.
                Deactivate();
                _controller = controller.gameObject.GetComponent<RiteResultDiceCountPromptController>();
                if (_controller?.gameObject == null)
                {
                    return;
                }
                _controllerId = _controller.GetInstanceID();
                // The parent comes from the game's global rite result panel; if the component
                // lookup on its object yields null, the panel reference itself is kept.
                RiteResultPanelController activeParent = GameController.Inst?.riteResultPanel;
                _parent = activeParent?.gameObject?.GetComponent<RiteResultPanelController>() ?? activeParent;
                // Baseline counts at preparation, so the first gold or redraw callback has
                // something to compare against.
                CaptureState(_controller);
                Log("RITE_RESULT_DICE_PREPARED controller=" + _controllerId);
            }
            catch (Exception exception)
            {
                Log("RITE_RESULT_DICE_PREPARE_FAILED:" + exception.GetType().Name);
                Deactivate(controller);
            }
        }

        internal void PreparePrompt(RiteResultDicePromptController controller)
        {
            try
            {
                if (_disposed || controller?.gameObject == null)
                {
                    return;
                }
                _preparationControllerId = controller.GetInstanceID();
                // Cleared so the first read of the newly bound preparation prompt is never skipped
                // as a duplicate.
                _lastPreparationAnnouncement = string.Empty;
                Log("RITE_RESULT_DICE_PREPARATION_PREPARED controller=" + _preparationControllerId);
            }
            catch (Exception exception)
            {
                Log("RITE_RESULT_DICE_PREPARATION_PREPARE_FAILED:" + exception.GetType().Name);
            }
        }

        internal void AnnouncePreparation(RiteResultDicePromptController controller)
        {
            try
            {
                // Speaks only for the bound preparation prompt and only while it is visible in the
                // hierarchy.
                if (_disposed || controller?.gameObject == null || controller.GetInstanceID() != _preparationControllerId
                    || !controller.gameObject.activeInHierarchy)
                {
                    return;
                }
                string announcement = _textReader.ReadPreparationPrompt(controller);
                // Empty text, or text ordinally equal to the last spoken text, is dropped, so
                // repeated refreshes with unchanged content stay quiet.
                if (announcement.Length == 0 || string.Equals(_lastPreparationAnnouncement, announcement, StringComparison.Ordinal))
                {
                    return;
                }
                _lastPreparationAnnouncement = announcement;
                // Queued without interrupting, unlike the Speak helper, which cuts off current
                // speech.
                bool queued = _speech.Speak(announcement, interrupt: false);
                Log(queued ? "RITE_RESULT_DICE_PREPARATION_SPEECH_OK queued=1 length=" + announcement.Length : "RITE_RESULT_DICE_PREPARATION_SPEECH_FAILED");
            }
            catch (Exception exception)
            {
                Log("RITE_RESULT_DICE_PREPARATION_SPEECH_FAILED:" + exception.GetType().Name);
            }
        }

        internal void HandlePreparationClosed(RiteResultDicePromptController controller)
        {
            // Unlike HandleClosed, this does not check that the object is inactive; any call for
            // the bound id ends tracking.
            if (controller == null || controller.GetInstanceID() != _preparationControllerId)
            {
                return;
            }
            _preparationControllerId = 0;
            _lastPreparationAnnouncement = string.Empty;
            Log("RITE_RESULT_DICE_PREPARATION_INACTIVE");
        }

        internal void Activate(RiteResultDiceCountPromptController controller)
        {
            try
            {
                // Activation needs the bound controller, an object active in the hierarchy, and no
                // BlockAction; otherwise the prompt stays unready.
                if (!IsCurrentController(controller) || controller.BlockAction || controller.gameObject == null
                    || !controller.gameObject.activeInHierarchy)
                {
                    return;
                }
                _ready = true;
                // Cleared so the starting control's text counts as new for later duplicate checks.
                ResetFocusSpeech();
                CaptureState(controller);
                Selectable initialControl = FindInitialControl();
                string announcement = _textReader.ReadOverview(controller);
                if (initialControl != null)
                {
                    // Suppressed because the selection callback this triggers would otherwise
                    // speak the control text that is joined into the overview below.
                    SetSelection(initialControl, suppressSpeech: true);
                    string control = _textReader.ReadControl(controller, _parent, initialControl);
                    if (control.Length > 0)
                    {
                        RememberFocus(initialControl.GetInstanceID(), control);
                        // Overview and control text become one utterance, so the interrupting
                        // Speak call does not cut one off with the other.
                        announcement = NativeButtonTextReader.JoinSections(new[] { announcement, control });
                    }
                }
                Speak(announcement, "RITE_RESULT_DICE_OVERVIEW_SPEECH");
                Log("RITE_RESULT_DICE_ACTIVE controller=" + _controllerId + " focus=" + (initialControl?.GetInstanceID() ?? 0));
            }
            catch (Exception exception)
            {
                Log("RITE_RESULT_DICE_ACTIVATE_FAILED:" + exception.GetType().Name);
                // Deactivate ignores this controller if a different one is bound, so a failure
                // here cannot clear another prompt.
                Deactivate(controller);
            }
        }

        internal void HandleSelection(Selectable selectable)
        {
            try
            {
                // Only the object that currently holds selection is announced; stale callbacks for
                // other objects are dropped.
                if (!CanHandle() || selectable?.gameObject == null || !IsCurrentSelection(selectable))
                {
                    return;
                }
                Selectable typedSelectable = selectable.gameObject.GetComponent<Selectable>();
                if (typedSelectable == null || !ContainsControl(typedSelectable))
                {
                    return;
                }
                int id = typedSelectable.GetInstanceID();
                // The suppression is consumed once: resetting it to zero means a later return to
                // the same control is spoken.
                if (_selectionToSuppressId == id)
                {
                    _selectionToSuppressId = 0;
                    return;
                }
                string announcement = _textReader.ReadControl(_controller, _parent, typedSelectable);
                // Because && binds tighter than ||, this skips empty text or an exact repeat for
                // the same control; if the same control's text changes, for example after a count
                // update, it is spoken again.
                if (announcement.Length == 0 || _lastSelectionId == id && string.Equals(_lastSelectionAnnouncement, announcement, StringComparison.Ordinal))
                {
                    return;
                }
                RememberFocus(id, announcement);
                Speak(announcement, "RITE_RESULT_DICE_CONTROL_SPEECH");
            }
            catch (Exception exception)
            {
                Log("RITE_RESULT_DICE_SELECTION_FAILED:" + exception.GetType().Name);
            }
        }

        /// <summary>
        /// Returns true only when the move was consumed here; false lets the native navigation run.
        /// </summary>
        internal bool HandleMove(Selectable selectable, AxisEventData eventData)
        {
            try
            {
                if (!CanHandle() || selectable?.gameObject == null || eventData == null || !IsCurrentSelection(selectable))
                {
                    return false;
                }
                var controls = GetBrowseControls();
                Selectable typedSelectable = selectable.gameObject.GetComponent<Selectable>();
                int currentIndex = FindControlIndex(controls, typedSelectable);
                if (currentIndex < 0)
                {
                    return false;
                }
                // Left and Right are consumed without moving, so native navigation cannot leave
                // the vertical list.
                if (eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Right)
                {
                    eventData.Use();
                    Log("RITE_RESULT_DICE_HORIZONTAL_IGNORED");
                    return true;
                }
                // Any other direction, such as None, is handed back to native navigation.
                if (eventData.moveDir != MoveDirection.Up && eventData.moveDir != MoveDirection.Down)
                {
                    return false;
                }
                int offset = eventData.moveDir == MoveDirection.Down ? 1 : -1;
                // Wraps around the list: with three controls, Up from index 0 gives (0 - 1 + 3) %
                // 3 = 2, and Down from index 2 gives (2 + 1 + 3) % 3 = 0.
                int targetIndex = (currentIndex + offset + controls.Count) % controls.Count;
                Selectable target = controls[targetIndex];
                // With a one-control list the target is the current control, so selection is not
                // reset, but the event is still consumed.
                if (target.GetInstanceID() != typedSelectable.GetInstanceID())
                {
                    SetSelection(target, suppressSpeech: false);
                }
                eventData.Use();
                Log("RITE_RESULT_DICE_VERTICAL direction=" + eventData.moveDir + " target=" + target.GetInstanceID());
                return true;
            }
            catch (Exception exception)
            {
                Log("RITE_RESULT_DICE_MOVE_FAILED:" + exception.GetType().Name);
                return false;
            }
        }

        /// <summary>
        /// Returns true to let the native panel confirm run and false to block it.
        /// </summary>
        internal bool ShouldRunNativePanelConfirm(RiteResultDiceCountPromptController controller)
        {
            try
            {
                if (!IsCurrentController(controller) || !CanHandle())
                {
                    return true;
                }
                Selectable focused = CurrentSelection()?.GetComponent<Selectable>();
                if (focused == null || !ContainsControl(focused))
                {
                    return true;
                }
                RiteResultPanelController parent = _parent;
                // A focused continue button that is not interactable, while the parent panel is
                // active, is confirmed directly through the parent instead of the native path.
                if (IsContinueControl(focused) && !focused.IsInteractable() && parent != null && parent.gameObject?.activeInHierarchy == true)
                {
                    Log("RITE_RESULT_DICE_CONTINUE_ROUTED focus=" + focused.GetInstanceID());
                    parent.OnConfirm();
                    return false;
                }
                // Any other focused control in the browse list blocks the native panel confirm,
                // leaving the control's own action to run.
                Log("RITE_RESULT_DICE_PANEL_CONFIRM_SUPPRESSED focus=" + focused.GetInstanceID());
                return false;
            }
            catch (Exception exception)
            {
                Log("RITE_RESULT_DICE_CONFIRM_FILTER_FAILED:" + exception.GetType().Name);
                // On failure the native confirm runs, so the panel is not left without a way to
                // confirm.
                return true;
            }
        }

        internal void HandleGoldAdded(RiteResultDiceCountPromptController controller)
        {
            // Again && binds first: the call is skipped only when both the add count and the total
            // match the snapshot.
            if (!CanHandleState(controller) || _lastGoldAdd == controller.GoldAddCount && _lastGoldTotal == controller.GoldTotalCount)
            {
                return;
            }
            CaptureState(controller);
            // The snapshot is updated even when nothing is spoken; for example, an add count going
            // from 0 to 2 focuses the gold confirm button and announces the pending gold.
            if (controller.GoldAddCount <= 0)
            {
                return;
            }
            FocusAndSpeak(controller.GoldConfirmButton, _textReader.ReadGoldPending(controller), "RITE_RESULT_DICE_GOLD_PENDING");
        }

        internal void HandleGoldCanceled(RiteResultDiceCountPromptController controller)
        {
            if (!CanHandleState(controller))
            {
                return;
            }
            // Read before CaptureState overwrites it; speech happens only for a change from above
            // zero to exactly zero, such as 2 to 0.
            bool wasPending = _lastGoldAdd > 0;
            CaptureState(controller);
            if (!wasPending || controller.GoldAddCount != 0)
            {
                return;
            }
            FocusAndSpeak(controller.GoldButton, _textReader.ReadGoldCanceled(controller), "RITE_RESULT_DICE_GOLD_CANCELED");
        }

        internal void HandleRedrawSelected(RiteResultDiceCountPromptController controller)
        {
            if (!CanHandleState(controller))
            {
                return;
            }
            // Speaks only on a change from not used to used; a repeated call with RedrawUsed
            // already true stays quiet.
            bool becamePending = !_lastRedrawUsed && controller.RedrawUsed;
            CaptureState(controller);
            if (!becamePending)
            {
                return;
            }
            FocusAndSpeak(controller.RedrawConfirmButton, _textReader.ReadRedrawPending(controller), "RITE_RESULT_DICE_REDRAW_PENDING");
        }

        internal void HandleRedrawCanceled(RiteResultDiceCountPromptController controller)
        {
            if (!CanHandleState(controller))
            {
                return;
            }
            // Speaks only on a change from used to not used, focusing the redraw button again.
            bool wasPending = _lastRedrawUsed;
            CaptureState(controller);
            if (!wasPending || controller.RedrawUsed)
            {
                return;
            }
            FocusAndSpeak(controller.RedrawButton, _textReader.ReadRedrawCanceled(controller), "RITE_RESULT_DICE_REDRAW_CANCELED");
        }

        internal void HandleClosed(RiteResultDiceCountPromptController controller)
        {
            // A controller whose object is missing also counts as closed, because the
            // null-conditional result is not true.
            if (IsCurrentController(controller) && controller.gameObject?.activeInHierarchy != true)
            {
                Log("RITE_RESULT_DICE_INACTIVE controller=" + _controllerId);
                Deactivate(controller);
            }
        }

        /// <summary>
        /// Repeat calls do nothing; Deactivate runs before the flag is set.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            Deactivate();
            _disposed = true;
        }

        private void FocusAndSpeak(Selectable preferred, string announcement, string marker)
        {
            // Cleared so the control's text, which is joined into this announcement, counts as new
            // for later selection checks.
            ResetFocusSpeech();
            // Falls back to the usual starting control when the preferred button is disabled or
            // hidden; if neither exists, only the announcement is spoken.
            Selectable target = IsActive(preferred) ? preferred : FindInitialControl();
            if (target != null)
            {
                SetSelection(target, suppressSpeech: true);
                string control = _textReader.ReadControl(_controller, _parent, target);
                if (control.Length > 0)
                {
                    RememberFocus(target.GetInstanceID(), control);
                    announcement = NativeButtonTextReader.JoinSections(new[] { announcement, control });
                }
            }
            Speak(announcement, marker);
        }

        private Selectable FindInitialControl()
        {
            RiteResultDiceCountPromptController controller = _controller;
            Button next = _parent?.btnNext;
            // When nothing is pending, focus goes straight to the continue button while it is
            // active. Otherwise the first interactable control in the list is used, then the continue
            // button while it is active, then the first control.
            if (controller != null && controller.GoldAddCount <= 0 && !controller.RedrawUsed && IsActive(next))
            {
                return next;
            }
            // The list reflects the pending state, so during a pending gold add only the gold
            // controls are searched.
            var controls = GetBrowseControls();
            for (int index = 0; index < controls.Count; index++)
            {
                if (controls[index].IsInteractable())
                {
                    return controls[index];
                }
            }
            if (!IsActive(next))
            {
                // A control that is not interactable is still chosen as a last resort; null is
                // returned only when the list is empty.
                return controls.Count > 0 ? controls[0] : null;
            }
            return next;
        }

        /// <summary>
        /// Gold pending takes priority over redraw pending; each mode adds only active, distinct
        /// controls, and the order here is the Up/Down order used by HandleMove.
        /// </summary>
        private List<Selectable> GetBrowseControls()
        {
            var controls = new List<Selectable>(capacity: 3);
            RiteResultDiceCountPromptController controller = _controller;
            if (controller == null)
            {
                return controls;
            }
            if (controller.GoldAddCount > 0)
            {
                AddActive(controls, controller.GoldButton);
                AddActive(controls, controller.GoldConfirmButton);
                AddActive(controls, controller.GoldCancelButton);
                return controls;
            }
            if (controller.RedrawUsed)
            {
                AddActive(controls, controller.RedrawConfirmButton);
                AddActive(controls, controller.RedrawCancelButton);
                return controls;
            }
            // With nothing pending the list is gold, redraw, then continue, skipping any that are
            // inactive.
            AddActive(controls, controller.GoldButton);
            AddActive(controls, controller.RedrawButton);
            AddActive(controls, _parent?.btnNext);
            return controls;
        }

        private static void AddActive(List<Selectable> controls, Selectable selectable)
        {
            // Disabled or hidden controls are left out, and a control already present by instance
            // id is not added twice.
            if (!IsActive(selectable))
            {
                return;
            }
            for (int index = 0; index < controls.Count; index++)
            {
                if (controls[index].GetInstanceID() == selectable.GetInstanceID())
                {
                    return;
                }
            }
            controls.Add(selectable);
        }

        private bool ContainsControl(Selectable selectable)
        {
            // The list is rebuilt on every call, so membership follows the current gold and redraw
            // state.
            return FindControlIndex(GetBrowseControls(), selectable) >= 0;
        }

        private bool IsContinueControl(Selectable selectable)
        {
            Button next = _parent?.btnNext;
            // Compared by instance id; false when the parent or its continue button is missing.
            return next != null && next.GetInstanceID() == selectable.GetInstanceID();
        }

        private static int FindControlIndex(List<Selectable> controls, Selectable selectable)
        {
            // Returns -1 for null or for a control that is not in the list.
            if (selectable == null)
            {
                return -1;
            }
            int id = selectable.GetInstanceID();
            for (int index = 0; index < controls.Count; index++)
            {
                if (controls[index].GetInstanceID() == id)
                {
                    return index;
                }
            }
            return -1;
        }

        private void SetSelection(Selectable selectable, bool suppressSpeech)
        {
            InputManagerNew input = GameApplication.input;
            if (input == null)
            {
                // Activate and HandleMove catch this in their handlers; the gold and redraw
                // handlers have no catch around FocusAndSpeak.
                throw new InvalidOperationException("Rite-result dice input manager is unavailable.");
            }
            // Set before the selection changes, so the selection callback it may trigger already
            // sees the id; zero means the target is announced normally.
            _selectionToSuppressId = suppressSpeech ? selectable.GetInstanceID() : 0;
            input.SetSelectionGameObject(selectable.gameObject);
        }

        private bool CanHandleState(RiteResultDiceCountPromptController controller)
        {
            return IsCurrentController(controller) && CanHandle();
        }

        private bool CanHandle()
        {
            // Handling needs a live, ready, bound prompt whose object is active in the hierarchy.
            if (_disposed || !_ready || _controllerId == 0 || _controller?.gameObject?.activeInHierarchy != true)
            {
                return false;
            }
            var panelStack = GameApplication.input?.activePanelManager?.activeControlStack;
            // When the input manager has an active panel stack, the prompt must be on top, so a
            // panel opened above it mutes these handlers; an empty or missing stack does not
            // block.
            if (panelStack != null && panelStack.Count > 0)
            {
                return panelStack.Peek()?.GetInstanceID() == _controllerId;
            }
            return true;
        }

        private bool IsCurrentController(RiteResultDiceCountPromptController controller)
        {
            // Zero is never treated as a match, so nothing is handled before PreparePrompt binds a
            // controller.
            return controller != null && _controllerId != 0 && controller.GetInstanceID() == _controllerId;
        }

        private static bool IsActive(Selectable selectable)
        {
            // Interactability is not checked here, so non-interactable buttons still appear in the
            // browse list.
            return selectable?.gameObject != null && selectable.enabled && selectable.gameObject.activeInHierarchy;
        }

        private static GameObject CurrentSelection()
        {
            // Uses the game input manager's selection first, then the game's selection event
            // system, then Unity's current EventSystem.
            return GameApplication.input?.currentSelectionGameObject
                ?? GameApplication.selection?.eventSystem?.currentSelectedGameObject
                ?? EventSystem.current?.currentSelectedGameObject;
        }

        private static bool IsCurrentSelection(Selectable selectable)
        {
            GameObject current = CurrentSelection();
            // Compares GameObject ids, not component ids, matching the selection objects returned
            // above.
            return current != null && current.GetInstanceID() == selectable.gameObject.GetInstanceID();
        }

        private void CaptureState(RiteResultDiceCountPromptController controller)
        {
            _lastGoldTotal = controller.GoldTotalCount;
            _lastGoldAdd = controller.GoldAddCount;
            _lastRedrawTotal = controller.RedrawTotalCount;
            _lastRedrawUsed = controller.RedrawUsed;
        }

        private void Deactivate(RiteResultDiceCountPromptController controller = null)
        {
            // A call naming a different controller than the bound one is ignored; a null argument,
            // or no bound controller, clears everything.
            if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
            {
                return;
            }
            _controller = null;
            _parent = null;
            _controllerId = 0;
            _selectionToSuppressId = 0;
            _lastGoldTotal = 0;
            _lastGoldAdd = 0;
            _lastRedrawTotal = 0;
            _lastRedrawUsed = false;
            // Preparation tracking is cleared too, so a count prompt change also drops any
            // preparation prompt state.
            _preparationControllerId = 0;
            _lastPreparationAnnouncement = string.Empty;
            _ready = false;
            ResetFocusSpeech();
        }

        private void RememberFocus(int id, string announcement)
        {
            _lastSelectionId = id;
            _lastSelectionAnnouncement = announcement;
        }

        private void ResetFocusSpeech()
        {
            _lastSelectionId = 0;
            _lastSelectionAnnouncement = string.Empty;
        }

        private void Speak(string announcement, string marker)
        {
            // Empty text is logged as a failure with the marker and is not sent to speech.
            if (announcement.Length == 0)
            {
                Log(marker + "_FAILED:empty");
                return;
            }
            // Interrupts current speech, so the newest focus or state change is heard right away.
            bool spoke = _speech.Speak(announcement, interrupt: true);
            Log(spoke ? marker + "_OK length=" + announcement.Length : marker + "_FAILED");
        }

        private void Log(string message)
        {
            // Exceptions from the diagnostic sink are swallowed, because Log is called inside
            // catch blocks where a throw would escape the handler.
            try
            {
                _diagnostic(message);
            }
            catch
            {
            }
        }
    }
}
