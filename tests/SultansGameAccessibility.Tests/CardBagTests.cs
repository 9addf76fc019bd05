/*
 * Tests for the card bag module, run through the game's own panel. WithCardBag installs the
 * patches and builds the module, with the card stack split module it depends on. It points the
 * lifecycle and selection patches at that module and lays out a two-bag panel with Bag. Each panel
 * test then calls the panel's methods, fires button listeners or taps simulated keys, and checks
 * the strings in parts.Spoken or those returned by Said and Moved. The patches keep static state
 * from Configure until Reset, so the panel tests reset them in WithCardBag's finally block. The
 * command input test needs no panel.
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

public sealed class CardBagTests : KeyboardTest
{
    [Fact]
    public void ShowSpeaksTheOverviewThenEachKindOfControlUntilThePanelLetsGo()
    {
        WithCardBag((parts, bag) =>
        {
            // Builds the expected overview for a category title and card count, e.g. ("Weapons",
            // 3).
            string Overview(string title, int cards) => NativeButtonTextReader.JoinSections(
                parts.Text("card_bag.overview"), parts.Text("card_bag.overview_category", title, cards));

            // Bag leaves the panel inactive, so this Show is what starts the module's speech.
            bag.Panel.Show();
            Assert.Equal(NativeButtonTextReader.JoinSections(Overview("Weapons", 3), "Sword"),
                Said(parts, bag.Cards[0][0]));
            // Only the first category toggle was turned on in Bag, so Treasures reads as not
            // selected.
            Assert.Equal(NativeButtonTextReader.JoinSections("Treasures", parts.Text("card_bag.not_selected")),
                Said(parts, bag.Categories[1]));
            // The filter reads as collapsed because Bag leaves each owner's Dropdown inactive.
            Assert.Equal(parts.Text("card_bag.filter_button", "Weapons", parts.Text("card_bag.filter_collapsed")),
                Said(parts, bag.FilterButtons[0]));
            Assert.Equal(parts.Text("card_bag.cards_region", "Treasures"), Said(parts, bag.Regions[1]));
            Assert.Equal(parts.Text("card_bag.tool.sort"), Said(parts, bag.Sort));
            // With the fresh Global made in WithCardBag, auto classify reads as disabled.
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("card_bag.tool.auto_classify"),
                parts.Text("card_bag.auto_classify.disabled")), Said(parts, bag.Panel.AutoClassify.button));
            // A focus outside the panel is not the bag's to speak.
            Assert.Null(Said(parts, AddButton(null, "Elsewhere")));

            // After OnDeactive, a focus inside the panel is silent; OnActive brings speech back,
            // overview included.
            bag.Panel.OnDeactive();
            Assert.Null(Said(parts, bag.Cards[0][1]));
            bag.Panel.OnActive();
            Assert.Equal(NativeButtonTextReader.JoinSections(Overview("Weapons", 3), "Sword"),
                Said(parts, bag.Cards[0][0]));

            // OnClose deactivates the panel. Turning its GameObject back on by hand does not
            // restart speech; only Show does.
            bag.Panel.OnClose();
            Assert.False(bag.Panel.gameObject.activeSelf);
            bag.Panel.gameObject.SetActive(true);
            Assert.Null(Said(parts, bag.Cards[0][1]));

            // Hide followed by Show restarts speech, but Hide followed by a bare SetActive(true)
            // stays silent.
            bag.Panel.Hide();
            bag.Panel.Show();
            Assert.Equal(NativeButtonTextReader.JoinSections(Overview("Weapons", 3), "Sword"),
                Said(parts, bag.Cards[0][0]));
            bag.Panel.Hide();
            bag.Panel.gameObject.SetActive(true);
            Assert.Null(Said(parts, bag.Cards[0][1]));
        });
    }

    [Fact]
    public void CardsWrapLeftAndRightAndCtrlUpDownJumpBetweenTheFunctions()
    {
        // Weapons holds Sword, Shield and Bow, so Left from the first card wraps round to Bow and
        // Right comes back to Sword.
        WithCardBag((parts, bag) =>
        {
            bag.Panel.Show();
            bag.Cards[0][0].Select();

            Assert.Equal("Bow", Moved(parts, MoveDirection.Left));
            Assert.Equal("Sword", Moved(parts, MoveDirection.Right));

            // Ctrl is held for the rest of the test, so Up and Down step through the panel's
            // functions instead of the cards.
            Press(Keys.ctrlKey);
            // From a card, Up starts at the last function and Down wraps round to the first.
            Assert.Equal(parts.Text("card_bag.tool.close"), Moved(parts, MoveDirection.Up));
            // Close is the last tool Bag adds; Down from it wraps to the first function, the
            // Weapons filter, and the next Down reaches sort.
            Assert.Equal(parts.Text("card_bag.filter_button", "Weapons", parts.Text("card_bag.filter_collapsed")),
                Moved(parts, MoveDirection.Down));
            Assert.Equal(parts.Text("card_bag.tool.sort"), Moved(parts, MoveDirection.Down));
        });
    }

    [Fact]
    public void FTogglesTheFilterAndNumberKeysSwitchBagsButNotWithAModifier()
    {
        WithCardBag((parts, bag) =>
        {
            bag.Panel.Show();
            bag.Cards[0][0].Select();

            // F opens the current bag's filter and speaks its first tag. No auto-classify tags are
            // set here, so Weapon reads as unassigned.
            Tap(Keys.fKey);
            Assert.True(bag.Owners[0].Dropdown.activeSelf);
            Assert.Equal(NativeButtonTextReader.JoinSections("Weapon",
                parts.Text("card_bag.classification.unassigned", "Weapons")), parts.Spoken[^1]);
            // A second F collapses the filter and speaks its button again.
            Tap(Keys.fKey);
            Assert.False(bag.Owners[0].Dropdown.activeSelf);
            Assert.Equal(parts.Text("card_bag.filter_button", "Weapons", parts.Text("card_bag.filter_collapsed")),
                parts.Spoken[^1]);

            Tap(Keys.fKey);
            // Holding Ctrl stops both the bag key and F: nothing is spoken and the filter stays
            // open.
            int spoken = parts.Spoken.Count;
            Press(Keys.ctrlKey);
            Tap(Keys.digit2Key);
            Tap(Keys.fKey);
            Release(Keys.ctrlKey);
            Assert.Equal(spoken, parts.Spoken.Count);
            Assert.True(bag.Owners[0].Dropdown.activeSelf);

            // Switching closes the open filter without speaking its button: the new bag's overview
            // and first card are all that is said.
            Tap(Keys.digit2Key);
            // Digit 2 picks bag index 1, one below the key's number.
            Assert.Equal(1, bag.Panel.ChooseIndex);
            Assert.False(bag.Owners[0].Dropdown.activeSelf);
            // Treasures holds only Gold, so its overview gives a count of 1.
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections(parts.Text("card_bag.overview"),
                parts.Text("card_bag.overview_category", "Treasures", 1), "Gold") }, parts.Spoken.Skip(spoken));
        });
    }

    [Fact]
    public void ABagKeyHeldDownAsksOnceUntilEveryCommandKeyIsUp()
    {
        // The callback given to the constructor is a no-op; the test only collects BagRequested
        // indices.
        using var input = new SultansGameAccessibility.Input.CardBagCommandInput(_ => { });
        var requests = new List<int>();
        input.BagRequested += requests.Add;

        AssertOncePerPress(input.Enable, input.Disable, Keys.digit3Key, () => requests.Count);
        // Digit 3 asks for bag index 2; the presses made by the helper leave two such requests.
        Assert.Equal(new[] { 2, 2 }, requests);

        // Worked trace: holding 1 asks for 0; pressing 4 while 1 is down asks nothing; after 1
        // comes up, 4 is still down, so tapping 2 asks nothing; once 4 comes up every key is up,
        // and tapping 4 asks for 3.
        input.Enable();
        Press(Keys.digit1Key);
        Press(Keys.digit4Key);
        Release(Keys.digit1Key);
        Tap(Keys.digit2Key);
        Release(Keys.digit4Key);
        Tap(Keys.digit4Key);
        Assert.Equal(new[] { 2, 2, 0, 3 }, requests);
    }

    [Fact]
    public void TheFilterOpensOnItsFirstTagReadsEachAssignmentAndEscapeClosesOnlyTheFilter()
    {
        WithCardBag((parts, bag) =>
        {
            // Bag 0 auto-classifies "weapon" and bag 1 "coin", which gives the three assignment
            // states the test reads.
            GameApplication.global.autoClassifyBagTags[0] = new Il2CppSystem.Collections.Generic.List<string>();
            GameApplication.global.autoClassifyBagTags[0].Add("weapon");
            GameApplication.global.autoClassifyBagTags[1] = new Il2CppSystem.Collections.Generic.List<string>();
            GameApplication.global.autoClassifyBagTags[1].Add("coin");
            bag.Panel.Show();
            bag.FilterButtons[0].Select();

            // Invoking onClick runs the persistent listener OnShowClassifyClick, as a real click
            // would. The filter opens and its first tag speaks.
            bag.FilterButtons[0].onClick.Invoke();
            Assert.Equal(NativeButtonTextReader.JoinSections("Weapon",
                parts.Text("card_bag.classification.current", "Weapons")), parts.Spoken[^1]);
            // Coin belongs to Treasures, so it is read as another bag's tag, naming that bag and
            // the current one.
            Assert.Equal(NativeButtonTextReader.JoinSections("Coin",
                parts.Text("card_bag.classification.other", "Treasures", "Weapons")), Said(parts, bag.Tags[0][1]));
            Assert.Equal(NativeButtonTextReader.JoinSections("Relic",
                parts.Text("card_bag.classification.unassigned", "Weapons")), Said(parts, bag.Tags[0][2]));

            // Escape is held down while OnClose runs. Only the filter closes: the panel stays
            // active and the collapsed filter button is spoken.
            Press(Keys.escapeKey);
            bag.Panel.OnClose();
            Release(Keys.escapeKey);
            Assert.True(bag.Panel.gameObject.activeSelf);
            Assert.False(bag.Owners[0].Dropdown.activeSelf);
            Assert.Equal(parts.Text("card_bag.filter_button", "Weapons", parts.Text("card_bag.filter_collapsed")),
                parts.Spoken[^1]);
        });
    }

    [Fact]
    public void ClassifyingAutoClassifyAndSortingSpeakTheirResults()
    {
        WithCardBag((parts, bag) =>
        {
            bag.Panel.Show();
            // Opens Weapons' filter so that its tag toggles are live.
            bag.FilterButtons[0].onClick.Invoke();
            Toggle relic = bag.Tags[0][2];

            // The test sets isOn and then calls OnToggle itself, as the game's toggle handler
            // would. Turning it on speaks the assignment; turning it off speaks the removal.
            relic.isOn = true;
            bag.Owners[0].OnToggle(relic);
            Assert.Equal(parts.Text("card_bag.classification.assigned", "Relic", "Weapons"), parts.Spoken[^1]);
            relic.isOn = false;
            bag.Owners[0].OnToggle(relic);
            Assert.Equal(parts.Text("card_bag.classification.removed", "Relic"), parts.Spoken[^1]);

            // SetAutoClassify moves auto classify from disabled to enabled, and the change is
            // spoken.
            bag.Panel.SetAutoClassify();
            Assert.Equal(parts.Text("card_bag.auto_classify.changed_enabled"), parts.Spoken[^1]);
            bag.Panel.SortCards();
            Assert.Equal(parts.Text("card_bag.sort.completed"), parts.Spoken[^1]);
        });
    }

    /// <summary>Builds the card bag module as Plugin.Load does and hands it to its patches for one test.</summary>
    private static void WithCardBag(Action<PluginParts, Bag> test)
    {
        // Both modules are built in the same order Plugin.Load uses, with the card stack split
        // module first because the card bag module takes it. The using declarations dispose them
        // in reverse order once the scope ends, after the finally block.
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var cardOperations = new CardStackSplitAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        using var module = new CardBagAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic, cardOperations);
        CardBagLifecyclePatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (cardBag is the 9th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, module, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        // HostStatics is disposed at the end of the scope, after the patches have been reset.
        using var host = new HostStatics();
        try
        {
            // Each test gets a fresh Global, so auto-classify tags set by one test are not seen by
            // the next.
            GameApplication.global = new Global();
            test(parts, new Bag());
        }
        finally
        {
            // Clears the static configuration so that later tests start without this module.
            CardBagLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>An unlabelled button, with the target's method as its click listener when one is given.</summary>
    private static Button AddButton(Transform? parent, string name, Component? target = null, string? method = null)
    {
        Button button = Add<Button>(parent, name);
        // A persistent listener makes onClick.Invoke call the target's method by name, the way the
        // game's buttons are wired. A method name must be given whenever a target is.
        if (target != null) button.onClick.AddPersistentListener(target, method!);
        return button;
    }

    /// <summary>
    /// The bag panel as the game lays it out: two bags (Weapons with three cards, Treasures with one),
    /// each with its category toggle, filter button and tag filter, its card area, and the panel's tools.
    /// </summary>
    private sealed class Bag
    {
        public readonly HandBagPanelController Panel;
        public readonly List<BagButtonController> Owners = new();
        public readonly List<Toggle> Categories = new();
        public readonly List<Toggle> Regions = new();
        public readonly List<Button> FilterButtons = new();
        public readonly List<Toggle[]> Tags = new();
        public readonly List<CardController[]> Cards = new();
        public readonly Button Sort;

        public Bag()
        {
            // The panel starts inactive, so the first Show in each test is also its first
            // activation.
            Panel = Add<HandBagPanelController>(null, "hand bag panel");
            Panel.gameObject.SetActive(false);
            // Two groups: one category toggle per bag, of which at most one is on, and one card
            // area toggle per bag.
            Panel.BagTogglesGroup = Add<ToggleGroup>(Panel.transform, "categories");
            Panel.HandBagsGroup = Add<ToggleGroup>(Panel.transform, "bags");
            string[] titles = { "Weapons", "Treasures" };
            string[][] cards = { new[] { "Sword", "Shield", "Bow" }, new[] { "Gold" } };
            for (int index = 0; index < titles.Length; index++)
            {
                BagButtonController owner = Add<BagButtonController>(Panel.transform, "bag button");
                owner.handBagPanel = Panel;
                owner.bagIndex = index;
                owner.Title = AddText(owner.transform, titles[index]);
                owner.Dropdown = AddChild(owner.transform, "dropdown");
                // An inactive Dropdown is a collapsed filter; F and the filter button make it
                // active.
                owner.Dropdown.SetActive(false);
                // The tag toggles go under the dropdown before GenerateToggles is called.
                Tags.Add(new[] { Tag(owner, "weapon", "Weapon"), Tag(owner, "coin", "Coin"), Tag(owner, "relic", "Relic") });
                owner.GenerateToggles();
                Panel.bagButtonControllers.Add(owner);
                Owners.Add(owner);
                // The filter button calls OnShowClassifyClick on its own bag's owner.
                FilterButtons.Add(AddButton(owner.transform, "filter", owner, nameof(BagButtonController.OnShowClassifyClick)));

                Toggle category = Add<Toggle>(Panel.BagTogglesGroup.transform, titles[index]);
                // The toggle joins its group before isOn is set. Turning the first one on
                // therefore turns the group's others off, leaving Weapons as the selected
                // category.
                category.group = Panel.BagTogglesGroup;
                category.isOn = index == 0;
                Categories.Add(category);

                Toggle region = Add<Toggle>(Panel.HandBagsGroup.transform, "bag area");
                region.group = Panel.HandBagsGroup;
                Regions.Add(region);
                // CardBagIndex links this hand's cards to bag index 0 or 1.
                HandBagController hand = Add<HandBagController>(region.transform, "hand bag");
                hand.CardBagIndex = index;
                // Each card's CardRender text is its name, and that name is what a focus on the
                // card speaks, e.g. "Sword".
                Cards.Add(Array.ConvertAll(cards[index], name =>
                {
                    CardController card = Add<CardController>(hand.transform, name);
                    card.cardRender = card.gameObject.AddComponent<CardRender>();
                    card.cardRender.text = AddText(card.transform, name);
                    return card;
                }));
            }

            // Only sort is kept as a field. The other tools are wired to SetHandIndex,
            // HandCardAutoSort and Hide, and close is added last.
            Sort = AddButton(Panel.transform, "sort", Panel, nameof(HandBagPanelController.SortCards));
            AddButton(Panel.transform, "confirm", Panel, nameof(HandBagPanelController.SetHandIndex));
            Panel.AutoClassify = Add<SpriteStateButton>(Panel.transform, "auto classify");
            // AutoClassify is a SpriteStateButton whose Button lives on the same object; Said
            // reads that Button.
            Panel.AutoClassify.button = Panel.AutoClassify.gameObject.AddComponent<Button>();
            AddButton(Panel.transform, "auto sort", Panel, nameof(HandBagPanelController.HandCardAutoSort));
            AddButton(Panel.transform, "close", Panel, nameof(HandBagPanelController.Hide));
        }

        private static Toggle Tag(BagButtonController owner, string type, string label)
        {
            // The object is named by tag type, the same strings the auto-classify lists use; its
            // text child holds the label that is spoken.
            Toggle tag = Add<Toggle>(owner.Dropdown.transform, type);
            AddText(tag.transform, label);
            return tag;
        }
    }
}
