/*
 * The memory banks of a C1G2 tag, as the primitive and tag-op parameters name them.
 */
namespace Impinj.OctaneSdk
{
    /// <summary>
    /// A tag's memory banks, numbered as the C1G2 air protocol numbers them; None selects no bank.
    /// </summary>
    public enum MemoryBank
    {
        Reserved = 0,
        Epc = 1,
        Tid = 2,
        User = 3,
        None = 4,
    }
}
