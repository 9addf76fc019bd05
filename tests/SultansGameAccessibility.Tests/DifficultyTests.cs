/*
 * Checks that the difficulty module speaks the narrator screen while the panel is shown and goes
 * quiet once the panel is disabled. The module is wired into the difficulty patch and into the
 * selection fan-out. The test builds a desk and a difficulty panel with two narrators and a
 * confirm button from game objects, then moves focus through the input manager and reads each
 * speech back from parts.Spoken. Both patches are reset in finally so their static setup doesn't
 * reach other tests when an assert fails.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class DifficultyTests : KeyboardTest
{
    [Fact]
    public void NarratorChoiceIsSpokenUntilThePanelIsDisabled()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new DifficultyAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        DifficultyAccessibilityPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (difficulty is the 7th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, module, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        // Declared with using, so it is disposed when the method ends, after the finally block has
        // reset the patches.
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            GameApplication.datapool = new DataPool();
            // The opening speech begins with these two translated values, so the title and
            // description are looked up under these keys.
            GameApplication.datapool.translations["DIFFICULTY_CHOOSE_TITLE"] = "Choose a narrator";
            GameApplication.datapool.translations["DIFFICULTY_CHOOSE_DESC"] = "The narrator sets the difficulty.";
            var desk = new GameObject("desk").AddComponent<GameController>();
            var panel = new GameObject("difficulty").AddComponent<DifficultyPanelController>();
            // The panel is inactive before ShowDifficulty, so opening the panel is the change the
            // module reacts to.
            panel.gameObject.SetActive(false);
            desk.difficultyPanelController = panel;
            panel.DifficultyText = AddText(panel.transform, "Normal");
            panel.DifficultyDesc = AddText(panel.transform, "A fair game.");
            DifficultyItemController sultan = AddNarrator(panel.transform, "Sultan");
            DifficultyItemController vizier = AddNarrator(panel.transform, "Vizier");
            panel.ConfirmButton = Add<Button>(panel.transform, "confirm");

            // Focus is set before the panel opens, so the opening speech already ends with the
            // focused narrator, Sultan, and the panel's current difficulty texts.
            input.SetSelectionGameObject(sultan.gameObject);
            desk.ShowDifficulty();
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections("Choose a narrator",
                "The narrator sets the difficulty.", "Sultan", "Normal", "A fair game.") }, parts.Spoken);

            // The game shows the focused narrator's difficulty.
            panel.DifficultyText.text = "Hard";
            panel.DifficultyDesc.text = "A harsh game.";
            // The panel texts change before this move and the Vizier speech carries Hard, which
            // shows that the difficulty is read at focus time.
            input.SetSelectionGameObject(vizier.gameObject);
            Assert.Equal(NativeButtonTextReader.JoinSections("Vizier", "Hard", "A harsh game."), parts.Spoken[^1]);

            // The confirm button speaks its own label, then the last focused narrator and its
            // difficulty, Vizier and Hard.
            input.SetSelectionGameObject(panel.ConfirmButton.gameObject);
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("difficulty.confirm_control"),
                parts.Text("difficulty.current_selection", "Vizier", "Hard")), parts.Spoken[^1]);

            // F1 repeats the whole screen for the current narrator and adds the four hints.
            Tap(Keys.f1Key);
            Assert.Equal(NativeButtonTextReader.JoinSections("Choose a narrator", "The narrator sets the difficulty.",
                "Vizier", "Hard", "A harsh game.", parts.Text("difficulty.navigation_hint"),
                parts.Text("difficulty.submit_hint"), parts.Text("difficulty.confirm_hint"),
                parts.Text("difficulty.help_hint")), parts.Spoken[^1]);

            // After OnDisable neither focus change speaks, so the count stays at four: the
            // opening, Vizier, confirm and F1.
            panel.OnDisable();
            input.SetSelectionGameObject(sultan.gameObject);
            input.SetSelectionGameObject(panel.ConfirmButton.gameObject);
            Assert.Equal(4, parts.Spoken.Count);
        }
        finally
        {
            DifficultyAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    /// <summary>
    /// Each narrator gets a Toggle and a text child holding its name, and that text is what is
    /// spoken for it.
    /// </summary>
    private static DifficultyItemController AddNarrator(Transform parent, string name)
    {
        var narrator = Add<DifficultyItemController>(parent, name);
        narrator.toggle = narrator.gameObject.AddComponent<Toggle>();
        narrator.text = AddText(narrator.transform, name);
        return narrator;
    }
}
