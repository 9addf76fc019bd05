/*
 * Adds keyboard merging and splitting of card stacks. HandleCardFocused records a context made of
 * an owner component, a root transform and the focused card, and enables CardSplitInput, whose
 * SplitRequested event starts split mode. A three-state Mode drives the rest. Enter on a card
 * enters Merge, a later Enter on a card with the same id merges the two through CardStack, and
 * Enter on the source card cancels. In Split mode, Left and Right change the amount within 1 to
 * count minus 1, Enter splits through CardSplit, and cancel leaves the mode. Every action first
 * passes CanUse, which checks that the card is active, inside the context root, selected, and that
 * the owner is on top.
 */
using System;
using System.Globalization;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SultansGameAccessibility.Modules;

public sealed class CardStackSplitAccessibilityModule : IDisposable
{
    private enum Mode
    {
        None,
        Merge,
        Split
    }

    private readonly LocalizationCatalog _localization;
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly DesktopControlTextReader _cardReader;
    private readonly CardSplitInput _splitInput;

    /// <summary>
    /// Context set by HandleCardFocused; _contextOwnerId 0 means no context is held.
    /// </summary>
    private Component? _contextOwner;
    private Transform? _contextRoot;
    /// <summary>
    /// The last card focused inside the context; split requests act on it.
    /// </summary>
    private CardController? _focusedCard;
    /// <summary>
    /// The card on which merge or split mode started.
    /// </summary>
    private CardController? _sourceCard;
    private int _contextOwnerId;
    /// <summary>
    /// Amount to split off: 0 outside split mode and 1 to count minus 1 inside it.
    /// </summary>
    private int _splitCount;
    private Mode _mode;
    private bool _disposed;

    public CardStackSplitAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _cardReader = new DesktopControlTextReader(localization);
        _splitInput = new CardSplitInput(diagnostic);
        // Removed again in Dispose before the input is disposed.
        _splitInput.SplitRequested += HandleSplitRequested;
    }

    internal void HandleCardFocused(CardController card, Transform contextRoot, Component contextOwner)
    {
        try
        {
            // Takes the CardController from the card's GameObject; a null card gives null, which
            // IsActive rejects.
            CardController? selectedCard = card?.gameObject?.GetComponent<CardController>();
            if (_disposed || !IsActive(selectedCard) || contextRoot is null || contextOwner?.gameObject is null ||
                !BelongsTo(selectedCard!.transform, contextRoot))
            {
                return;
            }

            int ownerId = contextOwner.GetInstanceID();
            // Focus that moves to another owner drops the old context, including any pending merge
            // or split, before the new one is adopted.
            if (_contextOwnerId != 0 && _contextOwnerId != ownerId)
            {
                ClearContext();
            }

            _contextOwner = contextOwner;
            _contextOwnerId = ownerId;
            _contextRoot = contextRoot;
            _focusedCard = selectedCard;
            _splitInput.Enable();
        }
        catch (Exception error)
        {
            Log($"CARD_OPERATION_FOCUS_FAILED:{error.GetType().Name}");
            ClearContext();
        }
    }

    internal void HandleNonCardFocused(Component contextOwner)
    {
        // Clears only when the non-card focus belongs to the owner that currently holds the
        // context.
        if (contextOwner is not null && contextOwner.GetInstanceID() == _contextOwnerId)
        {
            ClearContext();
        }
    }

    internal void Deactivate(Component? contextOwner = null)
    {
        if (contextOwner is not null && _contextOwnerId != 0 && contextOwner.GetInstanceID() != _contextOwnerId)
        {
            return;
        }

        ClearContext();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        ClearContext();
        _splitInput.SplitRequested -= HandleSplitRequested;
        _splitInput.Dispose();
        _disposed = true;
    }

    internal bool HandleSubmit(CardController card, bool enterPressed)
    {
        try
        {
            if (!CanUse(card))
            {
                return false;
            }

            // In split mode every submit is used, but only Enter completes the split; other
            // submits do nothing.
            if (_mode == Mode.Split)
            {
                if (enterPressed)
                {
                    CompleteSplit(card);
                }

                return true;
            }

            // In merge mode, non-Enter submits are swallowed. Enter on the source card cancels,
            // and Enter on another card tries a merge; a rejected merge keeps merge mode.
            if (_mode == Mode.Merge)
            {
                if (!enterPressed)
                {
                    return true;
                }

                if (SameCard(card, _sourceCard))
                {
                    ResetMode();
                    SpeakKey("card_operation.merge_cancelled");
                    Log("CARD_MERGE_MODE_CANCELLED");
                }
                else
                {
                    TryMerge(card);
                }

                return true;
            }

            // With no mode, only Enter starts merge mode; other submits return false and are left
            // to the game.
            if (!enterPressed)
            {
                return false;
            }

            _mode = Mode.Merge;
            _sourceCard = card;
            SpeakKey("card_operation.merge_mode");
            Log("CARD_MERGE_MODE_ENTERED");
            return true;
        }
        catch (Exception error)
        {
            Log($"CARD_OPERATION_SUBMIT_FAILED:{error.GetType().Name}");
            ResetMode();
            // Returns true after an error so the submit is still used.
            return true;
        }
    }

    internal bool HandleMove(CardController card, AxisEventData eventData)
    {
        try
        {
            // Only moves on the source card during split mode are taken.
            if (_mode != Mode.Split || eventData is null || !SameCard(card, _sourceCard) || !CanUse(card))
            {
                return false;
            }

            // Used before the range checks, so Up, Down and moves at a boundary still do not move
            // the selection.
            eventData.Use();
            int sourceCount = card.card?.count ?? 0;
            // At least one card must stay in the source stack. With a count of 5 the maximum is 4:
            // Right at 4 stays 4, Left at 1 stays 1.
            int maximum = sourceCount - 1;
            if (maximum < 1)
            {
                ResetMode();
                return true;
            }

            int next = eventData.moveDir switch
            {
                MoveDirection.Left => Math.Max(1, _splitCount - 1),
                MoveDirection.Right => Math.Min(maximum, _splitCount + 1),
                _ => _splitCount
            };

            // At a boundary nothing is spoken or logged.
            if (next == _splitCount)
            {
                return true;
            }

            _splitCount = next;
            Speak(FormatSplitQuantity("card_operation.split_quantity"));
            Log($"CARD_SPLIT_QUANTITY_CHANGED count={_splitCount}");
            return true;
        }
        catch (Exception error)
        {
            Log($"CARD_SPLIT_MOVE_FAILED:{error.GetType().Name}");
            ResetMode();
            return true;
        }
    }

    internal bool HandleCancel(CardController card)
    {
        // Cancel is only taken for the source card during split mode; otherwise it returns false.
        if (_mode != Mode.Split || !SameCard(card, _sourceCard) || !CanUse(card))
        {
            return false;
        }

        ResetMode();
        SpeakKey("card_operation.split_cancelled");
        Log("CARD_SPLIT_MODE_CANCELLED");
        return true;
    }

    private void HandleSplitRequested()
    {
        try
        {
            CardController? card = _focusedCard;
            // A split can only start when no merge or split is already in progress.
            if (_mode != Mode.None || !CanUse(card))
            {
                return;
            }

            // A stack of 0 or 1 cards cannot be split.
            if ((card?.card?.count ?? 0) <= 1)
            {
                SpeakKey("card_operation.split_unavailable");
                Log("CARD_SPLIT_UNAVAILABLE");
                return;
            }

            _mode = Mode.Split;
            _sourceCard = card;
            _splitCount = 1;
            Speak(FormatSplitQuantity("card_operation.split_mode"));
            Log("CARD_SPLIT_MODE_ENTERED count=1");
        }
        catch (Exception error)
        {
            Log($"CARD_SPLIT_REQUEST_FAILED:{error.GetType().Name}");
            ResetMode();
        }
    }

    private void TryMerge(CardController target)
    {
        CardController? source = _sourceCard;
        // Both cards must have the same id, and the source must still be active.
        if (!IsActive(source) || source?.card is null || target.card is null ||
            source.card.id != target.card.id)
        {
            Log("CARD_MERGE_TARGET_REJECTED");
            return;
        }

        // When CardStack returns false the mode stays, so another target can be tried.
        bool merged = target.CardStack(source!);
        if (!merged)
        {
            Log("CARD_MERGE_TARGET_REJECTED");
            return;
        }

        ResetMode();
        // After the merge, the target becomes the card that split requests act on.
        _focusedCard = target;
        Speak(Format("card_operation.merge_completed", _cardReader.ReadCard(target)));
        Log("CARD_MERGE_COMPLETED");
    }

    private void CompleteSplit(CardController card)
    {
        if (!SameCard(card, _sourceCard))
        {
            return;
        }

        int sourceCount = card.card?.count ?? 0;
        int maximum = sourceCount - 1;
        if (maximum < 1)
        {
            ResetMode();
            return;
        }

        // Clamps again because the count may have changed since the last move: a chosen 4 with a
        // count now of 3 splits 2.
        int split = Math.Clamp(_splitCount, 1, maximum);
        CardController? splitCard = card.CardSplit(split);
        if (splitCard is null)
        {
            Log("CARD_SPLIT_FAILED");
            return;
        }

        // Read after CardSplit, so it gives the count left in the source stack.
        int remaining = card.card?.count ?? 0;
        ResetMode();
        Speak(Format("card_operation.split_completed", split, remaining));
        Log($"CARD_SPLIT_COMPLETED split={split} remaining={remaining}");
    }

    private bool CanUse(CardController? card)
    {
        // The owner must be active and on top of the panel stack, and the card must be active,
        // enabled, have card data and sit inside the context root.
        if (_disposed || !IsActive(card) || card?.card is null || _contextOwner?.gameObject is null ||
            !_contextOwner.gameObject.activeInHierarchy || _contextRoot is null ||
            !BelongsTo(card!.transform, _contextRoot) || !IsContextTop())
        {
            return false;
        }

        // The selection must be the card's own object; unlike the root check, a descendant does
        // not count.
        GameObject? selected = GameApplication.input?.currentSelectionGameObject ??
                               GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        return selected is not null && selected.GetInstanceID() == card.gameObject.GetInstanceID();
    }

    private bool IsContextTop()
    {
        Il2CppSystem.Collections.Generic.Stack<ActiveControl>? stack =
            GameApplication.input?.activePanelManager?.activeControlStack;
        // With no stack or an empty stack, the context is treated as being on top.
        if (stack is null || stack.Count == 0)
        {
            return true;
        }

        ActiveControl? top = stack.Peek();
        return top is not null && top.GetInstanceID() == _contextOwnerId;
    }

    private string FormatSplitQuantity(string key)
    {
        int sourceCount = _sourceCard?.card?.count ?? 0;
        // Passes the split amount and the remainder, for example 2 and 3 for a stack of 5;
        // Math.Max keeps the remainder from going below 0.
        return Format(key, _splitCount, Math.Max(0, sourceCount - _splitCount));
    }

    private string Format(string key, params object[] arguments)
    {
        // Fills the localized template with arguments formatted for the current UI culture.
        return string.Format(CultureInfo.CurrentUICulture, _localization.Get(key), arguments);
    }

    private void SpeakKey(string localizationKey)
    {
        Speak(_localization.Get(localizationKey));
    }

    private void Speak(string announcement)
    {
        bool spoke = _speech.Speak(announcement, interrupt: true);
        Log(spoke ? $"CARD_OPERATION_SPEECH_OK length={announcement.Length}" : "CARD_OPERATION_SPEECH_FAILED");
    }

    private void ResetMode()
    {
        _mode = Mode.None;
        _sourceCard = null;
        _splitCount = 0;
    }

    private void ClearContext()
    {
        // Split input is only listened to while a context is held.
        _splitInput.Disable();
        ResetMode();
        _focusedCard = null;
        _contextRoot = null;
        _contextOwner = null;
        _contextOwnerId = 0;
    }

    private static bool SameCard(CardController? left, CardController? right)
    {
        // Cards are compared by Unity instance ID, and null never matches.
        return left is not null && right is not null && left.GetInstanceID() == right.GetInstanceID();
    }

    private static bool IsActive(CardController? card)
    {
        return card?.gameObject is not null && card.gameObject.activeInHierarchy && card.enabled;
    }

    private static bool BelongsTo(Transform? card, Transform? root)
    {
        return card is not null && root is not null &&
               (card.GetInstanceID() == root.GetInstanceID() || card.IsChildOf(root));
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics are strictly fail-soft.
        }
    }
}
