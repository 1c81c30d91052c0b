/*
 * Tag data as 16-bit words: an EPC, data read from a tag or data to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Data read from or written to a tag, such as its EPC, as 16-bit words. ToString gives the
    /// words as four hex digits each, separated by spaces.
    /// </summary>
    public class TagData
    {
        private readonly List<ushort> _words;

        private TagData(IEnumerable<ushort> words)
        {
            _words = words.ToList();
        }

        public static TagData FromWord(ushort word)
        {
            return new TagData(new[] { word });
        }

        public static TagData FromWordList(IEnumerable<ushort> words)
        {
            return new TagData(words);
        }

        /// <summary>
        /// Two bytes a word, high byte first; an odd last byte fills the high half of a word.
        /// </summary>
        public static TagData FromByteArray(byte[] bytes)
        {
            var words = new List<ushort>();
            for (int i = 0; i < bytes.Length; i += 2)
                words.Add((ushort)((bytes[i] << 8) | (i + 1 < bytes.Length ? bytes[i + 1] : 0)));
            return new TagData(words);
        }

        /// <summary>
        /// Four hex digits a word; spaces are ignored.
        /// </summary>
        public static TagData FromHexString(string hex)
        {
            hex = hex.Replace(" ", "");
            return new TagData(Enumerable.Range(0, hex.Length / 4).Select(i => Convert.ToUInt16(hex.Substring(i * 4, 4), 16)));
        }

        public List<ushort> ToList()
        {
            return new List<ushort>(_words);
        }

        public string ToHexString()
        {
            return string.Concat(_words.Select(w => w.ToString("X4")));
        }

        public override string ToString()
        {
            return string.Join(" ", _words.Select(w => w.ToString("X4")));
        }
    }
}
