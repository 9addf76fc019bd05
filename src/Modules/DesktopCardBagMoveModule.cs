/*
 * Moves the card selected in the desktop hand into one of four bags when the input source reports
 * a bag shortcut while Control is held, and meanwhile reports the game's own Bag1..Bag4 toggles as
 * suppressible. Activate binds a GameController and enables input; each MoveRequested event then
 * runs HandleMoveRequested, which checks the context, has the controller's drop manager place the
 * card at the end of the target bag, refreshes the hand and checks the card's bag to confirm.
 * Outcomes are spoken from localized strings and logged as diagnostic codes. Deactivate unbinds,
 * and Dispose ends the module for good.
 */
using System;
using System.Globalization;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SultansGameAccessibility.Modules;

// Moves the selected desktop card into another bag; bound to Control+1..4.
internal sealed class DesktopCardBagMoveModule : IDisposable
{
    /// <summary>
    /// Bags are indexed 0..3 internally; every spoken bag number is the index plus one.
    /// </summary>
    private const int BagCount = 4;
    private readonly LocalizationCatalog _localization;
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly Func<bool> _isTopLevelDesktop;
    private readonly DesktopBagMoveInput _input;

    private GameController? _controller;
    /// <summary>
    /// Zero means no controller is bound; the Unity instance ID lets Deactivate ignore calls made
    /// for a different controller.
    /// </summary>
    private int _controllerId;
    private bool _enabled;
    /// <summary>
    /// Once set, Activate returns early and Dispose does nothing further.
    /// </summary>
    private bool _disposed;

    internal DesktopCardBagMoveModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic,
        Func<bool> isTopLevelDesktop)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _isTopLevelDesktop = isTopLevelDesktop ?? throw new ArgumentNullException(nameof(isTopLevelDesktop));
        // The input source is created and subscribed once here, and unsubscribed and disposed only
        // in Dispose.
        _input = new DesktopBagMoveInput(diagnostic);
        _input.MoveRequested += HandleMoveRequested;
    }

    /// <summary>
    /// Receives the completion announcement and the card's zero-based position among visible
    /// desktop cards before the move.
    /// </summary>
    internal event Action<string, int>? MoveCompleted;

    internal void Activate(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject is null)
        {
            return;
        }

        int controllerId = controller.GetInstanceID();
        // Switching to a different controller first unbinds the old one; activating the same
        // controller again only re-enables input.
        if (_controllerId != 0 && _controllerId != controllerId)
        {
            Deactivate();
        }

        _controller = controller;
        _controllerId = controllerId;
        _input.Enable();
        _enabled = true;
    }

    internal void Deactivate(GameController? controller = null)
    {
        // A controller argument that is not the bound one is ignored; with no argument, or with
        // nothing bound, state is always cleared.
        if (controller is not null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        _input.Disable();
        _controller = null;
        _controllerId = 0;
        _enabled = false;
    }

    // While Control is held on the desktop, the native Bag1..Bag4 toggles are suppressed so that
    // Control+1..4 only moves the selected card.
    internal bool ShouldSuppressNativeBagSelection(ToggleActionBinder binder)
    {
        if (!CanReceiveShortcut() ||
            binder is null ||
            !IsControllerBinder(binder))
        {
            return false;
        }

        // Any missing link yields null, which matches no bag action, so nothing is suppressed.
        string? actionName = binder.Action?.action?.name;
        if (!IsNativeBagSelectionAction(actionName))
        {
            return false;
        }

        Log("DESKTOP_CARD_BAG_NATIVE_SWITCH_SUPPRESSED action=" + actionName);
        return true;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Input is disabled before the handler is detached, so no further requests arrive during
        // teardown.
        Deactivate();
        _input.MoveRequested -= HandleMoveRequested;
        _input.Dispose();
        _disposed = true;
    }

    private void HandleMoveRequested(int targetBag)
    {
        try
        {
            // The event can still fire after Control is released or while the desktop is not the
            // top-level screen, so the context is checked again on every request.
            if (targetBag is < 0 or >= BagCount || !CanReceiveShortcut())
            {
                Log("DESKTOP_CARD_BAG_MOVE_IGNORED_CONTEXT");
                return;
            }

            // CanReceiveShortcut has just confirmed that _controller and its game object exist.
            GameController controller = _controller!;
            CardController? source = GetSelectedDesktopCard(controller);
            if (source?.card == null)
            {
                SpeakKey("desktop.card_bag_move.no_card");
                Log("DESKTOP_CARD_BAG_MOVE_NO_CARD target=" + targetBag);
                return;
            }

            Card card = source.card;
            // For example, a card already in bag index 2 with target 2 is spoken as already in bag
            // 3 and left in place.
            if (card.bag == targetBag)
            {
                SpeakFormat("desktop.card_bag_move.already", targetBag + 1);
                Log("DESKTOP_CARD_BAG_MOVE_ALREADY uid=" + card.uid + " target=" + targetBag);
                return;
            }

            Player player = GameApplication.player;
            CardDropManager? dropManager = controller.cardDropManager;
            if (player is null || dropManager is null)
            {
                SpeakFormat("desktop.card_bag_move.failed", targetBag + 1);
                Log("DESKTOP_CARD_BAG_MOVE_UNAVAILABLE target=" + targetBag);
                return;
            }

            // Measured before the move, because the card may leave the visible hand once it is in
            // another bag.
            int visibleIndex = FindVisibleCardIndex(controller, source);
            int sourceBag = card.bag;
            int sourcePosition = card.bagpos;
            // The player's current bag is recorded because the move must leave it unchanged.
            int oldCurrent = player.BagIndex;
            int oldTargetCount = CountCards(player, targetBag);
            // The card is appended after the highest existing position in the target bag.
            int targetPosition = GetNextBagPosition(player, targetBag);

            Log(
                "DESKTOP_CARD_BAG_MOVE_REQUESTED uid=" + card.uid +
                " source=" + sourceBag +
                " target=" + targetBag +
                " position=" + targetPosition +
                " current=" + oldCurrent);

            dropManager.BackToHandOrBag(card, targetBag, targetPosition, true);

            // Refreshing the hand before checking visibility makes sourceVisible describe the
            // layout after the move.
            controller.UpdateHandCards(false);
            int targetCountAfter = CountCards(player, targetBag);
            bool sourceVisible = IsCardVisible(controller, card.uid);
            // A move counts as failed if the card did not land in the target bag or if the
            // player's current bag changed.
            if (card.bag != targetBag || player.BagIndex != oldCurrent)
            {
                // The card's bag after the call is what confirms the move.
                SpeakFormat("desktop.card_bag_move.failed", targetBag + 1);
                Log(
                    "DESKTOP_CARD_BAG_MOVE_FAILED_STATE uid=" + card.uid +
                    " source=" + sourceBag +
                    " source_position=" + sourcePosition +
                    " actual=" + card.bag +
                    " current_before=" + oldCurrent +
                    " current_after=" + player.BagIndex +
                    " source_visible=" + sourceVisible);
                return;
            }

            string completion = Format("desktop.card_bag_move.completed", targetBag + 1);
            // Subscribers get a non-negative index they can use to place the selection again.
            MoveCompleted?.Invoke(completion, Math.Max(0, visibleIndex));

            Log(
                "DESKTOP_CARD_BAG_MOVE_COMPLETED uid=" + card.uid +
                " source=" + sourceBag +
                " target=" + targetBag +
                " position=" + card.bagpos +
                " target_count_before=" + oldTargetCount +
                " target_count_after=" + targetCountAfter +
                " current=" + player.BagIndex +
                " source_visible=" + sourceVisible);
        }
        catch (Exception exception)
        {
            // Only the exception type name is logged; the user hears a generic failure and nothing
            // is rethrown.
            Log("DESKTOP_CARD_BAG_MOVE_FAILED:" + exception.GetType().Name);
            SpeakKey("desktop.card_bag_move.failed_generic");
        }
    }

    private bool CanReceiveShortcut()
    {
        GameController? controller = _controller;
        if (_disposed ||
            !_enabled ||
            controller?.gameObject is null ||
            !controller.gameObject.activeInHierarchy)
        {
            return false;
        }

        // With no keyboard attached the comparison is false, so the shortcut is refused.
        return Keyboard.current?.ctrlKey?.isPressed == true && _isTopLevelDesktop();
    }

    private bool IsControllerBinder(ToggleActionBinder binder)
    {
        var binders = _controller?.actionBinders;
        if (binders == null)
        {
            return false;
        }

        // Matching is by Unity instance ID, so only binders belonging to the bound controller's
        // own list can be suppressed.
        int binderId = binder.GetInstanceID();
        for (int i = 0; i < binders.Count; i++)
        {
            ActionBinder? candidate = binders[i];
            if (candidate is not null && candidate.GetInstanceID() == binderId)
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsNativeBagSelectionAction(string? actionName)
    {
        // Matching is ordinal and case-sensitive, so only these exact action names count.
        return string.Equals(actionName, "Bag1", StringComparison.Ordinal) ||
               string.Equals(actionName, "Bag2", StringComparison.Ordinal) ||
               string.Equals(actionName, "Bag3", StringComparison.Ordinal) ||
               string.Equals(actionName, "Bag4", StringComparison.Ordinal);
    }

    private static CardController? GetSelectedDesktopCard(GameController controller)
    {
        // The game's own input selection is preferred; the EventSystem selection is used only when
        // that is null.
        GameObject? selected = GameApplication.input?.currentSelectionGameObject ??
                               GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        CardController? card = selected?.GetComponent<CardController>();
        return IsDesktopCard(controller, card) ? card : null;
    }

    private static int FindVisibleCardIndex(GameController controller, CardController source)
    {
        // Passing false skips inactive children. The result counts desktop cards that come before
        // the source, so the third visible card gives 2, and a card that is not found gives 0.
        var cards = controller.hand?.GetComponentsInChildren<CardController>(false);
        if (cards == null)
        {
            return 0;
        }

        int sourceId = source.GetInstanceID();
        int visible = 0;
        for (int i = 0; i < cards.Length; i++)
        {
            CardController? candidate = cards[i];
            if (!IsDesktopCard(controller, candidate))
            {
                continue;
            }

            if (candidate!.GetInstanceID() == sourceId)
            {
                return visible;
            }

            visible++;
        }

        return 0;
    }

    private static bool IsCardVisible(GameController controller, int uid)
    {
        var cards = controller.hand?.GetComponentsInChildren<CardController>(false);
        if (cards == null)
        {
            return false;
        }

        for (int i = 0; i < cards.Length; i++)
        {
            CardController? candidate = cards[i];
            if (IsDesktopCard(controller, candidate) && candidate!.card?.uid == uid)
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsDesktopCard(GameController controller, CardController? card)
    {
        // A desktop card is an active, enabled CardController whose transform lies under the
        // controller's hand.
        return card?.gameObject is not null &&
               card.gameObject.activeInHierarchy &&
               card.enabled &&
               card.transform is not null &&
               controller.hand is not null &&
               card.transform.IsChildOf(controller.hand);
    }

    private static int GetNextBagPosition(Player player, int targetBag)
    {
        var cards = player.GetCardsByBagIndex(targetBag);
        // Starting at 0 means an empty or missing bag yields position 1, and negative positions
        // never raise the maximum.
        int max = 0;
        if (cards != null)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                Card? card = cards[i];
                if (card != null)
                {
                    max = Math.Max(max, card.bagpos);
                }
            }
        }

        // For example, positions 0, 3 and 5 give 6; at int.MaxValue the value is returned
        // unchanged instead of overflowing.
        return max >= int.MaxValue ? max : max + 1;
    }

    private static int CountCards(Player player, int targetBag)
    {
        return player.GetCardsByBagIndex(targetBag)?.Count ?? 0;
    }

    private string Format(string key, params object[] arguments)
    {
        // The localized template is formatted with the current UI culture, and the bag number
        // fills its placeholder.
        return string.Format(CultureInfo.CurrentUICulture, _localization.Get(key), arguments);
    }

    private void SpeakFormat(string key, params object[] arguments)
    {
        Speak(Format(key, arguments));
    }

    private void SpeakKey(string key)
    {
        Speak(_localization.Get(key));
    }

    private void Speak(string announcement)
    {
        // Interrupting cuts off earlier speech so the latest result is heard at once; the log
        // records only the length of the announcement.
        bool accepted = _speech.Speak(announcement, interrupt: true);
        Log(accepted
            ? "DESKTOP_CARD_BAG_MOVE_SPEECH_OK length=" + announcement.Length
            : "DESKTOP_CARD_BAG_MOVE_SPEECH_FAILED");
    }

    private void Log(string message)
    {
        try
        {
            // Exceptions from the diagnostic sink are swallowed so that logging can never abort a
            // move or a suppression check.
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics must not affect the desktop command.
        }
    }
}
