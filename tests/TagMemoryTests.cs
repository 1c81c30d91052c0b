/*
 * Tag-memory decoding: each PCT model decodes USER words the test makes into display rows, and the
 * conversion rules the decoders rest on.
 */
using System.Collections.Generic;
using System.Linq;
using ValbeVia;
using ValbeVia.TagMemory;
using Xunit;

namespace ValbeVia.Tests
{
    public class TagMemoryTests
    {
        /// <summary>
        /// Asserts that decoding succeeds, then keys each row's translated value by its
        /// description; taking the first row per description keeps ToDictionary from throwing when
        /// two rows share one.
        /// </summary>
        private static Dictionary<string, string> Decode(ITagMemory memory, params ushort[] words)
        {
            Assert.True(memory.InitializeData(words.ToList()));
            return memory.TagMemoryList.GroupBy(r => r.Description).ToDictionary(g => g.Key, g => g.First().TranslatedValue);
        }

        [Fact]
        public void Pct100DecodesConfigFlagsAndSensors()
        {
            // 0x0005 sets bits 0 and 2, naming TEMP and HUMIDITY; in the next test 0x0007 also
            // sets bit 1, which adds LIGHT.
            var rows = Decode(new PCT100Memory(), 0x0005, 0, 0x0001, 0, 0x6003, 0x8800);
            Assert.Equal("TEMP, HUMIDITY", rows["Product Configuration"]);
            Assert.Equal("LOCATING MODE", rows["Flags"]);
            Assert.Equal("15.2°C, 59.3°F", rows["Last Temperature"]);
            Assert.Equal("1178.04 Lux", rows["Last Illuminance"]);
            Assert.Equal("50.00%", rows["Last Humidity"]);
        }

        [Fact]
        public void PctOld100DecodesEveryWord()
        {
            var memory = new PCTOLD100Memory();
            // Seven words give seven rows, one per word, and the same raw 512 reads as 25.0°C for
            // temperature but 54.80% for humidity, so the scale depends on each word's type.
            var rows = Decode(memory, 99, 0x0007, 0x0000, 0, 512, 500, 512);
            Assert.Equal(7, memory.TagMemoryList.Count);
            Assert.Equal("PCTOLD100", rows["Product ID"]);
            Assert.Equal("TEMP, LIGHT, HUMIDITY", rows["Product Configuration"]);
            Assert.Equal("RUN MODE", rows["Flags"]);
            Assert.Equal("25.0°C, 77.0°F", rows["Temperature"]);
            Assert.Equal("649.75 Lux", rows["Light"]);
            Assert.Equal("54.80%", rows["Humidity"]);
        }

        [Fact]
        public void Pct300DecodesTemperatureHumidityAndReadCount()
        {
            var rows = Decode(new PCT300Memory(), 300, 0x0005, 0x0001, 0, 0x0380, 0, 0);
            Assert.Equal("PCT300", rows["Product ID"]);
            Assert.Equal("LOCATING MODE", rows["Flags"]);
            Assert.Equal("-45.0°C, -49.0°F", rows["Last Temperature"]);
            Assert.Equal("50.00%", rows["Relative Humidity"]);
            Assert.Equal("3", rows["Read Count"]);
        }

        [Fact]
        public void Pct1837DecodesFahrenheitWordAndCount()
        {
            // Word 3 holds Fahrenheit: (77 − 32) × 5 / 9 gives 25.0°C; the count of 5 can only
            // come from the upper byte of 0x0500, the sole other nonzero word.
            var rows = Decode(new PCT1837Memory(), 0, 0, 0, 77, 0x0500, 0);
            Assert.Equal("25.0°C, 77.0°F", rows["Last Temperature"]);
            Assert.Equal("5", rows["Count"]);
        }

        private static ushort[] Pct200Words()
        {
            var words = new ushort[80];
            words[0] = 200;
            words[3] = 4;
            // The start time spans words 5 and 6, high word zero and low word 60, as the "5-6" row
            // number in the next test shows.
            words[5] = 0;
            words[6] = 60;          // start time: 60 s after the epoch
            words[7] = 512;
            words[8] = 600;
            words[9] = 1;
            words[68] = 512;
            words[72] = 0x8000;     // average temperature: 512 in the top 10 bits
            words[79] = 1234;
            return words;
        }

        [Fact]
        public void Pct200DecodesAllEightyWords()
        {
            var memory = new PCT200Memory();
            var rows = Decode(memory, Pct200Words());
            Assert.Equal("79", memory.TagMemoryList.Last().WordNumber);
            Assert.Equal("PCT200", rows["Product ID"]);
            // Each wake-up unit is 15.3 s: 4 units give 61.2 s, printed as 1m 1.2s, and 19 units
            // in the theory below give 290.7 s, or 4m 50.7s.
            Assert.Equal("(4) 1m 1.2s", rows["Wake-up Duration"]);
            // The start time is the epoch plus 60 s with no time-zone shift, and formatting the
            // expectation with "G" makes it match whatever culture runs the test.
            Assert.Equal(new System.DateTime(1970, 1, 1, 0, 1, 0).ToString("G"), rows["Start Time"]);
            Assert.Equal("3.00V", rows["Battery Voltage"]);
            Assert.Equal("16.0°C, 60.8°F", rows["Max ADC of Temp 1"]);
            Assert.Equal("(1) " + new System.DateTime(1970, 1, 1, 0, 1, 30).ToString("G"), rows["Wakes Since Start"]);
            Assert.Equal("25.0°C, 77.0°F", rows["Current Temperature"]);
            // 0x8000 shifted down six bits is 512, the same raw value that word 68 turns into
            // 25.0°C.
            Assert.Equal("25.0°C, 77.0°F", rows["AVG Temperature"]);
            Assert.Equal("1234", rows["CRC"]);
        }

        [Fact]
        public void Pct200ResumesAfterThePartAlreadyDecoded()
        {
            var memory = new PCT200Memory();
            var words = Pct200Words();
            // With only words 0 to 5, the two-word start time cannot be finished, so decoding
            // stops after word 4.
            Assert.True(memory.InitializeData(words.Take(6).ToList()));
            Assert.Equal("4", memory.TagMemoryList.Last().WordNumber);   // the start time needs word 6 too
            // The second chunk starts at word 5, the first one not yet decoded; no word number
            // repeating shows decoding resumes there instead of starting over.
            Assert.True(memory.InitializeData(words.Skip(5).ToList()));
            Assert.Equal(memory.TagMemoryList.Select(r => r.WordNumber).Distinct().Count(), memory.TagMemoryList.Count);
            Assert.Equal("5-6", memory.TagMemoryList[5].WordNumber);
            Assert.Equal("1234", memory.TagMemoryList.Last().TranslatedValue);

            // When the first chunk ends right after the start time, the next chunk begins at word
            // 7.
            var endsOnTwoWords = new PCT200Memory();
            Assert.True(endsOnTwoWords.InitializeData(words.Take(7).ToList()));
            Assert.Equal("5-6", endsOnTwoWords.TagMemoryList.Last().WordNumber);
            Assert.True(endsOnTwoWords.InitializeData(words.Skip(7).ToList()));
            Assert.Equal("1234", endsOnTwoWords.TagMemoryList.Last().TranslatedValue);
        }

        [Fact]
        public void ShortDataFailsWithoutThrowing()
        {
            // Too few words for the model make InitializeData return false instead of throwing.
            Assert.False(new PCT100Memory().InitializeData(new List<ushort> { 1, 2, 3 }));
        }

        /// <summary>
        /// All-ones or out-of-range raw words give N/A, and the same 0x0002 flag word means
        /// LOCATING MODE for the 100 but RUN MODE for the 300.
        /// </summary>
        [Theory]
        [InlineData(0xFFFF, ProgramConstants.MemoryDataTypes.Temperature_Old, "N/A")]
        [InlineData(40, ProgramConstants.MemoryDataTypes.Temperature_Old, "124.7°C, 256.4°F")]
        [InlineData(1000, ProgramConstants.MemoryDataTypes.Temperature_Old, "-39.9°C, -39.8°F")]
        [InlineData(0x0400, ProgramConstants.MemoryDataTypes.AdcReadTemp, "N/A")]
        [InlineData(1000, ProgramConstants.MemoryDataTypes.Light_200, "0.00 Lux")]
        [InlineData(0, ProgramConstants.MemoryDataTypes.WakeupDuration, "(0) Invalid")]
        [InlineData(19, ProgramConstants.MemoryDataTypes.WakeupDuration, "(19) 4m 50.7s")]
        [InlineData(5, ProgramConstants.MemoryDataTypes.ProductID, "UNKNOWN")]
        [InlineData(0x000F, ProgramConstants.MemoryDataTypes.Flags_200, "START, ERASE, LOCATE, UPDATE")]
        [InlineData(0x0002, ProgramConstants.MemoryDataTypes.Flags_300, "RUN MODE")]
        [InlineData(0x0002, ProgramConstants.MemoryDataTypes.Flags_100, "LOCATING MODE")]
        [InlineData(0x1000, ProgramConstants.MemoryDataTypes.Humidity_100, "N/A")]
        [InlineData(0xFFFF, ProgramConstants.MemoryDataTypes.Humidity_100, "N/A")]
        public void ConversionRules(int word, ProgramConstants.MemoryDataTypes type, string expected)
        {
            // Temperature_Old runs backwards, raw 40 reading 124.7°C and raw 1000 reading -39.9°C,
            // and a full 0x000F Flags_200 word lists four flag names in one comma-separated
            // string.
            Assert.Equal(expected, MemoryConversion.TranslateValue((ushort)word, type));
        }
    }
}
