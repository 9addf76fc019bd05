/*
 * Covers the help button and help panel, notification history and queued notices, story bubbles,
 * and merging and splitting hand card stacks. Each test configures its modules through their
 * patches, builds desk objects, calls the game's methods or taps keys, and checks parts.Spoken or
 * the Tolk outputs. Patches are reset in finally. The helpers at the end build cards with a render
 * text, hidden story bubbles, a note list with a hidden close button, and notes under its
 * container.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class HelpNotificationSplitTests : KeyboardTest
{
    [Fact]
    public void DeskHelpButtonSpeaksTheOverlayOrTheGameHelpTexts()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new HelpPanelAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        HelpPanelAccessibilityPatch.Configure(module);
        using var host = new HostStatics();
        try
        {
            GameApplication.datapool = new DataPool();
            GameApplication.datapool.translations["MAIN_HELP_STORY_PROMPT"] = "Stories unfold here.";
            // While the overlay holds no text, the desk help speaks these two prompts after the
            // help panel title.
            GameApplication.datapool.translations["MAIN_HELP_BAG_PROMPT"] = "Your bag holds your cards.";
            var desk = new GameObject("desk").AddComponent<GameController>();
            // The overlay starts hidden, and only the button's listener shows it.
            GameObject overlay = AddChild(desk.transform, "overlay");
            overlay.SetActive(false);
            desk.HelpBtn = AddChild(desk.transform, "help");
            Button button = desk.HelpBtn.AddComponent<Button>();
            // The scene's own listener shows the overlay.
            button.onClick.AddPersistentListener(overlay, "SetActive", true);

            // OnActive runs before the first submit.
            desk.OnActive();
            // The overlay has no text yet, so the game's help translations are spoken.
            button.OnSubmit(new BaseEventData(EventSystem.current));
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections(parts.Text("help_panel.title"),
                "Stories unfold here.", "Your bag holds your cards.") }, parts.Spoken);

            overlay.SetActive(false);
            // Once the overlay holds text, the same button speaks that text instead.
            AddText(overlay.transform, "Drag cards onto rites.");
            button.OnSubmit(new BaseEventData(EventSystem.current));
            Assert.Equal("Drag cards onto rites.", parts.Spoken[^1]);
        }
        finally
        {
            HelpPanelAccessibilityPatch.Reset();
        }
    }

    [Fact]
    public void HelpPanelSpeaksTheOverviewThenEachPageUntilDisabled()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new HelpPanelAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        HelpPanelAccessibilityPatch.Configure(module);
        using var host = new HostStatics();
        try
        {
            GameApplication.datapool = new DataPool();
            // The title key ends in the slide name, rite, and its value starts every page's
            // speech.
            GameApplication.datapool.translations["MOBILE_ESCPANEL_HELP_SLIDE_TITLE_rite"] = "Rites";
            GameApplication.datapool.translations["RITE_HELP_MAIN_PROMPT"] = "A rite takes cards.";
            GameApplication.datapool.translations["RITE_HELP_TIME_PROMPT"] = "It runs for days.";
            var panel = new GameObject("help").AddComponent<HelpPanelController>();
            panel.gameObject.SetActive(false);
            AddText(panel.transform, "Choose a topic.");
            // There are three pages: the first has text and the other two only a res. Page 2 is
            // expected to speak the two RITE_HELP prompts and page 3 the image-only text.
            panel.slides["rite"] = new[]
            {
                new HelpPanelController.Slide { text = "Put a card in each slot." },
                new HelpPanelController.Slide { res = "rite_1" },
                new HelpPanelController.Slide { res = "rite_2" },
            };

            // The overview spoken on show is the panel's own text child.
            panel.OnShow();
            Assert.Equal(new[] { "Choose a topic." }, parts.Spoken);

            // ShowSlide opens the rite slides at page 1 of 3.
            panel.ShowSlide("rite");
            Assert.Equal(Page(parts, 1, "Put a card in each slot."), parts.Spoken[^1]);
            panel.OnNext();
            Assert.Equal(Page(parts, 2, NativeButtonTextReader.JoinSections("A rite takes cards.", "It runs for days.")),
                parts.Spoken[^1]);
            panel.OnNext();
            Assert.Equal(Page(parts, 3, parts.Text("help_panel.image_only")), parts.Spoken[^1]);
            // At the last page, Next turns nothing and says nothing.
            panel.OnNext();
            // Still 4: the overview and pages 1, 2 and 3.
            Assert.Equal(4, parts.Spoken.Count);

            // After OnDisable, OnPrev is silent.
            panel.OnDisable();
            panel.OnPrev();
            Assert.Equal(4, parts.Spoken.Count);
        }
        finally
        {
            HelpPanelAccessibilityPatch.Reset();
        }

        // Every page speaks the slide title, the page position out of 3 and the page text.
        static string Page(PluginParts parts, int number, string text) => NativeButtonTextReader.JoinSections(
            "Rites", parts.Text("help_panel.page", number, 3), text);
    }

    [Fact]
    public void NotificationHistorySpeaksItsOverviewItemsAndCloseButtonWhileUnfolded()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new NotificationAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        NotificationLifecyclePatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (notification is the 13th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, module, null!, null!, null!, null!, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            // AddHistory hides the close button and hands the list to the desk.
            NoteListController history = AddHistory(out GameController desk);
            NoteItemController gold = AddNote(history, "You gained 5 gold.");
            // A note with empty text that isn't interactable is spoken as the unreadable text plus
            // the disabled suffix.
            NoteItemController blank = AddNote(history, string.Empty);
            blank.interactable = false;
            Button close = history.CloseBtn.AddComponent<Button>();
            AddText(close.transform, "Back");
            // desk.Start runs before the history is unfolded.
            desk.Start();

            // Focus is on the gold note before Unfold, so the overview is joined with that note.
            input.SetSelectionGameObject(gold.gameObject);
            history.Unfold();
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections(parts.Text("notification.overview"),
                "You gained 5 gold.") }, parts.Spoken);

            input.SetSelectionGameObject(blank.gameObject);
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("notification.unreadable"),
                parts.Text("notification.disabled_suffix")), parts.Spoken[^1]);
            input.SetSelectionGameObject(close.gameObject);
            // The close button is spoken by its label text, Back.
            Assert.Equal("Back", parts.Spoken[^1]);

            // After Fold the focus change is silent, and the count stays at 3.
            history.Fold();
            input.SetSelectionGameObject(gold.gameObject);
            Assert.Equal(3, parts.Spoken.Count);

            // The history button unfolds it again: the overview comes once, before the focused note.
            history.Show();
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("notification.overview"),
                "You gained 5 gold."), parts.Spoken[^1]);
            Assert.Equal(4, parts.Spoken.Count);

            // Under another panel the history is not the screen in use: its focus stays silent.
            input.activePanelManager.activeControlStack.Push(new GameObject("menu").AddComponent<ESCGameController>());
            // The count is still 4 with the escape menu controller on top.
            input.SetSelectionGameObject(close.gameObject);
            Assert.Equal(4, parts.Spoken.Count);
        }
        finally
        {
            NotificationLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void NewNotesAndPopUpsAreQueuedOnceEach()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new NotificationAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        NotificationLifecyclePatch.Configure(module);
        using var host = new HostStatics();
        try
        {
            NoteListController history = AddHistory(out GameController desk);
            // The note item starts with no text, and its Note is GetCard, id 7, uid 70, count 2.
            NoteItemController item = AddNote(history, string.Empty);
            item.Note = new Note { type = NoteType.GetCard, id = 7, uid = 70, count = 2 };
            var story = new GameObject("story").AddComponent<StoryNotifyController>();
            AddText(story.transform, "The vizier plots.");
            var achievement = new GameObject("achievement").AddComponent<AchievementNotifyController>();
            AddText(achievement.transform, "First night survived.");
            desk.Start();

            // A fresh player's AddNote uses the same type, id, uid and count as the item's Note.
            new Player().AddNote(NoteType.GetCard, 7, 70, 2);
            // FormatText twice with the same text still queues it once.
            item.FormatText("You gained 2 swords.");
            item.FormatText("You gained 2 swords.");
            story.Show(new StoryNotifyController.Notice { id = 1 });
            // Each notice is queued after Show and OnAnimationDone and is read from its
            // controller's text child.
            story.OnAnimationDone();
            achievement.Show(new AchievementNotifyController.Notice { id = 4 });
            achievement.OnAnimationDone();

            // Three outputs come in order, each with false as the second value, Tolk's interrupt
            // flag, so none cuts off the one before.
            Assert.Equal(new[] { ("You gained 2 swords.", false), ("The vizier plots.", false),
                ("First night survived.", false) }, parts.Tolk.Outputs);
        }
        finally
        {
            NotificationLifecyclePatch.Reset();
        }
    }

    [Fact]
    public void StoryBubblesSpeakTheirTextAndTheThinkingCardItsContent()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        // One module serves the card, rite and think bubble patches.
        var module = new DesktopStoryBubbleNarrationModule(parts.Speech, parts.Diagnostic);
        CardStoryBubbleNarrationPatch.Configure(module);
        RiteStoryBubbleNarrationPatch.Configure(module);
        ThinkStoryBubbleNarrationPatch.Configure(module);
        using var host = new HostStatics();
        try
        {
            var card = new GameObject("card").AddComponent<CardController>();
            (card.Pop, card.PopText) = AddBubble(card.transform);
            var rite = new GameObject("rite").AddComponent<RiteController>();
            (rite.Pop, rite.PopText) = AddBubble(rite.transform);
            var think = new GameObject("think").AddComponent<ThinkController>();
            (think.Pop, think.PopText) = AddBubble(think.transform);
            // The thinking card's bubble isn't on it; a card without one says nothing.
            var thinking = new GameObject("thinking").AddComponent<CardController>();
            // The thinking card has no bubble of its own; its id and uid match the player's
            // ithink_card set below.
            thinking.card = new Card { id = 3, uid = 30 };
            var bare = new GameObject("bare").AddComponent<CardController>();
            // The bare card matches no thinking card and has no bubble, so it has to stay silent.
            bare.card = new Card { id = 4, uid = 40 };
            GameApplication.player = new Player { ithink_card = new Card { id = 3, uid = 30 } };

            card.ShowPop("I remember the sea.");
            rite.ShowPop("The rite is done.");
            think.ShowPop("What if the Sultan knew?");
            thinking.ShowPop("I must decide tonight.");
            bare.ShowPop("Unseen words.");

            // Five ShowPop calls give four speeches, and the bare card's words are the missing
            // one.
            Assert.Equal(new[] { "I remember the sea.", "The rite is done.", "What if the Sultan knew?",
                "I must decide tonight." }, parts.Spoken);
        }
        finally
        {
            CardStoryBubbleNarrationPatch.Reset();
            RiteStoryBubbleNarrationPatch.Reset();
            ThinkStoryBubbleNarrationPatch.Reset();
        }
    }

    [Fact]
    public void HandCardsMergeWithEnterAndSplitWithC()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        // The split module is handed to the desktop module, and both are disposed at the end.
        using var split = new CardStackSplitAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        using var desktop = new DesktopAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic, split,
            new Audio.BrowseCuePlayer(Path.Combine(AppContext.BaseDirectory, "sounds", "prompt.wav"), parts.Diagnostic));
        DesktopLifecyclePatch.Configure(desktop, parts.Diagnostic);
        CardStackSplitAccessibilityPatch.Configure(split);
        // Only the desk takes part in the selection fan-out (desktop is the 8th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, desktop, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var desk = new GameObject("desk").AddComponent<GameController>();
            desk.hand = AddChild(desk.transform, "hand").transform;
            // AddCard's uid is id × 10 + count, giving 53, 51 and 61, so the two Sword cards
            // differ.
            CardController stack = AddCard(desk, "Sword", id: 5, count: 3);
            CardController single = AddCard(desk, "Sword", id: 5, count: 1);
            CardController coin = AddCard(desk, "Coin", id: 6, count: 1);
            desk.Start();

            // Enter on a single card enters merge mode, a second Enter cancels it, and a third
            // enters it again.
            input.SetSelectionGameObject(single.gameObject);
            Enter(single);
            Assert.Equal(parts.Text("card_operation.merge_mode"), parts.Spoken[^1]);
            Enter(single);
            Assert.Equal(parts.Text("card_operation.merge_cancelled"), parts.Spoken[^1]);
            Enter(single);
            input.SetSelectionGameObject(stack.gameObject);
            // Enter on the 3-card stack merges the single card into it, spoken as Sword with count
            // 4.
            Enter(stack);
            Assert.Equal(parts.Text("card_operation.merge_completed",
                NativeButtonTextReader.JoinSections("Sword", parts.Text("desktop.card_count", 4))), parts.Spoken[^1]);

            // Trace of splitting the stack of 4: the pairs spoken are (1, 3), then (3, 1) after
            // three Rights. A fourth Right adds no speech, Left gives (2, 2), and Enter leaves 2
            // on the stack. Each pair sums to 4.
            Tap(Keys.cKey);
            Assert.Equal(parts.Text("card_operation.split_mode", 1, 3), parts.Spoken[^1]);
            Move(stack, MoveDirection.Right);
            Move(stack, MoveDirection.Right);
            Move(stack, MoveDirection.Right);
            Assert.Equal(parts.Text("card_operation.split_quantity", 3, 1), parts.Spoken[^1]);
            int spoken = parts.Spoken.Count;
            Move(stack, MoveDirection.Right);
            Assert.Equal(spoken, parts.Spoken.Count);
            Move(stack, MoveDirection.Left);
            Enter(stack);
            Assert.Equal(parts.Text("card_operation.split_completed", 2, 2), parts.Spoken[^1]);
            Assert.Equal(2, stack.card.count);

            Tap(Keys.cKey);
            // OnCancel during split mode cancels the split.
            stack.OnCancel(new BaseEventData(EventSystem.current));
            Assert.Equal(parts.Text("card_operation.split_cancelled"), parts.Spoken[^1]);

            input.SetSelectionGameObject(coin.gameObject);
            // A card with count 1 can't be split.
            Tap(Keys.cKey);
            Assert.Equal(parts.Text("card_operation.split_unavailable"), parts.Spoken[^1]);
        }
        finally
        {
            DesktopLifecyclePatch.Reset();
            CardStackSplitAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>
    /// Enter is held down while OnSubmit runs and released after it.
    /// </summary>
    private void Enter(CardController card)
    {
        Press(Keys.enterKey);
        card.OnSubmit(new BaseEventData(EventSystem.current));
        Release(Keys.enterKey);
    }

    /// <summary>
    /// Cards go under desk.hand with a render text holding the name.
    /// </summary>
    private static CardController AddCard(GameController desk, string name, int id, int count)
    {
        var card = Add<CardController>(desk.hand, name);
        card.card = new Card { id = id, uid = id * 10 + count, count = count };
        card.cardRender = card.gameObject.AddComponent<CardRender>();
        card.cardRender.text = AddText(card.transform, name);
        return card;
    }

    /// <summary>A hidden story bubble and its text.</summary>
    private static (GameObject Bubble, TMP_Text Text) AddBubble(Transform owner)
    {
        GameObject bubble = AddChild(owner, "pop");
        TMP_Text text = AddText(bubble.transform, string.Empty);
        // The text is added before the bubble is hidden.
        bubble.SetActive(false);
        return (bubble, text);
    }

    /// <summary>A desk with its note list (close button hidden, items under the container).</summary>
    private static NoteListController AddHistory(out GameController desk)
    {
        desk = new GameObject("desk").AddComponent<GameController>();
        var history = Add<NoteListController>(desk.transform, "notes");
        desk.noteListController = history;
        history.NoteContainer = AddChild(history.transform, "container").transform;
        history.CloseBtn = AddChild(history.transform, "close");
        history.CloseBtn.SetActive(false);
        return history;
    }

    /// <summary>
    /// Notes go under the list's container, each with a text child.
    /// </summary>
    private static NoteItemController AddNote(NoteListController history, string text)
    {
        var item = Add<NoteItemController>(history.NoteContainer, "note");
        item.Text = AddText(item.transform, text);
        return item;
    }
}
