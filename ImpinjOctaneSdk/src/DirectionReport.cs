using Org.LLRP.LTK.LLRPV1.Impinj;
namespace Impinj.OctaneSdk
{
    public class DirectionReport
    {
        /// <summary>
        /// Only code in this assembly can create instances.
        /// </summary>
        internal DirectionReport(){}
        /// <summary>
        /// Gets or sets referenced epc
        /// </summary>
        public TagData Epc { get; set; }
        /// <summary>
        /// Gets or sets last read timestamp
        /// </summary>
        public ImpinjTimestamp LastReadTimestamp { get; set; }
        /// <summary>
        /// Gets or sets last reported sector
        /// </summary>
        public short LastReadSector { get; set; }
        /// <summary>
        /// Gets or sets last report event type
        /// </summary>
        public DirectionReportType ReportType { get; set; }
        /// <summary>
        /// Gets or sets first seen timestamp
        /// </summary>
        public ImpinjTimestamp FirstSeenTimestamp { get; set; }
        /// <summary>
        /// Gets or sets first seen sector
        /// </summary>
        public byte FirstSeenSector { get; set; }
        /// <summary>
        /// Gets or sets tag population status
        /// </summary>
        public DirectionTagPopulationStatus TagPopulationStatus { get; set; }
        /// <summary>
        /// Gets or sets the direction diagnostic data
        /// </summary>
        public PARAM_ImpinjDirectionDiagnosticData DirectionDiagnosticData { get; set; }
    }
}
