/*
 * The add-in's start. Word hands it its Application; Startup turns on TLS 1.2, starts the update
 * check and listens for selection changes. When the cursor lands at the start of a paragraph right
 * after a finished trigger paragraph, that trigger runs behind the trial gate: "#alias title"
 * becomes a caption in place, "#" with no or an unknown alias opens the caption dialog, and
 * "@alias filter" opens the reference picker. Any other paragraph is left alone.
 */
using Microsoft.Office.Interop.Word;
using CaptionRefAssist.Dialogs;
using CaptionRefAssist.Licensing;
using CaptionRefAssist.VstoLicensing;

namespace CaptionRefAssist
{
    public sealed class ThisAddIn
    {
        private readonly Application _app;
        // Set while a trigger runs, so the selection moves it makes do not start another.
        private bool _busy;

        public ThisAddIn(Application application)
        {
            _app = application;
        }

        public void Startup()
        {
            TlsConfig.EnableTls12();
            UpdatePoller.PollOnceInBackground();
            _app.WindowSelectionChange += OnSelectionChange;
        }

        private void OnSelectionChange(Selection sel)
        {
            if (_busy) return;
            var current = sel.Paragraphs[1];
            if (sel.Start != sel.End || sel.Start != current.Range.Start) return;
            var trigger = current.Previous(System.Type.Missing);
            if (trigger == null) return;
            var text = trigger.Range.Text.TrimEnd('\r');
            if (text.Length == 0 || (text[0] != '#' && text[0] != '@')) return;

            // "#fig Results": alias "fig", rest "Results"; "# Results": no alias.
            var body = text.Substring(1);
            var space = body.IndexOf(' ');
            var alias = space < 0 ? body : body.Substring(0, space);
            var rest = space < 0 ? "" : body.Substring(space + 1).Trim();
            var label = AliasService.LabelForAlias(alias);
            int start = trigger.Range.Start, end = start + text.Length;

            _busy = true;
            try
            {
                if (text[0] == '#' && label.Length > 0)
                    TriggerGateAdapter.TryFire(TrialGate.TriggerKind.Caption, () => CaptionService.InsertCaptionInPlace(_app, label, rest, start, end));
                else if (text[0] == '#')
                    TriggerGateAdapter.TryFire(TrialGate.TriggerKind.Caption, () => ShowCaptionDialog(body.Trim(), start, end));
                else if (label.Length > 0)
                    TriggerGateAdapter.TryFire(TrialGate.TriggerKind.Reference, () => ShowRefPicker(label, rest, start, end));
            }
            finally { _busy = false; }
        }

        private void ShowCaptionDialog(string title, int start, int end)
        {
            var dialog = new CaptionDialog("", title);
            if (dialog.ShowDialog() != true) return;
            // The trigger paragraph goes, so the table or picture before it is the nearby target.
            object s = start, e = end + 1;
            _app.ActiveDocument.Range(ref s, ref e).Delete();
#pragma warning disable 618
            var target = CaptionService.FindCaptionTarget(_app);
#pragma warning restore 618
            CaptionService.InsertNativeCaption(_app, dialog.SelectedLabel, dialog.CaptionTitle, target,
                dialog.PositionAbove ? WdCaptionPosition.wdCaptionPositionAbove : WdCaptionPosition.wdCaptionPositionBelow);
        }

        private void ShowRefPicker(string label, string filter, int start, int end)
        {
            object type = label;
            var items = (System.Array)_app.ActiveDocument.GetCrossReferenceItems(ref type);
            var picker = new RefPicker(label, filter, items);
            if (picker.ShowDialog() != true) return;
            InsertReference(label, picker.SelectedItemIndex, start, end);
        }

        /// <summary>Replaces the trigger with a reference to the label's item (an index of the cross-reference items).</summary>
        internal void InsertReference(string label, int itemIndex, int start, int end)
        {
            object s = start, e = end;
            _app.ActiveDocument.Range(ref s, ref e).Delete();
            _app.Selection.SetRange(start, start);
            object type = label, item = itemIndex;
            _app.Selection.InsertCrossReference(ref type, WdReferenceKind.wdOnlyLabelAndNumber, ref item);
        }
    }
}
