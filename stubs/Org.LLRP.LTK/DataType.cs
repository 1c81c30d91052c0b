/*
 * Stand-in for the LLRP toolkit (not the real library): its data types. LLRPBitArray holds bits
 * most significant first, UInt16Array 16-bit words, TwoBits a 2-bit field; each reads and writes
 * the hex text the codec and the callers use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Org.LLRP.LTK.LLRPV1.DataType
{
    /// <summary>
    /// A message or field as a sequence of bits, most significant first.
    /// </summary>
    public class LLRPBitArray : List<bool>
    {
        public static LLRPBitArray FromHexString(string hex)
        {
            var bits = new LLRPBitArray();
            foreach (char c in hex ?? string.Empty)
            {
                int nibble = Convert.ToInt32(c.ToString(), 16);
                for (int i = 3; i >= 0; i--)
                    bits.Add(((nibble >> i) & 1) == 1);
            }
            return bits;
        }

        public static LLRPBitArray FromBytes(byte[] bytes)
        {
            var bits = new LLRPBitArray();
            foreach (byte b in bytes)
                for (int i = 7; i >= 0; i--)
                    bits.Add(((b >> i) & 1) == 1);
            return bits;
        }

        /// <summary>
        /// Upper-case hex, four bits a digit; a last partial digit is padded with zero bits.
        /// </summary>
        public string ToHexString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < Count; i += 4)
            {
                int nibble = 0;
                for (int j = 0; j < 4; j++)
                    nibble = (nibble << 1) | (i + j < Count && this[i + j] ? 1 : 0);
                sb.Append(nibble.ToString("X"));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A list of 16-bit words, such as memory read from or written to a tag.
    /// </summary>
    public class UInt16Array
    {
        public List<ushort> data = new List<ushort>();

        public int Count { get { return data.Count; } }

        public ushort this[int index] { get { return data[index]; } }

        public void Add(ushort value)
        {
            data.Add(value);
        }

        /// <summary>
        /// Four hex digits a word, e.g. "0004003C" gives 0x0004 and 0x003C; a shorter last group
        /// is a word of its own, so "04" gives 0x0004. Spaces are ignored.
        /// </summary>
        public static UInt16Array FromHexString(string hex)
        {
            var array = new UInt16Array();
            hex = (hex ?? string.Empty).Replace(" ", "");
            for (int i = 0; i < hex.Length; i += 4)
                array.Add(Convert.ToUInt16(hex.Substring(i, Math.Min(4, hex.Length - i)), 16));
            return array;
        }

        public string ToHexString()
        {
            return string.Concat(data.Select(w => w.ToString("X4")));
        }
    }

    /// <summary>
    /// A 2-bit field, such as a memory bank or a session number.
    /// </summary>
    public class TwoBits
    {
        private readonly ushort _value;

        public TwoBits(ushort value)
        {
            _value = (ushort)(value & 0x3);
        }

        public ushort ToInt()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }

    public static class Util
    {
        public static byte[] ConvertBitArrayToByteArray(LLRPBitArray bits)
        {
            byte[] bytes = new byte[(bits.Count + 7) / 8];
            for (int i = 0; i < bits.Count; i++)
                if (bits[i])
                    bytes[i / 8] |= (byte)(0x80 >> (i % 8));
            return bytes;
        }
    }
}
