/*
 * Stand-in for the reader device: answers LLRP on 127.0.0.1 for a tag population held in memory.
 * It keeps the reader config, ROSpecs and AccessSpecs it is sent, answers each request with a
 * success status or the error a reader gives for an unknown ID, and while a ROSpec runs it sends
 * an RO_ACCESS_REPORT for each tag it sees every round, with the results of the first enabled
 * AccessSpec of that ROSpec whose target matches the tag: a C1G2Read returns words of the tag's
 * memory, a C1G2Write changes them. An AccessSpec with an operation-count stop trigger is deleted
 * once it has run that many times. An AISpec with a duration ends the ROSpec with an AISpec event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace ReaderStandIn
{
    /// <summary>
    /// One tag: its EPC in hex and its USER memory words.
    /// </summary>
    public class StandInTag
    {
        public string Epc;
        public List<ushort> User = new List<ushort>();

        /// <summary>
        /// The EPC bank as words: CRC, PC (EPC length in words in the top 5 bits), then the EPC.
        /// </summary>
        public List<ushort> EpcBank()
        {
            // Word 0 here is always 0, not the CRC a Gen2 tag computes over its EPC. The PC word
            // holds only the length bits, so a 24-hex-digit EPC gives 6 << 11.
            var bank = new List<ushort> { 0, (ushort)((Epc.Length / 4) << 11) };
            bank.AddRange(UInt16Array.FromHexString(Epc).data);
            return bank;
        }
    }

    public class StandInReader : IDisposable
    {
        private const int RoundMs = 50;
        private readonly TcpListener _listener;
        private readonly object _lock = new object();
        private readonly List<PARAM_ROSpec> _roSpecs = new List<PARAM_ROSpec>();
        private readonly List<PARAM_AccessSpec> _accessSpecs = new List<PARAM_AccessSpec>();
        private readonly Dictionary<uint, DateTime> _started = new Dictionary<uint, DateTime>();
        private readonly Dictionary<PARAM_AccessSpec, int> _runs = new Dictionary<PARAM_AccessSpec, int>();
        private MSG_GET_READER_CONFIG_RESPONSE _config = DefaultConfig();
        private NetworkStream _client;
        private volatile bool _disposed;

        public List<StandInTag> Tags { get; }
        public int Port { get; }

        /// <summary>
        /// Lines hold the EPC in hex, then the USER words in hex, word 0 first; '#' starts a comment.
        /// </summary>
        public static List<StandInTag> ParseTags(IEnumerable<string> lines)
        {
            return lines.Select(l => l.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length > 0)
                .Select(f => new StandInTag { Epc = f[0].ToUpperInvariant(), User = f.Skip(1).Select(w => Convert.ToUInt16(w, 16)).ToList() })
                .ToList();
        }

        public static List<StandInTag> LoadTags(string path)
        {
            return ParseTags(File.ReadAllLines(path));
        }

        public StandInReader(List<StandInTag> tags, int port = 5084)
        {
            Tags = tags;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "StandInReader accept" }.Start();
            new Thread(RoundLoop) { IsBackground = true, Name = "StandInReader rounds" }.Start();
        }

        public void Dispose()
        {
            _disposed = true;
            _listener.Stop();
            lock (_lock)
                _client?.Close();
        }

        private void AcceptLoop()
        {
            try
            {
                while (!_disposed)
                {
                    // A new connection closes the one before it and is accepted. A reader that
                    // already has a client refuses the new one with a ConnectionAttemptEvent that
                    // reports the failure.
                    TcpClient tcp = _listener.AcceptTcpClient();
                    NetworkStream stream = tcp.GetStream();
                    lock (_lock)
                    {
                        _client?.Close();
                        _client = stream;
                    }
                    LLRPFrame.Write(stream, new MSG_READER_EVENT_NOTIFICATION
                    {
                        ReaderEventNotificationData = new PARAM_ReaderEventNotificationData
                        {
                            ConnectionAttemptEvent = new PARAM_ConnectionAttemptEvent { Status = ENUM_ConnectionAttemptStatusType.Success }
                        }
                    });
                    new Thread(Serve) { IsBackground = true, Name = "StandInReader client" }.Start(stream);
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(object state)
        {
            var stream = (NetworkStream)state;
            try
            {
                while (!_disposed)
                {
                    Message request = LLRPFrame.Read(stream);
                    Message reply;
                    lock (_lock)
                        reply = Answer(request);
                    reply.MSG_ID = request.MSG_ID;
                    LLRPFrame.Write(stream, reply);
                    if (request is MSG_CLOSE_CONNECTION)
                    {
                        stream.Close();
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private static PARAM_LLRPStatus Status(string error = null)
        {
            return error == null
                ? new PARAM_LLRPStatus { StatusCode = ENUM_StatusCode.M_Success, ErrorDescription = "" }
                : new PARAM_LLRPStatus { StatusCode = ENUM_StatusCode.A_Invalid, ErrorDescription = error };
        }

        /// <summary>
        /// Applies one request to the reader's state and builds the reply. ID 0 names every spec.
        /// </summary>
        private Message Answer(Message request)
        {
            switch (request)
            {
                case MSG_GET_READER_CAPABILITIES _:
                    return Capabilities();
                case MSG_GET_READER_CONFIG _:
                    // The whole stored config always comes back, because AntennaID, RequestedData
                    // and GPIPortNum of the request are never read. A reader returns only the
                    // parts the request names.
                    _config.LLRPStatus = Status();
                    return _config;
                case MSG_SET_READER_CONFIG set:
                    if (set.ResetToFactoryDefault)
                        _config = DefaultConfig();
                    // Each field sent replaces the stored field whole, so an AntennaConfiguration
                    // sent for one antenna drops any other stored antennas. A reader applies each
                    // entry to the antenna with its ID, where 0 means all.
                    _config.AntennaConfiguration = set.AntennaConfiguration ?? _config.AntennaConfiguration;
                    _config.ROReportSpec = set.ROReportSpec ?? _config.ROReportSpec;
                    _config.AccessReportSpec = set.AccessReportSpec ?? _config.AccessReportSpec;
                    _config.ReaderEventNotificationSpec = set.ReaderEventNotificationSpec ?? _config.ReaderEventNotificationSpec;
                    // KeepaliveSpec and EventsAndReports are only stored and echoed by
                    // GET_READER_CONFIG. No KEEPALIVE message is ever sent.
                    _config.KeepaliveSpec = set.KeepaliveSpec ?? _config.KeepaliveSpec;
                    _config.EventsAndReports = set.EventsAndReports ?? _config.EventsAndReports;
                    return new MSG_SET_READER_CONFIG_RESPONSE { LLRPStatus = Status() };
                case MSG_ADD_ROSPEC add:
                    // The ROSpec is kept in whatever CurrentState it arrives with. LLRP requires a
                    // ROSpec to be added in the Disabled state.
                    if (add.ROSpec == null || _roSpecs.Any(r => r.ROSpecID == add.ROSpec.ROSpecID))
                        return new MSG_ADD_ROSPEC_RESPONSE { LLRPStatus = Status("Invalid or duplicate ROSpecID") };
                    _roSpecs.Add(add.ROSpec);
                    return new MSG_ADD_ROSPEC_RESPONSE { LLRPStatus = Status() };
                case MSG_DELETE_ROSPEC delete:
                    return new MSG_DELETE_ROSPEC_RESPONSE { LLRPStatus = ForRoSpecs(delete.ROSpecID, r => _roSpecs.Remove(r)) };
                case MSG_ENABLE_ROSPEC enable:
                    return new MSG_ENABLE_ROSPEC_RESPONSE { LLRPStatus = ForRoSpecs(enable.ROSpecID, r => { if (r.CurrentState == ENUM_ROSpecState.Disabled) r.CurrentState = ENUM_ROSpecState.Inactive; }) };
                case MSG_DISABLE_ROSPEC disable:
                    return new MSG_DISABLE_ROSPEC_RESPONSE { LLRPStatus = ForRoSpecs(disable.ROSpecID, r => r.CurrentState = ENUM_ROSpecState.Disabled) };
                case MSG_START_ROSPEC start:
                    PARAM_ROSpec toStart = _roSpecs.FirstOrDefault(r => r.ROSpecID == start.ROSpecID);
                    if (toStart == null || toStart.CurrentState == ENUM_ROSpecState.Disabled)
                        return new MSG_START_ROSPEC_RESPONSE { LLRPStatus = Status($"ROSpec {start.ROSpecID} unknown or disabled") };
                    // Only START_ROSPEC makes a ROSpec Active here. Its ROSpecStartTrigger is
                    // never read, so an Immediate or Periodic start trigger does not start it as
                    // it would on a reader.
                    toStart.CurrentState = ENUM_ROSpecState.Active;
                    _started[toStart.ROSpecID] = DateTime.UtcNow;
                    return new MSG_START_ROSPEC_RESPONSE { LLRPStatus = Status() };
                case MSG_STOP_ROSPEC stop:
                    PARAM_ROSpec toStop = _roSpecs.FirstOrDefault(r => r.ROSpecID == stop.ROSpecID);
                    if (toStop == null)
                        return new MSG_STOP_ROSPEC_RESPONSE { LLRPStatus = Status($"ROSpec {stop.ROSpecID} unknown") };
                    if (toStop.CurrentState == ENUM_ROSpecState.Active)
                        toStop.CurrentState = ENUM_ROSpecState.Inactive;
                    return new MSG_STOP_ROSPEC_RESPONSE { LLRPStatus = Status() };
                case MSG_GET_ROSPECS _:
                    return new MSG_GET_ROSPECS_RESPONSE { LLRPStatus = Status(), ROSpec = _roSpecs.ToArray() };
                case MSG_ADD_ACCESSSPEC addAccess:
                    if (addAccess.AccessSpec == null || _accessSpecs.Any(a => a.AccessSpecID == addAccess.AccessSpec.AccessSpecID))
                        return new MSG_ADD_ACCESSSPEC_RESPONSE { LLRPStatus = Status("Invalid or duplicate AccessSpecID") };
                    _accessSpecs.Add(addAccess.AccessSpec);
                    return new MSG_ADD_ACCESSSPEC_RESPONSE { LLRPStatus = Status() };
                case MSG_DELETE_ACCESSSPEC deleteAccess:
                    return new MSG_DELETE_ACCESSSPEC_RESPONSE { LLRPStatus = ForAccessSpecs(deleteAccess.AccessSpecID, a => _accessSpecs.Remove(a)) };
                case MSG_ENABLE_ACCESSSPEC enableAccess:
                    return new MSG_ENABLE_ACCESSSPEC_RESPONSE { LLRPStatus = ForAccessSpecs(enableAccess.AccessSpecID, a => a.CurrentState = ENUM_AccessSpecState.Active) };
                case MSG_DISABLE_ACCESSSPEC disableAccess:
                    return new MSG_DISABLE_ACCESSSPEC_RESPONSE { LLRPStatus = ForAccessSpecs(disableAccess.AccessSpecID, a => a.CurrentState = ENUM_AccessSpecState.Disabled) };
                case MSG_GET_ACCESSSPECS _:
                    return new MSG_GET_ACCESSSPECS_RESPONSE { LLRPStatus = Status(), AccessSpec = _accessSpecs.ToArray() };
                case MSG_CLOSE_CONNECTION _:
                    return new MSG_CLOSE_CONNECTION_RESPONSE { LLRPStatus = Status() };
                default:
                    return new MSG_ERROR_MESSAGE { LLRPStatus = new PARAM_LLRPStatus { StatusCode = ENUM_StatusCode.M_UnsupportedMessage, ErrorDescription = "Unsupported message" } };
            }
        }

        private PARAM_LLRPStatus ForRoSpecs(uint id, Action<PARAM_ROSpec> action)
        {
            var specs = _roSpecs.Where(r => id == 0 || r.ROSpecID == id).ToList();
            if (id != 0 && specs.Count == 0)
                return Status($"ROSpec {id} unknown");
            specs.ForEach(action);
            return Status();
        }

        private PARAM_LLRPStatus ForAccessSpecs(uint id, Action<PARAM_AccessSpec> action)
        {
            var specs = _accessSpecs.Where(a => id == 0 || a.AccessSpecID == id).ToList();
            if (id != 0 && specs.Count == 0)
                return Status($"AccessSpec {id} unknown");
            specs.ForEach(action);
            return Status();
        }

        private static MSG_GET_READER_CONFIG_RESPONSE DefaultConfig()
        {
            var inventory = new PARAM_C1G2InventoryCommand
            {
                C1G2RFControl = new PARAM_C1G2RFControl { ModeIndex = 0 },
                C1G2SingulationControl = new PARAM_C1G2SingulationControl { Session = new TwoBits(1), TagPopulation = 32 },
            };
            var antenna = new PARAM_AntennaConfiguration
            {
                AntennaID = 1,
                RFTransmitter = new PARAM_RFTransmitter { HopTableID = 1, ChannelIndex = 1, TransmitPower = 81 },
                AirProtocolInventoryCommandSettings = new UNION_AirProtocolInventoryCommandSettings { inventory },
            };
            return new MSG_GET_READER_CONFIG_RESPONSE { AntennaConfiguration = new[] { antenna } };
        }

        /// <summary>
        /// A power table from 10.00 to 30.00 dBm in quarter steps (index 1 to 81) and four RF modes.
        /// </summary>
        private static MSG_GET_READER_CAPABILITIES_RESPONSE Capabilities()
        {
            var modes = new PARAM_C1G2UHFRFModeTable
            {
                C1G2UHFRFModeTableEntry = new[]
                {
                    Mode(0, ENUM_C1G2MValue.MV_FM0, ENUM_C1G2ForwardLinkModulation.PR_ASK, 640000, 1500, 6250),
                    Mode(1, ENUM_C1G2MValue.MV_2, ENUM_C1G2ForwardLinkModulation.PR_ASK, 640000, 1500, 6250),
                    Mode(2, ENUM_C1G2MValue.MV_4, ENUM_C1G2ForwardLinkModulation.DSB_ASK, 274000, 2000, 20000),
                    Mode(3, ENUM_C1G2MValue.MV_8, ENUM_C1G2ForwardLinkModulation.DSB_ASK, 170600, 2000, 20000),
                }
            };
            return new MSG_GET_READER_CAPABILITIES_RESPONSE
            {
                LLRPStatus = Status(),
                RegulatoryCapabilities = new PARAM_RegulatoryCapabilities
                {
                    CountryCode = 840,
                    CommunicationsStandard = 1,
                    UHFBandCapabilities = new PARAM_UHFBandCapabilities
                    {
                        TransmitPowerLevelTableEntry = Enumerable.Range(1, 81)
                            .Select(i => new PARAM_TransmitPowerLevelTableEntry { Index = (ushort)i, TransmitPowerValue = (short)(1000 + (i - 1) * 25) }).ToArray(),
                        AirProtocolUHFRFModeTable = new UNION_AirProtocolUHFRFModeTable { modes },
                    }
                }
            };
        }

        private static PARAM_C1G2UHFRFModeTableEntry Mode(uint id, ENUM_C1G2MValue m, ENUM_C1G2ForwardLinkModulation modulation, uint bdr, uint pie, uint tari)
        {
            return new PARAM_C1G2UHFRFModeTableEntry
            {
                ModeIdentifier = id, DRValue = ENUM_C1G2DRValue.DRV_64_3, EPCHAGTCConformance = false, MValue = m,
                ForwardLinkModulation = modulation, SpectralMaskIndicator = ENUM_C1G2SpectralMaskIndicator.MI,
                BDRValue = bdr, PIEValue = pie, MinTariValue = tari, MaxTariValue = tari, StepTariValue = 0,
            };
        }

        private void RoundLoop()
        {
            while (!_disposed)
            {
                Thread.Sleep(RoundMs);
                var messages = new List<Message>();
                NetworkStream client;
                lock (_lock)
                {
                    client = _client;
                    foreach (PARAM_ROSpec roSpec in _roSpecs.Where(r => r.CurrentState == ENUM_ROSpecState.Active).ToList())
                    {
                        // Each round sends one report per seen tag for every Active ROSpec. No
                        // ROReportSpec, in the config or in the ROSpec, is read, whereas a reader
                        // sends reports as its report trigger says.
                        foreach (StandInTag tag in Tags.Where(Inventoried))
                            messages.Add(new MSG_RO_ACCESS_REPORT { TagReportData = new[] { Report(roSpec, tag) } });
                        if (Ended(roSpec))
                        {
                            roSpec.CurrentState = ENUM_ROSpecState.Inactive;
                            // This event is sent whether or not the stored
                            // ReaderEventNotificationSpec enables AISpec events.
                            messages.Add(new MSG_READER_EVENT_NOTIFICATION
                            {
                                ReaderEventNotificationData = new PARAM_ReaderEventNotificationData
                                {
                                    AISpecEvent = new PARAM_AISpecEvent { EventType = ENUM_AISpecEventType.End_Of_AISpec, ROSpecID = roSpec.ROSpecID }
                                }
                            });
                        }
                    }
                }
                try
                {
                    foreach (Message msg in messages)
                        LLRPFrame.Write(client, msg);
                }
                catch (Exception)
                {
                    // No client to report to.
                }
            }
        }

        /// <summary>
        /// A ROSpec whose AISpec or ROSpec stop trigger is a duration ends once that time has passed.
        /// </summary>
        private bool Ended(PARAM_ROSpec roSpec)
        {
            var durations = new List<uint>();
            PARAM_ROSpecStopTrigger stop = roSpec.ROBoundarySpec?.ROSpecStopTrigger;
            if (stop != null && stop.ROSpecStopTriggerType == ENUM_ROSpecStopTriggerType.Duration)
                durations.Add(stop.DurationTriggerValue);
            foreach (PARAM_AISpec aiSpec in (roSpec.SpecParameter ?? new UNION_SpecParameter()).OfType<PARAM_AISpec>())
                if (aiSpec.AISpecStopTrigger?.AISpecStopTriggerType == ENUM_AISpecStopTriggerType.Duration)
                    durations.Add(aiSpec.AISpecStopTrigger.DurationTrigger);
            return durations.Count > 0 && (DateTime.UtcNow - _started[roSpec.ROSpecID]).TotalMilliseconds >= durations.Min();
        }

        /// <summary>
        /// A tag is seen unless an inventory filter of the reader config leaves it out.
        /// </summary>
        private bool Inventoried(StandInTag tag)
        {
            var filters = (_config.AntennaConfiguration ?? new PARAM_AntennaConfiguration[0])
                .SelectMany(a => a.AirProtocolInventoryCommandSettings ?? new UNION_AirProtocolInventoryCommandSettings())
                .OfType<PARAM_C1G2InventoryCommand>()
                .SelectMany(c => c.C1G2Filter ?? new PARAM_C1G2Filter[0])
                .Select(f => f.C1G2TagInventoryMask).Where(m => m != null);
            return filters.All(m => Matches(tag, m.MB, m.Pointer, m.TagMask, null));
        }

        /// <summary>
        /// Compares the bank's bits from the bit pointer with the data under the mask; no data
        /// matches every tag.
        /// </summary>
        private static bool Matches(StandInTag tag, TwoBits mb, ushort pointer, LLRPBitArray data, LLRPBitArray mask)
        {
            if (data == null || data.Count == 0)
                return true;
            // Every bank other than 3 is compared against the EPC bank, so a target or filter on
            // bank 0 or 2 tests EPC bits here, not the reserved or TID memory of a tag.
            List<ushort> words = mb != null && mb.ToInt() == 3 ? tag.User : tag.EpcBank();
            for (int i = 0; i < data.Count; i++)
            {
                if (mask != null && (i >= mask.Count || !mask[i]))
                    continue;
                int bit = pointer + i;
                if (bit / 16 >= words.Count || (((words[bit / 16] >> (15 - bit % 16)) & 1) == 1) != data[i])
                    return false;
            }
            return true;
        }

        private PARAM_TagReportData Report(PARAM_ROSpec roSpec, StandInTag tag)
        {
            var report = new PARAM_TagReportData
            {
                EPCParameter = new UNION_EPCParameter(),
                ROSpecID = new PARAM_ROSpecID { ROSpecID = roSpec.ROSpecID },
                AccessSpecID = new PARAM_AccessSpecID(),
                AccessCommandOpSpecResult = new UNION_AccessCommandOpSpecResult(),
            };
            LLRPBitArray epc = LLRPBitArray.FromHexString(tag.Epc);
            report.EPCParameter.Add(epc.Count == 96 ? (IParameter)new PARAM_EPC_96 { EPC = epc } : new PARAM_EPCData { EPC = epc });

            PARAM_AccessSpec access = _accessSpecs.FirstOrDefault(a => a.CurrentState == ENUM_AccessSpecState.Active
                && (a.ROSpecID == 0 || a.ROSpecID == roSpec.ROSpecID)
                && (a.AccessCommand?.AirProtocolTagSpec ?? new UNION_AirProtocolTagSpec()).OfType<PARAM_C1G2TagSpec>()
                    .SelectMany(s => s.C1G2TargetTag ?? new PARAM_C1G2TargetTag[0])
                    .All(t => Matches(tag, t.MB, t.Pointer, t.TagData, t.TagMask) == t.Match));
            if (access == null)
                return report;
            report.AccessSpecID.AccessSpecID = access.AccessSpecID;
            foreach (IParameter op in access.AccessCommand.AccessCommandOpSpec ?? new UNION_AccessCommandOpSpec())
            {
                if (op is PARAM_C1G2Read read)
                    report.AccessCommandOpSpecResult.Add(Read(tag, read));
                else if (op is PARAM_C1G2Write write)
                    report.AccessCommandOpSpecResult.Add(Write(tag, write));
            }
            PARAM_AccessSpecStopTrigger trigger = access.AccessSpecStopTrigger;
            if (trigger?.AccessSpecStopTrigger == ENUM_AccessSpecStopTriggerType.Operation_Count)
            {
                _runs.TryGetValue(access, out int runs);
                _runs[access] = ++runs;
                if (runs >= trigger.OperationCountValue)
                {
                    _accessSpecs.Remove(access);
                    _runs.Remove(access);
                }
            }
            return report;
        }

        /// <summary>
        /// Word count 0 reads to the end of the bank; a read past the end is a memory overrun.
        /// </summary>
        private static PARAM_C1G2ReadOpSpecResult Read(StandInTag tag, PARAM_C1G2Read read)
        {
            // Banks 0 and 2 hold no words here, so any read of them is a memory overrun. A Gen2
            // tag keeps its passwords and TID there.
            List<ushort> bank = read.MB.ToInt() == 3 ? tag.User : read.MB.ToInt() == 1 ? tag.EpcBank() : new List<ushort>();
            int count = read.WordCount == 0 ? bank.Count - read.WordPointer : read.WordCount;
            var result = new PARAM_C1G2ReadOpSpecResult { OpSpecID = read.OpSpecID, ReadData = new UInt16Array(), Length = 9 };
            if (count <= 0 || read.WordPointer + count > bank.Count)
            {
                result.Result = ENUM_C1G2ReadResultType.Memory_Overrun_Error;
                return result;
            }
            bank.Skip(read.WordPointer).Take(count).ToList().ForEach(result.ReadData.Add);
            result.Length = (ushort)(9 + 2 * count);
            return result;
        }

        /// <summary>
        /// A write to the EPC bank from word 2 replaces the EPC; one past the end of USER memory is
        /// a memory overrun.
        /// </summary>
        private static PARAM_C1G2WriteOpSpecResult Write(StandInTag tag, PARAM_C1G2Write write)
        {
            var result = new PARAM_C1G2WriteOpSpecResult { OpSpecID = write.OpSpecID, Length = 9 };
            List<ushort> data = write.WriteData?.data ?? new List<ushort>();
            int bank = write.MB.ToInt();
            // Words 0 and 1 of the EPC bank can't be written here and give an overrun. A Gen2 tag
            // accepts a write to its PC word.
            if (bank == 1 && write.WordPointer >= 2)
            {
                List<ushort> epc = tag.EpcBank().Skip(2).ToList();
                for (int i = 0; i < data.Count; i++)
                {
                    int index = write.WordPointer - 2 + i;
                    while (epc.Count <= index)
                        epc.Add(0);
                    epc[index] = data[i];
                }
                tag.Epc = string.Concat(epc.Select(w => w.ToString("X4")));
            }
            else if (bank == 3 && write.WordPointer + data.Count <= tag.User.Count)
            {
                for (int i = 0; i < data.Count; i++)
                    tag.User[write.WordPointer + i] = data[i];
            }
            else
            {
                result.Result = ENUM_C1G2WriteResultType.Tag_Memory_Overrun_Error;
                return result;
            }
            result.NumWordsWritten = (ushort)data.Count;
            return result;
        }
    }
}
