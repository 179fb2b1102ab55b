using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// Merges one part of several segments into a new directory.
    /// </summary>
    internal interface IDocumentMerger
    {
        void Add(IDocumentAccessor accesser);
        IDocumentAccessor Merge(IDirectory dir);
    }
}
