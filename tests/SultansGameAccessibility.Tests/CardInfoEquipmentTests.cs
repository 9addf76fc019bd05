/*
 * Tests how the card details panel and its equipment mode are spoken. BuildModules makes the
 * equipment module first, because the info module takes its HandleMove and UsesNativeNavigation,
 * and then points the three patches at them. Each test resets those patches in its finally block.
 * The first test follows the panel's lifecycle and its Up/Down reading. The second enters
 * equipment mode with G on a card the player holds, unequips the weapon slot, equips it again from
 * the hand, and leaves with cancel.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class CardInfoEquipmentTests : KeyboardTest
{
    [Fact]
    public void ShowSpeaksTheDetailsAndUpDownStepThroughThemUntilThePanelIsLetGo()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using Modules modules = BuildModules(parts);
        using var host = new HostStatics();
        try
        {
            // The focus is set through this input manager, and its panel stack decides whose moves
            // are spoken.
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var panel = new GameObject("card info").AddComponent<CardInfoNewController>();
            // The panel starts inactive, so Show opens it fresh.
            panel.gameObject.SetActive(false);
            panel.Name = AddText(panel.transform, "Ali");
            panel.Title = AddText(panel.transform, "Merchant");
            panel.RareText = AddText(panel.transform, "Silver");
            panel.Content = AddText(panel.transform, "A wealthy trader.");
            Add<CardStateTagController>(panel.StateTagContainer = AddContainer(panel), "tired")
                .TagNode = new TagNode { tips = "Tired: loses a turn" };
            // The tag's tips start with its name; the expected reading keeps only the text after
            // "Wealth: ".
            CardTagNewController tag = AddTag(panel, "Wealth", 3, "Wealth: grants coins");
            Add<CardAttributeController>(panel.AttributeContainer = AddContainer(panel), "strength")
                .TagNode = new TagNode { tips = "Strength 2" };
            AddCard(panel.EquipContainer = AddContainer(panel), "Sword");
            AddSlot(panel.EquipSlotContainer = AddContainer(panel), "weapon", "Weapon slot", equipped: true);
            // The expected reading order: name, title, rarity and content, then each section's
            // heading followed by its entries.
            string[] items =
            {
                "Ali", "Merchant", "Silver", "A wealthy trader.",
                parts.Text("card_info.section.states"), "Tired: loses a turn",
                parts.Text("card_info.section.tags"),
                NativeButtonTextReader.JoinSections(parts.Text("card_info.tag.value", "Wealth", 3), "grants coins"),
                parts.Text("card_info.section.attributes"), "Strength 2",
                parts.Text("card_info.section.equipment"), "Sword",
                parts.Text("card_info.section.equip_slots"),
                NativeButtonTextReader.JoinSections("Weapon slot", parts.Text("card_info.equip_slot.equipped")),
            };
            // The overview is the intro followed by every item, all spoken as one string.
            string overview = NativeButtonTextReader.JoinSections([parts.Text("card_info.overview"), .. items]);

            input.SetSelectionGameObject(tag.gameObject);
            panel.Show(new Card());
            // Show speaks only the overview, even though the tag already had the focus.
            Assert.Equal(new[] { overview }, parts.Spoken);

            // Down from the focus gives the first item; Up from there wraps to the last. That
            // makes three utterances in all.
            Move(tag, MoveDirection.Down);
            Assert.Equal(items[0], parts.Spoken[^1]);
            Move(tag, MoveDirection.Up);
            Assert.Equal(items[^1], parts.Spoken[^1]);

            // Another panel on top of the details: the move is not theirs to speak.
            var other = new GameObject("other").AddComponent<PanelBase>();
            // With another panel on top of the stack, the move adds nothing and the count stays at
            // 3.
            input.activePanelManager.activeControlStack.Push(other);
            Move(tag, MoveDirection.Down);
            Assert.Equal(3, parts.Spoken.Count);
            input.activePanelManager.activeControlStack.Pop();

            // The beginner guide took the focus; closing it gives the focus back to the panel.
            var guide = new GameObject("guide").AddComponent<BeginGuideController>();
            var guideButton = Add<Button>(guide.transform, "next");
            input.SetSelectionGameObject(guideButton.gameObject);
            // Closing the guide hands the focus back to the tag that held it before.
            guide.OnClose();
            Assert.Same(tag.gameObject, EventSystem.current.currentSelectedGameObject);

            // After OnDeactive, moves are silent.
            panel.OnDeactive();
            Move(tag, MoveDirection.Down);
            Assert.Equal(3, parts.Spoken.Count);

            panel.Show(new Card());
            Assert.Equal(overview, parts.Spoken[^1]);
            // OnClose followed by a bare SetActive(true) stays silent, so the count stays at 4,
            // the overview from the second Show being the last thing said.
            panel.OnClose();
            panel.gameObject.SetActive(true);
            Move(tag, MoveDirection.Down);
            Assert.Equal(4, parts.Spoken.Count);
        }
        finally
        {
            CardInfoLifecyclePatch.Reset();
            CardEquipmentAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void GManagesTheEquipmentSlotsOfAHandCard()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using Modules modules = BuildModules(parts);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var card = new Card();
            // The card is in the player's hand, and the desk's hand holds Shield, the one
            // candidate for an empty slot.
            GameApplication.player = new Player();
            GameApplication.player.cards.Add(card);
            var desk = GameController.Inst = new GameObject("desk").AddComponent<GameController>();
            desk.hand = new GameObject("hand").transform;
            CardController shield = AddCard(desk.hand, "Shield");
            var panel = new GameObject("card info").AddComponent<CardInfoNewController>();
            panel.gameObject.SetActive(false);
            CardTagNewController tag = AddTag(panel, "Wealth", 3, "Wealth: grants coins");
            // The weapon slot already holds Sword through the card's equips entry.
            card.equips["weapon"] = AddCard(panel.EquipContainer = AddContainer(panel), "Sword").card;
            panel.EquipSlotContainer = AddContainer(panel);
            CardEquipSlotController weapon = AddSlot(panel.EquipSlotContainer, "weapon", "Weapon slot", equipped: true);
            CardEquipSlotController armor = AddSlot(panel.EquipSlotContainer, "armor", "Armor slot", equipped: false);
            // The expected text for a slot: its name, its localized state, and the equipment's
            // name when it has one.
            string Slot(string name, string state, string equipment = "") =>
                NativeButtonTextReader.JoinSections(name, parts.Text(state), equipment);

            input.SetSelectionGameObject(tag.gameObject);
            panel.Show(card);
            // While the card is locked in a rite, G only explains that equipment is unavailable.
            panel.IsLockInRite = true;
            Tap(Keys.gKey);
            Assert.Equal(parts.Text("card_equipment.unavailable.locked"), parts.Spoken[^1]);

            panel.IsLockInRite = false;
            // Entering the mode speaks the slot count (2), the instructions and the first slot,
            // all in one string.
            Tap(Keys.gKey);
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("card_equipment.mode.entered", 2),
                parts.Text("card_equipment.mode.instructions"),
                Slot("Weapon slot", "card_equipment.slot.equipped", "Sword")), parts.Spoken[^1]);

            // Down moves through the two slots and wraps from armor back to weapon.
            Move(weapon, MoveDirection.Down);
            Assert.Equal(Slot("Armor slot", "card_equipment.slot.empty"), parts.Spoken[^1]);
            Move(armor, MoveDirection.Down);
            Assert.Equal(Slot("Weapon slot", "card_equipment.slot.equipped", "Sword"), parts.Spoken[^1]);

            // Toggling an equipped slot unequips it, then speaks the result and the slot's new
            // state.
            panel.ToggleEquip(weapon);
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("card_equipment.result.unequipped", "Sword"),
                Slot("Weapon slot", "card_equipment.slot.empty")), parts.Spoken[^1]);

            // The empty slot opens the hand as the candidate list.
            panel.ToggleEquip(weapon);
            Assert.Equal("Shield", parts.Spoken[^1]);
            // Submitting a hand card equips it into the chosen slot and speaks the slot with
            // Shield in it.
            panel.CardSubmit(shield);
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("card_equipment.result.equipped", "Shield"),
                Slot("Weapon slot", "card_equipment.slot.equipped", "Shield")), parts.Spoken[^1]);

            // G inside the mode re-reads the current slot instead of entering again.
            Tap(Keys.gKey);
            Assert.Equal(Slot("Weapon slot", "card_equipment.slot.equipped", "Shield"), parts.Spoken[^1]);

            // Cancel leaves the mode but not the panel, and the focus returns to the tag.
            panel.OnCancel(new BaseEventData(EventSystem.current));
            Assert.Equal(parts.Text("card_equipment.mode.exited"), parts.Spoken[^1]);
            Assert.True(panel.gameObject.activeSelf);
            Assert.Same(tag.gameObject, EventSystem.current.currentSelectedGameObject);
            // Count: overview, locked, entered, armor, weapon, unequipped, Shield, equipped,
            // re-read, exited, which makes 10.
            Assert.Equal(10, parts.Spoken.Count);
        }
        finally
        {
            CardInfoLifecyclePatch.Reset();
            CardEquipmentAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>Both modules as Plugin.Load builds and configures them (equipment first).</summary>
    private static Modules BuildModules(PluginParts parts)
    {
        var equipment = new CardEquipmentAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        var info = new CardInfoAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic,
            equipment.HandleMove, equipment.UsesNativeNavigation);
        // Equipment is configured before info, as in Plugin.Load.
        CardEquipmentAccessibilityPatch.Configure(equipment);
        CardInfoLifecyclePatch.Configure(info);
        // Only the equipment module takes part in the selection fan-out (it is the 21st).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, equipment);
        return new Modules(equipment, info);
    }

    private sealed record Modules(CardEquipmentAccessibilityModule Equipment, CardInfoAccessibilityModule Info)
        : IDisposable
    {
        /// <summary>
        /// Info is disposed before equipment, since it holds delegates into the equipment module.
        /// </summary>
        public void Dispose()
        {
            Info.Dispose();
            Equipment.Dispose();
        }
    }

    private static RectTransform AddContainer(Component panel) => Add<RectTransform>(panel.transform, "container");

    private static CardTagNewController AddTag(CardInfoNewController panel, string title, int value, string tips)
    {
        // Each call gives the panel a new TagContainer holding this one tag.
        var tag = Add<CardTagNewController>(panel.TagContainer = AddContainer(panel), title);
        tag.TagNode = new TagNode { tips = tips };
        tag.TitleText = AddText(tag.transform, title + " " + value);
        tag.Value = value;
        return tag;
    }

    /// <summary>A card on screen: its face shows the name, and the card knows its object.</summary>
    private static CardController AddCard(Transform parent, string name)
    {
        var controller = Add<CardController>(parent, name);
        controller.card = new Card { data = new CardData { name = name } };
        // The card points back to its on-screen object, so code holding only the Card can find its
        // controller.
        controller.card.gameObject = controller.gameObject;
        controller.cardRender = controller.gameObject.AddComponent<CardRender>();
        controller.cardRender.text = AddText(controller.transform, name);
        return controller;
    }

    private static CardEquipSlotController AddSlot(Transform parent, string type, string name, bool equipped)
    {
        var slot = Add<CardEquipSlotController>(parent, type);
        slot.EquipType = type;
        slot.Equiped = equipped;
        slot.TipsHolder = slot.gameObject.AddComponent<TipsHolder>();
        // The slot's spoken name comes from its tip text, e.g. "Weapon slot".
        slot.TipsHolder.tipText = name;
        return slot;
    }
}
