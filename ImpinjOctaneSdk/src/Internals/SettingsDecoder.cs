/*
 * Rebuilds a Settings object from a reader's ROSpec and configuration responses. It starts from
 * the feature set's factory settings and overwrites the parts the reader reports. Decode requires
 * exactly one ROSpec, and Decode_ROSpec then walks it in a fixed order: modes, antennas, start
 * trigger, stop trigger, report. Decode_GET_READER_CONFIG_RESPONSE then adds GPI state and
 * debounce. Each helper records problems in the shared ErrorMessageReceiver instead of throwing,
 * usually returning at the first one, and Decode discards the whole result if the receiver holds
 * any error. Reader-side indexes for mode, search mode, frequency, power and sensitivity are
 * mapped back through FeatureSetLookup reverse lookups.
 */
using System;
using System.Collections.Generic;

using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

using Org.LLRP.LTK.LLRPV1.Impinj;

namespace Impinj.OctaneSdk.Internals
	{
	public class SettingsDecoder
		{
		public static Settings Decode (
			MSG_GET_ROSPECS_RESPONSE getRoRsp, MSG_GET_READER_CONFIG_RESPONSE confRsp,
			FeatureSet featureSet, ErrorMessageReceiver errors )
			{
			// Factory settings are the base, so any field the responses do not describe keeps its
			// factory value. Lists such as TxFrequenciesInMhz are appended to, not replaced.
			Settings settings = featureSet.QueryFactorySettings ( );
			PARAM_ROSpec roSpec = null;
			// A missing array, an empty one or one holding two or more ROSpecs all leave roSpec
			// null and fail the decode.
			if ( null != getRoRsp.ROSpec && 1 == getRoRsp.ROSpec.Length )
				{
				roSpec = getRoRsp.ROSpec[ 0 ];
				}
			if ( null == roSpec )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ROSpec parameter is missing"
					);
				return null;
				}

			Decode_ROSpec ( roSpec, confRsp, featureSet, settings, errors );
			Decode_GET_READER_CONFIG_RESPONSE ( confRsp, settings, errors );
			// ErrorCount is checked on the receiver as a whole, so errors it already held before
			// this call also make the result null. A partly filled Settings is never returned.
			if ( 0 != errors.ErrorCount )
				{
				settings = null;
				}
			return settings;
			}

		public static void Decode_ROSpec (
			PARAM_ROSpec roSpec, MSG_GET_READER_CONFIG_RESPONSE confRsp,
			FeatureSet featureSet, Settings settings, ErrorMessageReceiver errors
			)
			{
			PARAM_AISpec aiSpec = null;

			// Only ROSpec ID 101 is accepted. Any other ID is reported invalid, and nothing from
			// that ROSpec is decoded.
			if ( 101 != roSpec.ROSpecID )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ROSpec parameter is invalid"
					);
				return;
				}
			// Exactly one spec parameter is accepted, and it must be an AISpec. The as-cast turns
			// any other type into null.
			if ( null != roSpec.SpecParameter && 1 == roSpec.SpecParameter.Count )
				{
				aiSpec = roSpec.SpecParameter[ 0 ] as PARAM_AISpec;
				}
			if ( null == aiSpec )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "AISpec parameter is missing"
					);
				return;
				}

			// Both helpers report their own errors and return void, so a failure in them does not
			// stop the trigger and report decoding below. Decode still returns null afterwards
			// because the errors were logged.
			DecodeModesAndSuch ( aiSpec, featureSet, settings, errors );
			DecodeAntennas ( aiSpec, featureSet, settings, errors );

			PARAM_ROBoundarySpec roBoundarySpec = roSpec.ROBoundarySpec;
			if ( null == roBoundarySpec )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ROBoundarySpec parameter is missing"
					);
				return;
				}
			PARAM_ROSpecStartTrigger roSpecStartTrigger 
				= roBoundarySpec.ROSpecStartTrigger;
			if ( null == roSpecStartTrigger )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader,	"ROSpecStartTrigger parameter is missing"
					);
				return;
				}
			DecodeAutoStart ( roSpecStartTrigger, settings, errors );
			PARAM_ROSpecStopTrigger roSpecStopTrigger = roBoundarySpec.ROSpecStopTrigger;
			if ( null == roSpecStopTrigger )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ROSpecStopTrigger parameter is missing"
					);
				return;
				}
			DecodeAutoStop ( roSpecStopTrigger, settings, errors );

			PARAM_ROReportSpec roReportSpec = roSpec.ROReportSpec;
			if ( null == roReportSpec )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ROReportSpec parameter is missing"
					);
				return;
				}
			DecodeReport ( roReportSpec, confRsp, settings, errors );
			}

		public static void DecodeAutoStart (
			PARAM_ROSpecStartTrigger roSpecStartTrigger, Settings settings,
			ErrorMessageReceiver errors )
			{
			// Each known trigger type sets AutoStart.Mode. An unknown type only logs an error and
			// leaves the factory mode in place.
			switch ( roSpecStartTrigger.ROSpecStartTriggerType )
				{
				default:
					errors.Add (
						LogLevel.Error, LogOrigin.Reader, "ROSpecStartTriggerType is invalid"
						);
					break;

				case ENUM_ROSpecStartTriggerType.Null:
					settings.AutoStart.Mode = AutoStartMode.None;
					break;

				case ENUM_ROSpecStartTriggerType.Immediate:
					settings.AutoStart.Mode = AutoStartMode.Immediate;
					break;

				case ENUM_ROSpecStartTriggerType.Periodic:
					settings.AutoStart.Mode = AutoStartMode.Periodic;
					// The mode is set to Periodic even when PeriodicTriggerValue is missing. The
					// logged error makes Decode discard the settings in that case.
					PARAM_PeriodicTriggerValue periodic = 
						roSpecStartTrigger.PeriodicTriggerValue;
					if ( null == periodic )
						{
						errors.Add (
							LogLevel.Error, LogOrigin.Reader,
							"PeriodicTriggerValue parameter is missing for AutoStart"
							);
						}
					else
						{
						// Period and Offset are cast to int without range checks. For example, a
						// Period of 5000 and an Offset of 0 give PeriodInMs 5000 and
						// FirstDelayInMs 0.
						settings.AutoStart.PeriodInMs = (int) periodic.Period;
						settings.AutoStart.FirstDelayInMs = (int) periodic.Offset;
						}
					break;

				case ENUM_ROSpecStartTriggerType.GPI:
					settings.AutoStart.Mode = AutoStartMode.GpiTrigger;
					PARAM_GPITriggerValue gpi 
						= roSpecStartTrigger.GPITriggerValue;
					if ( null == gpi )
						{
						errors.Add (
							LogLevel.Error, LogOrigin.Reader,
							"GPITriggerValue parameter is missing for AutoStart"
							);
						}
					else
						{
						// The GPI port number and event level from the trigger are copied as they
						// are.
						settings.AutoStart.GpiPortNumber = gpi.GPIPortNum;
						settings.AutoStart.GpiLevel = gpi.GPIEvent;
						}
					break;
				}
			}

		public static void DecodeAutoStop (
			PARAM_ROSpecStopTrigger roSpecStopTrigger, Settings settings,
			ErrorMessageReceiver errors )
			{
			switch ( roSpecStopTrigger.ROSpecStopTriggerType )
				{
				default:
					errors.Add (
						LogLevel.Error, LogOrigin.Reader,
						"ROSpecStopTriggerType is invalid"
						);
					break;

				case ENUM_ROSpecStopTriggerType.Null:
					settings.AutoStop.Mode = AutoStopMode.None;
					break;

				case ENUM_ROSpecStopTriggerType.Duration:
					settings.AutoStop.Mode = AutoStopMode.Duration;
					// DurationTriggerValue is stored through an int cast as DurationInMs.
					settings.AutoStop.DurationInMs = ( int ) 
						roSpecStopTrigger.DurationTriggerValue;
					break;

				case ENUM_ROSpecStopTriggerType.GPI_With_Timeout:
					settings.AutoStop.Mode = AutoStopMode.GpiTrigger;
					PARAM_GPITriggerValue gpi = roSpecStopTrigger.GPITriggerValue;
					if ( null == gpi )
						{
						errors.Add (
							LogLevel.Error, LogOrigin.Reader,
							"GPITriggerValue parameter is missing for AutoStop"
							);
						}
					else
						{
						settings.AutoStop.GpiPortNumber = gpi.GPIPortNum;
						settings.AutoStop.GpiLevel = gpi.GPIEvent;
						// For a GPI stop, the GPI timeout goes into the same DurationInMs field
						// that Duration mode uses.
						settings.AutoStop.DurationInMs = (int) gpi.Timeout;
						}
					break;
				}
			}

		public static void DecodeReport (
			PARAM_ROReportSpec roReportSpec, MSG_GET_READER_CONFIG_RESPONSE confRsp,
			Settings settings, ErrorMessageReceiver errors
			)
			{
			// The trigger and N together choose the report mode. None gives WaitForQuery.
			// Upon_N_Tags_Or_End_Of_ROSpec gives BatchAfterStop when N is 0 and Individual when N
			// is 1. Any other N or any other trigger logs an error and keeps the previous mode.
			switch ( roReportSpec.ROReportTrigger )
				{
				default:
					errors.Add (
						LogLevel.Error, LogOrigin.Reader, "ROReportTriggerType is invalid"
						);
					break;

				case ENUM_ROReportTriggerType.None:
					settings.Report.Mode = ReportMode.WaitForQuery;
					break;

				case ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_ROSpec:
					switch ( roReportSpec.N )
						{
						default:
							errors.Add (
								LogLevel.Error, LogOrigin.Reader, "ROReportSpec.N is invalid"
								);
							break;

						case 0:
							settings.Report.Mode = ReportMode.BatchAfterStop;
							break;

						case 1:
							settings.Report.Mode = ReportMode.Individual;
							break;
						}
					break;
				}

			// Only Individual mode is refined. If any ImpinjReportBufferConfiguration among the
			// config response's custom parameters is Low_Latency, the mode becomes
			// IndividualUnbuffered. Custom entries of other types become null in the as-cast and
			// are skipped.
			if ( ReportMode.Individual == settings.Report.Mode && null != confRsp.Custom )
				{
				for ( int x = 0; x < confRsp.Custom.Length; x++ )
					{
					object custom = confRsp.Custom[ x ];
					PARAM_ImpinjReportBufferConfiguration cfg
						= custom as PARAM_ImpinjReportBufferConfiguration;
					if ( null != cfg )
						{
						if ( ENUM_ImpinjReportBufferMode.Low_Latency == cfg.ReportBufferMode )
							{
							settings.Report.Mode = ReportMode.IndividualUnbuffered;
							}
						}
					}
				}

			// The content flags are copied one to one. A missing selector is an error, but the
			// report mode set above stays.
			PARAM_TagReportContentSelector tagRpt = roReportSpec.TagReportContentSelector;
			if ( null == tagRpt )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader,
					"TagReportContentSelector parameter is missing"
					);
				}
			else
				{
				settings.Report.IncludeAntennaPortNumber = tagRpt.EnableAntennaID;
				settings.Report.IncludeChannel = tagRpt.EnableChannelIndex;
				settings.Report.IncludeFirstSeenTime = tagRpt.EnableFirstSeenTimestamp;
				settings.Report.IncludeLastSeenTime = tagRpt.EnableLastSeenTimestamp;
				settings.Report.IncludePeakRssi = tagRpt.EnablePeakRSSI;
				settings.Report.IncludeSeenCount 
					= tagRpt.EnableTagSeenCount;
				}
			}

		public static void DecodeModesAndSuch (
			PARAM_AISpec aiSpec, FeatureSet featureSet, Settings settings,
			ErrorMessageReceiver errors )
			{
			int lli;

			// Port number 0 makes FindAntCfg return the first AntennaConfiguration, so mode,
			// session and search settings are read from that one entry only.
			PARAM_AntennaConfiguration antCfg = FindAntCfg ( aiSpec, 0, errors );
			if ( null == antCfg )
				{
				return;
				}

			PARAM_C1G2InventoryCommand invCmd = null;
			// Exactly one inventory command is accepted, and it must be a C1G2InventoryCommand;
			// otherwise mode decoding stops.
			if ( null != antCfg.AirProtocolInventoryCommandSettings
				&& 1 == antCfg.AirProtocolInventoryCommandSettings.Count
				)
				{
				invCmd 
					= antCfg.AirProtocolInventoryCommandSettings[ 0 ] 
					as PARAM_C1G2InventoryCommand;
				}
			if ( null == invCmd )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "C1G2InventoryCommand parameter is missing"
					);
				return;
				}

			PARAM_C1G2RFControl rfc
				= invCmd.C1G2RFControl;
			if ( null == rfc )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "C1G2RFControl parameter is missing"
					);
				return;
				}
			lli = rfc.ModeIndex;
			ReaderMode mode;
			// ModeIndex is a reader-side index that the reverse lookup maps to a ReaderMode. An
			// index the feature set does not know is an error.
			if ( ! FeatureSetLookup.TryReaderModeReverse ( featureSet, lli, out mode ) )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ReaderMode is invalid"
					);
				return;
				}
			settings.ReaderMode = mode;

			PARAM_C1G2SingulationControl singulation
				= invCmd.C1G2SingulationControl;
			if ( null == singulation )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "C1G2SingulationControl parameter is missing"
					);
				return;
				}
			// Session is an LLRP enum converted to its integer value, and TagPopulation is copied
			// as it is.
			settings.Session = singulation.Session.ToInt ( );
			settings.TagPopulationEstimate 
				= singulation.TagPopulation;

			PARAM_ImpinjInventorySearchMode isMode = null;
			PARAM_ImpinjFixedFrequencyList ffl = null;
			if ( null != invCmd.Custom )
				{
				// Custom parameters are scanned in order, and other custom types are ignored. If a
				// type appears twice, the last one wins. Both kinds are required afterwards.
				for ( int x = 0; x < invCmd.Custom.Count; x++ )
					{
					ICustom_Parameter custom = invCmd.Custom[ x ];
					if ( custom is PARAM_ImpinjInventorySearchMode )
						{
						isMode = custom as PARAM_ImpinjInventorySearchMode;
						}
					else if ( custom is PARAM_ImpinjFixedFrequencyList )
						{
						ffl = custom as PARAM_ImpinjFixedFrequencyList;
						}
					}
				}
			if ( null == isMode )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ImpinjInventorySearchMode parameter is missing"
					);
				return;
				}
			if ( null == ffl )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "ImpinjFixedFrequencyList parameter is missing"
					);
				return;
				}

			// The search mode enum is cast to int for the reverse lookup into SearchMode.
			lli = ( int ) isMode.InventorySearchMode;
			SearchMode search;
			if ( ! FeatureSetLookup.TrySearchModeReverse ( featureSet, lli, out search ) )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "SearchMode is invalid"
					);
				return;
				}
			settings.SearchMode = search;

			// Channel indexes are converted to MHz only in Channel_List mode, where the reader
			// transmits on them. They are appended to whatever list the factory settings already hold.
			if ( ENUM_ImpinjFixedFrequencyMode.Channel_List == ffl.FixedFrequencyMode )
				{
				List<UInt16> list = ffl.ChannelList.data;
				for ( lli = 0; lli < list.Count; lli++ )
					{
					int freqIdx = list [ lli ];
					double txFreq;
					// One unknown channel index stops the loop. Frequencies appended before it
					// stay in the list, but the logged error makes Decode return null.
					if ( ! FeatureSetLookup.TryTxFrequencyReverse ( featureSet, freqIdx, out txFreq ) )
						{
						errors.Add (
							LogLevel.Error, LogOrigin.Reader, "TxFrequency is invalid"
							);
						return;
						}
					settings.TxFrequenciesInMhz.Add ( txFreq );
					}
				}
			}

		public static void DecodeAntennas (
			PARAM_AISpec aiSpec, FeatureSet featureSet, Settings settings,
			ErrorMessageReceiver errors
			)
			{
			int lli;

			if ( null == aiSpec.AntennaIDs )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "AntennaIDs in AISpec parameter is missing"
					);
				return;
				}

			// All ports start disabled, so only IDs listed in AntennaIDs end up enabled. Antennas
			// is indexed by port number, from 1 to AntennaCount.
			for ( lli = 1; lli <= featureSet.AntennaCount; lli++ )
				{
				settings.Antennas [ lli ].IsEnabled = false;
				}
			for ( int x = 0; x < aiSpec.AntennaIDs.Count; x++ )
				{
				lli = ( int ) aiSpec.AntennaIDs [ x ];
				// Any ID outside 1 to AntennaCount stops decoding. Example: with AntennaCount 4
				// and AntennaIDs [1, 3], ports 1 and 3 are enabled and ports 2 and 4 are disabled,
				// while an ID of 0 or 5 logs an error.
				if ( 1 > lli || featureSet.AntennaCount < lli )
					{
					errors.Add (
						LogLevel.Error, LogOrigin.Reader, "AntennaIDs in AISpec parameter is invalid"
						);
					return;
					}
				settings.Antennas [ lli ].IsEnabled = true;
				}

			// Power and sensitivity are read for every port, enabled or not, so the inventory spec
			// must carry an AntennaConfiguration for each port up to AntennaCount. The first
			// missing one ends the loop.
			for ( lli = 1; lli <= featureSet.AntennaCount; lli++ )
				{
				PARAM_AntennaConfiguration antCfg = FindAntCfg ( aiSpec, lli, errors );
				if ( null == antCfg )
					{
					return;
					}
				PARAM_RFTransmitter rfTx = antCfg.RFTransmitter;
				if ( null == rfTx )
					{
					errors.Add (
						LogLevel.Error, LogOrigin.Reader, "RFTransmitter parameter is missing"
						);
					return;
					}

				int txType = rfTx.TransmitPower;
				double txPower;
				// TransmitPower is an index that the reverse lookup turns into dBm.
				if ( ! FeatureSetLookup.TryTxPowerReverse ( featureSet, txType, out txPower ) )
					{
					errors.Add (
						LogLevel.Error, LogOrigin.Reader, "TxPower is invalid"
						);
					return;
					}
				settings.Antennas[ lli ].TxPowerInDbm = txPower;

				PARAM_RFReceiver rfRx = antCfg.RFReceiver;
				if ( null == rfRx )
					{
					errors.Add (
						LogLevel.Error, LogOrigin.Reader, "RFReceiver parameter is missing"
						);
					return;
					}

				int rxType = rfRx.ReceiverSensitivity;
				int rxPower;
				// Sensitivity index 1 maps straight to 0 dBm without consulting the feature set.
				// Every other index goes through the reverse lookup.
				if ( 1 == rxType )
					{
					rxPower = 0;
					}
				else if ( ! FeatureSetLookup.TryRxSensitivityReverse ( featureSet, rxType, out rxPower ) )
					{
					errors.Add (
						LogLevel.Error, LogOrigin.Reader,
						"RxSensitivity is invalid"
						);
					return;
					}
				settings.Antennas[ lli ].RxSensitivityInDbm = rxPower;
				}
			}

		public static PARAM_AntennaConfiguration FindAntCfg (
			PARAM_AISpec aiSpec, int antennaPortNumber, ErrorMessageReceiver errors )
			{
			PARAM_InventoryParameterSpec invParamSpec = null;
			// Exactly one InventoryParameterSpec is accepted. This check runs again on every call,
			// which DecodeAntennas makes once per port.
			if ( null != aiSpec.InventoryParameterSpec && 1 == aiSpec.InventoryParameterSpec.Length )
				{
				invParamSpec = aiSpec.InventoryParameterSpec [ 0 ];
				}
			if ( null == invParamSpec )
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader, "InvnentoryParameterSpec parameter is missing"
					);
				return null;
				}
			if ( null == invParamSpec.AntennaConfiguration 
				|| 0 == invParamSpec.AntennaConfiguration.Length
				)
				{
				errors.Add (
					LogLevel.Error, LogOrigin.Reader,
					"AntennaConfiguration parameters are missing"
					);
				return null;
				}
			PARAM_AntennaConfiguration[ ] antCfgs = invParamSpec.AntennaConfiguration;
			for ( int x = 0; x < antCfgs.Length; x++ )
				{
				PARAM_AntennaConfiguration antCfg = antCfgs[ x ];
				// Port 0 matches the first entry. Otherwise the first entry whose AntennaID equals
				// the port is returned, so any later duplicates are never seen.
				if ( 0 == antennaPortNumber || antCfg.AntennaID == antennaPortNumber )
					{
					return antCfg;
					}
				}

			// The port number is passed as a format argument for the error text.
			errors.Add (
				LogLevel.Error, LogOrigin.Reader,
				"AntennaConfiguration parameter for antenna={0} not found", antennaPortNumber
				);
			return null;
			}

		public static void Decode_GET_READER_CONFIG_RESPONSE (
			MSG_GET_READER_CONFIG_RESPONSE confRsp, Settings settings,
			ErrorMessageReceiver errors )
			{
			// GPI state and debounce are applied only for ports 1 to 4. Other port numbers are
			// skipped without logging, and this method adds no errors at all. Config becomes
			// IsEnabled.
			if ( null != confRsp.GPIPortCurrentState )
				{
				PARAM_GPIPortCurrentState[ ] states = confRsp.GPIPortCurrentState;
				for ( int x = 0; x < states.Length; x++ )
					{
					PARAM_GPIPortCurrentState state = states[ x ];
					int lli = state.GPIPortNum;
					if ( 1 <= lli && lli <= 4 )
						{
						settings.Gpis[ lli ].IsEnabled = state.Config;
						}
					}
				}
			if ( null != confRsp.Custom )
				{
				for ( int x = 0; x < confRsp.Custom.Length; x++ )
					{
					object custom = confRsp.Custom[ x ];
					PARAM_ImpinjGPIDebounceConfiguration gpiCfg
						= custom as PARAM_ImpinjGPIDebounceConfiguration;
					if ( null != gpiCfg )
						{
						int lli = gpiCfg.GPIPortNum;
						if ( 1 <= lli && lli <= 4 )
							{
							// GPIDebounceTimerMSec is cast to int and stored as the port's
							// debounce in milliseconds.
							settings.Gpis[ lli ].DebounceInMs = ( int ) gpiCfg.GPIDebounceTimerMSec;
							}
						}
					}
				}
			}
		}
	}
