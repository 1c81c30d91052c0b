/*
 * A time a direction report carries.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// A time the reader reports, such as when a tag was first or last seen.
    /// </summary>
    public class ImpinjTimestamp
    {
    }
}
