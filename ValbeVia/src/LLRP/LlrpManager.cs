/*
 * Drives a networked LLRP reader through one shared LLRPClient. Internal methods queue work on
 * thread-pool tasks that build LLRP messages, send them with a common timeout and report the
 * outcome through callbacks, where a TimeoutException means failure. The usual order is: open the
 * connection, set the reader config, call SetupRoSpecs, then call ReadTags, ReadTagMemory or one
 * of the write methods; each of these swaps in its own AccessSpec and starts the matching ROSpec.
 * Tag reports arrive on the client's event, are queued, and a background thread sends each tag
 * entry by ROSpec ID to the inventory, read or write handler. Those handlers update the EPC
 * dictionary or the current tag memory model and raise the public events. The fields _stopping,
 * _operationComplete and _errorCounter, shared by the command side and the handlers, decide which
 * reports are still acted on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;
using ValbeVia.EventArguments;
using ValbeVia.Logging;
using ValbeVia.Properties;
using ValbeVia.TagMemory;
using ValbeVia.Wrappers;
using ENUM_AccessSpecState = Org.LLRP.LTK.LLRPV1.ENUM_AccessSpecState;
using ENUM_AccessSpecStopTriggerType = Org.LLRP.LTK.LLRPV1.ENUM_AccessSpecStopTriggerType;
using ENUM_AccessReportTriggerType = Org.LLRP.LTK.LLRPV1.ENUM_AccessReportTriggerType;
using ENUM_AirProtocols = Org.LLRP.LTK.LLRPV1.ENUM_AirProtocols;
using ENUM_AISpecStopTriggerType = Org.LLRP.LTK.LLRPV1.ENUM_AISpecStopTriggerType;
using ENUM_C1G2ReadResultType = Org.LLRP.LTK.LLRPV1.ENUM_C1G2ReadResultType;
using ENUM_C1G2WriteResultType = Org.LLRP.LTK.LLRPV1.ENUM_C1G2WriteResultType;
using ENUM_ConnectionAttemptStatusType = Org.LLRP.LTK.LLRPV1.ENUM_ConnectionAttemptStatusType;
using ENUM_GetReaderConfigRequestedData = Org.LLRP.LTK.LLRPV1.ENUM_GetReaderConfigRequestedData;
using ENUM_KeepaliveTriggerType = Org.LLRP.LTK.LLRPV1.ENUM_KeepaliveTriggerType;
using ENUM_NotificationEventType = Org.LLRP.LTK.LLRPV1.ENUM_NotificationEventType;
using ENUM_ReaderExceptionEventType = Org.LLRP.LTK.LLRPV1.ENUM_ReaderExceptionEventType;
using ENUM_ROReportTriggerType = Org.LLRP.LTK.LLRPV1.ENUM_ROReportTriggerType;
using ENUM_ROSpecStartTriggerType = Org.LLRP.LTK.LLRPV1.ENUM_ROSpecStartTriggerType;
using ENUM_ROSpecState = Org.LLRP.LTK.LLRPV1.ENUM_ROSpecState;
using ENUM_ROSpecStopTriggerType = Org.LLRP.LTK.LLRPV1.ENUM_ROSpecStopTriggerType;

namespace ValbeVia.LLRP
{
    /// <summary>
    /// One instance, reached through Instance, owns the single LLRPClient and the fixed ROSpec and
    /// AccessSpec IDs on the reader. Each read or write operation stops the ROSpecs and deletes the
    /// AccessSpecs the previous operation installed, so operations replace each other instead of
    /// running side by side.
    /// </summary>
    public class LlrpManager
    {
        //Singleton Pattern
        private static volatile LlrpManager _instance;
        /// <summary>
        /// Guards only the add and remove accessors of ReaderEventNotification; the other fields
        /// are read and written without this lock.
        /// </summary>
        private readonly object lockThis = new object();
        /// <summary>
        /// Lock object for the double-checked creation in Instance. The volatile _instance lets the
        /// first, unlocked null check see a fully built object.
        /// </summary>
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Receives the out error message of every reader call and is overwritten by the next one.
        /// LogResponse reads it right after each call to tell an error reply from a timeout.
        /// </summary>
        private MSG_ERROR_MESSAGE _msgErr;
        private readonly ILogger _logger = LogManager.GetCurrentLogger();

        /// <summary>
        /// Timeout in milliseconds passed to every LLRP request below; the connect call in
        /// OpenReaderConnection uses its own fixed value instead.
        /// </summary>
        private static int    _readerTimeout;

        private readonly LLRPClient _reader = new LLRPClient();
        /// <summary>
        /// Counts failed op results since the current read or write began. It is reset by
        /// ReadTagMemory, the three writes and the two event raisers, and compared against READ_MAX or
        /// WRITE_MAX in the handlers.
        /// </summary>
        private int      _errorCounter;

        /// <summary>
        /// Subscriptions are passed straight to the client's event, so handlers are attached even
        /// before a connection is opened and run on whatever thread the client raises them on.
        /// </summary>
        public event delegateReaderEventNotification ReaderEventNotification
        {
            add { lock (lockThis) { _reader.OnReaderEventNotification += value; } }
            remove { lock (lockThis) { _reader.OnReaderEventNotification -= value; } }
        }

        /// <summary>
        /// The three events are raised with delegate BeginInvoke, so handlers run on a thread-pool
        /// thread. BeginInvoke requires the delegate to have exactly one target, so each event
        /// supports a single subscriber.
        /// </summary>
        public event EventHandler<TagInfoEventArgs>   TagInventoryUpdateEvent;
        public event EventHandler<TagMemoryEventArgs> TagMemoryReadEvent;
        public event EventHandler<TagWriteEventArgs>  TagMemoryWriteEvent;
        
        /// <summary>
        /// Set to true when a read or write event is raised. While it is true, the process thread
        /// discards reports for the read and write ROSpecs. A new read or write sets it back to
        /// false just before starting its ROSpec.
        /// </summary>
        private bool      _operationComplete;
        /// <summary>
        /// Memory model picked by tag type on the first read (AccessSpec 1100) and reused when the
        /// append read (1101) reports. The append path therefore depends on a prior first read of
        /// the same tag.
        /// </summary>
        private ITagMemory _tagMemory;

        /// <summary>
        /// Set by Stop_RoSpec and cleared by Start_RoSpec. While set, HandleRoAccessReport drops
        /// incoming reports, so late reports from a stopped ROSpec are not queued.
        /// </summary>
        private bool             _stopping;
        private Thread           _processThread;
        /// <summary>
        /// Hand-off from the client's report callback to the process thread. The thread-safe queue
        /// lets the callback return at once while reports are handled in arrival order.
        /// </summary>
        private ConcurrentQueue<StrongBox<MSG_RO_ACCESS_REPORT>> _roMessageQueue;
        /// <summary>
        /// Auto-reset signal raised on every enqueue and on shutdown, so the process thread wakes
        /// without waiting out its 10 ms poll.
        /// </summary>
        private AutoResetEvent   _roMessagePending;
        /// <summary>
        /// Volatile so that the process thread sees the flag set by ShutDown from another thread.
        /// </summary>
        private volatile bool    _shuttingDown;
        /// <summary>
        /// Number of inventory tag entries dropped because the queue was backed up; reset to 0 by
        /// each ReadTags.
        /// </summary>
        private int              _skippedCount;
        
        /// <summary>
        /// The handlers give up only when _errorCounter exceeds these values, so the sixth failed
        /// result ends the operation, not the fifth.
        /// </summary>
        private const int WRITE_MAX = 5;
        private const int READ_MAX = 5;

        /// <summary>
        /// Values are the ROSpec IDs sent to the reader and echoed back in each tag report, where
        /// the process thread switches on them. All (0) means every ROSpec to the LLRP delete and
        /// enable commands. Start_RoSpec and Stop_RoSpec skip All and loop over the other values
        /// instead.
        /// </summary>
        internal enum RoSpecOperation : uint
        {
            All             = 0,
            GetTagInventory = 123,
            WriteTagFlags   = 456,
            ReadTagMemory   = 789,
            WriteTagStartTime = 963,
            WriteSensorInterval = 852,
        }

        /// <summary>
        /// Used as OpSpecIDs in the read and write commands. Handlers only log the echoed OpSpecID
        /// and never branch on it.
        /// </summary>
        private enum OperationSpecId : uint
        {
            GetTagInventory = 111,
            WriteTagFlags   = 222,
            WriteTagStartTime = 333,
            ReadTagMemory = 444,
            WriteSensorInterval = 555,
        }
    
        /// <summary>
        /// AccessSpec IDs. The read and write handlers tell the read stages and the flag write apart
        /// by ReadTagMemory, ReadTagMemoryAppend and WriteTagFlags.
        /// </summary>
        private enum AccessSpecOperation : uint
        {
            All                 = 0,
            GetTagInventory     = 1001,
            WriteTagFlags       = 1010,
            ReadTagMemory       = 1100,
            ReadTagMemoryAppend = 1101,
            WriteTagStartTime   = 1110,
            WriteSensorInterval = 1111,
        }

        /// <summary>
        /// Values copied into SET_READER_CONFIG by Set_Reader_Config. The int fields are cast to
        /// ushort there and Session to TwoBits, so they must fit those ranges. Mask is used only
        /// when EnableFilter is true.
        /// </summary>
        public struct ReaderSettings
        {
            public int  TxPowerIndex;
            public int  ModeIndex;
            public int  Session;
            public int  TagPopEst;
            public int  TagTransitTime;
            public bool EnableFilter;
            public string Mask;
        }

        /// <summary>
        /// Inventory results keyed by EPC hex string; each report replaces the entry with a fresh
        /// wrapper. It is emptied only by ClearTags.
        /// </summary>
        private Dictionary<string, TagInfoWrapper> _tagInfoDictionary = new Dictionary<string, TagInfoWrapper>();

        /// <summary>
        /// Runs once, on first access to Instance. It starts the report-processing thread at once,
        /// so reports can be handled as soon as a connection subscribes HandleRoAccessReport.
        /// </summary>
        private LlrpManager()
        {
            // The setting is in seconds, so a value of 10 becomes a 10000 ms reader timeout.
            ReaderTimeoutMsecs = Settings.Default.Timeout * 1000;
            
            _roMessageQueue = new ConcurrentQueue<StrongBox<MSG_RO_ACCESS_REPORT>>();
            _roMessagePending = new AutoResetEvent(false);
            // Marked as a background thread so it does not keep the process alive if ShutDown is
            // never called.
            _processThread = new Thread(RoMessageProcessThread)
            {
                Name = "RoMessageProcessThread",
                IsBackground = true,
            };
            
            _processThread.Start();
        }

        /// <summary>
        /// Double-checked locking: the outer check avoids taking the lock once the instance exists,
        /// and the inner check stops two threads that both saw null from creating two instances.
        /// </summary>
        public static LlrpManager Instance
        {
            get 
            {
                if (_instance == null) 
                {
		            lock (_syncRoot) 
                    {
			            if (_instance == null) 
                        {
				            _instance = new LlrpManager();
                        }
                    }
                }
	            return _instance;
            }
        }

        public bool IsConnected
        {
            get { return _reader.IsConnected; }
        }

        /// <summary>
        /// Setting this changes the timeout for all later LLRP requests; the backing field is
        /// static, so the value is shared across the process.
        /// </summary>
        public int ReaderTimeoutMsecs
        {
            get { return _readerTimeout; }
            set
            {
                if (_readerTimeout == value)
                    return;
                _readerTimeout = value;
            }
        }

        public bool OperationComplete
        {
            get { return _operationComplete; }
        }

        /// <summary>
        /// Waits up to 10 ms for a signal, then drains the queue and sends every tag entry of each
        /// report to a handler by its ROSpec ID. Read and write entries are ignored once
        /// _operationComplete is set. Unknown IDs are logged and dropped. The loop ends when
        /// _shuttingDown is seen after a wake-up.
        /// </summary>
        private void RoMessageProcessThread()
        {
            try
            {
                while (!_shuttingDown)
                {
                    try
                    {
                        _roMessagePending.WaitOne(10);
                        // Drains everything queued before waiting again, because one signal can
                        // stand for several enqueues on an auto-reset event.
                        while (_roMessageQueue.Count > 0)
                        {
                            _logger.Debug($"Queue count = {_roMessageQueue.Count}");

                            StrongBox<MSG_RO_ACCESS_REPORT> roAccessReportBox = new StrongBox<MSG_RO_ACCESS_REPORT>();
                            if (_roMessageQueue.TryDequeue(out roAccessReportBox))
                            {

                                // A single report can hold several tag entries, and each one is
                                // filtered and sent on its own.
                                for (int i = 0; i < roAccessReportBox.Value.TagReportData.Length; i++)
                                {
                                    PARAM_TagReportData tagData = roAccessReportBox.Value.TagReportData[i];

                                    // If this is a TagInventory message, check the queue count. 
                                    // If greater than 3, skip the message

                                    if ((tagData.ROSpecID == null || tagData.ROSpecID.ROSpecID == (uint)RoSpecOperation.GetTagInventory) && _roMessageQueue.Count > 3)
                                    {
                                        // The count is taken after this report was dequeued. With
                                        // 5 reports queued, taking one leaves 4, which is more
                                        // than 3, so every inventory entry in it is dropped. Read
                                        // and write entries are never skipped by this check, so
                                        // operation results are not lost when inventory floods the
                                        // queue.
                                        _skippedCount++;
                                        _logger.Info($"RO Access Report ignored. Queue too high. Skipped {_skippedCount} messages");
                                        continue;
                                    }

                                    // An entry without a ROSpec ID is treated as inventory, since
                                    // the inventory handler needs only the EPC and the first op
                                    // result.
                                    if (tagData.ROSpecID == null)
                                    {
                                        _logger.Error("Null RoSpecID");
                                        HandleTagInventoryRoSpecMessage(tagData);
                                    }
                                    else
                                    {
                                        switch (tagData.ROSpecID.ROSpecID)
                                        {
                                            case (uint)RoSpecOperation.GetTagInventory:
                                                HandleTagInventoryRoSpecMessage(tagData);
                                                break;

                                            // A guarded case must come before the unguarded case
                                            // for the same value; otherwise the unguarded label
                                            // would always win and late reports would be processed
                                            // after completion.
                                            case (uint)RoSpecOperation.ReadTagMemory when _operationComplete:
                                                break;

                                            case (uint)RoSpecOperation.ReadTagMemory:
                                                HandleReadTagMemoryRoSpecMessage(tagData);
                                                break;

                                            case (uint) RoSpecOperation.WriteTagFlags when _operationComplete:
                                            case (uint) RoSpecOperation.WriteTagStartTime when _operationComplete:
                                            case (uint) RoSpecOperation.WriteSensorInterval when _operationComplete:
                                                break;
                                            
                                            case (uint) RoSpecOperation.WriteTagFlags:
                                            case (uint) RoSpecOperation.WriteTagStartTime:
                                            case (uint) RoSpecOperation.WriteSensorInterval:
                                                HandleWriteTagMemoryRoSpecMessage(tagData);
                                                break;
                                            
                                            // Covers IDs outside RoSpecOperation, for example from
                                            // ROSpecs created on the reader by other clients.
                                            default:
                                                _logger.Error($"Unknown RoSpecID: {tagData.ROSpecID.ROSpecID}");
                                                break;
                                        }
                                    }
                                }

                            }


                            
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps the thread alive after a bad report; the loop goes
                        // on with the next queued item.
                        _logger.Exception(ex, "Exception caught in RoMessageProcessThread");
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // ShutDown may abort this thread; resetting the abort lets the method return
                // normally instead of the abort being raised again at the end of the catch.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, "Exception caught in LlrpManager RoMessageProcessThread");
            }
        }

        /// <summary>
        /// Sets the flag and signals so the loop notices at once. It gives the thread 500 ms to
        /// finish its current batch before aborting it. It does not close the reader connection.
        /// </summary>
        internal void ShutDown()
        {
            _shuttingDown = true;
            _roMessagePending.Set();
            if (_processThread != null)
                if (!_processThread.Join(500))
                    _processThread.Abort();
        }

        // LLRP commands
        #region public method
        internal void OpenReaderConnection(string ipAddr, Action<bool, string> callback)
        {
            // Opens the connection with a fixed 5000 ms connect timeout. It subscribes the report
            // handler only on success and answers through the callback with a success flag and a
            // status text.
            _logger.Info($"Opening RFID reader IP connection to {ipAddr}");

            // Starts at 0, the LLRP connection-attempt status for success, so any nonzero value
            // the reader returns is treated as a failed attempt.
            ENUM_ConnectionAttemptStatusType status = 0;

            try
            {
                if (_reader.Open(ipAddr, 5000, out status) == false || status != 0)
                {
                    _logger.Error("IP connection failed. {0}", status);
                    
                    callback?.Invoke(false, $"Failed - {status}");
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, "Exception caught in LlrpManager.OpenReaderConnection({0})", ipAddr);
                // The callback reports "Error - " plus the exception message, which keeps
                // exceptions from Open apart from a refused attempt, reported as "Failed - " plus
                // the status.
                callback?.Invoke(false, "Error - " + ex.Message);

                return;
            }

            _logger.Info("Connected to RFID reader.");
            // Each successful open adds another subscription. Without a CloseReaderConnection in
            // between, each report would be queued once per subscription.
            _reader.OnRoAccessReportReceived += HandleRoAccessReport;
            callback?.Invoke(true, "Open");
        }

        internal void CloseReaderConnection(Action<bool> callback)
        {
            _logger.Info("Closing RFID reader TCP connection.");
            // Unsubscribing before Close means no report received during teardown is queued.
            _reader.OnRoAccessReportReceived -= HandleRoAccessReport;

            bool success = false;
            try
            {
                success = _reader.Close();
            }
            catch (Exception ex)
            {
                _logger.Exception(ex, "Exception caught closing TCP connection.");
            }
            // The callback gets false both when Close returns false and when it throws.
            callback?.Invoke(success);
        }

        /// <summary>
        /// Runs the capability request on a thread-pool task. A timeout is reported as a null
        /// response. An error reply also comes back as null, because LogResponse throws only when
        /// there is neither a response nor an error.
        /// </summary>
        internal void GetCapability(Action<MSG_GET_READER_CAPABILITIES_RESPONSE> callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    MSG_GET_READER_CAPABILITIES_RESPONSE response = Get_Reader_Capability();
                    callback?.Invoke(response);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(null);
                }
            });
        }

        /// <summary>
        /// Same pattern as GetCapability. The callback receives null on a timeout and also when the
        /// reader answered with an error message.
        /// </summary>
        internal void GetConfiguration(Action<MSG_GET_READER_CONFIG_RESPONSE> callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    MSG_GET_READER_CONFIG_RESPONSE response = Get_Reader_Config();
                    callback?.Invoke(response);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(null);
                }
            });
        }

        /// <summary>
        /// Only a timeout reports false. An error reply from the reader still reports true, since
        /// LogResponse just logs it.
        /// </summary>
        internal void SetReaderConfiguration(ReaderSettings settings, Action<bool> callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Set_Reader_Config(settings);
                    callback?.Invoke(true);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Deletes every ROSpec (ID 0), adds the five used here in the disabled state, then enables
        /// them all with ID 0. This must have run on the connected reader before ReadTags,
        /// ReadTagMemory or the write methods, since they only start and stop these IDs.
        /// </summary>
        internal void SetupRoSpecs(Action<bool> callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Delete_AllRoSpecs();
                    CreateRoSpecs();
                    // Enabling does not start inventory. Each ROSpec has a null start trigger, so
                    // it runs only when Start_RoSpec is sent.
                    Enable_RoSpec(RoSpecOperation.All);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(false);
                    return;
                }
                callback?.Invoke(true);
            });
        }

        /// <summary>
        /// Replaces all AccessSpecs with the inventory read and starts the inventory ROSpec. The
        /// callback reports only that the commands went out; results arrive later as
        /// TagInventoryUpdateEvent.
        /// </summary>
        internal void ReadTags(Action<bool, string> callback)
        {
            Task.Factory.StartNew(() =>
            {
                _logger.Info("Sending LLRP messages to configure reader and read tags");

                try
                {
                    _skippedCount = 0;
                    // Deleting all AccessSpecs first removes any read or write spec a previous
                    // operation left bound to its ROSpec.
                    Delete_AccessSpec(AccessSpecOperation.All);
                    Add_AccessSpec_GetTagConfig();
                    Enable_AccessSpec(AccessSpecOperation.GetTagInventory);
                    Start_RoSpec(RoSpecOperation.GetTagInventory);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(false, "Inventory");
                    return;
                }

                callback?.Invoke(true, "Inventory");
            });
        }

        /// <summary>
        /// Reads user memory of one tag. A startWord of 0 or below begins a fresh read under
        /// AccessSpec 1100. A positive startWord adds the append read 1101 that the read handler
        /// requests for the remaining words. Results arrive through TagMemoryReadEvent.
        /// </summary>
        internal void ReadTagMemory(string epc, ProgramConstants.PrivevelTagType tagType, int startWord = 0, int count = 0, Action<bool, string> callback = null)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A count of 0 asks for the default for the tag type. Any type not listed,
                    // including UNKNOWN, keeps 0 and is sent as a zero word count.
                    if (count == 0)
                    {
                        switch (tagType)
                        {
                            case ProgramConstants.PrivevelTagType.PCTOLD100:
                                count = (int)ProgramConstants.PrivevelTagTypeReadCounts.PCTOLD100; //NOTE: was 8 before Mfg RO removal
                                break;
                            case ProgramConstants.PrivevelTagType.PCT100:
                                count = (int)ProgramConstants.PrivevelTagTypeReadCounts.PCT100;
                                break;
                            case ProgramConstants.PrivevelTagType.PCT200:
                                count = (int)ProgramConstants.PrivevelTagTypeReadCounts.PCT200; //NOTE: was 160 before Mfg RO removal. 160 = 70 IEEE1073.7 nomenclature + 58 Mfg RO words + 32 User words (all hex words)
                                break;
                            default:
                                count = 0;
                                break;
                        }
                    }

                    _logger.Info($"Reading tag memory for EPC: {epc} StartWord: {startWord} Count: {count}");

                    // The first read stops every ROSpec and clears every AccessSpec so nothing
                    // else runs alongside it.
                    if (startWord <= 0)
                    {
                        Stop_RoSpec(RoSpecOperation.All);
                        Delete_AccessSpec(AccessSpecOperation.All);
                        Add_AccessSpec_ReadMemory(epc, tagType, startWord, count);
                        Enable_AccessSpec(AccessSpecOperation.ReadTagMemory);
                    }
                    else
                    {
                        // The append path stops only the read ROSpec and deletes only AccessSpec
                        // 1100. Add_AccessSpec_ReadMemory then assigns ID 1101 because startWord
                        // is positive, so 1101 is the ID enabled next.
                        Stop_RoSpec(RoSpecOperation.ReadTagMemory);
                        Delete_AccessSpec(AccessSpecOperation.ReadTagMemory);
                        Add_AccessSpec_ReadMemory(epc, tagType, startWord, count);
                        Enable_AccessSpec(AccessSpecOperation.ReadTagMemoryAppend);
                    }

                    // Both fields are reset before starting so the first report of the new read is
                    // neither dropped as already complete nor counted against old failures.
                    _errorCounter = 0;
                    _operationComplete = false;
                    Start_RoSpec(RoSpecOperation.ReadTagMemory);
                }
                catch (TimeoutException ex)
                {
                    _logger.Error($"Timed Out {ex}");
                    callback?.Invoke(false, "ReadMemory");
                    return;
                }
            
                // True means only that the reader accepted the commands; the data or failure comes
                // later through TagMemoryReadEvent.
                callback?.Invoke(true, "ReadMemory");
            });
        }

        /// <summary>
        /// Writes one word of flag bits to user memory word 2 of the tag with this EPC. The flags
        /// value only picks the log text and the label passed to the callback. Results arrive
        /// through TagMemoryWriteEvent.
        /// </summary>
        internal void SetFlags(Action<bool, string> callback, string epc, ProgramConstants.PrivevelTagType tagType, ProgramConstants.WriteFlagActions flags, string flagBits)
        {
            Task.Factory.StartNew(() =>
            {
                string ev = string.Empty;
                try
                {
                    string msg = string.Empty;
                    // Flag actions not listed leave msg and ev empty, so the log line and callback
                    // label are blank but the write still goes ahead.
                    switch (flags)
                    {
                        case ProgramConstants.WriteFlagActions.SetLocateFlag:
                            msg = "Locating tag ";
                            ev = "Locate";
                            break;
                        case ProgramConstants.WriteFlagActions.SetStartFlag:
                            msg = "Starting sensors on tag ";
                            ev = "Sensors";
                            break;
                        case ProgramConstants.WriteFlagActions.SetEraseMemoryFlag:
                            msg = "Erasing memory on tag ";
                            ev = "Erase";
                            break;
                        case ProgramConstants.WriteFlagActions.SetUpdateAveragesFlag:
                            msg = "Updating averages on tag ";
                            ev = "Update";
                            break;
                    }

                    _logger.Debug(msg + " EPC: " + epc);

                    // Stop_RoSpec sets _stopping, so reports still in flight from the previous
                    // operation are dropped until Start_RoSpec clears it below.
                    Stop_RoSpec(RoSpecOperation.All);
                    Delete_AccessSpec(AccessSpecOperation.All);
                    Add_AccessSpec_WriteFlags(epc, tagType, flags, flagBits);
                    Enable_AccessSpec(AccessSpecOperation.WriteTagFlags);
                    _errorCounter = 0;
                    _operationComplete = false;
                    Start_RoSpec(RoSpecOperation.WriteTagFlags);

                    // The callback fires once the ROSpec is started, before any tag has answered.
                    callback?.Invoke(true, ev);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(false, ev);
                }
            });
        }

        /// <summary>
        /// Writes the current UTC time in Unix seconds to the tag with this EPC.
        /// </summary>
        internal void WriteTagStartTime(Action<bool, string> callback, string epc)
        {
            Task.Factory.StartNew(() =>
            {
                string ev = "Write Tag StartTime ";
                try
                {
                    _logger.Debug("Setting StartTime EPC: " + epc);

                    Stop_RoSpec(RoSpecOperation.All);
                    Delete_AccessSpec(AccessSpecOperation.All);
                    Add_AccessSpec_WriteStartTime(epc);
                    Enable_AccessSpec(AccessSpecOperation.WriteTagStartTime);
                    _errorCounter = 0;
                    _operationComplete = false;
                    Start_RoSpec(RoSpecOperation.WriteTagStartTime);

                    callback?.Invoke(true, ev);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(false, ev);
                }
            });
        }

        /// <summary>
        /// Writes one word holding the sample interval to user word 3 of the tag. This is the same
        /// word the inventory read reports as SensorSampleInterval, so the new value shows up in
        /// later inventory updates.
        /// </summary>
        internal void WriteSensorInterval(Action<bool, string> callback, string epc, ushort sensorSampleInterval)
        {
            Task.Factory.StartNew(() =>
            {
                string ev = "Write Tag Sensor Interval ";
                try
                {
                    _logger.Debug($"Setting Sensor Interval={sensorSampleInterval} of EPC: {epc}");

                    Stop_RoSpec(RoSpecOperation.All);
                    Delete_AccessSpec(AccessSpecOperation.All);
                    Add_AccessSpec_WriteSensorInterval(epc, sensorSampleInterval );
                    Enable_AccessSpec(AccessSpecOperation.WriteSensorInterval);
                    _errorCounter = 0;
                    _operationComplete = false;
                    Start_RoSpec(RoSpecOperation.WriteSensorInterval);

                    callback?.Invoke(true, ev);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(false, ev);
                }
            });
        }


        /// <summary>
        /// Thread-pool wrapper around Stop_RoSpec. The handlers call it with a null callback to end
        /// an operation without blocking the process thread on the reader round trip.
        /// </summary>
        internal void StopRoSpec(Action<bool, string> callback, RoSpecOperation opId = RoSpecOperation.All)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Stop_RoSpec(opId);
                }
                catch (TimeoutException)
                {
                    callback?.Invoke(false, "Stop RoSpec");
                    return;
                }
                callback?.Invoke(true, "Stop RoSpec");
            });
        }

        /// <summary>
        /// Empties the inventory cache, so the next report for any EPC creates a new wrapper with
        /// ReadCount reset by its constructor.
        /// </summary>
        internal void ClearTags()
        {
            _tagInfoDictionary.Clear();
        }
        #endregion

        #region private method
        /// <summary>
        /// Adds the five ROSpecs one at a time; each gets its own ID from RoSpecOperation and the
        /// trigger settings chosen in Add_RoSpec.
        /// </summary>
        private void CreateRoSpecs()
        {
            Add_RoSpec(RoSpecOperation.GetTagInventory);
            Add_RoSpec(RoSpecOperation.WriteTagFlags);
            Add_RoSpec(RoSpecOperation.ReadTagMemory);
            Add_RoSpec(RoSpecOperation.WriteTagStartTime);
            Add_RoSpec(RoSpecOperation.WriteSensorInterval);
        }

        /// <summary>
        /// Called by the client for each access report. It filters out empty reports and reports
        /// that arrive while a stop is in progress, then queues the rest and wakes the process
        /// thread, which keeps this callback short.
        /// </summary>
        private void HandleRoAccessReport(MSG_RO_ACCESS_REPORT msg)
        {
            _logger.Debug("RO Access Report Message Received");

            // Reports without tag data carry nothing the process thread could use, and it reads
            // TagReportData.Length unguarded.
            if (msg.TagReportData == null)
            {
                _logger.Debug("RO Access Report ignored. Tag report data is null.");
                return;
            }

            if (_stopping)
            {
                _logger.Debug("RO Access Report ignored. Stop in progress.");
                return;
            }

            _roMessageQueue.Enqueue(new StrongBox<MSG_RO_ACCESS_REPORT>(msg));
            _roMessagePending.Set();
        }
        
        /// <summary>
        /// Handles reports from the read ROSpec in two stages. AccessSpec 1100 picks a memory model
        /// from the EPC and loads the first block; if that model needs more words, an append read
        /// for the rest is started. AccessSpec 1101 loads the rest and ends the operation. Failed
        /// reads count toward READ_MAX.
        /// </summary>
        private void HandleReadTagMemoryRoSpecMessage(PARAM_TagReportData tagData)
        {
            string epc = string.Empty;
            // The EPC parameter is either the fixed 96-bit form or the variable-length form; both
            // are turned into a hex string that the type lookup and events use.
            if (tagData.EPCParameter.Count > 0)
                epc = tagData.EPCParameter[0] is PARAM_EPC_96 
                    ? ((PARAM_EPC_96)tagData.EPCParameter[0]).EPC.ToHexString()
                    : ((PARAM_EPCData) tagData.EPCParameter[0]).EPC.ToHexString();

            _logger.Info("Handling ReadTagMemory RoSpec message. EPC: {0}, RoSpecID: {1}, AccessSpecID: {2}", epc, tagData?.ROSpecID?.ROSpecID, tagData?.AccessSpecID?.AccessSpecID);
            // Only the first op result is examined, because the read AccessSpec carries a single
            // read command.
            if (tagData.AccessCommandOpSpecResult.Count > 0)
            {
                IParameter iparm = tagData.AccessCommandOpSpecResult[0];
                if (iparm is PARAM_C1G2ReadOpSpecResult)
                {
                    PARAM_C1G2ReadOpSpecResult read = (PARAM_C1G2ReadOpSpecResult)tagData.AccessCommandOpSpecResult[0];
                    _logger.Info($"HandleReadTagMemoryRoSpecMessage EPC:{epc} OpSpec:{read.OpSpecID} Status:{read.Result}");

                    if (read.Result == ENUM_C1G2ReadResultType.Success && read.Length > 0)
                    {
                        _logger.Debug("Memory Read data " + String.Join(" ", read.ReadData.data.Select(x => x.ToString("X4"))));
                        
                        //First read op complete. Start second operation to read Memory Data into a buffer
                        if (tagData?.AccessSpecID?.AccessSpecID == (uint)AccessSpecOperation.ReadTagMemory) //Changed due to Mfg RO removal. Was 1200
                        {
                            // The tag type is taken from the EPC of the answering tag, not from
                            // the type the caller passed to ReadTagMemory.
                            var tagType = TagInfoWrapper.GetTagTypeFromEPC(epc);

                            if (tagType != ProgramConstants.PrivevelTagType.UNKNOWN)
                            {
                                switch (tagType)
                                {
                                    case ProgramConstants.PrivevelTagType.PCT1837:
                                        _tagMemory = new PCT1837Memory();
                                        break;

                                    case ProgramConstants.PrivevelTagType.PCTOLD100:
                                        _tagMemory = new PCTOLD100Memory();
                                        break;
                                    case ProgramConstants.PrivevelTagType.PCT100:
                                        _tagMemory = new PCT100Memory();
                                        break;
                                    case ProgramConstants.PrivevelTagType.PCT200:
                                        _tagMemory = new PCT200Memory();
                                        break;
                                    case ProgramConstants.PrivevelTagType.PCT300:
                                        _tagMemory = new PCT300Memory();
                                        break;
                                    default:
                                        _logger.Error("Error Processing Tag Type and Memory");
                                        return;
                                }

                                // When InitializeData returns false, only a warning is logged; no
                                // event is raised and the counter is not increased, so the ROSpec
                                // keeps running and later reports are tried again.
                                if (_tagMemory.InitializeData(read.ReadData.data))
                                {
                                    // Example: if the model's WordCount were 100 and 80 words came
                                    // back, an append read starts at word 80 for 20 words, and a
                                    // progress event reports "Read 80 of 100 words".
                                    if (read.ReadData.data.Count < _tagMemory.WordCount)
                                    {
                                        ReadTagMemory(epc, tagType,read.ReadData.data.Count, _tagMemory.WordCount - read.ReadData.data.Count);

                                        // Raising this progress event sets _operationComplete.
                                        // Reports that arrive before the append task clears it
                                        // again are dropped by the process thread.
                                        SetTagMemoryReadEvent(null, $"Read {read.ReadData.data.Count} of {_tagMemory.WordCount} words", epc); //Changed due to Mfg RO Removal
                                    }
                                    else
                                    {
                                        // All words arrived in the first read, so the read ROSpec
                                        // is stopped and the full memory list is raised with
                                        // "Success".
                                        StopRoSpec(null, RoSpecOperation.ReadTagMemory);
                                        SetTagMemoryReadEvent(_tagMemory.TagMemoryList, "Success", epc);
                                    }
                                }
                                else
                                {
                                    _logger.Warn($"HandleReadTagMemoryRoSpecMessage tm.InitializeData() returned false. Data Word Count:{read.ReadData.data.Count}");
                                }
                            }
                            else
                            {
                                _logger.Info($"HandleReadTagMemoryRoSpecMessage read memory tag type unknown: {tagType}");
                            }
                        }
                        //This is the second op complete, so end
                        else if (tagData?.AccessSpecID?.AccessSpecID == (uint)AccessSpecOperation.ReadTagMemoryAppend) //Changed due to Mfg RO removal. Was 1201
                        {
                            // The append stage reuses _tagMemory from the first stage and passes
                            // it the remaining words.
                            if (_tagMemory.InitializeData(read.ReadData.data))
                            {
                                StopRoSpec(null, RoSpecOperation.ReadTagMemory);
                                SetTagMemoryReadEvent(_tagMemory.TagMemoryList, "Success", epc);
                            }
                            else
                            {
                                _logger.Warn($"HandleReadTagMemoryRoSpecMessage tm.InitializeData() returned false. Data Word Count:{read.ReadData.data.Count}");
                            }
                        }
                    }
                    else
                    {
                        // Counts only reads that carry a non-success result or no data. Reports
                        // without op results, or with an unexpected result type, do not count
                        // toward READ_MAX.
                        _errorCounter++;
                    }
                }
                else
                {
                    _logger.Error($"Unexpected AccessCommandOpSpecResult({iparm.GetType()}) in HandleReadTagMemoryRoSpecMessage");
                }
            }
            else
            {
                _logger.Warn("HandleReadTagMemoryRoSpecMessage contained no AccessCommandOpSpec Results.");
            }

            // Checked after every report. On the sixth failure the event gives "Max Tries" with a
            // null list and the read ROSpec is stopped.
            if (_errorCounter > READ_MAX)
            {
                SetTagMemoryReadEvent(null, "Max Tries", epc);
                _logger.Warn("Read count maximum reached. Stopping RoSpec");
                
                StopRoSpec(null, RoSpecOperation.ReadTagMemory);
            }
        }

        /// <summary>
        /// Handles reports from all three write ROSpecs. Any successful write result ends the
        /// operation by stopping every ROSpec and raising a success event. Failures count toward
        /// WRITE_MAX.
        /// </summary>
        private void HandleWriteTagMemoryRoSpecMessage(PARAM_TagReportData tagData)
        {
            string epc = string.Empty;
            if (tagData.EPCParameter.Count > 0)
                epc = tagData.EPCParameter[0] is PARAM_EPC_96 
                    ? ((PARAM_EPC_96)tagData.EPCParameter[0]).EPC.ToHexString() 
                    : ((PARAM_EPCData) tagData.EPCParameter[0]).EPC.ToHexString();
            
            _logger.Info("Handling WriteTagMemory RoSpec message. EPC: {0}, RoSpecID: {1}, AccessSpecID: {2}", epc, tagData?.ROSpecID?.ROSpecID, tagData?.AccessSpecID?.AccessSpecID);
            if (tagData.AccessCommandOpSpecResult.Count > 0)
            {
                // Every op result in the entry is checked, not just the first.
                for (var x = 0; x < tagData.AccessCommandOpSpecResult.Count; x++)
                {
                    IParameter iparm = tagData.AccessCommandOpSpecResult[x];
                    if (iparm is PARAM_C1G2WriteOpSpecResult)
                    {
                        PARAM_C1G2WriteOpSpecResult write = (PARAM_C1G2WriteOpSpecResult)tagData.AccessCommandOpSpecResult[x];
                        _logger.Info($"HandleWriteTagMemoryRoSpecMessage EPC:{epc} OpSpec:{write.OpSpecID} Status:{write.Result}");

                        // A result needs a success status and a nonzero word count to count as a
                        // successful write.
                        if (write.Result == ENUM_C1G2WriteResultType.Success && write.Length > 0)
                        {
                            _logger.Debug($"Memory Write success. {write.Length} words");
                            StopRoSpec(null, RoSpecOperation.All);
                            SetTagWriteEvent(epc, true, $"Memory write success");
                        }
                        else if (tagData?.AccessSpecID?.AccessSpecID == (uint)AccessSpecOperation.WriteTagFlags && write.Result == ENUM_C1G2WriteResultType.Nonspecific_Reader_Error)
                        {
                            //Not really an error, setting flags is treated as completed successfully.
                            _logger.Debug($"Memory Write error:{write.Result} ({write.Length} words)");
                            StopRoSpec(null, RoSpecOperation.All);
                            SetTagWriteEvent(epc, true, $"{write.Result}");
                        }
                        else
                        {
                            // Every other write result, including Nonspecific_Reader_Error on the
                            // start time and interval specs, counts as one failure.
                            _errorCounter++;
                        }
                    }
                    else
                    {
                        _logger.Error($"Unexpected AccessCommandOpSpecResult({iparm.GetType()}) in HandleWriteTagMemoryRoSpecMessage");
                    }
                }
            }
            else
            {
                _logger.Warn("HandleWriteTagMemoryRoSpecMessage contained no AccessCommandOpSpec Results.");
            }

            // On the sixth counted failure all ROSpecs are stopped and the write event reports
            // failure with "Max Attempts".
            if (_errorCounter > WRITE_MAX)
            {
                _logger.Warn($"Write count maximum reached. Stopping RoSpec({tagData?.ROSpecID?.ROSpecID})");

                StopRoSpec(null, RoSpecOperation.All);
                SetTagWriteEvent(epc, false, "Max Attempts");
            }
        }

        /// <summary>
        /// Turns one inventory tag entry into a TagInfoWrapper. Words 1 to 3 of the four user words
        /// read by the inventory AccessSpec become enabled sensors, flags and sample interval. The
        /// wrapper is merged with any earlier entry for the EPC, stored, and
        /// TagInventoryUpdateEvent is raised. Any exception is logged here so the process thread
        /// continues.
        /// </summary>
        private void HandleTagInventoryRoSpecMessage(PARAM_TagReportData tagData)
        {
            ProgramConstants.PrivevelTagType tagType = ProgramConstants.PrivevelTagType.UNKNOWN;
            ProgramConstants.TagSensors enabledSensors = ProgramConstants.TagSensors.NONE;
            ushort flags = 0;
            string epc = string.Empty;
            ushort sensorSampleInterval = 0;
 
            try
            {
                if (tagData.EPCParameter.Count > 0)
                    epc = tagData.EPCParameter[0] is PARAM_EPC_96 
                        ? ((PARAM_EPC_96)tagData.EPCParameter[0]).EPC.ToHexString()
                        : ((PARAM_EPCData)tagData.EPCParameter[0]).EPC.ToHexString();
                    
                // Without an EPC there is no dictionary key, so the entry is dropped before any
                // state changes.
                if (string.IsNullOrEmpty(epc))
                {
                    _logger.Warn("No EPC in Inventory message.");
                    return;
                }

                _logger.Info("Handling TagStats RoSpec message. EPC: {0}, RoSpecID: {1}, AccessSpecID: {2}", epc, tagData?.ROSpecID?.ROSpecID, tagData?.AccessSpecID?.AccessSpecID);

                // A tag seen without an op result is still recorded, with sensors, flags and
                // interval left at their defaults of NONE and 0.
                if (tagData.AccessCommandOpSpecResult.Count > 0)
                {
                    if (tagData.AccessCommandOpSpecResult[0] is PARAM_C1G2ReadOpSpecResult)
                    {
                        PARAM_C1G2ReadOpSpecResult read = (PARAM_C1G2ReadOpSpecResult) tagData.AccessCommandOpSpecResult[0];
                        _logger.Info($"AccessCommandOpSpecResult EPC:{epc} OpSpec:{read.OpSpecID} Status:{read.Result}");

                        // The indices below need at least four words of data;
                        // Add_AccessSpec_GetTagConfig requests exactly four, and word 0 is not
                        // used here.
                        if (read.Result == ENUM_C1G2ReadResultType.Success && read.Length > 0)
                        {
                            tagType = TagInfoWrapper.GetTagTypeFromEPC(epc);

                            switch (tagType)
                            {
                                case ProgramConstants.PrivevelTagType.PCTOLD100:
                                case ProgramConstants.PrivevelTagType.PCT100:
                                case ProgramConstants.PrivevelTagType.PCT200:
                                    // Word 2 is the same word SetFlags writes, and word 3 the same
                                    // word WriteSensorInterval writes, so inventory shows the
                                    // result of those writes.
                                    enabledSensors = (ProgramConstants.TagSensors)read.ReadData[1];
                                    flags = read.ReadData[2];
                                    sensorSampleInterval = read.ReadData[3];
                                    break;
                                default:
                                    _logger.Warn($"HandleTagStatsRoSpecMessage read memory tag type unknown: {tagType}");
                                    break;
                            }
                        }
                    }
                    else
                    {
                        _logger.Error($"Unexpected AccessCommandOpSpecResult({tagData.AccessCommandOpSpecResult[0].GetType()}) in HandleTagStatsRoSpecMessage");
                    }
                }
                else
                {
                    _logger.Warn("HandleTagStatsRoSpecMessage contained no AccessCommandOpSpec Results.");
                }

                TagInfoWrapper tiw;
                // An existing entry is copied into a new wrapper instead of changed in place, so
                // an object already handed to an event handler is not modified afterwards.
                if (_tagInfoDictionary.ContainsKey(epc))
                {
                    //Update existing epc
                    _logger.Debug("Updating existing dictionary entry EPC: " + epc);
                    tiw = new TagInfoWrapper(_tagInfoDictionary[epc]);
                    tiw.ReadCount++;
                    // Enabled sensors are filled in only when the stored entry has no type yet and
                    // this read found one; otherwise the first known value is kept.
                    if (tiw.TagType == ProgramConstants.PrivevelTagType.UNKNOWN && tagType != ProgramConstants.PrivevelTagType.UNKNOWN)
                    {
                        //Existing entry has no tag type yet. Update its enabled sensors
                        tiw.EnabledSensors = enabledSensors;
                    }
                    
                    if (tagType != ProgramConstants.PrivevelTagType.UNKNOWN)
                    {
                        //Copy flags & sample interval from latest read to existing tag wrapper (keeping all other settings the same)
                        tiw.Flags = flags;
                        tiw.SensorSampleInterval = sensorSampleInterval;
                    }

                }
                else
                {
                    //Add new epc
                    _logger.Debug("Adding new tag to dictionary EPC: " + epc);

                    //Create a new tag info wrapper with the latest data
                    tiw = new TagInfoWrapper(epc, enabledSensors, flags, sensorSampleInterval, "", 0);
                }

                // The indexer adds or replaces the entry, so the same line serves both the new and
                // the existing path.
                _tagInfoDictionary[epc] = tiw;
                SetTagInventoryUpdateEvent(tiw);
            }
            catch (Exception ex)
            {
                // Swallowing the exception keeps a malformed entry from ending the dispatch of the
                // rest of the report.
                _logger.Exception(ex, "Exception caught adding EPC: {0} to the list.", epc);
            }
        }

        /// <summary>
        /// Hands the wrapper to subscribers asynchronously, so handlers run off the process thread
        /// and must marshal to the UI thread themselves.
        /// </summary>
        private void SetTagInventoryUpdateEvent(TagInfoWrapper tagInfo)
        {
            TagInventoryUpdateEvent?.BeginInvoke(this, new TagInfoEventArgs(tagInfo), null, null);
        }

        /// <summary>
        /// Marks the operation complete and clears the failure count before notifying. Any later
        /// read reports are therefore ignored until ReadTagMemory starts a new read. A null list
        /// means progress or failure, with the reason in result.
        /// </summary>
        private void SetTagMemoryReadEvent(List<TagMemoryWrapper> tagMemory, string result, string epc)
        {
            _operationComplete = true;
            _errorCounter = 0;
            TagMemoryReadEvent?.BeginInvoke(this, new TagMemoryEventArgs(tagMemory, result, epc), null, null);
        }

        /// <summary>
        /// Like SetTagMemoryReadEvent but for writes. It sets _operationComplete, so further
        /// reports from the write ROSpecs are ignored until the next write starts.
        /// </summary>
        private void SetTagWriteEvent(string epc, bool success, string error)
        {
            _operationComplete = true;
            _errorCounter = 0;
            TagMemoryWriteEvent?.BeginInvoke(this, new TagWriteEventArgs(epc, success, error), null, null);
        }

        // Access spec commands
        private void Add_AccessSpec_GetTagConfig()
        {
            // Builds the inventory AccessSpec. For every tag whose EPC matches the pattern, it
            // reads four words of user memory from word 0. It is bound to the inventory ROSpec and
            // created disabled, so ReadTags must enable it.
            _logger.Debug("Creating AccessSpec_GetTagConfig()");

            MSG_ADD_ACCESSSPEC addAccMsg = new MSG_ADD_ACCESSSPEC();

            addAccMsg.AccessSpec = new PARAM_AccessSpec();
            addAccMsg.AccessSpec.AccessSpecID = (uint)AccessSpecOperation.GetTagInventory;
            addAccMsg.AccessSpec.AntennaID = 1;
            addAccMsg.AccessSpec.ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;
            addAccMsg.AccessSpec.CurrentState = ENUM_AccessSpecState.Disabled;
            addAccMsg.AccessSpec.ROSpecID = (uint)RoSpecOperation.GetTagInventory;

            addAccMsg.AccessSpec.AccessSpecStopTrigger = new PARAM_AccessSpecStopTrigger();
            // A null stop trigger keeps the spec active for every matching tag for as long as the
            // inventory ROSpec runs.
            addAccMsg.AccessSpec.AccessSpecStopTrigger.AccessSpecStopTrigger = ENUM_AccessSpecStopTriggerType.Null;
            addAccMsg.AccessSpec.AccessSpecStopTrigger.OperationCountValue = 0;

            addAccMsg.AccessSpec.AccessCommand = new PARAM_AccessCommand();
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec = new UNION_AirProtocolTagSpec();

            PARAM_C1G2TagSpec tagSpec = new PARAM_C1G2TagSpec();
            tagSpec.C1G2TargetTag = new PARAM_C1G2TargetTag[1];
            tagSpec.C1G2TargetTag[0] = new PARAM_C1G2TargetTag();
            tagSpec.C1G2TargetTag[0].MB = new TwoBits(1);//EPC Memory
            tagSpec.C1G2TargetTag[0].Pointer = 32;      //Bit pointer into EPC memory (skip CRC and PC fields)
            tagSpec.C1G2TargetTag[0].TagData = LLRPBitArray.FromHexString("504F57455243415354");  //Look for tags that contain PRIVEVEL in their EPCs
            // Data and mask are each 18 hex digits, so 72 bits starting at bit 32 of EPC memory
            // are compared.
            tagSpec.C1G2TargetTag[0].TagMask = LLRPBitArray.FromHexString("FFFFFFFFFFFFFFFFFF");  //Bitmask that indicates which bits of TagData to compare
            tagSpec.C1G2TargetTag[0].Match = true;
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec.Add(tagSpec);

            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec = new UNION_AccessCommandOpSpec();
            PARAM_C1G2Read readCmd = new PARAM_C1G2Read();
            readCmd.OpSpecID = (ushort)OperationSpecId.GetTagInventory;
            readCmd.MB = new TwoBits(3);        //User Memory
            readCmd.WordPointer = 0;            //Start word address (start of user memory)
            readCmd.WordCount = 4;  //NOTE: 4 words returns the Mfg RO field, 8 returns Mfg RO plus Custom Memory.
             
            readCmd.AccessPassword = 0;
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec.Add(readCmd);
            
            Add_AccessSpec(addAccMsg);
        }

        /// <summary>
        /// Builds the flag write for the tag with this EPC, bound to the WriteTagFlags ROSpec. It
        /// is created disabled; SetFlags enables it. flagBits must be the hex text of the word or
        /// words to write starting at user word 2.
        /// </summary>
        private void Add_AccessSpec_WriteFlags(string epc, ProgramConstants.PrivevelTagType tagType, ProgramConstants.WriteFlagActions flagAction, string flagBits)
        {
            _logger.Debug($"Creating AccessSpec_WriteFlags({flagAction}) message for EPC: {epc}");

            MSG_ADD_ACCESSSPEC addAccMsg = new MSG_ADD_ACCESSSPEC();

            addAccMsg.AccessSpec = new PARAM_AccessSpec();
            addAccMsg.AccessSpec.AccessSpecID = (uint)AccessSpecOperation.WriteTagFlags;
            addAccMsg.AccessSpec.AntennaID = 1;
            addAccMsg.AccessSpec.ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;
            addAccMsg.AccessSpec.CurrentState = ENUM_AccessSpecState.Disabled;
            addAccMsg.AccessSpec.ROSpecID = (uint)RoSpecOperation.WriteTagFlags;

            addAccMsg.AccessSpec.AccessSpecStopTrigger = new PARAM_AccessSpecStopTrigger();
            addAccMsg.AccessSpec.AccessSpecStopTrigger.AccessSpecStopTrigger = ENUM_AccessSpecStopTriggerType.Operation_Count;
            // The reader retires the spec after WRITE_MAX + 1 operations, whatever their result, so
            // the failure that ends the write in the handler still arrives.
            addAccMsg.AccessSpec.AccessSpecStopTrigger.OperationCountValue = WRITE_MAX + 1;

            addAccMsg.AccessSpec.AccessCommand = new PARAM_AccessCommand();
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec = new UNION_AirProtocolTagSpec();
          
            PARAM_C1G2TagSpec tagSpec = new PARAM_C1G2TagSpec();
            tagSpec.C1G2TargetTag = new PARAM_C1G2TargetTag[1];
            tagSpec.C1G2TargetTag[0] = new PARAM_C1G2TargetTag();
            tagSpec.C1G2TargetTag[0].MB = new TwoBits(1);//EPC Memory
            tagSpec.C1G2TargetTag[0].Pointer = 32;      //Bit pointer into EPC memory (skip CRC and PC fields)
            // The 24-digit mask compares 96 bits from bit 32, so epc must be the 24-digit hex of a
            // 96-bit EPC for the match to select exactly that tag.
            tagSpec.C1G2TargetTag[0].TagData = LLRPBitArray.FromHexString(epc);
            tagSpec.C1G2TargetTag[0].TagMask = LLRPBitArray.FromHexString("FFFFFFFFFFFFFFFFFFFFFFFF");
            tagSpec.C1G2TargetTag[0].Match = true;
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec.Add(tagSpec);
            
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec = new UNION_AccessCommandOpSpec();   

            PARAM_C1G2Write writeCmd = new PARAM_C1G2Write();
            writeCmd.OpSpecID = (ushort)OperationSpecId.WriteTagFlags;  //can be 0 - 65535 
            writeCmd.MB = new TwoBits(3); //bank 
            
            // Word 2 of user memory, the same word the inventory read reports as the flags.
            writeCmd.WordPointer = 2;

            // Character string representation of 16 bits of flag bits written to word 2 of user memory
            writeCmd.WriteData = UInt16Array.FromHexString(flagBits);
            writeCmd.AccessPassword = 0;
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec.Add(writeCmd);
            Add_AccessSpec(addAccMsg);
        }

        /// <summary>
        /// Builds a write of the current UTC time, in seconds since the Unix epoch, to user words 5
        /// and 6 of the tag with this EPC, bound to the WriteTagStartTime ROSpec with the same
        /// operation-count stop trigger.
        /// </summary>
        private void Add_AccessSpec_WriteStartTime(string epc)
        {
            _logger.Debug("Creating AccessSpec_WriteStartTime() message for EPC: " + epc);

            // X8 pads to eight hex digits, two words; for example 305419896 becomes "12345678",
            // written as 0x1234 to word 5 and 0x5678 to word 6.
            string startTimeSecs = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString("X8");

            MSG_ADD_ACCESSSPEC addAccMsg = new MSG_ADD_ACCESSSPEC();

            addAccMsg.AccessSpec = new PARAM_AccessSpec();
            addAccMsg.AccessSpec.AccessSpecID = (uint)AccessSpecOperation.WriteTagStartTime;
            addAccMsg.AccessSpec.AntennaID = 1;
            addAccMsg.AccessSpec.ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;
            addAccMsg.AccessSpec.CurrentState = ENUM_AccessSpecState.Disabled;
            addAccMsg.AccessSpec.ROSpecID = (uint)RoSpecOperation.WriteTagStartTime;

            addAccMsg.AccessSpec.AccessSpecStopTrigger = new PARAM_AccessSpecStopTrigger();
            addAccMsg.AccessSpec.AccessSpecStopTrigger.AccessSpecStopTrigger = ENUM_AccessSpecStopTriggerType.Operation_Count;
            addAccMsg.AccessSpec.AccessSpecStopTrigger.OperationCountValue = WRITE_MAX + 1;

            addAccMsg.AccessSpec.AccessCommand = new PARAM_AccessCommand();
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec = new UNION_AirProtocolTagSpec();
            PARAM_C1G2TagSpec tagSpec = new PARAM_C1G2TagSpec();
            tagSpec.C1G2TargetTag = new PARAM_C1G2TargetTag[1];
            tagSpec.C1G2TargetTag[0] = new PARAM_C1G2TargetTag();
            tagSpec.C1G2TargetTag[0].MB = new TwoBits(1);//EPC Memory
            tagSpec.C1G2TargetTag[0].Pointer = 32;      //Bit pointer into EPC memory (skip CRC and PC fields)
            tagSpec.C1G2TargetTag[0].TagData = LLRPBitArray.FromHexString(epc);
            tagSpec.C1G2TargetTag[0].TagMask = LLRPBitArray.FromHexString("FFFFFFFFFFFFFFFFFFFFFFFF");
            tagSpec.C1G2TargetTag[0].Match = true;

            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec.Add(tagSpec);
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec = new UNION_AccessCommandOpSpec();
            PARAM_C1G2Write writeCmd = new PARAM_C1G2Write();
            writeCmd.OpSpecID = (ushort)OperationSpecId.WriteTagStartTime;  //can be 0 - 65535 
            writeCmd.MB = new TwoBits(3);   
            writeCmd.WordPointer = 5;
            writeCmd.WriteData = UInt16Array.FromHexString(startTimeSecs);
            writeCmd.AccessPassword = 0;
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec.Add(writeCmd);
            Add_AccessSpec(addAccMsg);
        }

        /// <summary>
        /// Builds a one-word write of the sample interval to user word 3 of the tag with this EPC,
        /// bound to the WriteSensorInterval ROSpec with the same operation-count stop trigger.
        /// </summary>
        private void Add_AccessSpec_WriteSensorInterval(string epc, ushort sensorSampleInterval)
        {
            _logger.Debug("Creating AccessSpec_WriteSensorInterval() message for EPC: " + epc);

            MSG_ADD_ACCESSSPEC addAccMsg = new MSG_ADD_ACCESSSPEC();

            addAccMsg.AccessSpec = new PARAM_AccessSpec();
            addAccMsg.AccessSpec.AccessSpecID = (uint)AccessSpecOperation.WriteSensorInterval;
            addAccMsg.AccessSpec.AntennaID = 1;
            addAccMsg.AccessSpec.ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;
            addAccMsg.AccessSpec.CurrentState = ENUM_AccessSpecState.Disabled;
            addAccMsg.AccessSpec.ROSpecID = (uint)RoSpecOperation.WriteSensorInterval;

            addAccMsg.AccessSpec.AccessSpecStopTrigger = new PARAM_AccessSpecStopTrigger();
            addAccMsg.AccessSpec.AccessSpecStopTrigger.AccessSpecStopTrigger = ENUM_AccessSpecStopTriggerType.Operation_Count;
            addAccMsg.AccessSpec.AccessSpecStopTrigger.OperationCountValue = WRITE_MAX + 1;

            addAccMsg.AccessSpec.AccessCommand = new PARAM_AccessCommand();
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec = new UNION_AirProtocolTagSpec();

            PARAM_C1G2TagSpec tagSpec = new PARAM_C1G2TagSpec();
            tagSpec.C1G2TargetTag = new PARAM_C1G2TargetTag[1];
            tagSpec.C1G2TargetTag[0] = new PARAM_C1G2TargetTag();
            tagSpec.C1G2TargetTag[0].MB = new TwoBits(1);//EPC Memory
            tagSpec.C1G2TargetTag[0].Pointer = 32;      //Bit pointer into EPC memory (skip CRC and PC fields)
            tagSpec.C1G2TargetTag[0].TagData = LLRPBitArray.FromHexString(epc);
            tagSpec.C1G2TargetTag[0].TagMask = LLRPBitArray.FromHexString("FFFFFFFFFFFFFFFFFFFFFFFF");
            tagSpec.C1G2TargetTag[0].Match = true;

            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec.Add(tagSpec);
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec = new UNION_AccessCommandOpSpec();
            PARAM_C1G2Write writeCmd = new PARAM_C1G2Write();
            writeCmd.OpSpecID = (ushort)OperationSpecId.WriteSensorInterval;  //can be 0 - 65535 
            writeCmd.MB = new TwoBits(3);  
            writeCmd.WordPointer = 3;
            // X4 gives exactly one word; for example 60 becomes "003C", so the whole ushort range
            // fits in the single word at word 3.
            writeCmd.WriteData = UInt16Array.FromHexString(sensorSampleInterval.ToString("X4"));
            writeCmd.AccessPassword = 0;
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec.Add(writeCmd);
            Add_AccessSpec(addAccMsg);
        }


        /// <summary>
        /// Builds the user-memory read for one tag. Both read stages are bound to the ReadTagMemory
        /// ROSpec, and the AccessSpec ID tells the read handler which stage answered.
        /// </summary>
        private void Add_AccessSpec_ReadMemory(string epc, ProgramConstants.PrivevelTagType tagType, int startWord, int wordCount)
        {
            _logger.Debug($"Creating AccessSpec_ReadMemory({tagType}) message to EPC: {epc}");

            MSG_ADD_ACCESSSPEC addAccMsg = new MSG_ADD_ACCESSSPEC();

            addAccMsg.AccessSpec = new PARAM_AccessSpec();
            // A positive startWord marks the append stage (1101); 0 or below gives the first stage
            // (1100), which the handler uses to choose a memory model.
            addAccMsg.AccessSpec.AccessSpecID = (uint)(startWord > 0 ? AccessSpecOperation.ReadTagMemoryAppend : AccessSpecOperation.ReadTagMemory);
            addAccMsg.AccessSpec.AntennaID = 1;
            addAccMsg.AccessSpec.ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;
            addAccMsg.AccessSpec.CurrentState = ENUM_AccessSpecState.Disabled;
            addAccMsg.AccessSpec.ROSpecID = (uint)RoSpecOperation.ReadTagMemory;

            addAccMsg.AccessSpec.AccessSpecStopTrigger = new PARAM_AccessSpecStopTrigger();
            // No stop trigger: the read repeats for each matching sighting until the handler stops
            // the ROSpec, which gives the retries counted against READ_MAX.
            addAccMsg.AccessSpec.AccessSpecStopTrigger.AccessSpecStopTrigger = ENUM_AccessSpecStopTriggerType.Null;
            addAccMsg.AccessSpec.AccessSpecStopTrigger.OperationCountValue = 0;

            addAccMsg.AccessSpec.AccessCommand = new PARAM_AccessCommand();
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec = new UNION_AirProtocolTagSpec();
            PARAM_C1G2TagSpec tagSpec = new PARAM_C1G2TagSpec();
            tagSpec.C1G2TargetTag = new PARAM_C1G2TargetTag[1];
            tagSpec.C1G2TargetTag[0] = new PARAM_C1G2TargetTag();
            tagSpec.C1G2TargetTag[0].MB = new TwoBits(1);//EPC Memory
            tagSpec.C1G2TargetTag[0].Pointer = 32;      //Bit pointer into EPC memory (skip CRC and PC fields)
            tagSpec.C1G2TargetTag[0].TagData = LLRPBitArray.FromHexString(epc);
            tagSpec.C1G2TargetTag[0].TagMask = LLRPBitArray.FromHexString("FFFFFFFFFFFFFFFFFFFFFFFF");
            tagSpec.C1G2TargetTag[0].Match = true;
            addAccMsg.AccessSpec.AccessCommand.AirProtocolTagSpec.Add(tagSpec);

            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec = new UNION_AccessCommandOpSpec();
            PARAM_C1G2Read readCmd = new PARAM_C1G2Read();
            readCmd.OpSpecID = (ushort)OperationSpecId.ReadTagMemory;
            readCmd.MB = new TwoBits(3);
            // The ints are cast to ushort, so startWord and wordCount must be between 0 and 65535.
            readCmd.WordPointer = (ushort)startWord;
            readCmd.WordCount = (ushort)wordCount;
            readCmd.AccessPassword = 0;
            addAccMsg.AccessSpec.AccessCommand.AccessCommandOpSpec.Add(readCmd);

            Add_AccessSpec(addAccMsg);
        }

        
        /// <summary>
        /// All AccessSpec builders send through here. A reply with neither a response nor an error
        /// message makes LogResponse throw TimeoutException, which the public task methods turn
        /// into a failed callback.
        /// </summary>
        private void Add_AccessSpec(MSG_ADD_ACCESSSPEC msg)
        {
            _logger.Info($"Sending Add_AccessSpec(RoSpecID: {msg.AccessSpec.ROSpecID}, AccessSpecID {msg.AccessSpec.AccessSpecID}) message.");

            MSG_ADD_ACCESSSPEC_RESPONSE response = _reader.ADD_ACCESSSPEC(msg, out _msgErr, _readerTimeout);
            LogResponse($"Add_AccessSpec(RoSpecID: {msg.AccessSpec.ROSpecID}, AccessSpecID {msg.AccessSpec.AccessSpecID})", response);
        }

        /// <summary>
        /// The default All sends ID 0, which LLRP treats as every AccessSpec on the reader.
        /// </summary>
        private void Delete_AccessSpec(AccessSpecOperation opId = AccessSpecOperation.All)
        {
            MSG_DELETE_ACCESSSPEC delAccSpecMsg = new MSG_DELETE_ACCESSSPEC();

            _logger.Info($"Sending Delete_AccessSpec({opId}) message.");

            delAccSpecMsg.AccessSpecID = (uint)opId;
            MSG_DELETE_ACCESSSPEC_RESPONSE response = _reader.DELETE_ACCESSSPEC(delAccSpecMsg, out _msgErr, _readerTimeout);
            LogResponse($"Delete_AccessSpec({opId})", response);
        }

        /// <summary>
        /// The default sends ID 0, which enables every AccessSpec; the callers pass the single ID
        /// they just added.
        /// </summary>
        private void Enable_AccessSpec(AccessSpecOperation opId = AccessSpecOperation.All)
        {
            MSG_ENABLE_ACCESSSPEC enableAccSpec = new MSG_ENABLE_ACCESSSPEC();

            _logger.Info($"Sending Enable_AccessSpec({opId}) message.");

            enableAccSpec.AccessSpecID = (uint)opId;
            MSG_ENABLE_ACCESSSPEC_RESPONSE response = _reader.ENABLE_ACCESSSPEC(enableAccSpec, out _msgErr, _readerTimeout);
            LogResponse("Enable_AccessSpec", response);
        }

        /// <summary>
        /// Sends a disable for one AccessSpec ID, or all with 0, and logs the reply; a timeout
        /// throws from LogResponse.
        /// </summary>
        private void Disable_AccessSpec(AccessSpecOperation opId)
        {
            MSG_DISABLE_ACCESSSPEC disableAccSpec = new MSG_DISABLE_ACCESSSPEC();

            _logger.Info($"Sending Disable_AccessSpec({opId}) message.");

            disableAccSpec.AccessSpecID = (uint)opId;
            MSG_DISABLE_ACCESSSPEC_RESPONSE response = _reader.DISABLE_ACCESSSPEC(disableAccSpec, out _msgErr, _readerTimeout);
            LogResponse($"Disable_AccessSpec({opId})", response);
        }
        
        /// <summary>
        /// Requests the reader's AccessSpec list. The reply is only written to the debug log, not
        /// returned.
        /// </summary>
        private void Get_AccessSpec()
        {
            MSG_GET_ACCESSSPECS getAccSpec = new MSG_GET_ACCESSSPECS();

            _logger.Info("Sending Get_AccessSpec message.");

            MSG_GET_ACCESSSPECS_RESPONSE response = _reader.GET_ACCESSSPECS(getAccSpec, out _msgErr, _readerTimeout);
            LogResponse("Get_AccessSpec", response);
        }


        // RoSpec commands
        private void Add_RoSpec(RoSpecOperation opId)
        {
            // Builds one ROSpec for antenna 1 on the Gen2 protocol, with null start and stop
            // triggers so that it runs only between START_ROSPEC and STOP_ROSPEC. The report
            // settings return a report after each tag, carrying the IDs the process thread and
            // handlers branch on.
            _logger.Debug($"Creating Add_RoSpec({opId}) message");

            MSG_ADD_ROSPEC addRoSpecMsg = new MSG_ADD_ROSPEC();
            addRoSpecMsg.ROSpec = new PARAM_ROSpec();
            addRoSpecMsg.ROSpec.ROSpecID = (uint)opId;
            addRoSpecMsg.ROSpec.Priority = 0;	// Only support 0 priority
            addRoSpecMsg.ROSpec.CurrentState = ENUM_ROSpecState.Disabled;

            addRoSpecMsg.ROSpec.ROBoundarySpec = new PARAM_ROBoundarySpec();
            addRoSpecMsg.ROSpec.ROBoundarySpec.ROSpecStartTrigger = new PARAM_ROSpecStartTrigger();
            addRoSpecMsg.ROSpec.ROBoundarySpec.ROSpecStartTrigger.ROSpecStartTriggerType = ENUM_ROSpecStartTriggerType.Null;  //a null start trigger in this case
            addRoSpecMsg.ROSpec.ROBoundarySpec.ROSpecStopTrigger = new PARAM_ROSpecStopTrigger();
            addRoSpecMsg.ROSpec.ROBoundarySpec.ROSpecStopTrigger.ROSpecStopTriggerType = ENUM_ROSpecStopTriggerType.Null;  //a null stop trigger in this case
            addRoSpecMsg.ROSpec.ROBoundarySpec.ROSpecStopTrigger.DurationTriggerValue = 0;  //duration is ignored since stop trigger null is specified

            addRoSpecMsg.ROSpec.SpecParameter = new UNION_SpecParameter();
            PARAM_AISpec aiSpec = new PARAM_AISpec();
            aiSpec.AISpecStopTrigger = new PARAM_AISpecStopTrigger();
            // The inventory ROSpec's AISpec runs without end. The other ROSpecs use an AISpec that
            // ends after the 1000 ms duration below.
            aiSpec.AISpecStopTrigger.AISpecStopTriggerType = opId == RoSpecOperation.GetTagInventory ? ENUM_AISpecStopTriggerType.Null : ENUM_AISpecStopTriggerType.Duration;  //a null stop trigger if getting inventory, else a duration trigger

           //duration is ignored on GetTagInventory switch
            aiSpec.AISpecStopTrigger.DurationTrigger = 1000;

            aiSpec.AntennaIDs = new UInt16Array();
            aiSpec.AntennaIDs.Add(1);
            aiSpec.InventoryParameterSpec = new PARAM_InventoryParameterSpec[1];
            aiSpec.InventoryParameterSpec[0] = new PARAM_InventoryParameterSpec();
            // Adding 1000 keeps the IDs apart from the ROSpec IDs; for example GetTagInventory 123
            // becomes 1123. All current values fit in a ushort.
            aiSpec.InventoryParameterSpec[0].InventoryParameterSpecID = (ushort)((uint)opId + 1000); //any unique id will work, doesn't need to match ROSpecID
            aiSpec.InventoryParameterSpec[0].ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;
            addRoSpecMsg.ROSpec.SpecParameter.Add(aiSpec);

            // limits the amount of information that the reader sends when a tag is seen
            addRoSpecMsg.ROSpec.ROReportSpec = new PARAM_ROReportSpec();
            // With N = 1 a report is sent for each tag seen, so results reach the handlers without
            // waiting for the AISpec to end.
            addRoSpecMsg.ROSpec.ROReportSpec.ROReportTrigger = ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_AISpec;
            addRoSpecMsg.ROSpec.ROReportSpec.N = 1;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector = new PARAM_TagReportContentSelector();
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableAccessSpecID = true;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableAntennaID = false;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableChannelIndex = false;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableFirstSeenTimestamp = false;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableInventoryParameterSpecID = true;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableLastSeenTimestamp = false;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnablePeakRSSI = false;
            // ROSpecID and AccessSpecID must stay enabled: the process thread switches on the
            // first, and the read and write handlers tell stages apart by the second.
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableROSpecID = true;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableSpecIndex = false;
            addRoSpecMsg.ROSpec.ROReportSpec.TagReportContentSelector.EnableTagSeenCount = true;

            _logger.Info("Sending Add_RoSpec message");

            MSG_ADD_ROSPEC_RESPONSE response = _reader.ADD_ROSPEC(addRoSpecMsg, out _msgErr, _readerTimeout);
            LogResponse("Add_RoSpec", response);
        }

        /// <summary>
        /// Removes every ROSpec so that SetupRoSpecs can add its five IDs without clashing with
        /// ones left from an earlier session.
        /// </summary>
        private void Delete_AllRoSpecs()
        {
            MSG_DELETE_ROSPEC deleteRoSpecMsg = new MSG_DELETE_ROSPEC();
            deleteRoSpecMsg.ROSpecID = 0;    	//always zero 

            _logger.Info("Sending Delete_RoSpec message.");

            MSG_DELETE_ROSPEC_RESPONSE response = _reader.DELETE_ROSPEC(deleteRoSpecMsg, out _msgErr, _readerTimeout);
            LogResponse("Delete_RoSpec", response);
        }

        /// <summary>
        /// Clears _stopping first so reports from the new run are queued again. It then sends
        /// START_ROSPEC for the given ID, or for every non-zero RoSpecOperation when called with
        /// All.
        /// </summary>
        private void Start_RoSpec(RoSpecOperation opId = RoSpecOperation.All)
        {
            MSG_START_ROSPEC startRoSpec = new MSG_START_ROSPEC();
            MSG_START_ROSPEC_RESPONSE response = new MSG_START_ROSPEC_RESPONSE();
            bool doAll = opId == RoSpecOperation.All;

            _stopping = false;
            // Enum.GetValues returns the values in ascending order, so All starts 123, 456, 789,
            // 852 and 963 in that order, one request each.
            foreach (RoSpecOperation operation in Enum.GetValues(typeof(RoSpecOperation)))
            {
                if (operation != RoSpecOperation.All && (doAll || operation == opId))
                {
                    startRoSpec.ROSpecID = (uint)operation;

                    _logger.Info($"Sending Start_RoSpec({operation}) message");

                    response = _reader.START_ROSPEC(startRoSpec, out _msgErr, _readerTimeout);
                    if (response != null && response.LLRPStatus != null)
                    {
                        _logger.Error("LLRP Internal: " + response.LLRPStatus);
                    }
                    LogResponse($"Start_RoSpec({operation})", response);
                }
            }
        }

        /// <summary>
        /// Sets _stopping before any STOP_ROSPEC goes out, so reports that arrive during the stop
        /// are dropped by HandleRoAccessReport. The flag stays set until the next Start_RoSpec.
        /// </summary>
        private void Stop_RoSpec(RoSpecOperation opId = RoSpecOperation.All)
        {
            MSG_STOP_ROSPEC stopRoSpec = new MSG_STOP_ROSPEC();
            MSG_STOP_ROSPEC_RESPONSE response = new MSG_STOP_ROSPEC_RESPONSE();
            bool doAll = opId == RoSpecOperation.All;

            _stopping = true;
            foreach (RoSpecOperation operation in Enum.GetValues(typeof(RoSpecOperation)))
            {
                if (operation != RoSpecOperation.All && (doAll || opId == operation))
                {
                    stopRoSpec.ROSpecID = (uint)operation;
                    _logger.Info($"Sending Stop_RoSpec({operation}) message.");

                    response = _reader.STOP_ROSPEC(stopRoSpec, out _msgErr, _readerTimeout);
                    if (response != null && response.LLRPStatus != null)
                    {
                        _logger.Error("LLRP Internal: " + response.LLRPStatus);
                    }
                    LogResponse($"Stop_RoSpec({operation})", response);
                }
            }
        }

        /// <summary>
        /// Called with All from SetupRoSpecs, which sends ID 0 to enable every ROSpec at once.
        /// </summary>
        private void Enable_RoSpec(RoSpecOperation opId)
        {
            MSG_ENABLE_ROSPEC enableRoSpec = new MSG_ENABLE_ROSPEC();

            enableRoSpec.ROSpecID = (uint)opId;
            _logger.Info($"Sending Enable_RoSpec({opId}) message.");

            MSG_ENABLE_ROSPEC_RESPONSE response = _reader.ENABLE_ROSPEC(enableRoSpec, out _msgErr, _readerTimeout);
            LogResponse("Enable_RoSpec", response);
        }

        /// <summary>
        /// Requests the reader's ROSpec list. The reply is only written to the debug log.
        /// </summary>
        private void Get_RoSpecs()
        {
            MSG_GET_ROSPECS getRoSpecs = new MSG_GET_ROSPECS();

            _logger.Info("Sending Get_RoSpecs message");

            MSG_GET_ROSPECS_RESPONSE response = _reader.GET_ROSPECS(getRoSpecs, out _msgErr, _readerTimeout);
            LogResponse("Get_RoSpecs", response);
        }

        // Reader commands
        private void Set_Reader_Config(ReaderSettings settings)
        {
            // Sends one SET_READER_CONFIG that applies the caller's Gen2 mode, session,
            // population, transit time, optional EPC mask filter and power index. It also turns on
            // five event notification types and sets a per-tag report default that includes every
            // content field.
            _logger.Debug("Creating Set_Reader_Config message");

            MSG_SET_READER_CONFIG setReaderConfig = new MSG_SET_READER_CONFIG();
            setReaderConfig.ResetToFactoryDefault = false;

            setReaderConfig.AccessReportSpec = new PARAM_AccessReportSpec();
            // Access results are reported once the AccessSpec ends, as well as inside the per-tag
            // RO reports.
            setReaderConfig.AccessReportSpec.AccessReportTrigger = ENUM_AccessReportTriggerType.End_Of_AccessSpec;

            setReaderConfig.AntennaConfiguration = new PARAM_AntennaConfiguration[1];
            setReaderConfig.AntennaConfiguration[0] = new PARAM_AntennaConfiguration();
            setReaderConfig.AntennaConfiguration[0].AirProtocolInventoryCommandSettings = new UNION_AirProtocolInventoryCommandSettings();

            // GEN 2 inventory settings
            PARAM_C1G2InventoryCommand invConfig = new PARAM_C1G2InventoryCommand();
            invConfig.C1G2RFControl = new PARAM_C1G2RFControl();
            invConfig.C1G2RFControl.ModeIndex = (ushort)settings.ModeIndex;
            invConfig.C1G2RFControl.Tari = 0;
            invConfig.C1G2SingulationControl = new PARAM_C1G2SingulationControl();
            // Session goes into two bits, so only 0 to 3 can be expressed.
            invConfig.C1G2SingulationControl.Session = new TwoBits((ushort)settings.Session);
            invConfig.C1G2SingulationControl.TagPopulation = (ushort)settings.TagPopEst;
            invConfig.C1G2SingulationControl.TagTransitTime = (ushort)settings.TagTransitTime;
            invConfig.TagInventoryStateAware = false;

            //This is where the tag filters are set up, filtering on a mask in EPC memory.
            if (settings.EnableFilter)
            {
                invConfig.C1G2Filter = new PARAM_C1G2Filter[1];
                invConfig.C1G2Filter[0] = new PARAM_C1G2Filter();
                invConfig.C1G2Filter[0].C1G2TagInventoryMask = new PARAM_C1G2TagInventoryMask();
                invConfig.C1G2Filter[0].C1G2TagInventoryMask.MB = new TwoBits(1);
                invConfig.C1G2Filter[0].C1G2TagInventoryMask.Pointer = 32;
                // Mask is hex applied from bit 32 of EPC memory, the same offset the AccessSpec
                // target filters use.
                invConfig.C1G2Filter[0].C1G2TagInventoryMask.TagMask = LLRPBitArray.FromHexString(settings.Mask);
            }

            setReaderConfig.AntennaConfiguration[0].AirProtocolInventoryCommandSettings.Add(invConfig);

            // Transmitter settings
            setReaderConfig.AntennaConfiguration[0].RFTransmitter = new PARAM_RFTransmitter();
            setReaderConfig.AntennaConfiguration[0].RFTransmitter.ChannelIndex = 1;
            setReaderConfig.AntennaConfiguration[0].RFTransmitter.HopTableID = 1;
            // This is an index into the reader's power table, not a power level; valid indexes
            // come from the capabilities reply.
            setReaderConfig.AntennaConfiguration[0].RFTransmitter.TransmitPower = (ushort)settings.TxPowerIndex;

            setReaderConfig.EventsAndReports = new PARAM_EventsAndReports();
            setReaderConfig.EventsAndReports.HoldEventsAndReportsUponReconnect = false;
            setReaderConfig.KeepaliveSpec = new PARAM_KeepaliveSpec();
            // A null keepalive trigger means the reader sends no keepalive messages.
            setReaderConfig.KeepaliveSpec.KeepaliveTriggerType = ENUM_KeepaliveTriggerType.Null;
            setReaderConfig.KeepaliveSpec.PeriodicTriggerValue = 0;

            // Enable common notification types
            setReaderConfig.ReaderEventNotificationSpec = new PARAM_ReaderEventNotificationSpec();
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState = new PARAM_EventNotificationState[5];
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[0] = new PARAM_EventNotificationState();
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[0].EventType = ENUM_NotificationEventType.AISpec_Event;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[0].NotificationState = true;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[1] = new PARAM_EventNotificationState();
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[1].EventType = ENUM_NotificationEventType.Antenna_Event;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[1].NotificationState = true;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[2] = new PARAM_EventNotificationState();
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[2].EventType = ENUM_NotificationEventType.GPI_Event;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[2].NotificationState = true;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[3] = new PARAM_EventNotificationState();
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[3].EventType = ENUM_NotificationEventType.Reader_Exception_Event;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[3].NotificationState = true;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[4] = new PARAM_EventNotificationState();
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[4].EventType = ENUM_NotificationEventType.RFSurvey_Event;
            setReaderConfig.ReaderEventNotificationSpec.EventNotificationState[4].NotificationState = true;

            setReaderConfig.ROReportSpec = new PARAM_ROReportSpec();
            // Reader-wide default of one report per tag; every ROSpec from Add_RoSpec also carries
            // its own report spec with N = 1.
            setReaderConfig.ROReportSpec.N = 1;
            setReaderConfig.ROReportSpec.ROReportTrigger = ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_AISpec;

            // By default the response only contains the EPC. Let's make the
            // response a little more interesting by also including the FirstSeen
            // timestamp and peak RSSI.
            setReaderConfig.ROReportSpec.TagReportContentSelector = new PARAM_TagReportContentSelector();
            setReaderConfig.ROReportSpec.TagReportContentSelector.AirProtocolEPCMemorySelector = new UNION_AirProtocolEPCMemorySelector();

            PARAM_C1G2EPCMemorySelector epcMemorySelector = new PARAM_C1G2EPCMemorySelector();
            // CRC and PC bits are added to each tag report.
            epcMemorySelector.EnableCRC = true;
            epcMemorySelector.EnablePCBits = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.AirProtocolEPCMemorySelector.Add(epcMemorySelector);
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableAccessSpecID = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableAntennaID = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableChannelIndex = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableFirstSeenTimestamp = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableInventoryParameterSpecID = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableLastSeenTimestamp = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnablePeakRSSI = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableROSpecID = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableSpecIndex = true;
            setReaderConfig.ROReportSpec.TagReportContentSelector.EnableTagSeenCount = true;

            _logger.Info("Sendig Set_Reader_Config message");

            MSG_SET_READER_CONFIG_RESPONSE response = _reader.SET_READER_CONFIG(setReaderConfig, out _msgErr, _readerTimeout);
            LogResponse("Set_Reader_Config", response);
        }

        /// <summary>
        /// Asks for the full configuration of antenna 1 and returns the reply. When the reader
        /// answered with an error message, the return value is null instead of an exception.
        /// </summary>
        private MSG_GET_READER_CONFIG_RESPONSE Get_Reader_Config()
        {
            MSG_GET_READER_CONFIG getRdrConfig = new MSG_GET_READER_CONFIG();
            getRdrConfig.AntennaID = 1;
            getRdrConfig.GPIPortNum = 0;
            getRdrConfig.RequestedData = ENUM_GetReaderConfigRequestedData.All;

            _logger.Info("Sending Get_Reader_Config message.");

            MSG_GET_READER_CONFIG_RESPONSE response = _reader.GET_READER_CONFIG(getRdrConfig, out _msgErr, _readerTimeout);
            LogResponse("Get_Reader_Config",response);
            return response;
        }

        /// <summary>
        /// Returns the capabilities reply, or null when the reader sent an error message; a timeout
        /// throws from LogResponse.
        /// </summary>
        private MSG_GET_READER_CAPABILITIES_RESPONSE Get_Reader_Capability()
        {
            MSG_GET_READER_CAPABILITIES getRdrCapability = new MSG_GET_READER_CAPABILITIES();

            _logger.Info("Sending Get_Reader_Capability message.");

            MSG_GET_READER_CAPABILITIES_RESPONSE response = _reader.GET_READER_CAPABILITIES(getRdrCapability, out _msgErr, _readerTimeout);
            LogResponse("Get_Reader_Capability", response);
            return response;
        }

        /// <summary>
        /// Sorts each exchange into three cases using the shared _msgErr from the call just made: a
        /// response (logged), an error reply (logged as a warning), or neither, which is treated as
        /// a timeout.
        /// </summary>
        private void LogResponse(string func, Message resp)
        {
            if (resp != null)
            {
                _logger.Info("{0} response received.", func);
                _logger.Debug("{0} response: {1}", func, resp.ToString());
            }
            else if (_msgErr != null)
            {
                _logger.Warn("{0} response error received.", func);
                _logger.Debug("{0} response error: {1}", func, _msgErr.ToString());
            }
            else
            {
                // The throw is how every caller learns about a timeout; the Task.Factory wrappers
                // catch TimeoutException and report failure through their callbacks.
                _logger.Error("{0} command time out!", func);
                throw new TimeoutException("Timeout"); //needs to be caught further up
            }
        }
        #endregion
    }
}
