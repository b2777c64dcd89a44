/*
 * Holds the fixed titles and texts for the two activation failures that share a message: an
 * unreachable server and a rejected licence. The trigger adapter shows these in a message box; the
 * activation-limit message is built separately there.
 */
namespace CaptionRefAssist.VstoLicensing
{
    /// <summary>
    /// Titles and message bodies for the activation failure popups.
    /// </summary>
    public static class ActivationMessages
    {
        public const string UnreachableTitle = "CaptionRefAssist — Could not reach the activation server";
        public const string RejectedTitle = "CaptionRefAssist — License not accepted";

        /// <summary>UNREACHABLE: transport failure only — nothing was recorded as activated.</summary>
        public static string ForUnreachable()
        {
            // Shown only after an ActivationTransportException.
            return "The activation server could not be reached — check your connection and retry. Your document was left unchanged.";
        }

        /// <summary>REJECTED: the server answered but did not accept the license.</summary>
        public static string ForRejected()
        {
            // Shown for every verdict that is not activated, already licensed or limited.
            return "The license does not match — check the buyer email and Paid license code and retry. Your document was left unchanged.";
        }
    }
}
