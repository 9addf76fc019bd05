// Stand-in for the game's OverRecordController (the gallery's page of past endings): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class OverRecordController : MonoBehaviour
{
    /// <summary>How many records the page holds.</summary>
    public int Count;

    /// <summary>The page's tab.</summary>
    public GameObject OverToggle;

    /// <summary>The selectable that stands for the record list.</summary>
    public Selectable OverRecordSelectableDelegater;

    /// <summary>Unity's enable message: the page opens.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnEnable()
    {
    }
}
