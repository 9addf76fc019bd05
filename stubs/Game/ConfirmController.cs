// Stand-in for the game's ConfirmController (a confirmation dialog): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.UI;

public class ConfirmController : PanelBase
{
    /// <summary>The question, and the confirm and cancel buttons' labels and icons.</summary>
    public TMP_Text Content;
    public TMP_Text ConfirmText;
    public TMP_Text CancelText;
    public Image ConfirmIcon;
    public Image CancelIcon;

    /// <summary>Shows the dialog with its question.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(string content)
    {
        if (Content != null)
        {
            Content.text = content;
        }

        gameObject.SetActive(true);
    }

    /// <summary>Answers the dialog (true: confirmed) and closes it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Done(bool result)
    {
        gameObject.SetActive(false);
    }
}
