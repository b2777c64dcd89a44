/*
 * Decides, each time a licensed feature is triggered, whether it may run, and otherwise shows the
 * trial-ended dialog and tries activation. A licence found in the stores or accepted earlier in
 * this process skips the server trial lookup. An unlicensed user gets one server lookup per
 * process, and its date is merged into the local stores before they are read. Allowed triggers
 * update the trial stores and then run the action; blocked ones map the activation verdict to a
 * message and report whether the trigger went ahead.
 */
using System;
using CaptionRefAssist.Licensing;

namespace CaptionRefAssist.VstoLicensing
{
    internal static class TriggerGateAdapter
    {
        // The trial and activation server, from the add-in's settings.
        private static readonly string ApiBaseUrl = System.Configuration.ConfigurationManager.AppSettings["ApiBaseUrl"] ?? "https://api.vendor.example";
        // Session-scoped cache once a license has been accepted.
        private static bool _sessionLicensed;
        // First-run date reported by the trial server, if any.
        private static DateTime? _serverTrialFirstRun;
        // Set once the server lookup has been attempted in this process.
        private static bool _serverTrialLookupDone;

        /// <summary>
        /// Bounded, once-per-process lookup of the server-side trial first-run date via
        /// TrialStartHttpClient. Returns the date, or null when the server is unavailable
        /// (timeout, error, malformed reply).
        /// </summary>
        private static DateTime? GetServerTrialFirstRun()
        {
            // A null result is cached too, so an unavailable server is not asked again in this
            // process.
            if (_serverTrialLookupDone)
            {
                return _serverTrialFirstRun;
            }
            // The flag is set before the request, so a slow or failing lookup is not repeated by
            // later triggers.
            _serverTrialLookupDone = true;

            try
            {
                IMachineHashProvider provider = new MachineHashProvider();
                TrialStartHttpClient client = new TrialStartHttpClient(ApiBaseUrl);
                TrialStartResponse response = client.GetFirstRun(provider.GetMachineHash());
                // An unavailable reply leaves the cached date null.
                if (response != null && response.Ok)
                {
                    _serverTrialFirstRun = response.FirstRun;
                }
            }
            catch (Exception)
            {
                // Server unavailable: keep local-only behaviour.
            }

            return _serverTrialFirstRun;
        }

        internal static bool TryFire(TrialGate.TriggerKind kind, Action triggerAction)
        {
            DateTime today = DateTime.Today;

            VstoLicenseStore store = new VstoLicenseStore();
            // The in-process flag is checked first, so an activation made earlier in this session
            // is honoured without reading the stores.
            bool licensed = _sessionLicensed || store.HasLicensed();

            // Licensed users never cause a network request here.
            DateTime? serverFirstRun = licensed ? (DateTime?)null : GetServerTrialFirstRun();
            if (serverFirstRun.HasValue)
            {
                // The merge happens before the read, so Resolve sees the earlier server day in the
                // stores as well as in its argument.
                VstoTrialState.MergeServerFirstRun(serverFirstRun.Value, today);
            }

            TrialStore.ResolvedDates resolved = VstoTrialState.ReadResolved(today, serverFirstRun);
            TrialGate.GateOutcome outcome = TrialGate.Check(kind, licensed, resolved, today);

            if (outcome.Decision == TrialGate.Decision.Proceed)
            {
                // The gate decides whether this is a first run; otherwise last-seen moves forward,
                // and the server day may fill in a missing first run.
                if (outcome.ShouldInitializeStores)
                    VstoTrialState.InitializeStores(today);
                else
                    VstoTrialState.TouchLastSeen(today, serverFirstRun);

                if (triggerAction != null)
                    triggerAction();
                return true;
            }

            // Only used to show the trial status in the dialog; the gate decision has already been
            // made.
            TrialClock.TrialResult tr = TrialClock.Evaluate(resolved.FirstRun, resolved.LastSeen, today);

            BlockedDialogRequest request = new BlockedDialogRequest
            {
                Kind = kind,
                TrialState = tr.Status.ToString(),
                BuyInstructions = "Your 30-day Trial has ended. Buy a $5 one-time Paid license and enter it below to keep creating captions and references.\nBuy: https://vendor.example/#buy",
                AcceptsLicenseEntry = true
            };

            BlockedDialogResult dialogResult;
            using (TrialBlockedDialog dialog = new TrialBlockedDialog())
            {
                dialogResult = ((ITrialBlockedDialog)dialog).Show(request);
            }

            // Cancelling or closing the dialog blocks the trigger and changes nothing.
            if (dialogResult == null || !dialogResult.LicenseEntered)
            {
                return false;
            }

            IMachineHashProvider provider = new MachineHashProvider();
            IActivationClient transport = new ActivationHttpClient(ApiBaseUrl);
            ActivationOutcome activation;
            try
            {
                // Whether the action runs after activation is left to TryActivate, which receives
                // it.
                activation = LicenseActivator.TryActivate(
                    dialogResult.BuyerEmail,
                    dialogResult.LicenseCode,
                    provider.GetMachineHash(),
                    LicenseConfig.PublicKey,
                    transport,
                    store,
                    triggerAction);
            }
            catch (ActivationTransportException)
            {
                // Nothing is recorded as licensed when the server cannot be reached.
                System.Windows.Forms.MessageBox.Show(ActivationMessages.ForUnreachable(), ActivationMessages.UnreachableTitle);
                return false;
            }

            if (activation.Verdict == LicenseActivation.Activated)
            {
                // The session flag lets later triggers skip the store check.
                _sessionLicensed = true;
                return true;
            }

            if (activation.Verdict == LicenseActivation.AlreadyLicensed)
            {
                _sessionLicensed = true;
                return true;
            }

            // The reset contact from the server reply is shown, with a default when it is missing.
            if (activation.Verdict == LicenseActivation.BlockedLimit)
            {
                string contact = activation.ResetContact ?? "mailto:support@vendor.example";
                System.Windows.Forms.MessageBox.Show(
                    "This Paid license is already active on 2 machines. To move machines, contact " + contact + ". Your document was left unchanged.",
                    "CaptionRefAssist — Activation limit");
                return false;
            }

            // Every remaining verdict is treated as a rejected licence.
            System.Windows.Forms.MessageBox.Show(ActivationMessages.ForRejected(), ActivationMessages.RejectedTitle);
            return false;
        }
    }
}
