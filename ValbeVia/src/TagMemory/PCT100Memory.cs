/*
 * Decodes six words read from a PCT100 tag into display rows: configuration, flags, temperature,
 * illuminance and humidity, plus two reserved words. Words 4 and 5 share bit fields, so the
 * illuminance row combines both. InitializeData appends rows in word order through
 * AddTagMemoryItem, and GetResultString later joins them into one line. Nothing clears the list,
 * so repeated calls add duplicates.
 */
using System;
using System.Collections.Generic;
using ValbeVia.Wrappers;

namespace ValbeVia.TagMemory
{
    public class PCT100Memory : ITagMemory
    {
        DateTime _startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private List<TagMemoryWrapper> _memoryWrapper;
        public List<TagMemoryWrapper> TagMemoryList { get { return _memoryWrapper; } }

        public PCT100Memory()
        {
            _memoryWrapper = new List<TagMemoryWrapper>();
        }

        public int WordCount 
        { 
            get { return 6; } 
        }
        
        public bool InitializeData(List<UInt16> data)
        {
            try
            {
                // A list shorter than six words throws partway through, is caught below and
                // returns false, leaving the rows added so far.
                AddTagMemoryItem(0, "Product Configuration", new ushort[1] { data[0] },
                    MemoryConversion.TranslateValue(data[0], ProgramConstants.MemoryDataTypes.ProductConfig));

                AddTagMemoryItem(1, "RESERVED", new ushort[1] { data[1] },
                    MemoryConversion.TranslateValue(data[1], ProgramConstants.MemoryDataTypes.Reserved));

                AddTagMemoryItem(2, "Flags", new ushort[1] { data[2] },
                    MemoryConversion.TranslateValue(data[2], ProgramConstants.MemoryDataTypes.Flags_100));

                AddTagMemoryItem(3, "RESERVED", new ushort[1] { data[3] },
                    MemoryConversion.TranslateValue(data[3], ProgramConstants.MemoryDataTypes.Reserved));

                // Temperature takes the top 12 bits of word 4, e.g. 0x6003 gives 15.2°C.
                AddTagMemoryItem(4, "Last Temperature", new ushort[1] { data[4] },
                    MemoryConversion.TranslateValue(data[4], ProgramConstants.MemoryDataTypes.Temperature_100));
                
                // Illuminance is the low nibble of word 4 followed by the top nibble of word 5, an
                // 8-bit value; e.g. 0x6003 and 0x8800 give 0x30 | 0x8 = 0x38 = 56, about 1178 Lux.
                UInt16 upperVal = (UInt16)((data[4] << 4) & 0x00F0);
                UInt16 lowerVal = (UInt16)(data[5] >> 12);
                UInt16 adcReading = (UInt16)(upperVal | lowerVal);

                // The row keeps word number 4 but shows both words' raw data, since its bits span
                // the two.
                AddTagMemoryItem(4, "Last Illuminance", new ushort[2] { data[4], data[5] },
                    MemoryConversion.TranslateValue(adcReading, ProgramConstants.MemoryDataTypes.Light_100)); 
 
                // Humidity uses the low 12 bits of word 5, e.g. 0x8800 gives 2048 and so 50.00%.
                AddTagMemoryItem(5, "Last Humidity", new ushort[1] { data[5] },
                    MemoryConversion.TranslateValue(data[5], ProgramConstants.MemoryDataTypes.Humidity_100)); 
            }
            catch (Exception ex)
            {
                return false;
            }
            
            return true;
        }

        private void AddTagMemoryItem(int wordNumber, string description, 
                                                    UInt16[] dataFoundAtWord, string translatedData, 
                                                    bool wordNumberExtends = false, int extAmount = 0)
        {            
            string strData = "";
            foreach (UInt16 q in dataFoundAtWord)
            {
                strData += q.ToString("X4") + " ";
            }

            // Same row format as the PCT1837 rows: byte address twice the word number, e.g. word 5
            // gives "0Ah".
            _memoryWrapper.Add(new TagMemoryWrapper
            {
                WordNumber = ( wordNumberExtends ? string.Format("{0}-{1}",wordNumber,wordNumber+extAmount) : wordNumber.ToString()),
                WordAddress = (wordNumber * 2).ToString("X2") + "h",
                Description = description,
                WordData = strData,
                TranslatedValue = translatedData
            });
        }
        
        public string GetResultString()
        {
            string retStr = string.Empty;
            foreach (TagMemoryWrapper x in _memoryWrapper)
            {
                retStr += x.Description + ":(" + x.WordData + ")" + x.TranslatedValue + ", ";
            }

            return retStr;
        }
    }
}
