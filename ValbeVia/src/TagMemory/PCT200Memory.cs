/*
 * Decodes an 80-word tag memory into display rows, and can do so across several calls that each
 * carry the next run of words, resuming after the last row already recorded. A static table maps
 * each starting word to a label and a MemoryDataTypes value. InitializeData uses that type to
 * choose one-word or two-word decoding, sends values to TranslateValue or to its own wake-time
 * arithmetic, and appends rows. The start time decoded from words 5-6 is kept in a field and later
 * turns every wake count into a clock time, so it must be decoded before the wake-count words.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static ValbeVia.ProgramConstants;
using static ValbeVia.TagMemory.MemoryConversion;
using ValbeVia.Wrappers;

namespace ValbeVia.TagMemory
{
    public class PCT200Memory : ITagMemory
    {

        /// <summary>
        /// Words 6, 73, 75 and 77 have no entry because they are the second halves of the two-word
        /// values starting at 5, 72, 74 and 76.
        /// </summary>
        private static Dictionary<int, (string, MemoryDataTypes)> _wordDescriptions = new Dictionary<int,
            (string, MemoryDataTypes)>
        {
            {0, ("Product ID", MemoryDataTypes.ProductID)},
            {1, ("Product Configuration", MemoryDataTypes.ProductConfig)},
            {2, ("Flags", MemoryDataTypes.Flags_200)},
            {3, ("Wake-up Duration", MemoryDataTypes.WakeupDuration)},
            {4, ("RESERVED", MemoryDataTypes.Reserved)},
            {5, ("Start Time", MemoryDataTypes.StartTime)},
            {7, ("Battery Voltage", MemoryDataTypes.BatteryVoltage)},
            {8, ("Max ADC of Temp 1", MemoryDataTypes.AdcReadTemp)},
            {9, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {10, ("Max ADC of Temp 2", MemoryDataTypes.AdcReadTemp)},
            {11, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {12, ("Max ADC of Temp 3", MemoryDataTypes.AdcReadTemp)},
            {13, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {14, ("Max ADC of Temp 4", MemoryDataTypes.AdcReadTemp)},
            {15, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {16, ("Max ADC of Temp 5", MemoryDataTypes.AdcReadTemp)},
            {17, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {18, ("Min ADC of Temp 1", MemoryDataTypes.AdcReadTemp)},
            {19, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {20, ("Min ADC of Temp 2", MemoryDataTypes.AdcReadTemp)},
            {21, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {22, ("Min ADC of Temp 3", MemoryDataTypes.AdcReadTemp)},
            {23, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {24, ("Min ADC of Temp 4", MemoryDataTypes.AdcReadTemp)},
            {25, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {26, ("Min ADC of Temp 5", MemoryDataTypes.AdcReadTemp)},
            {27, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {28, ("Max ADC of Humidity 1", MemoryDataTypes.AdcReadHumidity)},
            {29, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {30, ("Max ADC of Humidity 2", MemoryDataTypes.AdcReadHumidity)},
            {31, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {32, ("Max ADC of Humidity 3", MemoryDataTypes.AdcReadHumidity)},
            {33, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {34, ("Max ADC of Humidity 4", MemoryDataTypes.AdcReadHumidity)},
            {35, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {36, ("Max ADC of Humidity 5", MemoryDataTypes.AdcReadHumidity)},
            {37, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {38, ("Min ADC of Humidity 1", MemoryDataTypes.AdcReadHumidity)},
            {39, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {40, ("Min ADC of Humidity 2", MemoryDataTypes.AdcReadHumidity)},
            {41, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {42, ("Min ADC of Humidity 3", MemoryDataTypes.AdcReadHumidity)},
            {43, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {44, ("Min ADC of Humidity 4", MemoryDataTypes.AdcReadHumidity)},
            {45, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {46, ("Min ADC of Humidity 5", MemoryDataTypes.AdcReadHumidity)},
            {47, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {48, ("Max ADC of Light 1", MemoryDataTypes.AdcReadLight)},
            {49, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {50, ("Max ADC of Light 2", MemoryDataTypes.AdcReadLight)},
            {51, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {52, ("Max ADC of Light 3", MemoryDataTypes.AdcReadLight)},
            {53, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {54, ("Max ADC of Light 4", MemoryDataTypes.AdcReadLight)},
            {55, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {56, ("Max ADC of Light 5", MemoryDataTypes.AdcReadLight)},
            {57, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {58, ("Min ADC of Light 1", MemoryDataTypes.AdcReadLight)},
            {59, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {60, ("Min ADC of Light 2", MemoryDataTypes.AdcReadLight)},
            {61, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {62, ("Min ADC of Light 3", MemoryDataTypes.AdcReadLight)},
            {63, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {64, ("Min ADC of Light 4", MemoryDataTypes.AdcReadLight)},
            {65, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {66, ("Min ADC of Light 5", MemoryDataTypes.AdcReadLight)},
            {67, ("Wakes Since Start", MemoryDataTypes.WakeCount)},
            {68, ("Current Temperature", MemoryDataTypes.Temperature_Old)},
            {69, ("Current Humidity", MemoryDataTypes.Humidity_Old)},
            {70, ("Current Light", MemoryDataTypes.Light_200)},
            {71, ("RESERVED", MemoryDataTypes.Reserved)},
            {72, ("AVG Temperature", MemoryDataTypes.AvgTemp)},
            {74, ("AVG Humidity", MemoryDataTypes.AvgHumidity)},
            {76, ("AVG Light", MemoryDataTypes.AvgLight)},
            {78, ("Num Wake-ups", MemoryDataTypes.NumWakes)},
            {79, ("CRC", MemoryDataTypes.CRC)}
        };

        private List<TagMemoryWrapper> _memoryWrapper;
        /// <summary>
        /// Holds the decoded start time. It persists across calls so that a later chunk's wake
        /// counts still use the value from words 5-6, and it keeps its initial epoch value until
        /// then.
        /// </summary>
        private DateTime _startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public PCT200Memory()
        {
            _memoryWrapper = new List<TagMemoryWrapper>();
        }

        public List<TagMemoryWrapper> TagMemoryList => _memoryWrapper;

        public int WordCount => 80;

        public bool InitializeData(List<ushort> data)
        {
            try
            {
                // Word index at which this call's data begins: one past the last word of the last
                // recorded row (the second word of a ranged row such as "5-6"), or 0 on the first
                // call. The caller must therefore pass data whose first element is that word; after
                // rows up to word 19, for example, data[0] is taken as word 20.
                int startWord = _memoryWrapper.Count > 0
                    ? Convert.ToInt32(_memoryWrapper[_memoryWrapper.Count - 1].WordNumber.Split('-').Last()) + 1
                    : 0;

                // Once a row for word 79 exists, every word is decoded and the call changes
                // nothing.
                if (startWord >= WordCount)
                {
                    return true;
                }

                bool abort = false;

                foreach (var pair in _wordDescriptions)
                {
                    int wordNumber = pair.Key;
                    // Index of this word inside the current chunk. The wordNumber >= startWord
                    // test below skips words already decoded, so this index is never negative when
                    // used.
                    int dataIndex = wordNumber - startWord;

                    if (wordNumber >= startWord)
                    {
                        string wordNumInString = wordNumber.ToString();
                        string wordData = string.Empty;
                        string translatedData = string.Empty;

                        switch (pair.Value.Item2)
                        {
                            // These values span two words, so both words must lie inside this
                            // chunk before either is read.
                            case MemoryDataTypes.StartTime:
                            case MemoryDataTypes.AvgTemp:
                            case MemoryDataTypes.AvgHumidity:
                            case MemoryDataTypes.AvgLight:
                                {
                                    // Equivalent to dataIndex + 1 > data.Count - 1, meaning the
                                    // second word would fall past the chunk's end.
                                    if (wordNumber + 1 > data.Count - 1 + startWord)
                                    {
                                        abort = true;
                                        // This break leaves only the switch. The abort flag
                                        // checked afterwards stops the whole loop, so no row is
                                        // added and the next call resumes at this word.
                                        break;
                                    }

                                    wordNumInString += "-" + (wordNumber + 1);
                                    wordData = $"{data[dataIndex]:X4} {data[dataIndex + 1]:X4}";

                                    if (pair.Value.Item2 == MemoryDataTypes.StartTime)
                                    {
                                        // The first word forms the high half, so 0x1234 followed
                                        // by 0x5678 becomes 0x12345678. The start-time translation
                                        // is cast to a DateTime, stored for the wake-count rows
                                        // and shown in general date/time format; the other
                                        // two-word types are cast to text.
                                        _startTime = (DateTime) TranslateValue((((uint)data[dataIndex]) << 16 | data[dataIndex + 1]), pair.Value.Item2);
                                        translatedData = _startTime.ToString("G");
                                    }
                                    else
                                    {
                                        translatedData = (string) TranslateValue((((uint)data[dataIndex]) << 16 | data[dataIndex + 1]), pair.Value.Item2);
                                    }

                                    break;
                                }
                            default:
                                {
                                    // A one-word value needs only dataIndex to fall inside the chunk.
                                    if (wordNumber > data.Count - 1 + startWord)
                                    {
                                        abort = true;
                                        break;
                                    }

                                    ushort currentVal = data[dataIndex];
                                    wordData = currentVal.ToString("X4");
                                    if (pair.Value.Item2 == MemoryDataTypes.WakeCount)
                                    {
                                        // A zero count has no wake time and is shown as N/A.
                                        if (currentVal == 0)
                                        {
                                            translatedData = "N/A";
                                        }
                                        else
                                        {
                                            // The count plus one, times 15.3, is truncated to
                                            // whole seconds and added to the start time. A count
                                            // of 9 gives 153 seconds, so the row shows "(9)" and
                                            // the start time plus 2 minutes 33 seconds. A count of
                                            // 1 gives 30.6, which is truncated to 30.
                                            double timeFromStart = ((currentVal + 1) * 15.3);
                                            TimeSpan timeUntilWake = new TimeSpan(0, 0, (int)timeFromStart);

                                            DateTime timeWoke = _startTime.Add(timeUntilWake);

                                            translatedData = $"({currentVal}) {timeWoke.ToString("G")}";
                                        }
                                    }
                                    else
                                    {
                                        translatedData = TranslateValue(currentVal, pair.Value.Item2);
                                    }

                                    break;
                                }
                        }

                        if (abort)
                        {
                            break;
                        }

                        // Two-word rows carry a ranged word number such as "72-73", while the
                        // address is the first word's byte offset, "90h".
                        _memoryWrapper.Add(new TagMemoryWrapper
                            {WordNumber = wordNumInString, WordAddress = (wordNumber * 2).ToString("X2") + "h", Description = pair.Value.Item1, WordData = wordData, TranslatedValue = translatedData});
                    }
                }
            }

            catch (Exception)
            {
                // Any exception returns false and keeps the rows added before it, so the next call
                // resumes after the last of them.
                return false;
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
