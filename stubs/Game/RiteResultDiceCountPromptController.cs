// Stand-in for the game's RiteResultDiceCountPromptController (the dice count prompt: add gold or redraw): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.UI;

public class RiteResultDiceCountPromptController : PanelBase
{
    /// <summary>True while the prompt takes no input (e.g. during its animation).</summary>
    public bool BlockAction;

    /// <summary>The dice count rolled.</summary>
    public int CurrentCount;

    /// <summary>The count the rite needs.</summary>
    public int LowTargetCount;

    /// <summary>Gold left to add.</summary>
    public int GoldTotalCount;

    /// <summary>Gold added and not yet confirmed.</summary>
    public int GoldAddCount;

    /// <summary>Redraws left.</summary>
    public int RedrawTotalCount;

    /// <summary>True while a redraw is chosen and not yet confirmed.</summary>
    public bool RedrawUsed;

    public TMP_Text Tips;

    public Button GoldButton;
    public Button GoldConfirmButton;
    public Button GoldCancelButton;
    public Button RedrawButton;
    public Button RedrawConfirmButton;
    public Button RedrawCancelButton;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>The prompt's opening animation finished.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnAnimationDone()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>Confirm on the prompt: it closes with the count as it stands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnConfirm()
    {
        Hide();
    }

    /// <summary>Adds one gold to the count, pending confirmation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnGoldAdd()
    {
        if (GoldTotalCount <= 0)
            return;
        GoldTotalCount--;
        GoldAddCount++;
        SetPendingButtons(GoldConfirmButton, GoldCancelButton, true);
    }

    /// <summary>Takes back the gold added.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnGoldCancel()
    {
        GoldTotalCount += GoldAddCount;
        GoldAddCount = 0;
        SetPendingButtons(GoldConfirmButton, GoldCancelButton, false);
    }

    /// <summary>Spends the gold added and closes the prompt.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnGoldConfirm()
    {
        CurrentCount += GoldAddCount;
        GoldAddCount = 0;
        SetPendingButtons(GoldConfirmButton, GoldCancelButton, false);
        Hide();
    }

    /// <summary>Chooses a redraw, pending confirmation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRedraw()
    {
        if (RedrawTotalCount <= 0)
            return;
        RedrawUsed = true;
        SetPendingButtons(RedrawConfirmButton, RedrawCancelButton, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRedrawCancel()
    {
        RedrawUsed = false;
        SetPendingButtons(RedrawConfirmButton, RedrawCancelButton, false);
    }

    /// <summary>Spends a redraw and closes the prompt.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRedrawConfirm()
    {
        RedrawTotalCount--;
        RedrawUsed = false;
        SetPendingButtons(RedrawConfirmButton, RedrawCancelButton, false);
        Hide();
    }

    private static void SetPendingButtons(Button confirm, Button cancel, bool shown)
    {
        if (confirm != null)
            confirm.gameObject.SetActive(shown);
        if (cancel != null)
            cancel.gameObject.SetActive(shown);
    }
}
