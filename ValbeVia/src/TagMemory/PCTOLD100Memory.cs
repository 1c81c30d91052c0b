/*
 * Decodes seven consecutive memory words into display rows, driven entirely by a static table that
 * maps each word index to a label and a MemoryDataTypes value passed to TranslateValue.
 * InitializeData rebuilds the row list on every call, and GetResultString flattens it into one
 * string of Description:(hex)value pairs.
 */
using System.Collections.Generic;

using static ValbeVia.ProgramConstants;
using static ValbeVia.TagMemory.MemoryConversion;
using ValbeVia.Wrappers;

namespace ValbeVia.TagMemory
{
    public class PCTOLD100Memory : ITagMemory
    {
        private static int WORD_COUNT = 7;

        /// <summary>
        /// Each key is both the row's word number and the index into the data list, so every key
        /// must be below the length of the list given to InitializeData.
        /// </summary>
        private static Dictionary<int, (string, MemoryDataTypes)> _wordDescriptions = new Dictionary<int,
            (string, MemoryDataTypes)>
        {
            {0, ("Product ID", MemoryDataTypes.ProductID)},
            {1, ("Product Configuration", MemoryDataTypes.ProductConfig)},
            {2, ("Flags", MemoryDataTypes.Flags_Old_100)},
            {3, ("RESERVED", MemoryDataTypes.Reserved)},
            {4, ("Temperature", MemoryDataTypes.Temperature_Old)},
            {5, ("Light", MemoryDataTypes.Light_Old_100)},
            {6, ("Humidity", MemoryDataTypes.Humidity_Old)}
        };

        private List<TagMemoryWrapper> _memoryWrapper;

        public List<TagMemoryWrapper> TagMemoryList => _memoryWrapper;

        public int WordCount => WORD_COUNT;

        /// <summary>
        /// There is no try here, so a list shorter than seven words throws to the caller instead of
        /// returning false. Each row's WordData is a single four-digit hex word with no trailing
        /// space.
        /// </summary>
        public bool InitializeData(List<ushort> data)
        {
            _memoryWrapper = new List<TagMemoryWrapper>();

            foreach (var pair in _wordDescriptions)
            {
                _memoryWrapper.Add(new TagMemoryWrapper
                {
                    WordNumber = (pair.Key).ToString(),
                    WordAddress = (pair.Key * 2).ToString("X2") + "h",
                    Description = pair.Value.Item1,
                    WordData = data[pair.Key].ToString("X4"),
                    TranslatedValue = TranslateValue(data[pair.Key], pair.Value.Item2)
                });
            }

            return true;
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
