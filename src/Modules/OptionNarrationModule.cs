/*
 * Speaks the option panel's text as it opens, as focus moves between its choices, and when its
 * confirm control gets focus, and speaks the same text plus key hints when help is requested.
 * HandleShown binds a single controller by instance id and enables help input. It may move focus
 * to a lone choice, then speaks the panel content together with the current choice. The item,
 * confirm and help handlers act only while that binding is live. All of them share one "last id
 * plus last text" pair to drop repeats. Deactivate clears every piece of state, and
 * HandlePanelDisabled and Dispose both go through it.
 */
using System;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>Narrates validated native option prompts after panel shown, item focus, and confirm focus.</summary>
public sealed class OptionNarrationModule : IDisposable
{
    /// <summary>
    /// Catalog keys: the unreadable text stands in for a choice whose text reads empty, and the
    /// disabled suffix is appended to non-interactable choices and to a disabled confirm control.
    /// </summary>
    private const string UnreadableKey = "option.unreadable_control";
    private const string DisabledKey = "option.disabled_suffix";
    private const string NavigationHintKey = "option.navigation_hint";
    private const string SubmitHintKey = "option.submit_hint";
    private const string ConfirmControlKey = "option.confirm_control";
    private const string ConfirmHintKey = "option.confirm_hint";
    private const string HelpHintKey = "option.help_hint";

    private readonly LocalizationCatalog _localization;
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly PanelHelpInput _helpInput;
    private OptionController? _controller;
    /// <summary>
    /// Zero means no controller is bound; CanHandle, HandlePanelDisabled and Deactivate all treat
    /// zero as inactive.
    /// </summary>
    private int _controllerId;
    /// <summary>
    /// Together with _lastAnnouncement this forms the repeat filter: a focus event is dropped only
    /// when both the id and the exact text match the last one spoken.
    /// </summary>
    private int _lastSelectionId;
    /// <summary>
    /// True only inside HandleShown, so item-selected events raised by FocusSingleOption's Select
    /// are ignored; the overview spoken at the end already includes the current choice.
    /// </summary>
    private bool _activating;
    private bool _disposed;
    private string _lastAnnouncement = string.Empty;

    public OptionNarrationModule(LocalizationCatalog localization,
        ISpeechOutput speech, Action<string> diagnostic)
    {
        _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _helpInput = new PanelHelpInput(diagnostic);
        // This subscription lasts until Dispose; activation only enables and disables the input,
        // so help presses while inactive reach OnHelpRequested and stop at its context check.
        _helpInput.HelpRequested += OnHelpRequested;
    }

    internal void HandleShown(OptionController? controller, bool interrupt = true)
    {
        try
        {
            var active = controller?.gameObject?.GetComponent<OptionController>();
            // A prompt with no showPromise is treated as not shown, just like an inactive or
            // missing object.
            if (_disposed || active?.gameObject == null || !active.gameObject.activeInHierarchy || active.showPromise == null)
            {
                Log("OPTION_CONTEXT_INACTIVE");
                return;
            }

            // Clears any previously bound panel, including its repeat filter and help input state,
            // before rebinding, so the old panel's last announcement cannot suppress speech here.
            Deactivate();
            _controller = active;
            _controllerId = active.GetInstanceID();
            _helpInput.Enable();
            _activating = true;
            var visibleItems = TutorialNarrationText.GetVisibleOptionItems(active);
            // For example, three visible choices, or one disabled choice, leave focus to the game
            // and only log the count.
            if (visibleItems.Count == 1 && visibleItems[0].IsInteractable())
            {
                FocusSingleOption(visibleItems[0]);
            }
            else
            {
                Log("OPTION_FOCUS_SKIPPED count=" + visibleItems.Count);
            }

            var currentItem = FindCurrentItem(active);
            var current = ReadChoice(currentItem);
            // Seeds the repeat filter with the choice already in the overview, so a following
            // selected event for that same item with the same text stays silent.
            Remember(GetSelectionId(currentItem), current);
            Log("OPTION_MODULE_ACTIVE controller=" + _controllerId);
            // Callers can pass interrupt false to queue this after speech already in progress.
            Speak(ReadOverview(active, currentItem), "OPTION_SPEECH", interrupt);
        }
        catch (Exception exception)
        {
            Log("OPTION_HANDLER_FAILED:" + exception.GetType().Name);
            // After the binding above, the ids match and the panel is fully unbound; a failure
            // before binding clears an existing binding only when it is this same controller.
            Deactivate(controller);
        }
        finally
        {
            // Runs on every path, including the early return, so item events are never left muted.
            _activating = false;
        }
    }

    internal void HandleItemSelected(OptionItemController? item)
    {
        try
        {
            if (_activating || !TryResolveItem(item, out var native))
            {
                return;
            }

            var announcement = ReadChoice(native);
            var selectionId = GetSelectionId(native);
            // A repeat is skipped, but the same item whose text changed, such as a newly disabled
            // suffix, is spoken again.
            if (IsDuplicate(selectionId, announcement))
            {
                Log("OPTION_ITEM_DUPLICATE item=" + selectionId);
                return;
            }

            Remember(selectionId, announcement);
            Speak(announcement, "OPTION_ITEM_SPEECH");
        }
        catch (Exception exception)
        {
            Log("OPTION_ITEM_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            var controller = _controller;
            var confirm = controller?.Confirm;
            // Only the bound panel's own Confirm control is narrated, matched by instance id;
            // every other selectable is ignored.
            if (!CanHandle(controller) || selectable?.gameObject == null || confirm == null ||
                selectable.GetInstanceID() != confirm.GetInstanceID())
            {
                return;
            }

            var announcement = ReadConfirm(controller!);
            var confirmSelectionId = selectable.GetInstanceID();
            // The confirm id shares the repeat slot with item ids, so moving from a choice to
            // confirm and back speaks each one again.
            if (IsDuplicate(confirmSelectionId, announcement))
            {
                return;
            }

            Remember(confirmSelectionId, announcement);
            Speak(announcement, "OPTION_CONFIRM_SPEECH");
        }
        catch (Exception exception)
        {
            Log("OPTION_CONFIRM_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandlePanelDisabled(PanelBase? panel)
    {
        try
        {
            var controller = panel?.gameObject?.GetComponent<OptionController>();
            // Disables of other panels, or any disable while nothing is bound, leave the state
            // alone.
            if (controller != null && _controllerId != 0 && controller.GetInstanceID() == _controllerId)
            {
                Deactivate(controller);
            }
        }
        catch (Exception exception)
        {
            Log("OPTION_DISABLE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void Deactivate(OptionController? controller = null)
    {
        // With an argument, this clears only the bound controller, or anything when nothing is
        // bound; without one it always clears. Repeated calls are harmless, and the inactive log
        // appears only when something was bound.
        if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        if (_controllerId != 0)
        {
            Log("OPTION_MODULE_INACTIVE controller=" + _controllerId);
        }

        _helpInput.Disable();
        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
        _activating = false;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Deactivate disables the help input before it is unsubscribed and disposed, and the
        // disposed flag set last makes later HandleShown calls stop at the inactive check.
        Deactivate();
        _helpInput.HelpRequested -= OnHelpRequested;
        _helpInput.Dispose();
        _disposed = true;
    }

    private void OnHelpRequested()
    {
        try
        {
            var controller = _controller;
            // Help is spoken only when the bound panel is live and on top of the control stack, so
            // a panel layered above it keeps the key quiet.
            if (!IsActiveContextTop(controller))
            {
                return;
            }
            Speak(ReadHelp(controller!, FindCurrentItem(controller!)), "OPTION_HELP_SPEECH");
        }
        catch (Exception exception)
        {
            Log("OPTION_HELP_FAILED:" + exception.GetType().Name);
        }
    }

    private string ReadOverview(OptionController controller, OptionItemController? item)
    {
        return NativeButtonTextReader.JoinSections(new[] { TutorialNarrationText.Read(controller.Content), ReadChoice(item) });
    }

    /// <summary>
    /// The help text is the overview followed by four hint texts in fixed order: navigation,
    /// submit, confirm, help.
    /// </summary>
    private string ReadHelp(OptionController controller, OptionItemController? item) => NativeButtonTextReader.JoinSections(new[] {
            ReadOverview(controller, item), _localization.Get(NavigationHintKey),
            _localization.Get(SubmitHintKey), _localization.Get(ConfirmHintKey),
            _localization.Get(HelpHintKey)
        });

    private string ReadChoice(OptionItemController? item)
    {
        if (item == null)
        {
            return string.Empty;
        }

        var text = TutorialNarrationText.Read(item.Text);
        // For example, an item reading "Accept" that is not interactable becomes "Accept" joined
        // with the disabled suffix; an empty reading becomes the unreadable text instead.
        var choice = text.Length > 0 ? text : _localization.Get(UnreadableKey);
        return item.IsInteractable()
            ? choice
            : NativeButtonTextReader.JoinSections(new[] { choice, _localization.Get(DisabledKey) });
    }

    private string ReadConfirm(OptionController controller)
    {
        var selectedChoice = ReadChoice(FindCurrentItem(controller));
        var confirmChoice = NativeButtonTextReader.JoinSections(new[] { _localization.Get(ConfirmControlKey), selectedChoice });
        // Comparing to false treats a missing Confirm as enabled, because a null result is not
        // equal to false and takes the plain branch.
        return controller.Confirm?.IsInteractable() == false
            ? NativeButtonTextReader.JoinSections(new[] { confirmChoice, _localization.Get(DisabledKey) })
            : confirmChoice;
    }

    private bool TryResolveItem(OptionItemController? item, out OptionItemController? native)
    {
        native = null;
        var controller = _controller;
        if (!CanHandle(controller) || item?.gameObject == null)
        {
            return false;
        }

        var candidate = item.gameObject.GetComponent<OptionItemController>();
        if (candidate?.transform == null || controller?.Options?.transform == null ||
            !candidate.transform.IsChildOf(controller.Options.transform))
        {
            return false;
        }

        native = candidate;
        return true;
    }

    private static OptionItemController? FindCurrentItem(OptionController controller) =>
        controller.CurrentToggle?.gameObject?.GetComponent<OptionItemController>();

    private bool CanHandle(OptionController? controller) =>
        !_disposed && _controllerId != 0 && controller?.gameObject != null &&
        controller.GetInstanceID() == _controllerId && controller.gameObject.activeInHierarchy &&
        controller.showPromise != null;

    private bool IsActiveContextTop(OptionController? controller)
    {
        if (!CanHandle(controller))
        {
            return false;
        }
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        // A missing or empty control stack counts as on top, so help still works when the stack
        // cannot be read.
        return stack is not { Count: > 0 } || stack.Peek()?.GetInstanceID() == _controllerId;
    }

    private void FocusSingleOption(OptionItemController item)
    {
        try
        {
            // Mirror native keyboard/gamepad focus movement.
            item.Select();
            // The event system's selection is checked after Select only to log whether focus
            // landed; the outcome changes nothing else.
            var selected = EventSystem.current?.currentSelectedGameObject;
            Log(selected != null && selected.GetInstanceID() == item.gameObject.GetInstanceID()
                ? "OPTION_FOCUS_OK"
                : "OPTION_FOCUS_NOT_CONFIRMED");
        }
        catch (Exception exception)
        {
            Log("OPTION_FOCUS_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// Zero for no item, matching the cleared filter; a null item reads as empty text, which Speak
    /// refuses anyway.
    /// </summary>
    private static int GetSelectionId(OptionItemController? item) => item?.GetInstanceID() ?? 0;

    private bool IsDuplicate(int selectionId, string announcement) =>
        _lastSelectionId == selectionId && string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal);

    private void Remember(int selectionId, string announcement)
    {
        _lastSelectionId = selectionId;
        _lastAnnouncement = announcement;
    }

    private void Speak(string announcement, string marker, bool interrupt = true)
    {
        // Empty text is never sent to speech and is logged under the caller's marker with an empty
        // reason.
        if (announcement.Length == 0)
        {
            Log(marker + "_FAILED:empty");
            return;
        }

        // The speech result is only logged; nothing is retried.
        var accepted = _speech.Speak(announcement, interrupt);
        Log(accepted ? marker + "_OK length=" + announcement.Length : marker + "_FAILED");
    }

    private void Log(string message)
    {
        try { _diagnostic(message); } catch { /* local diagnostics must not crash game events */ }
    }
}
