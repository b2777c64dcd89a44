/*
 * Classifies a trial as active, expired or tampered from its first-run date, last-seen date and
 * today. All three are reduced to date-only values first, so time of day never changes the result.
 * The result also carries the last-seen date the caller should record, and that date never moves
 * earlier than the recorded one.
 */
using System;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// The consumer trial clock. A new trial gets 30 calendar days counted by local calendar date
    /// (so time of day grants nothing), giving <c>30 - elapsedDays</c> days remaining.
    ///
    /// A first-run date after today, a last-seen date after today (a clock rolled back), or a
    /// first-run date after the last-seen date is treated as tampering.
    /// </summary>
    public static class TrialClock
    {
        /// <summary>Length of a new trial, counted from the first-run date.</summary>
        public const int TrialDurationDays = 30;

        /// <summary>Outcome of evaluating a trial against the current local date.</summary>
        public enum TrialStatus
        {
            Active,
            Expired,
            Tampered,
        }

        /// <summary>Result of <see cref="Evaluate"/>.</summary>
        public struct TrialResult
        {
            /// <summary>Whether the trial is usable, expired, or has implausible dates.</summary>
            public TrialStatus Status;

            /// <summary>Days left in an active trial; 0 otherwise.</summary>
            public int DaysRemaining;

            /// <summary>
            /// The date the trial should keep as its last-seen baseline: the later of today and
            /// the recorded last-seen date, or the recorded last-seen date unchanged for a
            /// tampered trial.
            /// </summary>
            public DateTime EffectiveLastSeen;

            /// <summary>True when the trial grants no capability.</summary>
            public bool Blocked
            {
                get { return Status != TrialStatus.Active; }
            }
        }

        /// <summary>
        /// Evaluates the trial against the local date.
        /// </summary>
        public static TrialResult Evaluate(DateTime firstRun, DateTime lastSeen, DateTime today)
        {
            // Because times are dropped, a trial started at 23:59 loses its first day at midnight,
            // exactly like one started at 00:01.
            var first = firstRun.Date;
            var last = lastSeen.Date;
            var now = today.Date;

            // Each of these orderings means today sits before a stored date or the stored dates
            // contradict each other. The recorded last-seen is handed back unchanged instead of
            // being advanced to today.
            if (now < first || now < last || first > last)
            {
                return new TrialResult
                {
                    Status = TrialStatus.Tampered,
                    DaysRemaining = 0,
                    EffectiveLastSeen = last,
                };
            }

            // Past the tampering check, now is never before first, so elapsedDays is never
            // negative. For example, a first run on day 0 checked on day 29 gives 29 elapsed and 1
            // day remaining, while day 30 gives 30 elapsed and the trial expires.
            var elapsedDays = (now - first).Days;
            if (elapsedDays >= TrialDurationDays)
            {
                return new TrialResult
                {
                    Status = TrialStatus.Expired,
                    DaysRemaining = 0,
                    EffectiveLastSeen = now > last ? now : last,
                };
            }

            return new TrialResult
            {
                Status = TrialStatus.Active,
                DaysRemaining = TrialDurationDays - elapsedDays,
                EffectiveLastSeen = now > last ? now : last,
            };
        }
    }
}
