using System;
using System.Collections.Generic;
using CaptionRefAssist.Licensing;
using Microsoft.Office.Interop.Word;
using Xunit;
using static CaptionRefAssist.Tests.TestSupport;

namespace CaptionRefAssist.Tests
{
    public class CaptionTests
    {
        private const string HebrewFigureAlias = "\u05D0\u05D9";
        private const string HebrewResults = "\u05EA\u05D5\u05E6\u05D0\u05D5\u05EA";

        [Fact]
        public void Typed_caption_triggers_become_numbered_captions_in_place()
        {
            var app = StartWord(out _);
            Type(app, "#fig Results", "#fig Second run", "#pic Photo");

            var doc = app.ActiveDocument;
            Assert.Equal(4, doc.Paragraphs.Count);
            Assert.Equal("Figure 1. Results", Para(app, 1));
            Assert.Equal("Figure 2. Second run", Para(app, 2));
            Assert.Equal("Picture 1. Photo", Para(app, 3));
            Assert.Equal("", Para(app, 4));
            Assert.Equal(WdReadingOrder.wdReadingOrderLtr, doc.Paragraphs[1].Range.ParagraphFormat.ReadingOrder);
            Assert.Equal(doc.Paragraphs[4].Range.Start, app.Selection.Start);
            Assert.Equal(app.Selection.Start, app.Selection.End);
        }

        [Fact]
        public void Hebrew_trigger_gives_a_right_to_left_caption_in_Hebrew()
        {
            var app = StartWord(out _);
            Type(app, "#" + HebrewFigureAlias + " " + HebrewResults);

            var para = app.ActiveDocument.Paragraphs[1].Range;
            Assert.Equal(StringsHebrew.HB_Figure() + " 1. " + HebrewResults, Para(app, 1));
            Assert.Equal(2, app.ActiveDocument.Paragraphs.Count);
            Assert.Equal(WdReadingOrder.wdReadingOrderRtl, para.ParagraphFormat.ReadingOrder);
            Assert.Equal(WdLanguageID.wdHebrew, Range(app, para.End - 1 - HebrewResults.Length, para.End - 1).LanguageID);
            Assert.Equal(WdLanguageID.wdHebrew, para.Fields[1].Result.LanguageID);
        }

        [Fact]
        public void Caption_dialog_path_finds_the_table_at_the_cursor_and_captions_it_above()
        {
            var app = new Application();
            Type(app, "a", "b", "after");
            var table = app.ActiveDocument.Tables.Add(Range(app, 0, 4));
            object lbl = "Table", old = ". Old", none = "", below = WdCaptionPosition.wdCaptionPositionBelow, no = false;
            app.ActiveDocument.Paragraphs[3].Range.InsertCaption(ref lbl, ref old, ref none, ref below, ref no);
            app.Selection.SetRange(1, 1);

#pragma warning disable 618
            var target = CaptionService.FindCaptionTarget(app);
#pragma warning restore 618
            Assert.Equal(table.Range.Start, target.Start);
            CaptionService.InsertNativeCaption(app, "Table", "  " + HebrewResults + " ", target, WdCaptionPosition.wdCaptionPositionAbove);

            // The new caption is formatted, not the later one of the same label.
            Assert.Equal("Table 1. " + HebrewResults, Para(app, 1));
            Assert.Equal(WdReadingOrder.wdReadingOrderRtl, app.ActiveDocument.Paragraphs[1].Range.ParagraphFormat.ReadingOrder);
            Assert.Equal("a", Para(app, 2));
            Assert.Equal("after", Para(app, 4));
            Assert.Equal("Table 2. Old", Para(app, 5));
            Assert.Equal(WdReadingOrder.wdReadingOrderLtr, app.ActiveDocument.Paragraphs[5].Range.ParagraphFormat.ReadingOrder);
            Assert.Equal(app.ActiveDocument.Paragraphs[2].Range.Start, table.Range.Start);
        }

        [Fact]
        public void FindCaptionTarget_takes_a_selected_picture_then_one_just_before_the_cursor_then_the_cursor()
        {
            var app = new Application();
            Type(app, "x", "text", "more");
            var picture = app.ActiveDocument.InlineShapes.AddPicture("p.png", Range(app, 0, 0));
#pragma warning disable 618
            app.Selection.SetRange(0, 2);
            Assert.Equal(picture.Range.Start, CaptionService.FindCaptionTarget(app).Start);

            int second = app.ActiveDocument.Paragraphs[2].Range.Start;
            app.Selection.SetRange(second, second);
            var nearby = CaptionService.FindCaptionTarget(app);
            Assert.Equal(picture.Range.Start, nearby.Start);
            Assert.Equal(picture.Range.End, nearby.End);

            int third = app.ActiveDocument.Paragraphs[3].Range.Start;
            app.Selection.SetRange(third + 1, third + 3);
            var fallback = CaptionService.FindCaptionTarget(app);
#pragma warning restore 618
            Assert.Equal(third + 1, fallback.Start);
            Assert.Equal(third + 1, fallback.End);
        }

        [Fact]
        public void FindLastInsertedCaptionRange_gives_the_paragraph_of_the_labels_last_number()
        {
            var app = StartWord(out _);
            Type(app, "#fig Results", "#fig Second run");

#pragma warning disable 618
            var found = CaptionService.FindLastInsertedCaptionRange(app, "Figure", Range(app, 0, 0));
            Assert.Equal("Figure 2. Second run\r", found.Text);
            Assert.Null(CaptionService.FindLastInsertedCaptionRange(app, "Table", Range(app, 0, 0)));
            Assert.Null(CaptionService.FindLastInsertedCaptionRange(app, "Figure", null));
#pragma warning restore 618
        }

        [Fact]
        public void Reference_trigger_filters_the_captions_and_inserts_a_reference_to_the_choice()
        {
            var app = StartWord(out var addIn);
            Type(app, "#fig Results", "#fig Second run");
            object label = "Figure";
            var items = (Array)app.ActiveDocument.GetCrossReferenceItems(ref label);

            var parts = TriggerCore.SplitFilter(" SECOND  run ");
            var matches = new List<int>();
            for (int i = items.GetLowerBound(0); i <= items.GetUpperBound(0); i++)
                if (TriggerCore.CaptionMatchesFilter((string)items.GetValue(i), "Figure", parts)) matches.Add(i);
            Assert.Equal(new[] { 2 }, matches);

            int start = app.Selection.Start;
            app.Selection.TypeText("@fig second");
            addIn.InsertReference("Figure", matches[0], start, app.Selection.Start);

            Assert.Equal("Figure 2", Para(app, 3));
            Assert.Equal(WdFieldType.wdFieldRef, app.ActiveDocument.Paragraphs[3].Range.Fields[1].Type);
        }

        [Fact]
        public void Trigger_rules_for_filters_spacing_language_and_the_trailing_paragraph()
        {
            // An empty filter matches all; the label itself is not matched as a title word.
            Assert.True(TriggerCore.CaptionMatchesFilter("Figure 1. Results", "Figure", TriggerCore.SplitFilter("")));
            Assert.False(TriggerCore.CaptionMatchesFilter("Figure 1. Results", "Figure", TriggerCore.SplitFilter("figure")));
            Assert.False(TriggerCore.CaptionMatchesFilter("Figure 1. Results", "Figure", TriggerCore.SplitFilter("results other")));

            Assert.Equal(". Results", TriggerCore.NormalizeCaptionSpacing(".  Results"));
            Assert.Equal(". A b", TriggerCore.NormalizeCaptionSpacing(". A  b"));
            Assert.Equal(". Results", TriggerCore.NormalizeCaptionSpacing(". Results"));

            Assert.True(TriggerCore.IsHebrewCaption(StringsHebrew.HB_Figure(), "Results"));
            Assert.False(TriggerCore.CaptionNeedsParagraphFormat(StringsHebrew.HB_Figure(), "Results"));
            Assert.True(TriggerCore.CaptionNeedsParagraphFormat("Figure", HebrewResults));
            Assert.Equal(1033, TriggerCore.CaptionNumberLanguageId("Figure", "Results"));

            Assert.True(TriggerCore.NeedsNewParagraphAfterCaption(null));
            Assert.False(TriggerCore.NeedsNewParagraphAfterCaption("\r"));
            Assert.True(TriggerCore.NeedsNewParagraphAfterCaption("More\r"));
        }
    }
}
