/*
 * The exception this library throws when a call fails.
 */
using System;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Thrown when a call of this library fails; the message says why.
    /// </summary>
    public class OctaneSdkException : Exception
    {
        public OctaneSdkException(string message) : base(message)
        {
        }
    }
}
