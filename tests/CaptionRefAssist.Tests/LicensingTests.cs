using System;
using System.Linq;
using System.Net;
using CaptionRefAssist.Licensing;
using CaptionRefAssist.VstoLicensing;
using Xunit;
using static CaptionRefAssist.Tests.TestSupport;
using Forms = System.Windows.Forms;

namespace CaptionRefAssist.Tests
{
    public class LicensingTests
    {
        private static readonly DateTime Today = new DateTime(2026, 12, 24);
        private static readonly string MadeUpCode = LicenseCore.FormatCode(Enumerable.Range(1, 64).Select(i => (byte)i).ToArray());

        private sealed class FakeDialog : ITrialBlockedDialog
        {
            internal BlockedDialogRequest Request;
            internal BlockedDialogResult Answer = BlockedDialogResult.Cancelled();
            public BlockedDialogResult Show(BlockedDialogRequest request) { Request = request; return Answer; }
        }

        private sealed class FakeStore : ILicenseStore
        {
            internal bool Licensed;
            internal int Saves;
            public bool HasLicensed() { return Licensed; }
            public void Save(string email, string licenseCode) { Saves++; }
        }

        private sealed class FakeClient : IActivationClient
        {
            internal int Calls;
            public ActivationResponse Activate(string email, string licenseCode, string machineHash) { Calls++; return new ActivationResponse { Status = ActivationStatus.Activated }; }
        }

        private static TrialStore.ResolvedDates Dates(int firstRunDaysAgo, int lastSeenDaysAgo)
        {
            return new TrialStore.ResolvedDates { HasFirstRun = true, FirstRun = Today.AddDays(-firstRunDaysAgo), LastSeen = Today.AddDays(-lastSeenDaysAgo) };
        }

        [Fact]
        public void Trial_gate_lets_a_first_run_and_an_active_trial_through_and_blocks_expired_and_tampered()
        {
            int runs = 0;
            var dialog = new FakeDialog();
            var first = TrialGate.HandleTrigger(TrialGate.TriggerKind.Caption, false, new TrialStore.ResolvedDates(), Today, LicenseConfig.PublicKey, dialog, () => runs++);
            Assert.Equal(TrialGate.Decision.Proceed, first.Decision);
            Assert.True(first.ShouldInitializeStores);

            var active = TrialGate.HandleTrigger(TrialGate.TriggerKind.Caption, false, Dates(29, 1), Today, LicenseConfig.PublicKey, dialog, () => runs++);
            Assert.Equal(TrialGate.Decision.Proceed, active.Decision);
            Assert.False(active.ShouldInitializeStores);
            Assert.Equal(2, runs);
            Assert.Null(dialog.Request);

            var expired = TrialGate.HandleTrigger(TrialGate.TriggerKind.Reference, false, Dates(30, 0), Today, LicenseConfig.PublicKey, dialog, () => runs++);
            Assert.Equal(TrialGate.Decision.Blocked, expired.Decision);
            Assert.Equal("Expired", dialog.Request.TrialState);

            // The clock moved back: today is before the last day seen.
            dialog.Answer = BlockedDialogResult.Entered("buyer@example.com", MadeUpCode);
            var tampered = TrialGate.HandleTrigger(TrialGate.TriggerKind.Caption, false, Dates(3, -2), Today, LicenseConfig.PublicKey, dialog, () => runs++);
            Assert.Equal(TrialGate.Decision.Blocked, tampered.Decision);
            Assert.Equal("Tampered", dialog.Request.TrialState);
            Assert.False(tampered.DocumentTouched);
            Assert.Equal(2, runs);

            Assert.Equal(TrialGate.Decision.Proceed, TrialGate.Check(TrialGate.TriggerKind.Caption, true, Dates(300, 0), Today).Decision);
        }

        [Fact]
        public void Licence_check_rejects_a_made_up_code_a_wrong_key_id_and_a_blank_email()
        {
            Assert.False(LicenseCore.Verify("buyer@example.com", MadeUpCode, LicenseConfig.PublicKey));
            var otherKeyId = new LicensePublicKey("K2", LicenseConfig.PublicKey.X, LicenseConfig.PublicKey.Y);
            Assert.False(LicenseCore.Verify("buyer@example.com", MadeUpCode, otherKeyId));
            Assert.False(LicenseCore.Verify("  ", MadeUpCode, LicenseConfig.PublicKey));
            Assert.False(LicenseCore.Verify("buyer@example.com", "K1-XYZ", LicenseConfig.PublicKey));
        }

        [Fact]
        public void Activator_unlocks_a_stored_licence_and_rejects_a_made_up_code_without_asking_the_server()
        {
            var client = new FakeClient();
            int unlocked = 0;
            var stored = LicenseActivator.TryActivate("a@b.c", "", "HASH", LicenseConfig.PublicKey, client, new FakeStore { Licensed = true }, () => unlocked++);
            Assert.Equal(LicenseActivation.AlreadyLicensed, stored.Verdict);
            Assert.Equal(1, unlocked);

            var store = new FakeStore();
            var rejected = LicenseActivator.TryActivate("a@b.c", MadeUpCode, "HASH", LicenseConfig.PublicKey, client, store, () => unlocked++);
            Assert.Equal(LicenseActivation.OfflineRejected, rejected.Verdict);
            Assert.Equal(0, client.Calls);
            Assert.Equal(0, store.Saves);
            Assert.Equal(1, unlocked);
        }

        [Fact]
        public void Activation_replies_map_to_statuses()
        {
            Assert.Equal(ActivationStatus.Activated, ActivationHttpClient.MapBody(HttpStatusCode.OK, "{\"ok\":true}").Status);
            Assert.Equal(ActivationStatus.ActivatedReused, ActivationHttpClient.MapBody(HttpStatusCode.OK, "{\"ok\":true,\"reused\":true}").Status);
            var limited = ActivationHttpClient.MapBody(HttpStatusCode.Forbidden, "{\"error\":\"activation_limit\",\"resetContact\":\"mailto:x@y.z\"}");
            Assert.Equal(ActivationStatus.Limited, limited.Status);
            Assert.Equal("mailto:x@y.z", limited.ResetContact);
            Assert.Equal("mailto:support@vendor.example", ActivationHttpClient.MapBody(HttpStatusCode.Forbidden, "{\"error\":\"activation_limit\"}").ResetContact);
            Assert.Equal(ActivationStatus.Mismatch, ActivationHttpClient.MapBody(HttpStatusCode.Forbidden, "{\"error\":\"license_mismatch\"}").Status);
            Assert.Equal(ActivationStatus.Mismatch, ActivationHttpClient.MapBody(HttpStatusCode.InternalServerError, "{\"error\":\"activation_limit\"}").Status);
        }

        [Fact]
        public void Activation_against_the_server_stand_in_is_refused_and_an_absent_server_is_unreachable()
        {
            EnsureServer();
            Assert.Equal(ActivationStatus.Mismatch, new ActivationHttpClient(ServerUrl).Activate("buyer@example.com", MadeUpCode, "HASH").Status);
            Assert.Throws<ActivationTransportException>(() => new ActivationHttpClient("http://localhost:1").Activate("buyer@example.com", MadeUpCode, "HASH"));
        }

        [Fact]
        public void Expired_trial_shows_the_blocked_dialog_and_neither_cancel_nor_a_made_up_code_changes_anything()
        {
            var app = StartWord(out _);
            VstoTrialState.InitializeStores(DateTime.Today.AddDays(-40));
            string messageTitle = null;
            bool cancel = true;
            var timer = new Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Forms.Form form in Forms.Application.OpenForms)
                {
                    if (form is TrialBlockedDialog dialog)
                    {
                        var boxes = dialog.Controls.OfType<Forms.TextBox>().ToList();
                        boxes[0].Text = MadeUpCode;
                        boxes[1].Text = "buyer@example.com";
                        dialog.DialogResult = cancel ? Forms.DialogResult.Cancel : Forms.DialogResult.OK;
                    }
                    else
                    {
                        messageTitle = form.Text;
                        form.Close();
                    }
                    return;
                }
            };
            timer.Start();
            try
            {
                Type(app, "#fig Results");
                Assert.Equal("#fig Results", Para(app, 1));
                Assert.Null(messageTitle);

                cancel = false;
                app.Selection.SetRange(0, 0);
                app.Selection.SetRange(app.ActiveDocument.Paragraphs[2].Range.Start, app.ActiveDocument.Paragraphs[2].Range.Start);
            }
            finally { timer.Dispose(); }

            Assert.Equal("#fig Results", Para(app, 1));
            Assert.Equal(ActivationMessages.RejectedTitle, messageTitle);
            Assert.False(new VstoLicenseStore().HasLicensed());
            Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(VstoStorePaths.LicenseRegistrySubKey));
        }
    }
}
