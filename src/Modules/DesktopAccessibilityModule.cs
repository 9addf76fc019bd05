/*
 * Drives speech and keyboard navigation for the main game board, which holds hand cards, rites,
 * prestige items, commands and an overview. Activation happens in two steps. Activate binds a
 * GameController, but it turns on navigation, region input, round-command input and card-bag moves
 * only after MarkInitialLoadCompleted has recorded that controller. Load completion also queues a
 * one-time overview, which is spoken once the board is the top panel and no overlay is visible.
 * Focus handlers send the selected object to the matching reader and update the current region.
 * They speak through SpeakFocus, which can add a pending region name or action result in front and
 * drops exact repeats. Suspend clears the binding and session state, and Deactivate also forgets
 * the load and overview marks.
 */
using System;
using Il2CppSystem.Collections.Generic;
using SultansGameAccessibility.Audio;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class DesktopAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly DesktopControlTextReader _textReader;
    private readonly DesktopNavigationModule _navigation;
    private readonly DesktopRegionInput _regionInput;
    private readonly DesktopRoundCommandInput _roundCommandInput;
    private readonly DesktopCardBagMoveModule _cardBagMove;
    private readonly CardStackSplitAccessibilityModule _cardOperations;
    private readonly BrowseCuePlayer _browseCue;
    private readonly IThinkEventCueEligibility _ithinkEventCueEligibility;
    private GameController? _controller;
    private int _controllerId;
    /// <summary>
    /// The controller whose initial load finished. Activate enables input only when this equals the
    /// bound controller's ID.
    /// </summary>
    private int _loadCompletedControllerId;
    /// <summary>
    /// Nonzero while a post-load overview is still owed to that controller.
    /// </summary>
    private int _pendingOverviewControllerId;
    /// <summary>
    /// Holds the ID of the last spoken focus. Together with the last announcement text, it filters
    /// out exact repeats.
    /// </summary>
    private int _lastSelectionId;
    private DesktopRegion _currentRegion;
    /// <summary>
    /// Set through MoveRegion's callback while a region move runs. SpeakFocus puts the region name
    /// in front when the next spoken focus lands in that region.
    /// </summary>
    private DesktopRegion? _pendingRegion;
    private bool _enabled;
    private bool _disposed;
    private string _lastAnnouncement = string.Empty;
    /// <summary>
    /// Result text from a card-bag move. It is either spoken alone or placed before the next focus
    /// announcement.
    /// </summary>
    private string _pendingActionAnnouncement = string.Empty;

    public DesktopAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic,
        CardStackSplitAccessibilityModule cardOperations,
        BrowseCuePlayer browseCue)
    {
        if (localization is null)
        {
            throw new ArgumentNullException(nameof(localization));
        }

        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _cardOperations = cardOperations ?? throw new ArgumentNullException(nameof(cardOperations));
        _browseCue = browseCue ?? throw new ArgumentNullException(nameof(browseCue));
        // These helpers share the diagnostic sink. The region, round-command and move-completion
        // events are unsubscribed again in Dispose.
        _ithinkEventCueEligibility = new IThinkEventCueEligibility(diagnostic);
        _textReader = new DesktopControlTextReader(localization);
        _navigation = new DesktopNavigationModule(diagnostic);
        _regionInput = new DesktopRegionInput(diagnostic);
        _regionInput.RegionMoveRequested += HandleRegionMove;
        _roundCommandInput = new DesktopRoundCommandInput(diagnostic);
        _roundCommandInput.CommandRequested += HandleRoundCommand;
        // The card-bag move module receives IsTopLevelDesktop as its check that the board is the
        // top-level view.
        _cardBagMove = new DesktopCardBagMoveModule(
            localization,
            speech,
            diagnostic,
            IsTopLevelDesktop);
        _cardBagMove.MoveCompleted += HandleCardBagMoveCompleted;
    }

    public void Activate(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject is null || !controller.gameObject.activeInHierarchy)
        {
            return;
        }

        try
        {
            int controllerId = controller.GetInstanceID();
            // Switching to another controller suspends the old one first, so none of its state
            // carries over. Calling again with the same controller only refreshes.
            if (controllerId != _controllerId)
            {
                Suspend();
                _controller = controller;
                _controllerId = controllerId;
            }

            // Until load completion is recorded, the controller stays bound but every input
            // remains off.
            if (_loadCompletedControllerId != controllerId)
            {
                Log("DESKTOP_MODULE_WAITING_FOR_LOAD");
                return;
            }

            _navigation.Activate(controller);
            _regionInput.Enable();
            _roundCommandInput.Enable();
            _cardBagMove.Activate(controller);
            // The log separates the first activation from a refresh of an already enabled module.
            Log(_enabled
                ? "DESKTOP_MODULE_REFRESHED"
                : "DESKTOP_MODULE_ACTIVE");
            _enabled = true;
            // Speaks the queued overview now or leaves it pending until the board becomes
            // top-level.
            AnnouncePendingOverview();
        }
        catch (Exception exception)
        {
            Log("DESKTOP_MODULE_ACTIVATE_FAILED:" + exception.GetType().Name);
            // Deactivate also clears the load and overview marks for the bound controller, so a
            // later Activate waits for load completion again.
            Deactivate();
        }
    }

    public void MarkInitialLoadCompleted(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject is null)
        {
            return;
        }

        try
        {
            int controllerId = controller.GetInstanceID();
            // Only the first completion for a controller queues an overview. For example, if
            // controller 42 completes twice, the second call leaves the already spoken overview
            // cleared and just re-runs Activate.
            if (_loadCompletedControllerId != controllerId)
            {
                _loadCompletedControllerId = controllerId;
                _pendingOverviewControllerId = controllerId;
                Log("DESKTOP_INITIAL_LOAD_COMPLETED");
            }

            Activate(controller);
        }
        catch (Exception exception)
        {
            Log("DESKTOP_INITIAL_LOAD_COMPLETION_FAILED:"
                + exception.GetType().Name);
        }
    }

    public void Suspend(GameController? controller = null)
    {
        // A request aimed at a controller other than the bound one is ignored. A null argument
        // suspends whatever is bound.
        if (controller is not null
            && _controllerId != 0
            && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        // The card modules receive the given controller, or the bound one if none was passed.
        _cardOperations.Deactivate(controller ?? _controller);
        _cardBagMove.Deactivate(controller ?? _controller);
        _regionInput.Disable();
        _roundCommandInput.Disable();
        _navigation.Deactivate();
        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
        _pendingActionAnnouncement = string.Empty;
        _currentRegion = DesktopRegion.Overview;
        _pendingRegion = null;
        _enabled = false;
    }

    public void Deactivate(GameController? controller = null)
    {
        // With no argument, the bound ID is the target. For example, if controller 7 is passed
        // while 42 is bound, suspension is skipped, but load and overview marks for 7 are still
        // cleared.
        var targetId = controller?.GetInstanceID() ?? _controllerId;
        if (targetId == _controllerId)
        {
            Suspend(controller);
        }

        if (targetId == _loadCompletedControllerId)
        {
            _loadCompletedControllerId = 0;
        }

        if (targetId == _pendingOverviewControllerId)
        {
            _pendingOverviewControllerId = 0;
        }
    }

    public void Dispose()
    {
        if (_disposed) { return; }
        // Suspend turns inputs off before their handlers are unsubscribed and the helpers
        // disposed.
        Suspend();
        _loadCompletedControllerId = 0;
        _pendingOverviewControllerId = 0;
        _regionInput.RegionMoveRequested -= HandleRegionMove;
        _regionInput.Dispose();
        _roundCommandInput.CommandRequested -= HandleRoundCommand;
        _roundCommandInput.Dispose();
        _cardBagMove.MoveCompleted -= HandleCardBagMoveCompleted;
        _cardBagMove.Dispose();
        _navigation.Dispose();
        _ithinkEventCueEligibility.Dispose();
        _disposed = true;
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            if (!CanHandleSelection(selectable)) { return; }

            // Cards are tested first. A focused card is passed to card operations and remembered
            // by navigation. It plays a cue when it has an event for the current think rite.
            if (_navigation.TryGetDesktopCard(selectable, out var cardController)
                && cardController is not null)
            {
                _cardOperations.HandleCardFocused(
                    cardController,
                    _controller!.hand,
                    _controller);
                _navigation.RememberCard(cardController);
                _currentRegion = DesktopRegion.Hand;
                Log("DESKTOP_HAND_CARD_FOCUS count="
                    + (cardController.card?.count ?? 0));
                SpeakFocus(
                    cardController.GetInstanceID(),
                    _textReader.ReadCard(cardController),
                    DesktopRegion.Hand,
                    HasIThinkEvent(cardController),
                    "ithink_card");
            }
            else
            {
                // Any non-card focus notifies card operations, then tries overview, prestige and
                // command in that order. A selectable matching none of them produces no speech.
                _cardOperations.HandleNonCardFocused(_controller);

                if (_navigation.IsOverview(selectable))
                {
                    _currentRegion = DesktopRegion.Overview;
                    SpeakFocus(
                        selectable!.GetInstanceID(),
                        _textReader.ReadOverview(_controller!),
                        DesktopRegion.Overview);
                    return;
                }

                if (_navigation.TryGetPrestige(selectable, out var prestige)
                    && prestige is not null)
                {
                    _navigation.RememberPrestige(prestige);
                    _currentRegion = DesktopRegion.Status;
                    SpeakFocus(
                        prestige.GetInstanceID(),
                        _textReader.ReadPrestige(prestige),
                        DesktopRegion.Status);
                    return;
                }

                if (_navigation.TryGetCommand(selectable, out var command)
                    && command is not null)
                {
                    _navigation.RememberCommand(command.Control);
                    _currentRegion = DesktopRegion.Commands;
                    SpeakFocus(
                        command.Control.GetInstanceID(),
                        _textReader.ReadCommand(command),
                        DesktopRegion.Commands);
                }
            }
        }
        catch (Exception exception)
        {
            Log("DESKTOP_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleRiteSelection(RiteController? rite)
    {
        try
        {
            // The rite component is re-read from its game object. Nothing is spoken unless the
            // module is enabled, the board is top-level and navigation counts the rite as part of
            // the board.
            var riteController = rite?.gameObject?.GetComponent<RiteController>();
            if (riteController is null
                || !_enabled
                || !IsTopLevelDesktop()
                || !_navigation.IsDesktopRite(riteController))
            {
                return;
            }

            _navigation.RememberRite(riteController);
            _cardOperations.HandleNonCardFocused(_controller);
            _currentRegion = DesktopRegion.Rites;
            SpeakFocus(
                riteController.GetInstanceID(),
                _textReader.ReadRite(riteController),
                DesktopRegion.Rites,
                IsRunningRite(riteController),
                "running_rite");
        }
        catch (Exception exception)
        {
            Log("DESKTOP_RITE_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal bool HandleRiteMove(RiteController? rite, AxisEventData? eventData)
    {
        try
        {
            var riteController = rite?.gameObject?.GetComponent<RiteController>();
            if (eventData is null
                || riteController is null
                || !_enabled
                || !IsTopLevelDesktop()
                || !_navigation.IsDesktopRite(riteController)
                || !_navigation.HandleRiteMove(riteController, eventData.moveDir))
            {
                return false;
            }

            // Marks the axis event used only when navigation handled the move. A false return
            // leaves the event untouched.
            eventData.Use();
            return true;
        }
        catch (Exception exception)
        {
            Log("DESKTOP_RITE_MOVE_FAILED:" + exception.GetType().Name);
            return false;
        }
    }

    internal bool HandlePrestigeMove(
        PrestigeItemController? prestige,
        AxisEventData? eventData)
    {
        try
        {
            var prestigeController = prestige?.gameObject
                ?.GetComponent<PrestigeItemController>();
            // Unlike rite moves, this has no separate membership check before navigation handles
            // the prestige move.
            if (eventData is null
                || prestigeController is null
                || !_enabled
                || !IsTopLevelDesktop()
                || !_navigation.HandlePrestigeMove(
                    prestigeController,
                    eventData.moveDir))
            {
                return false;
            }

            eventData.Use();
            return true;
        }
        catch (Exception exception)
        {
            Log("DESKTOP_PRESTIGE_MOVE_FAILED:" + exception.GetType().Name);
            return false;
        }
    }

    internal bool ShouldSuppressNativeBagSelection(
        ToggleActionBinder? binder)
        => _cardBagMove.ShouldSuppressNativeBagSelection(binder);

    private void AnnouncePendingOverview()
    {
        var controller = _controller;
        // Speaks only when the module is enabled and the pending overview belongs to the bound
        // controller.
        if (!_enabled || controller is null || _pendingOverviewControllerId != _controllerId)
        {
            return;
        }

        if (!IsTopLevelDesktop())
        {
            // The overview stays pending, and a later Activate tries again.
            Log("DESKTOP_LOAD_OVERVIEW_DEFERRED");
            return;
        }

        // The pending mark is cleared before reading, so an empty overview is logged once and not
        // retried.
        _pendingOverviewControllerId = 0;
        var overview = _textReader.ReadOverview(controller);
        if (string.IsNullOrWhiteSpace(overview))
        {
            Log("DESKTOP_LOAD_OVERVIEW_SPEECH_FAILED_EMPTY");
            return;
        }

        _currentRegion = DesktopRegion.Overview;
        // Recording the overview ID and text means a later focus on the overview control that
        // reads the same text is not spoken again.
        _lastSelectionId = _navigation.OverviewId;
        _lastAnnouncement = overview;
        bool spoken = _speech.Speak(overview, interrupt: true);
        Log(spoken
            ? "DESKTOP_LOAD_OVERVIEW_SPEECH_OK hand="
                + _textReader.CountActiveHandCards(controller) + " rites="
                + _textReader.CountAvailableRites(controller)
                + " length=" + overview.Length
            : "DESKTOP_LOAD_OVERVIEW_SPEECH_FAILED");
    }

    private void HandleRegionMove(bool reverse)
    {
        try
        {
            if (!IsTopLevelDesktop())
            {
                Log("DESKTOP_REGION_IGNORED_MODAL");
                return;
            }

            // The tracked region is passed in when asking navigation for the current region.
            var current = _navigation.GetCurrentRegion(_currentRegion);
            // The callback lets navigation record a region during the move, so a focus
            // announcement made inside the move can name that region. The value is reset right
            // afterward, so later focus changes get no prefix.
            var target = _navigation.MoveRegion(
                current,
                reverse,
                region => _pendingRegion = region);
            _pendingRegion = null;
            if (!target.HasValue)
            {
                Log("DESKTOP_REGION_NO_TARGET");
                return;
            }

            _currentRegion = target.Value;
            Log("DESKTOP_REGION_MOVED direction=" + (reverse ? "reverse" : "forward")
                + " region=" + target.Value);
        }
        catch (Exception exception)
        {
            // The pending region is reset on failure too, so no stray prefix is left behind.
            _pendingRegion = null;
            Log("DESKTOP_REGION_MOVE_FAILED:" + exception.GetType().Name);
        }
    }

    private void HandleRoundCommand(bool previous)
    {
        try
        {
            if (!IsTopLevelDesktop())
            {
                Log("DESKTOP_ROUND_COMMAND_IGNORED_MODAL");
                return;
            }

            // The flag picks the button. True means the previous-round command and false means the
            // next-day command, as the log labels show.
            if (!_navigation.TryGetRoundCommandButton(previous, out var button)
                || button is null)
            {
                Log("DESKTOP_ROUND_COMMAND_UNAVAILABLE command="
                    + (previous ? "previous_round" : "next_day"));
                return;
            }

            var eventSystem = GameApplication.selection?.eventSystem;
            if (eventSystem is null)
            {
                Log("DESKTOP_ROUND_COMMAND_FAILED:no_event_system");
                return;
            }

            // Submits the button with a fresh event from the game's event system, which triggers
            // it as a keyboard submit would.
            button.OnSubmit(new BaseEventData(eventSystem));
            Log("DESKTOP_ROUND_COMMAND_SUBMITTED command="
                + (previous ? "previous_round" : "next_day"));
        }
        catch (Exception exception)
        {
            Log("DESKTOP_ROUND_COMMAND_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// The card focus state is cleared and the result is queued as pending. If moving focus leads
    /// to a spoken focus, SpeakFocus takes the pending text in front of it and clears it, and
    /// nothing more happens here. If focus did not move, or the text was left unused, it is spoken
    /// alone.
    /// </summary>
    private void HandleCardBagMoveCompleted(string announcement, int sourceIndex)
    {
        _cardOperations.Deactivate(_controller);
        _pendingActionAnnouncement = announcement;
        if (_navigation.FocusAfterHandCardMove(sourceIndex)
            && string.IsNullOrWhiteSpace(_pendingActionAnnouncement))
        {
            return;
        }

        var deferredAnnouncement = _pendingActionAnnouncement;
        _pendingActionAnnouncement = string.Empty;
        if (string.IsNullOrWhiteSpace(deferredAnnouncement))
        {
            return;
        }

        bool spoken = _speech.Speak(deferredAnnouncement, interrupt: true);
        Log(spoken
            ? "DESKTOP_CARD_BAG_MOVE_COMPLETION_SPEECH_OK"
            : "DESKTOP_CARD_BAG_MOVE_COMPLETION_SPEECH_FAILED");
    }

    private bool CanHandleSelection(Selectable? selectable)
        => _enabled
            && selectable is not null
            && selectable.gameObject is not null
            && selectable.gameObject.activeInHierarchy
            && selectable.enabled
            && IsTopLevelDesktop();

    /// <summary>
    /// The board is top-level only when the bound controller is active and sits on top of the
    /// active control stack, where an empty or unavailable stack is accepted, and no card info,
    /// bag, rite panel or other listed overlay is visible.
    /// </summary>
    private bool IsTopLevelDesktop()
    {
        var controller = _controller;
        if (controller is null
            || controller.gameObject is null
            || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }

        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        if (stack is not null && stack.Count > 0)
        {
            var active = stack.Peek();
            if (active is null || active.GetInstanceID() != _controllerId)
            {
                return false;
            }
        }

        return !controller.HasCardInfoShow()
            && !controller.HasBagPanelShow()
            && !controller.HasRitePanelShow()
            && !IsVisible(controller.promptController?.gameObject)
            && !IsVisible(controller.confirmController?.gameObject)
            && !IsVisible(controller.optionController?.gameObject)
            && !IsVisible(controller.wizardController?.gameObject)
            && !IsVisible(controller.slideController?.gameObject)
            && !IsVisible(controller.promptChangeNameController?.gameObject)
            && !IsVisible(controller.difficultyPanelController?.gameObject)
            && !IsVisible(controller.riteResultPanel?.gameObject)
            && !IsVisible(controller.escGameController?.gameObject)
            && !IsVisible(controller.storyController?.gameObject);
    }

    private void SpeakFocus(
        int selectionId,
        string? text,
        DesktopRegion region,
        bool playCue = false,
        string cueSource = "")
    {
        if (string.IsNullOrWhiteSpace(text)) { return; }

        // A region name is placed first only when focus lands in the pending region. The pending
        // region is cleared after any focus that has text.
        string announcement = _pendingRegion == region
            ? NativeButtonTextReader.JoinSections(new[]
            {
                _textReader.ReadRegionName(region),
                text
            })
            : text;
        _pendingRegion = null;
        // A pending action result goes in front of everything else. For example, "moved" followed
        // by the region name and then the card text.
        if (!string.IsNullOrWhiteSpace(_pendingActionAnnouncement))
        {
            announcement = NativeButtonTextReader.JoinSections(new[]
            {
                _pendingActionAnnouncement,
                announcement
            });
            _pendingActionAnnouncement = string.Empty;
        }

        // The repeat check compares the full announcement including any added parts, so the same
        // control with a new prefix is spoken again.
        if (_lastSelectionId == selectionId
            && string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal))
        {
            return;
        }

        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
        if (playCue)
        {
            // The browse cue plays before the speech starts.
            _browseCue.Play(cueSource);
        }
        bool spoken = _speech.Speak(announcement, interrupt: true);
        Log(spoken
            ? "DESKTOP_FOCUS_SPEECH_OK region=" + region + " length="
                + announcement.Length
            : "DESKTOP_FOCUS_SPEECH_FAILED region=" + region);
    }

    private bool HasIThinkEvent(CardController controller)
    {
        try
        {
            var card = controller.card;
            // Eligibility is checked against the ID of the think rite on the IThink object's
            // ThinkController. A missing card or rite means no cue, and any exception is logged
            // and also treated as no cue.
            var think = _controller?.IThink?.GetComponent<ThinkController>()
                ?.ThinkRite;
            if (card is null || think is null) { return false; }

            return _ithinkEventCueEligibility.HasEvent(card, think.id);
        }
        catch (Exception exception)
        {
            Log("DESKTOP_CARD_CUE_MODEL_FAILED:" + exception.GetType().Name);
            return false;
        }
    }

    private bool IsRunningRite(RiteController controller)
    {
        try
        {
            return controller.rite?.start ?? false;
        }
        catch (Exception exception)
        {
            Log("DESKTOP_RITE_CUE_CHECK_FAILED:" + exception.GetType().Name);
            return false;
        }
    }

    private static bool IsVisible(GameObject? gameObject)
        => gameObject?.activeInHierarchy ?? false;

    private void Log(string message)
    {
        // Exceptions from the diagnostic callback are swallowed, so logging cannot break
        // navigation.
        try { _diagnostic(message); }
        catch { }
    }
}
