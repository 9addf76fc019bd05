// Stand-in for the game's WizardController (the tutorial wizard's prompt and options): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WizardController : MonoBehaviour
{
    /// <summary>The wizard's prompt and the container of its options.</summary>
    public TMP_Text Prompt;
    public RectTransform OptionsContainer;

    /// <summary>The overlay of the Sudan's cards, with the days left and the progress number.</summary>
    public GameObject ShowSudanCard;
    public TMP_Text LifeText;
    public TMP_Text Number;

    /// <summary>Shows the overlay of the Sudan's cards.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowAllSudanCard()
    {
        if (ShowSudanCard != null)
        {
            ShowSudanCard.SetActive(true);
        }
    }

    /// <summary>Hides the overlay of the Sudan's cards.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideAllSudanCard()
    {
        if (ShowSudanCard != null)
        {
            ShowSudanCard.SetActive(false);
        }
    }

    /// <summary>Unity's enable message: the wizard appears.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable()
    {
    }

    /// <summary>Unity's disable message: the wizard goes away.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDisable()
    {
    }

    /// <summary>Shows a new prompt.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPrompt(string prompt)
    {
        if (Prompt != null)
        {
            Prompt.text = prompt;
        }
    }

    /// <summary>Shows the given options on the option items under OptionsContainer, in order; the rest are hidden.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetOptions(string[] options)
    {
        if (OptionsContainer == null)
        {
            return;
        }

        var items = OptionsContainer.GetComponentsInChildren<WizardOptionController>(true);
        for (int index = 0; index < items.Length; index++)
        {
            bool shown = options != null && index < options.Length;
            if (shown && items[index].Text != null)
            {
                items[index].Text.text = options[index];
            }

            items[index].gameObject.SetActive(shown);
        }
    }

    /// <summary>Selects the first shown option.</summary>
    public void SelectFirstOption()
    {
        if (OptionsContainer == null)
        {
            return;
        }

        var items = OptionsContainer.GetComponentsInChildren<WizardOptionController>(false);
        for (int index = 0; index < items.Length; index++)
        {
            var selectable = items[index].GetComponentInChildren<Selectable>(false);
            if (selectable != null)
            {
                selectable.Select();
                return;
            }
        }
    }
}
