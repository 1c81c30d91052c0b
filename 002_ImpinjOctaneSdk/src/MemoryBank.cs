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
