namespace Impinj.OctaneSdk.Internals
{
    /// <summary>
    /// This roughly corresponds to the LLRP ToolKit's ConnectionAttemptStatus enum.
    /// </summary>
    public enum LtkConnResult
    {
        /// <summary>
        /// Ok is zero, so a default LtkConnResult reads as a successful attempt.
        /// </summary>
        Ok = 0,
        AlreadyConnected = 1,
        Failed = 2,
        NotConnected = 3,
        TimedOut = 4,
        IoError = 5,
        TooBig = 6,
        DecodeError = 7,
        EncodeError = 8,
        RecvEof = 9,
        RecvFramingError = 10
    }
}
