/*
 * Speaks the main-menu button that gains focus, reorders the menu's up/down navigation into two
 * vertical chains, and reads the notice text aloud when the notice button is clicked. Activate on
 * MainMenuAccessibilityModule finds the menu root, lets MainMenuNavigationModule rewire
 * navigation, and then tries an initial announcement. Selection events then go through
 * HandleSelection, which builds a label through a chain of fallbacks, drops repeats and speaks the
 * result. NoticeControl passes on the notice button that the navigation module found, for use with
 * MainMenuNoticeNarrationModule.Activate. Each module keeps its own state until Deactivate resets
 * it, and the navigation module puts back the original navigation at that point.
 */
using System;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>
/// Speaks the native main-menu focus target without replacing the Unity UI.
/// Mutable state is intentionally touched only from the Unity main thread.
/// </summary>
public sealed class MainMenuAccessibilityModule : IDisposable
{
    /// <summary>
    /// The first three keys are read from _localization; the two game keys are passed to
    /// NativeButtonTextReader.ReadGameTranslation as label fallbacks for the mod and settings
    /// buttons.
    /// </summary>
    private const string UnreadableControlKey = "menu.unreadable_control";
    private const string DisabledSuffixKey = "menu.disabled_suffix";
    private const string AnnouncementControlKey = "menu.announcement_control";
    private const string ModTitleGameKey = "MOD_TITLE";
    private const string SettingsTitleGameKey = "SETTINGS";

    private readonly LocalizationCatalog _localization;
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly MainMenuNavigationModule _navigation;

    /// <summary>
    /// _controller and _menuRoot are non-null only while the module is active, and every handler
    /// returns early when either is null, so Deactivate is what turns speech off.
    /// </summary>
    private StartController? _controller;
    private Transform? _menuRoot;
    /// <summary>
    /// IsMainMenuReady compares this with the top of the active control stack; 0 means inactive and
    /// makes IsMainMenuReady return false.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// This is the instance ID of the PanelBase on GlobalMask. It stays 0 when the mask or panel is
    /// missing, and then HandlePanelDisabled ignores every panel.
    /// </summary>
    private int _blockingMaskPanelId;
    /// <summary>
    /// Stays true from activation until HandleSelection speaks something. It gates
    /// TryAnnounceInitialSelection and the one-shot deferred log.
    /// </summary>
    private bool _initialAnnouncementPending;
    private bool _initialDeferredLogged;
    /// <summary>
    /// These fields work together to drop repeats: the same selectable with identical text is
    /// spoken once, but a changed label for it, such as a newly added disabled suffix, is spoken
    /// again. _hasLastSelection tells "nothing spoken yet" apart from a stored ID.
    /// </summary>
    private int _lastSelectionId;
    private bool _hasLastSelection;
    private string _lastAnnouncement = string.Empty;

    public MainMenuAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _navigation = new MainMenuNavigationModule(diagnostic);
    }

    /// <summary>
    /// Native OnFocus/currentSelectionGameObject then drive speech.
    /// </summary>
    public void Activate(StartController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Activating again with the same controller while the root is still known does nothing,
        // which keeps the repeat state and the navigation snapshot. Unity's overloaded null test
        // treats a destroyed root as null, so that case reactivates fully.
        if (ReferenceEquals(_controller, controller) && _menuRoot != null)
        {
            return;
        }

        // The previous activation's navigation is restored before a new snapshot is taken.
        Deactivate();
        _controller = controller;

        try
        {
            // The root is the parent of the NewGame object; HandleSelection speaks only
            // selectables beneath it.
            _menuRoot = controller.NewGame?.transform?.parent;
            if (_menuRoot == null)
            {
                Log("MENU_ROOT_UNAVAILABLE");
                Deactivate();
                return;
            }

            _controllerId = controller.GetInstanceID();
            _blockingMaskPanelId = controller.GlobalMask?.GetComponent<PanelBase>()?.GetInstanceID() ?? 0;
            // Set before TryAnnounceInitialSelection so that the call can run; if the menu is not
            // ready yet, it stays pending until the mask panel is disabled or a selection arrives.
            _initialAnnouncementPending = true;
            // The navigation module catches its own failures and deactivates itself. Speech then
            // carries on with the native navigation, and the mod, settings and notice checks all
            // return false.
            _navigation.Activate(controller, _menuRoot);

            Log("MENU_MODULE_ACTIVE");
            TryAnnounceInitialSelection();
        }
        catch (Exception ex)
        {
            Log("MENU_MODULE_ACTIVATE_FAILED:" + ex.GetType().Name);
            // Any failure leaves the module fully inactive, so later events are ignored.
            Deactivate();
        }
    }

    /// <summary>
    /// Restores the shared-selectable navigation snapshot.
    /// </summary>
    public void Deactivate(StartController? controller = null)
    {
        // When a controller is passed, only the active controller can deactivate and calls for any
        // other are ignored; a null argument always deactivates.
        if (controller != null && !ReferenceEquals(_controller, controller))
        {
            return;
        }

        _navigation.Deactivate();
        _controller = null;
        _menuRoot = null;
        _controllerId = 0;
        _blockingMaskPanelId = 0;
        _initialAnnouncementPending = false;
        _initialDeferredLogged = false;
        _lastSelectionId = 0;
        _hasLastSelection = false;
        _lastAnnouncement = string.Empty;
    }

    public void Dispose()
    {
        Deactivate();
    }

    /// <summary>
    /// Null while inactive or when navigation setup failed.
    /// </summary>
    internal Button? NoticeControl => _navigation.NoticeControl;

    internal void HandlePanelDisabled(PanelBase panel)
    {
        try
        {
            // Only the blocking mask's own panel counts, and only while the first announcement is
            // still pending; later mask toggles are ignored.
            if (!_initialAnnouncementPending || panel == null
                || _blockingMaskPanelId == 0
                || panel.GetInstanceID() != _blockingMaskPanelId)
            {
                return;
            }

            Log("MENU_BLOCKING_MASK_DISABLED");
            TryAnnounceInitialSelection();
        }
        catch (Exception ex)
        {
            Log("MENU_MASK_DISABLE_HANDLER_FAILED:" + ex.GetType().Name);
        }
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            StartController? controller = _controller;
            if (controller == null)
            {
                return;
            }

            Transform? root = _menuRoot;
            if (root == null)
            {
                return;
            }

            if (!IsMainMenuReady())
            {
                // The selection is dropped rather than queued; the pending flag stays set so a
                // later mask disable can retry.
                LogInitialSelectionDeferred();
                return;
            }

            if (controller.gameObject == null
                || !controller.gameObject.activeInHierarchy)
            {
                return;
            }

            // Selectables that are inactive, have a disabled component or sit outside the menu
            // root are skipped silently, as is everything while the root itself is inactive.
            if (selectable == null
                || selectable.transform == null
                || selectable.gameObject == null
                || !selectable.gameObject.activeInHierarchy
                || !selectable.enabled
                || !root.gameObject.activeInHierarchy
                || !selectable.transform.IsChildOf(root))
            {
                return;
            }

            // Only Button components are announced; other selectable kinds return here.
            Button? button = selectable.gameObject.GetComponent<Button>();
            if (button == null)
            {
                return;
            }

            if (button.gameObject == null
                || !button.gameObject.activeInHierarchy
                || !button.enabled)
            {
                return;
            }

            // The label falls back in order: the button's native text, then the game translation
            // for the mod or settings button, then the catalog entry for the notice button, then
            // the unreadable-control text.
            string label = NativeButtonTextReader.Read(button.gameObject);
            if (label.Length == 0)
            {
                string? gameKey = null;
                if (_navigation.IsModControl(button))
                {
                    gameKey = ModTitleGameKey;
                }
                else if (_navigation.IsSettingsControl(button))
                {
                    gameKey = SettingsTitleGameKey;
                }

                if (gameKey != null)
                {
                    label = NativeButtonTextReader.ReadGameTranslation(gameKey);
                    if (label.Length > 0)
                    {
                        Log("MENU_TEXT_GAME_KEY:" + gameKey);
                    }
                }
            }

            // ValidateMenuControls requires the mod, settings and notice buttons to be distinct,
            // so this branch never overlaps the game-key branch above.
            if (label.Length == 0 && _navigation.IsNoticeControl(button))
            {
                label = _localization.Get(AnnouncementControlKey);
                Log("MENU_TEXT_LOCALIZATION_KEY:menu.announcement_control");
            }

            if (label.Length == 0)
            {
                Log("MENU_TEXT_MISSING");
                label = _localization.Get(UnreadableControlKey);
            }

            // Non-interactable buttons are still announced, with the disabled suffix joined on
            // through JoinSections.
            if (!button.IsInteractable())
            {
                label = AppendDisabledSuffix(label);
            }

            int selectionId = selectable.GetInstanceID();
            // Example: focus moves Story, Shop, Story, and Story is spoken twice because the last
            // ID was Shop in between; a second event for Story with the same label in a row
            // returns here.
            if (_hasLastSelection
                && _lastSelectionId == selectionId
                && string.Equals(_lastAnnouncement, label, StringComparison.Ordinal))
            {
                return;
            }

            // State is recorded before speaking, so when Speak fails the same selection and label
            // are not retried on the next identical event.
            _initialAnnouncementPending = false;
            _lastSelectionId = selectionId;
            _hasLastSelection = true;
            _lastAnnouncement = label;

            bool spoke = _speech.Speak(label, true);
            // The log holds only the object name and the label length, not the spoken text.
            Log(spoke
                ? "MENU_FOCUS_SPEECH_OK name=" + (button.gameObject.name ?? string.Empty) + " length=" + label.Length.ToString()
                : "MENU_FOCUS_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("MENU_SELECTION_HANDLER_FAILED:" + ex.GetType().Name);
        }
    }

    private void TryAnnounceInitialSelection()
    {
        if (!_initialAnnouncementPending)
        {
            return;
        }

        if (!IsMainMenuReady())
        {
            LogInitialSelectionDeferred();
            return;
        }

        // The game's SelectionManager is preferred; the EventSystem's selected object and its
        // Selectable are the fallback.
        SelectionManager? selection = GameApplication.selection;
        Selectable? initial = selection?.currentSelectionGameObject;
        initial ??= selection?.eventSystem?.currentSelectedGameObject?.GetComponent<Selectable>();

        // With no selection the announcement stays pending for a later mask disable or selection
        // event.
        if (initial == null)
        {
            Log("MENU_INITIAL_SELECTION_NONE");
            return;
        }

        Log("MENU_INITIAL_SELECTION_PRESENT");
        // Going through HandleSelection applies the same filters and repeat check; pending is
        // cleared only if something is actually spoken.
        HandleSelection(initial);
    }

    private bool IsMainMenuReady()
    {
        StartController? controller = _controller;
        Transform? root = _menuRoot;
        // The menu counts as not ready while GlobalMask is active in the hierarchy, which is why
        // HandlePanelDisabled retries once that mask's panel turns off.
        if (controller == null || root == null || _controllerId == 0
            || controller.gameObject == null || !controller.gameObject.activeInHierarchy
            || root.gameObject == null || !root.gameObject.activeInHierarchy
            || controller.GlobalMask?.activeInHierarchy == true)
        {
            return false;
        }

        // A missing or empty control stack counts as ready; otherwise the top entry must have the
        // controller's instance ID, so any panel pushed above the menu blocks speech.
        var activeControls = GameApplication.input?.activePanelManager?.activeControlStack;
        if (activeControls == null || activeControls.Count == 0)
        {
            return true;
        }

        ActiveControl? activeControl = activeControls.Peek();
        return activeControl != null && activeControl.GetInstanceID() == _controllerId;
    }

    /// <summary>
    /// Logs the deferral at most once per activation; Deactivate clears the flag.
    /// </summary>
    private void LogInitialSelectionDeferred()
    {
        if (!_initialAnnouncementPending || _initialDeferredLogged)
        {
            return;
        }

        _initialDeferredLogged = true;
        Log("MENU_INITIAL_SELECTION_DEFERRED");
    }

    private string AppendDisabledSuffix(string label)
    {
        return NativeButtonTextReader.JoinSections(
            label,
            _localization.Get(DisabledSuffixKey));
    }

    private void Log(string message)
    {
        try
        {
            // Exceptions from the diagnostic sink are swallowed so logging cannot abort a handler.
            _diagnostic(message);
        }
        catch
        {
            // Handlers should not crash because diagnostics failed.
        }
    }
}

/// <summary>Main-thread-only navigation retargeting for the native main menu.</summary>
internal sealed class MainMenuNavigationModule : IDisposable
{
    private readonly Action<string> _diagnostic;

    /// <summary>
    /// These buttons are the ones whose navigation this module rewrites and later restores.
    /// </summary>
    private Button? _story;
    private Button? _shop;
    private Button? _gallery;
    private Button? _quit;
    private Button? _mod;
    private Button? _settings;
    private Button? _notice;

    /// <summary>
    /// Navigation is a struct, so these nullable fields hold copies taken before any SetUp or
    /// SetDown call; Restore writes them back.
    /// </summary>
    private Navigation? _storyNavigation;
    private Navigation? _shopNavigation;
    private Navigation? _galleryNavigation;
    private Navigation? _quitNavigation;
    private Navigation? _modNavigation;
    private Navigation? _settingsNavigation;
    private Navigation? _noticeNavigation;
    /// <summary>
    /// The quit button's PlatformNavigationModifyer and a copy of its own navigation, restored
    /// separately in Deactivate.
    /// </summary>
    private PlatformNavigationModifyer? _quitNavigationModifier;
    private Navigation? _quitModifierNavigation;
    /// <summary>
    /// These IDs serve the Is…Control checks; 0 makes them return false.
    /// </summary>
    private int _modControlId;
    private int _settingsControlId;
    private int _noticeControlId;

    internal MainMenuNavigationModule(Action<string> diagnostic)
    {
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    internal void Activate(StartController controller, Transform menuRoot)
    {
        ArgumentNullException.ThrowIfNull(controller);
        ArgumentNullException.ThrowIfNull(menuRoot);

        // Restoring first stops a new snapshot from capturing navigation that an earlier
        // activation already rewrote.
        Deactivate();

        try
        {
            // The buttons are found by walking the native navigation links from ButtonGallery:
            // left twice to shop and story, down from story to quit, down from quit to mod, then
            // right twice to settings and notice. Any missing link throws and aborts setup.
            Button gallery = ResolveButton(controller.ButtonGallery)
                ?? throw new InvalidOperationException("Gallery button unavailable.");
            Button shop = ResolveButton(gallery.navigation.selectOnLeft)
                ?? throw new InvalidOperationException("Shop button unavailable.");
            Button story = ResolveButton(shop.navigation.selectOnLeft)
                ?? throw new InvalidOperationException("Story button unavailable.");
            Button quit = ResolveButton(story.navigation.selectOnDown)
                ?? throw new InvalidOperationException("Quit button unavailable.");
            // Gallery's down target is read only so that validation can check it equals quit.
            Button galleryDown = ResolveButton(gallery.navigation.selectOnDown)
                ?? throw new InvalidOperationException("Gallery down target unavailable.");
            Button mod = ResolveButton(quit.navigation.selectOnDown)
                ?? throw new InvalidOperationException("Mod button unavailable.");
            Button settings = ResolveButton(mod.navigation.selectOnRight)
                ?? throw new InvalidOperationException("Settings button unavailable.");
            Button notice = ResolveButton(settings.navigation.selectOnRight)
                ?? throw new InvalidOperationException("Notice button unavailable.");

            // Validation runs before any field or navigation is written, so a failed check leaves
            // native navigation untouched.
            ValidateMenuControls(
                menuRoot,
                story,
                shop,
                gallery,
                quit,
                galleryDown,
                mod,
                settings,
                notice);

            _story = story;
            _shop = shop;
            _gallery = gallery;
            _quit = quit;
            _mod = mod;
            _settings = settings;
            _notice = notice;
            // Snapshots are taken after validation and before the rewiring below, so Deactivate
            // can return every button to its native links.
            _storyNavigation = story.navigation;
            _shopNavigation = shop.navigation;
            _galleryNavigation = gallery.navigation;
            _quitNavigation = quit.navigation;
            _modNavigation = mod.navigation;
            _settingsNavigation = settings.navigation;
            _noticeNavigation = notice.navigation;
            _modControlId = mod.GetInstanceID();
            _settingsControlId = settings.GetInstanceID();
            _noticeControlId = notice.GetInstanceID();

            // Down runs story, shop, gallery, quit, with the matching up links, and separately
            // mod, settings, notice. Quit's own down link and mod's up link keep their native
            // targets; left and right links are untouched apart from the switch to Explicit mode.
            SetDown(story, shop);
            SetUp(shop, story);
            SetDown(shop, gallery);
            SetUp(gallery, shop);
            SetDown(gallery, quit);
            SetUp(quit, gallery);
            SetDown(mod, settings);
            SetUp(settings, mod);
            SetDown(settings, notice);
            SetUp(notice, settings);

            // The modifier's separate navigation also gets its up link set to gallery, after its
            // original value is saved.
            PlatformNavigationModifyer? modifier = quit.gameObject.GetComponent<PlatformNavigationModifyer>();
            if (modifier != null)
            {
                _quitNavigationModifier = modifier;
                _quitModifierNavigation = modifier.navigation;
                Navigation modified = modifier.navigation;
                modified.mode = Navigation.Mode.Explicit;
                modified.selectOnUp = gallery;
                modifier.navigation = modified;
            }

            Log("MENU_NAVIGATION_LINEARIZED");
        }
        catch (Exception ex)
        {
            Log("MENU_NAVIGATION_SETUP_FAILED:" + ex.GetType().Name);
            // If a step after the snapshots throws, Deactivate restores whatever was already
            // captured.
            Deactivate();
        }
    }

    internal bool IsModControl(Button button)
    {
        return IsControl(button, _modControlId);
    }

    internal bool IsSettingsControl(Button button)
    {
        return IsControl(button, _settingsControlId);
    }

    internal bool IsNoticeControl(Button button)
    {
        return IsControl(button, _noticeControlId);
    }

    internal Button? NoticeControl => _notice;

    internal void Deactivate()
    {
        // Null fields are skipped, so Deactivate on an inactive module only clears state.
        Restore(_story, _storyNavigation);
        Restore(_shop, _shopNavigation);
        Restore(_gallery, _galleryNavigation);
        Restore(_quit, _quitNavigation);
        Restore(_mod, _modNavigation);
        Restore(_settings, _settingsNavigation);
        Restore(_notice, _noticeNavigation);

        try
        {
            if (_quitNavigationModifier != null && _quitModifierNavigation != null)
            {
                _quitNavigationModifier.navigation = _quitModifierNavigation;
            }
        }
        catch
        {
            // Destroyed native menu objects are expected during scene changes.
        }

        _story = null;
        _shop = null;
        _gallery = null;
        _quit = null;
        _mod = null;
        _settings = null;
        _notice = null;
        _storyNavigation = null;
        _shopNavigation = null;
        _galleryNavigation = null;
        _quitNavigation = null;
        _modNavigation = null;
        _settingsNavigation = null;
        _noticeNavigation = null;
        _quitNavigationModifier = null;
        _quitModifierNavigation = null;
        _modControlId = 0;
        _settingsControlId = 0;
        _noticeControlId = 0;
    }

    public void Dispose()
    {
        Deactivate();
    }

    private static Button? ResolveButton(GameObject? gameObject)
    {
        Button? button = gameObject?.GetComponent<Button>();
        // The button on the object itself comes first; otherwise the first Button among its
        // children is used, including inactive ones because of the true argument.
        return button ?? gameObject?.GetComponentInChildren<Button>(true);
    }

    private static Button? ResolveButton(Selectable? selectable)
    {
        // This overload takes only a Button on the selectable's own object and does not search
        // children.
        return selectable?.gameObject?.GetComponent<Button>();
    }

    private static void ValidateMenuControls(
        Transform menuRoot,
        Button story,
        Button shop,
        Button gallery,
        Button quit,
        Button galleryDown,
        Button mod,
        Button settings,
        Button notice)
    {
        // galleryDown is left out here because it must equal quit, which is checked after the
        // loop.
        Button[] controls = { story, shop, gallery, quit, mod, settings, notice };
        for (int index = 0; index < controls.Length; index++)
        {
            Button button = controls[index];
            if (button.gameObject == null || button.transform == null || !button.transform.IsChildOf(menuRoot))
            {
                throw new InvalidOperationException("Control is outside the main menu.");
            }

            // Pairwise check: seven controls give 21 comparisons, and any shared instance ID
            // throws.
            for (int other = index + 1; other < controls.Length; other++)
            {
                if (button.GetInstanceID() == controls[other].GetInstanceID())
                {
                    throw new InvalidOperationException("Main menu controls are not distinct.");
                }
            }
        }

        if (galleryDown.GetInstanceID() != quit.GetInstanceID())
        {
            throw new InvalidOperationException("Gallery and story have different down targets.");
        }
    }

    private static bool IsControl(Button button, int controlId)
    {
        // A stored ID of 0 never matches, so these checks return false while inactive.
        return button != null && controlId != 0 && button.GetInstanceID() == controlId;
    }

    private static void SetUp(Button source, Button target)
    {
        // The navigation property returns a copy, so the change must be assigned back to take
        // effect.
        Navigation navigation = source.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnUp = target;
        source.navigation = navigation;
    }

    private static void SetDown(Button source, Button target)
    {
        Navigation navigation = source.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnDown = target;
        source.navigation = navigation;
    }

    private static void Restore(Button? button, Navigation? navigation)
    {
        try
        {
            if (button != null && navigation != null)
            {
                button.navigation = navigation;
            }
        }
        catch
        {
            // The original scene may have been unloaded while the pre-frame hook was active.
        }
    }

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics must not destabilize native menu navigation.
        }
    }
}

/// <summary>
/// Speaks notice text through the documented Button.onClick -> GameObject.SetActive
/// binding, without polling, Harmony, or native shared-asset mutation.
/// </summary>
public sealed class MainMenuNoticeNarrationModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// The managed delegate and its converted UnityAction are both kept in fields, so AddListener
    /// and RemoveListener receive the same instance and the managed delegate stays referenced for
    /// the module's lifetime.
    /// </summary>
    private readonly Action _openedManaged;
    private readonly UnityEngine.Events.UnityAction _opened;

    private StartController? _controller;
    private Button? _button;
    private int _controllerId;
    private int _buttonId;
    private bool _disposed;

    public MainMenuNoticeNarrationModule(
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _openedManaged = HandleOpened;
        // Converts the managed delegate into a UnityAction usable by the IL2CPP button; a null
        // result throws during construction.
        _opened = Il2CppInterop.Runtime.DelegateSupport.ConvertDelegate<
            UnityEngine.Events.UnityAction>(_openedManaged)
            ?? throw new InvalidOperationException(
                "Main-menu notice callback conversion failed.");
    }

    internal void Activate(StartController controller, Button? noticeButton)
    {
        ArgumentNullException.ThrowIfNull(controller);

        try
        {
            StartController? current = controller.gameObject?.GetComponent<StartController>();
            GameObject? noticeRoot = current?.NoticeGO;
            TMPro.TMP_Text? notice = current?.NoticeText;
            // Returns silently when disposed or when the notice objects are missing, which leaves
            // any existing binding in place.
            if (_disposed || current?.gameObject == null || noticeRoot == null
                || notice?.gameObject == null)
            {
                return;
            }

            // The button is accepted only when one of its persistent onClick entries calls
            // SetActive on NoticeGO; otherwise binding fails and the previous binding is removed.
            Button? button = ResolveNoticeButton(noticeButton, noticeRoot);
            if (button?.gameObject == null)
            {
                Log("MAIN_MENU_NOTICE_BIND_FAILED:button");
                Deactivate();
                return;
            }

            int currentId = current.GetInstanceID();
            int buttonId = button.GetInstanceID();
            // When the same controller and button are already bound, the listener is not added a
            // second time.
            if (_controllerId == currentId && _buttonId == buttonId)
            {
                return;
            }

            // Removes the listener from the previous button before binding the new one.
            Deactivate();
            _controller = current;
            _controllerId = currentId;
            _button = button;
            _buttonId = buttonId;
            button.onClick.AddListener(_opened);
            Log("MAIN_MENU_NOTICE_READY");
        }
        catch (Exception ex)
        {
            Log("MAIN_MENU_NOTICE_BIND_FAILED:" + ex.GetType().Name);
            Deactivate();
        }
    }

    internal void Deactivate(StartController? controller = null)
    {
        // A call for any other controller is ignored while something is bound; when nothing is
        // bound, any call clears state.
        if (controller != null && _controllerId != 0
            && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        try { _button?.onClick?.RemoveListener(_opened); }
        catch { /* native button may have been destroyed by a scene change */ }
        _controller = null;
        _button = null;
        _controllerId = 0;
        _buttonId = 0;
    }

    public void Dispose()
    {
        // Dispose is idempotent, and once it runs Activate returns early because _disposed is set.
        if (_disposed)
        {
            return;
        }

        Deactivate();
        _disposed = true;
    }

    private void HandleOpened()
    {
        try
        {
            StartController? controller = _controller;
            GameObject? noticeRoot = controller?.NoticeGO;
            var notice = controller?.NoticeText;
            // Speech happens only if the notice root is already active when this listener runs,
            // and only with an enabled, active text component.
            if (_disposed || controller?.gameObject == null
                || controller.GetInstanceID() != _controllerId || noticeRoot == null
                || !noticeRoot.activeInHierarchy || notice?.gameObject == null
                || !notice.enabled || !notice.gameObject.activeInHierarchy)
            {
                Log("MAIN_MENU_NOTICE_SPEECH_FAILED:inactive");
                return;
            }

            // Text that is empty after normalization is logged and not spoken.
            string text = NativeButtonTextReader.Normalize(notice.text);
            if (text.Length == 0)
            {
                Log("MAIN_MENU_NOTICE_SPEECH_FAILED:empty");
                return;
            }

            bool spoke = _speech.Speak(text, true);
            Log(spoke
                ? "MAIN_MENU_NOTICE_SPEECH_OK length=" + text.Length.ToString()
                : "MAIN_MENU_NOTICE_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log("MAIN_MENU_NOTICE_SPEECH_FAILED:" + ex.GetType().Name);
        }
    }

    private static Button? ResolveNoticeButton(Button? button, GameObject noticeRoot)
    {
        // Example: if entry 0 targets another object and entry 1 calls SetActive on NoticeGO, the
        // loop returns the candidate at i = 1. With a null button the count is 0 and the result is
        // null.
        int noticeRootId = noticeRoot.GetInstanceID();
        Button? candidate = button?.gameObject?.GetComponent<Button>();
        Button.ButtonClickedEvent? click = candidate?.onClick;
        int count = click?.GetPersistentEventCount() ?? 0;
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Object? target = click!.GetPersistentTarget(i);
            if (target != null && target.GetInstanceID() == noticeRootId
                && string.Equals(
                    click.GetPersistentMethodName(i),
                    "SetActive",
                    StringComparison.Ordinal))
            {
                return candidate;
            }
        }

        return null;
    }

    private void Log(string message)
    {
        // Exceptions from the diagnostic sink are swallowed.
        try { _diagnostic(message); } catch { /* diagnostics must not crash native menu flow */ }
    }
}
