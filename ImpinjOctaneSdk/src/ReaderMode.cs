/*
 * The RF operating modes that the reader-mode lookup names.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// The reader's RF operating modes that the reader-mode tables name.
    /// </summary>
    public enum ReaderMode
    {
        MaxThroughput = 0,
        Hybrid,
        DenseReaderM4,
        DenseReaderM8,
        MaxMiller,
        DenseReaderM4Two,
        AutoSetDenseReader,
        AutoSetDenseReaderDeepScan,
        AutoSetStaticFast,
        AutoSetStaticDRM,
    }
}
