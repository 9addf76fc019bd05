/*
 * Starts an accessibility layer for the game under BepInEx's IL2CPP host. Load reads a diagnostic
 * switch, loads localization and Tolk speech, and asks a verification gate to unlock before
 * anything else is built. Once unlocked, it builds the screen modules, hands each to its static
 * patch class through Configure, lets Harmony apply every patch class in the assembly, and
 * announces startup. A failed Load and Unload share one teardown: unpatch, Reset every patch
 * class, then dispose modules with speech last. Every diagnostic goes through WriteDiagnostic,
 * which is gated by _runtimeReady and a hotkey toggle.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Modules;
using SultansGameAccessibility.Patches;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Verification;

namespace SultansGameAccessibility;

/// <summary>
/// Harmony is created with this same identifier, so UnpatchSelf in teardown removes only the
/// patches installed under it.
/// </summary>
[BepInEx.BepInPlugin(PluginIdentifier, PluginDisplayName, PluginVersion)]
public sealed class Plugin : BasePlugin
{
    /// <summary>
    /// Only the exact value "1" turns logging on at startup, compared ordinally. Any other value,
    /// such as "true", " 1" or an unset variable, leaves logging off until the hotkey toggles it.
    /// </summary>
    private const string DiagnosticLoggingEnvironmentVariable =
        "SULTANSGAME_ACCESSIBILITY_DIAGNOSTIC_LOGGING";

    public const string PluginIdentifier = "org.accessibility.sultansgame";
    public const string PluginDisplayName = "Sultan's Game Accessibility";
    public const string PluginVersion = "1.0.0";

    /// <summary>
    /// This module is built before the verification gate. It serves as the gate's unlock callback
    /// and also makes the final startup announcement, so it exists even when the gate stays locked.
    /// </summary>
    private StartupAnnouncementModule? _startupAnnouncement;
    private MainMenuAccessibilityModule? _mainMenu;
    private MainMenuNoticeNarrationModule? _mainMenuNotice;
    private SettingsAccessibilityModule? _settings;
    private PromptNarrationModule? _promptNarration;
    private DesktopStoryBubbleNarrationModule? _storyBubbleNarration;
    /// <summary>
    /// The desktop and card bag modules receive this module in their constructors, so it must be
    /// built before both of them.
    /// </summary>
    private CardStackSplitAccessibilityModule? _cardStackSplit;
    private DesktopAccessibilityModule? _desktop;
    private HelpPanelAccessibilityModule? _helpPanel;
    private CardBagAccessibilityModule? _cardBag;
    private RitePanelAccessibilityModule? _ritePanel;
    private RiteResultAccessibilityModule? _riteResult;
    private RiteResultDiceAccessibilityModule? _riteResultDice;
    private NotificationAccessibilityModule? _notification;
    private EscGameMenuAccessibilityModule? _escGameMenu;
    private UserArchiveAccessibilityModule? _userArchive;
    private ConfirmDialogAccessibilityModule? _confirmDialog;
    private ChangeNameAccessibilityModule? _changeName;
    private DifficultyAccessibilityModule? _difficulty;
    private StoryAccessibilityModule? _story;
    private PointShopAccessibilityModule? _pointShop;
    private ModPanelAccessibilityModule? _modPanel;
    private GalleryAccessibilityModule? _gallery;
    private GameEndAccessibilityModule? _gameEnd;
    private SudanBreakerAccessibilityModule? _sudanBreaker;
    /// <summary>
    /// Its HandleMove and UsesNativeNavigation members are passed to the card info module as
    /// delegates, so this module must be constructed first.
    /// </summary>
    private CardEquipmentAccessibilityModule? _cardEquipment;
    private CardInfoAccessibilityModule? _cardInfo;
    private OptionNarrationModule? _optionNarration;
    private WizardNarrationModule? _wizardNarration;
    private SudanProgressAccessibilityModule? _sudanProgress;
    private SudanRedrawAccessibilityModule? _sudanRedraw;
    private BeginGuideNarrationModule? _beginGuideNarration;
    private DiagnosticLoggingInput? _diagnosticLoggingInput;
    private LocalizationCatalog? _localization;
    private TolkSpeechOutput? _speech;
    private Harmony? _harmony;
    /// <summary>
    /// WriteDiagnostic reads this flag, and the hotkey handler flips it at runtime.
    /// </summary>
    private bool _diagnosticLoggingEnabled;
    /// <summary>
    /// This stays false while Load runs, so every diagnostic during startup reaches the log
    /// whatever the switch says. Every exit path of Load sets it true, and so does the end of
    /// Unload. After that, WriteDiagnostic obeys _diagnosticLoggingEnabled.
    /// </summary>
    private bool _runtimeReady;

    public override void Load()
    {
        // Any exception below lands in the catch block, including a missing plugin directory or a
        // constructor failure. That block undoes whatever had been set up so far.
        try
        {
            _diagnosticLoggingEnabled = false;
            if (string.Equals(
                Environment.GetEnvironmentVariable(DiagnosticLoggingEnvironmentVariable),
                "1",
                StringComparison.Ordinal))
            {
                _diagnosticLoggingEnabled = true;
            }

            // This is cleared before the first diagnostic call, so each step of Load is always
            // logged.
            _runtimeReady = false;
            // One delegate over WriteDiagnostic is passed to every component, so all of them share
            // the same gating.
            Action<string> diagnostic = WriteDiagnostic;
            // A null directory throws here. The catch block then logs the failure and leaves the
            // plugin inactive.
            string pluginDirectory = Path.GetDirectoryName(typeof(Plugin).Assembly.Location)
                ?? throw new InvalidOperationException("PLUGIN_DIRECTORY_UNAVAILABLE");
            // The catalog is read from the localization folder beside the plugin assembly and
            // selected by the current UI culture.
            LocalizationCatalog localization = LocalizationCatalog.Load(
                Path.Combine(pluginDirectory, "localization"),
                System.Globalization.CultureInfo.CurrentUICulture,
                diagnostic);
            _localization = localization;
            // Speech is created before the announcement module, which takes it as a constructor
            // argument.
            _speech = new TolkSpeechOutput(new TolkNativeApi(), diagnostic);
            _startupAnnouncement = new StartupAnnouncementModule(localization, _speech, diagnostic);
            VerificationGate verificationGate = new(
                new ManagedVerificationApi(),
                diagnostic);
            // TryUnlock gets a callback that starts the announcement with false. If it returns
            // false, nothing more is built or patched, runtime is marked ready and Load returns.
            // Only localization, speech and the announcement module stay alive in that case.
            bool verificationUnlocked = verificationGate.TryUnlock(
                () => _startupAnnouncement.Start(false));
            if (!verificationUnlocked)
            {
                diagnostic("PLUGIN_VERIFICATION_LOCKED");
                _runtimeReady = true;
                return;
            }
            _mainMenu = new MainMenuAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _mainMenuNotice = new MainMenuNoticeNarrationModule(_speech, diagnostic);
            _settings = new SettingsAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _promptNarration = new PromptNarrationModule(
                _speech,
                diagnostic);
            _storyBubbleNarration = new DesktopStoryBubbleNarrationModule(
                _speech,
                diagnostic);
            _cardStackSplit = new CardStackSplitAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            // The browse cue sound comes from sounds/prompt.wav beside the plugin, and only the
            // desktop module receives the player.
            Audio.BrowseCuePlayer browseCuePlayer = new(
                Path.Combine(pluginDirectory, "sounds", "prompt.wav"),
                diagnostic);
            _desktop = new DesktopAccessibilityModule(
                localization,
                _speech,
                diagnostic,
                _cardStackSplit,
                browseCuePlayer);
            _helpPanel = new HelpPanelAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _cardBag = new CardBagAccessibilityModule(
                localization,
                _speech,
                diagnostic,
                _cardStackSplit);
            _ritePanel = new RitePanelAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _riteResult = new RiteResultAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _riteResultDice = new RiteResultDiceAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _notification = new NotificationAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _escGameMenu = new EscGameMenuAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _userArchive = new UserArchiveAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _confirmDialog = new ConfirmDialogAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _difficulty = new DifficultyAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _story = new StoryAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _pointShop = new PointShopAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _modPanel = new ModPanelAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _gallery = new GalleryAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _gameEnd = new GameEndAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _sudanBreaker = new SudanBreakerAccessibilityModule(
                _speech,
                diagnostic);
            _cardEquipment = new CardEquipmentAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            // Card info hands movement handling and the native-navigation query to the card
            // equipment module through these two method groups.
            _cardInfo = new CardInfoAccessibilityModule(
                localization,
                _speech,
                diagnostic,
                _cardEquipment.HandleMove,
                _cardEquipment.UsesNativeNavigation);
            _optionNarration = new OptionNarrationModule(
                localization,
                _speech,
                diagnostic);
            _changeName = new ChangeNameAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _wizardNarration = new WizardNarrationModule(
                _speech,
                diagnostic);
            _sudanProgress = new SudanProgressAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _sudanRedraw = new SudanRedrawAccessibilityModule(
                localization,
                _speech,
                diagnostic);
            _beginGuideNarration = new BeginGuideNarrationModule(
                _speech,
                diagnostic);
            // Configure is called on every patch class before InstallPatches runs. Both teardown
            // paths Reset the same set of classes.
            MainMenuStartPatch.Configure(_mainMenu, _mainMenuNotice);
            SettingsLifecyclePatch.Configure(_settings);
            DesktopLifecyclePatch.Configure(_desktop, diagnostic);
            HelpPanelAccessibilityPatch.Configure(_helpPanel);
            CardBagLifecyclePatch.Configure(_cardBag);
            CardStackSplitAccessibilityPatch.Configure(_cardStackSplit);
            RitePanelLifecyclePatch.Configure(_ritePanel);
            RiteResultLifecyclePatch.Configure(_riteResult);
            RiteResultDiceAccessibilityPatch.Configure(_riteResultDice);
            NotificationLifecyclePatch.Configure(_notification);
            EscGameMenuLifecyclePatch.Configure(_escGameMenu);
            // The archive patch also receives the confirm dialog module, which is otherwise passed
            // only to SelectableSelectionPatch.
            UserArchiveLifecyclePatch.Configure(_userArchive, _confirmDialog);
            ChangeNameAccessibilityPatch.Configure(_changeName);
            DifficultyAccessibilityPatch.Configure(_difficulty);
            StoryAccessibilityPatch.Configure(_story);
            PointShopAccessibilityPatch.Configure(_pointShop);
            ModPanelAccessibilityPatch.Configure(_modPanel);
            GalleryAccessibilityPatch.Configure(_gallery);
            GameEndAccessibilityPatch.Configure(_gameEnd);
            SudanBreakerAccessibilityPatch.Configure(_sudanBreaker);
            CardEquipmentAccessibilityPatch.Configure(_cardEquipment);
            CardInfoLifecyclePatch.Configure(_cardInfo);
            // Selection handling goes through one patch class that receives most screen modules.
            // The help panel, story, card info, sudan progress and sudan breaker modules are not
            // passed to it.
            SelectableSelectionPatch.Configure(
                _mainMenu,
                _settings,
                _wizardNarration,
                _sudanRedraw,
                _optionNarration,
                _changeName,
                _difficulty,
                _desktop,
                _cardBag,
                _ritePanel,
                _riteResult,
                _riteResultDice,
                _notification,
                _escGameMenu,
                _userArchive,
                _confirmDialog,
                _pointShop,
                _modPanel,
                _gallery,
                _gameEnd,
                _cardEquipment);
            PromptNarrationPatch.Configure(_promptNarration);
            // One story bubble module is shared by three patch classes: card, rite and think.
            CardStoryBubbleNarrationPatch.Configure(_storyBubbleNarration);
            RiteStoryBubbleNarrationPatch.Configure(_storyBubbleNarration);
            ThinkStoryBubbleNarrationPatch.Configure(_storyBubbleNarration);
            OptionNarrationPatch.Configure(_optionNarration);
            WizardNarrationLifecyclePatch.Configure(_wizardNarration);
            SudanProgressAccessibilityPatch.Configure(_sudanProgress);
            SudanRedrawAccessibilityPatch.Configure(_sudanRedraw);
            BeginGuideNarrationPatch.Configure(_beginGuideNarration);
            // The field is assigned before InstallPatches. If anything later throws, the catch
            // block can then call UnpatchSelf on whatever was already applied.
            _harmony = new Harmony(PluginIdentifier);
            int skippedPatchClasses = InstallPatches(
                _harmony,
                Assembly.GetExecutingAssembly(),
                diagnostic);
            // The hotkey listener is created only after patching. Its handler is subscribed before
            // Enable is called.
            _diagnosticLoggingInput = new DiagnosticLoggingInput(diagnostic);
            _diagnosticLoggingInput.ToggleRequested += OnDiagnosticLoggingToggleRequested;
            _diagnosticLoggingInput.Enable();
            // The argument tells the announcement whether any patch class was skipped. For
            // example, 2 skipped classes pass true and 0 passes false.
            _startupAnnouncement.Start(skippedPatchClasses > 0);
            diagnostic("PLUGIN_LOAD_COMPLETE patches_skipped="
                + skippedPatchClasses.ToString());
            // This is set last, so the completion line above is logged even when diagnostics are
            // off.
            _runtimeReady = true;
        }
        catch (Exception exception)
        {
            // The failure is logged directly rather than through WriteDiagnostic, so it is always
            // visible.
            Log.LogError("PLUGIN_LOAD_FAILED:" + exception.GetType().Name);
            Log.LogError(exception);
            // Teardown first removes the Harmony patches, then stops the hotkey and Resets every
            // patch class. After that it disposes modules, with speech disposed after every module
            // that was given it.
            _harmony?.UnpatchSelf();
            _harmony = null;
            DisposeDiagnosticLoggingInput();
            MainMenuStartPatch.Reset();
            SettingsLifecyclePatch.Reset();
            DesktopLifecyclePatch.Reset();
            HelpPanelAccessibilityPatch.Reset();
            CardBagLifecyclePatch.Reset();
            CardStackSplitAccessibilityPatch.Reset();
            RitePanelLifecyclePatch.Reset();
            RiteResultLifecyclePatch.Reset();
            RiteResultDiceAccessibilityPatch.Reset();
            NotificationLifecyclePatch.Reset();
            EscGameMenuLifecyclePatch.Reset();
            UserArchiveLifecyclePatch.Reset();
            ChangeNameAccessibilityPatch.Reset();
            DifficultyAccessibilityPatch.Reset();
            StoryAccessibilityPatch.Reset();
            PointShopAccessibilityPatch.Reset();
            ModPanelAccessibilityPatch.Reset();
            GalleryAccessibilityPatch.Reset();
            GameEndAccessibilityPatch.Reset();
            SudanBreakerAccessibilityPatch.Reset();
            CardEquipmentAccessibilityPatch.Reset();
            CardInfoLifecyclePatch.Reset();
            SelectableSelectionPatch.Reset();
            PromptNarrationPatch.Reset();
            CardStoryBubbleNarrationPatch.Reset();
            RiteStoryBubbleNarrationPatch.Reset();
            ThinkStoryBubbleNarrationPatch.Reset();
            OptionNarrationPatch.Reset();
            WizardNarrationLifecyclePatch.Reset();
            SudanProgressAccessibilityPatch.Reset();
            SudanRedrawAccessibilityPatch.Reset();
            BeginGuideNarrationPatch.Reset();
            // Fields with a Dispose call are disposed before being nulled, and the others are only
            // dropped. The null-conditional calls skip modules that Load never reached.
            _beginGuideNarration = null;
            _sudanProgress?.Dispose();
            _sudanProgress = null;
            _sudanRedraw = null;
            _wizardNarration = null;
            _optionNarration?.Dispose();
            _optionNarration = null;
            _changeName?.Dispose();
            _changeName = null;
            _storyBubbleNarration = null;
            _desktop?.Dispose();
            _desktop = null;
            _helpPanel?.Dispose();
            _helpPanel = null;
            _cardBag?.Dispose();
            _cardBag = null;
            _cardStackSplit?.Dispose();
            _cardStackSplit = null;
            _ritePanel?.Dispose();
            _ritePanel = null;
            _riteResult?.Dispose();
            _riteResult = null;
            _riteResultDice?.Dispose();
            _riteResultDice = null;
            _notification?.Dispose();
            _notification = null;
            _escGameMenu?.Dispose();
            _escGameMenu = null;
            _userArchive?.Dispose();
            _userArchive = null;
            _confirmDialog?.Dispose();
            _confirmDialog = null;
            _difficulty?.Dispose();
            _difficulty = null;
            _story?.Dispose();
            _story = null;
            _pointShop?.Dispose();
            _pointShop = null;
            _modPanel?.Dispose();
            _modPanel = null;
            _gallery?.Dispose();
            _gallery = null;
            _gameEnd?.Dispose();
            _gameEnd = null;
            _sudanBreaker?.Dispose();
            _sudanBreaker = null;
            _cardEquipment?.Dispose();
            _cardEquipment = null;
            _cardInfo?.Dispose();
            _cardInfo = null;
            _promptNarration = null;
            _settings?.Dispose();
            _settings = null;
            _mainMenuNotice?.Dispose();
            _mainMenuNotice = null;
            _mainMenu?.Dispose();
            _mainMenu = null;
            _speech?.Dispose();
            _speech = null;
            _startupAnnouncement = null;
            _localization = null;
            // Runtime is marked ready with logging off, so any later WriteDiagnostic call produces
            // no output.
            _diagnosticLoggingEnabled = false;
            _runtimeReady = true;
        }
    }

    /// <summary>
    /// The hotkey handler flips _diagnosticLoggingEnabled and speaks the localized state. The
    /// change is written with Log directly, bypassing the WriteDiagnostic gate. If localization is
    /// absent, an empty string is spoken.
    /// </summary>
    private void OnDiagnosticLoggingToggleRequested()
    {
        try
        {
            if (_diagnosticLoggingEnabled)
            {
                Log.LogInfo("DIAGNOSTIC_LOGGING_DISABLED hotkey=Ctrl+F11");
                _diagnosticLoggingEnabled = false;
                _speech?.Speak(_localization?.Get("logging.disabled") ?? string.Empty, true);
                return;
            }
            _diagnosticLoggingEnabled = true;
            Log.LogInfo("DIAGNOSTIC_LOGGING_ENABLED hotkey=Ctrl+F11");
            _speech?.Speak(_localization?.Get("logging.enabled") ?? string.Empty, true);
        }
        catch (Exception exception)
        {
            Log.LogError("DIAGNOSTIC_LOGGING_TOGGLE_FAILED:" + exception.GetType().Name);
            Log.LogError(exception);
        }
    }

    /// <summary>
    /// During Load (_runtimeReady false), every code is logged. Afterwards, a code is logged only
    /// while _diagnosticLoggingEnabled is true. For example, with the variable unset,
    /// PLUGIN_LOAD_COMPLETE is still logged, but a module diagnostic after startup is dropped until
    /// the hotkey turns logging on.
    /// </summary>
    private void WriteDiagnostic(string code)
    {
        if (_runtimeReady && !_diagnosticLoggingEnabled)
        {
            return;
        }
        Log.LogInfo(code);
    }

    /// <summary>
    /// The handler is unsubscribed before the listener is disposed. A second call returns at the
    /// null check.
    /// </summary>
    private void DisposeDiagnosticLoggingInput()
    {
        if (_diagnosticLoggingInput is null)
        {
            return;
        }

        _diagnosticLoggingInput.ToggleRequested -= OnDiagnosticLoggingToggleRequested;
        _diagnosticLoggingInput.Dispose();
        _diagnosticLoggingInput = null;
    }

    /// <summary>
    /// Runs Harmony's class processor on each type in the assembly separately. A class whose
    /// patching throws is counted and logged as skipped, and the remaining types are still
    /// processed. A null result from Patch counts as neither applied nor skipped. Returns the
    /// skipped count; for example, 30 patched and 1 failing gives applied=30 skipped=1, and Load
    /// then announces with true.
    /// </summary>
    private int InstallPatches(
        Harmony harmony,
        Assembly assembly,
        Action<string> diagnostic)
    {
        int applied = 0;
        int skipped = 0;
        foreach (Type type in AccessTools.GetTypesFromAssembly(assembly))
        {
            try
            {
                var processor = harmony.CreateClassProcessor(type);
                if (processor.Patch() is not null)
                {
                    applied++;
                }
            }
            catch (Exception exception)
            {
                skipped++;
                // This walks to the innermost exception so the warning names the underlying error
                // type. The next line logs the whole exception chain.
                Exception root = exception;
                while (root.InnerException is not null)
                {
                    root = root.InnerException;
                }
                Log.LogWarning("PATCH_CLASS_SKIPPED type=" + (type.FullName ?? type.Name)
                    + " error=" + root.GetType().Name);
                Log.LogWarning(exception);
            }
        }

        diagnostic("PATCH_INSTALL_SUMMARY applied=" + applied.ToString()
            + " skipped=" + skipped.ToString());
        return skipped;
    }

    /// <summary>
    /// Runs the same teardown as Load's failure path, except the hotkey listener is disposed before
    /// unpatching. The unload code goes through WriteDiagnostic before the logging flag is cleared,
    /// so it appears only if logging was on at that moment. Always returns true.
    /// </summary>
    public override bool Unload()
    {
        DisposeDiagnosticLoggingInput();
        _harmony?.UnpatchSelf();
        _harmony = null;
        MainMenuStartPatch.Reset();
        SettingsLifecyclePatch.Reset();
        DesktopLifecyclePatch.Reset();
        HelpPanelAccessibilityPatch.Reset();
        CardBagLifecyclePatch.Reset();
        CardStackSplitAccessibilityPatch.Reset();
        RitePanelLifecyclePatch.Reset();
        RiteResultLifecyclePatch.Reset();
        RiteResultDiceAccessibilityPatch.Reset();
        NotificationLifecyclePatch.Reset();
        EscGameMenuLifecyclePatch.Reset();
        UserArchiveLifecyclePatch.Reset();
        ChangeNameAccessibilityPatch.Reset();
        DifficultyAccessibilityPatch.Reset();
        StoryAccessibilityPatch.Reset();
        PointShopAccessibilityPatch.Reset();
        ModPanelAccessibilityPatch.Reset();
        GalleryAccessibilityPatch.Reset();
        GameEndAccessibilityPatch.Reset();
        SudanBreakerAccessibilityPatch.Reset();
        CardEquipmentAccessibilityPatch.Reset();
        CardInfoLifecyclePatch.Reset();
        SelectableSelectionPatch.Reset();
        PromptNarrationPatch.Reset();
        CardStoryBubbleNarrationPatch.Reset();
        RiteStoryBubbleNarrationPatch.Reset();
        ThinkStoryBubbleNarrationPatch.Reset();
        OptionNarrationPatch.Reset();
        WizardNarrationLifecyclePatch.Reset();
        SudanProgressAccessibilityPatch.Reset();
        SudanRedrawAccessibilityPatch.Reset();
        BeginGuideNarrationPatch.Reset();
        _beginGuideNarration = null;
        _sudanProgress?.Dispose();
        _sudanProgress = null;
        _sudanRedraw = null;
        _wizardNarration = null;
        _optionNarration?.Dispose();
        _optionNarration = null;
        _changeName?.Dispose();
        _changeName = null;
        _storyBubbleNarration = null;
        _desktop?.Dispose();
        _desktop = null;
        _helpPanel?.Dispose();
        _helpPanel = null;
        _cardBag?.Dispose();
        _cardBag = null;
        _cardStackSplit?.Dispose();
        _cardStackSplit = null;
        _ritePanel?.Dispose();
        _ritePanel = null;
        _riteResult?.Dispose();
        _riteResult = null;
        _riteResultDice?.Dispose();
        _riteResultDice = null;
        _notification?.Dispose();
        _notification = null;
        _escGameMenu?.Dispose();
        _escGameMenu = null;
        _userArchive?.Dispose();
        _userArchive = null;
        _confirmDialog?.Dispose();
        _confirmDialog = null;
        _difficulty?.Dispose();
        _difficulty = null;
        _story?.Dispose();
        _story = null;
        _pointShop?.Dispose();
        _pointShop = null;
        _modPanel?.Dispose();
        _modPanel = null;
        _gallery?.Dispose();
        _gallery = null;
        _gameEnd?.Dispose();
        _gameEnd = null;
        _sudanBreaker?.Dispose();
        _sudanBreaker = null;
        _cardEquipment?.Dispose();
        _cardEquipment = null;
        _cardInfo?.Dispose();
        _cardInfo = null;
        _promptNarration = null;
        _settings?.Dispose();
        _settings = null;
        _mainMenuNotice?.Dispose();
        _mainMenuNotice = null;
        _mainMenu?.Dispose();
        _mainMenu = null;
        _startupAnnouncement = null;
        // Speech is disposed after every module and the announcement reference, since all of them
        // were constructed with it.
        _speech?.Dispose();
        _speech = null;
        WriteDiagnostic("PLUGIN_UNLOAD_COMPLETE");
        _localization = null;
        _diagnosticLoggingEnabled = false;
        _runtimeReady = true;
        return true;
    }
}
