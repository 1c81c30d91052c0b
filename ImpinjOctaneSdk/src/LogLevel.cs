/*
 * The level a log entry carries.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// The level of a log entry.
    /// </summary>
    public enum LogLevel
    {
    }
}
