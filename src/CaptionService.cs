/*
 * Inserts numbered Word captions with Range.InsertCaption and then fixes their language, reading
 * order, fonts, spacing and trailing paragraph. InsertCaptionInPlace deletes a trigger, inserts
 * the caption at that spot and finds its paragraph. It then runs ApplyCaptionFormatting, which
 * calls FindSeqFieldResult and NormalizeCaptionSpacingAfterField, and ends with
 * EnsureSingleTrailingParagraph to place the cursor. InsertNativeCaption captions a given target
 * and searches a window of text for the new SEQ field. Each insertion is wrapped in one custom
 * undo record, and almost every COM call is guarded so a failing step is skipped rather than
 * thrown. Decisions about Hebrew, number language, field updates and new paragraphs come from
 * TriggerCore.
 */
using System;
using System.Reflection;
using Microsoft.Office.Interop.Word;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist
{
    public static partial class CaptionService
    {
        /// <summary>
        /// Tries the helpers in a fixed order and returns the first hit: a selected object, a
        /// selected table, an inline image in the current or previous paragraph, a table in the
        /// previous paragraph, then a floating shape anchored within 500 characters. If none
        /// matches it still returns a range, never null.
        /// </summary>
        [Obsolete("In-place: # trigger never scans for objects; use InsertCaptionInPlace. Kept for compat only.")]
        public static Range FindCaptionTarget(Application app)
        {
            if (TrySelectedObject(app, out Range r)) return r;
            if (TrySelectedTable(app, out r)) return r;
            if (TryNearbyInlineImage(app, out r)) return r;
            if (TryNearbyTable(app, out r)) return r;
            if (TryNearbyFloatingShape(app, out r)) return r;

            // Fallback: collapsed range at the start of the cursor
            var fallback = app.Selection.Range.Duplicate;
            // Collapsing to the start makes the fallback an insertion point, so the caption is
            // placed at the cursor and not around the selected text.
            object dir = WdCollapseDirection.wdCollapseStart;
            fallback.Collapse(ref dir);
            return fallback;
        }

        /// <summary>
        /// Registers the label first, then inserts a caption at the target and formats the caption
        /// paragraph it finds afterwards.
        /// </summary>
        public static void InsertNativeCaption(Application app, string label, string title, Range target, WdCaptionPosition position = WdCaptionPosition.wdCaptionPositionBelow)
        {
            AliasService.EnsureLabelExists(app.ActiveDocument, label);

            // The custom undo record groups the insertion and all formatting edits into one Undo
            // step, and the finally block closes it even if InsertCaption throws.
            var undo = app.UndoRecord;
            undo.StartCustomRecord("Insert Caption");
            Range capParaRange = null;
            try
            {
                var trimmed = (title ?? "").Trim();
                // A title of "  Results " becomes ". Results", giving "Figure 3. Results"; an
                // empty or blank title leaves just the label and number.
                var titlePart = string.IsNullOrEmpty(trimmed) ? "" : ". " + trimmed;
                object lbl = label, sep = titlePart, missing = "", pos = position, exclude = false;
                var targetStart = target.Start;
                target.InsertCaption(ref lbl, ref sep, ref missing, ref pos, ref exclude);

                // Find the caption paragraph and locate the SEQ field
                // Search from target start to end (covers the new caption which is near target)
                try
                {
                    var doc = app.ActiveDocument;
                    // The search window runs from 1000 characters before the target to 2000 after
                    // it, clamped to the document; a target at 300–350 in a long document searches
                    // 0–2350.
                    var searchFrom = System.Math.Max(0, target.Start - 1000);
                    var searchTo = System.Math.Min(doc.Content.End, target.End + 2000);
                    object sfrom = searchFrom, sto = searchTo;
                    var searchRange = doc.Range(ref sfrom, ref sto);
                    Range fieldResult = null;
                    // The new caption starts at or after where the target began (above it, the
                    // target moves down), so the first matching SEQ field from there is used.
                    foreach (Field f in searchRange.Fields)
                    {
                        try
                        {
                            // A field matches when its code text contains "SEQ " followed by the
                            // label; fields that throw on access are skipped.
                            if (f.Type == WdFieldType.wdFieldSequence && f.Code != null
                                && f.Code.Text.Contains("SEQ " + label) && f.Result.Start >= targetStart)
                            {
                                fieldResult = f.Result; // content range of SEQ field (the number)
                                break;
                            }
                        }
                        catch { }
                    }
                    // The caption paragraph is taken as the paragraph holding the number's result
                    // range.
                    if (fieldResult != null)
                    {
                        // Extend to the caption paragraph (field result is on the caption para)
                        capParaRange = fieldResult.Paragraphs[1].Range;
                    }
                    else
                    {
                        // Fallback: use the target range itself (paragraph containing the caption)
                        // For wdCaptionPositionBelow, caption goes below the selection —
                        // so the caption paragraph is the sibling after target's paragraph.
                        if (position == WdCaptionPosition.wdCaptionPositionBelow)
                        {
                            // With no SEQ field found, a below-position caption is assumed to be
                            // the paragraph after the target's; if there is no next paragraph, the
                            // null result throws and the target's own paragraph is used.
                            try { capParaRange = target.Paragraphs[1].Next(System.Type.Missing).Range; }
                            catch { capParaRange = target.Paragraphs[1].Range; }
                        }
                        else
                        {
                            capParaRange = target.Paragraphs[1].Range;
                        }
                    }
                }
                catch (Exception) { capParaRange = target.Paragraphs[1].Range; }

                // Apply formatting via paragraph range (immune to range invalidation)
                try
                {
                    // Formatting failures are swallowed, so the inserted caption stays even if its
                    // formatting is only partly applied.
                    if (capParaRange != null)
                    {
                        try { ApplyCaptionFormatting(capParaRange, label, trimmed); } catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }
            finally { undo.EndCustomRecord(); }
        }

        /// <summary>
        /// Replace the trigger text with the full caption directly at its position,
        /// then apply language/paragraph formatting.
        /// </summary>
        public static void InsertCaptionInPlace(Application app, string label, string title, int triggerStart, int triggerEnd)
        {
            // CaptionLabels.Add throws a COMException if the label already exists.
            // Guard so we don't pop an error to the user for the common Hebrew labels
            // that almost every doc already carries.
            AliasService.EnsureLabelExists(app.ActiveDocument, label);

            // One undo record covers trigger deletion, caption insertion, formatting and the added
            // paragraph, so a single Undo reverts them all.
            var undo = app.UndoRecord;
            undo.StartCustomRecord("Insert Caption");
            try
            {
                var doc = app.ActiveDocument;

                // 0) Defensive bounds: clamp indices into [0, content.End]. A bad
                //    trigger.Start or trigger.End can otherwise raise 0x80004005 in
                //    InsertCaption / Range() / Delete().
                var docEnd = 0;
                // If the document end cannot be read, the larger trigger offset is used as the
                // bound so the clamp below does not shrink the range.
                try { docEnd = doc.Content.End; } catch { docEnd = System.Math.Max(triggerEnd, triggerStart); }
                // Example: start -5, end 9999 with document end 120 gives start 0 and end 120; if
                // end falls below start it is raised to start, and then nothing is deleted.
                triggerStart = System.Math.Max(0, System.Math.Min(triggerStart, docEnd));
                triggerEnd = System.Math.Max(triggerStart, System.Math.Min(triggerEnd, docEnd));

                // 1) Delete the trigger text FIRST so subsequent ranges are stable.
                try { if (triggerEnd > triggerStart) { object ds = triggerStart, de = triggerEnd; doc.Range(ref ds, ref de).Delete(); } }
                catch (Exception) { }

                // 2) Build a stable collapsed range at the empty position.
                try { app.Selection.SetRange(triggerStart, triggerStart); }
                catch { }
                // After the deletion, triggerStart is where the trigger used to begin, so a
                // collapsed range there marks the caption spot.
                Range capRange = null;
                try { object ss0 = triggerStart, se0 = triggerStart; capRange = doc.Range(ref ss0, ref se0); }
                catch { capRange = app.Selection.Range.Duplicate; object d0 = WdCollapseDirection.wdCollapseStart; capRange.Collapse(ref d0); }

                // Same title rule as in InsertNativeCaption: blank gives no separator, otherwise
                // ". " plus the trimmed title.
                var trimmed = (title ?? "").Trim();
                var titlePart = string.IsNullOrEmpty(trimmed) ? "" : ". " + trimmed;

                object lbl = label, sep = titlePart, missing = "", pos = WdCaptionPosition.wdCaptionPositionBelow, exclude = false;
                capRange.InsertCaption(ref lbl, ref sep, ref missing, ref pos, ref exclude);

                // 3) Locate the new caption paragraph from the trigger position.
                Range capParaRange = null;
                // The paragraph at triggerStart after insertion is taken as the caption paragraph;
                // if that fails, capRange's paragraph and then the selection's paragraph are
                // tried.
                try { object cs = triggerStart, ce = triggerStart; capParaRange = doc.Range(ref cs, ref ce).Paragraphs[1].Range; }
                catch { }
                if (capParaRange == null)
                {
                    try { capParaRange = capRange.Paragraphs[1].Range; }
                    catch { try { capParaRange = app.Selection.Paragraphs[1].Range; } catch { } }
                }

                // If every lookup failed, capParaRange is null and both this call and the
                // trailing-paragraph step return without changes.
                try { ApplyCaptionFormatting(capParaRange, label, trimmed); } catch (Exception) { }

                // 4) Ensure there is exactly one paragraph between caption and following text.
                try { EnsureSingleTrailingParagraph(app, capParaRange); }
                catch (Exception) { }
            }
            finally { undo.EndCustomRecord(); }
        }

        /// <summary>
        /// Locate the SEQ field result inside the caption paragraph and return a range
        /// covering exactly that number. Returns null if no SEQ field is present.
        /// </summary>
        internal static Range FindSeqFieldResult(Range capParaRange, string label)
        {
            if (capParaRange == null) return null;
            try
            {
                // Unlike the search loop in FindLastInsertedCaptionRange, this returns the first
                // matching field, here in the paragraph. Any failure while listing fields ends in
                // null.
                foreach (Field f in capParaRange.Fields)
                {
                    try
                    {
                        if (f.Type == WdFieldType.wdFieldSequence && f.Code != null
                            && f.Code.Text.Contains("SEQ " + label))
                            return f.Result;
                    }
                    catch { /* per-field guard */ }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Normalize the spacing between the SEQ number and the following text
        /// on the caption paragraph, then re-apply the period after the number.
        /// Returns true if the text was changed.
        /// </summary>
        internal static bool NormalizeCaptionSpacingAfterField(Range capParaRange, string label)
        {
            // Works only on the text after the number, so the number's field itself is never
            // rewritten.
            if (capParaRange == null) return false;

            // 1) Find the SEQ field result, then take the range from just after
            //    result-end to the end of the caption paragraph.
            Range interRange = null;
            Range seqResult = null;
            try
            {
                seqResult = FindSeqFieldResult(capParaRange, label);
                if (seqResult != null)
                {
                    // Collapses to the end of the number, moves the start one more character
                    // forward and stretches the end to the paragraph end, giving the text that
                    // follows the number.
                    interRange = seqResult.Duplicate;
                    object tmpCollapseEnd = WdCollapseDirection.wdCollapseEnd;
                    interRange.Collapse(ref tmpCollapseEnd);
                    object tmpUnits = WdUnits.wdCharacter;
                    object tmpCount = 1;
                    interRange.MoveStart(ref tmpUnits, ref tmpCount);
                    interRange.End = capParaRange.End;
                }
            }
            catch { interRange = null; }

            if (interRange == null) return false;

            // Shave the trailing paragraph-mark char.
            var interCandidate = interRange.Duplicate;
            try
            {
                if (interCandidate.End > interCandidate.Start)
                {
                    object unit = WdUnits.wdCharacter;
                    object tmpCount = -1;
                    interCandidate.MoveEnd(ref unit, ref tmpCount);
                }
            }
            catch { }

            string interText = null;
            try { interText = interCandidate.Text; } catch { interText = null; }

            bool changed = false;
            if (!string.IsNullOrEmpty(interText))
            {
                // TriggerCore decides the spacing, and the text is written back only when it
                // differs by ordinal comparison, so unchanged captions are not edited.
                string normalized = TriggerCore.NormalizeCaptionSpacing(interText);
                if (!string.Equals(normalized, interText, System.StringComparison.Ordinal))
                {
                    try { interCandidate.Text = normalized; changed = true; }
                    catch (Exception) { /* per-range */ }
                }
            }

            // 2) If a period follows the SEQ field, replace it with a plain period.
            try
            {
                Range periodCandidate = null;
                try
                {
                    // If the text was rewritten, the cached number range may be stale, so the
                    // field is looked up again.
                    var afterSeqAnchor = changed ? FindSeqFieldResult(capParaRange, label) : (seqResult ?? FindSeqFieldResult(capParaRange, label));
                    if (afterSeqAnchor != null)
                    {
                        // The period is expected one character past the number's end; the
                        // candidate spans up to two characters, clamped to the paragraph end.
                        var periodStart = afterSeqAnchor.End + 1;
                        var periodEnd = System.Math.Min(periodStart + 2, capParaRange.End);
                        object ps = periodStart, pe = periodEnd;
                        periodCandidate = capParaRange.Document.Range(ref ps, ref pe);
                    }
                }
                catch { periodCandidate = null; }

                // Replace-all of "." with "." is limited to the candidate range by wdFindStop,
                // with formatting cleared on both find and replacement.
                if (periodCandidate != null && periodCandidate.Text.StartsWith("."))
                {
                    var f = periodCandidate.Find;
                    f.ClearFormatting();
                    f.Replacement.ClearFormatting();
                    f.Forward = true;
                    f.Wrap = WdFindWrap.wdFindStop;
                    f.Format = false;
                    f.MatchWildcards = false;
                    f.Text = ".";
                    f.Replacement.Text = ".";
                    // Missing.Value leaves every other Execute argument at Word's default; only
                    // the replace mode is set.
                    object fi = System.Reflection.Missing.Value;
                    object fo = System.Reflection.Missing.Value;
                    object frr = System.Reflection.Missing.Value;
                    object fw = System.Reflection.Missing.Value;
                    object fc = System.Reflection.Missing.Value;
                    object fft = System.Reflection.Missing.Value;
                    object fmw = System.Reflection.Missing.Value;
                    object fml = System.Reflection.Missing.Value;
                    object ftx = System.Reflection.Missing.Value;
                    object fs = System.Reflection.Missing.Value;
                    object fr = WdReplace.wdReplaceAll;
                    object rr = System.Reflection.Missing.Value;
                    object rs = System.Reflection.Missing.Value;
                    object rf = System.Reflection.Missing.Value;
                    object rml = System.Reflection.Missing.Value;
                    f.Execute(ref fi, ref fo, ref frr, ref fw, ref fc, ref fft, ref fmw, ref fml, ref ftx, ref fs, ref fr, ref rr, ref rs, ref rf, ref rml);
                }
            }
            catch (Exception) { }

            // The result reports only the spacing rewrite, not the period replacement, so callers
            // re-find the number only when spacing changed.
            return changed;
        }

        /// <summary>
        /// Apply Hebrew RTL formatting (LanguageID + ReadingOrder) + Hebrew font + field update.
        /// For Hebrew: caption text RTL, the number gets the language from
        /// TriggerCore.CaptionNumberLanguageId.
        /// For English: all LTR.
        /// </summary>
        internal static void ApplyCaptionFormatting(Range capParaRange, string label, string trimmedTitle)
        {
            if (capParaRange == null) return;
            // These are two separate TriggerCore decisions: titleRtl sets paragraph direction and
            // language, while isHebrew controls the later Hebrew marking of the title text.
            bool isHebrew = TriggerCore.IsHebrewCaption(label, trimmedTitle ?? "");
            bool titleRtl = TriggerCore.CaptionNeedsParagraphFormat(label, trimmedTitle ?? "");

            // The whole paragraph gets one language here; the number and period are given their
            // own languages further down.
            if (titleRtl)
            {
                // Hebrew title present — paragraph RTL drives the caption layout.
                capParaRange.ParagraphFormat.ReadingOrder = WdReadingOrder.wdReadingOrderRtl;
                capParaRange.LanguageID = WdLanguageID.wdHebrew;
                capParaRange.LanguageIDOther = WdLanguageID.wdHebrew;
                try { capParaRange.Font.NameBi = "David"; } catch { }
            }
            else
            {
                // Numeric / English / URL / no title — Latin caption.
                capParaRange.LanguageID = WdLanguageID.wdEnglishUS;
                capParaRange.LanguageIDOther = WdLanguageID.wdEnglishUS;
            }

            // Normalize spacing around the SEQ field. Done before the number
            // formatting so we work on the final string.
            Range seqResult = null;
            // The number is found before spacing normalization and found again only if
            // normalization changed the text, since the edit can move range boundaries.
            try { seqResult = FindSeqFieldResult(capParaRange, label); }
            catch { seqResult = null; }
            try
            {
                if (NormalizeCaptionSpacingAfterField(capParaRange, label))
                {
                    // Re-locate after the text edit (range boundaries may have changed).
                    try { seqResult = FindSeqFieldResult(capParaRange, label); }
                    catch { seqResult = null; }
                }
            }
            catch (Exception) { }

            // Set the language of the SEQ number, the period after it and, for
            // Hebrew captions, the title text after the separator.
            try
            {
                Range numRange = seqResult;
                if (numRange != null)
                {
                    // The number's language comes from TriggerCore and may differ from the
                    // paragraph language set above.
                    var numLang = (WdLanguageID)TriggerCore.CaptionNumberLanguageId(label, trimmedTitle ?? "");
                    try { numRange.LanguageID = numLang; numRange.LanguageIDOther = numLang; } catch { }
                    // The period and title steps run only with a title, because without one there
                    // is no ". " separator after the number.
                    if (!string.IsNullOrEmpty(trimmedTitle))
                    {
                        // The period right after the SEQ field result is Latin.
                        Range periodCandidate = null;
                        try
                        {
                            // Same offset rule as in NormalizeCaptionSpacingAfterField: the period
                            // is expected one character after the number's end.
                            var afterSeq = numRange.End + 1;
                            var periodEnd = System.Math.Min(afterSeq + 2, capParaRange.End);
                            object ps = afterSeq, pe = periodEnd;
                            periodCandidate = capParaRange.Document.Range(ref ps, ref pe);
                        }
                        catch { periodCandidate = null; }

                        if (periodCandidate != null && periodCandidate.Text.StartsWith("."))
                        {
                            periodCandidate.LanguageID = WdLanguageID.wdEnglishUS;
                            periodCandidate.LanguageIDOther = WdLanguageID.wdEnglishUS;
                            try { periodCandidate.Font.Name = "Calibri"; } catch { }
                        }

                        // Hebrew caption: mark the title text after the separator as Hebrew.
                        if (isHebrew)
                        {
                            // The title is taken to start three characters past the number's end,
                            // clamped to the paragraph; a number ending at 50 puts the period at
                            // 51, the space at 52 and the title from 53.
                            Range titleRange = null;
                            try
                            {
                                // Starts after the SEQ field result and the ". " separator
                                int sepStart = System.Math.Min(numRange.End + 3, capParaRange.End);
                                object ts = sepStart, te = capParaRange.End;
                                titleRange = capParaRange.Document.Range(ref ts, ref te);
                                // Trim paragraph mark
                                try { if (titleRange.Text.EndsWith("\r")) { object unit = WdUnits.wdCharacter; object minusOne = -1; titleRange.MoveEnd(ref unit, ref minusOne); } }
                                catch { }
                            }
                            catch { titleRange = null; }
                            // Hebrew is set only when text remains after the trailing paragraph
                            // mark is trimmed off.
                            if (titleRange != null && titleRange.Text.Length > 0)
                            {
                                titleRange.LanguageID = WdLanguageID.wdHebrew;
                                titleRange.LanguageIDOther = WdLanguageID.wdHebrew;
                                try { titleRange.Font.NameBi = "David"; } catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Immediate field update only for the constructs known to need it.
            if (TriggerCore.CaptionNeedsFieldUpdate(label, trimmedTitle ?? ""))
            {
                // Each field is updated inside its own guard, so one failing update does not stop
                // the others.
                try
                {
                    foreach (Field f in capParaRange.Fields)
                    {
                        try { f.Update(); } catch { }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// After a caption paragraph: is there a following paragraph to land on?
        /// If not, insert one, then put the cursor at the start of that paragraph.
        /// </summary>
        internal static void EnsureSingleTrailingParagraph(Application app, Range capParaRange)
        {
            // Decides whether the caption needs a new paragraph after it and moves the cursor to
            // the start of the paragraph it lands on.
            if (capParaRange == null) return;

            Paragraph capPara = null;
            // If the paragraph cannot be read, the method returns and leaves the cursor where it
            // is.
            try { capPara = capParaRange.Paragraphs[1]; } catch { return; }

            Paragraph next = null;
            string nextText = null;
            try
            {
                // At the end of the document there is no next paragraph, so nextText stays null; a
                // failed text read counts as empty.
                next = capPara.Next(System.Type.Missing);
                if (next != null)
                {
                    try { nextText = next.Range.Text; } catch { nextText = ""; }
                }
            }
            catch { next = null; nextText = null; }

            // TriggerCore gets null when there is no following paragraph, and decides from the
            // text whether a fresh paragraph is needed.
            bool needsNewPara = TriggerCore.NeedsNewParagraphAfterCaption(nextText);

            Range cursorTarget = null;

            // An existing next paragraph is reused only when TriggerCore accepts it; otherwise a
            // new one is inserted even if a next paragraph exists.
            if (!needsNewPara && next != null)
            {
                // Existing next paragraph is usable — position cursor there.
                cursorTarget = next.Range;
            }
            else
            {
                // No usable paragraph after caption — insert one.
                try
                {
                    // The inserted paragraph mark creates an empty paragraph right after the
                    // caption, which is then expected to be the next paragraph.
                    capPara.Range.InsertParagraphAfter();
                    try
                    {
                        var newNext = capPara.Next(System.Type.Missing);
                        if (newNext != null) cursorTarget = newNext.Range;
                    }
                    catch { }
                    // If the new paragraph cannot be found, the cursor goes to the end of the
                    // document; if the insertion itself throws, the method returns without moving
                    // the cursor.
                    if (cursorTarget == null)
                    {
                        try
                        {
                            var docEnd = app.ActiveDocument.Content;
                            object collapseEnd = WdCollapseDirection.wdCollapseEnd;
                            docEnd.Collapse(ref collapseEnd);
                            cursorTarget = docEnd;
                        }
                        catch { }
                    }
                }
                catch (Exception) { return; }
            }

            if (cursorTarget != null)
            {
                try
                {
                    // Sets a zero-length selection at the start of the target paragraph; if that
                    // fails, the paragraph is selected and collapsed to its start instead.
                    var pos = cursorTarget.Start;
                    app.Selection.SetRange(pos, pos);
                    object collapse = WdCollapseDirection.wdCollapseStart;
                    app.Selection.Collapse(ref collapse);
                }
                catch
                {
                    // Fallback: select then collapse start
                    try { cursorTarget.Select(); object c2 = WdCollapseDirection.wdCollapseStart; app.Selection.Collapse(ref c2); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Find the paragraph of the last SEQ field for the label within a window
        /// around <paramref name="near"/> (1000 characters before, 2000 after).
        /// Returns null if none is found.
        /// </summary>
        [Obsolete("In-place: fuzzy SEQ search replaced by in-place paragraph locate. Kept for compat only.")]
        public static Range FindLastInsertedCaptionRange(Application app, string label, Range near)
        {
            // Any failure, including a null near range, ends in null rather than an exception.
            try
            {
                var doc = app.ActiveDocument;
                var startAt = System.Math.Max(0, near.Start - 1000);
                var endAt = System.Math.Min(doc.Content.End, near.End + 2000);
                object searchStart = startAt, searchEnd = endAt;
                var searchRange = doc.Range(ref searchStart, ref searchEnd);
                Range captionResult = null;
                // As in InsertNativeCaption, the window runs from 1000 characters before to 2000
                // after; here the last matching field in the loop wins.
                foreach (Field f in searchRange.Fields)
                {
                    try
                    {
                        if (f.Type == WdFieldType.wdFieldSequence && f.Code.Text.Contains("SEQ " + label))
                            captionResult = f.Result; // SEQ field result = the number
                    }
                    catch { }
                }
                // Returns the whole paragraph holding the matched number, not just the number.
                return captionResult != null ? captionResult.Paragraphs[1].Range : null;
            }
            catch { return null; }
        }

        //   Selected Object / Table
        static bool TrySelectedObject(Application app, out Range r)
        {
            // A picture inside the selection is the object to caption.
            r = null;
            var sel = app.Selection;
            if (sel.InlineShapes.Count > 0) { r = sel.InlineShapes[1].Range; return true; }
            return false;
        }

        static bool TrySelectedTable(Application app, out Range r)
        {
            // Returns the whole table range whether the selection contains a table or only sits
            // inside one.
            r = null;
            var sel = app.Selection;
            if (sel.Tables.Count > 0) { r = sel.Tables[1].Range; return true; }
            // Inside a table with no table in the selection, document tables are scanned for the
            // first one whose range fully contains the selection.
            if ((bool)sel.Information[WdInformation.wdWithInTable])
            {
                foreach (Table t in app.ActiveDocument.Tables)
                    if (sel.Range.Start >= t.Range.Start && sel.Range.End <= t.Range.End) { r = t.Range; return true; }
            }
            return false;
        }

        //   Nearby Picture
        static bool TryNearbyInlineImage(Application app, out Range r)
        {
            r = null;
            try
            {
                // Checks the current paragraph first, then the previous one, and takes the first
                // inline shape found; a COM failure gives false.
                var curPara = app.Selection.Paragraphs[1];
                // Check current paragraph for inline shapes (typical: image alone + Enter)
                if (curPara.Range.InlineShapes.Count > 0) { r = curPara.Range.InlineShapes[1].Range; return true; }
                // Check previous paragraph
                var prevPara = curPara.Previous(System.Type.Missing);
                if (prevPara != null && prevPara.Range.InlineShapes.Count > 0) { r = prevPara.Range.InlineShapes[1].Range; return true; }
            }
            catch { }
            return false;
        }

        static bool TryNearbyTable(Application app, out Range r)
        {
            r = null;
            try
            {
                // Only the paragraph before the cursor is checked for a table, not the current
                // one.
                var curPara = app.Selection.Paragraphs[1];
                var prevPara = curPara.Previous(System.Type.Missing);
                if (prevPara != null && prevPara.Range.Tables.Count > 0) { r = prevPara.Range.Tables[1].Range; return true; }
            }
            catch { }
            return false;
        }

        static bool TryNearbyFloatingShape(Application app, out Range r)
        {
            r = null;
            // Distance is measured in characters between the selection start and each shape's
            // anchor; the strict comparison keeps the earlier shape on ties.
            var selStart = app.Selection.Range.Start;
            Shape best = null; int bestDist = int.MaxValue;
            foreach (Shape s in app.ActiveDocument.Shapes)
            {
                try { if (s.Anchor == null) continue; var d = Math.Abs(s.Anchor.Start - selStart); if (d < bestDist) { bestDist = d; best = s; } }
                catch { }
            }
            // Example: anchors at 40 and 900 with the selection at 600 give distances 560 and 300;
            // the second is nearest and under 500, so its anchor is returned.
            if (best != null && bestDist < 500) { r = best.Anchor; return true; }
            return false;
        }

    }
}
