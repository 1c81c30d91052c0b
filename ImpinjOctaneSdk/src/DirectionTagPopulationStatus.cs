/*
 * The tag population status a direction report carries.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// The state of the tag population a direction report comes from.
    /// </summary>
    public enum DirectionTagPopulationStatus
    {
    }
}
