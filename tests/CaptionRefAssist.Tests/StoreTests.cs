using System;
using System.IO;
using System.Net;
using System.Text;
using CaptionRefAssist.Licensing;
using CaptionRefAssist.VstoLicensing;
using Microsoft.Win32;
using Xunit;
using static CaptionRefAssist.Tests.TestSupport;

namespace CaptionRefAssist.Tests
{
    public class StoreTests
    {
        private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        [Fact]
        public void Trial_dates_survive_in_either_copy_and_only_move_the_allowed_way()
        {
            ClearStores();
            var today = DateTime.Today;
            Assert.False(VstoTrialState.ReadResolved(today).HasFirstRun);

            VstoTrialState.InitializeStores(today.AddDays(-3));
            Registry.CurrentUser.DeleteSubKeyTree(VstoStorePaths.TrialRegistrySubKey);
            Assert.Equal(today.AddDays(-3), VstoTrialState.ReadResolved(today).FirstRun);

            VstoTrialState.TouchLastSeen(today);
            File.Delete(VstoStorePaths.ResolveTrialFilePath(AppData));
            var fromRegistry = VstoTrialState.ReadResolved(today);
            Assert.Equal(today.AddDays(-3), fromRegistry.FirstRun);
            Assert.Equal(today, fromRegistry.LastSeen);

            // A later server day changes nothing (an earlier one is the trial server test's).
            VstoTrialState.MergeServerFirstRun(today, today);
            Assert.Equal(today.AddDays(-3), VstoTrialState.ReadResolved(today).FirstRun);
        }

        [Fact]
        public void A_saved_licence_is_written_encrypted_and_counts_only_when_it_verifies()
        {
            ClearStores();
            var code = LicenseCore.FormatCode(new byte[64]);
            new VstoLicenseStore().Save("  Buyer@Example.COM ", code);

            Assert.False(new VstoLicenseStore().HasLicensed());
            var path = VstoStorePaths.ResolveLicenseFilePath(AppData);
            Assert.DoesNotContain("buyer@example.com", Encoding.UTF8.GetString(File.ReadAllBytes(path)));
            Assert.True(DpapiFile.TryReadText(path, out var text));
            Assert.Contains("Email=buyer@example.com\nCode=" + code + "\n", text);
        }

        [Fact]
        public void Dpapi_file_reports_a_missing_or_damaged_file_as_unreadable()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.dat");
            Assert.False(DpapiFile.TryReadText(path, out _));
            DpapiFile.WriteText(path, "FirstRun=2026-12-01\n");
            var bytes = File.ReadAllBytes(path);
            bytes[bytes.Length / 2] ^= 0xFF;
            File.WriteAllBytes(path, bytes);
            Assert.False(DpapiFile.TryReadText(path, out var text));
            Assert.Null(text);
        }

        [Fact]
        public void Trial_server_gives_each_machine_its_own_first_day_and_the_earlier_day_wins_locally()
        {
            EnsureServer();
            ClearStores();
            File.AppendAllText(TrialsFile, "EARLYHASH 2026-11-01\n");
            var client = new TrialStartHttpClient(ServerUrl + "/");

            var early = client.GetFirstRun("EARLYHASH");
            Assert.True(early.Ok);
            Assert.Equal(new DateTime(2026, 11, 1), early.FirstRun);
            var fresh = client.GetFirstRun("NEWHASH-" + Guid.NewGuid());
            Assert.Equal(DateTime.Today, fresh.FirstRun);
            Assert.False(client.GetFirstRun(" ").Ok);
            Assert.False(new TrialStartHttpClient("http://localhost:1").GetFirstRun("EARLYHASH").Ok);

            var today = new DateTime(2026, 11, 20);
            VstoTrialState.InitializeStores(today);
            VstoTrialState.MergeServerFirstRun(early.FirstRun.Value, today);
            var resolved = VstoTrialState.ReadResolved(today, early.FirstRun);
            Assert.Equal(new DateTime(2026, 11, 1), resolved.FirstRun);
            Assert.Equal(today, resolved.LastSeen);
        }

        [Fact]
        public void Trial_replies_need_ok_and_a_plain_date()
        {
            Assert.Equal(new DateTime(2026, 1, 2), TrialStartHttpClient.MapBody(HttpStatusCode.OK, "{\"ok\":true,\"firstRun\":\"2026-01-02\"}").FirstRun);
            Assert.False(TrialStartHttpClient.MapBody(HttpStatusCode.OK, "{\"ok\":false,\"firstRun\":\"2026-01-02\"}").Ok);
            Assert.False(TrialStartHttpClient.MapBody(HttpStatusCode.OK, "{\"ok\":true,\"firstRun\":\"2026-01-02T00:00:00\"}").Ok);
            Assert.False(TrialStartHttpClient.MapBody(HttpStatusCode.InternalServerError, "{\"ok\":true,\"firstRun\":\"2026-01-02\"}").Ok);
        }
    }
}
