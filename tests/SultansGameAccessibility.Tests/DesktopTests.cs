/*
 * Checks what the desk accessibility module speaks and does on the game's main desk. Each test
 * builds a Desk, which wires the module into the lifecycle and selection patches over a desk made
 * of plain GameObjects. The test then drives it through the controller's lifecycle calls,
 * selections, arrow moves or key taps, and reads what PluginParts recorded as spoken or logged.
 * Start and OnActive decide when the overview may be spoken, and the active control stack decides
 * whether a modal hides the desk. Desk's Dispose resets the patches and statics it set, so each
 * test starts from the same configuration.
 */
using SultansGameAccessibility.Audio;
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

public sealed class DesktopTests : KeyboardTest
{
    [Fact]
    public void LoadOverviewWaitsForTheLoadAndForAnOpenModal()
    {
        using var desk = new Desk();

        // Activation before the load continuation says nothing.
        desk.Controller.OnActive();
        Assert.Empty(desk.Parts.Spoken);

        // The load completes under the open ESC menu: the overview waits (the harmless mistake).
        desk.Menu.gameObject.SetActive(true);
        // With the menu pushed above the desk on the active control stack, the desk is no longer
        // on top, so Start must stay silent.
        desk.Input.activePanelManager.activeControlStack.Push(desk.Menu);
        desk.Controller.Start();
        Assert.Empty(desk.Parts.Spoken);

        desk.Menu.gameObject.SetActive(false);
        // Popping the menu leaves the desk on top again, and the next OnActive speaks the
        // held-back overview; the whole list is compared, so it must be spoken exactly once.
        desk.Input.activePanelManager.activeControlStack.Pop();
        desk.Controller.OnActive();
        Assert.Equal(new[] { desk.Overview }, desk.Parts.Spoken);
    }

    [Fact]
    public void FocusSpeaksCardsOverviewStatusAndTheEightCommands()
    {
        using var desk = new Desk();
        desk.Controller.Start();

        // Each expected string comes from Desk's properties; Rose's includes its count, countdown
        // and disabled suffix because Desk makes it non-interactable and one of the sudan cards.
        desk.Select(desk.Rose);
        Assert.Equal(desk.RoseText, desk.Parts.Spoken[^1]);
        desk.Select(desk.Vizier);
        Assert.Equal(desk.VizierText, desk.Parts.Spoken[^1]);
        desk.Select(desk.Favour);
        // A status item speaks its Count text first, then its tooltip translation, here
        // PRESTIGE_TIPS_1.
        Assert.Equal(NativeButtonTextReader.JoinSections("5", "Favour with the court"), desk.Parts.Spoken[^1]);
        desk.Select(desk.OverviewControl);
        Assert.Equal(desk.Overview, desk.Parts.Spoken[^1]);

        // Pairs a localized command label with the value the button shows, such as the sudan box's
        // 4 or the note count 3 from Desk.
        string Command(string key, string value = "") =>
            NativeButtonTextReader.JoinSections(desk.Parts.Text(key), value);
        // Same order as Desk.Commands; the previous-round button is non-interactable and so
        // carries the disabled suffix, and the next-day button is spoken by its own label rather
        // than a localized key.
        var expected = new[]
        {
            Command("desktop.command.story"),
            Command("desktop.command.sudan_box", "4"),
            Command("desktop.command.notes", "3"),
            Command("desktop.command.bag"),
            NativeButtonTextReader.JoinSections(Command("desktop.command.previous_round"),
                desk.Parts.Text("desktop.disabled_suffix")),
            "End the day",
            Command("desktop.command.help"),
            Command("desktop.command.menu"),
        };
        // Equal lengths ensure the loop below compares every command with its expected text.
        Assert.Equal(expected.Length, desk.Commands.Length);
        for (int index = 0; index < desk.Commands.Length; index++)
        {
            desk.Select(desk.Commands[index]);
            Assert.Equal(expected[index], desk.Parts.Spoken[^1]);
        }

        // A control outside the desk is not the desk's to speak.
        int count = desk.Parts.Spoken.Count;
        // The new button's root is not under the desk, so the spoken count must not grow.
        desk.Select(AddButton(new GameObject("elsewhere").transform, "Elsewhere"));
        Assert.Equal(count, desk.Parts.Spoken.Count);
    }

    [Fact]
    public void RiteFocusSpeaksTitleWithDurationOrRemainingExistence()
    {
        using var desk = new Desk();
        desk.Controller.Start();

        // Banquet's RiteData has round_number 3, so it speaks a duration of 3; Hunt's Life text is
        // "2", so it speaks an existence of 2 remaining.
        desk.Select(desk.Banquet);
        Assert.Equal(desk.BanquetText, desk.Parts.Spoken[^1]);
        desk.Select(desk.Hunt);
        Assert.Equal(desk.HuntText, desk.Parts.Spoken[^1]);
    }

    [Fact]
    public void ArrowsWrapRitesAndStatusAndLeaveForHandAndOverview()
    {
        using var desk = new Desk();
        desk.Controller.Start();

        desk.Select(desk.Banquet);
        desk.Banquet.OnMove(Arrow(MoveDirection.Right));
        Assert.Equal(desk.HuntText, desk.Parts.Spoken[^1]);
        // Hunt was out of the camera's view: the camera pans to it.
        Assert.Equal(desk.Hunt.transform.position, desk.Camera.target);
        // With only two rites, Right from the last wraps to the first and Left from the first
        // wraps to the last.
        desk.Hunt.OnMove(Arrow(MoveDirection.Right));
        Assert.Equal(desk.BanquetText, desk.Parts.Spoken[^1]);
        desk.Banquet.OnMove(Arrow(MoveDirection.Left));
        Assert.Equal(desk.HuntText, desk.Parts.Spoken[^1]);
        // Down leaves the rites for the hand and lands on its first card, Vizier.
        desk.Hunt.OnMove(Arrow(MoveDirection.Down));
        Assert.Equal(desk.VizierText, desk.Parts.Spoken[^1]);

        desk.Select(desk.Favour);
        // The two status items wrap the same way, and Down from the status row goes to the
        // overview control.
        desk.Favour.OnMove(Arrow(MoveDirection.Left));
        Assert.Equal(NativeButtonTextReader.JoinSections("7", "Gold"), desk.Parts.Spoken[^1]);
        desk.Gold.OnMove(Arrow(MoveDirection.Right));
        Assert.Equal(NativeButtonTextReader.JoinSections("5", "Favour with the court"), desk.Parts.Spoken[^1]);
        desk.Favour.OnMove(Arrow(MoveDirection.Down));
        Assert.Equal(desk.Overview, desk.Parts.Spoken[^1]);
    }

    [Fact]
    public void PageKeysCycleRegionsSpeakingTheRegionFirst()
    {
        using var desk = new Desk();
        desk.Controller.Start();

        // Region prefixes an item's text with the localized name of the region it belongs to.
        string Region(string name, string item) =>
            NativeButtonTextReader.JoinSections(desk.Parts.Text("desktop.region." + name), item);
        // One entry per region in PageDown order; each lands on the region's first item, for
        // example the story command for the commands region.
        var forward = new[]
        {
            Region("status", NativeButtonTextReader.JoinSections("5", "Favour with the court")),
            Region("rites", desk.BanquetText),
            Region("hand", desk.VizierText),
            Region("commands", desk.Parts.Text("desktop.command.story")),
            Region("overview", desk.Overview),
        };
        foreach (string expected in forward)
        {
            Tap(Keys.pageDownKey);
            Assert.Equal(expected, desk.Parts.Spoken[^1]);
        }

        // PageUp steps back one region, from the overview to the commands.
        Tap(Keys.pageUpKey);
        Assert.Equal(Region("commands", desk.Parts.Text("desktop.command.story")), desk.Parts.Spoken[^1]);
    }

    [Fact]
    public void BracketsSubmitRoundCommandsUnlessAModifierIsHeld()
    {
        using var desk = new Desk();
        // Commands[4] is the previous-round button, enabled here so the left bracket has something
        // to submit.
        desk.Commands[4].interactable = true;
        desk.Controller.CurrentRoundNumber = 5;
        desk.Controller.Start();

        // Right bracket submits OnNextRound, 5 to 6, and left bracket submits OnPrevRound, back to
        // 5.
        Tap(Keys.rightBracketKey);
        Assert.Equal(6, desk.Controller.CurrentRoundNumber);
        Tap(Keys.leftBracketKey);
        Assert.Equal(5, desk.Controller.CurrentRoundNumber);

        // Held Ctrl makes the bracket do nothing, so the round stays at 5.
        Press(Keys.ctrlKey);
        Tap(Keys.rightBracketKey);
        Release(Keys.ctrlKey);
        Assert.Equal(5, desk.Controller.CurrentRoundNumber);
    }

    [Fact]
    public void CtrlDigitMovesTheCardToTheBagAndHoldsBackTheGamesBagSwitch()
    {
        using var desk = new Desk();
        // The game's own Bag2 tab switch, bound to the same digit.
        var gameActions = ScriptableObject.CreateInstance<InputActionAsset>();
        // Plain digit 2 is already the game's key for switching to the Bag2 tab.
        gameActions.AddActionMap("UI").AddAction("Bag2", InputActionType.Button, "<Keyboard>/2").Enable();
        desk.Input.actions = gameActions;
        var bagSwitch = new GameObject("bag2").AddComponent<ToggleActionBinder>();
        bagSwitch.toggle = new GameObject("bag2 tab").AddComponent<Toggle>();
        bagSwitch.Action = desk.Input.GetInputActionReference("Bag2");
        bagSwitch.Bind();
        // Listing the binder on the controller lets the desk module find the game's binding that
        // shares the digit.
        desk.Controller.actionBinders.Add(bagSwitch);
        desk.Controller.Start();

        desk.Select(desk.Vizier);
        Press(Keys.ctrlKey);
        // Ctrl+2 sets the card's bag to 1 and speaks 2, so the spoken number is one more than the
        // stored index; the Bag2 toggle must stay off.
        Tap(Keys.digit2Key);
        Assert.Equal(1, desk.Vizier.card.bag);
        Assert.False(bagSwitch.toggle.isOn);
        Assert.Equal(NativeButtonTextReader.JoinSections(desk.Parts.Text("desktop.card_bag_move.completed", 2),
            desk.RoseText), desk.Parts.Spoken[^1]);

        // Ctrl+1 now meets a card already in the first bag and says so instead of moving it.
        Tap(Keys.digit1Key);
        Assert.Equal(desk.Parts.Text("desktop.card_bag_move.already", 1), desk.Parts.Spoken[^1]);

        // Without a drop manager the move cannot be made and the failure is spoken with the bag
        // number.
        desk.Controller.cardDropManager = null;
        Tap(Keys.digit4Key);
        Assert.Equal(desk.Parts.Text("desktop.card_bag_move.failed", 4), desk.Parts.Spoken[^1]);

        // The overview control is not a card, so the digit speaks no_card.
        desk.Select(desk.OverviewControl);
        Tap(Keys.digit3Key);
        Assert.Equal(desk.Parts.Text("desktop.card_bag_move.no_card"), desk.Parts.Spoken[^1]);

        // Without Ctrl the digit is the game's again.
        Release(Keys.ctrlKey);
        // Released Ctrl gives digit 2 back to the game's binder, which turns the Bag2 toggle on.
        Tap(Keys.digit2Key);
        Assert.True(bagSwitch.toggle.isOn);
    }

    [Fact]
    public void BrowseCuePlaysBeforeAnEventCardAndARunningRiteOnce()
    {
        using var desk = new Desk();
        // A fresh folder name per run keeps the written config files apart from any other run.
        string assets = Path.Combine(Path.GetTempPath(), "desk-cue-" + Guid.NewGuid().ToString("N"));
        try
        {
            Application.streamingAssetsPath = assets;
            Directory.CreateDirectory(Path.Combine(assets, "config", "rite"));
            // Tag 1 is named charm with code 101; Rose's tag dictionary below uses that code.
            File.WriteAllText(Path.Combine(assets, "config", "tag.json"),
                """{ "1": { "name": "charm", "code": "101" } }""");
            // Thinking about a person with charm 3 or more starts event 7.
            File.WriteAllText(Path.Combine(assets, "config", "rite", "5.json"), """
                { "settlement": [
                    { "condition": { "s1.type": "person", "charm>=": 3 }, "result": { "event_on": 7 } },
                    { "result": { "counter": { "1": 1 } } } ] }
                """);
            // The think controller's rite id 5 makes rite/5.json the settlement read for the cue.
            var think = new GameObject("think").AddComponent<ThinkController>();
            think.ThinkRite = new Rite { id = 5 };
            desk.Controller.IThink = think.gameObject;
            // Rose is a person with charm 3, which meets the first settlement condition, charm >=
            // 3, so it counts as an event card.
            desk.Rose.card.data.type = "person";
            desk.Rose.card.tag["101"] = 3;
            // A started rite is a running rite and gets its own cue.
            desk.Banquet.rite.start = true;
            desk.Controller.Start();

            desk.Select(desk.Vizier);
            // Vizier meets no settlement condition and the rite is not involved, so no cue plays.
            Assert.DoesNotContain(desk.Parts.Log, line => line.StartsWith("BROWSE_CUE_PLAYED"));

            desk.Select(desk.Rose);
            Assert.Equal(desk.RoseText, desk.Parts.Spoken[^1]);
            // The cue is logged before the focus speech for the same card.
            Assert.Equal(new[] { "BROWSE_CUE_PLAYED source=ithink_card", "DESKTOP_FOCUS_SPEECH_OK region=Hand" },
                CueAndSpeech(desk.Parts.Log).TakeLast(2));

            // The same card focused again: no cue, no speech.
            int spoken = desk.Parts.Spoken.Count;
            // Clearing the selection and selecting Rose again shows that a repeated focus plays no
            // second cue and speaks nothing.
            desk.Input.SetSelectionGameObject(null);
            desk.Select(desk.Rose);
            Assert.Equal(spoken, desk.Parts.Spoken.Count);
            Assert.Equal(1, desk.Parts.Log.Count(line => line.StartsWith("BROWSE_CUE_PLAYED")));

            desk.Select(desk.Banquet);
            Assert.Equal(desk.BanquetText, desk.Parts.Spoken[^1]);
            Assert.Equal(new[] { "BROWSE_CUE_PLAYED source=running_rite", "DESKTOP_FOCUS_SPEECH_OK region=Rites" },
                CueAndSpeech(desk.Parts.Log).TakeLast(2));
            // One cue for Rose and one for Banquet, two in all.
            Assert.Equal(2, desk.Parts.Log.Count(line => line.StartsWith("BROWSE_CUE_PLAYED")));
        }
        finally
        {
            // Recursive delete removes the config tree; the finally block runs even when an
            // assertion fails.
            Directory.Delete(assets, true);
        }
    }

    /// <summary>The cue and focus-speech lines of the log, with the speech length cut off.</summary>
    private static List<string> CueAndSpeech(IEnumerable<string> log) => log
        .Where(line => line.StartsWith("BROWSE_CUE_PLAYED") || line.StartsWith("DESKTOP_FOCUS_SPEECH_OK"))
        .Select(line => line.Split(" length=")[0])
        .ToList();

    /// <summary>
    /// The desk as the game builds it (overview, hand, status, rites, the eight commands, the ESC menu), with
    /// the desk module built and configured as Plugin.Load does; Dispose puts every static back.
    /// </summary>
    private sealed class Desk : IDisposable
    {
        /// <summary>
        /// HostStatics supplies the event system used below and is disposed last.
        /// </summary>
        private readonly HostStatics _host = new();
        /// <summary>
        /// The split module is handed to the desk module and disposed after it.
        /// </summary>
        private readonly CardStackSplitAccessibilityModule _cardStackSplit;
        private readonly DesktopAccessibilityModule _module;

        public PluginParts Parts { get; } = new();
        public InputManagerNew Input { get; }
        public GameController Controller { get; }
        public ESCGameController Menu { get; }
        public Selectable OverviewControl { get; }
        public CardController Vizier { get; }
        public CardController Rose { get; }
        public PrestigeItemController Favour { get; }
        public PrestigeItemController Gold { get; }
        public RiteController Banquet { get; }
        public RiteController Hunt { get; }
        public DesktopCameraController Camera { get; }
        public Button[] Commands { get; }

        public Desk()
        {
            PluginPatches.EnsureInstalled();
            _cardStackSplit = new CardStackSplitAccessibilityModule(Parts.Localization, Parts.Speech, Parts.Diagnostic);
            // Points the cue player at prompt.wav beside the test binaries.
            var browseCue = new BrowseCuePlayer(
                Path.Combine(AppContext.BaseDirectory, "sounds", "prompt.wav"), Parts.Diagnostic);
            _module = new DesktopAccessibilityModule(
                Parts.Localization, Parts.Speech, Parts.Diagnostic, _cardStackSplit, browseCue);
            DesktopLifecyclePatch.Configure(_module, Parts.Diagnostic);
            // Only the desk takes part in the selection fan-out (desktop is the 8th).
            SelectableSelectionPatch.Configure(null!, null!, null!, null!, null!, null!, null!, _module, null!,
                null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);

            Input = GameApplication.input = new GameObject("input").AddComponent<InputManagerNew>();
            // The selection manager uses the host's event system, so Select below goes through it.
            GameApplication.selection = new SelectionManager { eventSystem = _host.Events };
            var player = GameApplication.player = new Player();
            GameApplication.datapool = new DataPool();
            // Vizier's rare 3 is spoken through CARD_RARE_3; Rose's rare 2 has no translation, and
            // its expected text uses the localized copper rarity.
            GameApplication.datapool.translations["CARD_RARE_3"] = "Silver";
            GameApplication.datapool.translations["PRESTIGE_TIPS_1"] = "Favour with the court";
            GameApplication.datapool.translations["PRESTIGE_TIPS_2"] = "Gold";

            Controller = new GameObject("desk").AddComponent<GameController>();
            Transform root = Controller.transform;
            // The desk starts on top of the active control stack, so it counts as the front screen
            // until a modal is pushed above it.
            Input.activePanelManager.activeControlStack.Push(Controller);
            Menu = Add<ESCGameController>(root, "menu");
            // The ESC menu starts hidden; the first test shows it to stand for an open modal.
            Menu.gameObject.SetActive(false);
            Controller.escGameController = Menu;
            OverviewControl = Add<Selectable>(root, "overview");
            Controller.firstFocusGameObject = OverviewControl.gameObject;
            // The round text "12" is what the overview reads as execution days remaining.
            Controller.roundNumber = AddText(root, "12");
            Controller.cardDropManager = Add<CardDropManager>(root, "drop");

            Controller.hand = AddChild(root, "hand").transform;
            // AddCard uses the uid as the card's id, uid and bagpos.
            Vizier = AddCard("Vizier", 1, new CardData { rare = 3 });
            Rose = AddCard("Rose", 2, new CardData { rare = 2, card_vanishing = 10 });
            Rose.card.count = 3;
            Rose.card.life = 7;
            Rose.interactable = false;
            // Adding Rose to the sudan cards gives it the countdown section, and making it
            // non-interactable gives it the disabled suffix.
            Controller.currentSudanCards.Add(Rose.card);

            Controller.prestigeContainer = AddChild(root, "status").transform;
            Favour = AddStatus(1, "5");
            Gold = AddStatus(2, "7");

            Controller.mapController = Add<MapController>(root, "map");
            // The camera is reached through the map controller; the arrow test checks its target.
            Camera = Controller.mapController.cameraController = Add<DesktopCameraController>(root, "camera");
            Banquet = AddRite("Banquet", 11, new RiteData { round_number = 3 });
            Hunt = AddRite("Hunt", 12, new RiteData { waiting_round = 2 });
            Hunt.render.Life = AddText(Hunt.transform, "2");
            // Hunt sits at x 10, and only Banquet is listed in viewRites, so moving to Hunt makes
            // the camera pan.
            Hunt.transform.position = new Vector3(10, 0, 0);
            Controller.mapController.viewRites.Add(Banquet);

            // The eight commands, found by the scene's listeners or by the desk's fields.
            var notes = Controller.noteListController = Add<NoteListController>(root, "notes");
            var bag = Controller.handBagPanel = Add<HandBagPanelController>(root, "bag panel");
            bag.gameObject.SetActive(false);
            var help = Add<HelpPanelController>(root, "help panel");
            help.gameObject.SetActive(false);
            // The module finds these commands by the persistent listener's target and method name.
            Button story = Command(root, null, Controller, "ShowStory");
            Button sudanBox = Command(root, "4", Controller, "ShowSudanBox");
            // The notes button has no listener; it is found through the ShowBtn field, and its
            // NoteCount text "3" is both its spoken value and the overview's note count.
            Button showNotes = AddButton(notes.transform, null);
            notes.ShowBtn = showNotes.gameObject;
            notes.NoteCount = AddText(showNotes.transform, "3");
            Button showBag = Command(root, null, bag, "Show");
            Button previous = Command(root, null, Controller, "OnPrevRound");
            previous.interactable = false;
            Button nextDay = Command(root, "End the day", Controller, "OnNextRound");
            Controller.NextDay_Day = nextDay.gameObject;
            Button showHelp = Command(root, null, help, "OnShow");
            Button menu = Command(root, null, Controller, "ShowMenu");
            // The order matters: the focus test walks it index by index, and the bracket test uses
            // index 4.
            Commands = new[] { story, sudanBox, showNotes, showBag, previous, nextDay, showHelp, menu };
        }

        /// <summary>
        /// Each line of the overview matches Desk's setup: days "12", two hand cards, two rites and
        /// note count "3", joined with newlines.
        /// </summary>
        public string Overview => string.Join("\n",
            Parts.Text("desktop.overview"),
            Parts.Text("desktop.overview.execution_days_remaining", "12"),
            Parts.Text("desktop.overview.hand_count", 2),
            Parts.Text("desktop.overview.rite_count", 2),
            Parts.Text("desktop.overview.note_count", "3"));

        public string VizierText => Parts.Text("desktop.card_summary", "Vizier", "Silver");

        public string RoseText => NativeButtonTextReader.JoinSections(
            Parts.Text("desktop.card_summary", "Rose", Parts.Text("desktop.card_rarity.copper")),
            Parts.Text("desktop.card_count", "3"),
            Parts.Text("desktop.card_sudan_countdown", "3"),
            Parts.Text("desktop.disabled_suffix"));

        public string BanquetText => NativeButtonTextReader.JoinSections("Banquet", Parts.Text("rite_panel.duration", "3"));

        public string HuntText => NativeButtonTextReader.JoinSections("Hunt", Parts.Text("rite_panel.existence_remaining", "2"));

        /// <summary>
        /// Selection goes through the input manager, so the selection patch sees the change as in
        /// the game.
        /// </summary>
        public void Select(Component control) => Input.SetSelectionGameObject(control.gameObject);

        /// <summary>
        /// The patches are reset before the modules they were configured with are disposed, and the
        /// host statics last.
        /// </summary>
        public void Dispose()
        {
            DesktopLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
            _module.Dispose();
            _cardStackSplit.Dispose();
            _host.Dispose();
        }

        /// <summary>
        /// The button is labelled by label, or carries no text when label is null, and gets a
        /// persistent listener naming method on target.
        /// </summary>
        private static Button Command(Transform parent, string? label, UnityEngine.Object target, string method)
        {
            Button button = AddButton(parent, label);
            button.onClick.AddPersistentListener(target, method);
            return button;
        }

        /// <summary>
        /// Registers the card with the player as well as placing it in the hand, so the module can
        /// find it either way.
        /// </summary>
        private CardController AddCard(string name, int uid, CardData data)
        {
            var card = Add<CardController>(Controller.hand, name);
            card.controller = Controller;
            card.cardRender = card.gameObject.AddComponent<CardRender>();
            card.cardRender.text = AddText(card.transform, name);
            card.card = new Card { id = uid, uid = uid, bagpos = uid, data = data, gameObject = card.gameObject };
            GameApplication.player.cards.Add(card.card);
            return card;
        }

        private PrestigeItemController AddStatus(int counter, string value)
        {
            var item = Add<PrestigeItemController>(Controller.prestigeContainer, "status " + counter);
            item.counter_id = counter;
            item.Count = AddText(item.transform, value);
            return item;
        }

        /// <summary>
        /// Rites are placed under the map controller and registered with the player.
        /// </summary>
        private RiteController AddRite(string name, int id, RiteData data)
        {
            var rite = Add<RiteController>(Controller.mapController.transform, name);
            rite.controller = Controller;
            rite.render = rite.gameObject.AddComponent<RiteRender>();
            rite.render.Title = AddText(rite.transform, name);
            rite.rite = new Rite { id = id, name = name, data = data, gameObject = rite.gameObject };
            GameApplication.player.rites.Add(rite.rite);
            return rite;
        }
    }
}
