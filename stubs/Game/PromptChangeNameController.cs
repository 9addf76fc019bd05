// Stand-in for the game's PromptChangeNameController (the rename dialog): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.UI;

public class PromptChangeNameController : PanelBase
{
    /// <summary>The dialog's title, name field, illegal-name tips and buttons.</summary>
    public TMP_Text Prompt;
    public TMP_InputField Input;
    public TMP_Text IllegalTips;
    public Button Confirm;
    public Button Cancel;
    /// <summary>The pending answer while the dialog is shown; null once it is answered.</summary>
    public object showPromise;

    /// <summary>Shows the dialog with the current name.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(string name)
    {
        if (Input != null)
        {
            Input.text = name;
        }

        IllegalTips?.gameObject.SetActive(false);
        showPromise = new object();
        gameObject.SetActive(true);
    }

    /// <summary>The name field changed: earlier tips no longer apply.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNameChanged(string name)
    {
        IllegalTips?.gameObject.SetActive(false);
    }

    /// <summary>Confirm: a blank name shows the illegal-name tips and keeps the dialog open; any other closes it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnConfirm()
    {
        if (string.IsNullOrWhiteSpace(Input?.text))
        {
            IllegalTips?.gameObject.SetActive(true);
            return;
        }

        gameObject.SetActive(false);
    }

    /// <summary>Unity's disable message: the dialog is answered.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDisable()
    {
        base.OnDisable();
        showPromise = null;
    }
}
