/*
 * Makes a hand-bag card panel navigable by keyboard or controller by rewriting Unity UI navigation
 * on its controls. Activate binds one panel controller, and Refresh does the main work. It
 * restores any navigation it changed earlier, gathers the panel's category toggles, bag regions,
 * filter buttons, filters, cards and tool buttons into lookup lists, and rewires left/right links.
 * The cards of the chosen bag form a ring, and every "function" control points back to one card.
 * Every edited control's original Navigation is saved first and written back on the next Refresh,
 * on Deactivate or on Dispose. The public helpers then resolve, count and focus controls from
 * these lists until the next Refresh rebuilds them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SultansGameAccessibility.Modules
{
    internal sealed class CardBagNavigationModule : System.IDisposable
    {
        private readonly System.Action<string> _diagnostic;
        /// <summary>
        /// The panel being served; null while inactive. _controllerId holds its instance ID, with 0
        /// meaning no panel is bound.
        /// </summary>
        private HandBagPanelController _controller;
        private int _controllerId;
        /// <summary>
        /// Instance ID of the card last passed to RememberCard, or 0. Refresh resets it when that
        /// card is no longer collected.
        /// </summary>
        private int _lastCardId;
        /// <summary>
        /// Every collected target keyed by its control's instance ID. AddTarget keeps the first
        /// target for an ID, so a control appears once even when several searches find it.
        /// </summary>
        private readonly Dictionary<int, CardBagFocusTarget> _targets = new Dictionary<int, CardBagFocusTarget>();
        private readonly List<CardBagFocusTarget> _categories = new List<CardBagFocusTarget>();
        private readonly List<CardBagFocusTarget> _filterButtons = new List<CardBagFocusTarget>();
        private readonly List<CardBagFocusTarget> _filters = new List<CardBagFocusTarget>();
        private readonly List<CardBagFocusTarget> _cards = new List<CardBagFocusTarget>();
        private readonly List<CardBagFocusTarget> _tools = new List<CardBagFocusTarget>();
        /// <summary>
        /// Controls reachable from the cards in the current bag: its filter button, its filters,
        /// then all tools. ConfigureNavigation rebuilds this list.
        /// </summary>
        private readonly List<CardBagFocusTarget> _functions = new List<CardBagFocusTarget>();
        /// <summary>
        /// Snapshots of navigation taken before edits. The ID set lets only the first snapshot per
        /// control between restores be kept, so a second edit cannot overwrite the true original.
        /// </summary>
        private readonly List<NavigationRecord> _originalNavigation = new List<NavigationRecord>();
        private readonly HashSet<int> _savedNavigationIds = new HashSet<int>();

        internal CardBagNavigationModule(System.Action<string> diagnostic)
        {
            _diagnostic = diagnostic ?? throw new System.ArgumentNullException(nameof(diagnostic));
        }

        internal void Activate(HandBagPanelController controller)
        {
            System.ArgumentNullException.ThrowIfNull(controller);

            // A different panel instance first releases the old one, so its controls get their
            // navigation back before the new panel is bound. The same instance just refreshes.
            int controllerId = controller.GetInstanceID();
            if (controllerId != _controllerId)
            {
                Deactivate();
                _controller = controller;
                _controllerId = controllerId;
            }

            Refresh();
        }

        internal void Refresh(HandBagPanelController controller = null)
        {
            // Calls made for some other panel are ignored while a panel is bound. With none bound,
            // the check passes but the null _controller below stops the refresh.
            if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
            {
                return;
            }

            HandBagPanelController active = _controller;
            // Only a panel whose object is active in the hierarchy is rebuilt. Otherwise the lists
            // and any edits from the last refresh stay as they were.
            if (active?.gameObject == null || !active.gameObject.activeInHierarchy)
            {
                return;
            }

            // Restoring before collecting is needed so that SaveNavigation below snapshots the
            // game's own navigation rather than the links written by the previous refresh.
            RestoreNavigation();
            ClearTargets();
            CollectTargets(active);
            ConfigureNavigation(active);

            // The remembered card only survives if it is still among the collected targets.
            // Otherwise ConfigureNavigation would search for an ID that no longer exists.
            if (_lastCardId != 0 && !_targets.ContainsKey(_lastCardId))
            {
                _lastCardId = 0;
            }

            Log(
                "CARD_BAG_NAVIGATION_READY categories=" + _categories.Count +
                " filter_buttons=" + _filterButtons.Count +
                " filters=" + _filters.Count +
                " cards=" + _cards.Count +
                " tools=" + _tools.Count +
                " functions=" + _functions.Count);
        }

        /// <summary>
        /// With a controller argument, only the bound panel can be deactivated. Without one, the
        /// module releases whatever it holds, which Activate and Dispose rely on.
        /// </summary>
        internal void Deactivate(HandBagPanelController controller = null)
        {
            if (controller != null && _controllerId != 0 && controller.GetInstanceID() != _controllerId)
            {
                return;
            }

            RestoreNavigation();
            ClearTargets();
            _controller = null;
            _controllerId = 0;
            _lastCardId = 0;
        }

        public void Dispose()
        {
            Deactivate();
        }

        internal bool TryResolve(Selectable selectable, out CardBagFocusTarget target)
        {
            target = null;
            HandBagPanelController controller = _controller;
            // Only selectables under the bound panel's transform resolve. Selection elsewhere in
            // the UI yields false with a null target.
            if (selectable?.gameObject == null ||
                controller == null ||
                !BelongsToRoot(selectable.transform, controller.transform))
            {
                return false;
            }

            // Card targets are keyed by the CardController's ID, so another Selectable on the same
            // card object is mapped to that card through this lookup. Anything else falls back to
            // its own instance ID.
            CardController card = selectable.gameObject.GetComponent<CardController>();
            if (card != null && IsActive(card))
            {
                int cardId = card.GetInstanceID();
                if (_targets.TryGetValue(cardId, out target) &&
                    target.Kind == CardBagFocusKind.Card)
                {
                    return true;
                }
            }

            return _targets.TryGetValue(selectable.GetInstanceID(), out target);
        }

        internal void RememberCard(CardController card)
        {
            if (card == null)
            {
                return;
            }

            _lastCardId = card.GetInstanceID();
        }

        internal bool FocusFunction(Selectable current, int direction)
        {
            if (_functions.Count == 0)
            {
                return false;
            }

            // Locates the current selection in _functions. A null or unlisted selection leaves
            // currentIndex at -1.
            int currentId = current?.GetInstanceID() ?? 0;
            int currentIndex = -1;
            for (int index = 0; index < _functions.Count; index++)
            {
                if (_functions[index].Control.GetInstanceID() == currentId)
                {
                    currentIndex = index;
                    break;
                }
            }

            // Example with 4 functions and direction +1: a current index of 3 gives start
            // (3+1+4)%4 = 0. With no current match, -1 starts at the last entry and +1 at the
            // first.
            int startIndex = currentIndex >= 0
                ? (currentIndex + direction + _functions.Count) % _functions.Count
                : direction < 0 ? _functions.Count - 1 : 0;

            // Walks at most one full lap in the given direction from the start and skips inactive
            // controls. With direction -1 and start 0 over 4 entries, it visits 0, 3, 2, 1. False
            // means none of them is active.
            for (int offset = 0; offset < _functions.Count; offset++)
            {
                int targetIndex = (startIndex + offset * direction + _functions.Count) % _functions.Count;
                Selectable control = _functions[targetIndex].Control;
                if (!IsActive(control))
                {
                    continue;
                }

                control.Select();
                return true;
            }

            return false;
        }

        internal BagButtonController GetActiveCategoryOwner()
        {
            for (int index = 0; index < _categories.Count; index++)
            {
                CardBagFocusTarget category = _categories[index];
                // A toggle that is on wins. Without one, the panel's ChooseIndex is used as a
                // position in the category list, and a value outside it yields null.
                if (category.Toggle?.isOn == true)
                {
                    return category.Owner;
                }
            }

            int chosenIndex = _controller?.ChooseIndex ?? -1;
            return chosenIndex >= 0 && chosenIndex < _categories.Count
                ? _categories[chosenIndex].Owner
                : null;
        }

        internal int GetActiveCategoryIndex()
        {
            for (int index = 0; index < _categories.Count; index++)
            {
                if (_categories[index].Toggle?.isOn == true)
                {
                    return _categories[index].Index;
                }
            }

            // Falls back to ChooseIndex, or 0 when no panel is bound, so callers always get a
            // number even if no category toggle is on.
            return _controller?.ChooseIndex ?? 0;
        }

        internal int GetCardCount(int bagIndex)
        {
            int count = 0;
            for (int index = 0; index < _cards.Count; index++)
            {
                CardController card = _cards[index].Card;
                // The bag of a card is the nearest HandBagController on it or its ancestors.
                // Inactive cards are not counted even though they stay in the list.
                if (FindHandBag(card?.transform)?.CardBagIndex == bagIndex && IsActive(card))
                {
                    count++;
                }
            }

            return count;
        }

        internal bool FocusFirstCardOrFunction(int bagIndex)
        {
            // Tries the first active card of the bag in collection order. Failing that, it tries
            // the first function, which is the current bag's filter button when one was found.
            Selectable card = FindPrimaryCard(bagIndex)?.Control;
            if (IsActive(card))
            {
                card.Select();
                return true;
            }

            Selectable function = _functions.Count > 0 ? _functions[0].Control : null;
            if (!IsActive(function))
            {
                return false;
            }

            function.Select();
            return true;
        }

        internal Selectable FocusFirstFilter(BagButtonController owner)
        {
            for (int index = 0; index < _filters.Count; index++)
            {
                CardBagFocusTarget filter = _filters[index];
                // Matches filters by owner identity. When the owner has no active filter, focus
                // falls back to the filter button found for the owner's bagIndex, which returns
                // null if that button is missing or inactive.
                if (!SameComponent(filter.Owner, owner) || !IsActive(filter.Control))
                {
                    continue;
                }

                filter.Control.Select();
                return filter.Control;
            }

            return FocusFilterButton(owner.bagIndex);
        }

        internal Selectable FocusFilterButton(int bagIndex)
        {
            // The lookup compares bagIndex with each filter button's Index, which AddFilterButton
            // sets to the owner's position in bagButtonControllers.
            Selectable button = FindFilterButton(bagIndex)?.Control;
            if (!IsActive(button))
            {
                return null;
            }

            button.Select();
            return button;
        }

        private void CollectTargets(HandBagPanelController controller)
        {
            GameObject controllerObject = controller.gameObject;
            // Inactive toggles are included here, so categories and bag regions are numbered by
            // their order in the hierarchy whether or not they are shown.
            var toggles = controllerObject.GetComponentsInChildren<Toggle>(true);
            int categoryIndex = 0;
            int cardBagIndex = 0;

            for (int index = 0; index < toggles.Length; index++)
            {
                Toggle toggle = toggles[index];
                if (toggle == null)
                {
                    continue;
                }

                // Toggles in the category group are numbered in hierarchy order, and each number
                // also picks the owner at that position in bagButtonControllers.
                if (SameComponent(toggle.group, controller.BagTogglesGroup))
                {
                    BagButtonController owner = GetOwner(controller, categoryIndex);
                    AddTarget(new CardBagFocusTarget(
                        toggle,
                        CardBagFocusKind.Category,
                        categoryIndex,
                        owner,
                        null,
                        toggle,
                        ""));
                    categoryIndex++;
                    continue;
                }

                // Bag-region toggles are stored in _targets for TryResolve, but AddTarget puts the
                // CardRegion kind into none of the kind lists.
                if (SameComponent(toggle.group, controller.HandBagsGroup))
                {
                    AddTarget(new CardBagFocusTarget(
                        toggle,
                        CardBagFocusKind.CardRegion,
                        cardBagIndex,
                        GetOwner(controller, cardBagIndex),
                        null,
                        toggle,
                        ""));
                    cardBagIndex++;
                }
            }

            // Each non-null owner contributes its filter button and its active filter toggles. A
            // filter's Index is its position in the owner's toggles list.
            Il2CppSystem.Collections.Generic.List<BagButtonController> owners = controller.bagButtonControllers;
            if (owners != null)
            {
                for (int ownerIndex = 0; ownerIndex < owners.Count; ownerIndex++)
                {
                    BagButtonController owner = owners[ownerIndex];
                    if (owner == null)
                    {
                        continue;
                    }

                    AddFilterButton(owner, ownerIndex);
                    Il2CppSystem.Collections.Generic.List<Toggle> filters = owner.toggles;
                    if (filters != null)
                    {
                        for (int filterIndex = 0; filterIndex < filters.Count; filterIndex++)
                        {
                            Toggle filter = filters[filterIndex];
                            if (IsActive(filter))
                            {
                                AddTarget(new CardBagFocusTarget(
                                    filter,
                                    CardBagFocusKind.Filter,
                                    filterIndex,
                                    owner,
                                    null,
                                    filter,
                                    ""));
                            }
                        }
                    }
                }
            }

            // Only active cards are gathered. A card's Index is its position in this array.
            var cards = controllerObject.GetComponentsInChildren<CardController>(false);
            for (int index = 0; index < cards.Length; index++)
            {
                CardController card = cards[index]?.gameObject?.GetComponent<CardController>();
                if (!IsActive(card))
                {
                    continue;
                }

                AddTarget(new CardBagFocusTarget(card, CardBagFocusKind.Card, index, null, card, null, ""));
            }

            // The confirm button is looked up before the tools are added so the close-button
            // search can exclude it. Otherwise a confirm button that also has a Hide listener
            // could be taken as "close".
            Button confirm = FindPersistentButton<HandBagPanelController>(
                controller.transform,
                nameof(HandBagPanelController.SetHandIndex));
            // Tools are added in this order, sort, confirm, auto-classify, auto-sort and close,
            // and this becomes their order in _tools and in the function cycle. Missing or
            // inactive ones are skipped.
            AddTool(
                FindPersistentButton<HandBagPanelController>(
                    controller.transform,
                    nameof(HandBagPanelController.SortCards)),
                "card_bag.tool.sort");
            AddTool(
                confirm,
                "card_bag.tool.confirm");
            AddTool(
                controller.AutoClassify?.button,
                "card_bag.tool.auto_classify");
            AddTool(
                FindPersistentButton<HandBagPanelController>(
                    controller.transform,
                    "HandCardAutoSort"),
                "card_bag.tool.auto_sort");
            AddTool(
                FindCloseButton(controller.transform, confirm),
                "card_bag.tool.close");
        }

        private void AddFilterButton(BagButtonController owner, int ownerIndex)
        {
            // The filter button is the first active button under the owner's panel whose
            // persistent click listener calls the show-classify method on this owner. Failing
            // that, the hide-classify method is tried.
            Transform panelRoot = owner.handBagPanel?.transform;
            Button button =
                FindPersistentButton(
                    panelRoot,
                    owner,
                    nameof(BagButtonController.OnShowClassifyClick)) ??
                FindPersistentButton(
                    panelRoot,
                    owner,
                    nameof(BagButtonController.OnHideClassifyClick));

            if (!IsActive(button))
            {
                return;
            }

            AddTarget(new CardBagFocusTarget(
                button,
                CardBagFocusKind.FilterButton,
                ownerIndex,
                owner,
                null,
                null,
                ""));
        }

        private void AddTool(Selectable control, string localizationKey)
        {
            if (!IsActive(control))
            {
                return;
            }

            // A tool's Index is the count of tools already stored, so tools number consecutively
            // from 0 in the order AddTool is called.
            AddTarget(new CardBagFocusTarget(
                control,
                CardBagFocusKind.Tool,
                _tools.Count,
                null,
                null,
                null,
                localizationKey));
        }

        private CardBagFocusTarget AddTarget(CardBagFocusTarget target)
        {
            int controlId = target.Control.GetInstanceID();
            // A control found twice keeps its first target, and the duplicate is not added to any
            // kind list. Because categories are collected first, a toggle claimed as a category
            // cannot also become a filter.
            if (_targets.ContainsKey(controlId))
            {
                return _targets[controlId];
            }

            _targets.Add(controlId, target);
            switch (target.Kind)
            {
                case CardBagFocusKind.Category:
                    _categories.Add(target);
                    break;
                case CardBagFocusKind.FilterButton:
                    _filterButtons.Add(target);
                    break;
                case CardBagFocusKind.Filter:
                    _filters.Add(target);
                    break;
                case CardBagFocusKind.Card:
                    _cards.Add(target);
                    break;
                case CardBagFocusKind.Tool:
                    _tools.Add(target);
                    break;
            }

            return target;
        }

        private void ConfigureNavigation(HandBagPanelController controller)
        {
            _functions.Clear();

            // ChooseIndex selects the bag being edited. Its filter button, the filters whose
            // owner's bagIndex equals it, and all tools become the function list in that order.
            int currentIndex = controller.ChooseIndex;
            CardBagFocusTarget currentFilterButton = FindFilterButton(currentIndex);
            if (currentFilterButton != null)
            {
                _functions.Add(currentFilterButton);
            }

            for (int index = 0; index < _filters.Count; index++)
            {
                if (_filters[index].Owner?.bagIndex == currentIndex)
                {
                    _functions.Add(_filters[index]);
                }
            }

            _functions.AddRange(_tools);
            var currentCards = GetCardsInBag(currentIndex);
            // Focus returns to the remembered card if it lies in this bag, otherwise to the bag's
            // first card, or to nothing when the bag is empty.
            Selectable cardTarget = FindRememberedOrPrimary(currentCards)?.Control;

            ConfigureCards(currentCards);
            ConfigureFunctions(cardTarget);
            RemoveBagHeadersFromNavigation();
        }

        private void ConfigureCards(List<CardBagFocusTarget> currentCards)
        {
            if (currentCards.Count == 0)
            {
                return;
            }

            for (int index = 0; index < currentCards.Count; index++)
            {
                CardBagFocusTarget target = currentCards[index];
                // Cards link into a ring. With 3 cards, card 0 gets left = (0+3-1)%3 = 2 and right
                // = 1, and card 2 wraps right to 0. A single card links to itself both ways.
                Selectable left = currentCards[(index + currentCards.Count - 1) % currentCards.Count].Control;
                Selectable right = currentCards[(index + 1) % currentCards.Count].Control;
                SetHorizontalNavigation(target.Control, left, right);
            }
        }

        private void ConfigureFunctions(Selectable cardTarget)
        {
            for (int index = 0; index < _functions.Count; index++)
            {
                CardBagFocusTarget target = _functions[index];
                // Left and right on every function both lead back to the chosen card. When the bag
                // has no card, the target is null, so both links are cleared.
                SetHorizontalNavigation(target.Control, cardTarget, cardTarget);
            }
        }

        private void RemoveBagHeadersFromNavigation()
        {
            // Category toggles, and filter buttons of other bags, get navigation mode None so
            // directional moves cannot land on them. The current bag's filter button keeps its
            // function links.
            for (int index = 0; index < _categories.Count; index++)
            {
                DisableNavigation(_categories[index].Control);
            }

            for (int index = 0; index < _filterButtons.Count; index++)
            {
                if (!_functions.Contains(_filterButtons[index]))
                {
                    DisableNavigation(_filterButtons[index].Control);
                }
            }
        }

        private void DisableNavigation(Selectable control)
        {
            if (!IsActive(control))
            {
                return;
            }

            SaveNavigation(control);
            Navigation navigation = control.navigation;
            // Mode None with all four links cleared takes the control out of automatic and
            // explicit navigation alike.
            navigation.mode = Navigation.Mode.None;
            navigation.selectOnLeft = null;
            navigation.selectOnRight = null;
            navigation.selectOnUp = null;
            navigation.selectOnDown = null;
            control.navigation = navigation;
        }

        private void SetHorizontalNavigation(
            Selectable control,
            Selectable left,
            Selectable right)
        {
            if (!IsActive(control))
            {
                return;
            }

            SaveNavigation(control);
            Navigation navigation = control.navigation;
            // Only left and right are rewritten. The up and down links already in the copied
            // struct are kept, and now apply under Explicit mode, while inactive neighbours become
            // null.
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = IsActive(left) ? left : null;
            navigation.selectOnRight = IsActive(right) ? right : null;
            control.navigation = navigation;
        }

        private List<CardBagFocusTarget> GetCardsInBag(int bagIndex)
        {
            var result = new List<CardBagFocusTarget>();
            for (int index = 0; index < _cards.Count; index++)
            {
                if (IsCardInBag(_cards[index], bagIndex))
                {
                    result.Add(_cards[index]);
                }
            }

            return result;
        }

        private CardBagFocusTarget FindRememberedOrPrimary(List<CardBagFocusTarget> cards)
        {
            // A remembered ID is only honoured when the card is in the given list. Otherwise the
            // first entry is used, or null for an empty list.
            if (_lastCardId != 0)
            {
                for (int index = 0; index < cards.Count; index++)
                {
                    if (cards[index].Control.GetInstanceID() == _lastCardId)
                    {
                        return cards[index];
                    }
                }
            }

            return cards.Count > 0 ? cards[0] : null;
        }

        private CardBagFocusTarget FindPrimaryCard(int bagIndex)
        {
            for (int index = 0; index < _cards.Count; index++)
            {
                if (IsCardInBag(_cards[index], bagIndex))
                {
                    return _cards[index];
                }
            }

            return null;
        }

        private static bool IsCardInBag(CardBagFocusTarget target, int bagIndex)
        {
            // Only active cards count. Membership is decided by the CardBagIndex of the nearest
            // HandBagController above the card, not by where the card was collected.
            return target.Card != null &&
                IsActive(target.Card) &&
                FindHandBag(target.Card.transform)?.CardBagIndex == bagIndex;
        }

        private CardBagFocusTarget FindCurrentCategory(HandBagPanelController controller)
        {
            for (int index = 0; index < _categories.Count; index++)
            {
                // The first category toggle that is on wins. Otherwise the category whose Index
                // equals the panel's ChooseIndex is returned, or null.
                if (_categories[index].Toggle?.isOn == true)
                {
                    return _categories[index];
                }
            }

            return FindCategory(controller.ChooseIndex);
        }

        private CardBagFocusTarget FindCategory(int index)
        {
            for (int i = 0; i < _categories.Count; i++)
            {
                if (_categories[i].Index == index)
                {
                    return _categories[i];
                }
            }

            return null;
        }

        private CardBagFocusTarget FindFilterButton(int index)
        {
            for (int i = 0; i < _filterButtons.Count; i++)
            {
                if (_filterButtons[i].Index == index)
                {
                    return _filterButtons[i];
                }
            }

            return null;
        }

        private CardBagFocusTarget FindAdjacentFilter(int index, int direction)
        {
            // Returns the neighbour at index + direction in _filters only if it shares the same
            // owner. In a list [A0, A1, B0] of owners A, A, B, index 1 with +1 gives null.
            BagButtonController owner = _filters[index].Owner;
            int adjacentIndex = index + direction;
            return adjacentIndex >= 0 &&
                adjacentIndex < _filters.Count &&
                _filters[adjacentIndex].Owner?.GetInstanceID() == owner?.GetInstanceID()
                    ? _filters[adjacentIndex]
                    : null;
        }

        private CardBagFocusTarget FindTool(string localizationKey)
        {
            for (int index = 0; index < _tools.Count; index++)
            {
                // Finds a tool by its exact localization key, using ordinal comparison.
                if (string.Equals(_tools[index].LocalizationKey, localizationKey, System.StringComparison.Ordinal))
                {
                    return _tools[index];
                }
            }

            return null;
        }

        private void SaveNavigation(Selectable control)
        {
            int controlId = control.GetInstanceID();
            // HashSet.Add returns false for a control already saved since the last restore, so
            // only its first, pre-edit navigation is recorded.
            if (!_savedNavigationIds.Add(controlId))
            {
                return;
            }

            _originalNavigation.Add(new NavigationRecord(control, control.navigation));
        }

        private void RestoreNavigation()
        {
            for (int index = 0; index < _originalNavigation.Count; index++)
            {
                NavigationRecord record = _originalNavigation[index];
                try
                {
                    if (record.Control != null)
                    {
                        // Records are written back in save order. Those whose control has gone are
                        // skipped, and both the records and the ID set are emptied afterwards so
                        // the next refresh starts fresh.
                        record.Control.navigation = record.Navigation;
                    }
                }
                catch
                {
                    // Unity may destroy a panel object between restore calls.
                }
            }

            _originalNavigation.Clear();
            _savedNavigationIds.Clear();
        }

        private void ClearTargets()
        {
            _targets.Clear();
            _categories.Clear();
            _filterButtons.Clear();
            _filters.Clear();
            _cards.Clear();
            _tools.Clear();
            _functions.Clear();
        }

        private static BagButtonController GetOwner(HandBagPanelController controller, int index)
        {
            Il2CppSystem.Collections.Generic.List<BagButtonController> owners = controller.bagButtonControllers;
            // Maps a position to the owner at that position in bagButtonControllers, or null when
            // the list is missing or the index is out of range.
            return owners == null || index < 0 || index >= owners.Count ? null : owners[index];
        }

        private static Button FindCloseButton(Transform root, Button confirm)
        {
            var buttons = root.GetComponentsInChildren<Button>(false);
            for (int index = 0; index < buttons.Length; index++)
            {
                Button button = buttons[index];
                // Takes the first active button, other than confirm, that has a persistent click
                // listener calling Hide on a HandBagPanelController.
                if (IsActive(button) &&
                    !SameComponent(button, confirm) &&
                    HasPersistentListener<HandBagPanelController>(button, nameof(HandBagPanelController.Hide)))
                {
                    return button;
                }
            }

            return null;
        }

        private static Button FindPersistentButton<TTarget>(Transform root, string methodName)
            where TTarget : Component
        {
            if (root == null)
            {
                return null;
            }

            // Only active children are searched, and the first active button whose persistent
            // listeners call methodName on any TTarget wins. Null root yields null.
            var buttons = root.GetComponentsInChildren<Button>(false);
            for (int index = 0; index < buttons.Length; index++)
            {
                Button button = buttons[index];
                if (IsActive(button) &&
                    HasPersistentListener<TTarget>(button, methodName))
                {
                    return button;
                }
            }

            return null;
        }

        private static Button FindPersistentButton(Transform root, Component target, string methodName)
        {
            if (root == null || target == null)
            {
                return null;
            }

            // Unlike the generic overload, this one requires the listener's target to be this
            // exact component instance, compared by instance ID.
            int targetId = target.GetInstanceID();
            var buttons = root.GetComponentsInChildren<Button>(false);
            for (int index = 0; index < buttons.Length; index++)
            {
                Button button = buttons[index];
                if (!IsActive(button))
                {
                    continue;
                }

                UnityEngine.UI.Button.ButtonClickedEvent clickedEvent = button.onClick;
                int count = clickedEvent?.GetPersistentEventCount() ?? 0;
                for (int listener = 0; listener < count; listener++)
                {
                    UnityEngine.Object persistent = clickedEvent.GetPersistentTarget(listener);
                    if (persistent != null &&
                        persistent.GetInstanceID() == targetId &&
                        string.Equals(
                            clickedEvent.GetPersistentMethodName(listener),
                            methodName,
                            System.StringComparison.Ordinal))
                    {
                        return button;
                    }
                }
            }

            return null;
        }

        private static bool HasPersistentListener<TTarget>(Button button, string methodName)
            where TTarget : Component
        {
            UnityEngine.UI.Button.ButtonClickedEvent clickedEvent = button.onClick;
            // Only persistent, inspector-assigned listeners are counted, so handlers added at
            // runtime with AddListener are not seen. The target type is matched by its IL2CPP type
            // name against TTarget's name.
            int count = clickedEvent?.GetPersistentEventCount() ?? 0;
            for (int index = 0; index < count; index++)
            {
                UnityEngine.Object target = clickedEvent.GetPersistentTarget(index);
                if (target != null &&
                    string.Equals(clickedEvent.GetPersistentMethodName(index), methodName, System.StringComparison.Ordinal) &&
                    string.Equals(target.GetIl2CppType().Name, typeof(TTarget).Name, System.StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private static HandBagController FindHandBag(Transform transform)
        {
            Transform current = transform;
            // Checks the given transform itself first, then each ancestor, returning the nearest
            // HandBagController or null at the root.
            while (current != null)
            {
                HandBagController controller =
                    current.gameObject?.GetComponent<HandBagController>();
                if (controller != null)
                {
                    return controller;
                }

                current = current.parent;
            }

            return null;
        }

        private static bool BelongsToRoot(Transform candidate, Transform root)
        {
            return candidate != null &&
                root != null &&
                (candidate.GetInstanceID() == root.GetInstanceID() || candidate.IsChildOf(root));
        }

        private static bool SameComponent(Component left, Component right)
        {
            return left != null && right != null && left.GetInstanceID() == right.GetInstanceID();
        }

        private static bool IsActive(Component component)
        {
            // Only Behaviours can pass, so a component that is not a Behaviour is always treated
            // as inactive. The object must be active in the hierarchy and the component enabled.
            return component != null &&
                component.gameObject != null &&
                component.gameObject.activeInHierarchy &&
                component is Behaviour behaviour &&
                behaviour.enabled;
        }

        private void Log(string message)
        {
            try
            {
                // The diagnostic callback may throw, and any exception it raises is discarded
                // here.
                _diagnostic(message);
            }
            catch
            {
                // Logging must never mutate or block the game process.
            }
        }

        /// <summary>
        /// Pairs a control with its navigation as it was before this module first changed it.
        /// RestoreNavigation writes that value back.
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
}
