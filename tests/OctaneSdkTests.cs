/*
 * Part 2's public calls that need no reader: antenna lookups by reader model and hex-string rules.
 */
using System.Collections.Generic;
using Impinj.OctaneSdk;
using Impinj.OctaneSdk.Internals;
using Xunit;

namespace ValbeVia.Tests
{
    public class OctaneSdkTests
    {
        [Fact]
        public void AntennaLookupsByModel()
        {
            // XSpan lists sectors 1 to 3, while on the ETSI variant sector 3 maps to every second
            // id from 3 to 13.
            Assert.Equal(new ushort[] { 1, 2, 3 }, AntennaUtilities.GetAvailableSectors(ReaderModel.XSpan));
            Assert.Equal(new ushort[] { 3, 5, 7, 9, 11, 13 }, AntennaUtilities.GetAntennaIdsBySector(3, ReaderModel.XSpanETSI));
            // Ids come back grouped in the order the sectors are asked for, sector 3's six before
            // sector 1's four, not sorted.
            Assert.Equal(new ushort[] { 6, 14, 22, 30, 38, 46, 1, 2, 3, 4 }, AntennaUtilities.GetAntennaIdsBySector(new ushort[] { 3, 1 }, ReaderModel.XArray));
            Assert.Equal(new ushort[] { 5, 6, 7, 8, 9, 10, 11, 12 }, AntennaUtilities.GetAntennaIdsByRing(new ushort[] { 2 }, ReaderModel.XArrayWM));
            Assert.Equal(52, AntennaUtilities.GetOptimizedAntennaList(ReaderModel.XArrayEAP).Count);
        }

        [Fact]
        public void ModelWithoutSectorMap()
        {
            // A model with no sector map makes GetAvailableSectors throw, yet the id lookups for
            // it return an empty list.
            Assert.Throws<KeyNotFoundException>(() => AntennaUtilities.GetAvailableSectors(ReaderModel.SpeedwayR420));
            Assert.Empty(AntennaUtilities.GetAntennaIdsBySector(1, ReaderModel.SpeedwayR420));
            Assert.Empty(AntennaUtilities.GetAntennaIdsByRing(new ushort[] { 1 }, ReaderModel.XSpan));
            Assert.Empty(AntennaUtilities.GetOptimizedAntennaList(ReaderModel.SpeedwayR420));
        }

        [Fact]
        public void HexStringRules()
        {
            // Dash, space, dot and underscore are all removed while letter case is kept.
            Assert.Equal("300833abCD", HexString.RemoveHexStringDelimiters("30-08 33.ab_CD"));
            Assert.Equal(Result.Success, HexString.ValidateHexStringContent("300833abCD"));
            Assert.Equal(Result.Success, HexString.ValidateTargetTagContent("0x3008"));
            // The 24 hex digits are six words, and six in the top five bits of the PC word gives
            // 0x3000.
            Assert.Equal("3000", HexString.CalculatePcWordHexString("300833B2DDD9014000000000"));
        }

        [Fact]
        public void InvalidHexString()
        {
            // A non-hex digit, and the 0x prefix that ValidateTargetTagContent accepts, both give
            // InvalidSettings rather than an exception.
            Assert.Equal(Result.InvalidSettings, HexString.ValidateHexStringContent("30G8"));
            Assert.Equal(Result.InvalidSettings, HexString.ValidateHexStringContent("0x3008"));
        }
    }
}
