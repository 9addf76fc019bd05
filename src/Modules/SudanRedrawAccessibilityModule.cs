/*
 * Speaks details of sultan cards as they are selected on a WizardRedrawDropper panel, and blocks
 * vertical navigation between those cards. Activate tracks the dropper only while the dropper is
 * itself the top panel, and arms a one-time help text. HandleSelection and HandleMove act only on
 * cards that pass TryGetEligibleCard. Such a card is the EventSystem's selected, enabled and
 * interactable card, its bag is one of the dropper's qualified bags, and it appears in the game's
 * current sultan card list. No input hooks are held here.
 */
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class SudanRedrawAccessibilityModule
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly SudanRedrawTextReader _textReader;
    private WizardRedrawDropper? _dropper;
    private int _dropperId;
    /// <summary>
    /// These hold the last control and text actually spoken. A repeat of both is skipped.
    /// </summary>
    private int _lastFocusedControlId;
    private string _lastFocusedText = string.Empty;
    /// <summary>
    /// This is true from activation until the first successful announcement, which then carries the
    /// help text.
    /// </summary>
    private bool _needsHelp;

    public SudanRedrawAccessibilityModule(LocalizationCatalog localization,
        ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new SudanRedrawTextReader(
            localization ?? throw new ArgumentNullException(nameof(localization)));
    }

    internal void Activate(WizardRedrawDropper dropper)
    {
        ArgumentNullException.ThrowIfNull(dropper);
        try
        {
            WizardRedrawDropper? validDropper = dropper.gameObject?.GetComponent<WizardRedrawDropper>();
            // The dropper must itself be the top control of the panel stack. Otherwise the call
            // returns and any dropper tracked earlier stays in place.
            if (validDropper?.gameObject is null || !validDropper.gameObject.activeInHierarchy ||
                GetActivePanelTopId() != validDropper.GetInstanceID()) return;
            // A previous dropper is replaced directly, without the inactive log that Deactivate
            // would write.
            _dropper = validDropper;
            _dropperId = validDropper.GetInstanceID();
            _lastFocusedControlId = 0;
            _lastFocusedText = string.Empty;
            _needsHelp = true;
            Log("SUDAN_REDRAW_MODULE_ACTIVE dropper=" + _dropperId);
        }
        catch (Exception exc)
        {
            Log("SUDAN_REDRAW_ACTIVATE_FAILED:" + exc.GetType().Name);
            Deactivate(dropper);
        }
    }

    internal void Deactivate(WizardRedrawDropper? dropper = null)
    {
        // A call for another dropper is ignored. With no argument, or with nothing tracked,
        // everything is reset, including the pending help.
        if (dropper is not null && _dropperId != 0 &&
            dropper.GetInstanceID() != _dropperId) return;
        if (_dropperId != 0)
            Log("SUDAN_REDRAW_MODULE_INACTIVE dropper=" + _dropperId);
        _dropper = null;
        _dropperId = 0;
        _lastFocusedControlId = 0;
        _lastFocusedText = string.Empty;
        _needsHelp = false;
    }

    internal void HandleSelection(Selectable selectable)
    {
        try
        {
            if (selectable?.gameObject is null || !IsActiveTop() ||
                !TryGetEligibleCard(selectable.gameObject,
                    out CardController controller)) return;
            Card? card = controller.card;
            if (card is null) return;
            string announcement = _textReader.ReadSelection(card);
            // Help is appended only while it is pending. The combined text is what the repeat
            // check compares.
            bool help = _needsHelp;
            if (help)
                announcement = NativeButtonTextReader.JoinSections(
                    announcement, _textReader.ReadHelp());

            int controlId = controller.GetInstanceID();
            // Example: focusing the same card again with the same text speaks nothing. After the
            // help has been spoken, the next focus on that card produces shorter text that no
            // longer matches, so it is spoken.
            if (_lastFocusedControlId == controlId &&
                string.Equals(_lastFocusedText, announcement, StringComparison.Ordinal)) return;
            bool success = _speech.Speak(announcement);
            // State changes only on success, so after a failed attempt the help text is tried
            // again on the next selection.
            if (success)
            {
                _lastFocusedControlId = controlId;
                _lastFocusedText = announcement;
                _needsHelp = false;
            }
            // The logged remaining value is card_vanishing minus life; for example, 5 and 2 log 3.
            Log(success
                ? "SUDAN_REDRAW_FOCUS_SPEECH_OK control=" + controlId +
                    " model=" + card.id + " uid=" + card.uid +
                    " elapsed=" + card.life +
                    " remaining=" + (card.data.card_vanishing - card.life) +
                    " help=" + (help ? "1" : "0") + " length=" + announcement.Length
                : "SUDAN_REDRAW_FOCUS_SPEECH_FAILED control=" + controlId);
        }
        catch (Exception exc)
        {
            Log("SUDAN_REDRAW_SELECTION_FAILED:" + exc.GetType().Name);
        }
    }

    internal bool HandleMove(CardController controller, AxisEventData? eventData)
    {
        try
        {
            // This returns true, claiming the move, only for Up or Down on an eligible card while
            // the dropper is active and on top. Left, right and every other case return false, as
            // does any exception.
            if (eventData is null || (eventData.moveDir != MoveDirection.Up &&
                    eventData.moveDir != MoveDirection.Down) ||
                !IsActiveTop() || controller?.gameObject is null ||
                !TryGetEligibleCard(controller.gameObject, out _)) return false;
            Log("SUDAN_REDRAW_VERTICAL_MOVE_BLOCKED direction=" + eventData.moveDir);
            return true;
        }
        catch (Exception exc)
        {
            Log("SUDAN_REDRAW_MOVE_FAILED:" + exc.GetType().Name);
            return false;
        }
    }

    private bool TryGetEligibleCard(GameObject source, out CardController controller)
    {
        controller = source.GetComponent<CardController>();
        Card? card = controller?.card;
        if (controller?.gameObject is null || card is null || !controller.enabled ||
            !controller.gameObject.activeInHierarchy || !controller.IsInteractable()) return false;
        // The card must be the EventSystem's currently selected object, not just any object the
        // caller passes in.
        GameObject? selected = EventSystem.current?.currentSelectedGameObject;
        if (selected is null ||
            selected.GetInstanceID() != controller.gameObject.GetInstanceID() ||
            !IsQualifiedBag(card.bag)) return false;
        // The card counts only if an entry in the current sultan card list matches both its uid
        // and its id.
        var cards = GameController.Inst?.GetCurrentSudanCard();
        if (cards is null) return false;
        for (int index = 0; index < cards.Count; index++)
        {
            Card? current = cards[index];
            if (current is not null && current.uid == card.uid && current.id == card.id)
                return true;
        }
        return false;
    }

    private bool IsQualifiedBag(int bag)
    {
        // With no tracked dropper or no bag list, no bag qualifies.
        var bags = _dropper?.qualified_bags_has_cards;
        if (bags is null) return false;
        for (int index = 0; index < bags.Count; index++)
            if (bags[index] == bag) return true;
        return false;
    }

    private bool IsActiveTop()
    {
        // This requires a tracked, active dropper that is still the top of the panel stack. The
        // component is then fetched again to confirm the id.
        if (_dropperId == 0 || _dropper?.gameObject is null ||
            !_dropper.gameObject.activeInHierarchy ||
            GetActivePanelTopId() != _dropperId) return false;
        WizardRedrawDropper? dropper = _dropper.gameObject.GetComponent<WizardRedrawDropper>();
        return dropper is not null && dropper.GetInstanceID() == _dropperId;
    }

    private static int GetActivePanelTopId()
    {
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        return stack is not null && stack.Count > 0
            ? stack.Peek()?.GetInstanceID() ?? 0 : 0;
    }

    /// <summary>
    /// Failures inside the diagnostic callback are swallowed, so logging cannot break a handler.
    /// </summary>
    private void Log(string message) { try { _diagnostic(message); } catch { } }
}
