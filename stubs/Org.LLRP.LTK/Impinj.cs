/*
 * Stand-in for the LLRP toolkit (not the real library): the reader maker's custom parameters
 * that the code uses.
 */
namespace Org.LLRP.LTK.LLRPV1.Impinj
{
    /// <summary>
    /// Diagnostic data a direction report may carry.
    /// </summary>
    public class PARAM_ImpinjDirectionDiagnosticData
    {
    }
}
