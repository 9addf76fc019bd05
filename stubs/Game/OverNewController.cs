// Stand-in for the game's OverNewController (the end of game, stage by stage): only the members the plug-in uses.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class OverNewController : MonoBehaviour
{
    /// <summary>The stages of the end of game, in the order DoNext walks them.</summary>
    public enum Stage
    {
        INIT,
        CG_STEP,
        STORY_STEP,
        STORY_END,
        RESULT,
    }

    public Stage stage;

    /// <summary>True when the end of game is replayed from the gallery's records.</summary>
    public bool isRecord;

    public OverNewStep1Controller overNewStep1Controller;
    public OverNewStep2Controller overNewStep2Controller;
    public OverNewStep2StoryController overNewStep2StoryController;
    public OverNewStep3Controller overNewStep3Controller;

    /// <summary>The result step's button back to the main menu.</summary>
    public GameObject MainMenuButton;

    /// <summary>The init coroutine: shows the opening step, waits a frame, and ends.</summary>
    public IEnumerator DoInit()
    {
        return new _DoInit_d__18(0) { __4__this = this };
    }

    /// <summary>Moves to the next stage. The story starts at once; the after-story and the result
    /// report through OnAfterStoryShowed and OnResultShowed once they have shown.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void DoNext()
    {
        switch (stage)
        {
            case Stage.INIT:
                stage = Stage.CG_STEP;
                SetShown(overNewStep1Controller, false);
                SetShown(overNewStep2Controller, true);
                break;
            case Stage.CG_STEP:
                stage = Stage.STORY_STEP;
                SetShown(overNewStep2Controller, false);
                StartStory();
                break;
            case Stage.STORY_STEP:
                stage = Stage.STORY_END;
                if (overNewStep2StoryController != null)
                    overNewStep2StoryController.ShowPage(0);
                break;
            case Stage.STORY_END:
                stage = Stage.RESULT;
                SetShown(overNewStep2StoryController, false);
                SetShown(overNewStep3Controller, true);
                break;
        }
    }

    /// <summary>Shows the story step.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void StartStory()
    {
        SetShown(overNewStep2StoryController, true);
    }

    /// <summary>The after-story text has finished showing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnAfterStoryShowed()
    {
    }

    /// <summary>The result has finished showing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnResultShowed()
    {
    }

    /// <summary>Closes the end of game.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    private static void SetShown(Component step, bool shown)
    {
        if (step != null)
            step.gameObject.SetActive(shown);
    }

    /// <summary>The compiler's state machine behind DoInit, as the interop layer exposes it.</summary>
    public sealed class _DoInit_d__18 : IEnumerator, IDisposable
    {
        public int __1__state;
        public object __2__current;
        public OverNewController __4__this;

        public _DoInit_d__18(int __1__state)
        {
            this.__1__state = __1__state;
        }

        public object Current => __2__current;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool MoveNext()
        {
            switch (__1__state)
            {
                case 0:
                    __4__this.stage = Stage.INIT;
                    SetShown(__4__this.overNewStep1Controller, true);
                    __2__current = null;
                    __1__state = 1;
                    return true;
                default:
                    __1__state = -1;
                    return false;
            }
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
