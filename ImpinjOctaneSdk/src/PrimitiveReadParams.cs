/*
 * Holds the memory bank and word range for a primitive tag read, and Clone returns a separate copy
 * built by the copy constructor.
 */
using System;

namespace Impinj.OctaneSdk
{
    public class PrimitiveReadParams : PrimitiveParams
    {
        #region MemberVariables
        private MemoryBank _memoryBank;
        private Int32 _wordPointer;
        private Int32 _wordCount;
        #endregion
        public MemoryBank MemoryBank { get { return _memoryBank; } set { _memoryBank = value; } }
        public int WordPointer { get { return _wordPointer; } set { _wordPointer = value; } }
        public int WordCount { get { return _wordCount; } set { _wordCount = value; } }

        /// <summary>
        /// With no bank and zero pointer and count, a fresh instance describes an empty read.
        /// </summary>
        public PrimitiveReadParams()
        {
            MemoryBank = MemoryBank.None;
            WordPointer = 0;
            WordCount = 0;
        }
        /// <summary>
        /// Copies all three values one by one, and a null argument throws NullReferenceException.
        /// </summary>
        public PrimitiveReadParams(PrimitiveReadParams primitiveReadParams)
        {
            MemoryBank = primitiveReadParams.MemoryBank;
            WordPointer = primitiveReadParams.WordPointer;
            WordCount = primitiveReadParams.WordCount;
        }

        public override object Clone()
        {
            return new PrimitiveReadParams(this);
        }
    }
}
