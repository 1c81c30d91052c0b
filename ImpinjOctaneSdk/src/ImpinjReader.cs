/*
 * A reader reached over LLRP through the LLRP toolkit client: settings, op sequences, start, stop
 * and reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// A reader reached over LLRP. ApplySettings turns the settings into the reader config and one
    /// ROSpec, Start and Stop start and stop that ROSpec, op sequences become AccessSpecs, and the
    /// RO_ACCESS_REPORTs become TagsReported and TagOpComplete, delivered as they come or, with
    /// BatchAfterStop, when the reader stops. Failures throw OctaneSdkException.
    /// </summary>
    public class ImpinjReader
    {
        /// <summary>
        /// The one ROSpec ID that ApplySettings adds, Start and Stop run, and every AccessSpec from
        /// AddOpSequence binds to.
        /// </summary>
        private const uint RoSpecId = 1;
        /// <summary>
        /// Used both as the connect timeout and as the wait for each request's response.
        /// </summary>
        private const int TimeoutMs = 5000;
        private readonly LLRPClient _client = new LLRPClient();
        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by AccessSpec ID, which is the sequence's Id. Both dictionaries are read by
        /// HandleReport, so every access is made under _lock.
        /// </summary>
        private readonly Dictionary<uint, TagOpSequence> _sequences = new Dictionary<uint, TagOpSequence>();
        /// <summary>
        /// Counts how many tag results have been credited to each sequence, so HandleReport can
        /// stop at its ExecutionCount.
        /// </summary>
        private readonly Dictionary<uint, int> _executions = new Dictionary<uint, int>();
        /// <summary>
        /// These lists fill only when the applied report mode is BatchAfterStop. Stop empties them.
        /// </summary>
        private readonly List<TagReport> _batchedTags = new List<TagReport>();
        private readonly List<TagOpReport> _batchedOps = new List<TagOpReport>();
        /// <summary>
        /// Null until ApplySettings succeeds. While null, QuerySettings falls back to the defaults
        /// and HandleReport delivers reports as they come.
        /// </summary>
        private Settings _applied;
        /// <summary>
        /// Pre-incremented in AddOpSequence, so the first sequence gets 1. No sequence can get 0,
        /// the ID that DeleteAllOpSequences uses to mean every AccessSpec.
        /// </summary>
        private uint _lastSequenceId;

        private readonly string _address;
        private readonly string _name;

        public ImpinjReader(string address, string name)
        {
            _address = address;
            _name = name;
        }
        public ReaderCapabilities ReaderCapabilities { get; private set; } = new ReaderCapabilities();

        public event TagsReportedHandler TagsReported;
        public event TagOpCompleteHandler TagOpComplete;
        public event ReaderStartedHandler ReaderStarted;
        public event ReaderStoppedHandler ReaderStopped;

        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        /// <summary>
        /// Opens the connection and reads the capabilities; throws ConnectException when no reader
        /// answers.
        /// </summary>
        public void Connect()
        {
            ENUM_ConnectionAttemptStatusType status;
            if (!_client.Open(_address, TimeoutMs, out status))
                throw new ConnectException($"{_name}: failed to connect to {_address}: {status}", ApplicationConnectionState.FailedReaderNotOnNetwork);
            // The report handler is attached only after Open succeeds; Disconnect detaches it.
            _client.OnRoAccessReportReceived += HandleReport;

            // Request throws on no answer, an error message or a failed status. A reader with no
            // RegulatoryCapabilities yields empty tables rather than a null dereference.
            var bands = Request((out MSG_ERROR_MESSAGE e) => _client.GET_READER_CAPABILITIES(new MSG_GET_READER_CAPABILITIES(), out e, TimeoutMs), r => r.LLRPStatus)
                .RegulatoryCapabilities?.UHFBandCapabilities;
            var capabilities = new ReaderCapabilities();
            // LLRP gives power in hundredths of dBm, so a TransmitPowerValue of 3000 becomes 30.0
            // dBm. Index is the code that PowerIndex sends back to the reader.
            foreach (var power in bands?.TransmitPowerLevelTableEntry ?? new PARAM_TransmitPowerLevelTableEntry[0])
                capabilities.TxPowers.Add(new TxPowerEntry { LlrpCode = power.Index, Dbm = power.TransmitPowerValue / 100.0 });
            // Only C1G2 mode tables are read, and their entries are flattened into one list.
            // ModeIdentifier serves as both the LLRP code and the ReaderMode value.
            foreach (var mode in (bands?.AirProtocolUHFRFModeTable ?? new UNION_AirProtocolUHFRFModeTable()).OfType<PARAM_C1G2UHFRFModeTable>().SelectMany(t => t.C1G2UHFRFModeTableEntry))
                capabilities.RfModes.Add(new ReaderModeEntry
                {
                    LlrpCode = (int)mode.ModeIdentifier,
                    Mode = (ReaderMode)mode.ModeIdentifier,
                    Description = $"{mode.ForwardLinkModulation} {mode.MValue} BDR {mode.BDRValue} Tari {mode.MinTariValue}",
                });
            // Replaced as a whole only after both tables are built.
            ReaderCapabilities = capabilities;
        }

        public void Disconnect()
        {
            _client.OnRoAccessReportReceived -= HandleReport;
            _client.Close();
        }

        /// <summary>
        /// Antenna 1 enabled at the highest power, RF mode 0, session 1, 32 tags, reports as they
        /// come.
        /// </summary>
        public Settings QueryDefaultSettings()
        {
            var settings = new Settings { RfMode = 0, Session = 1, TagPopulationEstimate = 32 };
            settings.Antennas.Add(new AntennaConfig(1)
            {
                IsEnabled = true,
                TxPowerInDbm = ReaderCapabilities.TxPowers.Select(p => p.Dbm).DefaultIfEmpty(0).Max(),
            });
            return settings;
        }

        /// <summary>
        /// The settings last applied, with the power, RF mode, session and tag population the
        /// reader now holds.
        /// </summary>
        public Settings QuerySettings()
        {
            // When settings were applied, this is the _applied instance itself, so the values read
            // back below overwrite the stored settings.
            Settings settings = _applied ?? QueryDefaultSettings();
            // Only antenna 1's configuration is requested, so only that antenna's power is
            // refreshed.
            var config = Request((out MSG_ERROR_MESSAGE e) => _client.GET_READER_CONFIG(new MSG_GET_READER_CONFIG { AntennaID = 1 }, out e, TimeoutMs), r => r.LLRPStatus);
            PARAM_AntennaConfiguration antenna = config.AntennaConfiguration?.FirstOrDefault();
            var inventory = antenna?.AirProtocolInventoryCommandSettings?.OfType<PARAM_C1G2InventoryCommand>().FirstOrDefault();
            if (antenna?.RFTransmitter != null)
            {
                // The reader's power code is mapped back to dBm through the capability table. A
                // code not in the table leaves the dBm unchanged.
                TxPowerEntry power = ReaderCapabilities.TxPowers.FirstOrDefault(p => p.LlrpCode == antenna.RFTransmitter.TransmitPower);
                if (power != null)
                    settings.Antennas.GetAntenna(antenna.AntennaID).TxPowerInDbm = power.Dbm;
            }
            if (inventory != null)
            {
                // Each field keeps its existing value when the reader omits the matching
                // parameter.
                settings.RfMode = inventory.C1G2RFControl?.ModeIndex ?? settings.RfMode;
                settings.Session = inventory.C1G2SingulationControl?.Session.ToInt() ?? settings.Session;
                settings.TagPopulationEstimate = inventory.C1G2SingulationControl?.TagPopulation ?? settings.TagPopulationEstimate;
            }
            return settings;
        }

        /// <summary>
        /// Sends the reader config for each antenna and replaces every ROSpec with one inventory
        /// ROSpec over the enabled antennas.
        /// </summary>
        public void ApplySettings(Settings settings)
        {
            // Every antenna in the settings gets a configuration, enabled or not; only the ROSpec
            // below is limited to enabled ones.
            var config = new MSG_SET_READER_CONFIG
            {
                AntennaConfiguration = settings.Antennas.Select(a => new PARAM_AntennaConfiguration
                {
                    AntennaID = a.PortNumber,
                    RFTransmitter = new PARAM_RFTransmitter { HopTableID = 1, ChannelIndex = 1, TransmitPower = PowerIndex(a.TxPowerInDbm) },
                    AirProtocolInventoryCommandSettings = new UNION_AirProtocolInventoryCommandSettings
                    {
                        new PARAM_C1G2InventoryCommand
                        {
                            C1G2RFControl = new PARAM_C1G2RFControl { ModeIndex = (ushort)settings.RfMode },
                            C1G2SingulationControl = new PARAM_C1G2SingulationControl { Session = new TwoBits(settings.Session), TagPopulation = settings.TagPopulationEstimate },
                        }
                    },
                }).ToArray(),
            };
            // The reader config is sent before the ROSpec is rebuilt. A failure throws and leaves
            // the old ROSpec in place.
            Request((out MSG_ERROR_MESSAGE e) => _client.SET_READER_CONFIG(config, out e, TimeoutMs), r => r.LLRPStatus);
            // ROSpecID 0 deletes every ROSpec. This also frees ID 1, so the ADD_ROSPEC below does
            // not collide with an earlier one.
            Request((out MSG_ERROR_MESSAGE e) => _client.DELETE_ROSPEC(new MSG_DELETE_ROSPEC { ROSpecID = 0 }, out e, TimeoutMs), r => r.LLRPStatus);

            var antennaIds = new UInt16Array();
            settings.Antennas.Where(a => a.IsEnabled).ToList().ForEach(a => antennaIds.Add(a.PortNumber));
            // Both triggers are Null, so the ROSpec runs only from START_ROSPEC and stops only
            // from STOP_ROSPEC. It is added Disabled and enabled afterwards.
            var roSpec = new PARAM_ROSpec
            {
                ROSpecID = RoSpecId,
                CurrentState = ENUM_ROSpecState.Disabled,
                ROBoundarySpec = new PARAM_ROBoundarySpec
                {
                    ROSpecStartTrigger = new PARAM_ROSpecStartTrigger { ROSpecStartTriggerType = ENUM_ROSpecStartTriggerType.Null },
                    ROSpecStopTrigger = new PARAM_ROSpecStopTrigger { ROSpecStopTriggerType = ENUM_ROSpecStopTriggerType.Null },
                },
                SpecParameter = new UNION_SpecParameter
                {
                    new PARAM_AISpec
                    {
                        // Only enabled antennas are listed here.
                        AntennaIDs = antennaIds,
                        AISpecStopTrigger = new PARAM_AISpecStopTrigger { AISpecStopTriggerType = ENUM_AISpecStopTriggerType.Null },
                        InventoryParameterSpec = new[] { new PARAM_InventoryParameterSpec { InventoryParameterSpecID = 1, ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2 } },
                    }
                },
                ROReportSpec = new PARAM_ROReportSpec
                {
                    ROReportTrigger = ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_AISpec,
                    N = 1,
                    TagReportContentSelector = new PARAM_TagReportContentSelector
                    {
                        EnableROSpecID = true, EnableAccessSpecID = true, EnableAntennaID = settings.Report.IncludeAntennaPortNumber,
                        EnablePeakRSSI = settings.Report.IncludePeakRssi, EnableTagSeenCount = settings.Report.IncludeSeenCount,
                    },
                },
            };
            Request((out MSG_ERROR_MESSAGE e) => _client.ADD_ROSPEC(new MSG_ADD_ROSPEC { ROSpec = roSpec }, out e, TimeoutMs), r => r.LLRPStatus);
            // START_ROSPEC needs the ROSpec enabled, so this must follow the add.
            Request((out MSG_ERROR_MESSAGE e) => _client.ENABLE_ROSPEC(new MSG_ENABLE_ROSPEC { ROSpecID = RoSpecId }, out e, TimeoutMs), r => r.LLRPStatus);
            // Stored only after every request succeeds. If any throws, the previously applied
            // settings stay in force.
            _applied = settings;
        }

        /// <summary>
        /// Adds the sequence as an enabled AccessSpec bound to the inventory ROSpec.
        /// </summary>
        public void AddOpSequence(TagOpSequence sequence)
        {
            // The ID is consumed even when the requests below throw.
            sequence.Id = ++_lastSequenceId;
            var target = new PARAM_C1G2TargetTag
            {
                MB = new TwoBits((ushort)sequence.TargetTag.MemoryBank),
                Pointer = sequence.TargetTag.BitPointer,
                Match = true,
                TagData = LLRPBitArray.FromHexString(sequence.TargetTag.Data),
                TagMask = LLRPBitArray.FromHexString(new string('F', (sequence.TargetTag.Data ?? "").Length)),
            };
            var ops = new UNION_AccessCommandOpSpec();
            // OpSpec IDs run 1, 2, … in sequence order. Ops other than reads and writes are
            // skipped.
            ushort opId = 0;
            foreach (PrimitiveParams op in sequence.Ops)
            {
                if (op is TagReadOp read)
                    ops.Add(new PARAM_C1G2Read { OpSpecID = ++opId, MB = new TwoBits((ushort)read.MemoryBank), WordPointer = (ushort)read.WordPointer, WordCount = (ushort)read.WordCount });
                else if (op is TagWriteOp write)
                    ops.Add(new PARAM_C1G2Write { OpSpecID = ++opId, MB = new TwoBits((ushort)write.MemoryBank), WordPointer = (ushort)write.WordPointer, WriteData = UInt16Array.FromHexString(write.WriteData) });
            }
            // AntennaID 0 lets the spec run on any antenna. An ExecutionCount of 0 gives a Null
            // stop trigger, so the spec runs until deleted; otherwise the reader stops it after
            // that many operations.
            var accessSpec = new PARAM_AccessSpec
            {
                AccessSpecID = sequence.Id,
                AntennaID = 0,
                ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2,
                CurrentState = ENUM_AccessSpecState.Disabled,
                ROSpecID = RoSpecId,
                AccessSpecStopTrigger = new PARAM_AccessSpecStopTrigger
                {
                    AccessSpecStopTrigger = sequence.ExecutionCount == 0 ? ENUM_AccessSpecStopTriggerType.Null : ENUM_AccessSpecStopTriggerType.Operation_Count,
                    OperationCountValue = sequence.ExecutionCount,
                },
                AccessCommand = new PARAM_AccessCommand
                {
                    AirProtocolTagSpec = new UNION_AirProtocolTagSpec { new PARAM_C1G2TagSpec { C1G2TargetTag = new[] { target } } },
                    AccessCommandOpSpec = ops,
                },
            };
            Request((out MSG_ERROR_MESSAGE e) => _client.ADD_ACCESSSPEC(new MSG_ADD_ACCESSSPEC { AccessSpec = accessSpec }, out e, TimeoutMs), r => r.LLRPStatus);
            Request((out MSG_ERROR_MESSAGE e) => _client.ENABLE_ACCESSSPEC(new MSG_ENABLE_ACCESSSPEC { AccessSpecID = sequence.Id }, out e, TimeoutMs), r => r.LLRPStatus);
            // Registered only after the reader accepted and enabled the spec, with the count reset
            // to 0.
            lock (_lock)
            {
                _sequences[sequence.Id] = sequence;
                _executions[sequence.Id] = 0;
            }
        }

        public void DeleteAllOpSequences()
        {
            // AccessSpecID 0 deletes every AccessSpec on the reader.
            Request((out MSG_ERROR_MESSAGE e) => _client.DELETE_ACCESSSPEC(new MSG_DELETE_ACCESSSPEC { AccessSpecID = 0 }, out e, TimeoutMs), r => r.LLRPStatus);
            lock (_lock)
                _sequences.Clear();
        }

        public void Start()
        {
            // ReaderStarted is raised on the caller's thread once the reader confirms the start.
            Request((out MSG_ERROR_MESSAGE e) => _client.START_ROSPEC(new MSG_START_ROSPEC { ROSpecID = RoSpecId }, out e, TimeoutMs), r => r.LLRPStatus);
            ReaderStarted?.Invoke(this, new ReaderStartedEvent());
        }

        /// <summary>
        /// Stops the ROSpec, then delivers the reports held back by BatchAfterStop.
        /// </summary>
        public void Stop()
        {
            // The ROSpec is stopped first, so the batch below holds everything reported up to the
            // stop.
            Request((out MSG_ERROR_MESSAGE e) => _client.STOP_ROSPEC(new MSG_STOP_ROSPEC { ROSpecID = RoSpecId }, out e, TimeoutMs), r => r.LLRPStatus);
            List<TagReport> tags;
            List<TagOpReport> ops;
            // The batches are copied and cleared under the lock. The handlers then run without
            // holding _lock, so HandleReport is not held up by them.
            lock (_lock)
            {
                tags = _batchedTags.ToList();
                ops = _batchedOps.ToList();
                _batchedTags.Clear();
                _batchedOps.Clear();
            }
            // All held tag reports are raised before any op reports, so the two kinds do not
            // interleave as they arrived.
            tags.ForEach(r => TagsReported?.Invoke(this, r));
            ops.ForEach(r => TagOpComplete?.Invoke(this, r));
            ReaderStopped?.Invoke(this, new ReaderStoppedEvent());
        }

        /// <summary>
        /// The index of the power table entry nearest the given power.
        /// </summary>
        private ushort PowerIndex(double dbm)
        {
            // Picks the entry with the smallest absolute difference; OrderBy is stable, so a tie
            // keeps table order. For a table of 10.0, 10.25 and 10.5 dBm, 10.3 picks 10.25. An
            // empty table yields code 0.
            TxPowerEntry nearest = ReaderCapabilities.TxPowers.OrderBy(p => Math.Abs(p.Dbm - dbm)).FirstOrDefault();
            return (ushort)(nearest?.LlrpCode ?? 0);
        }

        /// <summary>
        /// Runs one request and returns its response; throws when the reader does not answer, answers
        /// with an error message or reports a failed status.
        /// </summary>
        private T Request<T>(Call<T> send, Func<T, PARAM_LLRPStatus> status) where T : Message
        {
            MSG_ERROR_MESSAGE error;
            T response = send(out error);
            // A null response with no error message means nothing came back within the timeout.
            if (response == null)
                throw new OctaneSdkException(error == null ? "The reader did not answer." : $"The reader refused: {error.LLRPStatus?.ErrorDescription}");
            PARAM_LLRPStatus result = status(response);
            // A response without a status counts as success.
            if (result != null && result.StatusCode != ENUM_StatusCode.M_Success)
                throw new OctaneSdkException($"The reader refused: {result.StatusCode} {result.ErrorDescription}");
            return response;
        }

        /// <summary>
        /// The delegate exists because Func cannot declare an out parameter.
        /// </summary>
        private delegate T Call<T>(out MSG_ERROR_MESSAGE error);

        private void HandleReport(MSG_RO_ACCESS_REPORT msg)
        {
            // Each RO_ACCESS_REPORT becomes one TagReport and at most one TagOpReport.
            var tagReport = new TagReport();
            var opReport = new TagOpReport();
            lock (_lock)
            {
                // A message with no tag data still gives an empty TagReport, which is delivered.
                foreach (PARAM_TagReportData data in msg.TagReportData ?? new PARAM_TagReportData[0])
                {
                    IParameter epcParameter = data.EPCParameter?.FirstOrDefault();
                    // The EPC comes from either the 96-bit or the variable-length parameter; with
                    // neither, it is empty.
                    LLRPBitArray epc = (epcParameter as PARAM_EPC_96)?.EPC ?? (epcParameter as PARAM_EPCData)?.EPC ?? new LLRPBitArray();
                    var tag = new Tag
                    {
                        Epc = TagData.FromHexString(epc.ToHexString()),
                        AntennaPortNumber = 1,
                        TagSeenCount = 1,
                        PcBits = (ushort)((epc.Count / 16) << 11),
                    };
                    tagReport.Tags.Add(tag);

                    TagOpSequence sequence;
                    // A missing AccessSpecID becomes 0, which never matches a sequence.
                    uint accessSpecId = data.AccessSpecID?.AccessSpecID ?? 0;
                    if (!_sequences.TryGetValue(accessSpecId, out sequence) || data.AccessCommandOpSpecResult == null || data.AccessCommandOpSpecResult.Count == 0)
                        continue;
                    // Once a sequence's credited count reaches its ExecutionCount, further results
                    // for it are dropped. A count of 0 means no limit.
                    if (sequence.ExecutionCount != 0 && _executions[accessSpecId] >= sequence.ExecutionCount)
                        continue;
                    // One tag's report data counts as one execution, however many op results it
                    // holds.
                    _executions[accessSpecId]++;
                    foreach (IParameter result in data.AccessCommandOpSpecResult)
                    {
                        if (result is PARAM_C1G2ReadOpSpecResult read)
                            opReport.Results.Add(new TagReadOpResult { Tag = tag, Data = TagData.FromWordList(read.Result == ENUM_C1G2ReadResultType.Success ? read.ReadData.data : new List<ushort>()) });
                        else if (result is PARAM_C1G2WriteOpSpecResult write)
                            opReport.Results.Add(new TagWriteOpResult { Tag = tag, Result = (WriteResultStatus)write.Result, NumWordsWritten = write.NumWordsWritten });
                    }
                }
                // The mode is checked under the lock, so a report is either batched or raised,
                // never both.
                if (_applied != null && _applied.Report.Mode == ReportMode.BatchAfterStop)
                {
                    _batchedTags.Add(tagReport);
                    // A tag report is always held. An op report is held only if it has results,
                    // and Stop raises it later.
                    if (opReport.Results.Count > 0)
                        _batchedOps.Add(opReport);
                    return;
                }
            }
            // Raised outside the lock on the thread that delivered the report.
            TagsReported?.Invoke(this, tagReport);
            if (opReport.Results.Count > 0)
                TagOpComplete?.Invoke(this, opReport);
        }
    }
}
