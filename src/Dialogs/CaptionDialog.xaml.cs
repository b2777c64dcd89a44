/*
 * Code-behind for the caption dialog. It fills the editable label list, prefills the title, and
 * switches to right-to-left when StringsHebrew.IsHebrew accepts the prefill label. On Insert it
 * captures the chosen label and the trimmed title, then closes with a true result; PositionAbove
 * reads the checkbox directly.
 */
using System.Windows;

namespace CaptionRefAssist.Dialogs
{
    public partial class CaptionDialog : Window
    {
        public string SelectedLabel { get; private set; }
        public string CaptionTitle { get; private set; }
        public bool PositionAbove { get { return ChkAbove.IsChecked == true; } }

        public CaptionDialog(string prefillLabel, string prefillTitle)
        {
            InitializeComponent();

            foreach (var l in AliasService.AllLabels)
            {
                CmbLabel.Items.Add(l);
            }

            CmbLabel.SelectedItem = prefillLabel;
            // A prefill label that is not in the list leaves no selection, so the first label is
            // selected instead.
            if (CmbLabel.SelectedItem == null) CmbLabel.SelectedIndex = 0;
            TxtTitle.Text = prefillTitle;

            if (StringsHebrew.IsHebrew(prefillLabel))
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            // Focus the Title box when the window is ready for input
            Loaded += (s, e) => TxtTitle.Focus();
        }

        private void OnInsert(object sender, RoutedEventArgs e)
        {
            // A label typed into the editable box is not a list item, so SelectedItem is null and
            // the typed text is used instead.
            SelectedLabel = CmbLabel.SelectedItem as string ?? CmbLabel.Text;
            CaptionTitle = TxtTitle.Text.Trim();
            DialogResult = true;
        }
    }
}
