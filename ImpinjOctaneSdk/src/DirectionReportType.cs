/*
 * The event type a direction report carries.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// The kind of event a direction report tells of.
    /// </summary>
    public enum DirectionReportType
    {
    }
}
