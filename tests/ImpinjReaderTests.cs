/*
 * The Impinj back end: ImpinjReader as the window calls it, against the stand-in reader hosted on
 * a loopback port with tags the test writes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Impinj.OctaneSdk;
using ReaderStandIn;
using Xunit;

namespace ValbeVia.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another. This class shares "Reader" with
    /// the LLRP and logging tests, so none of them runs alongside another.
    /// </summary>
    [Collection("Reader")]
    public class ImpinjReaderTests
    {
        /// <summary>
        /// EPC of a tag that is given only two USER words below, too few for the 32-word read that
        /// Connect sets up.
        /// </summary>
        private const string Short = "504F57455243415354100009";

        /// <summary>
        /// Connects and applies the settings and the 32-word USER read the window sets up.
        /// </summary>
        private static ImpinjReader Connect(StandInReader standIn)
        {
            var reader = new ImpinjReader(Reader.Address(standIn), "test");
            reader.Connect();
            Settings settings = reader.QueryDefaultSettings();
            // Clears any sequence already on the reader, so the read added below is the only one.
            reader.DeleteAllOpSequences();
            // Reports are held until Stop, which is why Run can assert that no result has come in
            // while the reader is still running.
            settings.Report.Mode = ReportMode.BatchAfterStop;
            settings.Antennas.DisableAll();
            settings.Antennas.GetAntenna(1).IsEnabled = true;
            settings.Antennas.GetAntenna(1).TxPowerInDbm = 30;
            reader.ApplySettings(settings);
            // An ExecutionCount of 0 lets the sequence run without limit, so each tag may be read
            // many times during one Run.
            var sequence = new TagOpSequence { ExecutionCount = 0 };
            sequence.Ops.Add(new TagReadOp { MemoryBank = MemoryBank.User, WordCount = 32, WordPointer = 0 });
            sequence.TargetTag.MemoryBank = MemoryBank.Epc;
            // EPC memory starts with the 16-bit CRC and 16-bit PC words, so bit 32 is the first
            // bit of the EPC itself.
            sequence.TargetTag.BitPointer = 32;
            reader.AddOpSequence(sequence);
            return reader;
        }

        /// <summary>
        /// Starts the reader, waits 400 ms, checks that nothing has arrived before Stop, then stops
        /// and detaches the handler. The list is read as soon as Stop returns, so the test counts
        /// on the batched results having been handled by then.
        /// </summary>
        private static List<TagOpResult> Run(ImpinjReader reader)
        {
            var results = new List<TagOpResult>();
            TagOpCompleteHandler handler = (r, report) => results.AddRange(report.Results);
            reader.TagOpComplete += handler;
            reader.Start();
            Thread.Sleep(400);
            Assert.Empty(results);
            reader.Stop();
            reader.TagOpComplete -= handler;
            return results;
        }

        /// <summary>
        /// Replaces all sequences, including Connect's USER read, with one that runs once and
        /// targets only the tag whose EPC equals epc. The results then hold only this write.
        /// </summary>
        private static List<TagOpResult> WriteOnce(ImpinjReader reader, string epc, TagWriteOp write)
        {
            reader.DeleteAllOpSequences();
            var sequence = new TagOpSequence { ExecutionCount = 1 };
            sequence.TargetTag.MemoryBank = MemoryBank.Epc;
            sequence.TargetTag.BitPointer = 32;
            sequence.TargetTag.Data = epc;
            sequence.Ops.Add(write);
            reader.AddOpSequence(sequence);
            return Run(reader);
        }

        [Fact]
        public void ConnectThrowsWhenNoReaderListens()
        {
            var standIn = Reader.Start();
            string address = Reader.Address(standIn);
            standIn.Dispose();
            var reader = new ImpinjReader(address, "none");
            Assert.Throws<ConnectException>(() => reader.Connect());
            Assert.False(reader.IsConnected);
        }

        [Fact]
        public void ReadSequenceDeliversEachTagsUserWordsWhenStoppedAndAnEmptyReadForShortMemory()
        {
            using (var standIn = Reader.Start(Reader.Pct200Line(80), Short + " 0005 0005"))
            {
                ImpinjReader reader = Connect(standIn);
                // Results are grouped by EPC because the unlimited sequence may read each tag
                // several times.
                var reads = Run(reader).OfType<TagReadOpResult>().ToLookup(r => r.Tag.Epc.ToHexString());
                Assert.StartsWith("00C8 0000", reads[Reader.Pct200].First().Data.ToString());
                Assert.Equal(32, reads[Reader.Pct200].First().Data.ToList().Count);
                Assert.NotEmpty(reads[Short]);
                // A tag whose USER memory is shorter than 32 words gives a read with no data, not
                // a partial one.
                Assert.All(reads[Short], r => Assert.Empty(r.Data.ToList()));
                reader.Disconnect();
                Assert.False(reader.IsConnected);
            }
        }

        [Fact]
        public void FlagAndIntervalWritesChangeOnlyTheTargetTag()
        {
            // Tags are indexed in the order they are passed to Reader.Start: Tags[0] is the PCT200
            // and Tags[1] the PCT100, as the asserts below assume.
            using (var standIn = Reader.Start(Reader.Pct200Line(80), Reader.Pct100 + " 0005 0005 0000 003C 6003 8800"))
            {
                ImpinjReader reader = Connect(standIn);
                var results = WriteOnce(reader, Reader.Pct100, new TagWriteOp { MemoryBank = MemoryBank.User, WordPointer = 2, Data = TagData.FromWord(4) });
                var write = Assert.IsType<TagWriteOpResult>(Assert.Single(results));
                Assert.Equal(WriteResultStatus.Success, write.Result);
                Assert.Equal(Reader.Pct100, write.Tag.Epc.ToString().Replace(" ", ""));
                Assert.Equal(4, standIn.Tags[1].User[2]);
                // The PCT200 keeps 0 in word 2, so the write reached only the targeted tag.
                Assert.Equal(0, standIn.Tags[0].User[2]);

                // The two bytes form one big-endian word: 0x01, 0x2C gives 0x012C = 300.
                WriteOnce(reader, Reader.Pct100, new TagWriteOp { MemoryBank = MemoryBank.User, WordPointer = 3, Data = TagData.FromByteArray(new byte[] { 0x01, 0x2C }) });
                Assert.Equal(300, standIn.Tags[1].User[3]);
                reader.Disconnect();
            }
        }

        [Fact]
        public void EpcWriteGivesTheTagItsNewEpc()
        {
            using (var standIn = Reader.Start(Reader.Pct100 + " 0005 0005 0000 003C 6003 8800"))
            {
                ImpinjReader reader = Connect(standIn);
                string epc = "504F57455243415354100777";
                // Splits the 24 hex digits into 12 bytes, two digits each, so i = 0 takes "50" and
                // gives 0x50. At word pointer 2, past the CRC and PC words, the 12 bytes (6 words)
                // replace the whole EPC.
                byte[] bytes = Enumerable.Range(0, 12).Select(i => System.Convert.ToByte(epc.Substring(i * 2, 2), 16)).ToArray();
                WriteOnce(reader, Reader.Pct100, new TagWriteOp { MemoryBank = MemoryBank.Epc, WordPointer = 2, Data = TagData.FromByteArray(bytes) });
                Assert.Equal(epc, standIn.Tags[0].Epc);
                reader.Disconnect();
            }
        }

        [Fact]
        public void WriteForAnAbsentTargetGivesNoResult()
        {
            using (var standIn = Reader.Start(Reader.Pct100 + " 0005 0005 0000 003C 6003 8800"))
            {
                ImpinjReader reader = Connect(standIn);
                // No tag carries that EPC, so the run-once sequence never executes, and neither a
                // result nor a change appears.
                Assert.Empty(WriteOnce(reader, "504F57455243415354100999", new TagWriteOp { MemoryBank = MemoryBank.User, WordPointer = 2, Data = TagData.FromWord(4) }));
                Assert.Equal(0, standIn.Tags[0].User[2]);
                reader.Disconnect();
            }
        }

        [Fact]
        public void CapabilitiesListThePowerTableAndRfModes()
        {
            using (var standIn = Reader.Start())
            {
                ImpinjReader reader = Connect(standIn);
                // The power table has 81 entries, running from 10.0 dBm up to 30.0 dBm.
                Assert.Equal(81, reader.ReaderCapabilities.TxPowers.Count);
                Assert.Equal(10.0, reader.ReaderCapabilities.TxPowers.First().Dbm);
                Assert.Equal(30.0, reader.ReaderCapabilities.TxPowers.Last().Dbm);
                Assert.Equal(new[] { 0, 1, 2, 3 }, reader.ReaderCapabilities.RfModes.Select(m => m.LlrpCode));
                Settings settings = reader.QuerySettings();
                // QuerySettings returns the 30 dBm that Connect applied.
                Assert.Equal(30.0, settings.Antennas.GetAntenna(1).TxPowerInDbm);
                reader.Disconnect();
            }
        }
    }
}
