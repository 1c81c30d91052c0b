/*
 * The results of op sequences on tags: read data and write outcomes.
 */
using System.Collections.Generic;

namespace Impinj.OctaneSdk
{
    /// <summary>
    /// The outcome of a write, numbered as the C1G2 write results of LLRP.
    /// </summary>
    public enum WriteResultStatus
    {
        Success = 0,
        TagMemoryOverrunError = 1,
        TagMemoryLockedError = 2,
        InsufficientPower = 3,
        NonspecificTagError = 4,
        NoResponseFromTag = 5,
        NonspecificReaderError = 6,
        IncorrectPasswordError = 7,
    }

    /// <summary>
    /// The result of one op of a sequence on one tag.
    /// </summary>
    public class TagOpResult
    {
        public Tag Tag { get; set; }
    }

    public class TagReadOpResult : TagOpResult
    {
        public TagData Data { get; set; }
    }

    public class TagWriteOpResult : TagOpResult
    {
        public WriteResultStatus Result { get; set; }
        public ushort NumWordsWritten { get; set; }
    }

    /// <summary>
    /// The op results of one report.
    /// </summary>
    public class TagOpReport
    {
        public List<TagOpResult> Results { get; } = new List<TagOpResult>();
    }
}
