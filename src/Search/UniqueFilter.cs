/*
 * Removes hits whose named stored field repeats a value already seen, keeping the first hit for
 * each value in the order of the hits.
 */
using System;
using Zendarel.Documents;
using System.Collections;

namespace Zendarel.Search
{
    /// <summary>
    /// 具有唯一性的过滤器
    /// </summary>
    [Serializable]
    public class UniqueFilter:IHitsFilter
    {
        #region 成员变量 说明
        private string field;
        #endregion

        #region 构造函数 说明
        /// <summary>
        /// 实例化类对象
        /// </summary>
        /// <param name="field">去除重复的基准域</param>
        public UniqueFilter(string field)
        {
            this.field = field;
        }
        #endregion

        #region 过滤函数 说明
        /// <summary>
        /// 去除重复的HitDoc
        /// </summary>
        /// <param name="hits">命中集合</param>
        public void Filter(Hits hits)
        {
            // Used as a set of the string values seen so far; the stored values are null.
            Hashtable ht = new Hashtable();			// 记录集合
            for (int i = 0;i < hits.Count;i++)
            {
                string content = hits.GetDoc(i).GetField(this.field).Value.ToString();
                if (!ht.ContainsKey(content))	// 如果记录集合不存在该内容
                {
                    ht.Add(content, null);
                }
                else // 如果记录集合已经存在该内容
                {
                    hits.HitDocs.RemoveAt(i);
                    // Steps back because RemoveAt shifts the next hit into slot i. Example: for
                    // values a, b, a, c the third hit is removed and c is checked next.
                    i--;
                }
            }
        }
        #endregion

        public override string ToString()
        {
            return string.Format("UniqueFilter({0})", this.field);
        }
    }
}
