/*
 * Stand-in for the LLRP toolkit (not the real library): its data types.
 */
using System.Collections.Generic;

namespace Org.LLRP.LTK.LLRPV1.DataType
{
    /// <summary>
    /// A message or field as a sequence of bits, most significant first.
    /// </summary>
    public class LLRPBitArray : List<bool>
    {
    }
}
