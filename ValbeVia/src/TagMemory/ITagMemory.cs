/*
 * A tag model's USER memory decoder: InitializeData decodes the words read from the tag into the
 * display rows of TagMemoryList, and WordCount is how many words the model holds.
 */
using System.Collections.Generic;
using ValbeVia.Wrappers;

namespace ValbeVia.TagMemory
{
    public interface ITagMemory
    {
        int WordCount { get; }
        List<TagMemoryWrapper> TagMemoryList { get; }
        bool InitializeData(List<ushort> data);
    }
}
