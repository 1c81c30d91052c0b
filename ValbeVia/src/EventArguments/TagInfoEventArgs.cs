/*
 * Carries one inventoried tag from the LLRP manager to the window.
 */
using System;
using ValbeVia.Wrappers;

namespace ValbeVia.EventArguments
{
    public class TagInfoEventArgs : EventArgs
    {
        public TagInfoEventArgs(TagInfoWrapper tagInfo)
        {
            TagInfo = tagInfo;
        }

        public TagInfoWrapper TagInfo { get; }
    }
}
