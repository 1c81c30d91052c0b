using System;
using System.Collections.Generic;

using C1G2LLRPCapabilities       = Org.LLRP.LTK.LLRPV1.PARAM_C1G2LLRPCapabilities;
using GeneralDeviceCapabilities  = Org.LLRP.LTK.LLRPV1.PARAM_GeneralDeviceCapabilities;
using UHFBandCapabilities        = Org.LLRP.LTK.LLRPV1.PARAM_UHFBandCapabilities;
using LLRPCapabilities           = Org.LLRP.LTK.LLRPV1.PARAM_LLRPCapabilities;
using GetReaderCapabilitiesResp  = Org.LLRP.LTK.LLRPV1.MSG_GET_READER_CAPABILITIES_RESPONSE;
using GPIOCapabilities           = Org.LLRP.LTK.LLRPV1.PARAM_GPIOCapabilities;
using RegulatoryCapabilities     = Org.LLRP.LTK.LLRPV1.PARAM_RegulatoryCapabilities;
using ReceiveSensitivityEntry    = Org.LLRP.LTK.LLRPV1.PARAM_ReceiveSensitivityTableEntry;
using ImpinjDetailedVersion      = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjDetailedVersion;
using UHFRFModeTable             = Org.LLRP.LTK.LLRPV1.PARAM_C1G2UHFRFModeTable;
using UHFRFModeTableEntry        = Org.LLRP.LTK.LLRPV1.PARAM_C1G2UHFRFModeTableEntry;
using ImpinjSubRegulatoryRegion  = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjSubRegulatoryRegion;
using ImpinjGPICfg               = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjGPIDebounceConfiguration;
using ImpinjTemperature          = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjReaderTemperature;
using ImpinjLinkMonitor          = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjLinkMonitorConfiguration;
using ImpinjAccessConfiguration  = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjAccessSpecConfiguration;
using ImpinjGpsConfiguration     = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjGPSNMEASentences;
using TagReportContentSelector   = Org.LLRP.LTK.LLRPV1.PARAM_TagReportContentSelector;
using ImpinjContentSelector      = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjTagReportContentSelector;
using ImpinjTagDirectionReporting= Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjTagDirectionReporting;
using ImpinjFrequencyCapabilities= Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjFrequencyCapabilities;
using FrequencyInformation       = Org.LLRP.LTK.LLRPV1.PARAM_FrequencyInformation;
using FrequencyHopTable          = Org.LLRP.LTK.LLRPV1.PARAM_FrequencyHopTable;
using FixedFrequencyTable        = Org.LLRP.LTK.LLRPV1.PARAM_FixedFrequencyTable;
using Identification             = Org.LLRP.LTK.LLRPV1.PARAM_Identification;
using ReportSpec                 = Org.LLRP.LTK.LLRPV1.PARAM_ROReportSpec;
using ROReportTriggerType        = Org.LLRP.LTK.LLRPV1.ENUM_ROReportTriggerType;
using GetReaderConfigResp        = Org.LLRP.LTK.LLRPV1.MSG_GET_READER_CONFIG_RESPONSE;
using FactoryAntennaConfiguration= Org.LLRP.LTK.LLRPV1.PARAM_AntennaConfiguration;
using FactoryRfReceiver          = Org.LLRP.LTK.LLRPV1.PARAM_RFReceiver;
using FactoryRfTransmitter       = Org.LLRP.LTK.LLRPV1.PARAM_RFTransmitter;
using FactoryInventoryCommand    = Org.LLRP.LTK.LLRPV1.PARAM_C1G2InventoryCommand;
using FactoryRFControl           = Org.LLRP.LTK.LLRPV1.PARAM_C1G2RFControl;
using FactorySingulationControl  = Org.LLRP.LTK.LLRPV1.PARAM_C1G2SingulationControl;
using FactoryInventorySearchMode = Org.LLRP.LTK.LLRPV1.Impinj.PARAM_ImpinjInventorySearchMode;
using Rint                       = Org.LLRP.LTK.LLRPV1.DataType.Int32;
using Ruint                      = Org.LLRP.LTK.LLRPV1.DataType.UnsignedInteger;

namespace Impinj.OctaneSdk.Internals
{
    /// <summary>
    /// Static decoding from LLRP replies into a FeatureSet. A missing parameter is logged to the
    /// ErrorMessageReceiver and decoding continues, so one pass collects every missing item. The
    /// public sub-decoders append to the FeatureSet's tables and do not clear them.
    /// </summary>
    public class FeatureSetDecoder
    {
        /// <summary>
        /// Builds a <c>FeatureSet</c> from the Get Reader Capabilities and Get Reader Config Responses
        /// given to us by LLRP.  If any errors are noted during building, they are posted
        /// to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="capaRsp">Capabilities response given to us by LLRP</param>
        /// <param name="confRsp">Configuration response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        /// <returns>FeatureSet built from response messages</returns>
        public static FeatureSet Decode (
            GetReaderCapabilitiesResp capaRsp,
            GetReaderConfigResp       confRsp,
            ErrorMessageReceiver      errors)
        {
            // A new FeatureSet per call keeps the appended tables from carrying entries over
            // between calls.
            FeatureSet featureSet = new FeatureSet();

            DecodeCapabilities(featureSet, capaRsp, errors);
            // Search modes are not in either response, so the fixed table is added here, before
            // DecodeFactorySettings reverse-looks-up the factory ImpinjInventorySearchMode code.
            DecodeSearchModes(featureSet, errors);
            DecodeConfiguration(featureSet, confRsp, errors);

            // This must run after DecodeConfiguration, because it reads featureSet.Subregion,
            // which DecodeConfCustom sets, and it returns early for any subregion not starting
            // with "FCC".
            DecodeCapaReducedPowerFrequencies(featureSet, capaRsp, errors);
            // Factory decoding comes last because it relies on values set above: AntennaCount and
            // IsHoppingRegion from the capabilities, IsGpiDebounceAvailable from the
            // configuration, and the filled tables that the FeatureSetLookup reverse lookups
            // receive through featureSet.
            DecodeFactorySettings(featureSet, confRsp, errors);

            // Any error from any step discards the whole FeatureSet, not just the affected field.
            // ErrorCount is not compared with a starting value, so errors already in the receiver
            // before this call also produce null.
            if (0 != errors.ErrorCount)
            {
                featureSet = null;
            }

            return featureSet;
        }


        /// <summary>
        /// Decodes the Get Reader Capabilities response, and decodes values into the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="capaRsp">Capabilities response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeCapabilities (
            FeatureSet           featureSet,
            GetReaderCapabilitiesResp capaRsp,
            ErrorMessageReceiver errors)
        {
            DecodeCapaDetailedVersion(featureSet, capaRsp, errors);
            DecodeCapaGeneralDeviceCapabilities(featureSet, capaRsp, errors);
            DecodeCapaLlrpCapabilities(featureSet, capaRsp, errors);
            DecodeCapaC1G2LlrpCapabilities(featureSet, capaRsp, errors);
            DecodeCapaRegulatoryCapabilities(featureSet, capaRsp, errors);
        }


        /// <summary>
        /// Decodes the response's detailed version parameter inside a Get Reader Capabilities response and
        /// sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="capaRsp">Capabilities response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeCapaDetailedVersion (
            FeatureSet           featureSet,
            GetReaderCapabilitiesResp capaRsp,
            ErrorMessageReceiver errors)
        {
            ImpinjDetailedVersion dv = null;
            // The first ImpinjDetailedVersion in Custom is used. Any later ones are ignored.
            if (null != capaRsp.Custom && 0 < capaRsp.Custom.Length)
            {
                for (int i = 0; i < capaRsp.Custom.Length; i++)
                {
                    dv = capaRsp.Custom[i] as ImpinjDetailedVersion;
                    if (null != dv)
                    {
                        break;
                    }
                }
            }
            if (null == dv)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "ImpinjDetailedVersion parameter is missing");
            }
            else
            {
                featureSet.ModelName        = dv.ModelName;
                featureSet.SerialNumber     = dv.SerialNumber;
                featureSet.SoftwareVersion  = dv.SoftwareVersion;
                featureSet.FirmwareVersion  = dv.FirmwareVersion;
                featureSet.FpgaVersion      = dv.FPGAVersion;
                featureSet.PcbaVersion      = dv.PCBAVersion;
            }
        }


        /// <summary>
        /// Decodes a Get Reader Capabilities response's General Device Capabilities parameter,
        /// and sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="capaRsp">Capabilities response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeCapaGeneralDeviceCapabilities (
            FeatureSet           featureSet,
            GetReaderCapabilitiesResp capaRsp,
            ErrorMessageReceiver errors)
        {
            GeneralDeviceCapabilities gdcP = null;
            gdcP = capaRsp.GeneralDeviceCapabilities;
            if (null == gdcP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "GeneralDeviceCapabilities parameter is missing");
            }
            else
            {
                // The unsigned counts and model name are cast to int unchanged.
                featureSet.AntennaCount = (int)gdcP.MaxNumberOfAntennaSupported;
                featureSet.ModelNumber  = (int)gdcP.ModelName;

                GPIOCapabilities gpiP = null;
                gpiP = gdcP.GPIOCapabilities;
                if (null == gpiP)
                {
                    errors.Add(LogLevel.Error, LogOrigin.Reader, "GPIOCapabilities parameter is missing");
                }
                else
                {
                    featureSet.GpiCount = (int)gpiP.NumGPIs;
                    featureSet.GpoCount = (int)gpiP.NumGPOs;
                }

                ReceiveSensitivityEntry[] rxP = null;
                rxP = gdcP.ReceiveSensitivityTableEntry;
                // An empty table is treated the same as a missing one.
                if (null == rxP || rxP.Length < 1)
                {
                    errors.Add(LogLevel.Error, LogOrigin.Reader, "ReceiveSensitivityTableEntry parameters are missing");
                }
                else
                {
                    int nRx;

                    nRx = rxP.Length;
                    for (int i = 0; i < nRx; i++)
                    {
                        ReceiveSensitivityEntry rpE;
                        int rxDbm;

                        rpE = rxP[i];
                        // The reported value is an offset from -80 dBm; for example, a value of 10
                        // gives -70 dBm. It is computed before the index check, so the skipped
                        // entry also passes through this line.
                        rxDbm = -80 + (int)rpE.ReceiveSensitivityValue;
                        if (1 == rpE.Index)
                        {
                            // The reverse lookup in DecodeFactoryAntennaSettings handles this code
                            // separately.
                            continue; // skip the dummy 0 dBm //
                        }

                        RxSensitivityEntry rxE = new RxSensitivityEntry();
                        rxE.Dbm         = rxDbm;
                        rxE.LlrpCode    = (int)rpE.Index;
                        featureSet.RxSensitivities.Entries.Add(rxE);
                    }
                }
            }
        }


        /// <summary>
        /// Decodes a Get Reader Capabilities response's LLRP Capabilities parameter,
        /// and sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="capaRsp">Capabilities response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeCapaLlrpCapabilities (
            FeatureSet           featureSet,
            GetReaderCapabilitiesResp capaRsp,
            ErrorMessageReceiver errors)
        {
            LLRPCapabilities llrpP = null;
            llrpP = capaRsp.LLRPCapabilities;
            if (null == llrpP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "LLRPCapabilities parameter is missing");
            }
            else
            {
                featureSet.MaxAccessSpecs   = (int)llrpP.MaxNumAccessSpecs;
                // Zero access specs means the reader cannot run tag access, so the flag follows
                // the count directly.
                if (0 == featureSet.MaxAccessSpecs)
                {
                    featureSet.IsTagAccessAvailable = false;
                }
                else
                {
                    featureSet.IsTagAccessAvailable = true;
                }
            }
        }


        /// <summary>
        /// Decodes a Get Reader Capabilities response's C1G2 LLRP Capabilities parameter,
        /// and sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="capaRsp">Capabilities response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeCapaC1G2LlrpCapabilities (
            FeatureSet           featureSet,
            GetReaderCapabilitiesResp capaRsp,
            ErrorMessageReceiver errors)
        {
            C1G2LLRPCapabilities c1g2P = null;

            // This starts false so that a missing C1G2 parameter, or zero select filters, leaves
            // filtering unavailable.
            featureSet.IsFilteringAvailable = false;

            if (null != capaRsp.AirProtocolLLRPCapabilities &&
                0 < capaRsp.AirProtocolLLRPCapabilities.Length)
            {
                int nCap;

                nCap = capaRsp.AirProtocolLLRPCapabilities.Length;
                for (int i = 0; i < nCap; i++)
                {
                    // The first C1G2 entry among the air protocol capabilities is used.
                    c1g2P = capaRsp.AirProtocolLLRPCapabilities[i] as C1G2LLRPCapabilities;
                    if (null != c1g2P)
                    {
                        break;
                    }
                }
            }
            if (null == c1g2P)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "C1G2LLRPCapabilities parameter is missing");
            }
            else
            {
                if (0 != c1g2P.MaxNumSelectFiltersPerQuery)
                {
                    featureSet.IsFilteringAvailable = true;
                }
            }
        }


        /// <summary>
        /// Decodes the Get Reader Capabilities response's Regulatory Capabilities parameter,
        /// and sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="capaRsp">Capabilities response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeCapaRegulatoryCapabilities (
            FeatureSet           featureSet,
            GetReaderCapabilitiesResp capaRsp,
            ErrorMessageReceiver errors)
        {
            RegulatoryCapabilities regP = null;
            regP = capaRsp.RegulatoryCapabilities;
            if (null == regP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "RegulatoryCapabilities parameter is missing");
            }
            else
            {
                UHFBandCapabilities uhfP = null;
                uhfP = regP.UHFBandCapabilities;
                if (null == uhfP)
                {
                    errors.Add(LogLevel.Error, LogOrigin.Reader, "UHFBandCapabilities parameter is missing");
                }
                else
                {
                    DecodeUhfTxPowers(featureSet, uhfP, errors);
                    DecodeUhfTxFrequencies(featureSet, uhfP, errors);
                    DecodeUhfReaderModes(featureSet, uhfP, errors);
                }
            }
        }


        /// <summary>
        /// Decodes the Get Reader Capabilities response's UHF Band Capabilities parameter's
        /// Tx Power parameter, and sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="uhfCapa">UHF band capabilities given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeUhfTxPowers (
            FeatureSet           featureSet,
            UHFBandCapabilities  uhfCapa,
            ErrorMessageReceiver errors)
        {
            Org.LLRP.LTK.LLRPV1.PARAM_TransmitPowerLevelTableEntry[] txP = null;
            txP = uhfCapa.TransmitPowerLevelTableEntry;
            if (null == txP || txP.Length < 1)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "TransmitPowerLevelTableEntry parameters are missing");
            }
            else
            {
                int nTx;

                nTx = txP.Length;
                for (int i = 0; i < nTx; i++)
                {
                    Org.LLRP.LTK.LLRPV1.PARAM_TransmitPowerLevelTableEntry tpE;

                    tpE = txP[i];

                    TxPowerEntry txE = new TxPowerEntry ();
                    // LLRP gives transmit power in hundredths of a dBm; for example, 3000 becomes
                    // 30.0 dBm.
                    txE.Dbm         = 0.01 * tpE.TransmitPowerValue;
                    txE.LlrpCode    = (int)tpE.Index;
                    featureSet.TxPowers.Entries.Add(txE);
                }
            }
        }


        /// <summary>
        /// Decodes the Get Reader Capabilities response's UHF Band Capabilities parameter's
        /// Frequency Information parameter, and sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="uhfCapa">UHF band capabilities given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeUhfTxFrequencies (
            FeatureSet           featureSet,
            UHFBandCapabilities  uhfCapa,
            ErrorMessageReceiver errors)
        {
            FrequencyInformation fiP = null;
            fiP = uhfCapa.FrequencyInformation;
            if (null == fiP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "FrequencyInformation parameter is missing");
            }
            else
            {
                // IsHoppingRegion is set before the table checks, so it is right even when the hop
                // table is missing or empty.
                if (fiP.Hopping)
                {
                    featureSet.IsHoppingRegion = true;

                    if (null == fiP.FrequencyHopTable || fiP.FrequencyHopTable.Length < 1)
                    {
                        errors.Add(LogLevel.Error, LogOrigin.Reader, "FrequencyHopTable parameter is missing");
                    }
                    else
                    {
                        System.Collections.Generic.List<uint> table = null;
                        FrequencyHopTable fhtP = null;

                        // NOTE: we only examine the first hop table.
                        // if we ever have multiple hop tables, we hope they're the same //
                        fhtP = fiP.FrequencyHopTable[0];
                        table = fhtP.Frequency.data;
                        if (null == table || table.Count < 1)
                        {
                            errors.Add(LogLevel.Error, LogOrigin.Reader, "FrequencyHopTable is empty");
                        }
                        else
                        {
                            int nFreq;

                            nFreq = table.Count;
                            for (int i = 0; i < nFreq; i++)
                            {
                                TxFrequencyEntry txE = new TxFrequencyEntry();
                                // Frequencies arrive in kHz and are stored in MHz; for example,
                                // 902750 becomes 902.75. LLRP channel codes are one-based, so the
                                // first table entry gets code 1.
                                txE.Mhz         = table[i] / 1000.0;
                                txE.LlrpCode    = i+1;
                                featureSet.TxFrequencies.Entries.Add(txE);
                            }
                        }
                    }
                }
                else
                {
                    FixedFrequencyTable fftP = null;

                    featureSet.IsHoppingRegion = false;

                    fftP = fiP.FixedFrequencyTable;
                    if (null == fftP)
                    {
                        errors.Add(LogLevel.Error, LogOrigin.Reader, "FixedFrequencyTable parameter is missing");
                    }
                    else
                    {
                        System.Collections.Generic.List<uint> table = null;

                        table = fftP.Frequency.data;
                        if (null == table || table.Count < 1)
                        {
                            errors.Add(LogLevel.Error, LogOrigin.Reader, "FixedFrequencyTable is empty");
                        }
                        else
                        {
                            int nFreq = table.Count;
                            for (int i = 0; i < nFreq; i++)
                            {
                                TxFrequencyEntry txE = new TxFrequencyEntry();
                                // Same kHz to MHz conversion and one-based codes as the hop table.
                                // A fixed-frequency factory ChannelIndex is resolved against these
                                // codes.
                                txE.Mhz         = table[i] / 1000.0;
                                txE.LlrpCode    = i+1;
                                featureSet.TxFrequencies.Entries.Add(txE);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Decodes the Get Reader Capabilities response's UHF Band Capabilities parameter's
        /// UHF RF Mode Table parameter, and sets values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="uhfCapa">UHF band capabilities given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeUhfReaderModes (
            FeatureSet           featureSet,
            UHFBandCapabilities  uhfCapa,
            ErrorMessageReceiver errors)
        {
            UHFRFModeTable umtP = null;
            
            for (int i = 0; i < uhfCapa.AirProtocolUHFRFModeTable.Count; i++)
            {
                // The first C1G2 mode table is used. Any other air protocol tables are skipped.
                umtP = uhfCapa.AirProtocolUHFRFModeTable[i] as UHFRFModeTable;
                if (null != umtP)
                {
                    break;
                }
            }

            if (null == umtP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "C1G2UHFRFModeTable parameter is missing");
            }
            else
            {
                if (null == umtP.C1G2UHFRFModeTableEntry || umtP.C1G2UHFRFModeTableEntry.Length < 1)
                {
                    errors.Add(LogLevel.Error, LogOrigin.Reader, "C1G2UHFRFModeTableEntry parameters are missing");
                }
                else
                {
                    int nModes;

                    nModes = umtP.C1G2UHFRFModeTableEntry.Length;
                    for (int i = 0; i < nModes; i++)
                    {
                        UHFRFModeTableEntry modeP;

                        modeP = umtP.C1G2UHFRFModeTableEntry[i];

                        ReaderModeEntry mode = new ReaderModeEntry();
                        mode.LlrpCode   = (int)modeP.ModeIdentifier;
                        // LlrpCode always holds the raw ModeIdentifier. This switch only chooses
                        // the description and enum value for the identifiers it knows.
                        switch (modeP.ModeIdentifier)
                        {
                        case 1000:
                            mode.Description = "AutoSet Dense Reader";
                            mode.Mode = ReaderMode.AutoSetDenseReader;
                            break;
                        case 1001:
                            mode.Description = "AutoSet Single Reader";
                            mode.Mode = ReaderMode.AutoSetSingleReader;
                            break;
                        case 0:
                            mode.Description = "Max Throughput";
                            mode.Mode = ReaderMode.MaxThroughput;
                            break;
                        case 1:
                            mode.Description = "Hybrid Mode";
                            mode.Mode = ReaderMode.Hybrid;
                            break;
                        case 2:
                            mode.Description = "Dense Reader (M=4)";
                            mode.Mode = ReaderMode.DenseReaderM4;
                            break;
                        case 3:
                            mode.Description = "Dense Reader (M=8)";
                            mode.Mode = ReaderMode.DenseReaderM8;
                            break;
                        case 4:
                            mode.Description = "MaxMiller";
                            mode.Mode = ReaderMode.MaxMiller;
                            break;
                        default:
                            mode.Description = string.Format("Unknown {0}", modeP.ModeIdentifier);
                            // An unknown identifier is kept as a raw cast instead of being
                            // dropped. Only a warning is logged, so the mode still appears in
                            // ReaderModes with an "Unknown" description.
                            mode.Mode = (ReaderMode)(int)modeP.ModeIdentifier;
                            errors.Add(LogLevel.Warning, LogOrigin.Reader, "ReaderMode {0} is unexpected", mode.LlrpCode);
                            break;
                        }
                        featureSet.ReaderModes.Entries.Add(mode);
                    }
                }
            }
        }


        /// <summary>
        /// Configures the Search Mode dictionary entries inside FeatureSet.  The LLRP data
        /// sent during initial connection holds no search mode information.  This hardcoded
        /// list reflects public octane.h values.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeSearchModes (
            FeatureSet           featureSet,
            ErrorMessageReceiver errors)
        {
            SearchModeEntry sme = null;

            sme = new SearchModeEntry();
            // These codes must match the ImpinjInventorySearchMode values reverse-looked-up in
            // DecodeFactoryAntennaSettings. Entries are appended, so calling this twice on one
            // FeatureSet duplicates them.
            sme.LlrpCode    = 0;
            sme.Description = "Reader Selected";
            sme.Mode        = SearchMode.ReaderSelected;
            featureSet.SearchModes.Entries.Add(sme);

            sme = new SearchModeEntry();
            sme.LlrpCode    = 2;
            sme.Description = "Dual Target";
            sme.Mode        = SearchMode.DualTarget;
            featureSet.SearchModes.Entries.Add(sme);

            sme = new SearchModeEntry();
            sme.LlrpCode    = 1;
            sme.Description = "Single Target";
            sme.Mode        = SearchMode.SingleTarget;
            featureSet.SearchModes.Entries.Add(sme);

            sme = new SearchModeEntry();
            sme.LlrpCode    = 3;
            sme.Description = "Single Target with Suppression";
            sme.Mode        = SearchMode.SingleTargetWithSuppression;
            featureSet.SearchModes.Entries.Add(sme);
        }


        /// <summary>
        /// Decodes a Get Reader Configuration response and sets values inside
        /// the given FeatureSet.  If any errors are noted during decoding,
        /// they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="confRsp">Configuration response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeConfiguration (
            FeatureSet           featureSet,
            GetReaderConfigResp confRsp,
            ErrorMessageReceiver errors)
        {
            DecodeConfCustom(featureSet, confRsp, errors);
            DecodeConfIdentification(featureSet, confRsp, errors);
            DecodeConfROReportSpec(featureSet, confRsp, errors);
        }


        /// <summary>
        /// Decodes a Get Reader Configuration response's Custom parameters and sets values inside
        /// the given FeatureSet.  If any errors are noted during decoding,
        /// they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="featureSet">FeatureSet built from response messages</param>
        /// <param name="confRsp">Configuration response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeConfCustom (
            FeatureSet           featureSet,
            GetReaderConfigResp confRsp,
            ErrorMessageReceiver errors)
        {
            ImpinjSubRegulatoryRegion srgP = null;

            // These start false, so a flag is true only when its parameter is present in this
            // response.
            featureSet.IsGpiDebounceAvailable       = false;
            featureSet.IsMultiwordBlockWriteAvailable = false;
            featureSet.IsLinkMonitorAvailable       = false;

            if (null != confRsp.Custom && 0 < confRsp.Custom.Length)
            {
                for (int i = 0; i < confRsp.Custom.Length; i++)
                {
                    object paramP;

                    paramP = confRsp.Custom[i];

                    ImpinjSubRegulatoryRegion pP = paramP as ImpinjSubRegulatoryRegion;
                    if (null != pP)
                    {
                        // No break here, so if several sub-region parameters arrive, the last one
                        // wins. Each later type test is skipped once a match is found.
                        srgP = pP;
                        continue;
                    }

                    ImpinjGPICfg gcP = paramP as ImpinjGPICfg;
                    if (null != gcP)
                    {
                        featureSet.IsGpiDebounceAvailable = true;
                        continue;
                    }

                    ImpinjTemperature tmpP = paramP as ImpinjTemperature;
                    // Temperature and GPS parameters are recognised but contribute nothing to the
                    // feature set.
                    if (null != tmpP)
                    {
                        continue;
                    }

                    ImpinjLinkMonitor lkmP = paramP as ImpinjLinkMonitor;
                    if (null != lkmP)
                    {
                        featureSet.IsLinkMonitorAvailable = true;
                        continue;
                    }

                    ImpinjAccessConfiguration accP = paramP as ImpinjAccessConfiguration;
                    if (null != accP)
                    {
                        // Availability depends only on whether the block-write word count
                        // sub-parameter is present, not on its value.
                        if (null != accP.ImpinjBlockWriteWordCount)
                        {
                            featureSet.IsMultiwordBlockWriteAvailable = true;
                        }
                        continue;
                    }

                    ImpinjGpsConfiguration gpsC = paramP as ImpinjGpsConfiguration;
                    if (null != gpsC)
                    {
                        continue;
                    }
                }
            }

            if (null == srgP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "ImpinjSubRegulatoryRegion parameter is missing");
                // A placeholder keeps Subregion non-null, because
                // DecodeCapaReducedPowerFrequencies calls StartsWith on it even after this error
                // has been logged.
                featureSet.Subregion = "Unknown";
            }
            else
            {
                // The enum name becomes the subregion text, so the "FCC" prefix test in
                // DecodeCapaReducedPowerFrequencies depends on these enum names.
                featureSet.Subregion = srgP.RegulatoryRegion.ToString();
            }
        }


        /// <summary>
        /// Decodes a Get Reader Configuration response's Identification parameter and sets values
        /// inside the given FeatureSet.  If any errors are noted during decoding,
        /// they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="errors">Error receiver</param>
        public static void DecodeConfIdentification (
            FeatureSet           featureSet,
            GetReaderConfigResp  confRsp,
            ErrorMessageReceiver errors)
        {
            Identification baseP = confRsp.Identification;
            if (null == baseP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "Identification parameter is missing");
                featureSet.ReaderIdentity = "missing";
            }
            else
            {
                // The reader ID bytes are stored as hex text. "missing" above fills the field when
                // the parameter is absent.
                featureSet.ReaderIdentity = baseP.ReaderID.ToHexString();
            }
        }


        /// <summary>
        /// Decodes a Get Reader Configuration response's Report Spec parameter and sets values
        /// inside the given FeatureSet.  If any errors are noted during decoding,
        /// they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="errors">Error receiver</param>
        public static void DecodeConfROReportSpec (
            FeatureSet           featureSet,
            GetReaderConfigResp  confRsp,
            ErrorMessageReceiver errors)
        {
            // These start false so that a missing ROReportSpec, or one without the Impinj
            // selector, reports the options as unavailable.
            featureSet.IsPhaseAngleReportingAvailable   = false;
            featureSet.IsSerializedTidReportingAvailable = false;
            featureSet.IsImpinjRssiReportingAvailable   = false;

            ReportSpec spec = confRsp.ROReportSpec;
            if (null == spec)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "ROReportSpec parameter is missing");
            }
            else
            {
                if (null != spec.Custom && 0 < spec.Custom.Length)
                {
                    for (int i = 0; i < spec.Custom.Length; i++)
                    {
                        object cP = spec.Custom[i];

                        ImpinjTagDirectionReporting tdrP = cP as ImpinjTagDirectionReporting;
                        if (null != tdrP)
                        {
                            continue;
                        }

                        ImpinjContentSelector serP = cP as ImpinjContentSelector;
                        if (null != serP)
                        {
                            // Each reporting option counts as available when its sub-parameter is
                            // present, whatever setting it carries.
                            if (null != serP.ImpinjEnableSerializedTID)
                            {
                                featureSet.IsSerializedTidReportingAvailable = true;
                            }
                            if (null != serP.ImpinjEnableRFPhaseAngle)
                            {
                                featureSet.IsPhaseAngleReportingAvailable = true;
                            }
                            if (null != serP.ImpinjEnablePeakRSSI)
                            {
                                featureSet.IsImpinjRssiReportingAvailable = true;
                            }
                            continue;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Decodes a Get Reader Capabilities response's Frequency Capabilities parameter and
        /// sets values inside the given FeatureSet.  If any errors are noted during decoding,
        /// they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="errors">Error receiver</param>
        public static void DecodeCapaReducedPowerFrequencies (
            FeatureSet           featureSet,
            GetReaderCapabilitiesResp capaRsp,
            ErrorMessageReceiver errors)
        {
            // NOTE:
            // Reduced power frequencies are publicly documented as FCC specific
            // This can be easily updated in the future, if more regions are supported.
            if (false == featureSet.Subregion.StartsWith("FCC"))
            {
                // Outside FCC subregions the reduced-power list stays empty, and no error is
                // logged.
                return;
            }

            ImpinjFrequencyCapabilities ifP;

            ifP = null;
            if (null != capaRsp.Custom && 0 < capaRsp.Custom.Length)
            {
                for (int i = 0; i < capaRsp.Custom.Length; i++)
                {
                    // The first ImpinjFrequencyCapabilities in Custom is used.
                    ifP = capaRsp.Custom[i] as ImpinjFrequencyCapabilities;
                    if (null != ifP)
                    {
                        break;
                    }
                }
            }

            if (null == ifP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "ImpinjFrequencyCapabilities parameter is missing");
                return;
            }
            else
            {
                System.Collections.Generic.List<uint> table = null;

                table = ifP.FrequencyList.data;
                if (null == table || table.Count < 1)
                {
                    errors.Add(LogLevel.Error, LogOrigin.Reader, "ImpinjFrequencyCapabilities is empty");
                }
                else
                {
                    int nFreq;

                    nFreq = table.Count;
                    for (int i = 0; i < nFreq; i++)
                    {
                        TxFrequencyEntry txE;

                        txE = new TxFrequencyEntry();
                        // Same kHz to MHz conversion and one-based codes. These entries go into
                        // ReducedPowerTxFrequencies, separate from the main frequency list.
                        txE.Mhz         = (double)table[i] / 1000.0;
                        txE.LlrpCode    = 1 + i;
                        featureSet.ReducedPowerTxFrequencies.Entries.Add(txE);
                    }
                }
            }
        }


        /// <summary>
        /// Decodes the incoming Get Reader Config message and fills in
        /// the Factory Settings inside the given FeatureSet.  If any errors are noted during decoding,
        /// they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="confRsp">Configuration response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeFactorySettings (
            FeatureSet           featureSet,
            GetReaderConfigResp  confRsp,
            ErrorMessageReceiver errors)
        {
            // A fresh Settings replaces any earlier factory settings, so the sub-decoders below
            // fill a clean object.
            featureSet.FactorySettings = new Settings();

            DecodeFactoryAntennaSettings(featureSet, confRsp, errors);
            DecodeFactoryReportSettings(featureSet, confRsp, errors);
            DecodeFactoryGpiSettings(featureSet, confRsp, errors);
        }


        /// <summary>
        /// Decodes a Get Reader Configuration response's Reader Config parameter and
        /// fills in sets values inside the given FeatureSet.  In particular it decodes
        /// antenna configurations inisde Reader Config.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="confRsp">Configuration response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeFactoryAntennaSettings (
            FeatureSet           featureSet,
            GetReaderConfigResp  confRsp,
            ErrorMessageReceiver errors)
        {
            FactoryAntennaConfiguration antP = null;

            Settings factory = featureSet.FactorySettings;

            // ensure we turn off unavailable antennas //
            for (int i = 1; i <= featureSet.AntennaCount; i++)
            {
                factory.Antennas[i].IsEnabled = true;
            }
            for (int i = featureSet.AntennaCount + 1; i <= 4; i++)
            {
                factory.Antennas[i].IsEnabled = false;
            }

            if (null == confRsp.AntennaConfiguration || confRsp.AntennaConfiguration.Length < 1)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "AntennaConfiguration parameter is missing");
            }
            else
            {
                // Only the first AntennaConfiguration is read. Its values stand as the factory
                // defaults for every port.
                antP = confRsp.AntennaConfiguration[0];
                
                int     rxDbm;
                double  txDbm;
                double  txFreq;
                { // RF receiver //
                    FactoryRfReceiver    rrP;
                    int     rxCode;

                    // These defaults stay in place when a parameter is missing or a code fails
                    // lookup, so the settings remain filled even though an error is logged.
                    rxDbm = -70;

                    rrP = antP.RFReceiver;
                    if (null == rrP)
                    {
                        errors.Add(LogLevel.Error, LogOrigin.Reader, "RFReceiver parameter is missing");
                    }
                    else
                    {
                        rxCode =  rrP.ReceiverSensitivity;
                        // Index 1 is skipped when the sensitivity table is built, so a reverse
                        // lookup could never find it. It is mapped straight to 0 dBm here,
                        // matching the dummy entry skipped there.
                        if (1 == rxCode)
                        {
                            rxDbm = 0;
                        }
                        else if (false == FeatureSetLookup.TryRxSensitivityReverse(featureSet, rxCode, out rxDbm))
                        {
                            rxDbm = -70;
                            errors.Add(LogLevel.Error, LogOrigin.Reader, "RFReceiver code is invalid");
                        }
                    }
                }

                { // RF transmitter //
                    FactoryRfTransmitter rtP;
                    int     power;
                    int     channel;

                    // The default 30.0 dBm and the 0 frequency are used when the transmitter
                    // parameter is missing or its codes are not found.
                    txDbm = 30.0;
                    txFreq = 0;
                    rtP = antP.RFTransmitter;
                    if (null == rtP)
                    {
                        errors.Add(LogLevel.Error, LogOrigin.Reader, "RFTransmitter parameter is missing");
                    }
                    else
                    {
                        power = rtP.TransmitPower;
                        if (false == FeatureSetLookup.TryTxPowerReverse(featureSet, power, out txDbm))
                        {
                            txDbm = 30.0;
                            errors.Add(LogLevel.Error, LogOrigin.Reader, "RFTransmitter power code is invalid");
                        }
                        // ChannelIndex matters only in a fixed-frequency region. In a hopping
                        // region it is never looked up, txFreq stays 0, and no factory frequency
                        // is added below.
                        if (false == featureSet.IsHoppingRegion)
                        {
                            channel = rtP.ChannelIndex;
                            if (false == FeatureSetLookup.TryTxFrequencyReverse(featureSet, channel, out txFreq))
                            {
                                txFreq = 0;
                                errors.Add(LogLevel.Error, LogOrigin.Reader, "RFTransmitter channel code is invalid");
                            }
                        }
                    }
                }

                { // inventory //
                    FactoryInventoryCommand invP;
                    ReaderMode  rdrMode;
                    SearchMode  srcMode;
                    int         session;
                    int         tagPop;
                    
                    invP    = null;

                    // Factory defaults used when the inventory parameters are absent or carry
                    // unknown codes.
                    rdrMode = ReaderMode.AutoSetDenseReader;
                    srcMode = SearchMode.ReaderSelected;
                    session = 1;
                    tagPop  = 32;

                    if (null != antP.AirProtocolInventoryCommandSettings &&
                        0 < antP.AirProtocolInventoryCommandSettings.Count)
                    {
                        // Only the first inventory command is examined. If it is not C1G2, it
                        // counts as missing.
                        invP = antP.AirProtocolInventoryCommandSettings[0] as FactoryInventoryCommand;
                    }
                    if (null == invP)
                    {
                        errors.Add(LogLevel.Error, LogOrigin.Reader, "C1G2InventoryCommand parameter is missing");
                    }
                    else
                    {
                        if (null == invP.C1G2RFControl)
                        {
                            errors.Add(LogLevel.Error, LogOrigin.Reader, "C1G2RFControl parameter is missing");
                        }
                        else
                        {
                            int idx = (int)invP.C1G2RFControl.ModeIndex;
                            if (false == FeatureSetLookup.TryReaderModeReverse(featureSet, idx, out rdrMode))
                            {
                                rdrMode = ReaderMode.AutoSetDenseReader;
                                errors.Add(LogLevel.Error, LogOrigin.Reader, "C1G2RFControl reader mode code is invalid");
                            }
                        }

                        if (null == invP.C1G2SingulationControl)
                        {
                            errors.Add(LogLevel.Error, LogOrigin.Reader, "C1G2SingulationControl parameter is missing");
                        }
                        else
                        {
                            // Session and tag population are taken as reported, without checking
                            // their range.
                            session = invP.C1G2SingulationControl.Session.ToInt();
                            tagPop  = (int)invP.C1G2SingulationControl.TagPopulation;
                        }

                        FactoryInventorySearchMode isP = null;
                        if (null != invP.Custom)
                        {
                            for (int i = 0; i < invP.Custom.Count; i++)
                            {
                                isP = invP.Custom[i] as FactoryInventorySearchMode;
                                if (null != isP)
                                {
                                    break;
                                }
                            }
                        }
                        if (null == isP)
                        {
                            errors.Add(LogLevel.Error, LogOrigin.Reader, "ImpinjInventorySearchMode parameter is missing");
                        }
                        else
                        {
                            int idx = (int)isP.InventorySearchMode;
                            if (false == FeatureSetLookup.TrySearchModeReverse(featureSet, idx, out srcMode))
                            {
                                srcMode = SearchMode.ReaderSelected;
                                errors.Add(LogLevel.Error, LogOrigin.Reader, "ImpinjInventorySearchMode code is invalid");
                            }
                        }
                    }
                    
                    // All four ports get the power and sensitivity of the first
                    // AntennaConfiguration, so per-port differences in the reply are not kept. The
                    // enable rule repeats the one above so this block leaves the same state.
                    for (int i = 1; i <= 4; i++)
                    {
                        factory.Antennas[i].IsEnabled = (i <= featureSet.AntennaCount);
                        factory.Antennas[i].TxPowerInDbm = txDbm;
                        factory.Antennas[i].RxSensitivityInDbm = rxDbm;
                    }
                    // These are applied even after errors, holding either the decoded values or
                    // the defaults set above.
                    factory.ReaderMode = rdrMode;
                    factory.SearchMode = srcMode;
                    factory.Session    = session;
                    factory.TagPopulationEstimate = tagPop;
                    if (false == featureSet.IsHoppingRegion)
                    {
                        factory.TxFrequenciesInMhz.Add(txFreq);
                    }
                }
            }
        }


        /// <summary>
        /// Decodes a Get Reader Configuration response's report spec
        /// parameter, filling in fields inside the given FeatureSet.  In particular it decodes
        /// tag report spec values inside ROReportSpec.  If any errors are noted during decoding,
        /// they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="confRsp">Configuration response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        
        public static void DecodeFactoryReportSettings (
            FeatureSet           featureSet,
            GetReaderConfigResp confRsp,
            ErrorMessageReceiver errors)
        {
            ReportSpec specP = confRsp.ROReportSpec;
            if (null == specP)
            {
                errors.Add(LogLevel.Error, LogOrigin.Reader, "ROReportSpec parameter is missing");
            }
            else
            {
                TagReportContentSelector contentP = specP.TagReportContentSelector;
                if (null == contentP)
                {
                    errors.Add(LogLevel.Error, LogOrigin.Reader, "TagReportContentSelector parameter is missing");
                }
                else
                {
                    ReportSettings report = featureSet.FactorySettings.Report;
                    {
                        report.IncludeAntennaPortNumber = contentP.EnableAntennaID;
                        report.IncludeChannel           = contentP.EnableChannelIndex;
                        report.IncludeFirstSeenTime     = contentP.EnableFirstSeenTimestamp;
                        report.IncludeLastSeenTime      = contentP.EnableLastSeenTimestamp;
                        report.IncludePeakRssi          = contentP.EnablePeakRSSI;
                        // Phase angle is always off in the factory report, even when the reader
                        // supports it.
                        report.IncludePhaseAngle        = false;
                        report.IncludeSeenCount         = contentP.EnableTagSeenCount;
                    }
                    // Any trigger other than the two named below gives Individual. The default
                    // label being first does not change matching.
                    switch (specP.ROReportTrigger)
                    {
                    default:
                        report.Mode = ReportMode.Individual;
                        break;
                    case ROReportTriggerType.Upon_N_Tags_Or_End_Of_ROSpec:
                        // Only N of exactly 1 means per-tag reporting. Any other N, including 0
                        // (which LLRP treats as no tag limit), is reported as BatchAfterStop.
                        if (1 == specP.N)
                        {
                            report.Mode = ReportMode.Individual;
                        }
                        else
                        {
                            report.Mode = ReportMode.BatchAfterStop;
                        }
                        break;
                    case ROReportTriggerType.None:
                        report.Mode = ReportMode.WaitForQuery;
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Decodes a Get Reader Configuration response's GPI Debounce parameter and
        /// fills in GPI settings values inside the given FeatureSet.
        /// If any errors are noted during decoding, they are posted to the incoming ErrorMessageReceiver.
        /// </summary>
        /// <param name="confRsp">Configuration response given to us by LLRP</param>
        /// <param name="errors">Error receiver</param>
        public static void DecodeFactoryGpiSettings (
            FeatureSet           featureSet,
            GetReaderConfigResp confRsp,
            ErrorMessageReceiver errors)
        {
            int debounceInMs = 0;
            // 20 ms is used only when debounce is available. Any debounce parameter found below
            // replaces it, and without the feature the value stays 0.
            if (true == featureSet.IsGpiDebounceAvailable)
            {
                debounceInMs = 20;
            }

            if (null != confRsp.Custom && confRsp.Custom.Count > 0)
            {
                for (int i = 0; i < confRsp.Custom.Count; i++)
                {
                    // The first GPI debounce parameter sets the value for all ports.
                    ImpinjGPICfg dbcP = confRsp.Custom[i] as ImpinjGPICfg;
                    if (null != dbcP)
                    {
                        debounceInMs = (int)dbcP.GPIDebounceTimerMSec;
                        break;
                    }
                }
            }
             
            // Exactly four GPIs are always written, whatever GpiCount reports. All start disabled
            // and share one debounce value.
            for (int i = 1; i <= 4; i++)
            {
                {
                    featureSet.FactorySettings.Gpis[i].IsEnabled = false;
                    featureSet.FactorySettings.Gpis[i].DebounceInMs = debounceInMs;                    
                }
            }
        }
    }
}
