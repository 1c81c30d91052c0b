/*
 * How an autostop is triggered, as AutoStopSettings holds it.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// How an autostop is triggered; None stops only when asked.
    /// </summary>
    public enum AutoStopMode
    {
        None = 0,
    }
}
