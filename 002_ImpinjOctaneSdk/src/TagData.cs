namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Data read from or written to a tag, such as its EPC.
    /// </summary>
    public class TagData
    {
    }
}
