// Stand-in for the game's UserArchiveNameInputController (the save-name dialog): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.UI;

public class UserArchiveNameInputController : PanelBase
{
    /// <summary>The name field and the dialog's buttons.</summary>
    public TMP_InputField Input;
    public Button Confirm;
    public Button Cancel;

    /// <summary>Shows the dialog with a name.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(string name)
    {
        if (Input != null)
        {
            Input.text = name;
        }

        gameObject.SetActive(true);
    }

    /// <summary>Starts editing the name: the field takes focus.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowInput()
    {
        Input?.Select();
    }

    /// <summary>The name field changed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNameChanged(string name)
    {
    }

    /// <summary>Unity's disable message: the dialog closes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDisable()
    {
        base.OnDisable();
    }
}
