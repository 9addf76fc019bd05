/*
 * Drives the story page and the point shop through their controllers' own handlers and the input
 * manager, with each screen's accessibility module configured into its patch, and checks what is
 * spoken. Both tests share one shape: install the patches, build the screen with the Ui helpers,
 * replace host statics under HostStatics, and reset the patch classes in a finally block. Tap
 * presses F1 for help and F2 for card details. After each screen is closed or disabled, the same
 * calls are repeated and the number of spoken lines must stay the same.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class StoryAndPointShopTests : KeyboardTest
{
    /// <summary>
    /// A clicked quest speaks its title, claim status, description, targets with their done states,
    /// reward and claim hint; sort, single claim and claim-all speak their results with the point
    /// total; F1 speaks the page help; after OnClose nothing more is spoken.
    /// </summary>
    [Fact]
    public void StoryPageSpeaksQuestsSortRewardsAndHelpUntilClosed()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new StoryAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        StoryAccessibilityPatch.Configure(module);
        // Declared after the module, so it is disposed first; both are disposed after the finally
        // block has reset the patch.
        using var host = new HostStatics();
        try
        {
            // The help's page title and description are read from the data pool's translations.
            GameApplication.datapool = new DataPool();
            GameApplication.datapool.translations["STORY_TITLE"] = "Tales of the court";
            GameApplication.datapool.translations["STORY_DESC"] = "Finish tales to earn points.";
            var page = new GameObject("story").AddComponent<StoryController>();
            page.Points = 100;
            page.PointCount = AddText(page.transform, "100");
            page.SortToggle = AddControl<Toggle>(page.transform, "Sort by state");
            page.AllReward = AddControl<Button>(page.transform, "Claim all");
            // Complete, with one of its two targets done; its 10 points bring the total from 100
            // to 110 once claimed.
            var plot = new QuestNode { id = 1, isComplete = true, point = 10,
                target = new[] { new QuestNode.Target { isComplete = true }, new QuestNode.Target() } };
            StoryItemController plotRow = AddQuest(page, "The vizier's plot", plot);
            // Its 5 points are what claim-all adds: 110 to 115.
            StoryItemController feastRow = AddQuest(page, "The feast", new QuestNode { id = 2, isComplete = true, point = 5 });
            // The game shows the clicked quest's detail.
            page.QuestTitle = AddText(page.transform, "The vizier's plot");
            page.QuestDesc = AddText(page.transform, "Uncover the plot.");
            page.QuestPoint = AddText(page.transform, "10");
            // The targets are spoken in this order, paired with the quest's target flags: first
            // complete, second not.
            page.QuestTargetItemContainer = Add<RectTransform>(page.transform, "targets");
            AddTarget(page.QuestTargetItemContainer, "Find the letter");
            AddTarget(page.QuestTargetItemContainer, "Confront the vizier");

            // OnEnable speaks nothing itself, since Spoken holds only the quest after the click.
            page.OnEnable();
            page.OnItemClicked(plotRow);
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections("The vizier's plot",
                parts.Text("story_page.status.claimable"), "Uncover the plot.",
                parts.Text("story_page.section.targets"),
                parts.Text("story_page.target.complete"), "Find the letter",
                parts.Text("story_page.target.incomplete"), "Confront the vizier",
                parts.Text("story_page.reward_points", "10"), parts.Text("story_page.claim_hint")) }, parts.Spoken);

            // With the toggle on, the sort is spoken as claimable first.
            page.SortToggle.isOn = true;
            page.OnSortClicked();
            Assert.Equal(parts.Text("story_page.sort_changed", parts.Text("story_page.sort.claimable_first")),
                parts.Spoken[^1]);

            // Claiming speaks the receipt, the new received status and the total 100 + 10 = 110.
            page.OnRewardClicked();
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("story_page.reward_received"),
                parts.Text("story_page.status.received"), parts.Text("story_page.point_count", "110")), parts.Spoken[^1]);

            page.OnRewardAllClicked();
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("story_page.all_rewards_received"),
                parts.Text("story_page.point_count", "115")), parts.Spoken[^1]);
            // A second claim-all finds nothing left, so it reports no change with the same 115.
            page.OnRewardAllClicked();
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("story_page.all_rewards_unchanged"),
                parts.Text("story_page.point_count", "115")), parts.Spoken[^1]);

            // Help speaks title, description, total and hints, then each control's label followed
            // by its own hint.
            Tap(Keys.f1Key);
            Assert.Equal(NativeButtonTextReader.JoinSections("Tales of the court", "Finish tales to earn points.",
                parts.Text("story_page.point_count", "115"), parts.Text("story_page.navigation_hint"),
                parts.Text("story_page.current_reward_hint"), "Sort by state",
                parts.Text("story_page.control.sort_hint"), "Claim all",
                parts.Text("story_page.control.all_reward_hint"), parts.Text("story_page.return_hint")),
                parts.Spoken[^1]);

            // After OnClose, reactivating by hand and repeating click, sort and F1 add nothing:
            // the count stays at the six lines heard so far.
            page.OnClose();
            page.gameObject.SetActive(true);
            page.OnItemClicked(feastRow);
            page.OnSortClicked();
            Tap(Keys.f1Key);
            Assert.Equal(6, parts.Spoken.Count);
        }
        finally
        {
            StoryAccessibilityPatch.Reset();
        }
    }

    /// <summary>
    /// Items are spoken when they take focus, F2 opens card details only for an item that links a
    /// card, a filter change is spoken at once when nothing is shown or else in front of the next
    /// focused item, F1 speaks help, and OnDisable silences it all.
    /// </summary>
    [Fact]
    public void PointShopSpeaksFocusedItemsFiltersHelpAndCardDetailsUntilDisabled()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new PointShopAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        PointShopAccessibilityPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (pointShop is the 17th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, module, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            // Focus through this input manager is what speaks the items.
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            GameApplication.datapool = new DataPool();
            GameApplication.datapool.translations["POINT_SHOP_TITLE"] = "The sultan's favours";
            var shop = new GameObject("shop").AddComponent<PointShopController>();
            shop.PointCount = AddText(shop.transform, "115");
            shop.OnlyShowBuy = AddControl<Toggle>(shop.transform, "Purchased");
            shop.OnlyShowUnBuy = AddControl<Toggle>(shop.transform, "Not purchased");
            // The card info panel starts hidden; F2 on an item with a linked card opens it with
            // that card.
            shop.CardInfo = new GameObject("card info").AddComponent<CardInfoNewController>();
            shop.CardInfo.gameObject.SetActive(false);
            var sealCard = new Card { id = 7, uid = 70 };
            // Not activated, so its current action is Use; it links sealCard.
            PointShopItemController seal = AddItem(shop, "Golden seal", "Start with a seal.", "50",
                new PointShopNode { id = 1, link_card_inst = sealCard }, activated: false);
            // Activated, so its state follows its name and its action is Take off; it links no
            // card.
            PointShopItemController robe = AddItem(shop, "Silk robe", "Worn at court.", "30",
                new PointShopNode { id = 2 }, activated: true);
            // Item text order: name, activated state when shown, description, cost, then the label
            // of whichever activate or deactivate button is visible.
            string sealText = NativeButtonTextReader.JoinSections("Golden seal", "Start with a seal.",
                parts.Text("point_shop.cost", "50"), parts.Text("point_shop.current_action", "Use"));
            string robeText = NativeButtonTextReader.JoinSections("Silk robe", parts.Text("point_shop.state.activated"),
                "Worn at court.", parts.Text("point_shop.cost", "30"), parts.Text("point_shop.current_action", "Take off"));

            // OnEnable speaks nothing itself; the first entry is the seal's focus.
            shop.OnEnable();
            input.SetSelectionGameObject(seal.gameObject);
            Assert.Equal(new[] { sealText }, parts.Spoken);
            Tap(Keys.f2Key);
            Assert.True(shop.CardInfo.gameObject.activeSelf);
            Assert.Same(sealCard, shop.CardInfo.Card);
            // Closed again so the robe's F2 starts from a hidden panel.
            shop.CardInfo.OnClose();

            input.SetSelectionGameObject(robe.gameObject);
            Assert.Equal(robeText, parts.Spoken[^1]);
            Tap(Keys.f2Key);
            // The robe links no card, so F2 speaks that card info is unavailable.
            Assert.Equal(parts.Text("point_shop.card_info_unavailable"), parts.Spoken[^1]);

            // A focused filter toggle is not an item: nothing is spoken for it.
            input.SetSelectionGameObject(shop.OnlyShowUnBuy.gameObject);
            // Still three lines: the seal, the robe and the unavailable notice.
            Assert.Equal(3, parts.Spoken.Count);
            // Both items are purchased, so "not yet purchased" shows none: the filter is spoken at once.
            shop.OnlyShowUnBuy.isOn = true;
            // Both items are hidden by hand, as the filter would, before ToggleFilter.
            seal.gameObject.SetActive(false);
            robe.gameObject.SetActive(false);
            shop.ToggleFilter();
            // With 0 items shown there is nothing to focus, so the change is spoken at once with
            // the count 0.
            Assert.Equal(parts.Text("point_shop.filter.changed", parts.Text("point_shop.filter.unpurchased"), 0),
                parts.Spoken[^1]);

            shop.OnlyShowUnBuy.isOn = false;
            shop.OnlyShowBuy.isOn = true;
            seal.gameObject.SetActive(true);
            robe.gameObject.SetActive(true);
            shop.ToggleFilter();
            // Nothing is spoken at once this time: the count stays at 4 until an item takes focus.
            Assert.Equal(4, parts.Spoken.Count);
            input.SetSelectionGameObject(seal.gameObject);
            // The held filter message, with its count of 2 visible items, is joined in front of
            // the seal's text.
            Assert.Equal(NativeButtonTextReader.JoinSections(
                parts.Text("point_shop.filter.changed", parts.Text("point_shop.filter.purchased"), 2), sealText),
                parts.Spoken[^1]);

            Tap(Keys.f1Key);
            Assert.Equal(NativeButtonTextReader.JoinSections("The sultan's favours",
                parts.Text("point_shop.point_count", "115"), parts.Text("point_shop.navigation_hint"),
                parts.Text("point_shop.submit_hint"), parts.Text("point_shop.filter_hint"),
                parts.Text("point_shop.card_info_hint"), parts.Text("point_shop.return_hint")), parts.Spoken[^1]);

            // After OnDisable, focus, F1 and F2 add nothing; the count stays at the six lines
            // above.
            shop.OnDisable();
            input.SetSelectionGameObject(robe.gameObject);
            Tap(Keys.f1Key);
            Tap(Keys.f2Key);
            Assert.Equal(6, parts.Spoken.Count);
        }
        finally
        {
            PointShopAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>
    /// A quest row under the page, holding its quest node, a back reference to the page and a title
    /// text.
    /// </summary>
    private static StoryItemController AddQuest(StoryController page, string title, QuestNode quest)
    {
        var row = Add<StoryItemController>(page.transform, title);
        row.Item = quest;
        row.StoryController = page;
        row.Title = AddText(row.transform, title);
        return row;
    }

    /// <summary>
    /// A target row under the container with its content text, read in order for the clicked quest.
    /// </summary>
    private static void AddTarget(Transform container, string content)
    {
        var target = Add<StoryTargetItemController>(container, content);
        target.Content = AddText(target.transform, content);
    }

    /// <summary>A purchased item: its Activate button shows until it is activated, then its Deactivate button.</summary>
    private static PointShopItemController AddItem(PointShopController shop, string name, string description,
        string cost, PointShopNode node, bool activated)
    {
        var item = new GameObject(name).AddComponent<PointShopItemController>();
        // The Button on the item's own object is what takes focus and so triggers its speech.
        item.gameObject.AddComponent<Button>();
        item.transform.SetParent(shop.transform);
        item.Item = node;
        item.Parent = shop;
        item.Name = AddText(item.transform, name);
        item.Desc = AddText(item.transform, description);
        item.Cost = AddText(item.transform, cost);
        item.Activated = AddChild(item.transform, "activated");
        item.Activated.SetActive(activated);
        item.BtnBuy = AddControl<Button>(item.transform, cost);
        // The buy button stays hidden because both items are purchased.
        item.BtnBuy.gameObject.SetActive(false);
        item.BtnActivate = AddControl<Button>(item.transform, "Use");
        // Exactly one of Use and Take off is visible, chosen by activated, and its label is the
        // current action spoken.
        item.BtnActivate.gameObject.SetActive(!activated);
        item.BtnDeactivate = AddControl<Button>(item.transform, "Take off");
        item.BtnDeactivate.gameObject.SetActive(activated);
        return item;
    }
}
