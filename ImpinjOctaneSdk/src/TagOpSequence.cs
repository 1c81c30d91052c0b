/*
 * Op sequences: reads and writes run on the tags a target selects.
 */
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// Selects the tags a sequence runs on: those whose bank holds Data (hex) from BitPointer; no
    /// Data selects every tag.
    /// </summary>
    public class TargetTag
    {
        public MemoryBank MemoryBank { get; set; } = MemoryBank.Epc;
        public ushort BitPointer { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// A read of WordCount words of a bank from WordPointer.
    /// </summary>
    public class TagReadOp : PrimitiveReadParams
    {
    }

    /// <summary>
    /// A write of Data to a bank from WordPointer; Data is kept as the hex WriteData.
    /// </summary>
    public class TagWriteOp : PrimitiveWriteParams
    {
        public TagData Data
        {
            get { return WriteData == null ? null : TagData.FromHexString(WriteData); }
            set { WriteData = value?.ToHexString(); }
        }
    }

    /// <summary>
    /// Ops run on each target tag; ExecutionCount 0 runs them on every round, n runs them n times.
    /// </summary>
    public class TagOpSequence
    {
        public TargetTag TargetTag { get; set; } = new TargetTag();
        public List<PrimitiveParams> Ops { get; } = new List<PrimitiveParams>();
        public ushort ExecutionCount { get; set; }
        internal uint Id { get; set; }
    }
}
