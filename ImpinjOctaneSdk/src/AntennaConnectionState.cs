namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Possible values for an antenna's connection state.
    /// </summary>
    public enum AntennaConnectionState
    {
        /// <summary>
        /// Connection state for this port is unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Connection state not applicable for this port.
        /// </summary>
        NotApplicable = 1,
        /// <summary>
        /// Antenna is physically attached to the port.
        /// </summary>
        Connected = 2,
        /// <summary>
        /// Antenna is NOT attached to the port.
        /// </summary>
        NotConnected = 3,
    }
}
