/*
 * Turns a tag's memory words into display rows, one TagMemoryWrapper per field, and can flatten
 * those rows into one summary string. InitializeData reads fixed word positions and translates
 * each through TranslateValue, then passes the raw words and text to AddTagMemoryItem, which
 * formats the hex and the byte address.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;


using static ValbeVia.ProgramConstants;
using static ValbeVia.TagMemory.MemoryConversion;
using ValbeVia.Wrappers;

namespace ValbeVia.TagMemory
{
    public class PCT300Memory : ITagMemory
    {
        private List<TagMemoryWrapper> _memoryWrapper;
        private DateTime _startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public PCT300Memory()
        {
            _memoryWrapper = new List<TagMemoryWrapper>();
        }

        public List<TagMemoryWrapper> TagMemoryList => _memoryWrapper;

        public int WordCount => 7;

        /// <summary>
        /// Needs at least six words; a shorter list throws inside the try and returns false,
        /// keeping any rows already added. Rows are appended to the list made in the constructor,
        /// so each call adds another full set.
        /// </summary>
        public bool InitializeData(List<ushort> data)
        {
            try
            {
                AddTagMemoryItem(0, "Product ID", new[] {data[0]}, TranslateValue(data[0], MemoryDataTypes.ProductID));
                AddTagMemoryItem(1, "Product Configuration", new[] {data[1]}, TranslateValue(data[1], MemoryDataTypes.ProductConfig));

                AddTagMemoryItem(2, "Flags", new[] {data[2]}, TranslateValue(data[2], MemoryDataTypes.Flags_300));

                AddTagMemoryItem(3, "Last Temperature", new[] {data[3]}, TranslateValue(data[3], MemoryDataTypes.Temperature_300));
                // Word 4 is split in two: its low byte moves into the high byte for humidity, and
                // its high byte becomes the read count. For example, 0x3A41 gives 0x4100 and
                // 0x003A.
                ushort hum = (ushort)(data[4] << 8);
                ushort rcount = (ushort) (data[4] >> 8);
                AddTagMemoryItem(4, "Relative Humidity", new[] { data[4] }, TranslateValue(hum, MemoryDataTypes.Humidity_300));
                AddTagMemoryItem(4, "Read Count", new[] { data[4] }, TranslateValue(rcount, MemoryDataTypes.ReadCount_300));

                // The row is labelled "5-8", but its address stays that of word 5, "0Ah".
                AddTagMemoryItem(5, "RESERVED", new[] {data[5] }, TranslateValue(data[5], MemoryDataTypes.Reserved), true, 3);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each word becomes four hex digits followed by a space. The address is twice the word
        /// number in hex, so word 4 gives "08h".
        /// </summary>
        void AddTagMemoryItem(int wordNumber, string description, ushort[] dataFoundAtWord, string translatedData, bool wordNumberExtends = false, int extAmount = 0)
        {
            string wordData = string.Empty;
            foreach (var s in dataFoundAtWord)
            {
                wordData += $"{s:X4} ";
            }

            _memoryWrapper.Add(new TagMemoryWrapper
            {
                WordNumber = wordNumberExtends ? $"{wordNumber}-{wordNumber + extAmount}" : wordNumber.ToString(),
                WordAddress = (wordNumber * 2).ToString("X2") + "h",
                Description = description,
                WordData = wordData,
                TranslatedValue = translatedData
            });
        }

        public string GetResultString()
        {
            string result = string.Empty;

            foreach (TagMemoryWrapper memory in _memoryWrapper)
            {
                result += memory.Description + ":(" + memory.WordData + ")" + memory.TranslatedValue + ", ";
            }

            return result;
        }
    }
}
