/*
 * The text decisions behind captions and references: filter words for the reference picker,
 * spacing after a caption's number, when a caption is Hebrew and right-to-left, the language of
 * its number, whether its fields need an update, and whether a new paragraph must follow it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CaptionRefAssist.Licensing
{
    public static class TriggerCore
    {
        /// <summary>The filter's words; a blank filter gives none.</summary>
        public static string[] SplitFilter(string filter)
        {
            return (filter ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// True when every filter word occurs, ignoring case, in the item's text after its label,
        /// so a word of the label itself does not match every item.
        /// </summary>
        public static bool CaptionMatchesFilter(string item, string label, string[] parts)
        {
            if (item == null) return false;
            var text = !string.IsNullOrEmpty(label) && item.StartsWith(label, StringComparison.Ordinal) ? item.Substring(label.Length) : item;
            return parts == null || parts.All(p => text.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Spacing of the text after the number: doubled spaces become one, and a leading period is
        /// followed by exactly one space. ". Results" is already normal and comes back unchanged.
        /// </summary>
        public static string NormalizeCaptionSpacing(string textAfterNumber)
        {
            if (string.IsNullOrEmpty(textAfterNumber)) return textAfterNumber;
            var text = Regex.Replace(textAfterNumber, "  +", " ");
            if (!text.StartsWith(".")) return text;
            var title = text.Substring(1).TrimStart(' ');
            return title.Length == 0 ? text : ". " + title;
        }

        public static bool IsHebrewCaption(string label, string title)
        {
            return StringsHebrew.IsHebrew(label) || StringsHebrew.IsHebrew(title);
        }

        /// <summary>A Hebrew title makes the caption paragraph right-to-left.</summary>
        public static bool CaptionNeedsParagraphFormat(string label, string title)
        {
            return StringsHebrew.IsHebrew(title);
        }

        /// <summary>The Word language id of the caption number: Hebrew (1037) for a Hebrew caption, else English US (1033).</summary>
        public static int CaptionNumberLanguageId(string label, string title)
        {
            return IsHebrewCaption(label, title) ? 1037 : 1033;
        }

        /// <summary>A Hebrew caption's number changed language, so its fields are updated at once.</summary>
        public static bool CaptionNeedsFieldUpdate(string label, string title)
        {
            return IsHebrewCaption(label, title);
        }

        /// <summary>No next paragraph, or one with text, needs a new one; an empty one is reused.</summary>
        public static bool NeedsNewParagraphAfterCaption(string nextText)
        {
            return nextText == null || nextText.TrimEnd('\r').Length > 0;
        }
    }
}
