/*
 * Builds a rite panel over a desk, then checks its narration, keyboard navigation, slot filling,
 * help button and card details. WithRitePanel installs the patches and wires one
 * RitePanelAccessibilityModule into the lifecycle patch and the selection fan-out. It then runs
 * the test on a fresh RiteScene and resets both patches in finally. Open mirrors the game's
 * activation with OnActive and then SelectFirstSlot, which lands on Filled because that slot is
 * added to Panel.Slots first. Expected strings are built with parts.Text, so they use the same
 * localization keys as the module.
 */
using System.Collections.Generic;
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class RitePanelTests : KeyboardTest
{
    [Fact]
    public void OpeningSpeaksTheOverviewWithTheFirstSlotThenEachKindOfFocusUntilThePanelLetsGo()
    {
        WithRitePanel((parts, rite) =>
        {
            // Overview order: title, then the Charm tag with value 3, then duration 3 and
            // remaining 4, which come from round_number 3, life 2 and waiting_round 6 set in
            // RiteScene. After those come the not-started state, the slot figures 1 and 2 for one
            // filled slot out of two, and finally the prompt.
            string overview = NativeButtonTextReader.JoinSections(
                parts.Text("rite_panel.overview"),
                "Wedding",
                parts.Text("card_info.tag.value", "Charm", 3),
                parts.Text("rite_panel.duration", "3"),
                parts.Text("rite_panel.existence_remaining", "4"),
                parts.Text("rite_panel.state.not_started"),
                parts.Text("rite_panel.slots", "1", "2"),
                parts.Text("rite_panel.prompt", "Bring a lover"));

            Open(rite);
            // Opening yields a single entry: the overview joined with the first slot's text. Later
            // focus moves speak only the item focused.
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections(overview, FilledSlot(parts)) }, parts.Spoken);
            Assert.Equal(EmptySlot(parts), Said(parts, rite.Empty));
            Assert.Equal(HandSword(parts), Said(parts, rite.HandCard));
            // Start, reached after the hand card, is read with the tools region name first. Help,
            // which follows in the same region, is read without it.
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_panel.region.tools"),
                parts.Text("rite_panel.tool.start")), Said(parts, rite.Start));
            Assert.Equal(parts.Text("rite_panel.tool.help"), Said(parts, rite.Help));

            // OnDeactive releases the panel, so focusing a slot gives no speech, and a fresh Open
            // reads the overview again.
            rite.Panel.OnDeactive();
            Assert.Null(Said(parts, rite.Empty));
            Open(rite);
            Assert.Equal(NativeButtonTextReader.JoinSections(overview, FilledSlot(parts)), parts.Spoken[^1]);

            // OnClose also releases it, and reactivating the GameObject alone does not bring
            // narration back.
            rite.Panel.OnClose();
            rite.Panel.gameObject.SetActive(true);
            Assert.Null(Said(parts, rite.Empty));
        });
    }

    [Fact]
    public void SlotsWrapSidewaysDownGoesToTheHandThenTheToolsAndBackUpToTheHandCard()
    {
        WithRitePanel((parts, rite) =>
        {
            Open(rite);
            // From Filled, Left wraps to the last slot, Empty, and Right wraps back. Down reaches
            // the hand and then the tools, and Up returns to the hand card rather than to a slot.
            Assert.Equal(EmptySlot(parts), Moved(parts, MoveDirection.Left));
            Assert.Equal(FilledSlot(parts), Moved(parts, MoveDirection.Right));
            Assert.Equal(HandSword(parts), Moved(parts, MoveDirection.Down));
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_panel.region.tools"),
                parts.Text("rite_panel.tool.start")), Moved(parts, MoveDirection.Down));
            Assert.Equal(HandSword(parts), Moved(parts, MoveDirection.Up));
        });
    }

    [Fact]
    public void ACardSubmittedAfterChoosingASlotGoesIntoThatSlotAndTheSlotIsSpoken()
    {
        WithRitePanel((parts, rite) =>
        {
            // Both slots are empty: the game's own drop on the panel would fill the first one.
            rite.Filled.Current = null;
            Open(rite);

            // Choosing a slot sends focus to the hand so that a card can be picked there.
            rite.Panel.ChooseSlotCard(rite.Empty);
            Assert.Same(rite.HandCard.gameObject, EventSystem.current.currentSelectedGameObject);
            rite.Panel.CardSubmit(rite.HandCard);

            // The card lands in the chosen slot, and that slot is read with the new card, its Gold
            // requirement and the automatic section.
            Assert.Same(rite.HandCard.card, rite.Empty.Current);
            Assert.Null(rite.Filled.Current);
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_panel.slot.filled", "Sword"),
                parts.Text("rite_panel.slot.requirement", "Gold"), parts.Text("rite_panel.slot.automatic")),
                parts.Spoken[^1]);
        });
    }

    [Fact]
    public void TheHelpButtonSpeaksTheGamesRiteHelpOnSubmitOrLeftClick()
    {
        WithRitePanel((parts, rite) =>
        {
            // The panel is never opened in this test: the help button speaks on its own.
            GameApplication.datapool = new DataPool();
            GameApplication.datapool.translations["RITE_HELP_MAIN_PROMPT"] = "Put cards in the slots.";
            GameApplication.datapool.translations["RITE_HELP_TIME_PROMPT"] = "A rite takes days.";
            // An untranslated key is read from the visible label that carries it.
            AddText(rite.Panel.transform.root, "Tags add up.").gameObject.AddComponent<TextTranslate>().key =
                "RITE_HELP_TAG_PROMPT";
            // Expected help: the overview line, then the main, time and tag prompts joined in that
            // order.
            string help = NativeButtonTextReader.JoinSections(parts.Text("rite_panel.help.overview"),
                "Put cards in the slots.", "A rite takes days.", "Tags add up.");

            rite.Help.OnSubmit(new BaseEventData(EventSystem.current));
            Assert.Equal(new[] { help }, parts.Spoken);

            // A right click is ignored, leaving one entry, while a left click speaks the same help
            // a second time.
            rite.Help.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
            Assert.Single(parts.Spoken);
            rite.Help.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.Equal(new[] { help, help }, parts.Spoken);
        });
    }

    [Fact]
    public void XOpensTheFocusedCardsDetailsOnlyWhileThePanelIsOnTop()
    {
        WithRitePanel((parts, rite) =>
        {
            Open(rite);
            // The hand card holds focus, so X has a card to show.
            rite.Input.SetSelectionGameObject(rite.HandCard.gameObject);
            var stack = rite.Input.activePanelManager.activeControlStack;

            // Another panel on top: X is not the rite panel's.
            stack.Push(Add<ActiveControl>(null, "other panel"));
            Tap(Keys.xKey);
            Assert.False(rite.Desk.cardInfo.gameObject.activeSelf);

            stack.Pop();
            // With the rite panel on top, X activates the desk's card info and shows the focused
            // hand card in it.
            stack.Push(rite.Panel);
            Tap(Keys.xKey);
            Assert.True(rite.Desk.cardInfo.gameObject.activeSelf);
            Assert.Same(rite.HandCard.card, rite.Desk.cardInfo.Card);
        });
    }

    private static void Open(RiteScene rite)
    {
        rite.Panel.OnActive();
        rite.Panel.SelectFirstSlot();
    }

    /// <summary>
    /// Filled slot: card name Ahmed and its Person requirement. There is no automatic section
    /// because Filled has is_adsorb false.
    /// </summary>
    private static string FilledSlot(PluginParts parts) => NativeButtonTextReader.JoinSections(
        parts.Text("rite_panel.slot.filled", "Ahmed"), parts.Text("rite_panel.slot.requirement", "Person"));

    /// <summary>
    /// Empty slot: the empty marker, the Gold requirement, and the automatic section that comes
    /// from is_adsorb being true.
    /// </summary>
    private static string EmptySlot(PluginParts parts) => NativeButtonTextReader.JoinSections(
        parts.Text("rite_panel.slot.empty"), parts.Text("rite_panel.slot.requirement", "Gold"),
        parts.Text("rite_panel.slot.automatic"));

    /// <summary>
    /// A hand card is read with the hand region name before its card name.
    /// </summary>
    private static string HandSword(PluginParts parts) =>
        NativeButtonTextReader.JoinSections(parts.Text("desktop.region.hand"), "Sword");

    /// <summary>
    /// module and host are disposed when the method returns, after finally has reset both patches.
    /// </summary>
    private static void WithRitePanel(Action<PluginParts, RiteScene> test)
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new RitePanelAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        RitePanelLifecyclePatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (ritePanel is the 10th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, module,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            test(parts, new RiteScene());
        }
        finally
        {
            RitePanelLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>
    /// The desk with one hand card and the rite panel over it (still closed): a rite not yet started,
    /// a filled slot and an empty automatic one, and the Start and Help tools.
    /// </summary>
    private sealed class RiteScene
    {
        /// <summary>
        /// Field initializers run before the constructor body, so GameApplication.input is already
        /// set when the constructor adds the scene objects.
        /// </summary>
        public readonly InputManagerNew Input = GameApplication.input = Add<InputManagerNew>(null, "input");
        public readonly GameController Desk;
        public readonly RitePanelShowController Panel;
        public readonly CardSlotController Filled;
        public readonly CardSlotController Empty;
        public readonly CardController HandCard;
        public readonly Button Start;
        public readonly Button Help;

        public RiteScene()
        {
            Transform canvas = new GameObject("canvas").transform;
            Desk = GameController.Inst = Add<GameController>(canvas, "desk");
            Desk.hand = Add<RectTransform>(canvas, "hand");
            Desk.cardDropManager = Add<CardDropManager>(canvas, "drop manager");
            Desk.cardInfo = Add<CardInfoNewController>(canvas, "card info");
            // Card info starts hidden so the X test can tell that it was opened.
            Desk.cardInfo.gameObject.SetActive(false);

            HandCard = Add<CardController>(Desk.hand, "sword");
            HandCard.controller = Desk;
            HandCard.card = new Card { uid = 2, data = new CardData { name = "Sword" } };
            HandCard.cardRender = Add<CardRender>(HandCard.transform, "render");
            HandCard.cardRender.text = AddText(HandCard.cardRender.transform, "Sword");

            Panel = Desk.ritePanel = Add<RitePanelShowController>(canvas, "rite panel");
            Panel.gameObject.SetActive(false);
            // These figures produce the overview's duration 3 and remaining 4.
            Panel.Current = new Rite { life = 2, data = new RiteData { round_number = 3, waiting_round = 6 } };
            var title = Panel.RiteTitle = Add<RitePanelTitleController>(Panel.transform, "title");
            title.title = AddText(title.transform, "Wedding");
            title.text = Add<ContentTextController>(title.transform, "prompt");
            title.text.content = AddText(title.text.transform, "Bring a lover");
            Transform tags = Add<RectTransform>(title.transform, "tags");
            title.tagTipList = Add<RectTransform>(tags, "tag tips");
            var charm = Add<CardTagController>(tags, "charm");
            // The overview reads this tag as Charm with value 3.
            charm.TagNode = new TagNode { tips = "Charm: how the court sees you" };
            charm.Value = 3;
            Start = title.Confirm = Add<Button>(title.transform, "start");
            Help = title.HelpBtn = Add<Button>(title.transform, "help");

            // Filled is added first and Empty last, so Open selects Filled, and Left from Filled
            // wraps to Empty.
            Filled = AddSlot("Person", automatic: false);
            Filled.Current = new Card { uid = 1, data = new CardData { name = "Ahmed" } };
            Empty = AddSlot("Gold", automatic: true);
        }

        private CardSlotController AddSlot(string requirement, bool automatic)
        {
            // tipText supplies the requirement read for the slot and is_adsorb the automatic
            // section. The order of Panel.Slots.Add sets the slot order used for first selection
            // and for wrapping.
            var slot = Add<CardSlotController>(Panel.transform, requirement + " slot");
            slot.tipsHolder = Add<TipsHolder>(slot.transform, "tip");
            slot.tipsHolder.tipText = requirement;
            slot.is_adsorb = automatic;
            slot.can_move = true;
            slot.panel = Panel;
            slot.Slot = new CardSlot();
            Panel.Slots.Add(slot);
            return slot;
        }
    }
}
