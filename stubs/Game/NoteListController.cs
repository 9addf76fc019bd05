// Stand-in for the game's NoteListController (the notification history on the desk): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;

public class NoteListController : PanelBase
{
    /// <summary>The history's close button (shown while the history is unfolded) and the container of its items.</summary>
    public GameObject CloseBtn;
    public Transform NoteContainer;
    /// <summary>The desk's history button and its unread-count label.</summary>
    public GameObject ShowBtn;
    public TMPro.TMP_Text NoteCount;

    /// <summary>Unfolds the history.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Unfold()
    {
        CloseBtn?.SetActive(true);
    }

    /// <summary>Folds the history.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Fold()
    {
        CloseBtn?.SetActive(false);
    }

    /// <summary>The history button's handler: unfolds the history, or folds it when it is unfolded.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        if (CloseBtn != null && CloseBtn.activeSelf)
        {
            Fold();
        }
        else
        {
            Unfold();
        }
    }
}
