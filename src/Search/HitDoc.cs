/*
 * Records one search hit: a document number, its match positions, a boost, a score and the
 * searcher that can load the stored document. Equality, hashing and ordering use only the document
 * number, so hits for the same document compare equal whatever their scores. The stored document
 * is fetched lazily through the searcher and cached in the hit. Whichever GetDoc overload loads it
 * first fixes which fields the cache holds until a reload is asked for.
 */
using System;
using System.Collections.Generic;
using Zendarel.Index;
using Zendarel.Documents;

namespace Zendarel.Search
{
    /// <summary>
    /// 记录查询命中的文档
    /// </summary>
    [Serializable]
    public class HitDoc:IComparable
    {
        #region 成员变量
        /// <summary>
        /// Every GetDoc overload calls SelectDoc on this searcher.
        /// </summary>
        private ISearcher searcher=null;
        private int docId;
        private List<Position> positions;
        private float boost = 1f;
        private float score = 0f;
        /// <summary>
        /// Cache for the loaded document, guarded by lock(this) in the GetDoc overloads.
        /// </summary>
        private Document docnode = null;
        #endregion

        #region 成员属性
        /// <summary>
        /// Searcher对象
        /// </summary>
        internal ISearcher Searcher
        {
            get { return searcher; }
            set { searcher = value; }
        }

        /// <summary>
        /// 文档的编号
        /// </summary>
        public int DocId
        {
            get { return docId; }
        }

        /// <summary>
        /// 命中的位置信息
        /// </summary>
        public List<Position> Positions
        {
            get { return positions; }
        }

        /// <summary>
        /// 文档的权重
        /// </summary>
        public float Boost
        {
            get { return boost; }
            set { boost = value; }
        }

        /// <summary>
        /// 文档的相关度
        /// </summary>
        public float Score
        {
            get { return score; }
            set { score = value; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 实例化对象
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <param name="positions">匹配信息</param>
        /// <param name="boost">权重</param>
        public HitDoc(int docId, List<Position> positions, float boost, ISearcher searcher)
            : this(docId,  positions,  boost, 1f, searcher) { }

        /// <summary>
        /// The position list is copied, so later changes to the caller's list do not reach this
        /// hit, though the Position items themselves are shared. The four-argument overload passes
        /// score 1.
        /// </summary>
        public HitDoc(int docId, List<Position> positions, float boost, float score, ISearcher searcher)
        {
            this.docId = docId;
            this.positions = new List<Position>(positions);
            this.boost = boost;
            this.score = score;
            this.searcher = searcher;
        }

        /// <summary>
        /// A hit with no positions and boost 1, such as one of a NOT result.
        /// </summary>
        public HitDoc(int docId, float score, ISearcher searcher)
            : this(docId, new List<Position>(), 1f, score, searcher) { }

        /// <summary>
        /// A copy of another hit, with its own position list.
        /// </summary>
        public HitDoc(HitDoc other)
            : this(other.docId, other.positions, other.boost, other.score, other.searcher) { }

        /// <summary>
        /// Score is left at 0 here and in the SequenceDocInfo overload, unlike the four-argument
        /// constructor, which gives 1; the sequence form also starts with no positions.
        /// </summary>
        public HitDoc(IndexDocInfo docInfo, ISearcher searcher)
        {
            this.docId = docInfo.DocId;
            this.positions = new List<Position>(docInfo.Positions);
            this.boost = docInfo.Boost;
            this.searcher = searcher;
        }

        public HitDoc(SequenceDocInfo docInfo, ISearcher searcher)
        {
            this.docId = docInfo.DocId;
            this.positions = new List<Position>();
            this.boost = docInfo.Boost;
            this.searcher = searcher;
        }
        #endregion

        #region 成员方法
        /// <summary>
        /// 得到命中的文档对象
        /// </summary>
        /// <returns>命中的文档信息</returns>
        public virtual Document GetDoc()
        {
            lock (this)
            {
                if (docnode == null)
                {
                    docnode = searcher.SelectDoc(this);
                }
                return docnode;
            }
        }

        /// <summary>
        /// When reload is true, SelectDoc is called again and replaces the cached document.
        /// </summary>
        public virtual Document GetDoc(bool reload)
        {
            lock (this)
            {
                if (docnode == null || reload)
                {
                    docnode = searcher.SelectDoc(this);
                }
                return docnode;
            }
        }

        /// <summary>
        /// Loads only the named fields on the first call. If a document is already cached, it is
        /// returned unchanged, and a later parameterless GetDoc returns this partial one.
        /// </summary>
        public virtual Document GetDoc(params string[] fieldnames)
        {
            lock (this)
            {
                if (docnode == null)
                {
                    docnode = searcher.SelectDoc(this, fieldnames);
                }
                return docnode;
            }
        }

        public virtual Document GetDoc(bool reload, params string[] fieldnames)
        {
            lock (this)
            {
                if (docnode == null || reload)
                {
                    docnode = searcher.SelectDoc(this, fieldnames);
                }
                return docnode;
            }
        }

        /// <summary>
        /// Matches on DocId alone; null or a non-HitDoc gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            HitDoc other = obj as HitDoc;
            return other != null && DocId.Equals(other.DocId);
        }

        public override int GetHashCode()
        {
            return DocId.GetHashCode();
        }

        #region IComparable 成员

        /// <summary>
        /// Orders ascending by DocId; a null or non-HitDoc argument makes the as-cast yield null,
        /// and the member access then throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return DocId.CompareTo((obj as HitDoc).DocId);
        }

        #endregion
        #endregion
    }
}
