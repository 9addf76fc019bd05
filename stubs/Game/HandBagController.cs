// Stand-in for the game's HandBagController (one bag's card area in the bag panel): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class HandBagController : MonoBehaviour
{
    /// <summary>The bag (0..3) whose cards this area holds.</summary>
    public int CardBagIndex;

    /// <summary>Links the area's cards left and right in their order.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void MakeHandCardNavigation()
    {
        var cards = GetComponentsInChildren<CardController>(false);
        for (int i = 0; i < cards.Length; i++)
        {
            Navigation navigation = cards[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnLeft = i > 0 ? cards[i - 1] : null;
            navigation.selectOnRight = i < cards.Length - 1 ? cards[i + 1] : null;
            cards[i].navigation = navigation;
        }
    }
}
