/*
 * Activates a license code. An existing stored license short-circuits to unlocked. Otherwise the
 * code must pass offline LicenseCore verification before the activation client is asked, and only
 * a server answer other than Mismatch or Limited saves the license and unlocks. The interfaces
 * declared alongside let the caller supply persistence, transport, machine identity and the
 * blocked dialog.
 */
using System;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// Activation transport response.
    /// </summary>
    public sealed class ActivationResponse
    {
        public ActivationStatus Status;

        /// <summary>Support contact returned with <see cref="ActivationStatus.Limited"/>.</summary>
        public string ResetContact;
    }

    /// <summary>
    /// Activates a license code: offline verification first, then the server's answer.
    /// </summary>
    public static class LicenseActivator
    {
        /// <summary>
        /// An already stored license unlocks at once. Otherwise the code is verified offline and
        /// sent to <paramref name="client"/>; on success the record is saved before
        /// <paramref name="onUnlocked"/> runs.
        /// </summary>
        public static ActivationOutcome TryActivate(
            string email,
            string licenseCode,
            string machineHash,
            LicensePublicKey verificationKey,
            IActivationClient client,
            ILicenseStore store,
            Action onUnlocked)
        {
            // Starting at OfflineRejected means the early return after the offline check needs no
            // extra assignment.
            var outcome = new ActivationOutcome
            {
                Verdict = LicenseActivation.OfflineRejected,
                ResetContact = null,
            };

            // An existing record wins regardless of the email and code passed in, and onUnlocked
            // still runs, so both unlock paths end the same way.
            if (store != null && store.HasLicensed())
            {
                outcome.Verdict = LicenseActivation.AlreadyLicensed;
                if (onUnlocked != null)
                {
                    onUnlocked();
                }
                return outcome;
            }

            // A blank machine hash or a code that fails against the given key is rejected without
            // any server call.
            if (string.IsNullOrWhiteSpace(machineHash) || !LicenseCore.Verify(email, licenseCode, verificationKey))
            {
                return outcome;
            }

            // The client is not null-checked, so it must be supplied whenever the offline check
            // can pass.
            var response = client.Activate(email, licenseCode, machineHash);
            // A null response is treated like Mismatch, so a transport that returns nothing
            // rejects rather than unlocks.
            if (response == null || response.Status == ActivationStatus.Mismatch)
            {
                outcome.Verdict = LicenseActivation.RejectedByServer;
                return outcome;
            }

            if (response.Status == ActivationStatus.Limited)
            {
                outcome.Verdict = LicenseActivation.BlockedLimit;
                outcome.ResetContact = response.ResetContact;
                return outcome;
            }

            // Both Activated and ActivatedReused reach this point. The record is saved before
            // onUnlocked runs, so the callback always comes after persistence.
            if (store != null)
            {
                store.Save(email, licenseCode);
            }

            if (onUnlocked != null)
            {
                onUnlocked();
            }

            outcome.Verdict = LicenseActivation.Activated;
            return outcome;
        }
    }

    /// <summary>
    /// Outcome of an activation attempt. AlreadyLicensed guards a repeated attempt, and
    /// BlockedLimit carries the support contact.
    /// </summary>
    public enum LicenseActivation
    {
        /// <summary>The offline signature check failed or the machine hash was missing.</summary>
        OfflineRejected,
        Activated,
        BlockedLimit,
        RejectedByServer,
        AlreadyLicensed,
    }

    /// <summary>Result of <see cref="LicenseActivator.TryActivate"/>.</summary>
    public struct ActivationOutcome
    {
        public LicenseActivation Verdict;

        /// <summary>Present only for <see cref="LicenseActivation.BlockedLimit"/>.</summary>
        public string ResetContact;
    }

    /// <summary>
    /// Server answers: Activated and ActivatedReused both unlock, Limited blocks and carries a
    /// reset contact, and Mismatch rejects.
    /// </summary>
    public enum ActivationStatus
    {
        Activated,
        ActivatedReused,
        Limited,
        Mismatch,
    }

    /// <summary>
    /// Activation transport abstraction. Returns one of: Activated, ActivatedReused,
    /// Limited (carries the reset contact), Mismatch.
    /// </summary>
    public interface IActivationClient
    {
        ActivationResponse Activate(string email, string licenseCode, string machineHash);
    }

    /// <summary>
    /// Durable license store. Licensed status is read from this store.
    /// </summary>
    public interface ILicenseStore
    {
        /// <summary>True when a durable license record exists.</summary>
        bool HasLicensed();

        /// <summary>Persists the license record.</summary>
        void Save(string email, string licenseCode);
    }

    /// <summary>
    /// Computes the stable machine identity hash.
    /// </summary>
    public interface IMachineHashProvider
    {
        string GetMachineHash();
    }

    /// <summary>
    /// Shows the blocked dialog and returns the user's answer.
    /// </summary>
    public interface ITrialBlockedDialog
    {
        BlockedDialogResult Show(BlockedDialogRequest request);
    }
}
