/*
 * Orders search hits by a chain of sorters. Sort hands the hit list to List.Sort with this object
 * as comparer. Compare asks each sorter in turn until one gives a nonzero result, and ties fall
 * back to document id so the order is fully determined. Equality, hashing and the string form all
 * depend on the sorters and their order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zendarel.Search
{
    /// <summary>
    /// 多种排序器结合的排序器
    /// </summary>
    [Serializable]
    public class MultiSorter : IHitsSorter, IComparer<HitDoc>
    {
        #region constructor
        IHitsSorter[] _sorters;
        public MultiSorter(params IHitsSorter[] sorters)
        {
            this._sorters = sorters;
        }
        #endregion

        #region IHitsSorter 成员

        /// <summary>
        /// Sorts hits.HitDocs in place. List.Sort is not stable, which is why the final DocId
        /// comparison matters for ties.
        /// </summary>
        public void Sort(Hits hits)
        {
            hits.HitDocs.Sort(this);
        }
        #endregion

        #region IComparer<HitDoc> 成员

        public int Compare(HitDoc x, HitDoc y)
        {
            foreach (IHitsSorter sorter in this._sorters)
            {
                int ret = sorter.Compare(x, y);
                if (ret != 0)
                    return ret;
            }
            // Used only when every sorter reports equal. The lower DocId comes first.
            return x.DocId.CompareTo(y.DocId);
        }

        #endregion

        #region object
        public override bool Equals(object obj)
        {
            // Two instances are equal only when they hold the same number of sorters and the
            // sorters are pairwise equal in the same positions.
            IHitsSorter[] ss = obj is MultiSorter ? ((MultiSorter)obj)._sorters : null;
            if (ss == null)
                return false;
            if (ss.Length == this._sorters.Length)
            {
                for (int i = 0; i < ss.Length; i++)
                {
                    if (!ss[i].Equals(this._sorters[i]))
                        return false;
                }
                return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Builds the sorters' hash codes into a string separated by "|", then hashes that
            // string. Sorter codes 5 and 7 give "5|7", so order affects the result.
            string s = "";
            for (int i = 0; i < this._sorters.Length - 1; i++)
            {
                s += this._sorters[i].GetHashCode();
                s += "|";
            }
            s += this._sorters[this._sorters.Length - 1].GetHashCode();
            return s.GetHashCode();
        }

        public override string ToString()
        {
            // Example result: "MultiSorter(A, B)", using each sorter's own ToString.
            return string.Format("MultiSorter({0})", string.Join<IHitsSorter>(", ", this._sorters));
        }
        #endregion
    }
}
