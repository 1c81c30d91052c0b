/*
 * Enumerates how an operation picks its tag; None is the zero default.
 */
namespace Impinj.OctaneSdk.Internals
{
    public enum TargetTagType
    {
        None = 0,
        NextTagSeen = 1,
        WildcardTag = 2,
        SpecificTag = 3
    }
}
