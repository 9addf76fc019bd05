// Stand-in for the game's RiteController (a rite on the desk): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class RiteController : MonoBehaviour, ISelectHandler
{
    public Rite rite;
    public RiteRender render;
    /// <summary>The desk that owns the rite.</summary>
    public GameController controller;
    /// <summary>The rite's story bubble.</summary>
    public GameObject Pop;
    public TMP_Text PopText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnSelect(BaseEventData eventData)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnMove(AxisEventData eventData)
    {
    }

    /// <summary>Shows the rite's story bubble with the given text.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ShowPop(string content)
    {
        if (PopText != null) PopText.text = content;
        if (Pop != null) Pop.SetActive(true);
    }
}
