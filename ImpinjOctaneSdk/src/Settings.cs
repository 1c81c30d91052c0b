/*
 * The reader settings ApplySettings sends: reports, antennas, RF mode, session and tag population.
 */
using System.Collections.Generic;
using System.Linq;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// How tag and tag-op reports reach the application: as they arrive, or all at once when the
    /// reader stops.
    /// </summary>
    public enum ReportMode
    {
        Individual = 0,
        BatchAfterStop = 1,
    }

    /// <summary>
    /// Which fields each tag report carries, and when reports are delivered.
    /// </summary>
    public class ReportSettings
    {
        public ReportMode Mode { get; set; }
        public bool IncludeAntennaPortNumber { get; set; }
        public bool IncludePeakRssi { get; set; }
        public bool IncludePhaseAngle { get; set; }
        public bool IncludeSeenCount { get; set; }
        public bool IncludePcBits { get; set; }
    }

    /// <summary>
    /// One antenna port: whether it is used and its transmit power.
    /// </summary>
    public class AntennaConfig
    {
        public AntennaConfig(ushort portNumber)
        {
            PortNumber = portNumber;
        }

        public ushort PortNumber { get; }
        public bool IsEnabled { get; set; }
        public double TxPowerInDbm { get; set; }
    }

    /// <summary>
    /// The reader's antenna ports.
    /// </summary>
    public class AntennaConfigGroup : List<AntennaConfig>
    {
        public void DisableAll()
        {
            ForEach(a => a.IsEnabled = false);
        }

        public AntennaConfig GetAntenna(ushort portNumber)
        {
            return this.First(a => a.PortNumber == portNumber);
        }
    }

    /// <summary>
    /// The reader settings ApplySettings sends: reports, antennas, and the RF mode, session and tag
    /// population of the inventory.
    /// </summary>
    public class Settings
    {
        public ReportSettings Report { get; set; } = new ReportSettings();
        public AntennaConfigGroup Antennas { get; set; } = new AntennaConfigGroup();
        public uint RfMode { get; set; }
        public ushort Session { get; set; }
        public ushort TagPopulationEstimate { get; set; }
    }
}
