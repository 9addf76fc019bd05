/*
 * Produces spoken text for card equipment mode: the entry announcement, slot descriptions,
 * candidate lists and result messages. Slot text combines the slot's tooltip name, whether the
 * slot holds equipment, the equipped card's description and an unavailable note when the action
 * cannot be taken. Card descriptions come from a card reader built from the same catalog.
 */
using SultansGameAccessibility.Localization;

namespace SultansGameAccessibility.Unity;

internal sealed class CardEquipmentTextReader(LocalizationCatalog localization)
{
    private readonly LocalizationCatalog _localization = localization ?? throw new ArgumentNullException(nameof(localization));
    private readonly DesktopControlTextReader _cardReader = new(localization);

    /// <summary>
    /// The entry announcement reads in this order: slot count, then instructions, then the
    /// description of the initially focused slot.
    /// </summary>
    internal string ReadModeEntered(int slotCount, CardInfoNewController controller, CardEquipSlotController slot) =>
        NativeButtonTextReader.JoinSections(
            Format("card_equipment.mode.entered", slotCount),
            _localization.Get("card_equipment.mode.instructions"),
            ReadSlot(controller, slot));

    internal string ReadSlot(CardInfoNewController controller, CardEquipSlotController slot)
    {
        ArgumentNullException.ThrowIfNull(controller);
        ArgumentNullException.ThrowIfNull(slot);

        string slotName = NativeButtonTextReader.Normalize(slot.TipsHolder?.GetTipText());
        if (slotName.Length == 0) slotName = _localization.Get("card_equipment.slot.unreadable");
        // For an empty slot, the unavailable note depends on whether the slot control is
        // interactable. For a filled slot, it depends on whether the equipped card can be removed.
        if (!slot.Equiped)
        {
            return NativeButtonTextReader.JoinSections(
                slotName,
                _localization.Get("card_equipment.slot.empty"),
                slot.IsInteractable()
                    ? string.Empty
                    : _localization.Get("card_equipment.action.unavailable"));
        }

        // The equipped card is found on the inspected card by the slot's equipment type. If there
        // is no inspected card or no match, the unreadable-card text is used.
        var card = controller.Card is null
            ? null
            : controller.Card.FindEquip(slot.EquipType);
        string cardText = card is null
            ? _localization.Get("desktop.unreadable_card")
            : _cardReader.ReadCard(card);
        var controllerOnCard = card?.gameObject?.GetComponent<CardController>();
        // A card object with no CardController counts as not removable, so the unavailable note is
        // added.
        bool removable = controllerOnCard is not null && controllerOnCard.CanRemoveFromSlot();
        return NativeButtonTextReader.JoinSections(
            slotName,
            _localization.Get("card_equipment.slot.equipped"),
            cardText,
            removable ? string.Empty : _localization.Get("card_equipment.action.unavailable"));
    }

    internal string ReadCandidate(CardController card) => _cardReader.ReadCard(card);

    internal string ReadUnavailable(bool locked) =>
        _localization.Get(locked ? "card_equipment.unavailable.locked" : "card_equipment.unavailable");

    internal string ReadNoCandidates() => _localization.Get("card_equipment.candidate.none");

    internal string ReadEquipped(Card card) => Format("card_equipment.result.equipped", _cardReader.ReadCard(card));

    /// <summary>
    /// Unlike ReadEquipped, this takes a name that is already read instead of reading a card.
    /// </summary>
    internal string ReadUnequipped(string equipmentName) =>
        Format("card_equipment.result.unequipped", equipmentName);

    internal string ReadFailed() => _localization.Get("card_equipment.result.failed");

    internal string ReadCanceled() => _localization.Get("card_equipment.result.canceled");

    internal string ReadExited() => _localization.Get("card_equipment.mode.exited");

    internal string ReadCardName(Card card) => _cardReader.ReadCard(card);

    /// <summary>
    /// Fills a localized pattern using the current UI culture.
    /// </summary>
    private string Format(string key, params object[] values) =>
        string.Format(System.Globalization.CultureInfo.CurrentUICulture, _localization.Get(key), values);
}
