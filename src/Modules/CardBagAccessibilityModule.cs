/*
 * Speaks the card bag panel for screen reader users. It tracks one panel controller at a time by
 * its Unity instance id, passes each focused selectable through the navigation module to the text
 * reader, and sends the result to speech. It also announces bag switches, classification dropdowns
 * opening and closing, filter toggles, auto-classify and sorting. Bag and classification requests
 * arrive as events from the command input. A pending-open counter and two suppression flags keep
 * panel deactivations and focus restores that happen during dropdown transitions from clearing
 * state or moving focus a second time.
 */
using System;
using System.Globalization;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using SultansGameAccessibility.Input;

namespace SultansGameAccessibility.Modules;

public sealed class CardBagAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly LocalizationCatalog _localization;
    private readonly CardBagControlTextReader _textReader;
    private readonly CardBagNavigationModule _navigation;
    private readonly CardBagCommandInput _commands;
    private readonly CardStackSplitAccessibilityModule _cardOperations;
    /// <summary>
    /// The controller being spoken for, matched by instance id; an id of 0 means no panel is
    /// tracked.
    /// </summary>
    private HandBagPanelController _controller;
    private int _controllerId;
    /// <summary>
    /// Id and text of the last thing spoken, used by SpeakFocus to stay silent on a repeat;
    /// SpeakAction writes them too.
    /// </summary>
    private int _lastSelectionId;
    /// <summary>
    /// Set when a new controller or bag is shown, and cleared by the first announcement that
    /// includes the overview.
    /// </summary>
    private bool _needsOverview;
    /// <summary>
    /// Set between BeginFilterClose and HandleFilterClosed so focus changes during the close are
    /// not spoken.
    /// </summary>
    private bool _suppressSelection;
    /// <summary>
    /// True only while HandleBagRequested hides an open dropdown, so HandleFilterClosed refreshes
    /// without moving focus back to the filter button.
    /// </summary>
    private bool _suppressFilterFocusRestore;
    /// <summary>
    /// Counts filter opens still waiting for HandleFilterVisibilityChanged. While it is above zero,
    /// a deactivation of the still-active panel is ignored.
    /// </summary>
    private int _filterOpenDepth;
    private bool _disposed;
    private string _lastAnnouncement = string.Empty;

    public CardBagAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic,
        CardStackSplitAccessibilityModule cardOperations)
    {
        ArgumentNullException.ThrowIfNull(localization);
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _cardOperations = cardOperations ?? throw new ArgumentNullException(nameof(cardOperations));
        _localization = localization;
        _textReader = new CardBagControlTextReader(localization);
        _navigation = new CardBagNavigationModule(diagnostic);
        _commands = new CardBagCommandInput(diagnostic);
        // These handlers are removed again in Dispose.
        _commands.BagRequested += HandleBagRequested;
        _commands.ClassificationRequested += HandleClassificationRequested;
    }

    public void Activate(HandBagPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // Returns silently after disposal or when the panel is not active in the hierarchy.
        if (_disposed || controller.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return;
        }

        try
        {
            int controllerId = controller.GetInstanceID();
            // Reactivating the same controller only refreshes navigation and re-enables commands,
            // so a pending overview is kept; a different controller triggers a full reset first.
            bool changed = controllerId != _controllerId;
            if (changed)
            {
                // Deactivate runs before the new controller is stored, so the old controller's
                // card operations, commands and navigation are released.
                Deactivate();
                _controller = controller;
                _controllerId = controllerId;
                _needsOverview = true;
            }

            _navigation.Activate(controller);
            _commands.Enable();
            Log(changed ? "CARD_BAG_MODULE_ACTIVE" : "CARD_BAG_MODULE_REFRESHED");
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_MODULE_ACTIVATE_FAILED:" + exception.GetType().Name);
            // On any failure all state is reset, so no half-activated panel stays tracked.
            Deactivate();
        }
    }

    public void Refresh(HandBagPanelController controller)
    {
        try
        {
            // A null controller gives a null id, which never equals the stored int, so only the
            // tracked controller is refreshed.
            if (_controllerId == controller?.GetInstanceID())
            {
                _navigation.Refresh(controller);
            }
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_REFRESH_FAILED:" + exception.GetType().Name);
        }
    }

    internal void BeginFilterOpen(BagButtonController owner)
    {
        // Counted only when the dropdown belongs to the tracked panel and that panel is on top;
        // HandleFilterVisibilityChanged undoes it.
        if (owner != null && IsCurrentController(owner.handBagPanel) && IsCurrentPanelTop())
        {
            _filterOpenDepth++;
        }
    }

    internal void HandlePanelDeactivated(HandBagPanelController controller)
    {
        // While a filter is opening, the panel may report a deactivation while it is still active;
        // that report is ignored so state survives the transition.
        if (IsCurrentController(controller) && _filterOpenDepth > 0 &&
            controller.gameObject?.activeInHierarchy == true)
        {
            Log("CARD_BAG_FILTER_TRANSITION_DEACTIVATE_IGNORED");
            return;
        }

        Deactivate(controller);
    }

    public void Deactivate(HandBagPanelController controller = null)
    {
        // With no argument the reset is unconditional. A controller other than the tracked one is
        // ignored, but any controller passes when nothing is tracked.
        if (controller != null && _controllerId != 0 &&
            controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        // Card operations get the tracked controller when none is passed, while navigation
        // receives the argument as given, possibly null.
        _cardOperations.Deactivate(controller ?? _controller);
        _commands.Disable();
        _navigation.Deactivate(controller);
        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
        _needsOverview = false;
        _suppressSelection = false;
        _suppressFilterFocusRestore = false;
        _filterOpenDepth = 0;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Deactivate runs before the command input is disposed, so commands are disabled first.
        Deactivate();
        _commands.BagRequested -= HandleBagRequested;
        _commands.ClassificationRequested -= HandleClassificationRequested;
        _commands.Dispose();
        _navigation.Dispose();
        _disposed = true;
    }

    internal void HandleSelection(Selectable selectable)
    {
        try
        {
            // Focus is ignored while a filter close is in progress, when it lies outside the
            // tracked panel, or when navigation cannot resolve it.
            if (_suppressSelection || !CanHandleSelection(selectable) ||
                !_navigation.TryResolve(selectable, out CardBagFocusTarget target) || target == null)
            {
                return;
            }

            // Card focus goes to card operations and is remembered for navigation; any other
            // control clears the card context.
            if (target.Card != null)
            {
                _cardOperations.HandleCardFocused(target.Card, _controller.transform, _controller);
                _navigation.RememberCard(target.Card);
            }
            else
            {
                _cardOperations.HandleNonCardFocused(_controller);
            }
            string focus = _textReader.Read(target);
            string announcement = focus;
            // The overview is spoken once, joined in front of the first focused item after
            // activation or a bag switch.
            if (_needsOverview)
            {
                announcement = NativeButtonTextReader.JoinSections(
                    _textReader.ReadOverview(_controller, _navigation), focus);
                _needsOverview = false;
            }

            // Keyed by the control's id, so focusing the same control again with unchanged text
            // stays silent.
            SpeakFocus(target.Control.GetInstanceID(), announcement, target.Kind);
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal bool HandleModifiedMove(Selectable selectable, AxisEventData eventData)
    {
        bool consumed = false;
        try
        {
            Keyboard keyboard = Keyboard.current;
            // Only Ctrl+Up or Ctrl+Down with neither Alt nor Shift held is handled; anything else
            // falls through to normal navigation.
            if (eventData == null || keyboard == null || keyboard.ctrlKey?.isPressed != true ||
                keyboard.altKey?.isPressed == true || keyboard.shiftKey?.isPressed == true ||
                (eventData.moveDir != MoveDirection.Up && eventData.moveDir != MoveDirection.Down) ||
                !CanHandleSelection(selectable))
            {
                return false;
            }

            // Set before navigation runs, so the event is still marked used and reported consumed
            // if an exception follows.
            consumed = true;
            int direction = eventData.moveDir == MoveDirection.Up ? -1 : 1;
            bool focused = _navigation.FocusFunction(selectable, direction);
            // Using the event stops the default move. True is returned even when no function
            // control could take focus.
            eventData.Use();
            Log(focused
                ? "CARD_BAG_FUNCTION_MOVE_COMPLETED direction=" + eventData.moveDir
                : "CARD_BAG_FUNCTION_MOVE_UNAVAILABLE direction=" + eventData.moveDir);
            return true;
        }
        catch (Exception exception)
        {
            if (consumed && eventData != null)
            {
                eventData.Use();
            }
            Log("CARD_BAG_FUNCTION_MOVE_FAILED:" + exception.GetType().Name);
            return consumed;
        }
    }

    internal void HandleFilterVisibilityChanged(BagButtonController owner)
    {
        try
        {
            if (!BelongsToCurrentController(owner))
            {
                return;
            }

            _navigation.Refresh(_controller);
            // An open dropdown moves focus to its first filter option; a closed one returns focus
            // to that bag's filter button.
            if (owner.Dropdown?.activeInHierarchy == true)
            {
                Selectable first = _navigation.FocusFirstFilter(owner);
                if (first != null)
                {
                    HandleSelection(first);
                }
                Log("CARD_BAG_CLASSIFICATION_OPENED bag=" + owner.bagIndex);
                return;
            }

            Selectable button = _navigation.FocusFilterButton(owner.bagIndex);
            if (button != null)
            {
                HandleSelection(button);
            }
            Log("CARD_BAG_CLASSIFICATION_CLOSED bag=" + owner.bagIndex);
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_CLASSIFICATION_FOCUS_FAILED:" + exception.GetType().Name);
        }
        finally
        {
            // Placed in finally so every call, including the early return, balances one
            // BeginFilterOpen. The counter is floored at zero because calls can arrive without a
            // matching open.
            if (_filterOpenDepth > 0)
            {
                _filterOpenDepth--;
            }
        }
    }

    internal void BeginFilterClose(BagButtonController owner)
    {
        if (BelongsToCurrentController(owner))
        {
            _suppressSelection = true;
        }
    }

    internal void HandleFilterClosed(BagButtonController owner)
    {
        // Cleared whether or not BeginFilterClose set it, so selection can never stay suppressed
        // after a close.
        _suppressSelection = false;
        if (_suppressFilterFocusRestore)
        {
            _navigation.Refresh(_controller);
            return;
        }

        HandleFilterVisibilityChanged(owner);
    }

    internal void HandleClassificationChanged(BagButtonController owner, Toggle toggle)
    {
        try
        {
            // Toggle changes are spoken only while their dropdown is open and the toggle is
            // visible, which skips changes made programmatically while it is hidden.
            if (!BelongsToCurrentController(owner) || toggle == null ||
                owner.Dropdown?.activeInHierarchy != true ||
                toggle.gameObject?.activeInHierarchy != true)
            {
                return;
            }

            _navigation.Refresh(_controller);
            string name = NativeButtonTextReader.Read(toggle.gameObject);
            // An unreadable toggle label falls back to a localized placeholder, so the
            // announcement never has an empty name.
            if (name.Length == 0)
            {
                name = _localization.Get("card_bag.unreadable_filter");
            }
            // Assignment names both the filter and the bag's category title, while removal names
            // only the filter.
            string announcement = toggle.isOn
                ? Format("card_bag.classification.assigned",
                    name, _textReader.ReadCategoryTitle(owner, owner.bagIndex))
                : Format("card_bag.classification.removed", name);
            SpeakAction(toggle.GetInstanceID(), announcement,
                toggle.isOn ? "CARD_BAG_CLASSIFICATION_ASSIGNED" : "CARD_BAG_CLASSIFICATION_REMOVED");
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_CLASSIFICATION_CHANGE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleAutoClassifyChanged(HandBagPanelController controller)
    {
        try
        {
            if (!IsCurrentController(controller) || !IsCurrentPanelTop())
            {
                return;
            }

            bool enabled = GameApplication.global?.isAutoClassify == true;
            string announcement = _localization.Get(enabled
                ? "card_bag.auto_classify.changed_enabled"
                : "card_bag.auto_classify.changed_disabled");
            // The auto-classify button's id is used when present; otherwise the panel id is used
            // as the speech source.
            int sourceId = controller.AutoClassify?.button?.GetInstanceID() ?? _controllerId;
            SpeakAction(sourceId, announcement, "CARD_BAG_AUTO_CLASSIFY_CHANGED enabled=" + enabled);
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_AUTO_CLASSIFY_CHANGE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSortCompleted(HandBagPanelController controller)
    {
        try
        {
            if (!IsCurrentController(controller) || !IsCurrentPanelTop())
            {
                return;
            }

            _navigation.Refresh(controller);
            SpeakAction(_controllerId, _localization.Get("card_bag.sort.completed"),
                "CARD_BAG_SORT_COMPLETED");
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_SORT_ANNOUNCEMENT_FAILED:" + exception.GetType().Name);
        }
    }

    internal bool TryHandleClose(HandBagPanelController controller)
    {
        try
        {
            // Handled only while Escape is physically held and the tracked panel is on top.
            if (!IsCurrentController(controller) || !IsCurrentPanelTop() ||
                Keyboard.current?.escapeKey?.isPressed != true)
            {
                return false;
            }

            BagButtonController owner = GetOwner(controller, controller.ChooseIndex);
            // Returns false when the chosen bag's dropdown is closed, leaving close handling as it
            // was.
            if (owner?.Dropdown?.activeInHierarchy != true)
            {
                return false;
            }

            owner.OnHideClassifyClick();
            Log("CARD_BAG_CLASSIFICATION_ESCAPE_HANDLED bag=" + owner.bagIndex);
            return true;
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_CLASSIFICATION_ESCAPE_FAILED:" + exception.GetType().Name);
            return false;
        }
    }

    private void HandleBagRequested(int bagIndex)
    {
        try
        {
            HandBagPanelController controller = _controller;
            var controllers = controller?.bagButtonControllers;
            // Bag indexes outside the list of bag buttons are ignored, for example 3 when only
            // three bags exist.
            if (!IsCurrentPanelTop() || controller == null || controllers == null ||
                bagIndex < 0 || bagIndex >= controllers.Count)
            {
                return;
            }
            // Only the first open dropdown is hidden. The flag, reset in finally even if hiding
            // throws, stops HandleFilterClosed from moving focus to the filter button.
            for (int index = 0; index < controllers.Count; index++)
            {
                BagButtonController filter = controllers[index];
                if (filter?.Dropdown?.activeInHierarchy == true)
                {
                    _suppressFilterFocusRestore = true;
                    try
                    {
                        filter.OnHideClassifyClick();
                    }
                    finally
                    {
                        _suppressFilterFocusRestore = false;
                    }
                    break;
                }
            }

            // Set before switching bags. If focusing leads to HandleSelection, that call speaks
            // the overview with the focused item and clears the flag, so the checks below skip.
            _needsOverview = true;
            controller.BagChoose(bagIndex);
            _navigation.Refresh(controller);
            if (_needsOverview)
            {
                _navigation.FocusFirstCardOrFunction(bagIndex);
            }
            // Checked again because focusing the first card may already have spoken the overview;
            // otherwise the overview is spoken here on its own.
            if (_needsOverview)
            {
                _needsOverview = false;
                SpeakAction(controller.GetInstanceID(),
                    _textReader.ReadOverview(controller, _navigation), "CARD_BAG_SWITCH_SPEECH_OK bag=" + bagIndex);
            }
            Log("CARD_BAG_SWITCH_COMPLETED bag=" + bagIndex);
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_SWITCH_FAILED:" + exception.GetType().Name);
        }
    }

    private void HandleClassificationRequested()
    {
        try
        {
            HandBagPanelController controller = _controller;
            if (!IsCurrentPanelTop() || controller == null)
            {
                return;
            }
            // Opening or closing the filter comes back through HandleFilterVisibilityChanged or
            // HandleFilterClosed for focus and speech.
            controller.ToggleBagFilter();
            Log("CARD_BAG_CLASSIFICATION_TOGGLE_REQUESTED bag=" + controller.ChooseIndex);
        }
        catch (Exception exception)
        {
            Log("CARD_BAG_CLASSIFICATION_TOGGLE_FAILED:" + exception.GetType().Name);
        }
    }

    private bool CanHandleSelection(Selectable selectable)
    {
        HandBagPanelController controller = _controller;
        // The selectable must be active and enabled, and it must be the panel's own transform or a
        // descendant of it.
        if (selectable?.gameObject == null || !selectable.gameObject.activeInHierarchy ||
            !selectable.enabled || controller?.gameObject == null ||
            !controller.gameObject.activeInHierarchy || selectable.transform == null ||
            controller.transform == null ||
            (selectable.transform.GetInstanceID() != controller.transform.GetInstanceID() &&
             !selectable.transform.IsChildOf(controller.transform)))
        {
            return false;
        }
        return IsCurrentPanelTop();
    }

    private bool IsCurrentPanelTop()
    {
        HandBagPanelController controller = _controller;
        // An inactive or missing panel is never on top.
        if (controller?.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        // No active control stack, or an empty one, counts as the panel being on top.
        if (stack == null || stack.Count == 0)
        {
            return true;
        }
        ActiveControl top = stack.Peek();
        if (top?.GetInstanceID() == _controllerId)
        {
            return true;
        }
        var controllers = controller.bagButtonControllers;
        if (controllers == null)
        {
            return false;
        }
        // When another control is on top, the panel still counts if any of its filter dropdowns is
        // open.
        for (int index = 0; index < controllers.Count; index++)
        {
            if (controllers[index]?.Dropdown?.activeInHierarchy == true)
            {
                return true;
            }
        }
        return false;
    }

    private bool IsCurrentController(HandBagPanelController controller)
    {
        // An id of 0 never matches, so nothing counts as current after Deactivate.
        return controller != null && _controllerId != 0 &&
               controller.GetInstanceID() == _controllerId;
    }

    private bool BelongsToCurrentController(BagButtonController owner)
    {
        return owner != null && IsCurrentController(owner.handBagPanel) && IsCurrentPanelTop();
    }

    private void SpeakFocus(int selectionId, string announcement, CardBagFocusKind kind)
    {
        // Blank text is skipped. A repeat is skipped only when both the id and the text match
        // ordinally; for example, the same card with a changed count is spoken again.
        if (string.IsNullOrWhiteSpace(announcement) ||
            (_lastSelectionId == selectionId && string.Equals(
                _lastAnnouncement, announcement, StringComparison.Ordinal)))
        {
            return;
        }

        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
        // Interrupting cuts off earlier speech so fast navigation hears only the latest focus.
        bool success = _speech.Speak(announcement, interrupt: true);
        Log(success
            ? "CARD_BAG_FOCUS_SPEECH_OK kind=" + kind + " length=" + announcement.Length
            : "CARD_BAG_FOCUS_SPEECH_FAILED kind=" + kind);
    }

    private void SpeakAction(int sourceId, string announcement, string successLog)
    {
        // Unlike SpeakFocus there is no repeat check, so any non-blank action text is spoken.
        // Recording it silences an identical focus announcement on the same source that follows.
        if (string.IsNullOrWhiteSpace(announcement))
        {
            return;
        }
        _lastSelectionId = sourceId;
        _lastAnnouncement = announcement;
        bool success = _speech.Speak(announcement, interrupt: true);
        Log(success ? successLog : successLog + "_SPEECH_FAILED");
    }

    private string Format(string key, params object[] values)
    {
        // Values fill the localized pattern in order using the current UI culture; for example,
        // the assigned pattern gets the filter name and then the category title.
        return string.Format(CultureInfo.CurrentUICulture, _localization.Get(key), values);
    }

    private static BagButtonController GetOwner(HandBagPanelController controller, int index)
    {
        var controllers = controller.bagButtonControllers;
        // A missing list or an out-of-range index gives null, which callers treat as no open
        // dropdown.
        if (controllers == null || index < 0 || index >= controllers.Count)
        {
            return null;
        }
        return controllers[index];
    }

    private void Log(string message)
    {
        // Errors from the diagnostic sink are swallowed, because Log runs inside catch blocks and
        // must not throw again.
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
/// Immutable result of resolving a focused selectable. It holds the control plus whichever of
/// index, bag button, card, toggle or localization key applies to its kind.
/// </summary>
internal sealed class CardBagFocusTarget
{
    internal CardBagFocusTarget(
        Selectable control,
        CardBagFocusKind kind,
        int index = -1,
        BagButtonController owner = null,
        CardController card = null,
        Toggle toggle = null,
        string localizationKey = "")
    {
        // Only the control is required; the other values default to -1, null or an empty key.
        Control = control ?? throw new ArgumentNullException(nameof(control));
        Kind = kind;
        Index = index;
        Owner = owner;
        Card = card;
        Toggle = toggle;
        LocalizationKey = localizationKey;
    }

    internal Selectable Control { get; }
    internal CardBagFocusKind Kind { get; }
    internal int Index { get; }
    internal BagButtonController Owner { get; }
    internal CardController Card { get; }
    internal Toggle Toggle { get; }
    internal string LocalizationKey { get; }
}
