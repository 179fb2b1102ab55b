/*
 * Trims a Hits result down to one page: it drops the first m_Index hits and then keeps at most
 * m_Count of the rest. Equality and the hash code both come from those two numbers, so filters for
 * the same page compare equal.
 */
using System;

namespace Zendarel.Search
{
    [Serializable]
    public class PageFilter : IHitsFilter
    {
        public PageFilter(int index, int count)
        {
            this.m_Index = index;
            this.m_Count = count;
        }

        #region IHitsFilter 成员
        public void Filter(Hits hits)
        {
            lock (this)
            {
                // 过滤起始编号
                int len = this.m_Index < hits.Count ? this.m_Index : hits.Count;
                hits.HitDocs.RemoveRange(0, len);

                // 过滤数目
                if (hits.Count > this.m_Count)
                {
                    hits.HitDocs.RemoveRange(this.m_Count, hits.Count - this.m_Count);
                }
            }
        }
        #endregion

        #region 重写了Object的几个方法
        //保证HitsFilter不会被添加重复
        public override bool Equals(object obj)
        {
            PageFilter filter = obj as PageFilter;
            if (filter == null)
            {
                return false;
            }

            // Both fields must match; the non-short-circuit & still gives the same result here.
            return m_Index.Equals(filter.m_Index) & m_Count.Equals(filter.m_Count);
        }

        public override int GetHashCode()
        {
            // The hash is built from an "index:count" string, so equal filters hash alike.
            string tmpStr = string.Format("{0}:{1}", this.m_Index, this.m_Count);
            return tmpStr.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("PageFilter({0}, {1})", this.m_Index, this.m_Count);
        }
        #endregion

        #region 成员声明 / 定义
        int m_Index;//起始编号
        int m_Count;//记录条数
        #endregion
    }
}
