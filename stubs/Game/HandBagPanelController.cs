// Stand-in for the game's HandBagPanelController (the card bag panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HandBagPanelController : PanelBase
{
    /// <summary>The bag (0..3) shown now.</summary>
    public int ChooseIndex;
    public List<BagButtonController> bagButtonControllers = new List<BagButtonController>();
    /// <summary>Group of the bag (category) toggles.</summary>
    public ToggleGroup BagTogglesGroup;
    /// <summary>Group of the bags' card-area toggles.</summary>
    public ToggleGroup HandBagsGroup;
    /// <summary>The auto-classify switch.</summary>
    public SpriteStateButton AutoClassify;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnActive()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeactive()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnClose()
    {
        Hide();
    }

    /// <summary>Switches auto-classify on or off.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void SetAutoClassify()
    {
        Global global = GameApplication.global;
        if (global != null) global.isAutoClassify = !global.isAutoClassify;
    }

    /// <summary>Orders each bag's cards by their bag position.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void SortCards()
    {
        var bags = GetComponentsInChildren<HandBagController>(true);
        for (int b = 0; b < bags.Length; b++)
        {
            var cards = new System.Collections.Generic.List<CardController>();
            var found = bags[b].GetComponentsInChildren<CardController>(true);
            for (int i = 0; i < found.Length; i++) if (found[i].card != null) cards.Add(found[i]);
            cards.Sort((left, right) => left.card.bagpos.CompareTo(right.card.bagpos));
            // Re-parenting appends, so the cards end up in bag-position order.
            for (int i = 0; i < cards.Count; i++)
            {
                Transform parent = cards[i].transform.parent;
                cards[i].transform.SetParent(parent);
            }
        }
    }

    /// <summary>Confirms the chosen bag as the hand's bag and closes the panel.</summary>
    public void SetHandIndex()
    {
        Player player = GameApplication.player;
        if (player != null) player.BagIndex = ChooseIndex;
        Hide();
    }

    /// <summary>Sorts the cards automatically.</summary>
    public void HandCardAutoSort()
    {
        SortCards();
    }

    /// <summary>Shows the given bag and turns its category toggle on.</summary>
    public void BagChoose(int index)
    {
        ChooseIndex = index;
        var toggles = GetComponentsInChildren<Toggle>(true);
        int category = 0;
        for (int i = 0; i < toggles.Length; i++)
        {
            if (BagTogglesGroup == null || toggles[i].group != BagTogglesGroup) continue;
            toggles[i].isOn = category == index;
            category++;
        }
    }

    /// <summary>Opens the shown bag's classification filter, or closes it when open.</summary>
    public void ToggleBagFilter()
    {
        if (bagButtonControllers == null || ChooseIndex < 0 || ChooseIndex >= bagButtonControllers.Count) return;
        BagButtonController owner = bagButtonControllers[ChooseIndex];
        if (owner == null) return;
        if (owner.Dropdown != null && owner.Dropdown.activeInHierarchy) owner.OnHideClassifyClick();
        else owner.OnShowClassifyClick();
    }
}
