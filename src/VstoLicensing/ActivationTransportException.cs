/*
 * Marks an activation attempt that got no usable server answer, which callers handle apart from a
 * rejection.
 */
using System;

namespace CaptionRefAssist.VstoLicensing
{
    public sealed class ActivationTransportException : Exception
    {
        public ActivationTransportException(string message)
            : base(message)
        {
        }

        public ActivationTransportException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
