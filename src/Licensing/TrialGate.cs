/*
 * Decides whether a caption or reference trigger may run, and when it is blocked, lets a license
 * entered in the blocked dialog unlock it within the same call. Check is pure: a valid license
 * proceeds, a missing first-run date proceeds and asks the caller to seed the trial stores, an
 * active TrialClock result proceeds, and expired or tampered results block. HandleTrigger calls
 * Check and runs the action on proceed. Otherwise it shows the dialog once and verifies the answer
 * through LicenseCore.
 */
using System;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// The pure decision behind the blocked dialog; caption and reference creation funnels
    /// through this before touching the document. A trial is blocked when
    /// <see cref="TrialClock.Evaluate"/> reports anything but an active trial.
    /// </summary>
    public static class TrialGate
    {
        /// <summary>Buy instructions shown verbatim inside the blocked dialog.</summary>
        public const string BuyInstructionsText =
            "Your 30-day Trial has ended. Buy a $5 one-time Paid license and enter it below " +
            "to keep creating captions and references.\n" +
            "Buy: " + BuyPageUrl;

        /// <summary>The buy page.</summary>
        public const string BuyPageUrl = "https://shop.example/#buy";

        /// <summary>
        /// Evaluates the trial-window rules and returns only the gate decision; it never mutates a
        /// trial store and owns no UI. <see cref="HandleTrigger"/> drives the dialog flow from an outcome.
        /// </summary>
        public static GateOutcome Check(TriggerKind kind, bool hasValidLicense, TrialStore.ResolvedDates resolved, DateTime today)
        {
            // The outcome starts as Blocked, so any path that does not explicitly grant falls
            // through as blocked.
            var outcome = new GateOutcome
            {
                Decision = Decision.Blocked,
                BlockedDialogShown = false,
                ShouldInitializeStores = false,
                DocumentTouched = false,
            };

            if (hasValidLicense)
            {
                outcome.Decision = Decision.Proceed;
                return outcome;
            }

            // Fresh install / no trial store yet: never block, and tell the caller to initialize.
            if (!resolved.HasFirstRun)
            {
                outcome.Decision = Decision.Proceed;
                outcome.ShouldInitializeStores = true;
                return outcome;
            }

            // Only Status is used here. HandleTrigger evaluates the clock a second time to put the
            // status name into the dialog request.
            var status = TrialClock.Evaluate(resolved.FirstRun, resolved.LastSeen, today).Status;
            if (status == TrialClock.TrialStatus.Active)
            {
                outcome.Decision = Decision.Proceed;
                return outcome;
            }

            // Expired or tampered: block.
            outcome.BlockedDialogShown = true;
            return outcome;
        }

        /// <summary>
        /// Drives the creation gate for a trigger: when the gate proceeds, <paramref name="triggerAction"/>
        /// runs; when it is blocked, <paramref name="dialog"/> is shown once, and a license entered there
        /// that verifies against <paramref name="verificationKey"/> unblocks and runs the trigger. A
        /// cancelled dialog or an invalid code leaves the document untouched.
        /// </summary>
        public static GateOutcome HandleTrigger(
            TriggerKind kind,
            bool hasValidLicense,
            TrialStore.ResolvedDates resolved,
            DateTime today,
            LicensePublicKey verificationKey,
            ITrialBlockedDialog dialog,
            Action triggerAction)
        {
            // The action runs at most once per call: either on the proceed branch, which returns
            // early, or after a verified dialog entry.
            var outcome = Check(kind, hasValidLicense, resolved, today);

            if (outcome.Decision == Decision.Proceed)
            {
                if (triggerAction != null)
                {
                    triggerAction();
                }
                // DocumentTouched is set even when triggerAction is null, so it records that the
                // trigger was let through, not that an action actually ran.
                outcome.DocumentTouched = true;
                return outcome;
            }

            // Only expired or tampered trials reach this point, so TrialState is always the enum
            // name "Expired" or "Tampered".
            var trial = TrialClock.Evaluate(resolved.FirstRun, resolved.LastSeen, today);
            var result = dialog.Show(new BlockedDialogRequest
            {
                Kind = kind,
                TrialState = trial.Status.ToString(),
                BuyInstructions = BuyInstructionsText,
                AcceptsLicenseEntry = true,
            });
            outcome.BlockedDialogShown = true;

            // A null result, a cancel or a code that fails verification leaves the outcome Blocked
            // with DocumentTouched false. A verified code unlocks only this one trigger. Nothing
            // here stores the license, so a later call is gated again unless the caller records
            // it.
            if (result != null && result.LicenseEntered &&
                LicenseCore.Verify(result.BuyerEmail, result.LicenseCode, verificationKey))
            {
                if (triggerAction != null)
                {
                    triggerAction();
                }
                outcome.Decision = Decision.Proceed;
                outcome.DocumentTouched = true;
            }

            return outcome;
        }

        /// <summary>Caption vs. Reference creation trigger the gate arbitrates.</summary>
        public enum TriggerKind
        {
            /// <summary>A caption creation trigger.</summary>
            Caption,

            /// <summary>A reference-field (cross-reference) creation trigger.</summary>
            Reference,
        }

        /// <summary>Whether the caller may proceed with the trigger it is about to commit.</summary>
        public enum Decision
        {
            /// <summary>Proceed with the trigger.</summary>
            Proceed,

            /// <summary>Blocked; the caller must not mutate the document.</summary>
            Blocked,
        }

        /// <summary>
        /// The decision plus flags the caller must honour.
        /// </summary>
        public struct GateOutcome
        {
            /// <summary>Proceed or Blocked.</summary>
            public Decision Decision;

            /// <summary>
            /// True when the trigger is blocked and the blocked dialog is (or is to be) shown.
            /// </summary>
            public bool BlockedDialogShown;

            /// <summary>True when the caller should seed the trial baselines.</summary>
            public bool ShouldInitializeStores;

            /// <summary>
            /// True once the trigger action has been delivered. Check never sets this.
            /// </summary>
            public bool DocumentTouched;
        }
    }
}
