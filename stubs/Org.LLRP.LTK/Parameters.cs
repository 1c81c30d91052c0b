/*
 * Stand-in for the LLRP toolkit (not the real library): the LLRP parameters the code uses, each
 * with the fields it sets or reads. UNION_ types hold parameters of several kinds.
 */
using System.Collections.Generic;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1
{
    public interface IParameter
    {
    }

    /// <summary>
    /// Base of every parameter; Length is its encoded length in bytes, as the reader reports it.
    /// </summary>
    public abstract class Parameter : IParameter
    {
        public ushort Length;

        public override string ToString()
        {
            return LLRPXmlCodec.Encode(this, GetType().Name.Replace("PARAM_", "")).ToString();
        }
    }

    /// <summary>
    /// A field that holds parameters of several kinds, in order.
    /// </summary>
    public class ParameterList : List<IParameter>
    {
    }

    public class UNION_SpecParameter : ParameterList { }
    public class UNION_AirProtocolTagSpec : ParameterList { }
    public class UNION_AccessCommandOpSpec : ParameterList { }
    public class UNION_AccessCommandOpSpecResult : ParameterList { }
    public class UNION_EPCParameter : ParameterList { }
    public class UNION_AirProtocolInventoryCommandSettings : ParameterList { }
    public class UNION_AirProtocolEPCMemorySelector : ParameterList { }
    public class UNION_AirProtocolUHFRFModeTable : ParameterList { }

    public class PARAM_LLRPStatus : Parameter
    {
        public ENUM_StatusCode StatusCode;
        public string ErrorDescription;
    }

    public class PARAM_ROSpec : Parameter
    {
        public uint ROSpecID;
        public byte Priority;
        public ENUM_ROSpecState CurrentState;
        public PARAM_ROBoundarySpec ROBoundarySpec;
        public UNION_SpecParameter SpecParameter;
        public PARAM_ROReportSpec ROReportSpec;
    }

    public class PARAM_ROBoundarySpec : Parameter
    {
        public PARAM_ROSpecStartTrigger ROSpecStartTrigger;
        public PARAM_ROSpecStopTrigger ROSpecStopTrigger;
    }

    public class PARAM_ROSpecStartTrigger : Parameter
    {
        public ENUM_ROSpecStartTriggerType ROSpecStartTriggerType;
    }

    public class PARAM_ROSpecStopTrigger : Parameter
    {
        public ENUM_ROSpecStopTriggerType ROSpecStopTriggerType;
        public uint DurationTriggerValue;
    }

    public class PARAM_AISpec : Parameter
    {
        public UInt16Array AntennaIDs;
        public PARAM_AISpecStopTrigger AISpecStopTrigger;
        public PARAM_InventoryParameterSpec[] InventoryParameterSpec;
    }

    public class PARAM_AISpecStopTrigger : Parameter
    {
        public ENUM_AISpecStopTriggerType AISpecStopTriggerType;
        public uint DurationTrigger;
    }

    public class PARAM_InventoryParameterSpec : Parameter
    {
        public ushort InventoryParameterSpecID;
        public ENUM_AirProtocols ProtocolID;
    }

    public class PARAM_ROReportSpec : Parameter
    {
        public ENUM_ROReportTriggerType ROReportTrigger;
        public ushort N;
        public PARAM_TagReportContentSelector TagReportContentSelector;
    }

    public class PARAM_TagReportContentSelector : Parameter
    {
        public bool EnableROSpecID;
        public bool EnableSpecIndex;
        public bool EnableInventoryParameterSpecID;
        public bool EnableAntennaID;
        public bool EnableChannelIndex;
        public bool EnablePeakRSSI;
        public bool EnableFirstSeenTimestamp;
        public bool EnableLastSeenTimestamp;
        public bool EnableTagSeenCount;
        public bool EnableAccessSpecID;
        public UNION_AirProtocolEPCMemorySelector AirProtocolEPCMemorySelector;
    }

    public class PARAM_C1G2EPCMemorySelector : Parameter
    {
        public bool EnableCRC;
        public bool EnablePCBits;
    }

    public class PARAM_AccessSpec : Parameter
    {
        public uint AccessSpecID;
        public ushort AntennaID;
        public ENUM_AirProtocols ProtocolID;
        public ENUM_AccessSpecState CurrentState;
        public uint ROSpecID;
        public PARAM_AccessSpecStopTrigger AccessSpecStopTrigger;
        public PARAM_AccessCommand AccessCommand;
    }

    public class PARAM_AccessSpecStopTrigger : Parameter
    {
        public ENUM_AccessSpecStopTriggerType AccessSpecStopTrigger;
        public ushort OperationCountValue;
    }

    public class PARAM_AccessCommand : Parameter
    {
        public UNION_AirProtocolTagSpec AirProtocolTagSpec;
        public UNION_AccessCommandOpSpec AccessCommandOpSpec;
    }

    public class PARAM_C1G2TagSpec : Parameter
    {
        public PARAM_C1G2TargetTag[] C1G2TargetTag;
    }

    public class PARAM_C1G2TargetTag : Parameter
    {
        public TwoBits MB;
        public bool Match;
        public ushort Pointer;
        public LLRPBitArray TagMask;
        public LLRPBitArray TagData;
    }

    public class PARAM_C1G2Read : Parameter
    {
        public ushort OpSpecID;
        public uint AccessPassword;
        public TwoBits MB;
        public ushort WordPointer;
        public ushort WordCount;
    }

    public class PARAM_C1G2Write : Parameter
    {
        public ushort OpSpecID;
        public uint AccessPassword;
        public TwoBits MB;
        public ushort WordPointer;
        public UInt16Array WriteData;
    }

    public class PARAM_TagReportData : Parameter
    {
        public UNION_EPCParameter EPCParameter;
        public PARAM_ROSpecID ROSpecID;
        public PARAM_AccessSpecID AccessSpecID;
        public UNION_AccessCommandOpSpecResult AccessCommandOpSpecResult;
    }

    public class PARAM_ROSpecID : Parameter
    {
        public uint ROSpecID;
    }

    public class PARAM_AccessSpecID : Parameter
    {
        public uint AccessSpecID;
    }

    public class PARAM_EPC_96 : Parameter
    {
        public LLRPBitArray EPC;
    }

    public class PARAM_EPCData : Parameter
    {
        public LLRPBitArray EPC;
    }

    public class PARAM_C1G2ReadOpSpecResult : Parameter
    {
        public ENUM_C1G2ReadResultType Result;
        public ushort OpSpecID;
        public UInt16Array ReadData;
    }

    public class PARAM_C1G2WriteOpSpecResult : Parameter
    {
        public ENUM_C1G2WriteResultType Result;
        public ushort OpSpecID;
        public ushort NumWordsWritten;
    }

    public class PARAM_AccessReportSpec : Parameter
    {
        public ENUM_AccessReportTriggerType AccessReportTrigger;
    }

    public class PARAM_AntennaConfiguration : Parameter
    {
        public ushort AntennaID;
        public PARAM_RFTransmitter RFTransmitter;
        public UNION_AirProtocolInventoryCommandSettings AirProtocolInventoryCommandSettings;
    }

    public class PARAM_RFTransmitter : Parameter
    {
        public ushort HopTableID;
        public ushort ChannelIndex;
        public ushort TransmitPower;
    }

    public class PARAM_C1G2InventoryCommand : Parameter
    {
        public bool TagInventoryStateAware;
        public PARAM_C1G2Filter[] C1G2Filter;
        public PARAM_C1G2RFControl C1G2RFControl;
        public PARAM_C1G2SingulationControl C1G2SingulationControl;
    }

    public class PARAM_C1G2RFControl : Parameter
    {
        public ushort ModeIndex;
        public ushort Tari;
    }

    public class PARAM_C1G2SingulationControl : Parameter
    {
        public TwoBits Session;
        public ushort TagPopulation;
        public uint TagTransitTime;
    }

    public class PARAM_C1G2Filter : Parameter
    {
        public PARAM_C1G2TagInventoryMask C1G2TagInventoryMask;
    }

    public class PARAM_C1G2TagInventoryMask : Parameter
    {
        public TwoBits MB;
        public ushort Pointer;
        public LLRPBitArray TagMask;
    }

    public class PARAM_EventsAndReports : Parameter
    {
        public bool HoldEventsAndReportsUponReconnect;
    }

    public class PARAM_KeepaliveSpec : Parameter
    {
        public ENUM_KeepaliveTriggerType KeepaliveTriggerType;
        public uint PeriodicTriggerValue;
    }

    public class PARAM_ReaderEventNotificationSpec : Parameter
    {
        public PARAM_EventNotificationState[] EventNotificationState;
    }

    public class PARAM_EventNotificationState : Parameter
    {
        public ENUM_NotificationEventType EventType;
        public bool NotificationState;
    }

    public class PARAM_ReaderEventNotificationData : Parameter
    {
        public PARAM_AISpecEvent AISpecEvent;
        public PARAM_ConnectionAttemptEvent ConnectionAttemptEvent;
    }

    public class PARAM_AISpecEvent : Parameter
    {
        public ENUM_AISpecEventType EventType;
        public uint ROSpecID;
        public ushort SpecIndex;
    }

    public class PARAM_ConnectionAttemptEvent : Parameter
    {
        public ENUM_ConnectionAttemptStatusType Status;
    }

    public class PARAM_RegulatoryCapabilities : Parameter
    {
        public ushort CountryCode;
        public ushort CommunicationsStandard;
        public PARAM_UHFBandCapabilities UHFBandCapabilities;
    }

    public class PARAM_UHFBandCapabilities : Parameter
    {
        public PARAM_TransmitPowerLevelTableEntry[] TransmitPowerLevelTableEntry;
        public UNION_AirProtocolUHFRFModeTable AirProtocolUHFRFModeTable;
    }

    /// <summary>
    /// TransmitPowerValue is in hundredths of a dBm.
    /// </summary>
    public class PARAM_TransmitPowerLevelTableEntry : Parameter
    {
        public ushort Index;
        public short TransmitPowerValue;
    }

    public class PARAM_C1G2UHFRFModeTable : Parameter
    {
        public PARAM_C1G2UHFRFModeTableEntry[] C1G2UHFRFModeTableEntry;
    }

    public class PARAM_C1G2UHFRFModeTableEntry : Parameter
    {
        public uint ModeIdentifier;
        public ENUM_C1G2DRValue DRValue;
        public bool EPCHAGTCConformance;
        public ENUM_C1G2MValue MValue;
        public ENUM_C1G2ForwardLinkModulation ForwardLinkModulation;
        public ENUM_C1G2SpectralMaskIndicator SpectralMaskIndicator;
        public uint BDRValue;
        public uint PIEValue;
        public uint MinTariValue;
        public uint MaxTariValue;
        public uint StepTariValue;
    }
}
