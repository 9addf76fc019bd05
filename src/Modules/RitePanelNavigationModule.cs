/*
 * Builds a left/right focus rail over the rite panel's active action controls and routes arrow
 * moves between card slots, the player's hand and that rail. Activate tears down any previous
 * panel, collects the tools in a fixed order into a list and an id lookup, saves each control's
 * Unity navigation and rewrites it to explicit neighbour links. Deactivate writes the saved
 * navigation back and clears all state. Callers map a selected control back to its tool with
 * TryResolveTool, move between hand and rail through the hand-card and focus methods, and hand
 * slot moves to HandleSlotMove.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

// Keeps the panel's actions on a left/right rail without altering the panel asset.
// The original navigation is restored whenever the panel closes.
internal sealed class RitePanelNavigationModule : IDisposable
{
    /// <summary>
    /// Tools in rail order. Index 0 is the target of downward moves, and list neighbours become the
    /// left and right links.
    /// </summary>
    private readonly List<RitePanelToolTarget> _tools = [];
    /// <summary>
    /// The same tools keyed by the control's instance id, used for lookup from a selected control
    /// and to reject a control added twice.
    /// </summary>
    private readonly Dictionary<int, RitePanelToolTarget> _toolsById = [];
    /// <summary>
    /// Navigation values as they were before the rail rewrote them, replayed by RestoreNavigation.
    /// </summary>
    private readonly List<NavigationRecord> _originalNavigation = [];
    /// <summary>
    /// Ids already present in _originalNavigation, so the first captured navigation for a control
    /// is the one that gets restored.
    /// </summary>
    private readonly HashSet<int> _savedNavigationIds = [];
    private readonly Action<string> _diagnostic;

    private RitePanelShowController? _controller;
    /// <summary>
    /// The last hand card recorded while the rail had tools. It is the target of upward moves from
    /// the rail.
    /// </summary>
    private CardController? _lastHandCard;
    /// <summary>
    /// Instance id of the active controller, or 0 when inactive. Deactivate(controller) uses it to
    /// ignore a close from a different panel instance.
    /// </summary>
    private int _controllerId;

    internal RitePanelNavigationModule(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    internal void Activate(RitePanelShowController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        // Restoring the previous panel's navigation first keeps two sets of rewritten links from
        // stacking.
        Deactivate();
        _controller = controller;
        _controllerId = controller.GetInstanceID();
        CollectTools(controller);
        // This must run after CollectTools, because it links neighbours in the list that
        // CollectTools just filled.
        ConfigureToolRail();
        Log("RITE_PANEL_NAVIGATION_READY tools=" + _tools.Count);
    }

    internal void Deactivate(RitePanelShowController? controller = null)
    {
        // A non-null controller that is not the activated one is ignored. With no argument, or
        // with no active controller, cleanup always runs.
        if (controller is not null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }
        RestoreNavigation();
        _toolsById.Clear();
        _tools.Clear();
        _controller = null;
        _lastHandCard = null;
        _controllerId = 0;
    }

    public void Dispose()
    {
        Deactivate();
    }

    /// <summary>
    /// The selectable's own id is tried first, then a Button and then a Toggle on the same
    /// GameObject, because the event system may report a different component than the one
    /// registered as the tool.
    /// </summary>
    internal bool TryResolveTool(Selectable? selectable, out RitePanelToolTarget? target)
    {
        target = null;
        if (selectable?.gameObject is null)
        {
            return false;
        }
        if (_toolsById.TryGetValue(selectable.GetInstanceID(), out target))
        {
            return true;
        }
        Button? button = selectable.gameObject.GetComponent<Button>();
        if (button is not null && _toolsById.TryGetValue(button.GetInstanceID(), out target))
        {
            return true;
        }
        Toggle? toggle = selectable.gameObject.GetComponent<Toggle>();
        return toggle is not null && _toolsById.TryGetValue(toggle.GetInstanceID(), out target);
    }

    internal bool RememberHandCard(CardController? card)
    {
        // Nothing is stored when the card is inactive or the rail is empty. The false result tells
        // the caller that no upward target exists.
        if (!IsActive(card) || _tools.Count == 0)
        {
            return false;
        }
        _lastHandCard = card;
        return true;
    }

    internal bool TryFocusFirstTool(CardController? card)
    {
        if (!IsActive(card))
        {
            return false;
        }
        // The card is remembered before focus moves, so a later upward move can return to it.
        RememberHandCard(card);
        return TryFocusFirstTool(false);
    }

    /// <summary>
    /// initialFocus only changes the log message. The call fails if the rail is empty or if its
    /// first control has become inactive since it was collected.
    /// </summary>
    internal bool TryFocusFirstTool(bool initialFocus = false)
    {
        if (_tools.Count == 0)
        {
            return false;
        }
        Selectable first = _tools[0].Control;
        if (!IsActive(first))
        {
            return false;
        }
        first.Select();
        Log(initialFocus
            ? "RITE_PANEL_INITIAL_TOOL_FOCUSED kind=" + _tools[0].Kind
            : "RITE_PANEL_TOOL_MOVED direction=Down kind=" + _tools[0].Kind);
        return true;
    }

    /// <summary>
    /// Only activity is checked here, not whether the card is still in the hand.
    /// </summary>
    internal bool TryFocusRememberedHandCard()
    {
        CardController? card = _lastHandCard;
        if (!IsActive(card))
        {
            return false;
        }
        card!.Select();
        Log("RITE_PANEL_HAND_MOVED direction=Up");
        return true;
    }

    /// <summary>
    /// Returns true when the move is consumed. Up is consumed without moving. Down tries the hand,
    /// then the rail, and is consumed even when neither target exists. Other directions return
    /// false.
    /// </summary>
    internal bool HandleSlotMove(CardSlotController current, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Right:
                return MoveSlotHorizontally(current, false);
            case MoveDirection.Left:
                return MoveSlotHorizontally(current, true);
            case MoveDirection.Up:
                Log("RITE_PANEL_SLOT_UP_IGNORED");
                return true;
            case MoveDirection.Down:
                if (TryFocusHandCard())
                {
                    Log("RITE_PANEL_SLOT_DOWN_TO_HAND");
                }
                else
                {
                    Log(TryFocusFirstTool(false) ? "RITE_PANEL_SLOT_DOWN_TO_TOOLS" : "RITE_PANEL_SLOT_DOWN_TARGET_MISSING");
                }
                return true;
            default:
                return false;
        }
    }

    private bool TryFocusHandCard()
    {
        GameController? controller = GameController.Inst;
        Transform? hand = controller?.hand;
        CardController? remembered = _lastHandCard;
        // The remembered card is preferred only while it is still under the game controller's hand
        // transform. Otherwise the first hand card is selected, and a missing controller counts as
        // failure.
        if (IsActive(remembered) && hand is not null && remembered!.transform.IsChildOf(hand))
        {
            remembered.Select();
            return true;
        }
        return controller?.SelectFirstCard() == true;
    }

    /// <summary>
    /// Rail order is last state, auto result, start or stop, help, close. Only one of start and
    /// stop is added, chosen by Current.start. Missing or inactive controls are skipped, so the
    /// rail can be shorter.
    /// </summary>
    private void CollectTools(RitePanelShowController controller)
    {
        RitePanelTitleController? title = controller.RiteTitle;
        AddTool(title?.LastState, RitePanelToolKind.LastState, "rite_panel.tool.last_state");
        // The auto-result tool focuses its button but also carries the title toggle and the state
        // button, so its state can be read.
        AddTool(
            controller.AutoResult?.button,
            RitePanelToolKind.AutoResult,
            "rite_panel.tool.auto_result",
            title?.AutoResult,
            controller.AutoResult);
        if (controller.Current?.start == true)
        {
            AddTool(title?.Stop, RitePanelToolKind.Stop, "rite_panel.tool.stop");
        }
        else
        {
            AddTool(title?.Confirm, RitePanelToolKind.Start, "rite_panel.tool.start");
        }
        AddTool(title?.HelpBtn, RitePanelToolKind.Help, "rite_panel.tool.help");
        AddTool(FindCloseButton(controller), RitePanelToolKind.Close, "rite_panel.tool.close");
    }

    private void AddTool(
        Selectable? control,
        RitePanelToolKind kind,
        string localizationKey,
        Toggle? stateToggle = null,
        SpriteStateButton? stateButton = null)
    {
        // Inactive controls and ids already registered are skipped, so a control never appears
        // twice in the rail.
        if (!IsActive(control) || _toolsById.ContainsKey(control!.GetInstanceID()))
        {
            return;
        }
        RitePanelToolTarget target = new(control!, kind, localizationKey, stateToggle, stateButton);
        _tools.Add(target);
        _toolsById.Add(control.GetInstanceID(), target);
    }

    /// <summary>
    /// Each control gets Explicit mode with links only to its list neighbours. For tools A, B, C: A
    /// goes right to B, B goes left to A and right to C, C goes left to B. Left from A and right
    /// from C lead nowhere.
    /// </summary>
    private void ConfigureToolRail()
    {
        for (int index = 0; index < _tools.Count; index++)
        {
            Selectable control = _tools[index].Control;
            // Saving before the struct is changed ensures the restore gets the pre-rail value.
            SaveNavigation(control);
            Navigation navigation = control.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = index > 0 ? _tools[index - 1].Control : null;
            navigation.selectOnRight = index + 1 < _tools.Count ? _tools[index + 1].Control : null;
            control.navigation = navigation;
        }
    }

    /// <summary>
    /// Builds a list of active slots, finds the current slot's position in it, and wraps around.
    /// With 4 usable slots and current at 0, Left gives (0 - 1 + 4) % 4 = 3. Right from 3 gives 0.
    /// If the current slot is inactive or not in Slots, the call returns false.
    /// </summary>
    private bool MoveSlotHorizontally(CardSlotController current, bool reverse)
    {
        var source = _controller?.Slots;
        if (source is null || source.Count == 0 || !IsActive(current))
        {
            return false;
        }

        List<CardSlotController> usable = [];
        int currentIndex = -1;
        int currentId = current.GetInstanceID();
        for (int index = 0; index < source.Count; index++)
        {
            CardSlotController? slot = source[index];
            if (!IsActive(slot))
            {
                continue;
            }
            if (slot!.GetInstanceID() == currentId)
            {
                currentIndex = usable.Count;
            }
            usable.Add(slot);
        }
        if (currentIndex < 0 || usable.Count == 0)
        {
            return false;
        }

        int direction = reverse ? -1 : 1;
        int targetIndex = (currentIndex + direction + usable.Count) % usable.Count;
        CardSlotController target = usable[targetIndex];
        // With a single usable slot the index wraps back to it, so the move is consumed without
        // changing selection.
        if (target.GetInstanceID() == currentId)
        {
            Log("RITE_PANEL_SLOT_HORIZONTAL_NO_ALTERNATE");
            return true;
        }

        target.Select();
        Log("RITE_PANEL_SLOT_HORIZONTAL_MOVED direction=" + (reverse ? "Left" : "Right") + " count=" + usable.Count);
        return true;
    }

    /// <summary>
    /// Returns the first active, enabled child button wired to close the panel. The wiring is
    /// identified by its persisted onClick listener, not by name. Inactive children are excluded by
    /// GetComponentsInChildren(false).
    /// </summary>
    private static Button? FindCloseButton(RitePanelShowController controller)
    {
        Button[] buttons = controller.gameObject.GetComponentsInChildren<Button>(false);
        for (int index = 0; index < buttons.Length; index++)
        {
            Button button = buttons[index];
            if (IsActive(button) && HasPersistentOnClose(button))
            {
                return button;
            }
        }
        return null;
    }

    /// <summary>
    /// Only serialized listeners are inspected, so a listener added at runtime is not counted. The
    /// target type is matched by its Il2Cpp type name and the method by name, both ordinally.
    /// </summary>
    private static bool HasPersistentOnClose(Button button)
    {
        Button.ButtonClickedEvent? clickEvent = button.onClick;
        int persistedCalls = clickEvent?.GetPersistentEventCount() ?? 0;
        for (int index = 0; index < persistedCalls; index++)
        {
            UnityEngine.Object? target = clickEvent!.GetPersistentTarget(index);
            if (target is null)
            {
                continue;
            }
            string targetType = target.GetIl2CppType().Name;
            if (string.Equals(targetType, nameof(RitePanelShowController), StringComparison.Ordinal)
                && string.Equals(clickEvent.GetPersistentMethodName(index), "OnClose", StringComparison.Ordinal))
            {
                return true;
            }
        }
        return false;
    }

    private void SaveNavigation(Selectable control)
    {
        int id = control.GetInstanceID();
        // HashSet.Add returns false on a repeat, which keeps the first captured navigation.
        if (_savedNavigationIds.Add(id))
        {
            _originalNavigation.Add(new NavigationRecord(control, control.navigation));
        }
    }

    /// <summary>
    /// Restores in saved order and then clears both collections, so a later Activate starts from
    /// nothing. Each record is guarded separately, so one failure does not stop the rest.
    /// </summary>
    private void RestoreNavigation()
    {
        for (int index = 0; index < _originalNavigation.Count; index++)
        {
            NavigationRecord record = _originalNavigation[index];
            try
            {
                if (record.Control is not null)
                {
                    record.Control.navigation = record.Navigation;
                }
            }
            catch
            {
                // A destroyed UI object has no observable navigation state to restore.
            }
        }
        _originalNavigation.Clear();
        _savedNavigationIds.Clear();
    }

    /// <summary>
    /// A null component, an inactive GameObject, a component that is not a Behaviour, or a disabled
    /// Behaviour all count as inactive.
    /// </summary>
    private static bool IsActive(Component? component)
    {
        return component?.gameObject is not null
            && component.gameObject.activeInHierarchy
            && component is Behaviour behaviour
            && behaviour.enabled;
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics cannot become part of the game's input path.
        }
    }

    /// <summary>
    /// Pairs a control with the Navigation struct value captured before the rail rewrote it.
    /// </summary>
    private sealed class NavigationRecord
    {
        internal NavigationRecord(Selectable control, Navigation navigation)
        {
            Control = control;
            Navigation = navigation;
        }

        internal Selectable Control { get; }
        internal Navigation Navigation { get; }
    }
}
