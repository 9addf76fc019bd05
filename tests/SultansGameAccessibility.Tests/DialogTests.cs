/*
 * Checks what the rename dialog, save and load screen, save-name input and shared confirmation
 * dialog modules speak. Each test configures its module or modules through their lifecycle patch
 * and their place in the selection fan-out, builds the game's controllers from plain GameObjects
 * and calls the controllers' own methods, such as Show, OnConfirm, OnNameChanged and Done. The
 * test then compares PluginParts.Spoken with texts built from localized keys and the labels it
 * set. ArchiveScreen configures the archive and confirmation modules together because a
 * confirmation parented under a shown archive is the archive's to speak. Dispose or a finally
 * block resets the static patch configuration.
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

public sealed class DialogTests : KeyboardTest
{
    [Fact]
    public void RenameDialogSpeaksItsFieldAndLoopsItsControlsUntilDisabled()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new ChangeNameAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        ChangeNameAccessibilityPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (changeName is the 6th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, module, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);
        // Disposed before the module, in reverse order of the using declarations.
        using var host = new HostStatics();
        // The finally block clears the patch configuration even when an assertion fails.
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            GameApplication.datapool = new DataPool();
            GameApplication.datapool.translations["PROMPT_CHANGE_NAME_INPUT_PLACEHOLDER"] = "Enter a name";
            var dialog = new GameObject("rename").AddComponent<PromptChangeNameController>();
            // Starting inactive means Show is what brings the dialog up.
            dialog.gameObject.SetActive(false);
            dialog.Prompt = AddText(dialog.transform, "Rename your character");
            dialog.Input = Add<TMP_InputField>(dialog.transform, "field");
            dialog.IllegalTips = AddText(dialog.transform, "The name may not be empty.");
            dialog.Confirm = AddButton(dialog.transform, "OK");
            // A null label leaves Cancel without text, so it is spoken through the localized
            // cancel_control key and, being non-interactable, the disabled suffix.
            dialog.Cancel = AddButton(dialog.transform, null);
            dialog.Cancel.interactable = false;
            // Kept to check that OnDisable restores the field's navigation mode.
            Navigation originalNavigation = dialog.Input.navigation;

            // Show speaks the prompt and the current name "Ali" in one utterance; the whole list
            // is compared.
            dialog.Show("Ali");
            Assert.Equal(new[] { NativeButtonTextReader.JoinSections("Rename your character",
                parts.Text("change_name.current_name", "Ali")) }, parts.Spoken);

            // An empty name falls back to the placeholder translation.
            dialog.Input.text = "";
            dialog.OnNameChanged("");
            string placeholderField = parts.Text("change_name.current_name", "Enter a name");
            Assert.Equal(placeholderField, parts.Spoken[^1]);

            // A refused confirm adds the IllegalTips text after the field.
            dialog.OnConfirm();
            string refusedField = NativeButtonTextReader.JoinSections(placeholderField, "The name may not be empty.");
            Assert.Equal(refusedField, parts.Spoken[^1]);

            // Down loops field, Confirm, Cancel and back to the field.
            input.SetSelectionGameObject(dialog.Input.gameObject);
            Move(dialog.Input, MoveDirection.Down);
            // The button label comes first, then the field's current state.
            Assert.Equal(NativeButtonTextReader.JoinSections("OK", refusedField), parts.Spoken[^1]);
            Move(dialog.Confirm, MoveDirection.Down);
            Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("change_name.cancel_control"),
                parts.Text("change_name.disabled_suffix")), parts.Spoken[^1]);
            Move(dialog.Cancel, MoveDirection.Down);
            // Down from the last control wraps back to the field, and its refused state is spoken
            // again.
            Assert.Equal(dialog.Input.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(refusedField, parts.Spoken[^1]);

            // F1 speaks the prompt, the field, each control with its hint and the help hint, all
            // joined.
            Tap(Keys.f1Key);
            Assert.Equal(NativeButtonTextReader.JoinSections("Rename your character", refusedField,
                parts.Text("change_name.input_hint"), "OK", parts.Text("change_name.confirm_hint"),
                parts.Text("change_name.cancel_control"), parts.Text("change_name.disabled_suffix"),
                parts.Text("change_name.help_hint")), parts.Spoken[^1]);

            // After OnDisable the field's navigation is restored and neither F1 nor a new
            // selection speaks.
            dialog.OnDisable();
            Assert.Equal(originalNavigation.mode, dialog.Input.navigation.mode);
            Assert.Null(dialog.Input.navigation.selectOnDown);
            int spoken = parts.Spoken.Count;
            Tap(Keys.f1Key);
            input.SetSelectionGameObject(dialog.Confirm.gameObject);
            Assert.Equal(spoken, parts.Spoken.Count);
        }
        finally
        {
            ChangeNameAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void ArchiveScreenSpeaksItsSlotsAndTheirButtonsButNotAFocusOutsideIt()
    {
        using var screen = new ArchiveScreen();
        var parts = screen.Parts;
        UserArchiveController archive = screen.Archive;
        // The slot's description "Day 3\t\tGold 40" is expected with its tab run replaced by the
        // localized field separator.
        string palace = NativeButtonTextReader.JoinSections("1", "Palace",
            "Day 3" + parts.Text("user_archive.field_separator") + "Gold 40");

        // The slot is selected before Show, so Show speaks the title, description and selected
        // slot together.
        screen.Input.SetSelectionGameObject(screen.Filled.gameObject);
        archive.Show(false);
        Assert.Equal(new[] { NativeButtonTextReader.JoinSections("Your saves", "Pick a save.", palace) },
            parts.Spoken);

        screen.Input.SetSelectionGameObject(screen.Empty.gameObject);
        Assert.Equal("Empty slot", parts.Spoken[^1]);

        // The delete and rename buttons have no text and are spoken through localized control
        // keys.
        screen.Input.SetSelectionGameObject(screen.Filled.DeleteButton.gameObject);
        Assert.Equal(parts.Text("user_archive.delete_control"), parts.Spoken[^1]);

        screen.Input.SetSelectionGameObject(screen.Rename.gameObject);
        Assert.Equal(parts.Text("user_archive.modify_name_control"), parts.Spoken[^1]);

        // OnItemMoved speaks the slot again.
        archive.OnItemMoved(screen.Filled);
        Assert.Equal(palace, parts.Spoken[^1]);

        // A control outside the screen is not the archive's to speak.
        screen.Input.SetSelectionGameObject(AddButton(null, "Elsewhere").gameObject);
        // Five utterances so far: the opening, the empty slot, delete, rename and the moved slot.
        Assert.Equal(5, parts.Spoken.Count);
    }

    [Fact]
    public void ArchiveConfirmationIsClaimedByTheArchiveUntilDone()
    {
        using var screen = new ArchiveScreen();
        var parts = screen.Parts;
        // Parented under the archive, the confirmation is claimed by the archive module.
        ConfirmController confirm = AddConfirmation(screen.Archive.transform);
        screen.Archive.Show(true);

        // The archive speaks its localized confirmation heading, the question and both option
        // labels.
        confirm.Show("Delete this save?");
        string question = NativeButtonTextReader.JoinSections(parts.Text("user_archive.confirmation"),
            "Delete this save?", "Yes", "No");
        Assert.Equal(new[] { NativeButtonTextReader.JoinSections("Your saves", "Pick a save."), question },
            parts.Spoken);

        // The label's parent is the button itself.
        screen.Input.SetSelectionGameObject(confirm.CancelText.transform.parent.gameObject);
        Assert.Equal("No", parts.Spoken[^1]);

        // Done lets the dialog go even while it is still showing (fading out): the slots speak again.
        confirm.Done(false);
        // Reactivation stands for the dialog still showing while it fades out.
        confirm.gameObject.SetActive(true);
        screen.Input.SetSelectionGameObject(screen.Empty.gameObject);
        Assert.Equal(new[] { "No", "Empty slot" }, parts.Spoken.TakeLast(2));
    }

    [Fact]
    public void SaveNameInputSpeaksItsValueTheEditingAndEachChange()
    {
        using var screen = new ArchiveScreen();
        var parts = screen.Parts;
        UserArchiveNameInputController nameInput = screen.Archive.NameInputController;
        screen.Archive.Show(true);
        // The slot's name is emptied, so the input opens with the localized empty_name.
        screen.Filled.TextName.text = "";

        // The rename button's scene listener opens the name input with the slot's (empty) name.
        screen.Rename.OnSubmit(new BaseEventData(EventSystem.current));
        Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("user_archive.name_input"),
            parts.Text("user_archive.empty_name"), "OK", parts.Text("user_archive.cancel_control")),
            parts.Spoken[^1]);

        // ShowInput speaks the field and then that editing has begun.
        nameInput.ShowInput();
        Assert.Equal(new[]
        {
            NativeButtonTextReader.JoinSections(parts.Text("user_archive.name_input"),
                parts.Text("user_archive.empty_name")),
            parts.Text("user_archive.editing"),
        }, parts.Spoken.TakeLast(2));

        // Each name change speaks the field with its new value.
        nameInput.Input.text = "Harem";
        nameInput.OnNameChanged("Harem");
        Assert.Equal(NativeButtonTextReader.JoinSections(parts.Text("user_archive.name_input"), "Harem"),
            parts.Spoken[^1]);
    }

    [Fact]
    public void OtherConfirmationSpeaksItsOverviewBeforeTheFirstFocusAndIsLetGoOnDone()
    {
        using var screen = new ArchiveScreen();
        var parts = screen.Parts;
        // The archive is not shown, so it doesn't claim this dialog.
        ConfirmController confirm = AddConfirmation(null);
        Button yes = confirm.ConfirmText.transform.parent.GetComponent<Button>();
        Button no = confirm.CancelText.transform.parent.GetComponent<Button>();

        // Selection comes before Show, so the overview ends with the current selection, Yes.
        screen.Input.SetSelectionGameObject(yes.gameObject);
        confirm.Show("Quit the game?");
        string overview = NativeButtonTextReader.JoinSections(parts.Text("confirm_dialog.overview"),
            "Quit the game?", parts.Text("confirm_dialog.options", "Yes", "No"));
        Assert.Equal(new[] { NativeButtonTextReader.JoinSections(overview,
            parts.Text("confirm_dialog.current_selection", "Yes")) }, parts.Spoken);

        // Later selections speak only the current selection.
        screen.Input.SetSelectionGameObject(no.gameObject);
        Assert.Equal(parts.Text("confirm_dialog.current_selection", "No"), parts.Spoken[^1]);

        // Once answered, the dialog is let go even while it still shows (fading out).
        confirm.Done(false);
        confirm.gameObject.SetActive(true);
        screen.Input.SetSelectionGameObject(yes.gameObject);
        // Nothing is added after Done, so only the two earlier utterances remain.
        Assert.Equal(2, parts.Spoken.Count);
    }

    /// <summary>
    /// The archive and shared confirmation modules as Plugin.Load wires them, over a save/load screen
    /// with a filled slot (delete and rename buttons), an empty slot and a name input.
    /// </summary>
    private sealed class ArchiveScreen : IDisposable
    {
        private readonly HostStatics _host = new();
        private readonly UserArchiveAccessibilityModule _archiveModule;
        private readonly ConfirmDialogAccessibilityModule _confirmModule;

        public ArchiveScreen()
        {
            PluginPatches.EnsureInstalled();
            _archiveModule = new UserArchiveAccessibilityModule(Parts.Localization, Parts.Speech, Parts.Diagnostic);
            _confirmModule = new ConfirmDialogAccessibilityModule(Parts.Localization, Parts.Speech, Parts.Diagnostic);
            // The archive and confirmation modules are configured together so the archive can
            // claim confirmations while it is shown.
            UserArchiveLifecyclePatch.Configure(_archiveModule, _confirmModule);
            // userArchive and confirmDialog are the 15th and 16th in the selection fan-out.
            SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
                null!, null!, null!, null!, _archiveModule, _confirmModule, null!, null!, null!, null!, null!);
            Input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();

            Archive = new GameObject("archive").AddComponent<UserArchiveController>();
            Archive.gameObject.SetActive(false);
            Archive.Title = AddText(Archive.transform, "Your saves");
            Archive.Desc = AddText(Archive.transform, "Pick a save.");

            Filled = Add<UserArchiveItemController>(Archive.transform, "slot");
            Filled.Content = AddChild(Filled.transform, "content");
            Filled.TextNo = AddText(Filled.Content.transform, "1");
            Filled.TextName = AddText(Filled.Content.transform, "Palace");
            // The tabs are what the archive turns into the field separator.
            Filled.TextDesc = AddText(Filled.Content.transform, "Day 3\t\tGold 40");
            Filled.DeleteButton = AddButton(Filled.transform, null);
            Rename = AddButton(Filled.transform, null);
            // The persistent listener lets submitting the rename button call OnModifyName on the
            // slot.
            Rename.onClick.AddPersistentListener(Filled, nameof(UserArchiveItemController.OnModifyName));

            Empty = Add<UserArchiveItemController>(Archive.transform, "slot");
            // A slot with EmptyContent speaks that text alone.
            Empty.EmptyContent = AddText(Empty.transform, "Empty slot").gameObject;

            var nameInput = Add<UserArchiveNameInputController>(Archive.transform, "name input");
            nameInput.gameObject.SetActive(false);
            nameInput.Input = Add<TMP_InputField>(nameInput.transform, "field");
            nameInput.Confirm = AddButton(nameInput.transform, "OK");
            nameInput.Cancel = AddButton(nameInput.transform, null);
            Archive.NameInputController = nameInput;
        }

        public PluginParts Parts { get; } = new();
        public InputManagerNew Input { get; }
        public UserArchiveController Archive { get; }
        public UserArchiveItemController Filled { get; }
        public UserArchiveItemController Empty { get; }
        public Button Rename { get; }

        /// <summary>
        /// The patches are reset before the modules are disposed, and the host statics last.
        /// </summary>
        public void Dispose()
        {
            UserArchiveLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
            _archiveModule.Dispose();
            _confirmModule.Dispose();
            _host.Dispose();
        }
    }

    /// <summary>
    /// A null parent makes the confirmation its own root, outside any archive; the empty Content is
    /// filled by Show.
    /// </summary>
    private static ConfirmController AddConfirmation(Transform? parent)
    {
        var confirm = Add<ConfirmController>(parent, "confirm");
        confirm.gameObject.SetActive(false);
        confirm.Content = AddText(confirm.transform, "");
        // ConfirmText and CancelText are the labels inside the buttons, so tests reach the buttons
        // through their parent.
        confirm.ConfirmText = AddButton(confirm.transform, "Yes").GetComponentInChildren<TMP_Text>(true);
        confirm.CancelText = AddButton(confirm.transform, "No").GetComponentInChildren<TMP_Text>(true);
        return confirm;
    }
}
