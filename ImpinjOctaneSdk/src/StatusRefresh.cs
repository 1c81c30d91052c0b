namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Specifies what part of the reader status we should refresh.
    /// </summary>
    public enum StatusRefresh
    {
        /// <summary>
        /// None is zero, so a default value asks for no refresh.
        /// </summary>
        None = 0,
        Everything = 1,
        JustAntennas = 2,
        JustGpis = 3
    }
}
