using System;
using Zendarel.Documents;

namespace Zendarel.Search
{
    /// <summary>
    /// A searcher over one or several indexes: <see cref="IndexSearcher"/>, <see cref="MultiSearcher"/>,
    /// <see cref="ParallelSearcher"/>. Searchers are ordered by <see cref="IComparable.CompareTo"/>.
    /// </summary>
    public interface ISearcher : IComparable, IDisposable
    {
        int MinDocId { get; }

        int DocCount { get; }

        Hits Search(Query query, IHitsScorer scorer);

        Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter);

        Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount);

        Document SelectDoc();

        Document SelectDoc(HitDoc doc);

        Document SelectDoc(HitDoc doc, params string[] fieldnames);
    }
}
