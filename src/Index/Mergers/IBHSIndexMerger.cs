using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// Merges one part of several segments into a new directory.
    /// </summary>
    internal interface IBHSIndexMerger
    {
        void Add(IBHSIndexAccessor accesser);
        IBHSIndexAccessor Merge(IDirectory dir);
    }
}
