/*
 * Example host: does Word's part on the Word stand-in. It starts the add-in, types a few trigger
 * paragraphs as a user would (each ended with Enter) and prints the document's paragraphs.
 */
using System;
using System.Text;
using Microsoft.Office.Interop.Word;

namespace ExampleHost
{
    internal static class Program
    {
        private static void Main()
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var app = new Application();
            new CaptionRefAssist.ThisAddIn(app).Startup();

            foreach (var line in new[] { "#fig Results", "#\u05D0\u05D9 \u05EA\u05D5\u05E6\u05D0\u05D5\u05EA", "#fig Second run" })
            {
                app.Selection.TypeText(line);
                app.Selection.TypeParagraph();
            }

            var paragraphs = app.ActiveDocument.Paragraphs;
            for (int i = 1; i <= paragraphs.Count; i++)
            {
                var range = paragraphs[i].Range;
                Console.WriteLine("{0} [{1}] {2}", i, range.ParagraphFormat.ReadingOrder == WdReadingOrder.wdReadingOrderRtl ? "RTL" : "LTR", range.Text.TrimEnd('\r'));
            }
        }
    }
}
