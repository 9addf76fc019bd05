/*
 * Checks that the in-game escape menu speaks the focused button when shown, marks a disabled
 * button, and stays silent after OnClose. The menu is built inactive under a desk with two
 * buttons, and focus moves through the input manager. Both patches are reset in finally.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public class EscGameMenuTests
{
    [Fact]
    public void ShowMenuSpeaksTheFocusedButtonAndCloseLetsTheMenuGo()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new EscGameMenuAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        EscGameMenuLifecyclePatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (escGameMenu is the 14th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, module, null!, null!, null!, null!, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            var desk = new GameObject("desk").AddComponent<GameController>();
            var menu = new GameObject("menu").AddComponent<ESCGameController>();
            menu.gameObject.SetActive(false);
            desk.escGameController = menu;
            Button resume = AddButton(menu.transform, "Resume");
            Button quit = AddButton(menu.transform, "Save and quit");
            // A button that isn't interactable is spoken with the disabled suffix after its label.
            quit.interactable = false;

            // Focus is set before ShowMenu, so the opening speech is just the focused label,
            // Resume.
            input.SetSelectionGameObject(resume.gameObject);
            desk.ShowMenu();
            Assert.Equal(new[] { "Resume" }, parts.Spoken);

            input.SetSelectionGameObject(quit.gameObject);
            Assert.Equal(
                NativeButtonTextReader.JoinSections("Save and quit", parts.Text("esc_menu.disabled_suffix")),
                parts.Spoken[^1]);

            menu.OnClose();
            // The object is made active again, yet the focus change after it adds nothing and the
            // count stays at 2. What ends the speech is OnClose, not the object's active flag.
            menu.gameObject.SetActive(true);
            input.SetSelectionGameObject(resume.gameObject);
            Assert.Equal(2, parts.Spoken.Count);
        }
        finally
        {
            EscGameMenuLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }
}
