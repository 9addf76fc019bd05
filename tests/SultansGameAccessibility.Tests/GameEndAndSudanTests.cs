/*
 * Covers the end-of-game screen and three sultan-card screens: the breaker notice, the progress
 * overlay and the redraw. Each test configures one module and its patch, builds the screen from
 * game objects, calls the game's own methods and taps keys. It then checks parts.Spoken, parts.Log
 * or the current selection, and resets the patches in finally. The helpers at the end build
 * expected texts from localization keys through parts.Text, plus the cards and stage objects the
 * screens read.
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

public sealed class GameEndAndSudanTests : KeyboardTest
{
    [Fact]
    public void EndOfGameSpeaksEachStageTurnsTheEpiloguesAndLetsGoAtTheMainMenu()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new GameEndAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        GameEndAccessibilityPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (gameEnd is the 20th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, module, null!);
        using var host = new HostStatics();
        try
        {
            // Selection in this test goes straight through the host's EventSystem rather than
            // through the input manager.
            EventSystem events = host.Events;
            var end = new GameObject("over").AddComponent<OverNewController>();
            // Every stage starts inactive (see AddStep) and holds only the texts its speech uses.
            var opening = end.overNewStep1Controller = AddStep<OverNewStep1Controller>(end.transform);
            opening.Name = AddText(opening.transform, "The Sultan's end");
            opening.Title = AddText(opening.transform, "Executed at dawn");
            var picture = end.overNewStep2Controller = AddStep<OverNewStep2Controller>(end.transform);
            picture.Name = AddText(picture.transform, "The gallows");
            var story = end.overNewStep2StoryController = AddStep<OverNewStep2StoryController>(end.transform);
            story.StoryTitle = AddText(story.transform, "Your story");
            story.StoryText = AddText(story.transform, "You served the Sultan.");
            Button next = AddButton(story.transform, "Continue");
            story.AfterStoryContainer = Add<RectTransform>(story.transform, "pages");
            // Two page items, each with a content text, give the epilogue a page total of 2, the
            // total that Epilogue puts in every position text.
            foreach (string page in new[] { "Your wife fled.", "Your son rose." })
            {
                GameObject item = AddChild(story.AfterStoryContainer, page);
                item.AddComponent<OverNewAfterStoryItemController>().Content = AddText(item.transform, page);
            }
            var result = end.overNewStep3Controller = AddStep<OverNewStep3Controller>(end.transform);
            result.ExtraText = AddText(result.transform, "Level up");
            result.PointText = AddText(result.transform, "120 points");
            end.MainMenuButton = AddButton(result.transform, "Main menu").gameObject;

            // DoInit is an enumerator, and running MoveNext to the end performs the whole init
            // before the assert.
            var init = end.DoInit();
            while (init.MoveNext()) { }
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections("The Sultan's end", "Executed at dawn",
                parts.Text("game_end.advance_hint")) }, parts.Spoken);

            // Each DoNext moves one stage on; the picture stage speaks its name and the advance
            // hint.
            end.DoNext();
            Assert.Equal(NativeButtonTextReader.JoinSections("The gallows", parts.Text("game_end.advance_hint")),
                parts.Spoken[^1]);

            end.DoNext();
            Assert.Equal(NativeButtonTextReader.JoinSections("Your story", "You served the Sultan.",
                parts.Text("game_end.story_hint")), parts.Spoken[^1]);
            // Focusing Continue in the story stage speaks its label alone.
            events.SetSelectedGameObject(next.gameObject);
            Assert.Equal("Continue", parts.Spoken[^1]);

            end.DoNext();
            // OnAfterStoryShowed starts the epilogue at page 1 of 2.
            end.OnAfterStoryShowed();
            Assert.Equal(Epilogue(parts, 1, "Your wife fled."), parts.Spoken[^1]);
            // PageDown and PageUp turn the pages. The 7 speeches are the opening, the picture, the
            // story, Continue, and pages 1, 2 and 1.
            Tap(Keys.pageDownKey);
            Assert.Equal(Epilogue(parts, 2, "Your son rose."), parts.Spoken[^1]);
            Tap(Keys.pageUpKey);
            Assert.Equal(Epilogue(parts, 1, "Your wife fled."), parts.Spoken[^1]);
            Assert.Equal(7, parts.Spoken.Count);

            end.DoNext();
            // The result stage speaks the extra text, the points, the main menu button's label and
            // the activate hint.
            end.OnResultShowed();
            Assert.Equal(NativeButtonTextReader.JoinSections("Level up", "120 points", "Main menu",
                parts.Text("game_end.activate_hint")), parts.Spoken[^1]);
            events.SetSelectedGameObject(end.MainMenuButton);
            Assert.Equal("Main menu", parts.Spoken[^1]);
            // After the epilogue stage PageUp turns no page, so the count stays at 9: the 7 above,
            // the result stage and Main menu.
            Tap(Keys.pageUpKey);
            Assert.Equal(9, parts.Spoken.Count);

            // The focus memory would silence the button anyway: the log tells that the screen was let go.
            result.OnMain();
            Assert.Contains(parts.Log, line => line.StartsWith("GAME_END_MODULE_INACTIVE"));
            // OnMain also hides the end screen's object.
            Assert.False(end.gameObject.activeSelf);
        }
        finally
        {
            GameEndAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void SudanNoticeIsSpokenOnceAndEnterClicksThroughTheWait()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        // This module takes no localization, so the notice text is spoken as it stands.
        using var module = new SudanBreakerAccessibilityModule(parts.Speech, parts.Diagnostic);
        SudanBreakerAccessibilityPatch.Configure(module);
        try
        {
            var breaker = new GameObject("breaker").AddComponent<SudanBreakerNewController>();
            breaker.Notice = AddText(breaker.transform, "The Sultan breaks his seal.");

            breaker.ValidateNotice();
            // A second ValidateNotice with the same notice adds no speech.
            breaker.ValidateNotice();
            Assert.Equal(new[] { "The Sultan breaks his seal." }, parts.Spoken);

            // WaitClick opens a click promise. Enter resolves it, which leaves ClickPromise null
            // and writes the consumed line to the log.
            breaker.WaitClick();
            Tap(Keys.enterKey);
            Assert.Null(breaker.ClickPromise);
            Assert.Contains("SUDAN_BREAKER_WAIT_CONSUMED", parts.Log);

            // Once the controller is destroyed, Enter is let go: a live key with no wait would log the press as ignored.
            breaker.WaitClick();
            // The controller is destroyed while a wait is open. The Enter after that leaves no
            // ignored-press line and adds no speech.
            breaker.OnDestroy();
            Tap(Keys.enterKey);
            Assert.DoesNotContain(parts.Log, line => line.StartsWith("SUDAN_BREAKER_SUBMIT_IGNORED"));
            Assert.Single(parts.Spoken);
        }
        finally
        {
            SudanBreakerAccessibilityPatch.Reset();
        }
    }

    [Fact]
    public void SudanProgressSpeaksTheOverviewAndCyclesTheGroupsWhileOnTop()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new SudanProgressAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        SudanProgressAccessibilityPatch.Configure(module);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var data = GameApplication.datapool = new DataPool();
            // Two card data share the name Conquest, and the groups form by name, not by id.
            data.cardDatas[101] = new CardData { name = "Conquest", rare = 1 };
            data.cardDatas[102] = new CardData { name = "Feast", rare = 2 };
            data.cardDatas[103] = new CardData { name = "Conquest", rare = 4 };
            var player = GameApplication.player = new Player();
            // Trace: the pool holds 101, 102, 101 and 103, with 101 in sudan_card_pool and 102 on
            // the desk. The expected groups put the stone Conquest (rare 1) and the copper Feast
            // (rare 2) in the first slot. The leftover gold (rare 4) and stone Conquest go in
            // Conquest's second slot, gold first, and Feast's second slot is none.
            foreach (int id in new[] { 101, 102, 101, 103 }) player.sudan_pool_cards.Add(id);
            player.sudan_card_pool.Add(new Card { id = 101 });
            var desk = GameController.Inst = new GameObject("desk").AddComponent<GameController>();
            desk.currentSudanCards.Add(new Card { id = 102 });
            var wizard = new GameObject("wizard").AddComponent<WizardController>();
            wizard.ShowSudanCard = AddChild(wizard.transform, "sudan cards");
            wizard.ShowSudanCard.SetActive(false);
            wizard.LifeText = AddText(wizard.transform, "12 days left");
            // The overlay's ActiveControl goes on top of the stack, and the keys below act only
            // while it stays there.
            input.activePanelManager.activeControlStack.Push(wizard.ShowSudanCard.AddComponent<ActiveControl>());

            // The overview carries the life text, then 2 and 4. These match the one card in each
            // of sudan_card_pool and currentSudanCards, against the four pool entries.
            wizard.ShowAllSudanCard();
            Assert.Equal(new[] { parts.Text("sudan_progress.overview", "12 days left", 2, 4) }, parts.Spoken);

            string none = parts.Text("sudan_progress.none");
            string conquest = parts.Text("sudan_progress.group", "Conquest", Rank(parts, "stone"),
                Rank(parts, "gold") + parts.Text("sudan_progress.separator") + Rank(parts, "stone"));
            string feast = parts.Text("sudan_progress.group", "Feast", Rank(parts, "copper"), none);
            // Three PageDowns go Conquest, Feast, Conquest, wrapping after the second group, and
            // PageUp goes back to Feast.
            foreach (var key in new[] { Keys.pageDownKey, Keys.pageDownKey, Keys.pageDownKey, Keys.pageUpKey })
                Tap(key);
            Tap(Keys.f1Key);
            Assert.Equal(new[] { conquest, feast, conquest, feast, parts.Text("sudan_progress.help") },
                parts.Spoken.Skip(1));

            // Another panel over the overlay: the keys are the other panel's.
            input.activePanelManager.activeControlStack.Push(new GameObject("confirm").AddComponent<ActiveControl>());
            // While the other panel is on top neither key speaks, so after the pop the count is
            // still 6.
            Tap(Keys.pageDownKey);
            Tap(Keys.f1Key);
            input.activePanelManager.activeControlStack.Pop();
            Assert.Equal(6, parts.Spoken.Count);

            // Across hiding, showing again and OnDisable, the count rises by exactly one, to 7.
            wizard.HideAllSudanCard();
            Tap(Keys.pageDownKey);
            wizard.ShowAllSudanCard();
            wizard.OnDisable();
            Tap(Keys.pageDownKey);
            Tap(Keys.f1Key);
            Assert.Equal(7, parts.Spoken.Count);
        }
        finally
        {
            SudanProgressAccessibilityPatch.Reset();
        }
    }

    [Fact]
    public void SudanRedrawSpeaksEligibleCardsWithHelpOnceAndHoldsVerticalMoves()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        var module = new SudanRedrawAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        SudanRedrawAccessibilityPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (sudanRedraw is the 4th).
        SelectableSelectionPatch.Configure(null!, null!, null!, module, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            EventSystem events = host.Events;
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var desk = GameController.Inst = new GameObject("desk").AddComponent<GameController>();
            var dropper = new GameObject("redraw").AddComponent<WizardRedrawDropper>();
            // Bag 1 is marked as having qualified cards, and every card from AddSudanCard is in
            // bag 1.
            dropper.qualified_bags_has_cards.Add(1);
            CardController plague = AddSudanCard(desk, "Plague", uid: 7, life: 3);
            CardController war = AddSudanCard(desk, "War", uid: 8, life: 1);
            // Explicit navigation gives War an Up target, Plague, so the Up moves below have
            // somewhere to go.
            war.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = plague, selectOnLeft = plague };
            input.activePanelManager.activeControlStack.Push(dropper);
            dropper.OnActive();

            // Help is joined only to the first selection, and War's selection comes alone. The
            // countdown is card_vanishing 5 minus life: 5 - 3 = 2 for Plague and 5 - 1 = 4 for
            // War.
            events.SetSelectedGameObject(plague.gameObject);
            events.SetSelectedGameObject(war.gameObject);
            Assert.Equal(new[]
            {
                NativeButtonTextReader.JoinSections(Selection(parts, "Plague", 2), parts.Text("sudan_redraw.help")),
                Selection(parts, "War", 4),
            }, parts.Spoken);

            // While the redraw screen is active, the Up move is marked used and focus stays on
            // War.
            var up = Arrow(MoveDirection.Up);
            war.OnMove(up);
            Assert.True(up.used);
            Assert.Same(war.gameObject, events.currentSelectedGameObject);

            // After OnDeactive the same Up move reaches Plague through the navigation and speaks
            // nothing, even though the object is active.
            dropper.OnDeactive();
            dropper.gameObject.SetActive(true);
            Move(war, MoveDirection.Up);
            Assert.Same(plague.gameObject, events.currentSelectedGameObject);
            Assert.Equal(2, parts.Spoken.Count);
        }
        finally
        {
            SudanRedrawAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>
    /// The position text takes the page number and the total of 2 pages set up in the test.
    /// </summary>
    private static string Epilogue(PluginParts parts, int page, string text) =>
        NativeButtonTextReader.JoinSections(parts.Text("game_end.after_story_position", page, 2), text,
            parts.Text("game_end.after_story_hint"));

    /// <summary>
    /// Every rank text counts one card, because each group slot in the test holds one card per
    /// rarity.
    /// </summary>
    private static string Rank(PluginParts parts, string rarity) =>
        parts.Text("sudan_progress.rank_count", parts.Text("desktop.card_rarity." + rarity), 1);

    /// <summary>
    /// AddSudanCard's cards all have rare 3, which is spoken with the silver rarity key.
    /// </summary>
    private static string Selection(PluginParts parts, string name, int countdown) =>
        parts.Text("sudan_redraw.selection",
            parts.Text("desktop.card_summary", name, parts.Text("desktop.card_rarity.silver")), countdown);

    /// <summary>
    /// The card id is 300 plus uid, for example 307 for uid 7. Bag 1 and card_vanishing 5 feed the
    /// eligibility and countdown checks.
    /// </summary>
    private static CardController AddSudanCard(GameController desk, string name, int uid, int life)
    {
        var card = new Card { id = 300 + uid, uid = uid, bag = 1, life = life,
            data = new CardData { name = name, rare = 3, card_vanishing = 5 } };
        desk.currentSudanCards.Add(card);
        var controller = new GameObject(name).AddComponent<CardController>();
        controller.card = card;
        return controller;
    }

    /// <summary>
    /// The child is named after the component type and made inactive before the component is added.
    /// </summary>
    private static T AddStep<T>(Transform parent) where T : Component, new()
    {
        GameObject step = AddChild(parent, typeof(T).Name);
        step.SetActive(false);
        return step.AddComponent<T>();
    }
}
