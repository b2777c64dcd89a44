/*
 * Code-behind for the reference picker. It lists the given items that match the label and the
 * filter text, re-filters on every keystroke, and returns the chosen item's index in the original
 * array rather than its position in the filtered list. Enter, double-click and the Insert button
 * all go through the same insert handler.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CaptionRefAssist.Dialogs
{
    public partial class RefPicker : Window
    {
        /// <summary>
        /// Stays -1 when the dialog closes without a choice, because only OnInsert assigns it.
        /// </summary>
        public int SelectedItemIndex { get; private set; } = -1;

        public RefPicker(string label, string filter, System.Array items)
        {
            InitializeComponent();
            _label = label;
            _items = items;

            TxtLabel.Text = label;
            TxtFilter.Text = filter;

            if (StringsHebrew.IsHebrew(label))
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            // Wire up events
            TxtFilter.TextChanged += (s, e) => RefreshList();
            // Enter passes null event args, which OnInsert never reads.
            LstItems.KeyDown += (s, e) => { if (e.Key == Key.Return) OnInsert(s, null); };

            RefreshList();

            Loaded += (s, e) =>
            {
                // Pre-select the first match
                if (LstItems.Items.Count > 0)
                    LstItems.SelectedIndex = 0;
                TxtFilter.Focus();
                TxtFilter.SelectAll();
            };
        }

        private readonly string _label;
        private readonly System.Array _items;

        private void RefreshList()
        {
            string filter = TxtFilter.Text.Trim();
            LstItems.Items.Clear();

            if (_items == null) return;

            var parts = Licensing.TriggerCore.SplitFilter(filter);

            // The bounds come from the array itself, so an array whose lower bound is not zero is
            // walked correctly, and i is always a valid index into _items.
            for (int i = _items.GetLowerBound(0); i <= _items.GetUpperBound(0); i++)
            {
                // Elements that are not strings are skipped and never listed.
                var val = _items.GetValue(i) as string;
                if (val == null) continue;

                if (Licensing.TriggerCore.CaptionMatchesFilter(val, _label, parts))
                {
                    LstItems.Items.Add(new ItemWrapper
                    {
                        Display = val,
                        OriginalIndex = i
                    });
                }
            }

            if (LstItems.Items.Count > 0)
                LstItems.SelectedIndex = 0;
        }

        private void OnInsert(object sender, RoutedEventArgs e)
        {
            var wrapper = LstItems.SelectedItem as ItemWrapper;
            if (wrapper != null)
            {
                SelectedItemIndex = wrapper.OriginalIndex;
            }
            else if (LstItems.Items.Count == 1)
            {
                SelectedItemIndex = ((ItemWrapper)LstItems.Items[0]).OriginalIndex;
            }
            else
            {
                return;
            }

            DialogResult = true;
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OnInsert(sender, null);
        }

        private class ItemWrapper
        {
            public string Display;
            public int OriginalIndex;
            public override string ToString() { return Display; }
        }
    }
}
