/*
 * Merges trial dates read from several local sources, plus an optional server first-run date, into
 * one first-run and last-seen pair. The earliest first-run and the latest last-seen win, so a
 * source reporting a later start or an earlier last-seen than the others has no effect. The
 * four-argument overload clamps the server date, appends it as one more first-run source,
 * delegates to the three-argument overload, and then keeps last-seen from falling behind a past
 * first-run.
 */
using System;

namespace CaptionRefAssist.Licensing
{
    /// <summary>
    /// Pure resolution of trial dates from several storage sources: the earliest parsed first-run
    /// date wins, and the latest parsed last-seen date wins. A null entry is an unavailable or
    /// unparseable source and is simply skipped; when no source is usable both dates are today.
    /// </summary>
    public static class TrialStore
    {
        /// <summary>
        /// Resolved trial dates.
        /// </summary>
        public struct ResolvedDates
        {
            /// <summary>Whether any source held a usable first-run date.</summary>
            public bool HasFirstRun;

            /// <summary>
            /// The earliest usable first-run date across all sources, or today when none is usable.
            /// </summary>
            public DateTime FirstRun;

            /// <summary>
            /// The latest usable last-seen date across all sources, or today when none is usable.
            /// </summary>
            public DateTime LastSeen;
        }

        /// <summary>
        /// Resolves the local sources plus an optional server first-run date.
        ///
        /// A server date more than one day after today is kept as it is; one no later than
        /// tomorrow is clamped to today at most. When the resolved first-run date is not in the
        /// future, the last-seen date is raised to at least the first-run date.
        /// </summary>
        public static ResolvedDates Resolve(DateTime?[] firstRuns, DateTime?[] lastSeens, DateTime today, DateTime? serverFirstRun)
        {
            var localCount = firstRuns == null ? 0 : firstRuns.Length;
            // One extra slot at the end is reserved for the server date and stays null when there
            // is none. A null firstRuns array yields a one-slot array.
            var combined = new DateTime?[localCount + 1];
            if (localCount > 0)
            {
                Array.Copy(firstRuns, combined, localCount);
            }

            DateTime? clampedServerFirstRun = null;
            if (serverFirstRun.HasValue)
            {
                // A server date more than a day ahead stays as it is, which can leave the resolved
                // first run in the future so TrialClock reports tampering. Tomorrow and today both
                // become today, and earlier dates are kept. For example, with today the 10th, a
                // server 12th stays the 12th, an 11th becomes the 10th, and a 5th stays the 5th.
                var raw = serverFirstRun.Value.Date;
                var tomorrow = today.Date.AddDays(1);
                if (raw > tomorrow)
                {
                    clampedServerFirstRun = raw;
                }
                else
                {
                    clampedServerFirstRun = raw < today.Date ? raw : today.Date;
                }
            }

            combined[localCount] = clampedServerFirstRun;

            var resolved = Resolve(combined, lastSeens, today);

            // Keep last-seen no earlier than a first-run date that is not in the future.
            if (resolved.HasFirstRun && resolved.FirstRun <= today.Date &&
                resolved.LastSeen < resolved.FirstRun)
            {
                resolved.LastSeen = resolved.FirstRun;
            }

            return resolved;
        }

        /// <summary>
        /// Resolves a set of source dates (null = unavailable/unparseable source) into a single, usable
        /// pair of trial dates.
        /// </summary>
        public static ResolvedDates Resolve(DateTime?[] firstRuns, DateTime?[] lastSeens, DateTime today)
        {
            // Both dates default to today, so an install with no usable source looks like a trial
            // starting today. HasFirstRun stays false to tell that case apart.
            var resolved = new ResolvedDates
            {
                HasFirstRun = false,
                FirstRun = today.Date,
                LastSeen = today.Date,
            };

            if (firstRuns != null)
            {
                for (var i = 0; i < firstRuns.Length; i++)
                {
                    if (!firstRuns[i].HasValue)
                    {
                        continue;
                    }

                    var candidate = firstRuns[i].Value.Date;
                    // The first non-null value seeds the minimum, and later values replace it only
                    // when strictly earlier. Times are dropped before comparing.
                    if (!resolved.HasFirstRun || candidate < resolved.FirstRun)
                    {
                        resolved.HasFirstRun = true;
                        resolved.FirstRun = candidate;
                    }
                }
            }

            var anyLastSeen = false;
            // The initial today value is only a placeholder. The first real value replaces it even
            // when it is earlier, so a past last-seen survives here.
            var newestLastSeen = today.Date;
            if (lastSeens != null)
            {
                for (var i = 0; i < lastSeens.Length; i++)
                {
                    if (!lastSeens[i].HasValue)
                    {
                        continue;
                    }

                    var candidate = lastSeens[i].Value.Date;
                    if (!anyLastSeen || candidate > newestLastSeen)
                    {
                        anyLastSeen = true;
                        newestLastSeen = candidate;
                    }
                }
            }

            if (anyLastSeen)
            {
                resolved.LastSeen = newestLastSeen;
            }

            return resolved;
        }
    }
}
