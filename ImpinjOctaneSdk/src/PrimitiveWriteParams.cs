using System;

using Impinj.OctaneSdk.Internals;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// PrimitiveWriteParams defines the operational parameters associated with
    /// primitive write operations. Use one of the classes derived from PrimitiveWriteParams
    /// as required for RunPrimitiveOperations invocation.
    /// </summary>
    public class PrimitiveWriteParams: PrimitiveParams
    {
        // Private members
        private MemoryBank memoryBank;
        private int wordPointer;
        private string writeData;
        private bool isBlockWriteUsed;
        private int blockWriteWordCount;

        /// <summary>
        /// Specifies the memory bank to use.
        /// </summary>
        public MemoryBank MemoryBank
        {
            get { return this.memoryBank; }
            set { this.memoryBank = value; }
        }

        /// <summary>
        /// Specifies, in 16-bit words, the starting location from the beginning of the memory bank.
        /// </summary>
        public Int32 WordPointer
        {
            get { return this.wordPointer; }
            set { this.wordPointer = value; }
        }

        /// <summary>
        /// Specifies the data to be written. Must be of 4 character length for each word specified in block write count or as the length of the data for the write.
        /// </summary>
        public string WriteData
        {
            get { return this.writeData; }
            set { this.writeData = value; }
        }

        /// <summary>
        /// Allows for the use of block write.
        /// </summary>
        public bool IsBlockWriteUsed
        {
            get { return this.isBlockWriteUsed; }
            set { this.isBlockWriteUsed = value; }
        }

        /// <summary>
        /// Specifies the number of words to program with a block write.
        /// </summary>
        public Int32 BlockWriteWordCount
        {
            get { return this.blockWriteWordCount; }
            set { this.blockWriteWordCount = value; }
        }

        /// <summary>
        /// Simple constructor
        /// </summary>
        public PrimitiveWriteParams()
        {
            // Defaults are no memory bank, offset 0, no data and block write off. The block word
            // count starts at 1 rather than 0.
            this.MemoryBank = Impinj.OctaneSdk.MemoryBank.None;
            this.WordPointer = 0;
            this.WriteData = null;
            this.IsBlockWriteUsed = false;
            // The setters accept any value; this class makes no range or length check on the
            // pointer, count or data.
            this.BlockWriteWordCount = 1;
        }


        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="primitiveWriteParams">Object from which to copy.</param>
        public PrimitiveWriteParams(PrimitiveWriteParams primitiveWriteParams)
        {
            this.MemoryBank = primitiveWriteParams.MemoryBank;
            this.WordPointer = primitiveWriteParams.WordPointer;
            // Sharing the string reference is fine because strings are immutable; later changes to
            // either object do not affect the other.
            this.WriteData = primitiveWriteParams.WriteData;
            this.IsBlockWriteUsed = primitiveWriteParams.IsBlockWriteUsed;
            this.BlockWriteWordCount = primitiveWriteParams.BlockWriteWordCount;
        } // end Constructor


        public override object Clone()
        {
            // Clone copies through the copy constructor, so the copy has the same five fields and
            // can be changed without affecting the original.
            return new PrimitiveWriteParams(this);
        }

    } // end class PrimitiveWriteParams

} // end namespace Impinj.OctaneSdk
