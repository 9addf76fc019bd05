/*
 * Speaks the text of the speech bubbles shown over cards, rites and thoughts. Each handler passes
 * its owner object, bubble object and text component to HandleShown. HandleShown speaks the
 * normalized text only when all three are active and enabled, and logs every outcome under a kind
 * prefix. When a card's bubble is not showing but the card is the player's current ithink card,
 * the content passed in by the caller is spoken instead. Exceptions are caught and logged.
 */
using System;
using SultansGameAccessibility.Speech;
using SultansGameAccessibility.Unity;
using TMPro;
using UnityEngine;

namespace SultansGameAccessibility.Modules;

public sealed class DesktopStoryBubbleNarrationModule
{
    private readonly ISpeechOutput _speech;
    private readonly Action<string> _diagnostic;

    public DesktopStoryBubbleNarrationModule(ISpeechOutput speech, Action<string> diagnostic)
    {
        _speech = speech ?? throw new ArgumentNullException(nameof(speech));
        _diagnostic = diagnostic ?? throw new ArgumentNullException(nameof(diagnostic));
    }

    internal void HandleCardShown(CardController controller, string submittedContent)
    {
        HandleShown(controller?.gameObject, controller?.Pop, controller?.PopText, "CARD", controller, submittedContent);
    }

    internal void HandleRiteShown(RiteController controller)
    {
        HandleShown(controller?.gameObject, controller?.Pop, controller?.PopText, "RITE");
    }

    internal void HandleThinkShown(ThinkController controller)
    {
        HandleShown(controller?.gameObject, controller?.Pop, controller?.PopText, "THINK");
    }

    /// <summary>
    /// possibleIThinkCard and submittedContent are supplied only on the card path; rites and
    /// thoughts leave them null, so their fallback never applies.
    /// </summary>
    private void HandleShown(GameObject owner, GameObject bubble, TMP_Text content, string kind, CardController possibleIThinkCard = null, string submittedContent = null)
    {
        try
        {
            if (owner == null || !owner.activeInHierarchy || bubble == null || !bubble.activeInHierarchy
                || content == null || content.gameObject == null || !content.enabled
                || !content.gameObject.activeInHierarchy)
            {
                // This fallback applies only when the bubble context is inactive; when the bubble
                // is showing, its own text is read even for the ithink card.
                if (IsCurrentIThinkCard(possibleIThinkCard))
                {
                    SpeakIThinkCardContent(submittedContent);
                    return;
                }
                Log(kind + "_BUBBLE_CONTEXT_INACTIVE");
                return;
            }
            string text = NativeButtonTextReader.Normalize(content.text);
            // Text that normalizes to an empty string is logged and not spoken.
            if (text.Length == 0)
            {
                Log(kind + "_BUBBLE_TEXT_MISSING");
                return;
            }
            bool spoken = _speech.Speak(text, true);
            Log(spoken ? kind + "_BUBBLE_SPEECH_OK length=" + text.Length.ToString() : kind + "_BUBBLE_SPEECH_FAILED");
        }
        catch (Exception ex)
        {
            Log(kind + "_BUBBLE_HANDLER_FAILED:" + ex.GetType().Name);
        }
    }

    private void SpeakIThinkCardContent(string submittedContent)
    {
        string text = NativeButtonTextReader.Normalize(submittedContent);
        if (text.Length == 0)
        {
            Log("ITHINK_CARD_BUBBLE_TEXT_MISSING source=argument");
            return;
        }
        bool spoken = _speech.Speak(text, true);
        Log(spoken ? "ITHINK_CARD_BUBBLE_SPEECH_OK source=argument length=" + text.Length.ToString() : "ITHINK_CARD_BUBBLE_SPEECH_FAILED source=argument");
    }

    /// <summary>
    /// Requires a positive uid on both sides, so cards with a uid of zero or less never count as
    /// the current ithink card.
    /// </summary>
    private static bool IsCurrentIThinkCard(CardController controller)
    {
        Card card = controller?.card;
        Card thought = GameApplication.player?.ithink_card;
        return card != null && thought != null && card.uid > 0 && card.uid == thought.uid;
    }

    private void Log(string message)
    {
        try { _diagnostic(message); } catch { }
    }
}
