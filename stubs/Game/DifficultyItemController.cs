// Stand-in for the game's DifficultyItemController (one narrator of the difficulty choice): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DifficultyItemController : MonoBehaviour, ISelectHandler
{
    /// <summary>The narrator's toggle and name.</summary>
    public Toggle toggle;
    public TMP_Text text;

    /// <summary>The narrator takes focus.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelect(BaseEventData eventData)
    {
    }
}
