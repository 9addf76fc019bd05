/*
 * Lets a screen-reader user manage a card's equipment slots from the card info panel. A manage
 * request from the input helper enters slot mode, up and down moves cycle through the active
 * slots, and toggling a slot either unequips it or hands focus to the game's own card list in
 * candidate mode. Begin/End pairs wrap the game's actions: Begin records the slot's type, its
 * position among slots of that type and the current slot instance IDs, and End checks the owner
 * card's equipment of that type, speaks the result and puts focus back on the remembered slot. All
 * state belongs to one controller tracked by instance ID, so Activate must come before any handler
 * acts, and Deactivate or Dispose resets it.
 */
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

public sealed class CardEquipmentAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Instance IDs of the slots present just before an equip or unequip; a slot whose ID is
    /// missing afterwards counts as rebuilt by that action. Cleared once focus is restored and on
    /// every reset.
    /// </summary>
    private readonly HashSet<int> _slotIdsBeforeAction = new();
    private readonly CardEquipmentTextReader _textReader;
    private readonly CardEquipmentInput _input;
    private CardInfoNewController? _controller;
    /// <summary>
    /// Instance ID of the tracked controller; 0 means none is tracked, and every controller check
    /// compares against this value.
    /// </summary>
    private int _controllerId;
    private EquipmentMode _mode = EquipmentMode.Inactive;
    /// <summary>
    /// Position of the remembered slot among active slots whose EquipType equals _slotType, so the
    /// slot can be found again after the slot objects are replaced.
    /// </summary>
    private int _slotOrdinal;
    /// <summary>
    /// ID of a slot whose next selection event must stay silent because the caller has already
    /// spoken for it.
    /// </summary>
    private int _selectionToSuppressId;
    /// <summary>
    /// With _lastAnnouncement, the last spoken focus pair, used by SpeakSelection to skip exact
    /// repeats.
    /// </summary>
    private int _lastSelectionId;
    /// <summary>
    /// Toggle state captured by BeginToggle and read by EndToggle after the game has acted.
    /// </summary>
    private bool _togglePending;
    private bool _toggleWasEquipped;
    private int _toggleEquipmentUid;
    private bool _submitPending;
    private int _candidateUid;
    private string _slotType = string.Empty;
    private string _lastAnnouncement = string.Empty;
    private string _toggleEquipmentName = string.Empty;
    private string _candidateName = string.Empty;
    /// <summary>
    /// Set when a gamepad cancel in candidate mode is left to the game, so EndGamepadCancel can
    /// announce the cancel and restore slot focus.
    /// </summary>
    private bool _nativeCancelPending;
    private bool _disposed;

    /// <summary>
    /// Throws ArgumentNullException for any null dependency. The ManageRequested subscription made
    /// here is removed in Dispose.
    /// </summary>
    public CardEquipmentAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new CardEquipmentTextReader(localization
            ?? throw new ArgumentNullException(nameof(localization)));
        _input = new CardEquipmentInput(diagnostic);
        _input.ManageRequested += OnManageRequested;
    }

    /// <summary>
    /// Ignored after disposal or when the panel is not active in the hierarchy.
    /// </summary>
    internal void Activate(CardInfoNewController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return;
        }

        // Re-fetches the component from its game object and tracks only that live component.
        var confirmedController = controller.gameObject.GetComponent<CardInfoNewController>();
        if (confirmedController?.gameObject == null)
        {
            return;
        }

        // Deactivating first disables input and clears all mode state left from any previously
        // tracked controller.
        Deactivate();
        _controller = confirmedController;
        _controllerId = confirmedController.GetInstanceID();
        _input.Enable();
        Log($"CARD_EQUIPMENT_MODULE_ACTIVE controller={_controllerId}");
    }

    /// <summary>
    /// With an argument, acts only when that controller is the tracked one or none is tracked; with
    /// controller A tracked, Deactivate(B) changes nothing. Without an argument it always resets.
    /// </summary>
    internal void Deactivate(CardInfoNewController? controller = null)
    {
        if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        if (_controllerId != 0)
        {
            Log($"CARD_EQUIPMENT_MODULE_INACTIVE controller={_controllerId}");
        }

        _input.Disable();
        _controller = null;
        _controllerId = 0;
        ResetMode();
    }

    /// <summary>
    /// True only while a mode is active on the tracked controller and that panel is on top of the
    /// control stack.
    /// </summary>
    internal bool UsesNativeNavigation(CardInfoNewController controller)
    {
        return !_disposed && _mode != EquipmentMode.Inactive && controller != null
            && controller.GetInstanceID() == _controllerId && IsTopmost();
    }

    /// <summary>
    /// Returns true when the move was handled here. Acts only in slot mode, on the current
    /// selection, for a slot inside the tracked container.
    /// </summary>
    internal bool HandleMove(
        CardInfoNewController controller,
        Selectable selectable,
        UnityEngine.EventSystems.AxisEventData eventData)
    {
        try
        {
            if (_mode != EquipmentMode.Slots || !IsCurrentController(controller) || !IsTopmost()
                || selectable?.gameObject == null || eventData == null)
            {
                return false;
            }

            var currentSlot = selectable.gameObject.GetComponent<CardEquipSlotController>();
            if (!IsCurrentSlot(currentSlot) || !IsCurrentSelection(selectable)) return false;
            // Left and right are consumed without moving, so focus cannot leave the slot column
            // sideways.
            if (eventData.moveDir == UnityEngine.EventSystems.MoveDirection.Left
                || eventData.moveDir == UnityEngine.EventSystems.MoveDirection.Right)
            {
                eventData.Use();
                Log("CARD_EQUIPMENT_HORIZONTAL_NAVIGATION_IGNORED");
                return true;
            }

            if (eventData.moveDir != UnityEngine.EventSystems.MoveDirection.Up
                && eventData.moveDir != UnityEngine.EventSystems.MoveDirection.Down)
            {
                return false;
            }

            var slots = GetActiveSlots();
            if (slots.Length == 0) return false;
            // A slot missing from the active list falls back to the remembered type and ordinal.
            var current = FindSlotIndex(slots, currentSlot!);
            if (current < 0)
            {
                var remembered = FindRememberedSlot();
                current = remembered == null ? -1 : FindSlotIndex(slots, remembered);
            }

            // Wraps around: with 3 slots, Down from index 2 gives (2+1+3)%3 = 0 and Up from 0
            // gives (0-1+3)%3 = 2. With no known index, Down picks the first slot and Up the last.
            var direction = eventData.moveDir == UnityEngine.EventSystems.MoveDirection.Down ? 1 : -1;
            var next = current < 0
                ? (direction > 0 ? 0 : slots.Length - 1)
                : (current + direction + slots.Length) % slots.Length;
            var target = slots[next];
            if (target?.gameObject == null) return false;
            // Remembered before selecting, so the slot type and ordinal follow the new focus.
            RememberSlot(target);
            SetSelection(target.gameObject);
            eventData.Use();
            Log($"CARD_EQUIPMENT_VERTICAL_NAVIGATION direction={eventData.moveDir} slot={_slotType}");
            return true;
        }
        catch (Exception exception)
        {
            Log($"CARD_EQUIPMENT_MOVE_FAILED:{exception.GetType().Name}");
            return false;
        }
    }

    /// <summary>
    /// In slot mode speaks the focused slot. In candidate mode speaks a focused card outside the
    /// card info panel and records it as the candidate.
    /// </summary>
    internal void HandleSelection(Selectable selectable)
    {
        try
        {
            if (_mode == EquipmentMode.Inactive || selectable?.gameObject == null
                || !IsTopmost() || !IsCurrentSelection(selectable))
            {
                return;
            }

            if (_mode == EquipmentMode.Slots)
            {
                var slot = selectable.gameObject.GetComponent<CardEquipSlotController>();
                if (!IsCurrentSlot(slot)) return;
                RememberSlot(slot!);
                // The suppression ID is consumed on its first match, so later selections of the
                // same slot are spoken again.
                if (_selectionToSuppressId == slot!.GetInstanceID())
                {
                    _selectionToSuppressId = 0;
                    return;
                }

                SpeakSelection(
                    slot.GetInstanceID(),
                    _textReader.ReadSlot(_controller!, slot),
                    "CARD_EQUIPMENT_SLOT_SPEECH");
                return;
            }

            var card = selectable.gameObject.GetComponent<CardController>();
            // Cards under the panel's own transform are not candidates.
            if (card?.card == null || IsWithinCardInfo(card.gameObject)) return;
            _candidateUid = card.card.uid;
            _candidateName = _textReader.ReadCardName(card.card);
            SpeakSelection(
                card.GetInstanceID(),
                _textReader.ReadCandidate(card),
                "CARD_EQUIPMENT_CANDIDATE_SPEECH");
        }
        catch (Exception exception)
        {
            Log($"CARD_EQUIPMENT_SELECTION_FAILED:{exception.GetType().Name}");
        }
    }

    /// <summary>
    /// Runs before the game toggles a slot. Pending is cleared first, so a rejected call leaves
    /// EndToggle inert.
    /// </summary>
    internal void BeginToggle(CardInfoNewController controller, CardEquipSlotController slot)
    {
        try
        {
            _togglePending = false;
            if (_mode != EquipmentMode.Slots || !IsCurrentController(controller) || !IsCurrentSlot(slot))
            {
                return;
            }

            var confirmedSlot = slot.gameObject.GetComponent<CardEquipSlotController>();
            if (confirmedSlot == null) return;
            RememberSlot(confirmedSlot);
            CaptureSlotGeneration();
            _toggleWasEquipped = confirmedSlot.Equiped;
            // Equipment of the slot's type on the owner card before the toggle; EndToggle uses its
            // name for the unequip message.
            var equipment = FindCurrentEquipment();
            _toggleEquipmentUid = equipment?.uid ?? 0;
            _toggleEquipmentName = equipment == null ? string.Empty : _textReader.ReadCardName(equipment);
            _togglePending = true;
            Log($"CARD_EQUIPMENT_TOGGLE_BEGIN equipped={_toggleWasEquipped} slot={_slotType}");
        }
        catch (Exception exception)
        {
            Log($"CARD_EQUIPMENT_TOGGLE_BEGIN_FAILED:{exception.GetType().Name}");
        }
    }

    /// <summary>
    /// An equipped slot counts as unequipped when the owner has no equipment of that type
    /// afterwards. Otherwise the game should have moved focus to a candidate card, and candidate
    /// mode starts only if such a card outside the panel is focused.
    /// </summary>
    internal void EndToggle(CardInfoNewController controller, CardEquipSlotController? slot)
    {
        if (!_togglePending || !IsCurrentController(controller))
        {
            return;
        }

        try
        {
            if (_toggleWasEquipped)
            {
                var confirmed = FindCurrentEquipment() == null;
                RestoreSlotAndSpeak(confirmed
                    ? _textReader.ReadUnequipped(_toggleEquipmentName)
                    : _textReader.ReadFailed());
                Log(confirmed
                    ? $"CARD_EQUIPMENT_UNEQUIP_OK uid={_toggleEquipmentUid}"
                    : $"CARD_EQUIPMENT_UNEQUIP_UNCHANGED uid={_toggleEquipmentUid}");
                return;
            }

            var selection = CurrentSelection()?.GetComponent<CardController>();
            if (selection?.card == null || IsWithinCardInfo(selection.gameObject))
            {
                // No usable candidate: the result is spoken and focus goes back to the remembered
                // slot.
                RestoreSlotAndSpeak(_textReader.ReadNoCandidates());
                Log($"CARD_EQUIPMENT_CANDIDATE_NONE slot={_slotType}");
                return;
            }

            _mode = EquipmentMode.Candidates;
            // Cleared so the first candidate is spoken even if its ID and text match an earlier
            // announcement.
            ResetFocusSpeech();
            _candidateUid = selection.card.uid;
            _candidateName = _textReader.ReadCardName(selection.card);
            SpeakSelection(
                selection.GetInstanceID(),
                _textReader.ReadCandidate(selection),
                "CARD_EQUIPMENT_CANDIDATE_SPEECH");
            Log($"CARD_EQUIPMENT_CANDIDATE_MODE uid={_candidateUid}");
        }
        catch (Exception exception)
        {
            Log($"CARD_EQUIPMENT_TOGGLE_END_FAILED:{exception.GetType().Name}");
            RestoreSlotAndSpeak(_textReader.ReadFailed());
        }
        finally
        {
            // Runs on every exit from the try block, including its early returns, but not when the
            // guard above returns.
            _togglePending = false;
        }
    }

    /// <summary>
    /// Runs before the game equips a card. It records the candidate and the current slot IDs so the
    /// slot can be found again if the game rebuilds it.
    /// </summary>
    internal void BeginCardSubmit(CardInfoNewController controller, CardController? card)
    {
        _submitPending = false;
        if (_mode != EquipmentMode.Candidates || !IsCurrentController(controller) || card?.card == null)
        {
            return;
        }

        _candidateUid = card.card.uid;
        _candidateName = _textReader.ReadCardName(card.card);
        CaptureSlotGeneration();
        _submitPending = true;
        Log($"CARD_EQUIPMENT_SUBMIT_BEGIN uid={_candidateUid}");
    }

    internal void EndCardSubmit(CardInfoNewController controller)
    {
        if (!_submitPending || !IsCurrentController(controller))
        {
            return;
        }

        try
        {
            // Success is judged only by whether the owner now has any equipment of the remembered
            // slot type, not by matching the candidate's uid.
            var equipped = FindCurrentEquipment();
            var confirmed = equipped != null;
            RestoreSlotAndSpeak(equipped != null
                ? _textReader.ReadEquipped(equipped)
                : _textReader.ReadFailed());
            Log(confirmed
                ? $"CARD_EQUIPMENT_EQUIP_OK candidateUid={_candidateUid} equipmentUid={equipped!.uid}"
                : $"CARD_EQUIPMENT_EQUIP_UNCHANGED uid={_candidateUid}");
        }
        catch (Exception exception)
        {
            Log($"CARD_EQUIPMENT_SUBMIT_END_FAILED:{exception.GetType().Name}");
            RestoreSlotAndSpeak(_textReader.ReadFailed());
        }
        finally
        {
            _submitPending = false;
        }
    }

    /// <summary>
    /// Returns true only when the cancel was used to leave slot mode.
    /// </summary>
    internal bool HandlePanelCancel(PanelBase panel)
    {
        try
        {
            if (_mode != EquipmentMode.Slots || panel?.gameObject == null) return false;
            var controller = panel.gameObject.GetComponent<CardInfoNewController>();
            if (!IsCurrentController(controller)) return false;
            ExitSlotMode();
            return true;
        }
        catch (Exception exception)
        {
            Log($"CARD_EQUIPMENT_PANEL_CANCEL_FAILED:{exception.GetType().Name}");
            return false;
        }
    }

    /// <summary>
    /// In slot mode leaves the mode and returns true. In candidate mode returns false so the game
    /// handles the cancel, and marks it pending for EndGamepadCancel.
    /// </summary>
    internal bool BeginGamepadCancel(CardInfoNewController controller)
    {
        _nativeCancelPending = false;
        if (!IsCurrentController(controller) || _mode == EquipmentMode.Inactive) return false;
        if (_mode == EquipmentMode.Slots)
        {
            ExitSlotMode();
            return true;
        }

        _nativeCancelPending = true;
        return false;
    }

    internal void EndGamepadCancel(CardInfoNewController controller)
    {
        if (!_nativeCancelPending || !IsCurrentController(controller)) return;
        _nativeCancelPending = false;
        // The announcement and focus restore happen only while the panel is still shown.
        if (controller.gameObject.activeInHierarchy)
        {
            RestoreSlotAndSpeak(_textReader.ReadCanceled());
            Log("CARD_EQUIPMENT_CANDIDATE_CANCELED");
        }
    }

    /// <summary>
    /// Idempotent; the disposed flag is set last, after input is disabled and unsubscribed.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        Deactivate();
        _input.ManageRequested -= OnManageRequested;
        _input.Dispose();
        _disposed = true;
    }

    /// <summary>
    /// When a mode is already active, repeats the current focus instead of re-entering.
    /// </summary>
    private void OnManageRequested()
    {
        try
        {
            var controller = _controller;
            if (controller?.gameObject == null || !IsTopmost()) return;
            if (_mode != EquipmentMode.Inactive)
            {
                SpeakCurrent();
                return;
            }

            var slots = GetActiveSlots();
            // Slots are offered only for a hand card that is not locked in a rite and has at least
            // one interactable slot.
            var available = controller.Card != null
                && CardExtensions.IsHandCard(controller.Card)
                && !controller.IsLockInRite;
            var first = FindFirstInteractable(slots);
            if (!available || first == null)
            {
                Speak(_textReader.ReadUnavailable(controller.IsLockInRite), "CARD_EQUIPMENT_UNAVAILABLE");
                return;
            }

            _mode = EquipmentMode.Slots;
            RememberSlot(first);
            ResetFocusSpeech();
            // Set before selecting, so the entry announcement, which names the slot count and
            // first slot, is not followed by a second announcement of the same slot.
            _selectionToSuppressId = first.GetInstanceID();
            SetSelection(first.gameObject);
            SpeakSelection(
                first.GetInstanceID(),
                _textReader.ReadModeEntered(slots.Length, controller, first),
                "CARD_EQUIPMENT_MODE_ENTERED");
            Log($"CARD_EQUIPMENT_MODE_ACTIVE slots={slots.Length}");
        }
        catch (Exception exception)
        {
            Log($"CARD_EQUIPMENT_MODE_ENTRY_FAILED:{exception.GetType().Name}");
        }
    }

    /// <summary>
    /// The controller is read before ResetMode. Focus returns to the panel's first tag only while
    /// it is still active.
    /// </summary>
    private void ExitSlotMode()
    {
        var controller = _controller;
        ResetMode();
        if (controller?.gameObject?.activeInHierarchy == true)
        {
            controller.SelectFirstTag();
            Speak(_textReader.ReadExited(), "CARD_EQUIPMENT_MODE_EXITED");
        }
    }

    /// <summary>
    /// Returns to slot mode and speaks the result joined with the restored slot's description. If
    /// no slot can be found, equipment mode ends and only the result is spoken.
    /// </summary>
    private void RestoreSlotAndSpeak(string result)
    {
        _mode = EquipmentMode.Slots;
        _nativeCancelPending = false;
        ResetFocusSpeech();
        var target = FindRememberedSlot(preferNewGeneration: true);
        if (target == null)
        {
            _slotIdsBeforeAction.Clear();
            ResetMode();
            Speak(result, "CARD_EQUIPMENT_RESULT");
            return;
        }

        // Only logged: true when the restored slot did not exist before the action.
        var newGeneration = _slotIdsBeforeAction.Count > 0
            && !_slotIdsBeforeAction.Contains(target.GetInstanceID());
        RememberSlot(target);
        _selectionToSuppressId = target.GetInstanceID();
        SetSelection(target.gameObject);
        // Cleared after the lookup so the next action captures a fresh set.
        _slotIdsBeforeAction.Clear();
        SpeakSelection(
            target.GetInstanceID(),
            NativeButtonTextReader.JoinSections(result, _textReader.ReadSlot(_controller!, target)),
            "CARD_EQUIPMENT_RESULT");
        Log($"CARD_EQUIPMENT_FOCUS_RESTORED slot={_slotType} newGeneration={newGeneration}");
    }

    /// <summary>
    /// Clears the repeat filter so HandleSelection speaks even unchanged focus. If it spoke
    /// nothing, _lastSelectionId is still 0, so the previous pair is restored and the remembered
    /// slot is described instead.
    /// </summary>
    private void SpeakCurrent()
    {
        var current = CurrentSelection()?.GetComponent<Selectable>();
        if (current != null)
        {
            var previousId = _lastSelectionId;
            var previousText = _lastAnnouncement;
            _lastSelectionId = 0;
            _lastAnnouncement = string.Empty;
            HandleSelection(current);
            if (_lastSelectionId != 0) return;
            _lastSelectionId = previousId;
            _lastAnnouncement = previousText;
        }

        var remembered = FindRememberedSlot();
        if (remembered != null)
        {
            Speak(_textReader.ReadSlot(_controller!, remembered), "CARD_EQUIPMENT_CURRENT_SLOT");
        }
    }

    /// <summary>
    /// Only active children are returned; the array is empty when there is no controller or slot
    /// container.
    /// </summary>
    private CardEquipSlotController[] GetActiveSlots()
    {
        return _controller?.EquipSlotContainer?.GetComponentsInChildren<CardEquipSlotController>(false)
            ?? Array.Empty<CardEquipSlotController>();
    }

    /// <summary>
    /// First slot that is non-null, active in the hierarchy, enabled and interactable, or null.
    /// </summary>
    private static CardEquipSlotController? FindFirstInteractable(CardEquipSlotController[] slots)
    {
        for (var index = 0; index < slots.Length; index++)
        {
            var slot = slots[index];
            if (slot != null && slot.gameObject?.activeInHierarchy == true && slot.enabled
                && slot.IsInteractable())
            {
                return slot.gameObject.GetComponent<CardEquipSlotController>();
            }
        }

        return null;
    }

    /// <summary>
    /// With preferNewGeneration, first counts only slots absent before the action. Example: ring
    /// slots B and C with C remembered as ring ordinal 1 are both rebuilt as B2 and C2; the
    /// new-only pass gives B2 ordinal 0 and C2 ordinal 1, so C2 is chosen. If that fails, all
    /// active slots of the type are counted, then the first interactable slot is used.
    /// </summary>
    private CardEquipSlotController? FindRememberedSlot(bool preferNewGeneration = false)
    {
        var slots = GetActiveSlots();
        if (preferNewGeneration && _slotIdsBeforeAction.Count > 0)
        {
            var newOrdinal = 0;
            foreach (var slot in slots)
            {
                if (slot == null || slot.gameObject?.activeInHierarchy != true) continue;
                var id = slot.GetInstanceID();
                if (_slotIdsBeforeAction.Contains(id)
                    || !string.Equals(slot.EquipType, _slotType, StringComparison.Ordinal))
                {
                    continue;
                }
                if (newOrdinal++ == _slotOrdinal) return slot.gameObject.GetComponent<CardEquipSlotController>();
            }
        }

        var ordinal = 0;
        foreach (var slot in slots)
        {
            if (slot == null || slot.gameObject?.activeInHierarchy != true) continue;
            if (!string.Equals(slot.EquipType, _slotType, StringComparison.Ordinal)) continue;
            if (ordinal++ == _slotOrdinal) return slot.gameObject.GetComponent<CardEquipSlotController>();
        }

        return FindFirstInteractable(slots);
    }

    /// <summary>
    /// Records the IDs of all current slots, replacing any earlier set.
    /// </summary>
    private void CaptureSlotGeneration()
    {
        _slotIdsBeforeAction.Clear();
        foreach (var slot in GetActiveSlots())
        {
            if (slot?.gameObject != null) _slotIdsBeforeAction.Add(slot.GetInstanceID());
        }
    }

    /// <summary>
    /// Matches by instance ID; -1 when absent.
    /// </summary>
    private static int FindSlotIndex(CardEquipSlotController[] slots, CardEquipSlotController target)
    {
        var targetId = target.GetInstanceID();
        for (var index = 0; index < slots.Length; index++)
        {
            if (slots[index]?.GetInstanceID() == targetId) return index;
        }

        return -1;
    }

    /// <summary>
    /// The ordinal counts earlier slots of the same type: for types weapon, ring, ring, the third
    /// slot gives ring ordinal 1. Counting stops at the slot itself or at a null entry. A null
    /// EquipType is stored as an empty string.
    /// </summary>
    private void RememberSlot(CardEquipSlotController slot)
    {
        _slotType = slot.EquipType ?? string.Empty;
        _slotOrdinal = 0;
        foreach (var active in GetActiveSlots())
        {
            if (active == null || active.GetInstanceID() == slot.GetInstanceID()) break;
            if (string.Equals(active.EquipType, _slotType, StringComparison.Ordinal)) _slotOrdinal++;
        }
    }

    /// <summary>
    /// Null when there is no owner card or no remembered slot type.
    /// </summary>
    private Card? FindCurrentEquipment()
    {
        var owner = _controller?.Card;
        return owner != null && !string.IsNullOrEmpty(_slotType) ? owner.FindEquip(_slotType) : null;
    }

    /// <summary>
    /// True for an active slot that is the container itself or one of its descendants.
    /// </summary>
    private bool IsCurrentSlot(CardEquipSlotController? slot)
    {
        var container = _controller?.EquipSlotContainer;
        return slot?.gameObject != null && container?.transform != null && slot.gameObject.activeInHierarchy
            && (slot.transform.GetInstanceID() == container.GetInstanceID()
                || slot.transform.IsChildOf(container));
    }

    private bool IsCurrentController(CardInfoNewController? controller)
    {
        return controller != null && _controllerId != 0 && controller.GetInstanceID() == _controllerId;
    }

    /// <summary>
    /// True for the controller's own object or anything under its transform.
    /// </summary>
    private bool IsWithinCardInfo(UnityEngine.GameObject gameObject)
    {
        var root = _controller?.transform;
        return root != null && (gameObject.GetInstanceID() == _controllerId
            || gameObject.transform.IsChildOf(root));
    }

    private bool IsCurrentSelection(Selectable selectable)
    {
        var current = CurrentSelection();
        return current != null && current.GetInstanceID() == selectable.gameObject.GetInstanceID();
    }

    /// <summary>
    /// A missing or empty control stack counts as topmost; otherwise the top entry must be the
    /// tracked controller.
    /// </summary>
    private bool IsTopmost()
    {
        var controller = _controller;
        if (controller?.gameObject == null || !controller.gameObject.activeInHierarchy) return false;
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        return stack == null || stack.Count == 0 || stack.Peek()?.GetInstanceID() == _controllerId;
    }

    /// <summary>
    /// Takes the first non-null of three selection sources.
    /// </summary>
    private static UnityEngine.GameObject? CurrentSelection()
    {
        return GameApplication.input?.currentSelectionGameObject
            ?? GameApplication.selection?.eventSystem?.currentSelectedGameObject
            ?? UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
    }

    /// <summary>
    /// Throws when the input manager is missing; the callers' catch blocks log the failure.
    /// </summary>
    private static void SetSelection(UnityEngine.GameObject gameObject)
    {
        (GameApplication.input
            ?? throw new InvalidOperationException(
                "Card-equipment input manager is unavailable.")).SetSelectionGameObject(gameObject);
    }

    /// <summary>
    /// Skips empty text and an exact repeat of the same ID and text.
    /// </summary>
    private void SpeakSelection(int id, string announcement, string marker)
    {
        if (announcement.Length == 0
            || (_lastSelectionId == id
                && string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal)))
        {
            return;
        }

        _lastSelectionId = id;
        _lastAnnouncement = announcement;
        Speak(announcement, marker);
    }

    /// <summary>
    /// Interrupts current speech; logs only the text length and whether speaking succeeded.
    /// </summary>
    private void Speak(string announcement, string marker)
    {
        if (announcement.Length == 0) return;
        var spoken = _speech.Speak(announcement, interrupt: true);
        Log(spoken ? $"{marker}_OK length={announcement.Length}" : $"{marker}_FAILED");
    }

    /// <summary>
    /// Clears all mode and pending-action state but keeps the tracked controller.
    /// </summary>
    private void ResetMode()
    {
        _mode = EquipmentMode.Inactive;
        _slotType = string.Empty;
        _slotOrdinal = 0;
        _selectionToSuppressId = 0;
        _togglePending = false;
        _toggleWasEquipped = false;
        _toggleEquipmentUid = 0;
        _toggleEquipmentName = string.Empty;
        _submitPending = false;
        _candidateUid = 0;
        _candidateName = string.Empty;
        _nativeCancelPending = false;
        _slotIdsBeforeAction.Clear();
        ResetFocusSpeech();
    }

    private void ResetFocusSpeech()
    {
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
    }

    /// <summary>
    /// Exceptions from the diagnostic callback are swallowed so logging cannot break a handler.
    /// </summary>
    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Inactive: no equipment navigation. Slots: up and down cycle through slots. Candidates: the
    /// game's card list chooses what to equip.
    /// </summary>
    private enum EquipmentMode
    {
        Inactive,
        Slots,
        Candidates
    }
}
