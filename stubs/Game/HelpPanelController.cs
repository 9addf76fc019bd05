// Stand-in for the game's HelpPanelController (the help panel and its slides): only the members the plug-in uses.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;

public class HelpPanelController : PanelBase
{
    /// <summary>One page of a help slide show: its text, and the image resource it shows.</summary>
    public class Slide
    {
        public string text;
        public string res;
    }

    /// <summary>The slide shows by type (set by whoever builds the panel).</summary>
    public Dictionary<string, Slide[]> slides = new Dictionary<string, Slide[]>();
    /// <summary>The shown slide show's title, and the index of its shown page.</summary>
    public TMP_Text Title;
    public int targetItem;

    private string _type = string.Empty;

    /// <summary>The pages of a slide show; null when there is none of that type.</summary>
    public Slide[] GetSlides(string type)
    {
        return type != null && slides.TryGetValue(type, out var pages) ? pages : null;
    }

    /// <summary>Opens the help panel.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnShow()
    {
        gameObject.SetActive(true);
    }

    /// <summary>Opens the panel on the first page of a slide show.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowSlide(string type)
    {
        _type = type ?? string.Empty;
        targetItem = 0;
        gameObject.SetActive(true);
    }

    /// <summary>Goes to the previous page.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPrev()
    {
        if (targetItem > 0)
        {
            targetItem--;
        }
    }

    /// <summary>Goes to the next page.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNext()
    {
        var pages = GetSlides(_type);
        if (pages != null && targetItem < pages.Length - 1)
        {
            targetItem++;
        }
    }
}
