/*
 * The dialog shown when the trial gate blocks a trigger: the trial state, the buy instructions
 * and, when the request accepts one, fields for the buyer email and licence code. OK hands back
 * what was entered; Cancel or closing the window hands back a cancel.
 */
using System.Windows.Forms;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist.VstoLicensing
{
    internal sealed class TrialBlockedDialog : Form, ITrialBlockedDialog
    {
        private readonly TextBox _email = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox _code = new TextBox { Dock = DockStyle.Top };

        BlockedDialogResult ITrialBlockedDialog.Show(BlockedDialogRequest request)
        {
            Text = "CaptionRefAssist — Trial " + request.TrialState;
            Width = 480;
            Height = 300;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            panel.Controls.Add(cancel);
            CancelButton = cancel;
            if (request.AcceptsLicenseEntry)
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                panel.Controls.Add(ok);
                AcceptButton = ok;
                Controls.Add(_code);
                Controls.Add(new Label { Text = "Paid license code", Dock = DockStyle.Top });
                Controls.Add(_email);
                Controls.Add(new Label { Text = "Buyer email", Dock = DockStyle.Top });
            }
            Controls.Add(new Label { Text = "Trial: " + request.TrialState + "\n" + request.BuyInstructions, Dock = DockStyle.Top, Height = 80 });
            Controls.Add(panel);

            return ShowDialog() == DialogResult.OK
                ? BlockedDialogResult.Entered(_email.Text, _code.Text)
                : BlockedDialogResult.Cancelled();
        }
    }
}
