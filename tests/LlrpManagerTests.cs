/*
 * The LLRP back end: each job through LlrpManager as the window calls it, against the stand-in
 * reader hosted on a loopback port with tags the test writes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Impinj.OctaneSdk.Internals;
using Org.LLRP.LTK.LLRPV1;
using ReaderStandIn;
using ValbeVia.EventArguments;
using ValbeVia.LLRP;
using Xunit;

namespace ValbeVia.Tests
{
    /// <summary>
    /// Same collection as the Impinj tests, so this class never runs alongside them against the
    /// shared singleton.
    /// </summary>
    [Collection("Reader")]
    public class LlrpManagerTests : IDisposable
    {
        /// <summary>
        /// One singleton serves every test. xUnit builds a new instance for each test and calls
        /// Dispose after it, so each test opens a fresh connection and leaves the manager closed.
        /// </summary>
        private readonly LlrpManager _manager = LlrpManager.Instance;
        private StandInReader _reader;

        /// <summary>
        /// The connection must open before SetupRoSpecs, and both callbacks must report success
        /// before any job is started.
        /// </summary>
        private void Open(params string[] tags)
        {
            _reader = Reader.Start(tags);
            var opened = new TaskCompletionSource<bool>();
            _manager.OpenReaderConnection(Reader.Address(_reader), (ok, text) => opened.SetResult(ok));
            Assert.True(Reader.Wait(opened));
            var setUp = new TaskCompletionSource<bool>();
            _manager.SetupRoSpecs(ok => setUp.SetResult(ok));
            Assert.True(Reader.Wait(setUp));
        }

        public void Dispose()
        {
            var closed = new TaskCompletionSource<bool>();
            _manager.CloseReaderConnection(ok => closed.SetResult(ok));
            Reader.Wait(closed);
            Assert.False(_manager.IsConnected);
            _reader?.Dispose();
        }

        private TagMemoryEventArgs ReadMemory(string epc, ProgramConstants.PrivevelTagType type)
        {
            var read = new TaskCompletionSource<TagMemoryEventArgs>();
            // Read events that carry no memory are skipped unless their message is "Max Tries", so
            // the result is either decoded memory or the final failure. TrySetResult is used
            // because further events may follow the first match.
            EventHandler<TagMemoryEventArgs> handler = (s, e) => { if (e.TagMemory != null || e.Message == "Max Tries") read.TrySetResult(e); };
            _manager.TagMemoryReadEvent += handler;
            try
            {
                _manager.ReadTagMemory(epc, type);
                return Reader.Wait(read, 20000);
            }
            finally
            {
                // Detaching matters because the singleton outlives this test and would otherwise
                // keep feeding old handlers.
                _manager.TagMemoryReadEvent -= handler;
            }
        }

        private TagWriteEventArgs Write(Action<Action<bool, string>> start)
        {
            var written = new TaskCompletionSource<TagWriteEventArgs>();
            EventHandler<TagWriteEventArgs> handler = (s, e) => written.TrySetResult(e);
            _manager.TagMemoryWriteEvent += handler;
            try
            {
                // The callback only reports whether the write could be started; the outcome
                // arrives through TagMemoryWriteEvent.
                start((ok, text) => Assert.True(ok));
                return Reader.Wait(written, 20000);
            }
            finally
            {
                _manager.TagMemoryWriteEvent -= handler;
            }
        }

        [Fact]
        public void OpenFailsWhenNoReaderListens()
        {
            // Binding to port 0 gets a free port from the OS. Stopping the listener leaves that
            // port with nothing listening.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var opened = new TaskCompletionSource<string>();
            _manager.OpenReaderConnection("127.0.0.1:" + port, (ok, text) => opened.SetResult(ok + " " + text));
            // On failure the callback gets ok as false and a text starting with "Failed - ".
            Assert.StartsWith("False Failed - ", Reader.Wait(opened));
            Assert.False(_manager.IsConnected);
        }

        [Fact]
        public void InventoryReportsDecodedTagsUntilStoppedAndCleared()
        {
            Open(Reader.Pct100 + " 0005 0005 0001 003C 6003 8800", Reader.Other + " 1111", Reader.Pct200 + " 00C8 0005 0001 003C");
            var seen = new System.Collections.Concurrent.ConcurrentDictionary<string, Wrappers.TagInfoWrapper>();
            var twice = new TaskCompletionSource<bool>();
            // Keeps the latest info for each EPC. It completes once all three tags have been seen
            // and the tag that raised the event has been read at least twice. A concurrent
            // dictionary is used because the events may be raised on other threads.
            EventHandler<TagInfoEventArgs> handler = (s, e) => { seen[e.TagInfo.Epc] = e.TagInfo; if (e.TagInfo.ReadCount >= 2 && seen.Count == 3) twice.TrySetResult(true); };
            _manager.TagInventoryUpdateEvent += handler;
            try
            {
                var started = new TaskCompletionSource<bool>();
                _manager.ReadTags((ok, text) => started.SetResult(ok));
                Assert.True(Reader.Wait(started));
                Reader.Wait(twice);
                var stopped = new TaskCompletionSource<bool>();
                _manager.StopRoSpec((ok, text) => stopped.SetResult(ok));
                Assert.True(Reader.Wait(stopped));
            }
            finally
            {
                _manager.TagInventoryUpdateEvent -= handler;
            }
            var tag = seen[Reader.Pct100];
            Assert.Equal(ProgramConstants.PrivevelTagType.PCT100, tag.TagType);
            Assert.Equal(ProgramConstants.TagSensors.HUMIDITY | ProgramConstants.TagSensors.TEMPERATURE, tag.EnabledSensors);
            // Word 2 of the PCT100 line (0001) gives Flags 1. Word 3 (003C = 60) gives the sample
            // interval checked two lines below.
            Assert.Equal(1, tag.Flags);
            Assert.True(tag.IsLocating);
            Assert.Equal(60, tag.SensorSampleInterval);
            // A tag whose EPC the manager does not recognise is still reported, with type UNKNOWN.
            Assert.Equal(ProgramConstants.PrivevelTagType.UNKNOWN, seen[Reader.Other].TagType);
            Assert.True(seen[Reader.Pct200].IsSensing);

            // After ClearTags the read counts start over, so the first update that follows reports
            // ReadCount 1 again. The start callback passed to ReadTags may be null.
            _manager.ClearTags();
            var again = new TaskCompletionSource<uint>();
            EventHandler<TagInfoEventArgs> after = (s, e) => again.TrySetResult(e.TagInfo.ReadCount);
            _manager.TagInventoryUpdateEvent += after;
            try
            {
                _manager.ReadTags(null);
                Assert.Equal(1u, Reader.Wait(again));
            }
            finally
            {
                _manager.TagInventoryUpdateEvent -= after;
            }
        }

        [Fact]
        public void ReadsAndDecodesTagMemory()
        {
            Open(Reader.Pct100 + " 0005 0005 0001 003C 6003 8800", "504F57455243415354300001 012C 0005 0001 0000 0380 0000 0000 0000");
            // Two reads of different tag types go through the same manager one after the other.
            var pct300 = ReadMemory("504F57455243415354300001", ProgramConstants.PrivevelTagType.PCT300);
            Assert.Equal("3", pct300.TagMemory.Single(r => r.Description == "Read Count").TranslatedValue);
            var e = ReadMemory(Reader.Pct100, ProgramConstants.PrivevelTagType.PCT100);
            Assert.Equal("Success", e.Message);
            Assert.Equal(Reader.Pct100, e.EPC);
            Assert.Equal("50.00%", e.TagMemory.Single(r => r.Description == "Last Humidity").TranslatedValue);
            Assert.Equal("15.2°C, 59.3°F", e.TagMemory.Single(r => r.Description == "Last Temperature").TranslatedValue);
        }

        [Fact]
        public void ReadsAllEightyWordsOfPct200()
        {
            // Pct200Line(80) gives the tag 80 USER words, enough for the full PCT200 layout.
            Open(Reader.Pct200Line(80));
            var e = ReadMemory(Reader.Pct200, ProgramConstants.PrivevelTagType.PCT200);
            Assert.Equal("Success", e.Message);
            Assert.Equal("PCT200", e.TagMemory.First().TranslatedValue);
            Assert.Equal("1234", e.TagMemory.Last().TranslatedValue);
        }

        [Fact]
        public void ReadPastTheEndOfUserMemoryEndsWithMaxTries()
        {
            // With only 10 USER words the read runs past the end; the manager retries, then
            // reports "Max Tries" with no memory.
            Open(Reader.Pct200Line(10));
            var e = ReadMemory(Reader.Pct200, ProgramConstants.PrivevelTagType.PCT200);
            Assert.Null(e.TagMemory);
            Assert.Equal("Max Tries", e.Message);
        }

        [Fact]
        public void WritesFlagsIntoWordTwo()
        {
            Open(Reader.Pct200Line(80));
            // SetStartFlag with "01" leaves 1 in USER word 2.
            var e = Write(cb => _manager.SetFlags(cb, Reader.Pct200, ProgramConstants.PrivevelTagType.PCT200, ProgramConstants.WriteFlagActions.SetStartFlag, "01"));
            Assert.True(e.Success);
            Assert.Equal(Reader.Pct200, e.EPC);
            Assert.Equal(1, _reader.Tags[0].User[2]);
        }

        [Fact]
        public void WriteThatOverrunsTheTagEndsWithMaxAttempts()
        {
            // The tag has just two USER words, so writing word 2 overruns its memory and the
            // retries end with "Max Attempts".
            Open(Reader.Pct100 + " 0005 0005");
            var e = Write(cb => _manager.SetFlags(cb, Reader.Pct100, ProgramConstants.PrivevelTagType.PCT100, ProgramConstants.WriteFlagActions.SetLocateFlag, "01"));
            Assert.False(e.Success);
            Assert.Equal("Max Attempts", e.Message);
        }

        [Fact]
        public void WritesStartTimeAndSensorInterval()
        {
            Open(Reader.Pct200Line(80));
            long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.True(Write(cb => _manager.WriteTagStartTime(cb, Reader.Pct200)).Success);
            var user = _reader.Tags[0].User;
            // The start time is Unix seconds split across two words, high in word 5 and low in
            // word 6. For example, 0x00012345 is stored as 0x0001 and 0x2345. The 5-second range
            // allows for the time between taking before and the write.
            long written = ((long)user[5] << 16) | user[6];
            Assert.InRange(written, before, before + 5);

            Assert.True(Write(cb => _manager.WriteSensorInterval(cb, Reader.Pct200, 300)).Success);
            Assert.Equal(300, _reader.Tags[0].User[3]);
        }

        [Fact]
        public void GetsCapabilitiesAndSetsConfiguration()
        {
            Open(Reader.Pct100 + " 0005 0005 0001 003C 6003 8800");
            var capabilities = new TaskCompletionSource<MSG_GET_READER_CAPABILITIES_RESPONSE>();
            _manager.GetCapability(r => capabilities.SetResult(r));
            var response = Reader.Wait(capabilities);
            // LLRP transmit power values are in hundredths of a dBm, so 3000 means 30.00 dBm.
            Assert.Equal(3000, response.RegulatoryCapabilities.UHFBandCapabilities.TransmitPowerLevelTableEntry.Last().TransmitPowerValue);
            // The mode entries are picked out of the response's XML text and formatted by
            // ReaderConfig.ModeTableEntry.
            var modes = System.Xml.Linq.XElement.Parse(response.ToString()).Descendants("C1G2UHFRFModeTableEntry")
                .Select(x => new ReaderConfig.ModeTableEntry(x).GetString()).ToList();
            Assert.Equal(4, modes.Count);
            Assert.Equal("Mode 2: MODULATION_DSB_ASK,2000,DRV_64_3,20000,20000,0,MV_4,274000", modes[2]);

            var set = new TaskCompletionSource<bool>();
            var settings = new LlrpManager.ReaderSettings { TxPowerIndex = 40, ModeIndex = 2, Session = 2, TagPopEst = 16, TagTransitTime = 5, EnableFilter = true, Mask = "504F" };
            _manager.SetReaderConfiguration(settings, ok => set.SetResult(ok));
            Assert.True(Reader.Wait(set));

            var config = new TaskCompletionSource<MSG_GET_READER_CONFIG_RESPONSE>();
            _manager.GetConfiguration(r => config.SetResult(r));
            var antenna = Reader.Wait(config).AntennaConfiguration[0];
            var inventory = (PARAM_C1G2InventoryCommand)antenna.AirProtocolInventoryCommandSettings[0];
            // TransmitPower holds the power table index that was set (40), not a power in dBm.
            Assert.Equal(40, antenna.RFTransmitter.TransmitPower);
            Assert.Equal(2, inventory.C1G2RFControl.ModeIndex);
            Assert.Equal(2, inventory.C1G2SingulationControl.Session.ToInt());
            Assert.Equal(16, inventory.C1G2SingulationControl.TagPopulation);
            Assert.Equal("504F", inventory.C1G2Filter[0].C1G2TagInventoryMask.TagMask.ToHexString());
        }

        /// <summary>
        /// Runs in a domain of its own, so that shutting down its LlrpManager leaves this one's.
        /// </summary>
        public class ShutDownProbe : MarshalByRefObject
        {
            public int InventoryEventsAfterShutDown()
            {
                using (var reader = Reader.Start(Reader.Pct100 + " 0005 0005 0001 003C 6003 8800"))
                {
                    var manager = LlrpManager.Instance;
                    var opened = new TaskCompletionSource<bool>();
                    manager.OpenReaderConnection(Reader.Address(reader), (ok, text) => opened.SetResult(ok));
                    Reader.Wait(opened);
                    manager.SetupRoSpecs(null);
                    int events = 0;
                    // Interlocked is used because the events may be raised on the manager's own
                    // threads.
                    manager.TagInventoryUpdateEvent += (s, e) => System.Threading.Interlocked.Increment(ref events);
                    manager.ShutDown();
                    // An inventory is started after ShutDown, and the sleep gives reports a second
                    // to arrive. The test expects none of them to raise an event.
                    manager.ReadTags(null);
                    System.Threading.Thread.Sleep(1000);
                    manager.CloseReaderConnection(null);
                    return events;
                }
            }
        }

        [Fact]
        public void ShutDownStopsHandlingReports()
        {
            // Copying this domain's setup lets the new domain load the same assemblies.
            AppDomain domain = AppDomain.CreateDomain("ShutDown", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var probe = (ShutDownProbe)domain.CreateInstanceAndUnwrap(typeof(ShutDownProbe).Assembly.FullName, typeof(ShutDownProbe).FullName);
                Assert.Equal(0, probe.InventoryEventsAfterShutDown());
            }
            finally
            {
                // Unloading in finally discards the other singleton even when the assertion fails.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void LtkConnectionExchangesAFramedRequestAndReply()
        {
            using (var reader = Reader.Start(Reader.Other + " 1111"))
            {
                var connection = new LtkConnection();
                Assert.Equal(LtkConnResult.Ok, connection.Connect("127.0.0.1", reader.Port));
                Message msg;
                Assert.Equal(LtkConnResult.Ok, connection.ReceiveMessage(5000, out msg));
                Assert.IsType<MSG_READER_EVENT_NOTIFICATION>(msg);
                var request = new MSG_GET_ROSPECS();
                Assert.Equal(LtkConnResult.Ok, connection.SendMessage(request));
                Assert.Equal(LtkConnResult.Ok, connection.ReceiveMessage(5000, out msg));
                // The reply carries the request's MSG_ID, which is how a response is matched to
                // its request.
                Assert.Equal(request.MSG_ID, msg.MSG_ID);
                Assert.Equal(ENUM_StatusCode.M_Success, ((MSG_GET_ROSPECS_RESPONSE)msg).LLRPStatus.StatusCode);
                Assert.Equal(LtkConnResult.Ok, connection.Close());
            }
        }
    }
}
