/*
 * Rewires Unity UI navigation on a gallery screen so its page toggles form one vertical rail, and
 * each page's content is entered with Right and left with Left. Activate collects the rail, chains
 * it with explicit Up/Down links, notes which rail toggle is the current page, and sets up
 * whichever page panel is active. The Refresh methods run again for history, CG and card panels;
 * each re-links the rail and points the current page's Right link at that panel's first entry.
 * Every navigation value is saved once before it is changed, and Deactivate puts them all back, so
 * Activate must come before the other calls.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules;

internal sealed class GalleryNavigationModule : IDisposable
{
    /// <summary>
    /// Holds each changed control's navigation as it was before its first change here;
    /// RestoreNavigation writes these back.
    /// </summary>
    private readonly List<NavigationRecord> _originalNavigation = new();
    /// <summary>
    /// Instance ids already present in _originalNavigation, so repeated Refresh calls never
    /// overwrite a saved original with an already-modified value.
    /// </summary>
    private readonly HashSet<int> _savedNavigationIds = new();
    private readonly Action<string> _diagnostic;
    /// <summary>
    /// Page toggles in rail order, top to bottom; the Up/Down links and TryBridgeCardUp's index
    /// lookups both depend on this order.
    /// </summary>
    private readonly List<Toggle> _rail = new();
    private readonly HashSet<int> _railObjectIds = new();
    private GalleryPanelController? _controller;
    /// <summary>
    /// Rail toggle whose Right link leads into page content; it is updated from the live selection
    /// and from ObserveSelection, and it is never set to a non-rail toggle.
    /// </summary>
    private Toggle? _currentPage;

    internal GalleryNavigationModule(Action<string> diagnostic) =>
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));

    internal void Activate(GalleryPanelController controller)
    {
        ArgumentNullException.ThrowIfNull(controller);

        // Restores any navigation left from an earlier screen before new originals are recorded,
        // so those originals are the untouched values.
        Deactivate();
        try
        {
            _controller = controller;
            CollectRail(controller);
            ApplyRailNavigation();
            CaptureCurrentPage();
            ConfigureActivePage();
            Log("GALLERY_NAVIGATION_RAIL_READY controls=" + _rail.Count);
        }
        catch (Exception exception)
        {
            // A failure anywhere in setup is logged by exception type only, and Deactivate then
            // undoes whatever links were already changed.
            Log("GALLERY_NAVIGATION_SETUP_FAILED:" + exception.GetType().Name);
            Deactivate();
        }
    }

    internal void ObserveSelection(Selectable? selectable)
    {
        if (_controller is null || selectable?.gameObject is null)
            return;

        // GetComponent yields null for a non-toggle, and IsRail rejects null, so selecting page
        // content leaves the current page unchanged.
        var toggle = selectable.gameObject.GetComponent<Toggle>();
        if (IsRail(toggle))
            _currentPage = toggle;
    }

    internal void RefreshHistory(OverRecordController controller)
    {
        // Ignores panels that are inactive or outside the active gallery.
        if (!IsCurrentSource(controller))
            return;

        CaptureCurrentPage();
        ApplyRailNavigation();
        // When the record has no items, an empty list clears the page's Right link. When items
        // exist but no usable node is found, the delegater is used as the single entry if it is
        // usable.
        var entries = controller.Count > 0
            ? ActiveSelectables<OverNodeController>(controller.transform)
            : new List<Selectable>();
        if (controller.Count > 0 && entries.Count == 0 && IsUsable(controller.OverRecordSelectableDelegater))
            entries.Add(controller.OverRecordSelectableDelegater);
        ConfigureEntry(entries, "history");
    }

    internal void RefreshCg(GalleryCGPanelController controller)
    {
        if (!IsCurrentSource(controller))
            return;

        CaptureCurrentPage();
        ApplyRailNavigation();
        // CG icons are chained into one vertical list with Right cleared, so every icon needs Left
        // back to the page, because their own Left links were never inside the list.
        var entries = ActiveSelectables<GalleryCGIconController>(controller.CGIconContainer);
        LinearizeVertical(entries);
        ConfigureEntry(entries, "cg", returnFromEveryItem: true);
        Log("GALLERY_CG_NAVIGATION_LINEARIZED controls=" + entries.Count);
    }

    internal void RefreshCards(GalleryCardPanel controller)
    {
        if (!IsCurrentSource(controller))
            return;

        CaptureCurrentPage();
        ApplyRailNavigation();
        var entries = ActiveSelectables<Toggle>(controller.TypeGroup);
        // Puts the type toggle that is on at the front, so Right from the page lands on the
        // selected type.
        MoveSelectedToggleFirst(entries);
        ConfigureEntry(entries, "cards");
    }

    internal bool TryBridgeCardUp(
        Selectable selectable,
        AxisEventData eventData,
        Action<Selectable> beforeIntermediateSelect)
    {
        // The bridge applies only to an Up move on the selectable that is currently selected, and
        // only when the rail has at least four toggles.
        if (_controller is null ||
            eventData.moveDir != MoveDirection.Up ||
            _rail.Count < 4 ||
            selectable?.gameObject is null ||
            CurrentSelection()?.GetInstanceID() != selectable.gameObject.GetInstanceID())
            return false;

        var firstCard = _rail[^1];
        var firstAchievement = _rail[^2];
        // The selectable must be the last rail toggle, and the toggle above it must be unusable at
        // this moment.
        if (selectable.GetInstanceID() != firstCard.GetInstanceID() ||
            IsUsable(firstAchievement))
            return false;

        var lastPriority = _rail[0];
        var middlePriority = _rail[1];
        if (!IsUsable(lastPriority))
            return false;

        // Selects the first rail toggle, then the second if it is usable, and finally the
        // second-last if it has become usable. The callback runs before each intermediate Select.
        beforeIntermediateSelect(lastPriority);
        lastPriority.Select();
        if (IsUsable(middlePriority))
        {
            beforeIntermediateSelect(middlePriority);
            middlePriority.Select();
        }
        if (IsUsable(firstAchievement))
            firstAchievement.Select();

        // Marks the axis event as used so no other handler acts on the same Up press; true is
        // returned even if the log reports that the second-last toggle was not reached.
        eventData.Use();
        var reachedAchievement = CurrentSelection()?.GetInstanceID() == firstAchievement.gameObject.GetInstanceID();
        Log(reachedAchievement ? "GALLERY_CARD_UP_BRIDGE_OK" : "GALLERY_CARD_UP_BRIDGE_FAILED");
        return true;
    }

    internal void Deactivate()
    {
        // Restores before clearing, because clearing the rail first would lose nothing but the
        // restore must still see every saved record.
        RestoreNavigation();
        _rail.Clear();
        _railObjectIds.Clear();
        _currentPage = null;
        _controller = null;
    }

    public void Dispose() => Deactivate();

    private void CollectRail(GalleryPanelController controller)
    {
        // Candidates are keyed by instance id, so a toggle listed twice, or AchieveToggle also
        // being in toggles, is counted once.
        var byId = new Dictionary<int, Toggle>();
        if (controller.toggles is not null)
        {
            for (var index = 0; index < controller.toggles.Length; index++)
                AddCandidate(byId, controller.toggles[index]);
        }
        AddCandidate(byId, controller.AchieveToggle);

        var currentToggle = controller.FirstSelect?.GetComponent<Toggle>();
        // Follows the existing Down chain from FirstSelect, moving each toggle it reaches into the
        // rail. It stops at a link that leaves the candidate set or revisits a toggle, because
        // Remove then fails. This must run before ApplyRailNavigation replaces those Down links.
        while (currentToggle?.gameObject is not null && byId.Remove(currentToggle.gameObject.GetInstanceID()))
        {
            _rail.Add(currentToggle);
            currentToggle = currentToggle.navigation.selectOnDown?.gameObject?.GetComponent<Toggle>();
        }
        foreach (var remaining in byId.Values)
            _rail.Add(remaining);

        // Throwing sends Activate into its catch, which logs the failure and deactivates.
        if (_rail.Count == 0)
            throw new InvalidOperationException("Gallery page controls are unavailable.");

        // Fallback only if a future page has no usable visual chain.
        if (byId.Count > 0)
        {
            _rail.Sort(static (left, right) =>
            {
                // Larger y sorts first, then smaller x, giving a top-to-bottom, left-to-right
                // order.
                var vertical = right.transform.position.y.CompareTo(left.transform.position.y);
                return vertical != 0
                    ? vertical
                    : left.transform.position.x.CompareTo(right.transform.position.x);
            });
            Log("GALLERY_NAVIGATION_RAIL_LAYOUT_FALLBACK");
        }

        for (var index = 0; index < _rail.Count; index++)
            _railObjectIds.Add(_rail[index].gameObject.GetInstanceID());
    }

    private static void AddCandidate(Dictionary<int, Toggle> candidates, Toggle? toggle)
    {
        // Only enabled toggles whose object is active in the hierarchy qualify; TryAdd keeps the
        // first toggle for a duplicate id.
        if (IsActive(toggle))
            candidates.TryAdd(toggle!.gameObject.GetInstanceID(), toggle);
    }

    private void ApplyRailNavigation()
    {
        // Inactive rail toggles keep their own links, but their neighbours still point to them by
        // rail position; the ends get null so movement stops there.
        for (var index = 0; index < _rail.Count; index++)
        {
            var toggle = _rail[index];
            if (!IsActive(toggle))
                continue;

            SaveNavigation(toggle);
            var navigation = toggle.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = index > 0 ? _rail[index - 1] : null;
            navigation.selectOnDown = index + 1 < _rail.Count ? _rail[index + 1] : null;
            toggle.navigation = navigation;
        }
    }

    /// <summary>
    /// Only the first active panel found among history, CG and cards, checked in that order, is
    /// configured.
    /// </summary>
    private void ConfigureActivePage()
    {
        var root = _controller?.gameObject;
        if (root is null)
            return;

        if (FirstActive<OverRecordController>(root) is { } history)
        {
            RefreshHistory(history);
            return;
        }
        if (FirstActive<GalleryCGPanelController>(root) is { } cg)
        {
            RefreshCg(cg);
            return;
        }
        if (FirstActive<GalleryCardPanel>(root) is { } cards)
            RefreshCards(cards);
    }

    /// <summary>
    /// Points the current page's Right at the first entry, or at null when there is none, and gives
    /// entries a Left link back to the page. Unless returnFromEveryItem is set, an entry whose Left
    /// already reaches another entry keeps it, so only edge items change. For example, a two-row
    /// grid whose Left links stay in the row gets two boundaries.
    /// </summary>
    private void ConfigureEntry(
        List<Selectable> entries,
        string pageKind,
        bool returnFromEveryItem = false)
    {
        // With no rail page there is nothing for Left to return to, so the entries are left as
        // they are.
        if (_currentPage is not { } page || !IsRail(page))
        {
            Log("GALLERY_NAVIGATION_ENTRY_SKIPPED page=" + pageKind + " reason=no_page");
            return;
        }

        SaveNavigation(page);
        var pageNavigation = page.navigation;
        pageNavigation.mode = Navigation.Mode.Explicit;
        pageNavigation.selectOnRight = entries.Count > 0 ? entries[0] : null;
        page.navigation = pageNavigation;

        if (entries.Count == 0)
        {
            Log("GALLERY_NAVIGATION_ENTRY_EMPTY page=" + pageKind);
            return;
        }

        var entryIds = new HashSet<int>();
        // Entry ids let the loop below tell whether an existing Left link stays inside this panel.
        for (var index = 0; index < entries.Count; index++)
            entryIds.Add(entries[index].gameObject.GetInstanceID());

        var boundaries = 0;
        for (var index = 0; index < entries.Count; index++)
        {
            var entry = entries[index];
            var priorLeft = entry.navigation.selectOnLeft;
            if (!returnFromEveryItem &&
                priorLeft?.gameObject is not null &&
                entryIds.Contains(priorLeft.gameObject.GetInstanceID()))
            {
                continue;
            }

            SaveNavigation(entry);
            var entryNavigation = entry.navigation;
            entryNavigation.mode = Navigation.Mode.Explicit;
            entryNavigation.selectOnLeft = page;
            entry.navigation = entryNavigation;
            boundaries++;
        }

        Log("GALLERY_NAVIGATION_ENTRY_READY page=" + pageKind + " boundaries=" + boundaries);
    }

    private void LinearizeVertical(List<Selectable> entries)
    {
        // Each entry's Up and Down go to its list neighbours, with null at both ends, and Right is
        // cleared, so the panel becomes a single column in the order of the list.
        for (var index = 0; index < entries.Count; index++)
        {
            var entry = entries[index];
            SaveNavigation(entry);
            var navigation = entry.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = index > 0 ? entries[index - 1] : null;
            navigation.selectOnDown = index + 1 < entries.Count ? entries[index + 1] : null;
            navigation.selectOnRight = null;
            entry.navigation = navigation;
        }
    }

    private void CaptureCurrentPage()
    {
        // Keeps the previous page when the current selection is not a rail toggle.
        var toggle = CurrentSelection()?.GetComponent<Toggle>();
        if (IsRail(toggle))
            _currentPage = toggle;
    }

    private bool IsRail(Toggle? toggle) =>
        toggle?.gameObject is not null && _railObjectIds.Contains(toggle.gameObject.GetInstanceID());

    /// <summary>
    /// True only for an active source that is the gallery controller itself or lies under its
    /// transform; it is false once the module is deactivated.
    /// </summary>
    private bool IsCurrentSource(Component? source)
    {
        var controllerTransform = _controller?.transform;
        var sourceTransform = source?.transform;
        return controllerTransform is not null &&
               sourceTransform is not null &&
               source!.gameObject.activeInHierarchy &&
               (sourceTransform.GetInstanceID() == controllerTransform.GetInstanceID() ||
                sourceTransform.IsChildOf(controllerTransform));
    }

    /// <summary>
    /// Searches only active children, takes the Selectable on the same object as each T, and keeps
    /// usable ones once each, in the order GetComponentsInChildren returns them.
    /// </summary>
    private static List<Selectable> ActiveSelectables<T>(Transform? root)
        where T : Component
    {
        var controls = new List<Selectable>();
        if (root is null)
            return controls;

        var candidates = root.GetComponentsInChildren<T>(false);
        var ids = new HashSet<int>();
        for (var index = 0; index < candidates.Length; index++)
        {
            var selectable = candidates[index]?.gameObject?.GetComponent<Selectable>();
            if (IsUsable(selectable) && ids.Add(selectable!.GetInstanceID()))
                controls.Add(selectable);
        }
        return controls;
    }

    private static void MoveSelectedToggleFirst(List<Selectable> entries)
    {
        // Only the first toggle that is on is moved; the order of the rest is kept.
        for (var index = 0; index < entries.Count; index++)
        {
            if (entries[index].gameObject.GetComponent<Toggle>()?.isOn != true)
                continue;
            if (index > 0)
            {
                var selected = entries[index];
                entries.RemoveAt(index);
                entries.Insert(0, selected);
            }
            return;
        }
    }

    private void SaveNavigation(Selectable control)
    {
        var id = control.GetInstanceID();
        // Navigation is a struct, so the stored value is a snapshot that later edits to the
        // control do not change.
        if (!_savedNavigationIds.Add(id))
            return;
        _originalNavigation.Add(new NavigationRecord(control, control.navigation));
    }

    private void RestoreNavigation()
    {
        // Restores in save order; a failure on one control does not stop the rest.
        for (var index = 0; index < _originalNavigation.Count; index++)
        {
            var record = _originalNavigation[index];
            try
            {
                if (record.Control is not null)
                    record.Control.navigation = record.Navigation;
            }
            catch
            {
                // The original scene object may already be gone while the
                // screen closes. Restoring the remaining controls is enough.
            }
        }
        // Clearing both collections lets the next activation record fresh originals.
        _originalNavigation.Clear();
        _savedNavigationIds.Clear();
    }

    private static T? FirstActive<T>(GameObject root)
        where T : Component
    {
        // Includes inactive children, then returns the first whose object is active in the
        // hierarchy, or null.
        var components = root.GetComponentsInChildren<T>(true);
        for (var index = 0; index < components.Length; index++)
        {
            if (components[index]?.gameObject?.activeInHierarchy == true)
                return components[index];
        }
        return null;
    }

    private static GameObject? CurrentSelection()
    {
        // Uses the game's input selection first, then the game's selection event system, then
        // Unity's current EventSystem.
        return GameApplication.input?.currentSelectionGameObject ??
            GameApplication.selection?.eventSystem?.currentSelectedGameObject ??
            EventSystem.current?.currentSelectedGameObject;
    }

    /// <summary>
    /// Usable means active as defined below and also interactable.
    /// </summary>
    private static bool IsUsable(Selectable? control) =>
        IsActive(control) && control!.IsInteractable();

    /// <summary>
    /// Active means the component is enabled and its object is active in the hierarchy.
    /// </summary>
    private static bool IsActive(Selectable? control) =>
        control?.gameObject is not null &&
        control.enabled &&
        control.gameObject.activeInHierarchy;

    private void Log(string message)
    {
        try
        {
            _diagnostic(message);
        }
        catch
        {
            // Diagnostics must never affect the game interface.
        }
    }

    /// <summary>
    /// Pairs a control with the navigation value it had before its first change here.
    /// </summary>
    private sealed class NavigationRecord
    {
        internal NavigationRecord(Selectable control, Navigation navigation)
        {
            Control = control;
            Navigation = navigation;
        }

        internal Selectable Control { get; }

        internal Navigation Navigation { get; }
    }
}
