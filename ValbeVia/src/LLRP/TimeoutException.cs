/*
 * Declares a timeout exception for LLRP code, with either no message or a given one.
 */
using System;

namespace ValbeVia.LLRP
{
    public class TimeoutException : System.Exception
    {
        public TimeoutException() : base()
        {
        }

        public TimeoutException(string message)
            : base(message)
        {
        }
    }
}
