/*
 * Speaks screen-reader announcements for one rite panel at a time and steers keyboard or gamepad
 * focus between its slots, the hand and its tool controls. Navigation goes to
 * RitePanelNavigationModule, spoken text to RitePanelControlTextReader, and the view key to
 * RitePanelViewInput. Activate binds a panel by instance id. Suspend and Deactivate unbind it, and
 * Deactivate also forgets the remembered hand card. Focus and move handlers act only while the
 * bound panel is active and on top of the game's active control stack. A targeted submit runs
 * BeginTargetedCardSubmit, TryRedirectTargetedDrop and EndTargetedCardSubmit in that order,
 * sharing captured ids so a card lands on the chosen slot and the result is spoken.
 */
using System;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>
/// Most handlers called from game hooks wrap their work in try/catch and log only the exception
/// type name, so a failure here does not reach the calling game code.
/// </summary>
public sealed class RitePanelAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly RitePanelControlTextReader _textReader;
    private readonly RitePanelNavigationModule _navigation;
    private readonly RitePanelViewInput _viewInput;
    private RitePanelShowController? _controller;
    /// <summary>
    /// Slot picked by RememberChosenTarget, waiting for the next BeginTargetedCardSubmit, which
    /// takes it and clears it.
    /// </summary>
    private CardSlotController? _chosenTarget;
    /// <summary>
    /// Survives Suspend, so activating another panel can restore hand focus memory in the
    /// navigation module. Only a successful Deactivate clears it.
    /// </summary>
    private CardController? _rememberedHandCard;
    private CardSlotController? _submittedTarget;
    /// <summary>
    /// Zero means no panel is bound. Reset and the focus checks compare against this id rather than
    /// the object reference.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// Together with _lastAnnouncement, lets SpeakFocus drop a repeat of the same text for the same
    /// control.
    /// </summary>
    private int _lastSelectionId;
    /// <summary>
    /// These submitted fields are captured by BeginTargetedCardSubmit and must all still match when
    /// the drop is redirected and when the result is read back.
    /// </summary>
    private int _submittedCardObjectId;
    private int _submittedPreviousCardUid;
    private int _submittedTargetId;
    /// <summary>
    /// Set on Activate. The first slot or tool focus, or HandleInitialSelectionCompleted, prepends
    /// the panel overview and clears the flag, so the overview is spoken once per activation.
    /// </summary>
    private bool _needsOverview;
    private bool _submittedTargetWasFilled;
    private bool _targetedDropRedirected;
    private bool _targetedSubmitPending;
    private bool _disposed;
    private string _lastAnnouncement = string.Empty;
    /// <summary>
    /// Holds the kind of the last spoken focus, such as HandCard, Tool, OpenTool, Slot, OpenSlot or
    /// OpenOverview. It decides whether first-focus hints and the slot region text are added.
    /// </summary>
    private string _lastFocusKind = string.Empty;

    public RitePanelAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        ArgumentNullException.ThrowIfNull(localization);
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new RitePanelControlTextReader(localization);
        _navigation = new RitePanelNavigationModule(diagnostic);
        _viewInput = new RitePanelViewInput(diagnostic);
        // Unsubscribed in Dispose. The view key only does something while the input is enabled by
        // Activate.
        _viewInput.ViewRequested += OnViewRequested;
    }

    public void Activate(RitePanelShowController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // An inactive or destroyed panel is ignored without touching the current binding.
        if (_disposed || controller.gameObject is null || !controller.gameObject.activeInHierarchy)
        {
            return;
        }

        try
        {
            // Clears any previous panel's state first but keeps _rememberedHandCard, so it can be
            // handed to the newly activated navigation below.
            Suspend();
            _controller = controller;
            _controllerId = controller.GetInstanceID();
            _needsOverview = true;
            _navigation.Activate(controller);
            if (_rememberedHandCard is not null &&
                _navigation.RememberHandCard(_rememberedHandCard))
            {
                Log("RITE_PANEL_HAND_MEMORY_RESTORED");
            }
            _viewInput.Enable();
            Log("RITE_PANEL_MODULE_ACTIVE");
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_MODULE_ACTIVATE_FAILED:{exception.GetType().Name}");
            // On failure the module is fully unbound, including the remembered hand card, rather
            // than left half-active.
            Deactivate();
        }
    }

    public void Deactivate(RitePanelShowController? controller = null)
    {
        // The hand card is forgotten only when the reset actually ran, not when the call named
        // another panel.
        if (Reset(controller))
        {
            _rememberedHandCard = null;
        }
    }

    public void Suspend(RitePanelShowController? controller = null)
    {
        Reset(controller);
    }

    private bool Reset(RitePanelShowController? controller)
    {
        // A non-null controller that differs from the bound id is ignored and returns false. A
        // null controller, or no bound panel (id 0), always resets.
        if (controller is not null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return false;
        }

        _navigation.Deactivate(controller);
        _viewInput.Disable();
        _chosenTarget = null;
        // Any pending targeted submit is abandoned with the binding.
        ClearTargetedSubmission();
        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
        _lastFocusKind = string.Empty;
        _needsOverview = false;
        return true;
    }

    public void Dispose()
    {
        // A second Dispose does nothing.
        if (_disposed)
        {
            return;
        }

        // The panel is unbound before the helpers it uses are disposed.
        Deactivate();
        _navigation.Dispose();
        _viewInput.ViewRequested -= OnViewRequested;
        _viewInput.Dispose();
        _disposed = true;
    }

    internal void HandleSelection(Selectable selectable)
    {
        try
        {
            // Checked in order: a slot first, then a hand card, then a tool. The first match
            // speaks and returns.
            var slot = selectable?.gameObject?.GetComponent<CardSlotController>();
            if (slot is not null && CanHandleSlot(slot))
            {
                HandleSlot(slot);
                return;
            }

            var card = selectable?.gameObject?.GetComponent<CardController>();
            if (card is not null && CanHandleHandCard(card))
            {
                _rememberedHandCard = card;
                _navigation.RememberHandCard(card);
                // True when focus arrives from outside the hand. For example, after a Slot
                // announcement this is true, and moving between hand cards it is false.
                var firstHandFocus = !string.Equals(
                    _lastFocusKind,
                    "HandCard",
                    StringComparison.Ordinal);
                SpeakFocus(
                    card.GetInstanceID(),
                    _textReader.ReadHandCard(card, firstHandFocus),
                    "HandCard");
                return;
            }

            if (_navigation.TryResolveTool(selectable, out var tool) &&
                tool is not null &&
                IsActivePanelTop())
            {
                // Tool and OpenTool both count as already being among the tools, so moving from
                // the tool that carried the overview to the next one omits the first-focus hint.
                var firstFocus = !string.Equals(
                    _lastFocusKind,
                    "Tool",
                    StringComparison.Ordinal) && !string.Equals(
                    _lastFocusKind,
                    "OpenTool",
                    StringComparison.Ordinal);
                var announcement = _textReader.ReadTool(tool, firstFocus);
                var kind = "Tool";
                // Only the first tool focus after activation carries the overview, and it is
                // tagged OpenTool.
                if (_needsOverview)
                {
                    announcement = NativeButtonTextReader.JoinSections(
                        _textReader.ReadOverview(_controller),
                        announcement);
                    _needsOverview = false;
                    kind = "OpenTool";
                }

                SpeakFocus(tool.Control.GetInstanceID(), announcement, kind);
            }
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_SELECTION_FAILED:{exception.GetType().Name}");
        }
    }

    internal void HandleInitialSelectionCompleted(RitePanelShowController controller)
    {
        try
        {
            // Acts only if no slot or tool focus has already used the pending overview.
            if (!_needsOverview || !MatchesCurrentController(controller) || !IsActivePanelTop())
            {
                return;
            }

            Log("RITE_PANEL_INITIAL_SLOT_FOCUS_MISSING");
            // If this focus reaches HandleSelection on a tool, that path speaks the overview and
            // clears the flag. The recheck below then keeps it from being spoken twice.
            _navigation.TryFocusFirstTool(true);
            if (_needsOverview)
            {
                var overview = _textReader.ReadOverview(controller);
                _needsOverview = false;
                // The panel's own id is used as the selection id, so the dedupe in SpeakFocus
                // treats this as a separate control from any slot or tool.
                SpeakFocus(controller.GetInstanceID(), overview, "OpenOverview");
            }
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_INITIAL_FOCUS_FAILED:{exception.GetType().Name}");
        }
    }

    internal bool HandleHandCardMove(
        CardController card,
        AxisEventData eventData)
    {
        try
        {
            // Only Down from a hand card is taken over, moving focus to the first tool. Other
            // directions, or a failed focus, return false and leave the event to the game.
            if (eventData.moveDir != MoveDirection.Down ||
                !CanHandleHandCard(card) ||
                !_navigation.TryFocusFirstTool(card))
            {
                return false;
            }

            // Records the card the user left, so HandleToolMove can return to it.
            _rememberedHandCard = card;
            // Marks the event as used so the game does not also move focus.
            eventData.Use();
            return true;
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_HAND_MOVE_FAILED:{exception.GetType().Name}");
            return false;
        }
    }

    internal bool HandleSlotMove(
        CardSlotController slot,
        AxisEventData? eventData)
    {
        try
        {
            // The move direction is interpreted by the navigation module. The event is consumed
            // only when it reports handling it.
            if (eventData is null ||
                !CanHandleSlot(slot) ||
                !_navigation.HandleSlotMove(slot, eventData.moveDir))
            {
                return false;
            }

            eventData.Use();
            return true;
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_SLOT_MOVE_FAILED:{exception.GetType().Name}");
            return false;
        }
    }

    /// <summary>
    /// First step of a three-step targeted submit (Begin, TryRedirectTargetedDrop, End). The chosen
    /// target is consumed here even when the submit is skipped, so a stale choice never carries
    /// over to a later card.
    /// </summary>
    internal void BeginTargetedCardSubmit(
        RitePanelShowController controller,
        CardController card)
    {
        // Clears any earlier submission before checking anything, so a skipped submit leaves
        // nothing pending and the redirect step stays idle.
        ClearTargetedSubmission();
        try
        {
            Log(
                $"RITE_PANEL_TARGETED_SUBMIT_ENTER panel={controller.GetInstanceID()} " +
                $"activePanel={_controllerId} top={(IsActivePanelTop() ? '1' : '0')}");
            var target = _chosenTarget;
            _chosenTarget = null;

            if (!MatchesCurrentController(controller))
            {
                Log("RITE_PANEL_TARGETED_SUBMIT_SKIPPED reason=controller");
                return;
            }

            if (card.gameObject is null)
            {
                Log("RITE_PANEL_TARGETED_SUBMIT_SKIPPED reason=card");
                return;
            }

            if (target is null)
            {
                Log("RITE_PANEL_TARGETED_SUBMIT_SKIPPED reason=target_null");
                return;
            }

            _submittedTarget = target;
            _submittedCardObjectId = card.gameObject.GetInstanceID();
            // Snapshots what the target holds now. A previous uid of 0 stands for empty together
            // with the filled flag, which EndTargetedCardSubmit compares against.
            var current = target.Current;
            _submittedTargetWasFilled = current is not null;
            _submittedPreviousCardUid = current?.uid ?? 0;
            _submittedTargetId = target.GetInstanceID();
            // From here, TryRedirectTargetedDrop is armed for one redirect.
            _targetedSubmitPending = true;
            Log(
                $"RITE_PANEL_TARGETED_SUBMIT_BEGIN panel={_controllerId} " +
                $"target={_submittedTargetId} card={_submittedCardObjectId} " +
                $"replacing={(_submittedTargetWasFilled ? '1' : '0')}");
        }
        catch (Exception exception)
        {
            ClearTargetedSubmission();
            Log($"RITE_PANEL_TARGETED_SUBMIT_BEGIN_FAILED:{exception.GetType().Name}");
        }
    }

    internal void RememberChosenTarget(
        RitePanelShowController controller,
        CardSlotController? target)
    {
        // Cleared first, so a rejected or failing call leaves no choice behind.
        _chosenTarget = null;
        try
        {
            if (!MatchesCurrentController(controller) || target is null)
            {
                Log("RITE_PANEL_TARGET_CHOSEN_SKIPPED");
                return;
            }

            _chosenTarget = target;
            Log(
                $"RITE_PANEL_TARGET_CHOSEN panel={_controllerId} " +
                $"target={target.GetInstanceID()}");
        }
        catch (Exception exception)
        {
            _chosenTarget = null;
            Log($"RITE_PANEL_TARGET_CHOSEN_FAILED:{exception.GetType().Name}");
        }
    }

    /// <summary>
    /// Second step of the targeted submit: when the game drops the submitted card on the panel
    /// itself, swap the drop handler for the chosen slot. Every check must match the ids captured
    /// in BeginTargetedCardSubmit, and the redirect happens at most once per submit, so a later
    /// drop in the same submit reaches the panel unchanged.
    /// </summary>
    internal bool TryRedirectTargetedDrop(
        ref IDropHandler? dropHandler,
        PointerEventData? eventData)
    {
        // Idle unless a submit is pending and has not already redirected once.
        if (!_targetedSubmitPending || _targetedDropRedirected)
        {
            return false;
        }

        try
        {
            var controller = _controller;
            var target = _submittedTarget;
            if (controller is null || target is null)
            {
                Log("RITE_PANEL_TARGETED_DROP_SKIPPED reason=state");
                return false;
            }

            // Only a drop whose handler is the bound panel itself is redirected. Drops onto other
            // handlers pass through unchanged.
            var dropPanel = dropHandler?.TryCast<RitePanelShowController>();
            if (dropPanel is null || dropPanel.GetInstanceID() != _controllerId)
            {
                Log("RITE_PANEL_TARGETED_DROP_SKIPPED reason=handler");
                return false;
            }

            // The dragged object must be the same card game object captured in
            // BeginTargetedCardSubmit.
            if (eventData?.pointerDrag is null ||
                eventData.pointerDrag.GetInstanceID() != _submittedCardObjectId)
            {
                Log("RITE_PANEL_TARGETED_DROP_SKIPPED reason=card");
                return false;
            }

            // Rechecks the captured slot id and that the slot can take a drop right now.
            if (target.GetInstanceID() != _submittedTargetId ||
                !CanTargetDrop(controller, target))
            {
                Log("RITE_PANEL_TARGETED_DROP_SKIPPED reason=target");
                return false;
            }

            // Replaces the caller's handler through the ref, so the game delivers this drop to the
            // slot instead of the panel.
            dropHandler = target.Cast<IDropHandler>();
            _targetedDropRedirected = true;
            Log(
                $"RITE_PANEL_TARGETED_DROP_REDIRECTED panel={_controllerId} " +
                $"target={_submittedTargetId} card={_submittedCardObjectId}");
            return true;
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_TARGETED_DROP_FAILED:{exception.GetType().Name}");
            return false;
        }
    }

    internal void EndTargetedCardSubmit(RitePanelShowController controller)
    {
        if (!_targetedSubmitPending)
        {
            return;
        }

        try
        {
            var target = _submittedTarget;
            // Without a redirect, or if the panel or slot no longer match or the slot is inactive,
            // nothing is spoken. Unavailability is logged only when a redirect did happen.
            if (controller.GetInstanceID() != _controllerId ||
                !_targetedDropRedirected ||
                target is null ||
                target.GetInstanceID() != _submittedTargetId ||
                target.gameObject is null ||
                !target.gameObject.activeInHierarchy)
            {
                if (_targetedDropRedirected)
                {
                    Log("RITE_PANEL_TARGETED_DROP_RESULT_UNAVAILABLE");
                }

                return;
            }

            var current = target.Current;
            // Changed means the slot now holds a card that differs from the snapshot. Empty before
            // and filled now gives true. Uid 12 before and uid 12 now gives false. Uid 12 before
            // and uid 30 now gives true. Empty now always gives false.
            var changed = current is not null &&
                (!_submittedTargetWasFilled ||
                 current.uid != _submittedPreviousCardUid);
            SpeakSubmittedSlot(target, changed);
            Log(
                changed
                    ? $"RITE_PANEL_TARGETED_DROP_OK target={_submittedTargetId}"
                    : $"RITE_PANEL_TARGETED_DROP_UNCHANGED target={_submittedTargetId}");
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_TARGETED_SUBMIT_END_FAILED:{exception.GetType().Name}");
        }
        finally
        {
            // Runs on every path past the pending check, including early returns and exceptions,
            // so the next submit starts clean.
            ClearTargetedSubmission();
        }
    }

    internal bool HandleToolMove(Selectable selectable, AxisEventData eventData)
    {
        try
        {
            // Up or Down from a recognised tool returns focus to the remembered hand card. Left
            // and Right, or a failed return, stay with the game's navigation.
            if ((eventData.moveDir != MoveDirection.Up &&
                 eventData.moveDir != MoveDirection.Down) ||
                !IsActivePanelTop() ||
                !_navigation.TryResolveTool(selectable, out var tool) ||
                tool is null ||
                !_navigation.TryFocusRememberedHandCard())
            {
                return false;
            }

            eventData.Use();
            return true;
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_TOOL_MOVE_FAILED:{exception.GetType().Name}");
            return false;
        }
    }

    internal void HandleHelpActivated(Button? helpButton)
    {
        try
        {
            // Falls back to the game's own rite panel when none is bound, so the help button is
            // still read.
            var controller = _controller ?? GameController.Inst?.ritePanel;
            var resolvedHelpButton = controller?.RiteTitle?.HelpBtn;
            // Compares instance ids so that only this panel's help button triggers the spoken
            // help.
            if (controller is null ||
                helpButton?.gameObject is null ||
                resolvedHelpButton is null ||
                helpButton.GetInstanceID() != resolvedHelpButton.GetInstanceID())
            {
                return;
            }

            var help = _textReader.ReadHelp(controller);
            var spoken = _speech.Speak(help, interrupt: true);
            Log(
                spoken
                    ? $"RITE_PANEL_HELP_SPEECH_OK length={help.Length}"
                    : "RITE_PANEL_HELP_SPEECH_FAILED");
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_HELP_FAILED:{exception.GetType().Name}");
        }
    }

    private void OnViewRequested()
    {
        try
        {
            var controller = _controller;
            // Prefers the input system's current selection and falls back to the event system's
            // selected object.
            var selected = GameApplication.input?.currentSelectionGameObject ??
                GameApplication.selection?.eventSystem?.currentSelectedGameObject;
            // The info view opens only for a selected card or slot while the bound panel is on
            // top.
            if (!IsActivePanelTop() ||
                controller is null ||
                selected is null ||
                (selected.GetComponent<CardController>() is null &&
                 selected.GetComponent<CardSlotController>() is null))
            {
                return;
            }

            controller.ShowCardOrSlotInfo();
            Log("RITE_PANEL_VIEW_REQUESTED source=X");
        }
        catch (Exception exception)
        {
            Log($"RITE_PANEL_VIEW_FAILED:{exception.GetType().Name}");
        }
    }

    /// <summary>
    /// Slot text gets the pending overview first (kind OpenSlot). Otherwise, when focus comes from
    /// the hand, the slot region text is prepended instead.
    /// </summary>
    private void HandleSlot(CardSlotController slot)
    {
        var announcement = _textReader.ReadSlot(slot);
        var focusKind = "Slot";
        if (_needsOverview)
        {
            announcement = NativeButtonTextReader.JoinSections(
                _textReader.ReadOverview(_controller),
                announcement);
            _needsOverview = false;
            focusKind = "OpenSlot";
        }
        else if (string.Equals(
            _lastFocusKind,
            "HandCard",
            StringComparison.Ordinal))
        {
            announcement = NativeButtonTextReader.JoinSections(
                _textReader.ReadSlotRegion(),
                announcement);
        }

        SpeakFocus(slot.GetInstanceID(), announcement, focusKind);
    }

    private bool CanHandleSlot(CardSlotController slot)
    {
        var controller = _controller;
        // The slot must be enabled, active and the panel's own transform or a descendant of it,
        // and the bound panel must be active and on top.
        return slot.gameObject is not null &&
               slot.gameObject.activeInHierarchy &&
               slot.enabled &&
               controller?.gameObject is not null &&
               controller.gameObject.activeInHierarchy &&
               slot.transform is not null &&
               controller.transform is not null &&
               (slot.transform.GetInstanceID() == controller.transform.GetInstanceID() ||
                slot.transform.IsChildOf(controller.transform)) &&
               IsActivePanelTop();
    }

    private bool CanHandleHandCard(CardController card)
    {
        // A card counts as a hand card only if its transform sits under its controller's hand and
        // the controller does not report card info as shown.
        var gameController = card.controller;
        var hand = gameController?.hand;
        return card.gameObject is not null &&
               card.gameObject.activeInHierarchy &&
               card.enabled &&
               card.transform is not null &&
               hand is not null &&
               card.transform.IsChildOf(hand) &&
               gameController?.HasCardInfoShow() != true &&
               IsActivePanelTop();
    }

    private bool MatchesCurrentController(RitePanelShowController controller)
    {
        // Both the bound panel and the given one must be active, and the given one must carry the
        // bound id.
        return _controller?.gameObject is not null &&
               _controller.gameObject.activeInHierarchy &&
               controller.gameObject is not null &&
               controller.gameObject.activeInHierarchy &&
               controller.GetInstanceID() == _controllerId;
    }

    private bool CanTargetDrop(
        RitePanelShowController controller,
        CardSlotController target)
    {
        // The slot must belong to this panel and have a Slot with open_adsorb false and can_move
        // true.
        var panel = target.panel;
        var slot = target.Slot;
        return MatchesCurrentController(controller) &&
               panel is not null &&
               panel.GetInstanceID() == controller.GetInstanceID() &&
               slot is not null &&
               !slot.open_adsorb &&
               target.can_move;
    }

    private bool IsActivePanelTop()
    {
        var controller = _controller;
        if (controller?.gameObject is null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }

        var activePanels = GameApplication.input?.activePanelManager?.activeControlStack;
        // A missing or empty stack is treated as the panel being on top. Otherwise the stack's top
        // must be the bound panel.
        if (activePanels is null || activePanels.Count <= 0)
        {
            return true;
        }

        var top = activePanels.Peek();
        return top is not null && top.GetInstanceID() == _controllerId;
    }

    private void SpeakFocus(int selectionId, string announcement, string kind)
    {
        // Blank text is never spoken. The same text for the same control is skipped, but new text
        // for that control, for example after its contents change, is spoken again.
        if (string.IsNullOrWhiteSpace(announcement) ||
            (_lastSelectionId == selectionId &&
             string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal)))
        {
            return;
        }

        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
        _lastFocusKind = kind;
        // Interrupts any current speech, so fast focus moves only let the latest announcement play
        // out.
        var spoken = _speech.Speak(announcement, interrupt: true);
        Log(
            spoken
                ? $"RITE_PANEL_FOCUS_SPEECH_OK kind={kind} length={announcement.Length}"
                : $"RITE_PANEL_FOCUS_SPEECH_FAILED kind={kind}");
    }

    private void SpeakSubmittedSlot(CardSlotController target, bool changed)
    {
        var announcement = _textReader.ReadSlot(target);
        if (string.IsNullOrWhiteSpace(announcement))
        {
            Log("RITE_PANEL_TARGETED_DROP_SPEECH_SKIPPED");
            return;
        }

        // Always speaks after a drop, bypassing the dedupe, but records the slot and text so
        // refocusing the same unchanged slot is not announced again.
        _lastSelectionId = target.GetInstanceID();
        _lastAnnouncement = announcement;
        _lastFocusKind = "Slot";
        var spoken = _speech.Speak(announcement, interrupt: true);
        Log(
            spoken
                ? $"RITE_PANEL_TARGETED_DROP_SPEECH_OK changed={(changed ? '1' : '0')} length={announcement.Length}"
                : $"RITE_PANEL_TARGETED_DROP_SPEECH_FAILED changed={(changed ? '1' : '0')}");
    }

    /// <summary>
    /// Zero ids and false flags are the idle state that the pending checks in the redirect and end
    /// steps rely on.
    /// </summary>
    private void ClearTargetedSubmission()
    {
        _submittedTarget = null;
        _submittedCardObjectId = 0;
        _submittedPreviousCardUid = 0;
        _submittedTargetId = 0;
        _submittedTargetWasFilled = false;
        _targetedDropRedirected = false;
        _targetedSubmitPending = false;
    }

    private void Log(string message)
    {
        // Exceptions from the diagnostic sink are swallowed so logging cannot break the handler
        // that called it.
        try
        {
            _diagnostic(message);
        }
        catch
        {
        }
    }
}

/// <summary>
/// Describes one tool control on the panel that the navigation module resolves from a Selectable.
/// The text reader uses its kind and localization key, and its optional toggle or state button, to
/// build the spoken text.
/// </summary>
internal sealed class RitePanelToolTarget
{
    internal RitePanelToolTarget(
        Selectable control,
        RitePanelToolKind kind,
        string localizationKey,
        Toggle? stateToggle = null,
        SpriteStateButton? stateButton = null)
    {
        // Control is required, and its instance id is what SpeakFocus uses to dedupe tool
        // announcements.
        Control = control ?? throw new ArgumentNullException(nameof(control));
        Kind = kind;
        LocalizationKey = localizationKey;
        StateToggle = stateToggle;
        StateButton = stateButton;
    }

    internal Selectable Control { get; }
    internal RitePanelToolKind Kind { get; }
    internal string LocalizationKey { get; }
    internal Toggle? StateToggle { get; }
    internal SpriteStateButton? StateButton { get; }
}
