using System.Collections.Generic;

namespace Zendarel.Search
{
    /// <summary>
    /// Orders hits in place; <see cref="MultiSorter"/> chains sorters through Compare.
    /// </summary>
    public interface IHitsSorter : IComparer<HitDoc>
    {
        void Sort(Hits hits);
    }
}
