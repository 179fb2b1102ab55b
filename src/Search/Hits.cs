/*
 * Holds the ranked HitDoc list from a search, together with an original result count and the
 * elapsed search time. The list is exposed by index, by enumeration and through GetDoc, which
 * hands off to the HitDoc at that position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zendarel.Documents;
namespace Zendarel.Search
{
    /// <summary> 
    /// 文档搜索结果集
    /// </summary> 
    [Serializable]
    public class Hits : IEnumerable
    {
        //返回的搜索结果
        private List<HitDoc> m_HitDocs;
        //搜索文档的原始结果数
        private int m_OriginalCount;
        //搜索所花的时间
        private TimeSpan m_SearchTimeSpan;
        public Hits(List<HitDoc> hitdocs)
        {
            // The given list is stored as is, not copied, so later changes the caller makes to it
            // show up in these results.
            m_HitDocs = hitdocs;
            m_SearchTimeSpan = new TimeSpan(0);
        }
        public Hits()
        {
            m_HitDocs = new List<HitDoc>();
            m_SearchTimeSpan = new TimeSpan(0);
        }
        public Hits(int capacity)
        {
            m_HitDocs = new List<HitDoc>(capacity);
            m_SearchTimeSpan = new TimeSpan(0);
        }
        //文档的搜索结果排名列表
        public List<HitDoc> HitDocs
        {
            get { return m_HitDocs; }
        }
        //原始结果数
        public int OriginalCount
        {
            // Set separately by callers and left at 0 by every constructor; it can differ from
            // Count, which is the size of the held list.
            get { return m_OriginalCount; }
            set { m_OriginalCount = value; }
        }
        /// <summary>
        /// 搜索所花的时间
        /// </summary>
        public TimeSpan SearchTime
        {
            get { return m_SearchTimeSpan; }
            set { m_SearchTimeSpan = value; }
        }
        /// <summary> 
        /// 获取文档
        /// </summary> 
        /// <param name="index">文档序数</param>
        /// <returns>对应文档序数的文档</returns>
        public Document GetDoc(int index)
        {
            // The index is the rank position in HitDocs; loading the document is left to
            // HitDoc.GetDoc.
            return m_HitDocs[index].GetDoc();
        }
        /// <summary> 
        /// 返回搜索文档指定字段的数据
        /// </summary> 
        /// <param name="index">文档序数</param>
        /// <param name="fieldnames">指定的字段名称列表</param>
        /// <returns>文档</returns>
        public Document GetDoc(int index, string[] fieldnames)
        {
            return m_HitDocs[index].GetDoc(fieldnames);
        }
        public int Count
        {
            get { return m_HitDocs.Count; }
        }
        public HitDoc this[int index]
        {
            get { return m_HitDocs[index]; }
        }
        public IEnumerator GetEnumerator()
        {
            // Enumerates HitDoc entries, not Document objects.
            return m_HitDocs.GetEnumerator();
        }
    }
}
