namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Possible values for a GPIO's state.
    /// </summary>
    public enum GpioState
    {
        /// <summary>
        /// State for this port is unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// State is not applicable for this port.
        /// </summary>
        NotApplicable = 1,
        /// <summary>
        /// State is low for this port.
        /// </summary>
        Low = 2,
        /// <summary>
        /// State is high for this port.
        /// </summary>
        High = 3,
    }
}
