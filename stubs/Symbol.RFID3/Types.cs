/*
 * Stand-in for the Motorola reader API (Symbol.RFID3), not the real library: the enums, data
 * classes, events and exceptions the window uses.
 */
using System;
using System.Collections.Generic;

namespace Symbol.RFID3
{
    public enum MEMORY_BANK { MEMORY_BANK_RESERVED = 0, MEMORY_BANK_EPC = 1, MEMORY_BANK_TID = 2, MEMORY_BANK_USER = 3 }
    public enum ACCESS_OPERATION_CODE { ACCESS_OPERATION_NONE, ACCESS_OPERATION_READ, ACCESS_OPERATION_WRITE }
    public enum ACCESS_OPERATION_STATUS { ACCESS_SUCCESS, ACCESS_TAG_MEMORY_OVERRUN_ERROR, ACCESS_TAG_NON_SPECIFIC_ERROR }
    public enum RFIDResults { RFID_API_SUCCESS, RFID_API_PARAM_ERROR, RFID_NO_ACCESS_IN_PROGRESS, RFID_READER_CONNECTION_FAILED, RFID_ACCESS_TAG_NOT_FOUND, RFID_ACCESS_TAG_WRITE_FAILED, RFID_COMM_SEND_FAILED }
    public enum TAG_EVENT_REPORT_TRIGGER { NEVER, IMMEDIATE, MODERATED }
    public enum SESSION { SESSION_S0 = 0, SESSION_S1 = 1, SESSION_S2 = 2, SESSION_S3 = 3 }

    /// <summary>
    /// One tag seen by the reader, with the memory an access operation read from it.
    /// </summary>
    public class TagData
    {
        public string TagID { get; internal set; }
        public string MemoryBankData { get; internal set; } = "";
        public MEMORY_BANK MemoryBank { get; internal set; }
        public uint MemoryBankDataOffset { get; internal set; }
        public uint TagSeenCount { get; internal set; } = 1;
        public ushort AntennaID { get; internal set; } = 1;
        public short PeakRSSI { get; internal set; }
        public ushort PC { get; internal set; }
        public ACCESS_OPERATION_CODE OpCode { get; internal set; }
        public ACCESS_OPERATION_STATUS OpStatus { get; internal set; }
    }

    public class TagEventReportInfo
    {
        public TAG_EVENT_REPORT_TRIGGER ReportNewTagEvent { get; set; }
        public TAG_EVENT_REPORT_TRIGGER ReportTagBackToVisibilityEvent { get; set; }
        public TAG_EVENT_REPORT_TRIGGER ReportTagInvisibleEvent { get; set; }
        public ushort NewTagEventModeratedTimeoutMilliseconds { get; set; }
        public ushort TagBackToVisibilityModeratedTimeoutMilliseconds { get; set; }
        public ushort TagInvisibleEventModeratedTimeoutMilliseconds { get; set; }
    }

    public class TriggerInfo
    {
        public TagEventReportInfo TagEventReportInfo { get; } = new TagEventReportInfo();
    }

    public class AntennaInfo
    {
        public AntennaInfo(ushort[] antennaID)
        {
            AntennaID = antennaID;
        }

        public ushort[] AntennaID { get; }
    }

    /// <summary>
    /// One RF mode of the reader's mode table.
    /// </summary>
    public class RFModeTableEntry
    {
        public uint ModeIdentifier { get; internal set; }
        public string Modulation { get; internal set; }
        public uint BdrValue { get; internal set; }
        public uint PieValue { get; internal set; }
        public uint MinTariValue { get; internal set; }
    }

    public class ReaderCapabilities
    {
        /// <summary>
        /// Transmit powers in hundredths of a dBm, by power index.
        /// </summary>
        public int[] TransmitPowerLevelValues { get; internal set; } = new int[0];
        public List<RFModeTableEntry> RFModes { get; } = new List<RFModeTableEntry>();
    }

    public class OperationFailureException : Exception
    {
        public OperationFailureException(RFIDResults result, string statusDescription, string vendorMessage = "") : base(statusDescription)
        {
            Result = result;
            StatusDescription = statusDescription;
            VendorMessage = vendorMessage;
        }

        public RFIDResults Result { get; }
        public string StatusDescription { get; }
        public string VendorMessage { get; }
    }

    public class InvalidUsageException : Exception
    {
        public InvalidUsageException(string info, string vendorMessage = "") : base(info)
        {
            Info = info;
            VendorMessage = vendorMessage;
        }

        public string Info { get; }
        public string VendorMessage { get; }
    }

    /// <summary>
    /// The reader's notifications: ReadNotify when tags were read. The stand-in keeps no tag
    /// buffer of limited size, so StatusNotify's buffer events never come.
    /// </summary>
    public class Events
    {
        public enum STATUS_EVENT_TYPE { BUFFER_FULL_WARNING_EVENT, BUFFER_FULL_EVENT }

        public class ReadEventData
        {
        }

        public class StatusEventData
        {
            public STATUS_EVENT_TYPE StatusEventType { get; internal set; }
        }

        public class ReadEventArgs : EventArgs
        {
            public ReadEventData ReadEventData { get; internal set; } = new ReadEventData();
        }

        public class StatusEventArgs : EventArgs
        {
            public StatusEventData StatusEventData { get; internal set; } = new StatusEventData();
        }

        public delegate void ReadNotifyHandler(object sender, ReadEventArgs readEventArgs);
        public delegate void StatusNotifyHandler(object sender, StatusEventArgs statusEventArgs);

        public event ReadNotifyHandler ReadNotify;
        public event StatusNotifyHandler StatusNotify;

        public bool AttachTagDataWithReadEvent { get; set; }
        public bool NotifyGPIEvent { get; set; }
        public bool NotifyAntennaEvent { get; set; }
        public bool NotifyReaderDisconnectEvent { get; set; }
        public bool NotifyBufferFullEvent { get; set; }
        public bool NotifyBufferFullWarningEvent { get; set; }
        public bool NotifyAccessStartEvent { get; set; }
        public bool NotifyAccessStopEvent { get; set; }
        public bool NotifyInventoryStartEvent { get; set; }
        public bool NotifyInventoryStopEvent { get; set; }
        public bool NotifyReaderExceptionEvent { get; set; }
        public bool NotifyTemperatureAlarmEvent { get; set; }

        internal void RaiseRead(object sender)
        {
            ReadNotify?.Invoke(sender, new ReadEventArgs());
        }
    }

    /// <summary>
    /// The antenna ports, each keeping the config, RF mode and singulation control it is given.
    /// </summary>
    public class Antennas
    {
        public class Config
        {
            public ushort TransmitPowerIndex { get; set; }
        }

        public class RFMode
        {
            public uint TableIndex { get; set; }
        }

        public class SingulationControl
        {
            public SESSION Session { get; set; } = SESSION.SESSION_S1;
            public ushort TagPopulation { get; set; } = 32;
            public ushort TagTransitTime { get; set; }
        }

        /// <summary>
        /// Each getter here returns a local copy and each setter just keeps the object it is given,
        /// so no call reaches a reader or can fail. In the reader API these calls go to the
        /// connected reader.
        /// </summary>
        public class SingleAntenna
        {
            private Config _config = new Config();
            private RFMode _rfMode = new RFMode();
            private SingulationControl _singulation = new SingulationControl();

            public Config GetConfig() { return new Config { TransmitPowerIndex = _config.TransmitPowerIndex }; }
            public void SetConfig(Config config) { _config = config; }
            public RFMode GetRFMode() { return new RFMode { TableIndex = _rfMode.TableIndex }; }
            public void SetRFMode(RFMode rfMode) { _rfMode = rfMode; }
            public SingulationControl GetSingulationControl() { return new SingulationControl { Session = _singulation.Session, TagPopulation = _singulation.TagPopulation, TagTransitTime = _singulation.TagTransitTime }; }
            public void SetSingulationControl(SingulationControl singulation) { _singulation = singulation; }
        }

        private readonly Dictionary<int, SingleAntenna> _antennas = new Dictionary<int, SingleAntenna>();

        /// <summary>
        /// This stub always lists only antenna 1, unlike the reader API, which reports the antenna
        /// ports of the connected reader.
        /// </summary>
        public ushort[] AvailableAntennas { get; } = { 1 };

        /// <summary>
        /// Any ID gets its own stored SingleAntenna on first use, created with the defaults above,
        /// even an ID that is not in AvailableAntennas.
        /// </summary>
        public SingleAntenna this[int antennaID]
        {
            get
            {
                SingleAntenna antenna;
                if (!_antennas.TryGetValue(antennaID, out antenna))
                    _antennas[antennaID] = antenna = new SingleAntenna();
                return antenna;
            }
        }
    }

    public class ReaderConfig
    {
        public Antennas Antennas { get; } = new Antennas();
    }
}
