/*
 * Carries data between the trial gate and the blocked dialog. The request says what was blocked
 * and what to show, and the result holds the user's answer, built through one factory for a cancel
 * and one for an entered email and code.
 */
namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// What the blocked dialog is asked to show.
    /// </summary>
    public sealed class BlockedDialogRequest
    {
        public TrialGate.TriggerKind Kind;
        public string TrialState;
        public string BuyInstructions;
        public bool AcceptsLicenseEntry;
    }

    /// <summary>
    /// The user's answer to the blocked dialog.
    /// </summary>
    public sealed class BlockedDialogResult
    {
        public bool LicenseEntered;
        public string BuyerEmail;
        public string LicenseCode;

        public static BlockedDialogResult Cancelled()
        {
            // A cancel leaves the email and code null.
            return new BlockedDialogResult { LicenseEntered = false };
        }

        public static BlockedDialogResult Entered(string buyerEmail, string licenseCode)
        {
            return new BlockedDialogResult
            {
                LicenseEntered = true,
                BuyerEmail = buyerEmail,
                LicenseCode = licenseCode,
            };
        }
    }
}
