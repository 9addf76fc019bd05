/*
 * Manages keyboard and controller focus on the game's desktop screen. Focus is split into five
 * regions: the overview control, the prestige items, the rites, the hand cards and the command
 * buttons. Activate binds to one GameController by instance id, and RefreshCommands rescans it: it
 * finds the overview control, collects the prestige items, and locates each command button by its
 * inspector-assigned onClick listener, falling back to controller fields. It then rewires Unity
 * navigation into explicit loops around the overview. Each control's original navigation is saved
 * so it can be restored on every refresh and on Deactivate. Focusing a region prefers the element
 * remembered by instance id and otherwise takes the first active one.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

internal sealed class DesktopNavigationModule : IDisposable
{
    /// <summary>
    /// MoveRegion wraps region values into the range 0 to RegionCount - 1 before casting them back,
    /// so only regions whose values fall in that range can be reached by cycling.
    /// </summary>
    private const int RegionCount = 5;
    /// <summary>
    /// Duration passed to the map camera's MoveTo when an off-screen rite is brought into view.
    /// </summary>
    private const float RiteCameraMoveSeconds = 0.5f;
    private readonly Action<string> _diagnostic;
    private GameController _controller;
    private Selectable _overview;
    private Selectable _previousRound;
    private Selectable _nextDay;
    /// <summary>
    /// Zero means no controller is bound; Activate compares it with the incoming controller's
    /// instance id.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// The four last-focused ids let each region return to the element left most recently; zero
    /// matches nothing, so focus falls back to the first candidate.
    /// </summary>
    private int _lastRiteId;
    private int _lastCardId;
    private int _lastPrestigeId;
    private int _lastCommandId;
    /// <summary>
    /// The list keeps command order, which fixes the left/right chain built by ConfigureNavigation;
    /// the dictionary indexes the same targets by control instance id for lookups from the current
    /// selection.
    /// </summary>
    private readonly List<DesktopCommandTarget> _commands = new();
    private readonly Dictionary<int, DesktopCommandTarget> _commandsById = new();
    private readonly List<PrestigeItemController> _prestigeItems = new();
    private readonly Dictionary<int, PrestigeItemController> _prestigeById = new();
    /// <summary>
    /// Navigation values captured before ConfigureNavigation overwrites them; RestoreNavigation
    /// writes them back and empties the list, so each refresh restores first and then saves afresh.
    /// </summary>
    private readonly List<NavigationRecord> _originalNavigation = new();

    internal DesktopNavigationModule(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    /// <summary>
    /// A different controller (by instance id) tears down all state first, including restored
    /// navigation and remembered ids; reactivating the same controller keeps the remembered ids and
    /// only rescans.
    /// </summary>
    internal void Activate(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        int controllerId = controller.GetInstanceID();
        if (_controllerId != controllerId)
        {
            Deactivate();
            _controller = controller;
            _controllerId = controllerId;
        }

        // Runs on every activation because command buttons and prestige items can appear,
        // disappear or change between activations.
        RefreshCommands();
    }

    /// <summary>
    /// Restores navigation before dropping references, because the saved records are the only way
    /// back to the game's own navigation settings.
    /// </summary>
    internal void Deactivate()
    {
        RestoreNavigation();
        _commands.Clear();
        _commandsById.Clear();
        _prestigeItems.Clear();
        _prestigeById.Clear();
        _controller = null;
        _overview = null;
        _previousRound = null;
        _nextDay = null;
        _controllerId = 0;
        _lastRiteId = 0;
        _lastCardId = 0;
        _lastPrestigeId = 0;
        _lastCommandId = 0;
    }

    public void Dispose()
    {
        Deactivate();
    }

    internal bool IsOverview(Selectable selectable)
    {
        return IsSameControl(selectable, _overview);
    }

    internal int OverviewId => _overview?.GetInstanceID() ?? 0;

    /// <summary>
    /// A selectable counts as a hand card only if it carries an active CardController whose
    /// transform lies under the controller's hand transform; cards elsewhere on screen return
    /// false.
    /// </summary>
    internal bool TryGetDesktopCard(Selectable selectable, out CardController card)
    {
        card = null;
        GameController controller = _controller;
        if (controller?.hand == null || selectable?.gameObject == null)
        {
            return false;
        }

        CardController candidate = selectable.gameObject.GetComponent<CardController>();
        if (!IsActive(candidate) || candidate.transform == null || !candidate.transform.IsChildOf(controller.hand))
        {
            return false;
        }

        card = candidate;
        return true;
    }

    /// <summary>
    /// Rebuilds the available-rite list on each call and matches by instance id, so the answer
    /// follows the player's current rites rather than a cache.
    /// </summary>
    internal bool IsDesktopRite(RiteController rite)
    {
        GameController controller = _controller;
        if (controller == null || !IsActive(rite))
        {
            return false;
        }

        List<RiteController> rites = GetAvailableRites(controller);
        int id = rite.GetInstanceID();
        for (int index = 0; index < rites.Count; index++)
        {
            if (rites[index].GetInstanceID() == id)
            {
                return true;
            }
        }
        return false;
    }

    internal bool TryGetCommand(Selectable selectable, out DesktopCommandTarget command)
    {
        command = null;
        return selectable != null && _commandsById.TryGetValue(selectable.GetInstanceID(), out command);
    }

    internal bool TryGetPrestige(Selectable selectable, out PrestigeItemController prestige)
    {
        prestige = null;
        return selectable != null && _prestigeById.TryGetValue(selectable.GetInstanceID(), out prestige);
    }

    internal void RememberRite(RiteController rite) => _lastRiteId = rite.GetInstanceID();
    internal void RememberCard(CardController card) => _lastCardId = card.GetInstanceID();
    internal void RememberPrestige(PrestigeItemController prestige) => _lastPrestigeId = prestige.GetInstanceID();
    internal void RememberCommand(Selectable command) => _lastCommandId = command.GetInstanceID();

    /// <summary>
    /// Refreshes first so the button reflects whichever next-day object (day or night) is active
    /// right now; true only when the chosen control has an active, interactable Button.
    /// </summary>
    internal bool TryGetRoundCommandButton(bool previous, out Button button)
    {
        RefreshCommands();
        Selectable selectable = previous ? _previousRound : _nextDay;
        button = selectable?.gameObject?.GetComponent<Button>();
        return IsActive(button) && button.IsInteractable();
    }

    /// <summary>
    /// Refocuses the hand after a card moves. Only cards in the player's current bag are
    /// candidates, or all active cards when no bag index is known. sourceIndex is clamped into
    /// range: with 3 candidates, 5 selects index 2 and -1 selects index 0. With no controller, no
    /// hand or no candidates, focus goes to the overview.
    /// </summary>
    internal bool FocusAfterHandCardMove(int sourceIndex)
    {
        GameController controller = _controller;
        Il2CppArrayBase<CardController> cards = controller?.hand?.GetComponentsInChildren<CardController>(false);
        if (controller == null || cards == null)
        {
            return TryFocusOverview();
        }

        List<CardController> bagCards = new();
        int? bagIndex = GameApplication.player?.BagIndex;
        for (int index = 0; index < cards.Length; index++)
        {
            CardController candidate = cards[index];
            if (!IsActive(candidate) || candidate.card == null)
            {
                continue;
            }
            if (!bagIndex.HasValue || candidate.card.bag == bagIndex.Value)
            {
                bagCards.Add(candidate);
            }
        }
        if (bagCards.Count == 0)
        {
            return TryFocusOverview();
        }

        CardController selected = bagCards[Math.Clamp(sourceIndex, 0, bagCards.Count - 1)];
        _lastCardId = selected.GetInstanceID();
        selected.Select();
        return true;
    }

    /// <summary>
    /// True means the move was handled. Up is consumed without moving focus, and Down is consumed
    /// even when no card could be focused. False is returned for rites not on this desktop and for
    /// any other direction.
    /// </summary>
    internal bool HandleRiteMove(RiteController rite, MoveDirection direction)
    {
        if (!IsDesktopRite(rite))
        {
            return false;
        }

        switch (direction)
        {
            case MoveDirection.Left:
                return MoveRiteHorizontally(rite, true);
            case MoveDirection.Right:
                return MoveRiteHorizontally(rite, false);
            case MoveDirection.Up:
                Log("DESKTOP_RITE_UP_IGNORED");
                return true;
            case MoveDirection.Down:
                Log(TryFocusCard() ? "DESKTOP_RITE_DOWN_TO_HAND" : "DESKTOP_RITE_DOWN_HAND_MISSING");
                return true;
            default:
                return false;
        }
    }

    internal bool HandlePrestigeMove(PrestigeItemController prestige, MoveDirection direction)
    {
        // A PrestigeItemController is passed where a Selectable is expected; items missing from
        // the cache from the last refresh are not handled.
        if (!TryGetPrestige(prestige, out _))
        {
            return false;
        }

        if (direction == MoveDirection.Left || direction == MoveDirection.Right)
        {
            return MovePrestigeHorizontally(prestige, direction == MoveDirection.Left);
        }
        // Up and Down both jump to the overview and count as handled whether or not the overview
        // could be selected.
        if (direction == MoveDirection.Up || direction == MoveDirection.Down)
        {
            bool focused = TryFocusOverview();
            Log(focused ? "DESKTOP_PRESTIGE_TO_OVERVIEW direction=" + direction : "DESKTOP_PRESTIGE_TO_OVERVIEW_FAILED direction=" + direction);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks are ordered: rite, overview, prestige, hand card, command; the first match wins.
    /// Fallback is returned when nothing is selected or nothing matches.
    /// </summary>
    internal DesktopRegion GetCurrentRegion(DesktopRegion fallback)
    {
        GameObject selected = GameApplication.input?.currentSelectionGameObject;
        if (selected == null)
        {
            return fallback;
        }
        RiteController rite = selected.GetComponent<RiteController>();
        if (rite != null && IsDesktopRite(rite))
        {
            return DesktopRegion.Rites;
        }
        Selectable selectable = selected.GetComponent<Selectable>();
        if (selectable == null)
        {
            return fallback;
        }
        if (IsOverview(selectable))
        {
            return DesktopRegion.Overview;
        }
        if (TryGetPrestige(selectable, out _))
        {
            return DesktopRegion.Status;
        }
        if (TryGetDesktopCard(selectable, out _))
        {
            return DesktopRegion.Hand;
        }
        if (TryGetCommand(selectable, out _))
        {
            return DesktopRegion.Commands;
        }
        return fallback;
    }

    /// <summary>
    /// Tries up to RegionCount neighbours in the given direction; the last step lands on current
    /// itself, so the current region is retried once before giving up with null. beforeFocus runs
    /// for every candidate tried, including ones that then fail to focus.
    /// </summary>
    internal DesktopRegion? MoveRegion(DesktopRegion current, bool reverse, Action<DesktopRegion> beforeFocus)
    {
        ArgumentNullException.ThrowIfNull(beforeFocus);
        int direction = reverse ? -1 : 1;
        for (int step = 1; step <= RegionCount; step++)
        {
            // Adding RegionCount keeps the value non-negative when reversing: from 1 backwards,
            // step 1 gives (1 - 1 + 5) % 5 = 0 and step 2 gives (1 - 2 + 5) % 5 = 4.
            DesktopRegion candidate = (DesktopRegion)(((int)current + (direction * step) + RegionCount) % RegionCount);
            beforeFocus(candidate);
            if (TryFocus(candidate))
            {
                return candidate;
            }
        }
        return null;
    }

    private bool TryFocus(DesktopRegion region)
    {
        return region switch
        {
            DesktopRegion.Overview => TryFocusOverview(),
            DesktopRegion.Status => TryFocusPrestige(),
            DesktopRegion.Rites => TryFocusRite(),
            DesktopRegion.Hand => TryFocusCard(),
            DesktopRegion.Commands => TryFocusCommand(),
            _ => false,
        };
    }

    private bool TryFocusOverview()
    {
        return TrySelect(_overview);
    }

    /// <summary>
    /// Refreshes first, so the prestige cache matches the screen, then prefers the remembered item
    /// and otherwise takes the first active one.
    /// </summary>
    private bool TryFocusPrestige()
    {
        RefreshCommands();
        PrestigeItemController fallback = null;
        for (int index = 0; index < _prestigeItems.Count; index++)
        {
            PrestigeItemController candidate = _prestigeItems[index];
            if (!IsActive(candidate))
            {
                continue;
            }
            fallback ??= candidate;
            if (candidate.GetInstanceID() == _lastPrestigeId)
            {
                candidate.Select();
                return true;
            }
        }
        if (fallback == null)
        {
            return false;
        }
        fallback.Select();
        return true;
    }

    /// <summary>
    /// Picks the remembered rite when it is still available, else the first rite in the player's
    /// list order.
    /// </summary>
    private bool TryFocusRite()
    {
        GameController controller = _controller;
        if (controller == null)
        {
            return false;
        }
        List<RiteController> rites = GetAvailableRites(controller);
        if (rites.Count == 0)
        {
            return false;
        }
        for (int index = 0; index < rites.Count; index++)
        {
            RiteController candidate = rites[index];
            if (candidate.GetInstanceID() == _lastRiteId)
            {
                return TryFocusRite(candidate);
            }
        }
        return TryFocusRite(rites[0]);
    }

    /// <summary>
    /// Unlike FocusAfterHandCardMove, this does not filter by bag; without a remembered active card
    /// it defers to the controller's SelectFirstCard.
    /// </summary>
    private bool TryFocusCard()
    {
        GameController controller = _controller;
        Il2CppArrayBase<CardController> cards = controller?.hand?.GetComponentsInChildren<CardController>(false);
        if (controller == null || cards == null || cards.Length == 0)
        {
            return false;
        }
        for (int index = 0; index < cards.Length; index++)
        {
            CardController candidate = cards[index];
            if (!IsActive(candidate) || candidate.GetInstanceID() != _lastCardId)
            {
                continue;
            }
            candidate.Select();
            return true;
        }
        return controller.SelectFirstCard();
    }

    /// <summary>
    /// Steps through the available rites with wrap-around. A lone rite maps onto itself; the camera
    /// is still centred on it and the move is reported as handled. False only when there is no
    /// controller, no available rite, or the current rite is not among them.
    /// </summary>
    private bool MoveRiteHorizontally(RiteController current, bool reverse)
    {
        GameController controller = _controller;
        if (controller == null)
        {
            return false;
        }
        List<RiteController> rites = GetAvailableRites(controller);
        if (rites.Count == 0)
        {
            return false;
        }

        int currentIndex = -1;
        int currentId = current.GetInstanceID();
        for (int index = 0; index < rites.Count; index++)
        {
            if (rites[index].GetInstanceID() == currentId)
            {
                currentIndex = index;
            }
        }
        if (currentIndex < 0)
        {
            return false;
        }

        int direction = reverse ? -1 : 1;
        // With 3 rites and the current one at index 0, moving left gives (0 - 1 + 3) % 3 = 2, the
        // last rite.
        int nextIndex = (currentIndex + direction + rites.Count) % rites.Count;
        RiteController candidate = rites[nextIndex];
        if (candidate.GetInstanceID() == currentId)
        {
            CenterRiteIfOutsideView(candidate);
            Log("DESKTOP_RITE_HORIZONTAL_NO_ALTERNATE");
            return true;
        }
        bool focused = TryFocusRite(candidate);
        Log(focused ? "DESKTOP_RITE_HORIZONTAL_MOVED direction=" + (reverse ? "Left" : "Right") + " count=" + rites.Count : "DESKTOP_RITE_HORIZONTAL_MOVE_FAILED");
        return true;
    }

    /// <summary>
    /// Centres the camera before selecting, and selects through the game's input manager rather
    /// than Selectable.Select.
    /// </summary>
    private bool TryFocusRite(RiteController rite)
    {
        CenterRiteIfOutsideView(rite);
        return TrySelect(rite.gameObject);
    }

    /// <summary>
    /// Does nothing when the rite is already in the map's visible-rite list; otherwise moves the
    /// camera to the rite's position at the camera's current distance.
    /// </summary>
    private void CenterRiteIfOutsideView(RiteController rite)
    {
        MapController map = _controller?.mapController;
        Il2CppSystem.Collections.Generic.List<RiteController> visibleRites = map?.GetViewRites(null);
        if (map == null || visibleRites == null)
        {
            return;
        }

        int riteId = rite.GetInstanceID();
        for (int index = 0; index < visibleRites.Count; index++)
        {
            RiteController candidate = visibleRites[index];
            if (candidate != null && candidate.GetInstanceID() == riteId)
            {
                return;
            }
        }

        DesktopCameraController camera = map.cameraController;
        if (camera == null || rite.transform == null)
        {
            Log("DESKTOP_RITE_CAMERA_MOVE_FAILED");
            return;
        }
        camera.MoveTo(rite.transform.position, camera.distance, RiteCameraMoveSeconds);
        Log("DESKTOP_RITE_CAMERA_MOVED");
    }

    /// <summary>
    /// Keeps the player's rite order, taking only rites with an active RiteController that belongs
    /// to the given controller (compared by instance id). Returns an empty list when the player or
    /// the player's rites are absent.
    /// </summary>
    internal static List<RiteController> GetAvailableRites(GameController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        List<RiteController> rites = new();
        Il2CppSystem.Collections.Generic.List<global::Rite> playerRites = GameApplication.player?.rites;
        if (playerRites == null)
        {
            return rites;
        }
        int controllerId = controller.GetInstanceID();
        for (int index = 0; index < playerRites.Count; index++)
        {
            RiteController candidate = playerRites[index]?.gameObject?.GetComponent<RiteController>();
            if (IsActive(candidate) && candidate.controller != null && candidate.controller.GetInstanceID() == controllerId)
            {
                rites.Add(candidate);
            }
        }
        return rites;
    }

    /// <summary>
    /// Uses the cached prestige list without refreshing, so an item added since the last refresh is
    /// not found and the method returns false.
    /// </summary>
    private bool MovePrestigeHorizontally(PrestigeItemController current, bool reverse)
    {
        int currentIndex = -1;
        int currentId = current.GetInstanceID();
        for (int index = 0; index < _prestigeItems.Count; index++)
        {
            if (_prestigeItems[index].GetInstanceID() == currentId)
            {
                currentIndex = index;
                break;
            }
        }
        if (currentIndex < 0 || _prestigeItems.Count == 0)
        {
            return false;
        }
        int direction = reverse ? -1 : 1;
        int nextIndex = (currentIndex + direction + _prestigeItems.Count) % _prestigeItems.Count;
        PrestigeItemController candidate = _prestigeItems[nextIndex];
        if (candidate.GetInstanceID() == currentId)
        {
            Log("DESKTOP_PRESTIGE_HORIZONTAL_NO_ALTERNATE");
            return true;
        }
        bool focused = TrySelect(candidate);
        Log(focused ? "DESKTOP_PRESTIGE_HORIZONTAL_MOVED direction=" + (reverse ? "Left" : "Right") + " count=" + _prestigeItems.Count : "DESKTOP_PRESTIGE_HORIZONTAL_MOVE_FAILED");
        return true;
    }

    /// <summary>
    /// Same pattern as TryFocusPrestige: refresh, prefer the remembered control, else the first
    /// active command in list order.
    /// </summary>
    private bool TryFocusCommand()
    {
        RefreshCommands();
        DesktopCommandTarget fallback = null;
        for (int index = 0; index < _commands.Count; index++)
        {
            DesktopCommandTarget candidate = _commands[index];
            if (!IsActive(candidate.Control))
            {
                continue;
            }
            fallback ??= candidate;
            if (candidate.Control.GetInstanceID() == _lastCommandId)
            {
                candidate.Control.Select();
                return true;
            }
        }
        if (fallback == null)
        {
            return false;
        }
        fallback.Control.Select();
        return true;
    }

    private bool TrySelect(Selectable selectable)
    {
        if (selectable == null || !IsActive(selectable))
        {
            return false;
        }
        selectable.Select();
        return true;
    }

    /// <summary>
    /// Routes selection through the game's input manager; false if the object is missing or
    /// inactive, or if no input manager exists.
    /// </summary>
    private static bool TrySelect(GameObject gameObject)
    {
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            return false;
        }
        InputManagerNew input = GameApplication.input;
        if (input == null)
        {
            return false;
        }
        input.SetSelectionGameObject(gameObject);
        return true;
    }

    /// <summary>
    /// Rebuilds every cache from scratch. Navigation is restored before the lists are cleared,
    /// because the saved records are tied to the previous rewiring. The order of AddCommand calls
    /// sets the left/right order of the command loop. Most commands first look for a button whose
    /// persistent listener calls a named method on a given component type, then fall back to a
    /// controller field.
    /// </summary>
    private void RefreshCommands()
    {
        GameController controller = _controller;
        if (controller == null)
        {
            return;
        }

        RestoreNavigation();
        _commands.Clear();
        _commandsById.Clear();
        _prestigeItems.Clear();
        _prestigeById.Clear();
        _previousRound = null;
        _nextDay = null;
        // The overview is whatever active selectable sits on or under the controller's first-focus
        // object.
        _overview = ResolveSelectable(controller.firstFocusGameObject);
        CollectPrestige(controller.prestigeContainer);
        Transform root = controller.transform;

        AddCommand(FindPersistentButton<GameController>(root, "ShowStory") ?? ResolveSelectable(controller.StoryEntry), "desktop.command.story");
        AddCommand(FindPersistentButton<GameController>(root, "ShowSudanBox") ?? ResolveSelectable(controller.SudanBox), "desktop.command.sudan_box");
        Selectable notes = ResolveSelectable(controller.noteListController?.ShowBtn);
        notes ??= FindPersistentButton<NoteListController>(root, "Unfold");
        notes ??= FindPersistentButton<NoteListController>(root, "Show");
        AddCommand(notes, "desktop.command.notes");
        AddCommand(FindPersistentButton<HandBagPanelController>(root, "Show") ?? ResolveSelectable(controller.CardBagPanel), "desktop.command.bag");
        _previousRound = FindPersistentButton<GameController>(root, "OnPrevRound") ?? ResolveSelectable(controller.prev_ui?.gameObject);
        AddCommand(_previousRound, "desktop.command.previous_round");
        // Unlike the other commands, the active day or night object is tried before the listener
        // search.
        _nextDay = ResolveFirst(controller.NextDay_Day, controller.NextDay_Night) ?? FindPersistentButton<GameController>(root, "OnNextRound");
        AddCommand(_nextDay, "desktop.command.next_day");
        AddCommand(FindPersistentButton<HelpPanelController>(root, "OnShow") ?? ResolveSelectable(controller.HelpBtn), "desktop.command.help");
        AddCommand(FindPersistentButton<GameController>(root, "ShowMenu"), "desktop.command.menu");
        ConfigureNavigation();
        Log("DESKTOP_COMMANDS_READY count=" + _commands.Count);
    }

    /// <summary>
    /// A missing control is skipped with a log. A control already registered under another key
    /// keeps its first key, so one button never appears twice in the loop.
    /// </summary>
    private void AddCommand(Selectable control, string localizationKey)
    {
        if (control == null)
        {
            Log("DESKTOP_COMMAND_MISSING key=" + localizationKey);
            return;
        }
        int id = control.GetInstanceID();
        if (_commandsById.ContainsKey(id))
        {
            Log("DESKTOP_COMMAND_DUPLICATE key=" + localizationKey);
            return;
        }
        DesktopCommandTarget target = new(control, localizationKey);
        _commands.Add(target);
        _commandsById.Add(id, target);
    }

    /// <summary>
    /// Skips all rewiring when the overview is missing or inactive, leaving the game's own
    /// navigation. Commands form a ring through the overview. With commands A, B, C: overview Right
    /// goes to A, A Left goes to overview, C Right goes to overview, and overview Left goes to C.
    /// Every command's Up and Down lead to the overview. Prestige items ring among themselves, a
    /// lone item pointing to itself, with Up and Down to the overview. The overview's own Up and
    /// Down are left as they were.
    /// </summary>
    private void ConfigureNavigation()
    {
        Selectable overview = _overview;
        if (overview == null || !IsActive(overview))
        {
            return;
        }

        SaveNavigation(overview);
        for (int index = 0; index < _commands.Count; index++)
        {
            SaveNavigation(_commands[index].Control);
        }
        for (int index = 0; index < _prestigeItems.Count; index++)
        {
            SaveNavigation(_prestigeItems[index]);
        }

        // With no commands the overview's navigation is saved but left unchanged.
        if (_commands.Count > 0)
        {
            var overviewNavigation = overview.navigation;
            overviewNavigation.mode = Navigation.Mode.Explicit;
            overviewNavigation.selectOnLeft = _commands[^1].Control;
            overviewNavigation.selectOnRight = _commands[0].Control;
            overview.navigation = overviewNavigation;
        }
        for (int index = 0; index < _commands.Count; index++)
        {
            Selectable control = _commands[index].Control;
            var navigation = control.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = index == 0 ? overview : _commands[index - 1].Control;
            navigation.selectOnRight = index == _commands.Count - 1 ? overview : _commands[index + 1].Control;
            navigation.selectOnUp = overview;
            navigation.selectOnDown = overview;
            control.navigation = navigation;
        }
        for (int index = 0; index < _prestigeItems.Count; index++)
        {
            PrestigeItemController control = _prestigeItems[index];
            var navigation = control.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = index == 0 ? _prestigeItems[^1] : _prestigeItems[index - 1];
            navigation.selectOnRight = index == _prestigeItems.Count - 1 ? _prestigeItems[0] : _prestigeItems[index + 1];
            navigation.selectOnUp = overview;
            navigation.selectOnDown = overview;
            control.navigation = navigation;
        }
    }

    /// <summary>
    /// Collects only active items from an active root, in hierarchy order, skipping duplicate
    /// instance ids.
    /// </summary>
    private void CollectPrestige(Transform root)
    {
        if (root == null || !root.gameObject.activeInHierarchy)
        {
            return;
        }
        Il2CppArrayBase<PrestigeItemController> controllers = root.GetComponentsInChildren<PrestigeItemController>(false);
        for (int index = 0; index < controllers.Length; index++)
        {
            PrestigeItemController candidate = controllers[index];
            if (!IsActive(candidate))
            {
                continue;
            }
            int id = candidate.GetInstanceID();
            if (!_prestigeById.ContainsKey(id))
            {
                _prestigeItems.Add(candidate);
                _prestigeById.Add(id, candidate);
            }
        }
        Log("DESKTOP_PRESTIGE_READY count=" + _prestigeItems.Count);
    }

    /// <summary>
    /// Navigation is a struct, so the record holds a copy taken before any change.
    /// </summary>
    private void SaveNavigation(Selectable control)
    {
        _originalNavigation.Add(new NavigationRecord(control, control.navigation));
    }

    /// <summary>
    /// Each restore is wrapped separately so one failing control does not stop the rest; the list
    /// is cleared even when some restores fail.
    /// </summary>
    private void RestoreNavigation()
    {
        for (int index = 0; index < _originalNavigation.Count; index++)
        {
            NavigationRecord record = _originalNavigation[index];
            try
            {
                if (record.Control != null)
                {
                    record.Control.navigation = record.Navigation;
                }
            }
            catch
            {
            }
        }
        _originalNavigation.Clear();
    }

    /// <summary>
    /// Returns the first argument that resolves to an active selectable, so argument order sets
    /// priority.
    /// </summary>
    private static Selectable ResolveFirst(params GameObject[] roots)
    {
        for (int index = 0; index < roots.Length; index++)
        {
            Selectable selectable = ResolveSelectable(roots[index]);
            if (IsActive(selectable))
            {
                return selectable;
            }
        }
        return null;
    }

    /// <summary>
    /// Prefers an active selectable on the root itself, then the first active one among its active
    /// descendants; an inactive root yields null.
    /// </summary>
    private static Selectable ResolveSelectable(GameObject root)
    {
        if (root == null || !root.activeInHierarchy)
        {
            return null;
        }
        Selectable rootSelectable = root.GetComponent<Selectable>();
        if (IsActive(rootSelectable))
        {
            return rootSelectable;
        }
        Il2CppArrayBase<Selectable> descendants = root.GetComponentsInChildren<Selectable>(false);
        for (int index = 0; index < descendants.Length; index++)
        {
            if (IsActive(descendants[index]))
            {
                return descendants[index];
            }
        }
        return null;
    }

    /// <summary>
    /// Searches active buttons under root in hierarchy order and returns the first whose
    /// inspector-assigned onClick entry calls methodName on a target whose Il2Cpp type name equals
    /// TTarget's simple name. Listeners added at runtime are not persistent and are not seen here.
    /// Names are compared ordinally and without namespaces.
    /// </summary>
    private static Button FindPersistentButton<TTarget>(Transform root, string methodName) where TTarget : Component
    {
        if (root == null || string.IsNullOrWhiteSpace(methodName))
        {
            return null;
        }
        Il2CppArrayBase<Button> buttons = root.GetComponentsInChildren<Button>(false);
        for (int index = 0; index < buttons.Length; index++)
        {
            Button button = buttons[index];
            if (!IsActive(button))
            {
                continue;
            }
            Button.ButtonClickedEvent click = button.onClick;
            int count = click?.GetPersistentEventCount() ?? 0;
            for (int listener = 0; listener < count; listener++)
            {
                UnityEngine.Object target = click.GetPersistentTarget(listener);
                if (target != null
                    && string.Equals(click.GetPersistentMethodName(listener), methodName, StringComparison.Ordinal)
                    && string.Equals(target.GetIl2CppType().Name, typeof(TTarget).Name, StringComparison.Ordinal))
                {
                    return button;
                }
            }
        }
        return null;
    }

    private static bool IsSameControl(Selectable left, Selectable right)
    {
        return left != null && right != null && left.GetInstanceID() == right.GetInstanceID();
    }

    /// <summary>
    /// True only for a component whose object is active in the hierarchy and which is an enabled
    /// Behaviour; null and components that are not Behaviours return false.
    /// </summary>
    private static bool IsActive(Component component)
    {
        return component is { gameObject.activeInHierarchy: true } and Behaviour { enabled: true };
    }

    /// <summary>
    /// Exceptions from the diagnostic callback are swallowed so logging can never break navigation.
    /// </summary>
    private void Log(string message)
    {
        try { _diagnostic(message); } catch { }
    }

    /// <summary>
    /// Pairs a control with the navigation value it had before rewiring.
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
