/*
 * Decodes words read from a PCT1837 tag into display rows and a one-line summary. InitializeData
 * must run first: it appends rows for the last temperature and the count through AddTagMemoryItem.
 * GetResultString then joins whatever rows exist. Rows are only ever appended, so a second
 * InitializeData call duplicates them.
 */
using System;
using System.Collections.Generic;
using ValbeVia.Wrappers;

namespace ValbeVia.TagMemory
{
    public class PCT1837Memory : ITagMemory
    {
        DateTime _startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private List<TagMemoryWrapper> _memoryWrapper;
        public List<TagMemoryWrapper> TagMemoryList { get { return _memoryWrapper; } }

        public PCT1837Memory()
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
                // Only words 3 and 4 are read; a list with fewer than five words throws inside the
                // try and returns false, keeping any row already added.
                AddTagMemoryItem(3, "Last Temperature", new ushort[1] { data[3] },
                    MemoryConversion.TranslateValue(data[3], ProgramConstants.MemoryDataTypes.Temperature_1837));

                // The count is the high byte of word 4, e.g. 0x0A03 gives "10".
                AddTagMemoryItem(4, "Count", new ushort[1] { data[4] },
                    (data[4] >> 8).ToString());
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

            // The byte address is twice the word number in hex, e.g. word 3 gives "06h"; each raw
            // word prints as four hex digits followed by a space.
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
                // Every entry, including the last, ends with ", ".
                retStr += x.Description + ":(" + x.WordData + ")" + x.TranslatedValue + ", ";
            }

            return retStr;
        }
    }
}
