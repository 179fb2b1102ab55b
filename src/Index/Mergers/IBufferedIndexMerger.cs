using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// Merges one part of several segments into a new directory.
    /// </summary>
    internal interface IBufferedIndexMerger
    {
        void Add(IBufferedIndexAccessor accesser);
        IBufferedIndexAccessor Merge(IDirectory dir);
    }
}
