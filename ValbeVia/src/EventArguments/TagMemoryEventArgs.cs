/*
 * Carries the decoded memory rows of one tag, or null with the reason in Message when the read
 * is still going on or has failed.
 */
using System;
using System.Collections.Generic;
using ValbeVia.Wrappers;

namespace ValbeVia.EventArguments
{
    public class TagMemoryEventArgs : EventArgs
    {
        public TagMemoryEventArgs(List<TagMemoryWrapper> tagMemory, string message, string epc)
        {
            TagMemory = tagMemory;
            Message = message;
            EPC = epc;
        }

        public List<TagMemoryWrapper> TagMemory { get; }
        public string Message { get; }
        public string EPC { get; }
    }
}
