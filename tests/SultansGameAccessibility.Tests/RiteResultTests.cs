/*
 * Drives the rite result panel and its two dice prompts through the game's own methods, focus
 * calls and click handlers, with the accessibility modules configured into the Harmony patches. It
 * checks what the recording screen reader receives and with which interrupt flag. Every test runs
 * inside WithScreen, which installs the patches once, swaps in a fresh event system and input
 * manager, and resets the three patch classes in its finally block so the next test starts with no
 * module wired in. WithResultPanel builds the panel closed and hands it to the body; AddDicePrompt
 * and Call add the dice-count prompt and invoke its private handlers by reflection.
 */
using System.Reflection;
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

public sealed class RiteResultTests
{
    /// <summary>
    /// Follows one result from opening to close: the overview is a single joined utterance, later
    /// text is spoken on its own, and the auto-play toggle and focus are spoken only until OnClose.
    /// </summary>
    [Fact]
    public void SettlementSpeaksTheOverviewThenNewTextAutoPlayAndFocusUntilTheCloseLetsItGo()
    {
        WithResultPanel((parts, panel) =>
        {
            // Queued before Settlement so DoNext has a line to reveal; the overview covers only
            // the text already shown.
            panel.pendingResults.Add("The bride smiles.");
            // Focus is on Next before Settlement, so the overview ends with the focused button's
            // label, and Spoken holds just that one entry.
            GameApplication.input.SetSelectionGameObject(panel.btnNext.gameObject);

            panel.Settlement();
            // dice_prompt is formatted with the panel's dice prompt text, and the whole overview
            // is one entry, so nothing else was said.
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections(parts.Text("rite_result.overview"), "Wedding",
                "The feast begins.", parts.Text("rite_result.dice_prompt", "Roll for charm"), "Next") }, parts.Spoken);

            // DoNext reveals the queued line, and only that new text is spoken, not the whole
            // result again.
            panel.DoNext();
            Assert.Equal("The bride smiles.", parts.Spoken[^1]);

            // Appended dice prompt text is queued with interrupt false, so it follows what is
            // being read instead of cutting it off.
            panel.AppendDicePrompt("Charm 4 needed.");
            Assert.Equal(("Charm 4 needed.", false), parts.Tolk.Outputs[^1]);

            // The auto-play button has no label, so its spoken name comes from the catalog, joined
            // with its on or off state.
            string autoOff = NativeButtonTextReader.JoinSections(parts.Text("rite_result.control.auto"), parts.Text("settings.state_off"));
            Assert.Equal(autoOff, Said(parts, panel.autoPlayButton.button));
            // Toggling speaks the new state at once, without a new focus event.
            panel.OnAutoPlay();
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_result.control.auto"),
                parts.Text("settings.state_on")), parts.Spoken[^1]);
            // Said clears the focus first, so Next is spoken again although it held the focus
            // before.
            Assert.Equal("Next", Said(parts, panel.btnNext));
            // A further selection event for the focused control is not spoken again.
            Assert.Null(parts.SpokenBy(() => panel.btnNext.OnSelect(new BaseEventData(EventSystem.current))));

            // Another panel on top of the result: its focus is not the result's.
            var stack = GameApplication.input.activePanelManager.activeControlStack;
            // Pushing an ActiveControl makes another panel the top of the stack, and focus on the
            // result panel is then silent.
            stack.Push(new GameObject("other panel").AddComponent<ActiveControl>());
            Assert.Null(Said(parts, panel.autoPlayButton.button));
            // Popping puts the result panel back on top, so the silence after OnClose comes from
            // the close alone.
            stack.Pop();

            // Reactivating the panel by hand without Settlement does not bring speech back, so
            // focusing the auto-play button says nothing.
            panel.OnClose();
            panel.gameObject.SetActive(true);
            Assert.Null(Said(parts, panel.autoPlayButton.button));
        });
    }

    /// <summary>
    /// A changed card and a card reward that arrive while the result is open are spoken without
    /// interrupt; the next Settlement overview is queued behind the reward, and after that one
    /// utterance speech interrupts again.
    /// </summary>
    [Fact]
    public void AChangedCardAndACardRewardAreQueuedAndTheNextOverviewWaitsBehindTheReward()
    {
        WithResultPanel((parts, panel) =>
        {
            panel.Settlement();
            // The op card is parented under panel.opCards, which WithResultPanel created.
            var card = Add<OpCardNewController>(panel.opCards, "op card");
            card.CardData = new Card { id = 7, uid = 70, data = new CardData { name = "Sword" } };
            card.PopText = AddText(card.transform, "Sharpness +1");
            // The pop text starts hidden; ShowPop reveals it, and the card name is spoken with
            // that text.
            card.PopText.gameObject.SetActive(false);

            card.ShowPop();
            Assert.Equal((NativeButtonTextReader.JoinSections("Sword", "Sharpness +1"), false), parts.Tolk.Outputs[^1]);

            // A fresh Player is set on GameApplication; HostStatics restores the previous one
            // afterwards.
            var player = GameApplication.player = new Player();
            player.cards.Add(new Card { id = 9, uid = 90, data = new CardData { name = "Ring" } });
            // The card with id 9 and uid 90 is in player.cards before the note with the same ids
            // is added, and the reward is spoken with its name, Ring.
            player.AddNote(NoteType.GetCard, 9, 90, 1);
            Assert.Equal((parts.Text("rite_result.card_reward", "Ring"), false), parts.Tolk.Outputs[^1]);

            // A second Settlement right after the reward is queued with interrupt false, so it
            // does not cut the reward off.
            panel.Settlement();
            Assert.False(parts.Tolk.Outputs[^1].Interrupt);
            // The reward's protection is used up by that overview.
            Assert.Equal("Next", Said(parts, panel.btnNext));
            // Next, focused after that overview, interrupts again: the protection lasted one
            // utterance.
            Assert.True(parts.Tolk.Outputs[^1].Interrupt);
        });
    }

    /// <summary>
    /// The preparation prompt's tips are queued once, after its show animation; a repeated
    /// animation-done callback adds nothing, and after Hide an animation-done without Show stays
    /// silent.
    /// </summary>
    [Fact]
    public void ThePreparationPromptQueuesItsTipsOnceAfterItsAnimationUntilItHides()
    {
        WithScreen(parts =>
        {
            // Only the dice module is configured; the prompt here needs neither the result module
            // nor the selection fan-out.
            using var module = new RiteResultDiceAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
            RiteResultDiceAccessibilityPatch.Configure(module);
            var prompt = new GameObject("dice preparation").AddComponent<RiteResultDicePromptController>();
            // The prompt starts inactive, so Show is what opens it.
            prompt.gameObject.SetActive(false);
            prompt.DempDiceTips = AddText(prompt.transform, "Prepare your dice.");

            prompt.Show();
            prompt.OnAnimationDone();
            // A second callback for the same showing must not repeat the tips.
            prompt.OnAnimationDone();
            Assert.Equal(new[] { ("Prepare your dice.", false) }, parts.Tolk.Outputs);

            prompt.Hide();
            // Reactivating by hand is not a Show, so the following animation-done adds nothing and
            // Outputs keeps its single entry.
            prompt.gameObject.SetActive(true);
            prompt.OnAnimationDone();
            Assert.Single(parts.Tolk.Outputs);
        });
    }

    /// <summary>
    /// The dice-count prompt over an open result panel speaks its overview, moves through its
    /// controls with the arrow keys, speaks each add and cancel, routes confirm only from the
    /// result's Next button, and after a gold confirm stays silent on focus.
    /// </summary>
    [Fact]
    public void TheDiceCountPromptSpeaksItsStateCyclesItsControlsAndLetsGoOnConfirmation()
    {
        WithResultPanel((parts, panel) =>
        {
            using var module = new RiteResultDiceAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
            RiteResultDiceAccessibilityPatch.Configure(module);
            // The dice module fills the 12th slot of the selection fan-out, so focus and arrow
            // moves inside the prompt are spoken by it.
            SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
                null!, module, null!, null!, null!, null!, null!, null!, null!, null!, null!);
            // The desk holds this panel as its riteResultPanel and is set as GameController.Inst;
            // HostStatics puts the previous desk back.
            var desk = new GameObject("desk").AddComponent<GameController>();
            GameController.Inst = desk;
            // WithResultPanel leaves the panel closed, and the prompt is its child, so it is
            // activated here.
            panel.gameObject.SetActive(true);
            desk.riteResultPanel = panel;
            // While the prompt is up, the result's own next button takes no submit.
            panel.btnNext.interactable = false;
            // Queued so that a confirm routed to the result has a line to reveal, which the text
            // checks after OnConfirm look for.
            panel.pendingResults.Add("The bride smiles.");
            RiteResultDiceCountPromptController prompt = AddDicePrompt(panel.transform);
            // The gold and redraw buttons are icon-only, so their names come from the catalog,
            // joined with the remaining counts set in AddDicePrompt: 2 gold and 1 redraw.
            string gold = NativeButtonTextReader.JoinSections(parts.Text("rite_result_dice.control.gold"),
                parts.Text("rite_result_dice.gold_remaining", 2));
            string redraw = NativeButtonTextReader.JoinSections(parts.Text("rite_result_dice.control.redraw"),
                parts.Text("rite_result_dice.redraw_remaining", 1));

            prompt.Show();
            prompt.OnAnimationDone();
            // target_missing gets 5 and 2: the target of 5 less the current count of 3.
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections(parts.Text("rite_result_dice.overview"),
                "Roll three dice.", parts.Text("rite_result_dice.current", 3),
                parts.Text("rite_result_dice.target_missing", 5, 2), parts.Text("rite_result_dice.gold_remaining", 2),
                parts.Text("rite_result_dice.redraw_remaining", 1), "Next") }, parts.Spoken);

            // From Next, Down reaches gold, Up returns to Next, and Up again reaches redraw; each
            // move speaks the newly focused control.
            Assert.Equal(gold, Moved(parts, MoveDirection.Down));
            Assert.Equal("Next", Moved(parts, MoveDirection.Up));
            Assert.Equal(redraw, Moved(parts, MoveDirection.Up));

            // Adding one gold raises the count from 3 to 4 and lowers the missing amount from 2 to
            // 1, and the gold confirm control is spoken last.
            Call(prompt, "OnGoldAdd");
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_result_dice.gold_pending", 1, 4, 1),
                parts.Text("rite_result_dice.target_missing", 5, 1),
                parts.Text("rite_result_dice.control.gold_confirm", 1)), parts.Spoken[^1]);
            // Cancelling speaks the restored 3 dice with 2 missing, then the gold control again.
            Call(prompt, "OnGoldCancel");
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_result_dice.gold_canceled", 3, 2), gold),
                parts.Spoken[^1]);
            // Redraw follows the same pending, confirm and cancel pattern with its single redraw.
            Call(prompt, "OnRedraw");
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_result_dice.redraw_pending", 1),
                parts.Text("rite_result_dice.control.redraw_confirm")), parts.Spoken[^1]);
            Call(prompt, "OnRedrawCancel");
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("rite_result_dice.redraw_canceled", 1), redraw),
                parts.Spoken[^1]);

            // Confirm on another control of the list does neither: the prompt stays and the result waits.
            Call(prompt, "OnConfirm");
            // Focus is still on the redraw control, so confirm neither closes the prompt nor
            // advances the result text.
            Assert.True(prompt.gameObject.activeSelf);
            Assert.Equal("The feast begins.", panel.textResult.content.text);
            // Confirm on the unsubmittable next button goes to the result panel; the prompt stays.
            GameApplication.input.SetSelectionGameObject(panel.btnNext.gameObject);
            // With Next selected but not interactable, confirm reveals the queued line on the
            // result panel while the prompt stays active.
            Call(prompt, "OnConfirm");
            Assert.Equal("The feast begins. The bride smiles.", panel.textResult.content.text);
            Assert.True(prompt.gameObject.activeSelf);

            Call(prompt, "OnGoldAdd");
            // Taken before OnGoldConfirm, so the check below shows that confirming says nothing
            // either.
            int spoken = parts.Spoken.Count;
            Call(prompt, "OnGoldConfirm");
            // Reactivating the prompt and focusing both of its buttons adds nothing: the module
            // has let the prompt go.
            prompt.gameObject.SetActive(true);
            GameApplication.input.SetSelectionGameObject(prompt.GoldButton.gameObject);
            GameApplication.input.SetSelectionGameObject(prompt.RedrawButton.gameObject);
            Assert.Equal(spoken, parts.Spoken.Count);
        });
    }

    /// <summary>
    /// The rite result panel as the game lays it out, closed, with its module configured as Plugin.Load does.
    /// </summary>
    private static void WithResultPanel(Action<PluginParts, RiteResultPanelController> body)
    {
        // The module is created inside WithScreen's body, so it is disposed before WithScreen's
        // finally resets the patches.
        WithScreen(parts =>
        {
            using var module = new RiteResultAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
            RiteResultLifecyclePatch.Configure(module);
            // Only this screen's module takes part in the selection fan-out (riteResult is the 11th).
            SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
                module, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
            var panel = new GameObject("rite result").AddComponent<RiteResultPanelController>();
            // The panel starts inactive, closed, until a test calls Settlement or activates it.
            panel.gameObject.SetActive(false);
            panel.title = AddText(panel.transform, "Wedding");
            // textResult and textDicePrompt are ContentTextControllers whose content points at the
            // TMP text on the same object, so the text read is the text they show.
            panel.textResult = AddText(panel.transform, "The feast begins.").gameObject.AddComponent<ContentTextController>();
            panel.textResult.content = panel.textResult.GetComponent<TMP_Text>();
            panel.textDicePrompt = AddText(panel.transform, "Roll for charm").gameObject.AddComponent<ContentTextController>();
            panel.textDicePrompt.content = panel.textDicePrompt.GetComponent<TMP_Text>();
            panel.btnNext = AddButton(panel.transform, "Next");
            panel.autoPlayButton = Add<SpriteStateButton>(panel.transform, "auto");
            // The auto-play button gets no text child, so its spoken name cannot come from a
            // label.
            panel.autoPlayButton.button = AddButton(panel.autoPlayButton.transform, null);
            // opCards is the parent that the second test adds its op card under.
            panel.opCards = AddChild(panel.transform, "op cards").transform;
            body(parts, panel);
        });
    }

    /// <summary>Runs the body over a fresh event system and input manager; the host's statics are put back after.</summary>
    private static void WithScreen(Action<PluginParts> body)
    {
        // Installs the patches once per process through the Lazy in PluginPatches; later calls
        // return the same list.
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        // Disposed at the end of the method, after the finally block has reset the patches,
        // putting EventSystem.current, GameApplication and GameController.Inst back.
        using var host = new HostStatics();
        try
        {
            // A new input manager for each test, so one test's selection does not carry into the
            // next.
            GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            body(parts);
        }
        finally
        {
            // Resets even patches a test never configured, so a failing assertion still leaves no
            // module wired in.
            RiteResultLifecyclePatch.Reset();
            RiteResultDiceAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>
    /// Builds the dice-count prompt closed, with 3 dice against a low target of 5, 2 gold and 1
    /// redraw, icon-only gold and redraw buttons, and its four confirm and cancel buttons hidden.
    /// </summary>
    private static RiteResultDiceCountPromptController AddDicePrompt(Transform parent)
    {
        var prompt = Add<RiteResultDiceCountPromptController>(parent, "dice count");
        prompt.gameObject.SetActive(false);
        prompt.CurrentCount = 3;
        prompt.LowTargetCount = 5;
        prompt.GoldTotalCount = 2;
        prompt.RedrawTotalCount = 1;
        prompt.Tips = AddText(prompt.transform, "Roll three dice.");
        prompt.GoldButton = AddButton(prompt.transform, null);
        prompt.RedrawButton = AddButton(prompt.transform, null);
        prompt.GoldConfirmButton = AddButton(prompt.transform, null);
        prompt.GoldCancelButton = AddButton(prompt.transform, null);
        prompt.RedrawConfirmButton = AddButton(prompt.transform, null);
        prompt.RedrawCancelButton = AddButton(prompt.transform, null);
        foreach (Button pending in new[] { prompt.GoldConfirmButton, prompt.GoldCancelButton,
            prompt.RedrawConfirmButton, prompt.RedrawCancelButton })
        {
            pending.gameObject.SetActive(false);
        }
        return prompt;
    }

    /// <summary>The game's own call of a private prompt method (its buttons' click handlers).</summary>
    private static void Call(RiteResultDiceCountPromptController prompt, string method) =>
        typeof(RiteResultDiceCountPromptController)
            .GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(prompt, null);

    /// <summary>
    /// What focusing the control through the game's input manager says (focus cleared first, so a control that
    /// already has the focus is focused again); null when it says nothing.
    /// </summary>
    private static string? Said(PluginParts parts, Selectable control) => parts.SpokenBy(() =>
    {
        // This Said hides Ui.Said from the static import; clearing the selection first makes
        // reselecting the already focused control a real change through the input manager.
        GameApplication.input.SetSelectionGameObject(null);
        GameApplication.input.SetSelectionGameObject(control.gameObject);
    });
}
