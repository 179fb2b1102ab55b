/*
 * Declares a merger of whole segment accessors: sources are passed to Add, and Merge writes into a
 * directory and returns an accessor. DumpSize and DumpDocs are set-only.
 */
using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// Merges full segments into one.
    /// </summary>
    internal interface IIndexMerger
    {
        int MinDocId { get; }
        int Capacity { get; }
        int DumpSize { set; }
        int DumpDocs { set; }

        void Add(IIndexAccessor accesser);
        IIndexAccessor Merge(IDirectory dir);
    }
}
