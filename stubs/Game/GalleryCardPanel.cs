// Stand-in for the game's GalleryCardPanel (the gallery's card page): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class GalleryCardPanel : MonoBehaviour
{
    /// <summary>Holds the card type toggles.</summary>
    public RectTransform TypeGroup;
    public Button SearchBtn;

    /// <summary>The cards the page lists under the current type and search.</summary>
    public Il2CppSystem.Collections.Generic.List<Card> gallery_cards = new Il2CppSystem.Collections.Generic.List<Card>();

    /// <summary>The card last chosen.</summary>
    public GalleryCardItemController current_card;

    /// <summary>Sets up the card types when the page opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void InitTypes()
    {
    }

    /// <summary>Links the card grid's navigation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void BuildOverNodeNavigation()
    {
    }

    /// <summary>Lists the cards that match the search field.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void SearchCard()
    {
    }
}
