// Stand-in for the game's AchievementNotifyController (the achievement pop-up): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using UnityEngine;

public class AchievementNotifyController : MonoBehaviour
{
    /// <summary>What a pop-up announces.</summary>
    public class Notice
    {
        public int id;
    }

    /// <summary>The pop-up being shown; null when none is.</summary>
    public Notice Current;

    /// <summary>Shows a pop-up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Notice notice)
    {
        Current = notice;
        gameObject.SetActive(true);
    }

    /// <summary>The pop-up's entrance animation has finished; it stays on screen.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAnimationDone()
    {
    }
}
