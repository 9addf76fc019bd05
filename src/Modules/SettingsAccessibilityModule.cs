/*
 * Reads the game's settings screen aloud as focus moves and control values change. Game hooks
 * drive it: Activate and Deactivate track the visible settings controller, the Handle*Started and
 * Handle*Enabled hooks register controls with the text reader and attach value listeners, and
 * HandleSelection, HandleMove and the value listeners turn events into speech. There are two
 * roots. The bound root owns the listeners and the registered text, and it lasts until a different
 * controller activates or Dispose runs. The active root only gates what gets spoken. On the key
 * map page, pressing Right on the key map category enters row browsing, where Up and Down step
 * through the binding rows.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules
{
    /// <summary>
    /// Instances are not thread-safe; every entry point expects to be called from Unity's main
    /// thread through the game hooks.
    /// </summary>
    public sealed class SettingsAccessibilityModule : IDisposable
    {
        private const string UnreadableControlKey = "settings.unreadable_control";
        private const string DisabledSuffixKey = "settings.disabled_suffix";
        private readonly LocalizationCatalog _localization;
        private readonly ISpeechOutput _speech;
        private readonly Action<string> _diagnostic;
        private readonly SettingsControlTextReader _textReader;
        /// <summary>
        /// Each entry removes one listener; ReleaseBoundController runs them in reverse order of
        /// subscription.
        /// </summary>
        private readonly List<Action> _unsubscribers = new List<Action>();
        /// <summary>
        /// Holds both the managed callback and its converted UnityAction for each subscription,
        /// keeping them referenced until ReleaseBoundController clears the list.
        /// </summary>
        private readonly List<object> _listenerRoots = new List<object>();
        /// <summary>
        /// Instance IDs of controls already given a listener, so a Started hook that fires again
        /// does not attach a second one.
        /// </summary>
        private readonly HashSet<int> _subscribedControls = new HashSet<int>();
        /// <summary>
        /// Key binding rows in hierarchy order, as collected by CollectKeyMapRows; _keyMapRowIndex
        /// indexes into this list.
        /// </summary>
        private readonly List<KeyItemController> _keyMapRows = new List<KeyItemController>();
        /// <summary>
        /// The bound controller survives Deactivate, so listeners stay attached while the screen is
        /// hidden and reopened; HandleValueChanged still filters by the active root.
        /// </summary>
        private SettingsController _boundController;
        private Transform _boundRoot;
        private SettingsController _activeController;
        private Transform _activeRoot;
        /// <summary>
        /// Cached even when not under the bound root, so Activate can register it later through
        /// RegisterPendingToggles.
        /// </summary>
        private SettingToggleGroupsController _pendingToggleController;
        private KeyMapController _keyMapController;
        private ScrollRect _keyMapScrollRect;
        /// <summary>
        /// Instance ID of the toggle that was selected outside the key map when the key map was
        /// enabled; Right on this control enters row browsing.
        /// </summary>
        private int _keyMapCategoryId;
        private bool _hasKeyMapCategory;
        private bool _keyMapBrowsing;
        /// <summary>
        /// -1 whenever browsing is off.
        /// </summary>
        private int _keyMapRowIndex = -1;
        /// <summary>
        /// Together with _lastAnnouncement, this suppresses repeating the same text for the same
        /// control; ResetAnnouncement clears all three.
        /// </summary>
        private int _lastSelectionId;
        private bool _hasLastSelection;
        private string _lastAnnouncement = string.Empty;

        public SettingsAccessibilityModule(LocalizationCatalog localization, ISpeechOutput speech, Action<string> diagnostic)
        {
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _speech = speech ?? throw new ArgumentNullException(nameof(speech));
            _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
            _textReader = new SettingsControlTextReader(localization);
        }

        internal void Activate(SettingsController controller)
        {
            try
            {
                // Rebinding only happens for a different instance; reactivating the same
                // controller keeps its subscriptions and registrations.
                if (_boundController == null || _boundController.GetInstanceID() != controller.GetInstanceID())
                {
                    ReleaseBoundController();
                    _boundController = controller;
                    _boundRoot = controller.transform;
                }

                _activeController = controller;
                _activeRoot = controller.transform;
                // Clearing the dedupe state makes the current selection speak again even if it
                // matches the last thing said before the screen closed.
                ResetAnnouncement();
                _textReader.ClearActiveDropdown();
                // Picks up a toggle group controller whose Started hook ran before this controller
                // was bound.
                RegisterPendingToggles();
                Log("SETTINGS_MODULE_ACTIVE");
                AnnounceCurrentSelection();
            }
            catch (Exception error)
            {
                Log("SETTINGS_MODULE_ACTIVATE_FAILED:" + error.GetType().Name);
                // A failure leaves nothing active, but the bound controller and its listeners are
                // kept.
                Deactivate();
            }
        }

        internal void Deactivate(SettingsController controller = null)
        {
            // A deactivation from a controller other than the active one is ignored; a null
            // controller always deactivates.
            if (controller != null && _activeController != null && controller.GetInstanceID() != _activeController.GetInstanceID())
                return;

            _activeController = null;
            _activeRoot = null;
            _textReader.ClearActiveDropdown();
            ResetKeyMapState();
            ResetAnnouncement();
            Log("SETTINGS_MODULE_INACTIVE");
        }

        internal void HandleSelection(Selectable selectable)
        {
            try
            {
                if (!CanHandleActiveSettings())
                    return;

                // A selectable outside the settings root can still be an option row of a dropdown
                // list opened from settings; the reader returns its text, or an empty string to
                // mean the event is ignored.
                bool isSettingsSelectable = IsInActiveSettings(selectable);
                string dropdownOption = isSettingsSelectable ? string.Empty : _textReader.ReadActiveDropdownOption(selectable);
                if (!isSettingsSelectable && dropdownOption.Length == 0)
                    return;

                if (isSettingsSelectable)
                {
                    TryRegisterToggleController(selectable);
                    // Focus landing anywhere other than the key map category ends row browsing.
                    if (_keyMapBrowsing && (!_hasKeyMapCategory || selectable.GetInstanceID() != _keyMapCategoryId))
                        ExitKeyMapBrowsing();
                }
                // This check runs after registration and browsing updates, so those still happen
                // for inactive or disabled controls, which are never spoken.
                if (selectable.gameObject == null || !selectable.gameObject.activeInHierarchy || !selectable.enabled)
                    return;

                // Dropdown option text takes precedence; otherwise the control's own text is read,
                // and an empty read falls back to the generic unreadable label.
                string text = dropdownOption.Length > 0 ? dropdownOption : _textReader.Read(selectable);
                if (text.Length == 0)
                {
                    Log("SETTINGS_TEXT_MISSING");
                    text = _localization.Get(UnreadableControlKey);
                }

                // The suffix is joined to the label, so a non-interactable control is announced as
                // its label followed by the localized disabled text.
                if (!selectable.IsInteractable())
                    text = AppendDisabledSuffix(text);

                Announce(selectable.GetInstanceID(), text, "focus");
            }
            catch (Exception error)
            {
                Log("SETTINGS_SELECTION_HANDLER_FAILED:" + error.GetType().Name);
            }
        }

        internal void HandleDropdownEnabled(SettingDropDownController controller)
        {
            // Enabled only registers text for reading; listeners are attached in
            // HandleDropdownStarted.
            if (!IsBoundComponent(controller))
                return;
            _textReader.Register(controller);
            Log("SETTINGS_DROPDOWNS_READY");
            AnnounceCurrentSelection();
        }

        internal void HandleDropdownStarted(SettingDropDownController controller)
        {
            if (!IsBoundComponent(controller))
                return;
            _textReader.Register(controller);
            // Each Subscribe overload skips null controls and controls already subscribed.
            Subscribe(controller.fullScreen_dropDown);
            Subscribe(controller.resolution_dropDown);
            Subscribe(controller.language_dropDown);
            Subscribe(controller.fontsize_dropDown);

            Log("SETTINGS_DROPDOWN_VALUES_SUBSCRIBED");
            AnnounceCurrentSelection();
        }

        internal void HandleMusicStarted(MusicSliderController controller)
        {
            if (!IsBoundComponent(controller))
                return;
            _textReader.Register(controller);
            Subscribe(controller.slider);
            Subscribe(controller.toggle);

            Log("SETTINGS_MUSIC_VALUES_SUBSCRIBED");
        }

        internal void HandleSoundStarted(SoundSliderController controller)
        {
            if (!IsBoundComponent(controller))
                return;
            _textReader.Register(controller);
            Subscribe(controller.slider);
            Subscribe(controller.toggle);

            Log("SETTINGS_SOUND_VALUES_SUBSCRIBED");
        }

        internal void HandleTogglesStarted(SettingToggleGroupsController controller)
        {
            // Cached before the bound check, so a controller that starts outside the bound root is
            // still tried on the next Activate.
            _pendingToggleController = controller;
            if (!IsBoundComponent(controller))
            {
                Log("SETTINGS_TOGGLE_CONTROLLER_CACHED");
                return;
            }

            RegisterToggles(controller, announceCurrent: true);
        }

        internal void HandleKeyMapEnabled(KeyMapController controller)
        {
            if (!IsBoundComponent(controller))
                return;
            _keyMapController = controller;
            RefreshKeyMapRows();
            // The category is recorded only when the current selection is a Toggle inside the
            // active settings but outside the key map itself. Once set, it stays until
            // ResetKeyMapState.
            Selectable current = EventSystem.current?.currentSelectedGameObject?.GetComponent<Selectable>();
            if (current?.gameObject?.GetComponent<Toggle>() != null && IsInActiveSettings(current)
                && current.transform != null && !current.transform.IsChildOf(controller.transform))
            {
                _keyMapCategoryId = current.GetInstanceID();
                _hasKeyMapCategory = true;
            }
            Log("SETTINGS_KEYMAP_READY rows=" + _keyMapRows.Count);
            AnnounceCurrentSelection();
        }

        /// <summary>
        /// Returns true when the move is consumed and the event is marked used; false lets normal
        /// navigation proceed.
        /// </summary>
        internal bool HandleMove(Selectable selectable, AxisEventData eventData)
        {
            try
            {
                if (!CanHandleActiveSettings() || !_hasKeyMapCategory || selectable.GetInstanceID() != _keyMapCategoryId)
                    return false;
                if (!_keyMapBrowsing)
                {
                    // When not browsing, only Right on the category does anything, and only if at
                    // least one row is found. Browsing then starts at the first row.
                    if (eventData.moveDir != MoveDirection.Right)
                        return false;
                    RefreshKeyMapRows();
                    if (_keyMapRows.Count == 0)
                        return false;
                    _keyMapBrowsing = true;
                    _keyMapRowIndex = 0;
                    AnnounceKeyMapRow();
                    eventData.Use();
                    Log("SETTINGS_KEYMAP_BROWSE_ENTER rows=" + _keyMapRows.Count);
                    return true;
                }

                switch (eventData.moveDir)
                {
                    case MoveDirection.Up:
                        MoveKeyMapRow(-1);
                        break;
                    case MoveDirection.Down:
                        MoveKeyMapRow(1);
                        break;
                    // Leaving browsing re-announces the category. Its ID differs from the last
                    // spoken row, so the dedupe check does not suppress it.
                    case MoveDirection.Left:
                        ExitKeyMapBrowsing();
                        HandleSelection(selectable);
                        Log("SETTINGS_KEYMAP_BROWSE_EXIT");
                        break;
                    // Right is consumed while browsing, so focus does not leave the category.
                    case MoveDirection.Right:
                        break;
                    default:
                        return false;
                }
                eventData.Use();
                return true;
            }
            catch (Exception error)
            {
                Log("SETTINGS_KEYMAP_MOVE_FAILED:" + error.GetType().Name);
                // Any failure drops back to normal navigation.
                ExitKeyMapBrowsing();
                return false;
            }
        }

        internal void HandleToggleChanged(Toggle toggle)
        {
            // Only the bound-root check happens here; HandleValueChanged also requires the toggle
            // to be in the active settings.
            if (IsBoundComponent(toggle))
                HandleValueChanged(toggle);
        }

        internal void BeginDropdown(TMP_Dropdown dropdown)
        {
            // Logged only when the reader accepts the dropdown as one it tracks.
            if (IsInActiveSettings(dropdown) && _textReader.BeginDropdown(dropdown))
                Log("SETTINGS_DROPDOWN_OPENED");
        }

        internal void EndDropdown(TMP_Dropdown dropdown)
        {
            if (IsInActiveSettings(dropdown))
            {
                _textReader.EndDropdown(dropdown);
                Log("SETTINGS_DROPDOWN_CLOSED");

            }
        }

        public void Dispose()
        {
            // Deactivate runs first so the active state is cleared before the listeners are
            // removed.
            Deactivate();
            ReleaseBoundController();
            _pendingToggleController = null;
        }

        private void Subscribe(Slider slider)
        {
            if (slider == null || !_subscribedControls.Add(slider.GetInstanceID()))
                return;

            // The value argument is ignored; the label is re-read from the slider so the spoken
            // text matches its displayed state.
            Action<float> callback = _ => HandleValueChanged(slider);
            // The managed delegate must be converted to an Il2Cpp UnityAction before the game's
            // event can hold it; a null result aborts the subscription before anything is
            // recorded.
            UnityAction<float> listener = DelegateSupport.ConvertDelegate<UnityAction<float>>(callback)
                ?? throw new InvalidOperationException("Slider listener conversion failed.");
            slider.onValueChanged.AddListener(listener);
            _listenerRoots.Add(callback);
            _listenerRoots.Add(listener);
            // Removal uses the same converted listener instance that was added.
            _unsubscribers.Add(() => slider.onValueChanged.RemoveListener(listener));
        }

        private void RegisterToggles(SettingToggleGroupsController controller, bool announceCurrent)
        {
            // The reader returns the number of toggle descriptions it registered, which is used
            // only for the log.
            int descriptions = _textReader.Register(controller);
            Log("SETTINGS_TOGGLES_READY");
            Log("SETTINGS_TOGGLE_DESCRIPTIONS_READY count=" + descriptions);
            if (announceCurrent)
                AnnounceCurrentSelection();
        }

        private void RegisterPendingToggles()
        {
            SettingToggleGroupsController controller = _pendingToggleController;
            if (controller == null)
                return;
            try
            {
                if (IsBoundComponent(controller))
                    RegisterToggles(controller, announceCurrent: false);
            }
            catch
            {
                // The overlay may already be destroyed; drop the stale reference.
                _pendingToggleController = null;
            }
        }

        private void TryRegisterToggleController(Selectable selectable)
        {
            if (selectable.gameObject?.GetComponent<Toggle>() == null)
                return;

            // Walks from the selected toggle up through its parents while they remain under the
            // bound root, including the root itself, and registers the first toggle group
            // controller found.
            for (Transform root = _boundRoot, item = selectable.transform;
                 root != null && item != null && item.IsChildOf(root);
                 item = item.parent)
            {
                SettingToggleGroupsController controller = item.gameObject?.GetComponent<SettingToggleGroupsController>();
                if (controller != null)
                {
                    _pendingToggleController = controller;
                    RegisterToggles(controller, announceCurrent: false);
                    return;
                }
            }
        }

        private void Subscribe(TMP_Dropdown dropdown)
        {
            if (dropdown == null || !_subscribedControls.Add(dropdown.GetInstanceID()))
                return;

            Action<int> callback = _ => HandleValueChanged(dropdown);
            UnityAction<int> listener = DelegateSupport.ConvertDelegate<UnityAction<int>>(callback)
                ?? throw new InvalidOperationException("Dropdown listener conversion failed.");
            dropdown.onValueChanged.AddListener(listener);
            _listenerRoots.Add(callback);
            _listenerRoots.Add(listener);
            _unsubscribers.Add(() => dropdown.onValueChanged.RemoveListener(listener));
        }

        private void Subscribe(Toggle toggle)
        {
            if (toggle == null || !_subscribedControls.Add(toggle.GetInstanceID()))
                return;

            Action<bool> callback = _ => HandleValueChanged(toggle);
            UnityAction<bool> listener = DelegateSupport.ConvertDelegate<UnityAction<bool>>(callback)
                ?? throw new InvalidOperationException("Toggle listener conversion failed.");
            toggle.onValueChanged.AddListener(listener);
            _listenerRoots.Add(callback);
            _listenerRoots.Add(listener);
            _unsubscribers.Add(() => toggle.onValueChanged.RemoveListener(listener));
        }

        /// <summary>
        /// Value changes are spoken only for active, visible controls in the current settings root.
        /// Empty text is silent and no disabled suffix is added.
        /// </summary>
        private void HandleValueChanged(Selectable selectable)
        {
            try
            {
                if (!IsInActiveSettings(selectable) || selectable.gameObject == null || !selectable.gameObject.activeInHierarchy)
                    return;

                string text = _textReader.Read(selectable);
                if (text.Length > 0)
                    Announce(selectable.GetInstanceID(), text, "value");
            }
            catch (Exception error)
            {
                Log("SETTINGS_VALUE_HANDLER_FAILED:" + error.GetType().Name);
            }
        }

        private void AnnounceCurrentSelection()
        {
            try
            {
                // Used after registrations, so a control that became readable late is announced
                // without waiting for focus to move.
                Selectable current = EventSystem.current?.currentSelectedGameObject?.GetComponent<Selectable>();
                if (current != null)
                    HandleSelection(current);
            }
            catch (Exception error)
            {
                Log("SETTINGS_INITIAL_SELECTION_FAILED:" + error.GetType().Name);
            }
        }

        private void Announce(int controlId, string label, string source)
        {
            // Repeats are dropped only when both the control and the text match. For example, if
            // control 42 said "Music, 50" and a value event reads "Music, 50" again, nothing is
            // spoken; "Music, 60" is spoken.
            if (_hasLastSelection && _lastSelectionId == controlId && string.Equals(_lastAnnouncement, label, StringComparison.Ordinal))
                return;

            _lastSelectionId = controlId;
            _hasLastSelection = true;
            _lastAnnouncement = label;

            // The dedupe state is updated before speaking, so a failed speech attempt is still
            // treated as said.
            bool sent = _speech.Speak(label, true);
            Log(sent
                ? "SETTINGS_SPEECH_OK source=" + source + " length=" + label.Length
                : "SETTINGS_SPEECH_FAILED source=" + source);
        }

        private bool CanHandleActiveSettings()
        {
            // The active controller must still exist and be active in the hierarchy; Selection and
            // Move handling stop as soon as the screen object is hidden.
            return _activeController != null
                && _activeRoot != null
                && _activeController.gameObject != null
                && _activeController.gameObject.activeInHierarchy;
        }
        private bool IsInActiveSettings(Selectable selectable)
        {
            Transform root = _activeRoot;
            // IsChildOf is also true for the root itself, so the root's own selectable counts as
            // inside.
            return root != null && selectable != null && selectable.transform != null && selectable.transform.IsChildOf(root);
        }

        private bool IsBoundComponent(Component component)
        {
            Transform root = _boundRoot;
            return root != null && component != null && component.transform != null && component.transform.IsChildOf(root);
        }

        private string AppendDisabledSuffix(string label)
        {
            // JoinSections receives the label and then the localized suffix.
            return NativeButtonTextReader.JoinSections(new[] { label, _localization.Get(DisabledSuffixKey) });
        }

        private void ResetAnnouncement()
        {
            _lastSelectionId = 0;
            _hasLastSelection = false;
            _lastAnnouncement = string.Empty;
        }

        private void RefreshKeyMapRows()
        {
            // The row list and scroll target are rebuilt from scratch each time, so rows that
            // appeared or disappeared since the last refresh are reflected.
            _keyMapRows.Clear();
            _keyMapScrollRect = null;
            KeyMapController controller = _keyMapController;
            if (controller == null || controller.transform == null)
                return;
            CollectKeyMapRows(controller.transform);
            // Inactive children are included in the search, but only the first scroll rect that is
            // active and enabled is kept.
            Il2CppArrayBase<ScrollRect> scrollers = controller.GetComponentsInChildren<ScrollRect>(true);
            for (int index = 0; index < scrollers.Length; index++)
            {
                ScrollRect scrollRect = scrollers[index];
                if (scrollRect?.gameObject != null && scrollRect.gameObject.activeInHierarchy && scrollRect.enabled)
                {
                    _keyMapScrollRect = scrollRect;
                    break;
                }
            }
        }

        private void CollectKeyMapRows(Transform transform)
        {
            KeyItemController row = transform.gameObject?.GetComponent<KeyItemController>();
            // Depth-first in hierarchy order. Rows that are inactive or read as empty text are
            // skipped, so they are never reachable by Up and Down.
            if (row?.gameObject != null && row.gameObject.activeInHierarchy && _textReader.Read(row).Length > 0)
                _keyMapRows.Add(row);
            for (int index = 0; index < transform.childCount; index++)
                CollectKeyMapRows(transform.GetChild(index));
        }
        private void MoveKeyMapRow(int delta)
        {
            // Clamped to the list ends, and an unchanged index is silent. For example, with 5 rows
            // at index 4, Down gives Clamp(5, 0, 4) = 4, so nothing is spoken.
            int next = Math.Clamp(_keyMapRowIndex + delta, 0, _keyMapRows.Count - 1);
            if (next == _keyMapRowIndex)
                return;
            _keyMapRowIndex = next;
            AnnounceKeyMapRow();
        }
        private void AnnounceKeyMapRow()
        {
            if (_keyMapRowIndex < 0 || _keyMapRowIndex >= _keyMapRows.Count)
                return;
            KeyItemController row = _keyMapRows[_keyMapRowIndex];
            string text = _textReader.Read(row);
            if (text.Length == 0)
                return;
            // Scrolls so the row is in view: 1 is the top and 0 the bottom. For example, with 5
            // rows at index 2, the position is 1 - 2/4 = 0.5. A single row skips this to avoid
            // dividing by zero.
            if (_keyMapScrollRect != null && _keyMapRows.Count > 1)
                _keyMapScrollRect.verticalNormalizedPosition = 1f - _keyMapRowIndex / (float)(_keyMapRows.Count - 1);
            Announce(row.GetInstanceID(), text, "keymap");
        }
        private void ExitKeyMapBrowsing()
        {
            // The collected rows and the category are kept, so Right on the category enters
            // browsing again.
            _keyMapBrowsing = false;
            _keyMapRowIndex = -1;
        }
        private void ResetKeyMapState()
        {
            ExitKeyMapBrowsing();
            _keyMapRows.Clear();
            // Also forgets the category, so browsing cannot start again until HandleKeyMapEnabled
            // records a new one.
            _keyMapController = null;
            _keyMapScrollRect = null;
            _keyMapCategoryId = 0;
            _hasKeyMapCategory = false;
        }

        private void ReleaseBoundController()
        {
            // A removal that throws is skipped, so the remaining listeners are still removed and
            // all state is cleared.
            for (int index = _unsubscribers.Count - 1; index >= 0; index--)
            {
                try { _unsubscribers[index](); }
                catch { }
            }
            _unsubscribers.Clear();
            _listenerRoots.Clear();
            _subscribedControls.Clear();
            // Registered control text is dropped along with the listeners, because it belonged to
            // the old bound root.
            _textReader.Reset();
            ResetKeyMapState();
            _boundController = null;
            _boundRoot = null;
        }

        private void Log(string message)
        {
            // A failing diagnostic sink is ignored so that logging can never break a handler.
            try { _diagnostic(message); }
            catch { }
        }
    }
}
