// Stand-in for the game's SoundSliderController (the sound volume slider and its mute toggle): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SoundSliderController : MonoBehaviour
{
    public Slider slider;
    public Toggle toggle;
    /// <summary>The row's title and the displayed volume.</summary>
    public TMP_Text Title;
    public TMP_Text value;

    /// <summary>Unity's start message.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }
}
