/*
 * The tags a reader reports, each with its EPC and what the report includes.
 */
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// One tag as the reader saw it.
    /// </summary>
    public class Tag
    {
        public TagData Epc { get; set; }
        public ushort AntennaPortNumber { get; set; }
        public double PeakRssiInDbm { get; set; }
        public double PhaseAngleInRadians { get; set; }
        public ushort TagSeenCount { get; set; }
        public ushort PcBits { get; set; }
    }

    /// <summary>
    /// The tags of one report.
    /// </summary>
    public class TagReport
    {
        public List<Tag> Tags { get; } = new List<Tag>();
    }
}
