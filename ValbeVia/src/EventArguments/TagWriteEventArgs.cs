/*
 * Carries the outcome of a write to one tag's memory, with the reason in Message.
 */
using System;

namespace ValbeVia.EventArguments
{
    public class TagWriteEventArgs : EventArgs
    {
        public TagWriteEventArgs(string epc, bool success, string message)
        {
            EPC = epc;
            Success = success;
            Message = message;
        }

        public string EPC { get; }
        public bool Success { get; }
        public string Message { get; }
    }
}
