/*
 * Speaks the contents of a card-info panel for screen-reader users. Activate takes hold of a
 * controller, reads its items through CardInfoTextReader into a cache and speaks an overview.
 * HandleMove then steps through the cached items on Up or Down, wrapping at both ends, and
 * Deactivate clears the shared controller, ID, item list and index. A move goes first to the
 * supplied equipment handler and is left to the game when the native-navigation check says so.
 * HandleBeginGuideClosed puts focus back into the panel when it has wandered outside.
 */
using System;
using System.Collections.Generic;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class CardInfoAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly CardInfoTextReader _textReader;
    /// <summary>
    /// When this returns true for a controller, HandleMove returns false and the game's own
    /// navigation handles the move.
    /// </summary>
    private readonly Func<CardInfoNewController, bool> _usesNativeNavigation;
    /// <summary>
    /// Gets the first chance at every move, and a true result counts as handling the move.
    /// </summary>
    private readonly Func<CardInfoNewController, Selectable, AxisEventData, bool> _handleEquipmentMove;
    /// <summary>
    /// Cached item texts, re-read from the controller on activation and again on every handled
    /// move, so changed panel text is picked up.
    /// </summary>
    private readonly List<string> _items = new();

    private CardInfoNewController? _controller;
    /// <summary>
    /// A value of 0 means no controller is held; while one is held, Deactivate ignores calls that
    /// name a different controller.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// A value of -1 means no item has been spoken yet, so the first Down picks the first item and
    /// the first Up picks the last.
    /// </summary>
    private int _itemIndex = -1;
    private bool _disposed;

    public CardInfoAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic,
        Func<CardInfoNewController, Selectable, AxisEventData, bool> handleEquipmentMove,
        Func<CardInfoNewController, bool> usesNativeNavigation)
    {
        ArgumentNullException.ThrowIfNull(localization);
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _handleEquipmentMove = handleEquipmentMove ?? throw new ArgumentNullException(nameof(handleEquipmentMove));
        _usesNativeNavigation = usesNativeNavigation ?? throw new ArgumentNullException(nameof(usesNativeNavigation));
        _textReader = new CardInfoTextReader(localization);
    }

    public void Activate(CardInfoNewController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // A disposed module or a hidden panel is ignored, and any state from an earlier activation
        // is left as it was.
        if (_disposed || controller.gameObject is null || !controller.gameObject.activeInHierarchy)
        {
            return;
        }

        try
        {
            _controller = controller;
            _controllerId = controller.GetInstanceID();
            RefreshItems();
            // Reset after RefreshItems, which only clamps the index, so each activation starts
            // before the first item.
            _itemIndex = -1;
            string overview = _textReader.ReadOverview(_items);
            bool spoke = _speech.Speak(overview, interrupt: true);
            Log(spoke
                ? $"CARD_INFO_OVERVIEW_SPEECH_OK items={_items.Count} length={overview.Length}"
                : "CARD_INFO_OVERVIEW_SPEECH_FAILED");
        }
        catch (Exception error)
        {
            Log($"CARD_INFO_MODULE_ACTIVATE_FAILED:{error.GetType().Name}");
            // Clears the half-set state so later moves do not act on a controller whose activation
            // failed.
            Deactivate(controller);
        }
    }

    public void Deactivate(CardInfoNewController? controller = null)
    {
        // A null argument, or no held controller, always clears; only a call for a different
        // controller is ignored.
        if (controller is not null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        _controller = null;
        _controllerId = 0;
        _itemIndex = -1;
        _items.Clear();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        Deactivate();
        _disposed = true;
    }

    internal bool HandleMove(CardInfoNewController controller, Selectable selectable, AxisEventData eventData)
    {
        try
        {
            if (_handleEquipmentMove(controller, selectable, eventData))
            {
                return true;
            }

            if (_usesNativeNavigation(controller))
            {
                return false;
            }

            // Only Up and Down are taken, and only for the activated controller while it is on top
            // of the panel stack.
            if ((eventData.moveDir != MoveDirection.Up && eventData.moveDir != MoveDirection.Down) ||
                controller.GetInstanceID() != _controllerId ||
                !IsActivePanelTop())
            {
                return false;
            }

            RefreshItems();
            if (_items.Count == 0)
            {
                return false;
            }

            // Adding Count keeps the left operand of % non-negative, because C# % keeps the sign.
            // With 4 items, index 0 and Up gives (0 - 1 + 4) % 4 = 3; index 3 and Down gives 0.
            _itemIndex = _itemIndex < 0
                ? (eventData.moveDir == MoveDirection.Down ? 0 : _items.Count - 1)
                : (_itemIndex + (eventData.moveDir == MoveDirection.Down ? 1 : -1) + _items.Count) % _items.Count;

            string announcement = _items[_itemIndex];
            bool spoke = _speech.Speak(announcement, interrupt: true);
            Log(spoke
                ? $"CARD_INFO_ITEM_SPEECH_OK index={_itemIndex} count={_items.Count}"
                : "CARD_INFO_ITEM_SPEECH_FAILED");
            // Marks the event as used so the selection does not also move.
            eventData.Use();
            return true;
        }
        catch (Exception error)
        {
            Log($"CARD_INFO_MOVE_FAILED:{error.GetType().Name}");
            // Returns false on error, so the move is reported as unhandled.
            return false;
        }
    }

    internal void HandleBeginGuideClosed()
    {
        try
        {
            CardInfoNewController? controller = _controller;
            if (_disposed || controller?.gameObject is null || !controller.gameObject.activeInHierarchy ||
                !IsActivePanelTop())
            {
                return;
            }

            GameObject? selected = CurrentSelection();
            // Focus already on the panel or one of its descendants is left alone.
            if (IsWithinController(controller, selected))
            {
                return;
            }

            // The selection is read again afterwards only to log whether the restore took effect.
            controller.SelectFirstTag();
            selected = CurrentSelection();
            Log(IsWithinController(controller, selected)
                ? "CARD_INFO_FOCUS_RESTORED_AFTER_BEGIN_GUIDE"
                : "CARD_INFO_FOCUS_RESTORE_AFTER_BEGIN_GUIDE_FAILED");
        }
        catch (Exception error)
        {
            Log($"CARD_INFO_BEGIN_GUIDE_CLOSE_FAILED:{error.GetType().Name}");
        }
    }

    private void RefreshItems()
    {
        CardInfoNewController? controller = _controller;
        if (controller is null)
        {
            return;
        }

        List<string> items = _textReader.ReadItems(controller);
        _items.Clear();
        _items.AddRange(items);
        // Clamps the index when the list has shrunk, for example from index 5 to 2 with three
        // items; an empty list gives -1.
        if (_itemIndex >= _items.Count)
        {
            _itemIndex = _items.Count - 1;
        }
    }

    private bool IsActivePanelTop()
    {
        CardInfoNewController? controller = _controller;
        if (controller?.gameObject is null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }

        // The game's stack of active controls; the top entry must be this controller.
        Il2CppSystem.Collections.Generic.Stack<ActiveControl>? stack =
            GameApplication.input?.activePanelManager?.activeControlStack;
        if (stack is not null && stack.Count > 0)
        {
            ActiveControl? top = stack.Peek();
            return top is not null && top.GetInstanceID() == _controllerId;
        }

        // With no stack or an empty stack, the panel is treated as being on top.
        return true;
    }

    private static GameObject? CurrentSelection()
    {
        // Tries three selection sources in order and uses the first that is not null.
        return GameApplication.input?.currentSelectionGameObject ??
               GameApplication.selection?.eventSystem?.currentSelectedGameObject ??
               EventSystem.current?.currentSelectedGameObject;
    }

    private static bool IsWithinController(CardInfoNewController controller, GameObject? selected)
    {
        // A selection counts only when it is active and is the controller's own object or one of
        // its descendants.
        return selected is not null && selected.activeInHierarchy &&
               (selected.GetInstanceID() == controller.gameObject.GetInstanceID() ||
                selected.transform.IsChildOf(controller.transform));
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics never affect gameplay or accessibility behavior.
        }
    }
}
