/*
 * The Hebrew caption labels and their short aliases, written as Unicode escapes, and the test for
 * Hebrew text that switches the dialogs to right-to-left.
 */
namespace CaptionRefAssist
{
    public static class StringsHebrew
    {
        public static string HB_Figure() => "\u05D0\u05D9\u05D5\u05E8";
        public static string HB_FigShort() => "\u05D0\u05D9";
        public static string HB_Table() => "\u05D8\u05D1\u05DC\u05D4";
        public static string HB_TblShort() => "\u05D8\u05D1";
        public static string HB_Picture() => "\u05EA\u05DE\u05D5\u05E0\u05D4";
        public static string HB_PicShort() => "\u05EA\u05DE";
        public static string HB_Map() => "\u05DE\u05E4\u05D4";
        public static string HB_Diagram() => "\u05EA\u05E8\u05E9\u05D9\u05DD";
        public static string HB_DiagShort() => "\u05EA\u05E8";
        public static string HB_Appendix() => "\u05E0\u05E1\u05E4\u05D7";
        public static string HB_AppShort() => "\u05E0\u05E1";

        /// <summary>True when the text holds a letter of the Hebrew block.</summary>
        public static bool IsHebrew(string text)
        {
            if (text == null) return false;
            foreach (var c in text)
                if (c >= '\u05D0' && c <= '\u05EA') return true;
            return false;
        }
    }
}
