// Stand-in for the game's SudanBreakerNewController (the Sudan's notice that waits for a click): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class SudanBreakerNewController : MonoBehaviour
{
    public TMP_Text Notice;

    /// <summary>Set while the controller waits for a click; cleared when the click comes.</summary>
    public object ClickPromise;

    /// <summary>Checks the notice: it shows when it has text.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ValidateNotice()
    {
        if (Notice != null)
            Notice.gameObject.SetActive(!string.IsNullOrEmpty(Notice.text));
    }

    /// <summary>Starts waiting for a click.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void WaitClick()
    {
        ClickPromise = new object();
    }

    /// <summary>The click: ends the wait.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnPointerClick()
    {
        ClickPromise = null;
    }

    /// <summary>Unity's destroy message.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDestroy()
    {
        ClickPromise = null;
    }
}
