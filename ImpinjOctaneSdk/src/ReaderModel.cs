/*
 * The reader models that the antenna and reader-mode lookups know.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// The reader models the antenna and reader-mode tables know.
    /// </summary>
    public enum ReaderModel
    {
        Unknown = 0,
        SpeedwayR120,
        SpeedwayR220,
        SpeedwayR420,
        XPortal,
        XArray,
        XArrayEAP,
        XArrayWM,
        XSpan,
        XSpanIPJ,
        XSpanETSI,
    }
}
