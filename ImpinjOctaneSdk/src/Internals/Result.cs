/*
 * Lists outcome codes for internal operations: Success is zero, and each other value names a
 * specific reason an operation did not succeed, grouped loosely around connecting, feature sets,
 * status, settings, messaging and threading.
 */
namespace Impinj.OctaneSdk.Internals
{
    public enum Result
    {
        /// <summary>
        /// Being zero, Success is also what an uninitialized or defaulted Result holds.
        /// </summary>
        Success = 0,
        Error = 1,
        Unimplemented = 2,
        UnhandledException = 3,
        AlreadyConnected = 4,
        ReaderNotOnNetwork = 5,
        ConnectionStatusTimeout = 6,
        ConnectionStatusMalformed = 7,
        ReaderConnectedToAnother = 8,
        ReaderRefusedConnection = 9,
        FailedPrepareFeatureSet = 10,
        NotConnected = 11,
        MissingFeatureSet = 12,
        BadFeatureSet = 13,
        MissingStatus = 14,
        InvalidStatusRefreshArgument = 15,
        InvalidSettings = 16,
        ReaderNotSet = 17,
        ReaderNotIdle = 18,
        SendMessageFailed = 19,
        ReceivedErrorMessage = 20,
        Timeout = 21,
        LostConnection = 22,
        EndOfInput = 23,
        ResponseStatusMalformed = 24,
        ResponseStatusUnsuccessful = 25,
        ThreadingError = 26,
        ThreadContextError = 27
    }
}
