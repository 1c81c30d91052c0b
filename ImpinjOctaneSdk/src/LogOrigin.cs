/*
 * Enumerates where a log entry came from, ranging from user input to the reader.
 */
namespace Impinj.OctaneSdk
{
    public enum LogOrigin
    {
        Unknown = 0,
        UserInput = 1,
        Application = 2,
        ApiInput = 3,
        File = 4,
        OctaneSdkLibrary = 5,
        LlrpToolKit = 6,
        Platform = 7,
        Reader = 8,
        Other = 9,
    }
}
