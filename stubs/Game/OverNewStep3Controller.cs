// Stand-in for the game's OverNewStep3Controller (the end of game's result step): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class OverNewStep3Controller : MonoBehaviour
{
    public TMP_Text ExtraText;
    public TMP_Text PointText;

    /// <summary>Back to the main menu: the end of game closes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnMain()
    {
        for (var parent = transform; parent != null; parent = parent.parent)
        {
            var controller = parent.GetComponent<OverNewController>();
            if (controller != null)
            {
                controller.Hide();
                return;
            }
        }
    }
}
