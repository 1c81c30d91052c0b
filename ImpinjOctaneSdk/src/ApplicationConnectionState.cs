namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Enumerates the possible reader connection states from the application's point of view.
    /// </summary>
    public enum ApplicationConnectionState
    {
        /// <summary>
        /// The application is not connected to the reader.
        /// </summary>
        NotConnected = 0,
        /// <summary>
        /// The application has successfully connected to the reader.
        /// </summary>
        Connected = 1,
        /// <summary>
        /// The application is disconnected from the reader under normal circumstances.
        /// </summary>
        Disconnected = 2,
        /// <summary>
        /// The application lost its connection to the reader.
        /// </summary>
        ConnectionLost = 3,
        /// <summary>
        /// The application failed to connect to the reader because the reader is not on the target network.
        /// </summary>
        FailedReaderNotOnNetwork = 4,
        /// <summary>
        /// The application failed to connect to the reader because the reader is already connected to another application.
        /// </summary>
        FailedReaderConnectedToAnother = 5,
        /// <summary>
        /// The application failed to connect to the reader under other circumstances.
        /// </summary>
        FailedReaderOtherReason = 6
    }
}
