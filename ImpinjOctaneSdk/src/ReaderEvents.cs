/*
 * The events ImpinjReader raises, their handlers, and the reader capabilities it reads.
 */
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    public class ReaderStartedEvent
    {
    }

    public class ReaderStoppedEvent
    {
    }

    public delegate void TagsReportedHandler(ImpinjReader reader, TagReport report);
    public delegate void TagOpCompleteHandler(ImpinjReader reader, TagOpReport report);
    public delegate void ReaderStartedHandler(ImpinjReader reader, ReaderStartedEvent e);
    public delegate void ReaderStoppedHandler(ImpinjReader reader, ReaderStoppedEvent e);

    /// <summary>
    /// What the reader can do: its power table and its RF modes.
    /// </summary>
    public class ReaderCapabilities
    {
        public List<TxPowerEntry> TxPowers { get; } = new List<TxPowerEntry>();
        public List<ReaderModeEntry> RfModes { get; } = new List<ReaderModeEntry>();
    }
}
