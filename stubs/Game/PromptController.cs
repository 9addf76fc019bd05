// Stand-in for the game's PromptController (a message prompt): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class PromptController : MonoBehaviour
{
    /// <summary>The prompt's message.</summary>
    public TMP_Text Content;
    /// <summary>Whether the prompt closes on its cancel action, and that action.</summary>
    public bool EnableCancel;
    public InputActionReference CancelAction;

    /// <summary>Shows the prompt with its message.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(string content)
    {
        if (Content != null)
        {
            Content.text = content;
        }

        gameObject.SetActive(true);
    }
}
