/*
 * Stand-in for the Motorola reader API (Symbol.RFID3), not the real library. RFIDReader connects
 * to the reader through the LLRP stand-in's client; inventory, the USER read sequence, GetReadTags,
 * ReadWait and WriteWait all run as LLRP ROSpecs and AccessSpecs on that reader, so the tags, their
 * memory and the writes are the reader's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Symbol.RFID3
{
    public class RFIDReader
    {
        internal const uint RoSpecId = 1;
        internal const uint SequenceSpecId = 1;
        internal const uint SingleSpecId = 2;
        private readonly string _address;
        private readonly int _timeoutMs;
        internal readonly LLRPClient Client = new LLRPClient();
        private readonly List<TagData> _readTags = new List<TagData>();
        private readonly object _state = new object();
        private volatile TaskCompletionSource _single;
        private volatile bool _inventory;
        private bool _sequenceSpec;

        internal class TaskCompletionSource
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
            public string Epc;
            public PARAM_TagReportData Report;
        }

        public RFIDReader(string hostName, uint port, uint timeoutMilliseconds)
        {
            _address = hostName + ":" + port;
            _timeoutMs = timeoutMilliseconds == 0 ? 5000 : (int)timeoutMilliseconds;
            Actions = new Actions(this);
        }

        public Events Events { get; } = new Events();
        public ReaderConfig Config { get; } = new ReaderConfig();
        public ReaderCapabilities ReaderCapabilities { get; } = new ReaderCapabilities();
        public Actions Actions { get; }

        public bool IsConnected
        {
            get { return Client.IsConnected; }
        }

        /// <summary>
        /// Connects, reads the power table and RF modes, and sets up the inventory ROSpec; throws
        /// OperationFailureException when no reader answers.
        /// </summary>
        public void Connect()
        {
            ENUM_ConnectionAttemptStatusType status;
            if (!Client.Open(_address, _timeoutMs, out status))
                throw new OperationFailureException(RFIDResults.RFID_READER_CONNECTION_FAILED, "Connection to " + _address + " failed: " + status);
            Client.OnRoAccessReportReceived += HandleReport;

            var bands = Request((out MSG_ERROR_MESSAGE e) => Client.GET_READER_CAPABILITIES(new MSG_GET_READER_CAPABILITIES(), out e, _timeoutMs)).RegulatoryCapabilities?.UHFBandCapabilities;
            ReaderCapabilities.TransmitPowerLevelValues = (bands?.TransmitPowerLevelTableEntry ?? new PARAM_TransmitPowerLevelTableEntry[0]).Select(p => (int)p.TransmitPowerValue).ToArray();
            foreach (var mode in (bands?.AirProtocolUHFRFModeTable ?? new UNION_AirProtocolUHFRFModeTable()).OfType<PARAM_C1G2UHFRFModeTable>().SelectMany(t => t.C1G2UHFRFModeTableEntry))
                ReaderCapabilities.RFModes.Add(new RFModeTableEntry { ModeIdentifier = mode.ModeIdentifier, Modulation = mode.ForwardLinkModulation + " " + mode.MValue, BdrValue = mode.BDRValue, PieValue = mode.PIEValue, MinTariValue = mode.MinTariValue });
            Config.Antennas[1].SetConfig(new Antennas.Config { TransmitPowerIndex = (ushort)Math.Max(0, ReaderCapabilities.TransmitPowerLevelValues.Length - 1) });

            Request((out MSG_ERROR_MESSAGE e) => Client.DELETE_ROSPEC(new MSG_DELETE_ROSPEC { ROSpecID = 0 }, out e, _timeoutMs));
            DeleteAccessSpec(0);
            _inventory = _sequenceSpec = false;
            var antennas = new UInt16Array();
            antennas.Add(1);
            var roSpec = new PARAM_ROSpec
            {
                ROSpecID = RoSpecId,
                ROBoundarySpec = new PARAM_ROBoundarySpec
                {
                    ROSpecStartTrigger = new PARAM_ROSpecStartTrigger { ROSpecStartTriggerType = ENUM_ROSpecStartTriggerType.Null },
                    ROSpecStopTrigger = new PARAM_ROSpecStopTrigger { ROSpecStopTriggerType = ENUM_ROSpecStopTriggerType.Null },
                },
                SpecParameter = new UNION_SpecParameter
                {
                    new PARAM_AISpec
                    {
                        AntennaIDs = antennas,
                        AISpecStopTrigger = new PARAM_AISpecStopTrigger { AISpecStopTriggerType = ENUM_AISpecStopTriggerType.Null },
                        InventoryParameterSpec = new[] { new PARAM_InventoryParameterSpec { InventoryParameterSpecID = 1, ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2 } },
                    }
                },
                ROReportSpec = new PARAM_ROReportSpec { ROReportTrigger = ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_AISpec, N = 1 },
            };
            Request((out MSG_ERROR_MESSAGE e) => Client.ADD_ROSPEC(new MSG_ADD_ROSPEC { ROSpec = roSpec }, out e, _timeoutMs));
            Request((out MSG_ERROR_MESSAGE e) => Client.ENABLE_ROSPEC(new MSG_ENABLE_ROSPEC { ROSpecID = RoSpecId }, out e, _timeoutMs));
        }

        public void Disconnect()
        {
            Client.OnRoAccessReportReceived -= HandleReport;
            Client.Close();
        }

        internal delegate T Call<T>(out MSG_ERROR_MESSAGE error);

        /// <summary>
        /// Runs one request; throws OperationFailureException when there is no answer or the
        /// reader refuses it.
        /// </summary>
        internal T Request<T>(Call<T> send) where T : Message
        {
            MSG_ERROR_MESSAGE error;
            T response = send(out error);
            PARAM_LLRPStatus status = response == null ? error?.LLRPStatus : (PARAM_LLRPStatus)typeof(T).GetField("LLRPStatus").GetValue(response);
            if (response == null || (status != null && status.StatusCode != ENUM_StatusCode.M_Success))
                throw new OperationFailureException(RFIDResults.RFID_COMM_SEND_FAILED, status?.ErrorDescription ?? "The reader did not answer.");
            return response;
        }

        /// <summary>
        /// Adds the AccessSpec and enables it; a spec with an EPC runs only on that tag.
        /// </summary>
        private void AddAccessSpec(uint accessSpecId, string epc, IParameter op)
        {
            var target = new PARAM_C1G2TargetTag
            {
                MB = new TwoBits(1), Pointer = 32, Match = true,
                TagData = LLRPBitArray.FromHexString(epc), TagMask = LLRPBitArray.FromHexString(new string('F', (epc ?? "").Length)),
            };
            var accessSpec = new PARAM_AccessSpec
            {
                AccessSpecID = accessSpecId,
                ROSpecID = RoSpecId,
                ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2,
                AccessSpecStopTrigger = new PARAM_AccessSpecStopTrigger { AccessSpecStopTrigger = ENUM_AccessSpecStopTriggerType.Null },
                AccessCommand = new PARAM_AccessCommand
                {
                    AirProtocolTagSpec = new UNION_AirProtocolTagSpec { new PARAM_C1G2TagSpec { C1G2TargetTag = new[] { target } } },
                    AccessCommandOpSpec = new UNION_AccessCommandOpSpec { op },
                },
            };
            Request((out MSG_ERROR_MESSAGE e) => Client.ADD_ACCESSSPEC(new MSG_ADD_ACCESSSPEC { AccessSpec = accessSpec }, out e, _timeoutMs));
            Request((out MSG_ERROR_MESSAGE e) => Client.ENABLE_ACCESSSPEC(new MSG_ENABLE_ACCESSSPEC { AccessSpecID = accessSpecId }, out e, _timeoutMs));
        }

        private void DeleteAccessSpec(uint accessSpecId)
        {
            Request((out MSG_ERROR_MESSAGE e) => Client.DELETE_ACCESSSPEC(new MSG_DELETE_ACCESSSPEC { AccessSpecID = accessSpecId }, out e, _timeoutMs));
        }

        private void RemoveSequenceSpec()
        {
            if (_sequenceSpec)
                DeleteAccessSpec(SequenceSpecId);
            _sequenceSpec = false;
        }

        private void StartRoSpec()
        {
            Request((out MSG_ERROR_MESSAGE e) => Client.START_ROSPEC(new MSG_START_ROSPEC { ROSpecID = RoSpecId }, out e, _timeoutMs));
        }

        private void StopRoSpec()
        {
            Request((out MSG_ERROR_MESSAGE e) => Client.STOP_ROSPEC(new MSG_STOP_ROSPEC { ROSpecID = RoSpecId }, out e, _timeoutMs));
        }

        /// <summary>
        /// Starts the inventory, with the op run on every tag when one is given. The AccessSpec of
        /// an access operation in progress stays, and so does its ROSpec.
        /// </summary>
        internal void StartInventory(IParameter op)
        {
            lock (_state)
            {
                RemoveSequenceSpec();
                if (op != null)
                {
                    AddAccessSpec(SequenceSpecId, null, op);
                    _sequenceSpec = true;
                }
                StartRoSpec();
                _inventory = true;
            }
        }

        /// <summary>
        /// Stops the inventory and removes its AccessSpec; the ROSpec runs on while an access
        /// operation is in progress.
        /// </summary>
        internal void StopInventory()
        {
            lock (_state)
            {
                _inventory = false;
                if (_single == null)
                    StopRoSpec();
                RemoveSequenceSpec();
            }
        }

        /// <summary>
        /// Runs one access operation on the tag with this EPC and returns its result; throws when
        /// the tag does not answer in time. A running inventory keeps running, with its AccessSpec.
        /// </summary>
        internal PARAM_TagReportData Single(string epc, IParameter op)
        {
            var single = new TaskCompletionSource { Epc = epc.ToUpperInvariant() };
            lock (_state)
            {
                AddAccessSpec(SingleSpecId, single.Epc, op);
                _single = single;
            }
            try
            {
                StartRoSpec();
                if (!single.Done.Wait(_timeoutMs))
                    throw new OperationFailureException(RFIDResults.RFID_ACCESS_TAG_NOT_FOUND, "Tag " + epc + " not found");
                return single.Report;
            }
            finally
            {
                lock (_state)
                {
                    if (!_inventory)
                        StopRoSpec();
                    _single = null;
                    DeleteAccessSpec(SingleSpecId);
                }
            }
        }

        internal List<TagData> TakeReadTags(int max)
        {
            lock (_readTags)
            {
                List<TagData> tags = _readTags.Take(max).ToList();
                _readTags.RemoveRange(0, tags.Count);
                return tags;
            }
        }

        internal void PurgeTags()
        {
            lock (_readTags)
                _readTags.Clear();
        }

        private void HandleReport(MSG_RO_ACCESS_REPORT msg)
        {
            foreach (PARAM_TagReportData data in msg.TagReportData ?? new PARAM_TagReportData[0])
            {
                IParameter epcParameter = data.EPCParameter?.FirstOrDefault();
                string epc = ((epcParameter as PARAM_EPC_96)?.EPC ?? (epcParameter as PARAM_EPCData)?.EPC ?? new LLRPBitArray()).ToHexString();
                TaskCompletionSource single = _single;
                if (single != null && single.Epc == epc && data.AccessSpecID?.AccessSpecID == SingleSpecId)
                {
                    if (!single.Done.IsSet)
                    {
                        single.Report = data;
                        single.Done.Set();
                    }
                    continue;
                }
                if (!_inventory)
                    continue;
                // PC is derived from the EPC length alone, and its other bits stay zero (a
                // 24-digit EPC is 6 words, 6 << 11 = 0x3000), whereas the library reports the PC
                // word the tag itself sent.
                var tag = new TagData { TagID = epc, PC = (ushort)((epc.Length / 4) << 11), OpCode = ACCESS_OPERATION_CODE.ACCESS_OPERATION_NONE };
                if (data.AccessCommandOpSpecResult?.FirstOrDefault() is PARAM_C1G2ReadOpSpecResult read)
                {
                    tag.OpCode = ACCESS_OPERATION_CODE.ACCESS_OPERATION_READ;
                    // Every access read seen during inventory is reported as the USER bank,
                    // whatever bank the operation asked for, whereas the library reports the bank
                    // that was read.
                    tag.MemoryBank = MEMORY_BANK.MEMORY_BANK_USER;
                    // Any result other than success becomes ACCESS_TAG_MEMORY_OVERRUN_ERROR here,
                    // whereas the library reports a separate status for each failure kind.
                    tag.OpStatus = read.Result == ENUM_C1G2ReadResultType.Success ? ACCESS_OPERATION_STATUS.ACCESS_SUCCESS : ACCESS_OPERATION_STATUS.ACCESS_TAG_MEMORY_OVERRUN_ERROR;
                    tag.MemoryBankData = read.ReadData?.ToHexString() ?? "";
                }
                lock (_readTags)
                    _readTags.Add(tag);
                Events.RaiseRead(this);
            }
        }
    }

    public class Actions
    {
        private readonly RFIDReader _reader;

        internal Actions(RFIDReader reader)
        {
            _reader = reader;
            Inventory = new Inventory(reader);
            TagAccess = new TagAccess(reader);
        }

        public Inventory Inventory { get; }
        public TagAccess TagAccess { get; }
        public PreFilters PreFilters { get; } = new PreFilters();

        public void PurgeTags()
        {
            _reader.PurgeTags();
        }

        /// <summary>
        /// Hands out up to maxTags of the tags read since the last call, oldest first.
        /// </summary>
        public TagData[] GetReadTags(int maxTags)
        {
            return _reader.TakeReadTags(maxTags).ToArray();
        }
    }

    public class Inventory
    {
        private readonly RFIDReader _reader;

        internal Inventory(RFIDReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Inventories without access operations until the sequence is stopped.
        /// </summary>
        public void Perform(object postFilter, TriggerInfo triggerInfo, AntennaInfo antennaInfo)
        {
            // Perform ignores postFilter, triggerInfo and antennaInfo and always inventories
            // antenna 1 until the sequence is stopped, whereas the library applies the filter,
            // start and stop triggers and antenna list it is given.
            _reader.StartInventory(null);
        }
    }

    /// <summary>
    /// No pre-filters are kept, so deleting them all leaves every tag in the inventory.
    /// </summary>
    public class PreFilters
    {
        public void DeleteAll()
        {
        }
    }

    public class TagAccess
    {
        private readonly RFIDReader _reader;

        internal TagAccess(RFIDReader reader)
        {
            _reader = reader;
            OperationSequence = new Sequence(reader);
        }

        public class ReadAccessParams
        {
            public MEMORY_BANK MemoryBank { get; set; }
            public uint ByteOffset { get; set; }
            public uint ByteCount { get; set; }
            public uint AccessPassword { get; set; }
        }

        public class WriteAccessParams
        {
            public MEMORY_BANK MemoryBank { get; set; }
            public uint ByteOffset { get; set; }
            public uint WriteDataLength { get; set; }
            public byte[] WriteData { get; set; }
            public uint AccessPassword { get; set; }
        }

        /// <summary>
        /// Access operations run on every tag of an inventory.
        /// </summary>
        public class Sequence
        {
            private readonly RFIDReader _reader;
            private readonly List<Operation> _operations = new List<Operation>();

            internal Sequence(RFIDReader reader)
            {
                _reader = reader;
            }

            public class Operation
            {
                public ACCESS_OPERATION_CODE AccessOperationCode { get; set; }
                public ReadAccessParams ReadAccessParams { get; } = new ReadAccessParams();
            }

            public int Length
            {
                get { return _operations.Count; }
            }

            public void Add(Operation operation)
            {
                _operations.Add(operation);
            }

            /// <summary>
            /// Inventories with the first read operation run on every tag; byte offsets and counts
            /// become words, and a count of 0 reads the whole bank.
            /// </summary>
            public void PerformSequence(object accessFilter, TriggerInfo triggerInfo, AntennaInfo antennaInfo)
            {
                // Only the first read operation is run, and any other operations in the sequence
                // are dropped; accessFilter, triggerInfo and antennaInfo are ignored. The library
                // runs every operation in the sequence and honours the filter, triggers and
                // antennas.
                Operation read = _operations.FirstOrDefault(o => o.AccessOperationCode == ACCESS_OPERATION_CODE.ACCESS_OPERATION_READ);
                _reader.StartInventory(read == null ? null : Read(read.ReadAccessParams));
            }

            public void StopSequence()
            {
                _reader.StopInventory();
            }
        }

        public Sequence OperationSequence { get; }

        internal static PARAM_C1G2Read Read(ReadAccessParams read)
        {
            return new PARAM_C1G2Read { OpSpecID = 1, AccessPassword = read.AccessPassword, MB = new TwoBits((ushort)read.MemoryBank), WordPointer = (ushort)(read.ByteOffset / 2), WordCount = (ushort)(read.ByteCount / 2) };
        }

        public TagData ReadWait(string tagID, ReadAccessParams readAccessParams, AntennaInfo antennaInfo)
        {
            // antennaInfo is ignored and the read runs on antenna 1 only, whereas the library uses
            // the antennas it is given.
            var read = (PARAM_C1G2ReadOpSpecResult)_reader.Single(tagID, Read(readAccessParams)).AccessCommandOpSpecResult.First();
            return new TagData
            {
                TagID = tagID,
                OpCode = ACCESS_OPERATION_CODE.ACCESS_OPERATION_READ,
                OpStatus = read.Result == ENUM_C1G2ReadResultType.Success ? ACCESS_OPERATION_STATUS.ACCESS_SUCCESS : ACCESS_OPERATION_STATUS.ACCESS_TAG_MEMORY_OVERRUN_ERROR,
                MemoryBank = readAccessParams.MemoryBank,
                MemoryBankDataOffset = readAccessParams.ByteOffset,
                MemoryBankData = read.ReadData?.ToHexString() ?? "",
            };
        }

        /// <summary>
        /// Writes WriteDataLength bytes from ByteOffset, two bytes a word; throws
        /// OperationFailureException when the tag is absent or the write fails.
        /// </summary>
        public void WriteWait(string tagID, WriteAccessParams writeAccessParams, AntennaInfo antennaInfo)
        {
            var words = new UInt16Array();
            byte[] bytes = writeAccessParams.WriteData ?? new byte[0];
            int length = Math.Min(bytes.Length, (int)writeAccessParams.WriteDataLength);
            for (int i = 0; i < length; i += 2)
                words.Add((ushort)((bytes[i] << 8) | (i + 1 < length ? bytes[i + 1] : 0)));
            var op = new PARAM_C1G2Write { OpSpecID = 1, AccessPassword = writeAccessParams.AccessPassword, MB = new TwoBits((ushort)writeAccessParams.MemoryBank), WordPointer = (ushort)(writeAccessParams.ByteOffset / 2), WriteData = words };
            // antennaInfo is ignored and the write always goes through antenna 1, whereas the
            // library uses the antennas it is given.
            var write = (PARAM_C1G2WriteOpSpecResult)_reader.Single(tagID, op).AccessCommandOpSpecResult.First();
            if (write.Result != ENUM_C1G2WriteResultType.Success)
                throw new OperationFailureException(RFIDResults.RFID_ACCESS_TAG_WRITE_FAILED, "Write failed: " + write.Result);
        }
    }
}
