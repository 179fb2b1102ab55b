/*
 * Wraps a copy of a hit, with its own position list, together with the number of the index that
 * produced it.
 */
using System;
using Zendarel.Documents;

namespace Zendarel.Search
{
    /// <summary>
    /// 以类的形式封装一个查询时的命中文档对象
    /// MultiSearcher专用
    /// </summary>
    [Serializable]
    internal class MultiSearchHitDoc:HitDoc
    {
        private int indexId;
        public int IndexId { get { return indexId; } }

        public MultiSearchHitDoc(int indexId, HitDoc docInfo)
            : base(docInfo)
        {
            this.indexId = indexId;
        }
    }
}
