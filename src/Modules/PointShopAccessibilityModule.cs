/*
 * Speaks point-shop item focus, filter results and a help overview, and passes a view-key press to
 * the game's card-info display for the focused item. Activate binds one controller by instance id
 * and enables the view and help inputs, and Deactivate reverses all of this. HandleFilterChanged
 * stores the filter description as pending, and the next resolved HandleSelection speaks it before
 * the item and then clears it; with zero results it speaks at once. Every handler requires the
 * bound panel to be on top of the control stack, and item handlers also require the item to be the
 * current selection under the bound controller.
 */
using System;
using SultansGameAccessibility.Input;
using SultansGameAccessibility.Localization;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

/// <summary>Narrates point-shop filter scope and supports same-shop card inspection.</summary>
public sealed class PointShopAccessibilityModule : IDisposable
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;
    private readonly PointShopTextReader _textReader;
    private readonly PointShopViewInput _viewInput;
    private readonly PanelHelpInput _helpInput;

    private PointShopController? _controller;
    private int _controllerId;
    private int _lastSelectionId;
    private bool _disposed;
    private string _lastAnnouncement = string.Empty;
    /// <summary>
    /// The pending filter text and its result count are set by HandleFilterChanged and consumed by
    /// the next resolved selection; a count of -1 means nothing is pending.
    /// </summary>
    private string _pendingFilterAnnouncement = string.Empty;
    private int _pendingFilterCount = -1;

    /// <summary>Creates the tested module without touching the live game.</summary>
    public PointShopAccessibilityModule(
        LocalizationCatalog localization,
        ISpeechOutput speech,
        Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
        _textReader = new PointShopTextReader(
            localization ?? throw new ArgumentNullException(nameof(localization)));
        _viewInput = new PointShopViewInput(diagnostic);
        _helpInput = new PanelHelpInput(diagnostic);
        _viewInput.ViewRequested += OnViewRequested;
        _helpInput.HelpRequested += OnHelpRequested;
    }

    /// <summary>Activates only after the native point-shop runtime is confirmed.</summary>
    internal void Activate(PointShopController controller)
    {
        // A null controller throws here, while every other failure below is logged instead.
        ArgumentNullException.ThrowIfNull(controller);
        if (_disposed || controller.gameObject == null)
        {
            return;
        }

        try
        {
            var active = controller.gameObject.GetComponent<PointShopController>();
            if (active?.gameObject == null || !active.gameObject.activeInHierarchy)
            {
                return;
            }

            // Rebinding clears the pending filter and repeat filter left by any earlier
            // controller.
            Deactivate();
            _controller = active;
            _controllerId = active.GetInstanceID();
            _viewInput.Enable();
            _helpInput.Enable();
            Log("POINT_SHOP_MODULE_ACTIVE controller=" + _controllerId);
        }
        catch (Exception exception)
        {
            Log("POINT_SHOP_MODULE_ACTIVATE_FAILED:" + exception.GetType().Name);
            // Clears the binding just made because the ids match; if failure came earlier, an
            // unrelated binding survives.
            Deactivate(controller);
        }
    }

    /// <summary>Deactivates and removes cross-panel input subscriptions.</summary>
    internal void Deactivate(PointShopController? controller = null)
    {
        // With an argument, only the bound controller, or any controller while nothing is bound,
        // clears the state; without one it always clears.
        if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
        {
            return;
        }

        if (_controllerId != 0)
        {
            Log("POINT_SHOP_MODULE_INACTIVE controller=" + _controllerId);
        }

        _viewInput.Disable();
        _helpInput.Disable();
        _controller = null;
        _controllerId = 0;
        _lastSelectionId = 0;
        _lastAnnouncement = string.Empty;
        _pendingFilterAnnouncement = string.Empty;
        _pendingFilterCount = -1;
    }

    internal void HandlePanelDisabled(PanelBase? panel)
    {
        try
        {
            var controller = panel?.gameObject?.GetComponent<PointShopController>();
            if (controller != null)
            {
                // Deactivate itself ignores point-shop panels other than the bound one.
                Deactivate(controller);
            }
        }
        catch (Exception exception)
        {
            Log("POINT_SHOP_PANEL_DISABLE_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleSelection(Selectable? selectable)
    {
        try
        {
            // A selectable without an item component resolves to null and fails TryResolveItem.
            if (!TryResolveItem(selectable?.gameObject?.GetComponent<PointShopItemController>(),
                out var item))
            {
                return;
            }

            // The pending context is taken and cleared before the repeat check, so it is consumed
            // once. For example, a filter giving 4 results makes the first focused item speak the
            // filter text then the item, and later items speak only themselves.
            var context = _pendingFilterAnnouncement;
            var resultCount = _pendingFilterCount;
            var announcement = NativeButtonTextReader.JoinSections(new[] {
                context, _textReader.ReadItem(item)
            });
            _pendingFilterAnnouncement = string.Empty;
            _pendingFilterCount = -1;

            // Empty text, or the same item with identical text, is dropped silently.
            if (announcement.Length == 0 || (_lastSelectionId == item.GetInstanceID() &&
                    string.Equals(_lastAnnouncement, announcement, StringComparison.Ordinal)))
            {
                return;
            }

            _lastSelectionId = item.GetInstanceID();
            _lastAnnouncement = announcement;
            var accepted = _speech.Speak(announcement);
            // The filter-result log is written only when a pending context was part of the spoken
            // text.
            if (accepted && context.Length > 0)
            {
                Log("POINT_SHOP_FILTER_RESULT_SPEECH_OK count=" + resultCount);
            }
            Log(accepted
                ? "POINT_SHOP_FOCUS_SPEECH_OK item=" + (item.Item?.id ?? 0) + " length=" + announcement.Length
                : "POINT_SHOP_FOCUS_SPEECH_FAILED");
        }
        catch (Exception exception)
        {
            Log("POINT_SHOP_SELECTION_FAILED:" + exception.GetType().Name);
        }
    }

    internal void HandleFilterChanged(PointShopController controller)
    {
        try
        {
            // Filter events from other controllers, or while another panel is layered on top, are
            // ignored.
            if (!IsCurrentController(controller) || !IsActivePanelTop())
            {
                return;
            }

            // Attribute, rank, locked, and owned can each emit OnChange. Native
            // results are rebuilt before Selected events, so announce one pending
            // context immediately before its first result rather than only once.
            var context = _textReader.ReadFilterChanged(controller);
            var count = controller.Count;
            // Clears the repeat filter so the first item after a filter change is spoken even when
            // it matches the last one.
            _lastSelectionId = 0;
            _lastAnnouncement = string.Empty;
            // With zero results no item selection follows to carry the context, so it is spoken
            // immediately and nothing stays pending.
            if (count > 0)
            {
                _pendingFilterAnnouncement = context;
                _pendingFilterCount = count;
                Log("POINT_SHOP_FILTER_PENDING count=" + count);
            }
            else
            {
                _pendingFilterAnnouncement = string.Empty;
                _pendingFilterCount = -1;
                var accepted = _speech.Speak(context);
                Log(accepted
                    ? "POINT_SHOP_FILTER_EMPTY_SPEECH_OK count=0"
                    : "POINT_SHOP_FILTER_EMPTY_SPEECH_FAILED");
            }
        }
        catch (Exception exception)
        {
            Log("POINT_SHOP_FILTER_FAILED:" + exception.GetType().Name);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        Deactivate();
        _viewInput.ViewRequested -= OnViewRequested;
        _helpInput.HelpRequested -= OnHelpRequested;
        _viewInput.Dispose();
        _helpInput.Dispose();
        _disposed = true;
    }

    private void OnHelpRequested()
    {
        try
        {
            var controller = _controller;
            if (controller == null || !IsActivePanelTop())
            {
                return;
            }

            // Read the native screen only when F1 is pressed. It never announces
            // automatically, never steals native focus, and never blocks the game.
            var announcement = _textReader.ReadOverview(controller);
            var accepted = _speech.Speak(announcement);
            Log(accepted
                ? "POINT_SHOP_HELP_SPEECH_OK length=" + announcement.Length
                : "POINT_SHOP_HELP_SPEECH_FAILED");
        }
        catch (Exception exception)
        {
            Log("POINT_SHOP_HELP_FAILED:" + exception.GetType().Name);
        }
    }

    /// <summary>
    /// F2 and Card Detail share the native game-item context. The player must
    /// select a card item first; this module never infers context from filters.
    /// </summary>
    private void OnViewRequested()
    {
        try
        {
            // Uses the input's current selection rather than a selection event, so the key acts on
            // whatever item is focused when pressed.
            if (!TryResolveItem(
                    GameApplication.input?.currentSelectionGameObject?.GetComponent<PointShopItemController>(),
                    out var item))
            {
                return;
            }

            var card = item.Item?.link_card_inst;
            // Items with no linked card speak the unavailable message and open nothing.
            if (card == null)
            {
                var unavailable = _textReader.ReadCardInfoUnavailable();
                var accepted = _speech.Speak(unavailable);
                Log(accepted ? "POINT_SHOP_CARD_INFO_UNAVAILABLE_SPEECH_OK" : "POINT_SHOP_CARD_INFO_UNAVAILABLE_SPEECH_FAILED");
                return;
            }

            // Clears the repeat filter so returning focus to this item after the card view speaks
            // it again.
            _lastSelectionId = 0;
            _lastAnnouncement = string.Empty;
            // IsActivePanelTop inside TryResolveItem returned true only with _controller set.
            _controller!.ShowCardInfo(card);
            Log("POINT_SHOP_CARD_INFO_REQUESTED item=" + (item.Item?.id ?? 0) +
                " card=" + card.id + " uid=" + card.uid);
        }
        catch (Exception exception)
        {
            Log("POINT_SHOP_CARD_INFO_FAILED:" + exception.GetType().Name);
        }
    }

    private bool TryResolveItem(PointShopItemController? item, out PointShopItemController? nativeItem)
    {
        nativeItem = null;
        // Disabled components, inactive objects, or a covered panel reject the item before any
        // lookups.
        if (item?.gameObject == null || !item.gameObject.activeInHierarchy || !item.enabled || !IsActivePanelTop())
        {
            return false;
        }

        var candidate = item.gameObject.GetComponent<PointShopItemController>();
        var controller = candidate?.Parent?.gameObject?.GetComponent<PointShopController>();
        var current = GameApplication.input?.currentSelectionGameObject
            ?? GameApplication.selection?.eventSystem?.currentSelectedGameObject;
        // The item must belong to the bound controller through its Parent and be the currently
        // selected object, so stale selected events for items no longer focused are dropped.
        if (candidate == null || controller == null ||
            controller.GetInstanceID() != _controllerId || current == null ||
            current.GetInstanceID() != item.gameObject.GetInstanceID())
        {
            return false;
        }
        nativeItem = candidate;
        return true;
    }

    private bool IsCurrentController(PointShopController controller)
    {
        // Unlike IsActivePanelTop, this checks the controller passed in by the event rather than
        // the stored one.
        if (controller?.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }
        var native = controller.gameObject.GetComponent<PointShopController>();
        return native != null && native.GetInstanceID() == _controllerId;
    }

    private bool IsActivePanelTop()
    {
        var controller = _controller;
        if (controller?.gameObject == null || !controller.gameObject.activeInHierarchy)
        {
            return false;
        }
        var stack = GameApplication.input?.activePanelManager?.activeControlStack;
        // A non-empty stack must have the bound controller on top; a missing or empty stack counts
        // as on top.
        if (stack is { Count: > 0 })
        {
            var top = stack.Peek();
            return top != null && top.GetInstanceID() == _controllerId;
        }
        return true;
    }

    private void Log(string message)
    {
        try { _diagnostic(message); } catch { /* diagnostics must not crash the game */ }
    }
}
