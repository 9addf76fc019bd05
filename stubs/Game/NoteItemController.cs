// Stand-in for the game's NoteItemController (one item of the notification history): only the members the plug-in uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.UI;

public class NoteItemController : Button
{
    /// <summary>The note the item shows, and its text.</summary>
    public Note Note;
    public TMP_Text Text;

    /// <summary>Formats the note's text into the item's label.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FormatText(string text)
    {
        if (Text != null)
        {
            Text.text = text;
        }
    }
}
