namespace Impinj.OctaneSdk
{
    /// <summary>
    /// The possible operational states the reader can be in.
    /// </summary>
    public enum OperationalState
    {
        /// <summary>
        /// Zero value, so a field that is never assigned reads as Unknown rather than as any real
        /// reader state.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Reader is not pointing to the requested ReaderOperationConfig.
        /// </summary>
        NotSet = 1,

        /// <summary>
        /// Reader is pointing to a ReaderOperationConfig not created by the SDK.
        /// </summary>
        ForeignSettings = 2,

        /// <summary>
        /// Reader is ready to send Tag Inventory Reports.
        /// </summary>
        Ready = 3,

        /// <summary>
        /// The reader is actively singulating a tag.
        /// </summary>
        Singulating = 4
    }
}
