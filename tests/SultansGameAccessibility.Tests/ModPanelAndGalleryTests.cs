/*
 * Tests the mod manager and gallery modules end to end on small hand-built copies of their
 * screens. Focus moves through the game's InputManagerNew, the screens' own methods are called
 * directly, and keys are pressed through KeyboardTest. Each test installs the patches, builds
 * PluginParts and one module, configures that screen's patch and puts the module in its slot of
 * the selection fan-out. Both patches are reset in finally. Assertions compare PluginParts.Spoken,
 * often with Skip to look only at the lines added since the last check; an unchanged count proves
 * an action spoke nothing.
 */
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static SultansGameAccessibility.Tests.Ui;

namespace SultansGameAccessibility.Tests;

public sealed class ModPanelAndGalleryTests : KeyboardTest
{
    [Fact]
    public void ModPanelSpeaksFocusRefreshProgressDetailAndHelpUntilDisabled()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        // Declared with using before the try, so the module is disposed after the finally block
        // has reset the patches.
        using var module = new ModPanelAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        ModPanelAccessibilityPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (modPanel is the 18th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, module, null!, null!, null!);
        using var host = new HostStatics();
        try
        {
            // The assignment also yields the component, which the test keeps for its selection
            // calls.
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            GameApplication.datapool = new DataPool();
            GameApplication.datapool.translations["MOD_TITLE"] = "Mod manager";
            GameApplication.datapool.translations["MOD_OP_EXPLORER_WORKSHOP"] = "Workshop";
            var panel = new GameObject("mods").AddComponent<ModPanelController>();
            panel.RefreshModsButton = AddButton(panel.transform, "Refresh");
            panel.LocalModsButton = AddButton(panel.transform, "Local mods");
            // The workshop button shows an icon only: its label comes from the game's translation.
            panel.WorkshopModsButton = AddButton(panel.transform, null);
            // The activated flag only shows or hides the item's ActivedBackground object.
            ModItemController desert = AddMod(panel, "Desert Winds", "More sandstorms.", activated: true);
            ModItemController harem = AddMod(panel, "Harem Tales", "New stories.", activated: false);
            // Puts the panel on top of the active control stack; pushing a dialog over it later
            // shows how the module reacts when it is no longer on top.
            input.activePanelManager.activeControlStack.Push(panel);

            // After OnEnable, the desert item reads its title and activated state, and the
            // icon-only workshop button reads the "Workshop" translation.
            panel.OnEnable();
            input.SetSelectionGameObject(desert.gameObject);
            input.SetSelectionGameObject(panel.WorkshopModsButton.gameObject);
            Assert.Equal(new[] { Join("Desert Winds", parts.Text("mod_panel.state.activated")), "Workshop" },
                parts.Spoken);

            // Refreshing speaks one line; ShowMods then reports the count, 2, joined with the
            // current focus.
            panel.RefreshMods();
            panel.ShowMods();
            Assert.Equal(new[] { parts.Text("mod_panel.refreshing"),
                Join(parts.Text("mod_panel.refresh_result", 2), "Workshop") }, parts.Spoken.Skip(2));

            // Harem starts deactivated. The process text is spoken on activate and on upload, the
            // item's title and state after each finish, and ShowCurrentSelectionDetail speaks the
            // title with the description: six lines after Skip(4).
            input.SetSelectionGameObject(harem.gameObject);
            harem.ProcessContent.text = "Activating...";
            panel.ActiveOrDeactiveCurrentSelection();
            harem.OnModActived();
            harem.ProcessContent.text = "Uploading 40%";
            panel.UploadOrDownloadCurrentSelection();
            harem.OnItemDownloaded();
            panel.ShowCurrentSelectionDetail();
            string haremOn = Join("Harem Tales", parts.Text("mod_panel.state.activated"));
            Assert.Equal(new[] { Join("Harem Tales", parts.Text("mod_panel.state.deactivated")), "Activating...",
                haremOn, "Uploading 40%", haremOn, Join("Harem Tales", "New stories.") }, parts.Spoken.Skip(4));

            // The eleventh line is the help: title, item count 2, the three control labels and the
            // hints.
            Tap(Keys.f1Key);
            Assert.Equal(Join("Mod manager", parts.Text("mod_panel.item_count", 2),
                parts.Text("mod_panel.controls", "Refresh", "Local mods", "Workshop"),
                parts.Text("mod_panel.navigation_hint"), parts.Text("mod_panel.submit_hint"),
                parts.Text("mod_panel.secondary_hint"), parts.Text("mod_panel.detail_hint"),
                parts.Text("mod_panel.return_hint")), parts.Spoken[^1]);

            // A dialog over the panel keeps it silent.
            var dialog = new GameObject("dialog").AddComponent<ConfirmController>();
            // With the dialog on top, selecting an item adds nothing; it is popped before the
            // count is checked.
            input.activePanelManager.activeControlStack.Push(dialog);
            input.SetSelectionGameObject(desert.gameObject);
            input.activePanelManager.activeControlStack.Pop();
            // Ten lines from the steps above plus the help.
            Assert.Equal(11, parts.Spoken.Count);

            // After OnDisable neither a selection nor F1 adds a line.
            panel.OnDisable();
            input.SetSelectionGameObject(harem.gameObject);
            Tap(Keys.f1Key);
            Assert.Equal(11, parts.Spoken.Count);
        }
        finally
        {
            ModPanelAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void GalleryOpensOnItsTabRailReadsPagesAndPicturesAndRestoresNavigationOnClose()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new GalleryAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        GalleryAccessibilityPatch.Configure(module);
        // Only this screen's module takes part in the selection fan-out (gallery is the 19th).
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, module, null!, null!);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            GameApplication.datapool = new DataPool();
            GameApplication.datapool.translations["GALLERY_TITLE"] = "Hall of Memories";
            var gallery = new GameObject("gallery").AddComponent<GalleryPanelController>();
            // Achievements is kept out of toggles and set as AchieveToggle, so gallery.toggles
            // holds three tabs.
            Toggle history = AddTab(gallery, "History", on: true);
            Toggle pictures = AddTab(gallery, "Pictures");
            Toggle achievements = AddTab(gallery, "Achievements");
            Toggle cards = AddTab(gallery, "Cards");
            gallery.toggles = new[] { history, pictures, cards };
            gallery.AchieveToggle = achievements;
            gallery.FirstSelect = history.gameObject;
            // The scene's own chain down the tabs, and the Up link the card tab had before the gallery opened.
            Link(history, down: pictures);
            Link(pictures, down: achievements);
            Link(achievements, down: cards);
            // Cards' Up link to Pictures is the value checked after OnClose, to show it is put
            // back.
            Link(cards, down: null, up: pictures);
            // OverToggle ties the records page to the History tab.
            var records = AddPage<OverRecordController>(gallery, active: true);
            records.OverToggle = history.gameObject;
            var picturePage = AddPage<GalleryCGPanelController>(gallery, active: false);
            picturePage.CGIconContainer = Add<RectTransform>(picturePage.transform, "icons");
            GalleryCGIconController locked = AddPicture(picturePage, "Coronation", locked: true, fresh: false);
            GalleryCGIconController sunset = AddPicture(picturePage, "Sunset", locked: false, fresh: true);
            picturePage.BigCGContainer = Add<RectTransform>(picturePage.transform, "big");
            // The big picture view starts hidden, with an empty title text.
            picturePage.BigCGContainer.gameObject.SetActive(false);
            picturePage.CGTitle = AddText(picturePage.BigCGContainer, string.Empty);

            // Focus is on History before OnEnable. The gallery speaks its title with the tab, then
            // the empty records page speaks its empty notice.
            input.SetSelectionGameObject(history.gameObject);
            gallery.OnEnable();
            records.OnEnable();
            Assert.Equal(new[] { Join("Hall of Memories", "History"),
                Join("History", parts.Text("gallery.history.empty")) }, parts.Spoken);

            // The game turns the picture tab on and shows its page as focus reaches it.
            Move(history, MoveDirection.Down);
            pictures.isOn = true;
            records.gameObject.SetActive(false);
            picturePage.gameObject.SetActive(true);
            picturePage.OnEnable();
            // Right from Pictures reaches the locked picture, read as locked; Down reaches Sunset,
            // read with its new mark; ShowBigCG reads the big view with its title.
            Move(pictures, MoveDirection.Right);
            Move(locked.GetComponent<Selectable>(), MoveDirection.Down);
            picturePage.ShowBigCG();
            Assert.Equal(new[] { "Pictures", parts.Text("gallery.cg.locked"), Join("Sunset", parts.Text("gallery.cg.new")),
                Join(parts.Text("gallery.big_cg"), "Sunset") }, parts.Spoken.Skip(2));

            // Left returns to Pictures, now read as selected because its tab is on.
            picturePage.BigCGContainer.gameObject.SetActive(false);
            Move(sunset.GetComponent<Selectable>(), MoveDirection.Left);
            Move(pictures, MoveDirection.Down);
            Move(achievements, MoveDirection.Down);
            // Up from Cards reads Achievements, although the scene's own Up link for Cards points
            // at Pictures.
            Move(cards, MoveDirection.Up);
            Assert.Equal(new[] { Join("Pictures", parts.Text("gallery.state.selected")), "Achievements", "Cards",
                "Achievements" }, parts.Spoken.Skip(6));

            // The eleventh line is the help: title, current tab and the hints.
            Tap(Keys.f1Key);
            Assert.Equal(Join("Hall of Memories", "Pictures", parts.Text("gallery.navigation_hint"),
                parts.Text("gallery.submit_hint"), parts.Text("gallery.card_keys_hint"),
                parts.Text("gallery.history_keys_hint"), parts.Text("gallery.story_scroll_hint"),
                parts.Text("gallery.return_hint")), parts.Spoken[^1]);

            // OnClose puts back Cards' Up link and clears Pictures' Right link; Sunset's
            // navigation mode is Automatic, the default a Selectable starts with.
            gallery.OnClose();
            Assert.Same(pictures, cards.navigation.selectOnUp);
            Assert.Null(pictures.navigation.selectOnRight);
            Assert.Equal(Navigation.Mode.Automatic, sunset.GetComponent<Selectable>().navigation.mode);
            Tap(Keys.f1Key);
            // After closing, F1 adds nothing, so the count stays at 11.
            Assert.Equal(11, parts.Spoken.Count);

            // A game later, the gallery opens again on a history that holds its first record.
            var ending = Add<OverNodeController>(records.transform, "ending");
            ending.gameObject.AddComponent<Button>();
            ending.SuccessTitle = AddText(ending.transform, "Victory");
            ending.Time = AddText(ending.transform, "Year 3");
            // With Count set to 1 and one node under the records page, moving Right from History
            // reads that record instead of the empty notice.
            records.Count = 1;
            history.isOn = true;
            picturePage.gameObject.SetActive(false);
            records.gameObject.SetActive(true);
            gallery.gameObject.SetActive(true);
            input.SetSelectionGameObject(history.gameObject);
            gallery.OnEnable();
            records.OnEnable();
            Move(history, MoveDirection.Right);
            Assert.Equal(new[] { Join("Hall of Memories", "History"), Join("Victory", "Year 3") }, parts.Spoken.Skip(11));
        }
        finally
        {
            GalleryAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    [Fact]
    public void GalleryCardPageSpeaksCardsSearchDetailAndPlotsAndTheGamesCancelClosesTheDetail()
    {
        PluginPatches.EnsureInstalled();
        var parts = new PluginParts();
        using var module = new GalleryAccessibilityModule(parts.Localization, parts.Speech, parts.Diagnostic);
        GalleryAccessibilityPatch.Configure(module);
        SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, module, null!, null!);
        using var host = new HostStatics();
        try
        {
            var input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            // An action map named UI with a Cancel action bound to Escape is built and enabled, so
            // the Escape tap below acts as the game's cancel.
            input.actions = ScriptableObject.CreateInstance<InputActionAsset>();
            input.actions.AddActionMap("UI").AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape").Enable();
            var gallery = new GameObject("gallery").AddComponent<GalleryPanelController>();
            Toggle cards = AddTab(gallery, "Cards", on: true);
            gallery.toggles = new[] { cards };
            gallery.FirstSelect = cards.gameObject;
            var page = AddPage<GalleryCardPanel>(gallery, active: true);
            page.TypeGroup = Add<RectTransform>(page.transform, "types");
            // Kept in a variable so it can be added to gallery_cards just before the search.
            var vizierCard = new Card { data = new CardData { name = "Vizier" } };
            GalleryCardItemController vizier = AddCard(page, vizierCard, discovered: true);
            // With render hidden the card counts as undiscovered and is read as unavailable.
            GalleryCardItemController unknown = AddCard(page, new Card { data = new CardData { name = "Assassin" } }, discovered: false);
            var search = Add<TMP_InputField>(page.transform, "search");
            var detail = AddPage<GalleryCardInfo>(gallery, active: false);
            detail.GalleryCardPanel = page;
            detail.Name = AddText(detail.transform, "Vizier");
            detail.Content = AddText(detail.transform, "Keeper of the royal seal.");
            PlotItemController oath = AddPlot(detail, "The Oath");
            PlotItemController feast = AddPlot(detail, "The Feast");
            detail.PlotMask = AddChild(detail.transform, "spoiler");
            // The spoiler mask and the story container both start hidden; the test shows the mask
            // later.
            detail.PlotMask.SetActive(false);
            detail.PlotContentContainer = Add<RectTransform>(detail.transform, "story");
            detail.PlotContentContainer.gameObject.SetActive(false);
            TMP_Text story = AddText(detail.PlotContentContainer, "The vizier swore loyalty.");

            // The five opening lines: overview with the tab, Vizier, the unavailable card, the
            // search field with its value "viz", and a result count of 1.
            input.SetSelectionGameObject(cards.gameObject);
            gallery.OnEnable();
            page.InitTypes();
            input.SetSelectionGameObject(vizier.gameObject);
            input.SetSelectionGameObject(unknown.gameObject);
            search.text = "viz";
            input.SetSelectionGameObject(search.gameObject);
            // gallery_cards gets the one card before SearchCard, and the result line reports 1.
            page.gallery_cards.Add(vizierCard);
            page.SearchCard();
            Assert.Equal(new[] { Join(parts.Text("gallery.overview"), "Cards"), "Vizier", parts.Text("gallery.card.unavailable"),
                Join(parts.Text("gallery.search"), parts.Text("gallery.search.value", "viz")),
                parts.Text("gallery.results", 1) }, parts.Spoken);

            // Show speaks the detail overview with the card's name and content.
            detail.Show();
            // The card behind the open detail is not read.
            input.SetSelectionGameObject(vizier.gameObject);
            input.SetSelectionGameObject(oath.gameObject);
            // The game masks a story not read yet until the player confirms the spoiler.
            detail.PlotMask.SetActive(true);
            // Clicking with the mask shown reads the plot with its confirm-required line. After
            // AddShowedGalleryCard the story is read, and the next click reads the changed story
            // text.
            detail.OnItemClicked(oath);
            detail.AddShowedGalleryCard();
            story.text = "A feast for the Sultan.";
            detail.OnItemClicked(feast);
            Assert.Equal(new[] { Join(parts.Text("gallery.card_detail.overview"), "Vizier", "Keeper of the royal seal."),
                "The Oath", Join("The Oath", parts.Text("gallery.plot.confirm_required")), "The vizier swore loyalty.",
                "A feast for the Sultan." }, parts.Spoken.Skip(5));

            // Escape hides the detail and adds no line, leaving the count at 10.
            Tap(Keys.escapeKey);
            Assert.False(detail.gameObject.activeSelf);
            Assert.Equal(10, parts.Spoken.Count);
        }
        finally
        {
            GalleryAccessibilityPatch.Reset();
            SelectableSelectionPatch.Reset();
        }
    }

    private static string Join(params string[] sections) => NativeButtonTextReader.JoinSections(sections);

    /// <summary>
    /// Adds a Button so the item can be selected. The process mask starts hidden, with its text
    /// empty until the test fills it.
    /// </summary>
    private static ModItemController AddMod(ModPanelController panel, string title, string description, bool activated)
    {
        var item = Add<ModItemController>(panel.transform, title);
        item.gameObject.AddComponent<Button>();
        item.Parent = panel;
        // Ids come from title length: "Desert Winds" gives 12 and "Harem Tales" 11, so the two
        // mods differ.
        item.ModNode = new ModNode { Id = title.Length };
        item.Title = AddText(item.transform, title);
        item.Description = AddText(item.transform, description);
        item.ActivedBackground = AddChild(item.transform, "on");
        item.ActivedBackground.SetActive(activated);
        item.ProcessMask = AddChild(item.transform, "mask");
        item.ProcessMask.SetActive(false);
        item.ProcessContent = AddText(item.ProcessMask.transform, string.Empty);
        return item;
    }

    /// <summary>
    /// Sets only Down and Up in explicit mode; a null argument clears that link.
    /// </summary>
    private static void Link(Selectable control, Selectable? down, Selectable? up = null)
    {
        Navigation navigation = control.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnDown = down;
        navigation.selectOnUp = up;
        control.navigation = navigation;
    }

    private static Toggle AddTab(GalleryPanelController gallery, string label, bool on = false)
    {
        var tab = AddControl<Toggle>(gallery.transform, label);
        // The first tab adds the ToggleGroup to the gallery and later tabs share it.
        tab.group = gallery.GetComponent<ToggleGroup>() ?? gallery.gameObject.AddComponent<ToggleGroup>();
        tab.isOn = on;
        return tab;
    }

    /// <summary>
    /// The page is a new object parented under the gallery, active or hidden as asked.
    /// </summary>
    private static T AddPage<T>(GalleryPanelController gallery, bool active) where T : Component, new()
    {
        var page = new GameObject(typeof(T).Name).AddComponent<T>();
        page.transform.SetParent(gallery.transform);
        page.gameObject.SetActive(active);
        return page;
    }

    /// <summary>
    /// The lock image shows for a locked picture and the new mark for a fresh one; the node carries
    /// the title.
    /// </summary>
    private static GalleryCGIconController AddPicture(GalleryCGPanelController page, string title, bool locked, bool fresh)
    {
        var icon = Add<GalleryCGIconController>(page.CGIconContainer, title);
        icon.gameObject.AddComponent<Button>();
        icon.node = new GalleryCGNode { title = title };
        icon.cgLock = Add<Image>(icon.transform, "lock");
        icon.cgLock.gameObject.SetActive(locked);
        icon.cgNewView = AddChild(icon.transform, "new");
        icon.cgNewView.SetActive(fresh);
        return icon;
    }

    /// <summary>
    /// The object is named after the card, and render is shown only for a discovered card.
    /// </summary>
    private static GalleryCardItemController AddCard(GalleryCardPanel page, Card card, bool discovered)
    {
        var item = new GameObject(card.GetName()).AddComponent<GalleryCardItemController>();
        item.transform.SetParent(page.transform);
        item.gameObject.AddComponent<Button>();
        item.Card = card;
        item.render = Add<RectTransform>(item.transform, "render");
        item.render.gameObject.SetActive(discovered);
        return item;
    }

    /// <summary>
    /// Each plot gets a Button so it can be selected, and a title text.
    /// </summary>
    private static PlotItemController AddPlot(GalleryCardInfo detail, string title)
    {
        var plot = Add<PlotItemController>(detail.transform, title);
        plot.gameObject.AddComponent<Button>();
        plot.Title = AddText(plot.transform, title);
        return plot;
    }
}
