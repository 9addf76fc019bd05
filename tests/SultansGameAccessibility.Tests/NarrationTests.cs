/*
 * Drives the game's prompt, option, wizard and begin-guide screens through their patched methods
 * and checks what reaches speech. Each test installs the patches and wires one narration module
 * into its patch's static Configure. Reset runs in a finally block, so it still happens when an
 * assertion throws. In parts.Tolk.Outputs the flag next to each text is false where that text was
 * queued behind speech still in progress, as the rite-reward and wizard cases show. Counting
 * parts.Spoken proves that nothing more was said after a screen was disabled or covered.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class NarrationTests : KeyboardTest
{
    [Fact]
    public void PromptShowSpeaksItsContentAndTakesTheGamesCancelAction()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        var module = new PromptNarrationModule(parts.Speech, parts.Diagnostic);
        PromptNarrationPatch.Configure(module);
        // host is disposed when the method returns, which is after the finally block's Reset has
        // run.
        using var host = new HostStatics();
        try
        {
            // The actions asset is assigned to this input manager. Assert.Same later requires the
            // prompt's cancel action to be this very UI/Cancel action, not a copy.
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            InputAction cancel = asset.AddActionMap("UI").AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
            input.actions = asset;
            var prompt = new GameObject("prompt").AddComponent<PromptController>();
            // The prompt starts inactive with an empty Content label, so the single expected
            // output can only come from the string passed to Show.
            prompt.gameObject.SetActive(false);
            prompt.Content = AddText(prompt.transform, string.Empty);

            prompt.Show("Your game was saved.");

            // Exactly one output, with the flag true: nothing was queued ahead of it.
            Assert.Equal(new[] { ("Your game was saved.", true) }, parts.Tolk.Outputs);
            Assert.True(prompt.EnableCancel);
            Assert.Same(cancel, prompt.CancelAction.action);
        }
        finally
        {
            PromptNarrationPatch.Reset();
        }
    }

    [Fact]
    public void PromptQueuesBehindARiteRewardStillBeingSpoken()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        PromptNarrationPatch.Configure(new PromptNarrationModule(parts.Speech, parts.Diagnostic));
        using var riteResult = new RiteResultAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        RiteResultLifecyclePatch.Configure(riteResult);
        try
        {
            // Settlement on the inactive result panel, followed by the GetCard note, leaves the
            // rite result's speech in progress when the prompt appears.
            var result = new GameObject("rite result").AddComponent<RiteResultPanelController>();
            result.gameObject.SetActive(false);
            result.Settlement();
            // The rite result queues the card the player just gained.
            var player = new Player();
            player.cards.Add(new Card { id = 7, uid = 70 });
            player.AddNote(NoteType.GetCard, 7, 70, 1);
            var prompt = new GameObject("prompt").AddComponent<PromptController>();
            prompt.Content = AddText(prompt.transform, string.Empty);

            prompt.Show("A card joins your hand.");

            // Only the last output is checked, because earlier entries belong to the rite result.
            // The false flag shows that the prompt was queued behind them.
            Assert.Equal(("A card joins your hand.", false), parts.Tolk.Outputs[^1]);
        }
        finally
        {
            PromptNarrationPatch.Reset();
            RiteResultLifecyclePatch.Reset();
        }
    }

    [Fact]
    public void OptionPanelSpeaksChoicesConfirmAndHelpUntilDisabled()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new OptionNarrationModule(parts.Localization, parts.Speech, parts.Diagnostic);
        OptionNarrationPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (option is the 5th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, module, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var panel = new GameObject("option").AddComponent<OptionController>();
            panel.gameObject.SetActive(false);
            panel.Content = AddText(panel.transform, string.Empty);
            panel.Options = Add<RectTransform>(panel.transform, "options");
            OptionItemController accept = AddOption(panel.Options, "Accept the gift");
            OptionItemController refuse = AddOption(panel.Options, "Refuse");
            refuse.interactable = false;
            OptionItemController blank = AddOption(panel.Options, string.Empty);
            panel.Confirm = Add<Button>(panel.transform, "confirm");
            // CurrentToggle marks the chosen option, which Confirm and the F1 help later read back
            // as Accept the gift.
            panel.CurrentToggle = accept;

            // The one usable labelled choice takes focus; the overview alone is spoken.
            panel.Show("The vizier offers a gift.");
            // Show yields one entry: the overview text joined with the focused choice's label.
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections("The vizier offers a gift.", "Accept the gift") },
                parts.Spoken);
            Assert.Same(accept.gameObject, EventSystem.current.currentSelectedGameObject);

            // Selecting the non-interactable refuse still speaks, with the disabled suffix added.
            // blank's empty label gives the unreadable-control text, and Confirm is read together
            // with the chosen option.
            refuse.Select();
            Assert.Equal(NativeButtonTextReader.JoinSections("Refuse", parts.Text("option.disabled_suffix")),
                parts.Spoken[^1]);
            blank.Select();
            Assert.Equal(parts.Text("option.unreadable_control"), parts.Spoken[^1]);
            panel.Confirm.Select();
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("option.confirm_control"), "Accept the gift"),
                parts.Spoken[^1]);

            // Help belongs to the panel on top of the game's control stack.
            input.activePanelManager.activeControlStack.Push(panel);
            // With another panel pushed above the option panel, F1 is ignored. The count stays at
            // four: one entry from Show plus three from the selections.
            input.activePanelManager.activeControlStack.Push(new GameObject("dialog").AddComponent<PanelBase>());
            Tap(Keys.f1Key);
            Assert.Equal(4, parts.Spoken.Count);
            input.activePanelManager.activeControlStack.Pop();
            Tap(Keys.f1Key);
            // After Pop the option panel is on top, and F1 adds a fifth entry: overview, chosen
            // option and four hints joined in this order.
            Assert.Equal(NativeButtonTextReader.JoinSections("The vizier offers a gift.", "Accept the gift",
                parts.Text("option.navigation_hint"), parts.Text("option.submit_hint"),
                parts.Text("option.confirm_hint"), parts.Text("option.help_hint")), parts.Spoken[^1]);

            // After OnDisable, neither selections nor F1 add speech, so the count stays at five.
            panel.OnDisable();
            refuse.Select();
            panel.Confirm.Select();
            Tap(Keys.f1Key);
            Assert.Equal(5, parts.Spoken.Count);
        }
        finally
        {
            OptionNarrationPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void WizardSpeaksEachPromptOnceThenTheChosenOptionsUntilDisabled()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        var module = new WizardNarrationModule(parts.Speech, parts.Diagnostic);
        WizardNarrationLifecyclePatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (wizard is the 3rd).
        SelectableSelectionPatch.Configure(null!, null!, module, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            var wizard = new GameObject("wizard").AddComponent<WizardController>();
            wizard.Prompt = AddText(wizard.transform, "Welcome to the court.");
            wizard.OptionsContainer = Add<RectTransform>(wizard.transform, "options");
            // The option labels start empty. SetOptions later fills them with Yes and No and moves
            // focus to the first.
            Button yes = AddWizardOption(wizard.OptionsContainer);
            Button no = AddWizardOption(wizard.OptionsContainer);

            // The second OnEnable must not repeat the prompt, so the first two outputs come from
            // the first OnEnable and the SetPrompt that follows.
            wizard.OnEnable();
            wizard.OnEnable();
            // A later prompt is read again even when its text is the same.
            wizard.SetPrompt("Welcome to the court.");
            wizard.SetPrompt("Will you serve the Sultan?");
            wizard.SetOptions(new[] { "Yes", "No" });
            // Focus set by SetOptions gives ("Yes", false), queued behind the prompt, while
            // selecting no gives ("No", true).
            Assert.Same(yes.gameObject, EventSystem.current.currentSelectedGameObject);
            no.Select();

            // The option placed after a spoken prompt is queued behind it.
            Assert.Equal(new[] { ("Welcome to the court.", true), ("Welcome to the court.", true),
                ("Will you serve the Sultan?", true), ("Yes", false), ("No", true) }, parts.Tolk.Outputs);

            // Once disabled, selecting an option adds nothing, and Spoken stays at the five
            // entries above.
            wizard.OnDisable();
            yes.Select();
            Assert.Equal(5, parts.Spoken.Count);
        }
        finally
        {
            WizardNarrationLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void BeginGuideCalloutShowSpeaksItsText()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        BeginGuideNarrationPatch.Configure(new BeginGuideNarrationModule(parts.Speech, parts.Diagnostic));
        try
        {
            var callout = new GameObject("callout").AddComponent<BeginGuideItemController>();
            // The callout is inactive with an empty label, so the one spoken string can only come
            // from Show's argument.
            callout.gameObject.SetActive(false);
            callout.Text = AddText(callout.transform, string.Empty);

            callout.Show("Drag a card onto the rite.");

            Assert.Equal(new[] { "Drag a card onto the rite." }, parts.Spoken);
        }
        finally
        {
            BeginGuideNarrationPatch.Reset();
        }
    }

    /// <summary>
    /// Names the GameObject after the label and gives it a child label with the same text, so an
    /// empty label yields a choice with nothing to read.
    /// </summary>
    private static OptionItemController AddOption(Transform parent, string label)
    {
        var item = Add<OptionItemController>(parent, label);
        item.Text = AddText(item.transform, label);
        return item;
    }

    /// <summary>
    /// The Button shares the WizardOptionController's GameObject, so selecting the returned button
    /// focuses the object that the EventSystem check compares against.
    /// </summary>
    private static Button AddWizardOption(Transform parent)
    {
        var option = Add<WizardOptionController>(parent, "wizard option");
        option.Text = AddText(option.transform, string.Empty);
        return option.gameObject.AddComponent<Button>();
    }
}
