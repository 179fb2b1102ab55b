/*
 * Represents a single search hit: a document id, its own copy of the match positions, a boost, a
 * score and the searcher that produced it. The stored Document is not loaded up front. Each GetDoc
 * overload locks on the hit and asks the searcher's SelectDoc for the document only when nothing
 * is cached or a reload is requested, then keeps the result for later calls. Equals, GetHashCode
 * and CompareTo look only at DocId, so hits with the same id count as equal and a sorted list of
 * hits is ordered by ascending id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Zendarel.Documents;
using Zendarel.Index;

namespace Zendarel.Search
{
    [Serializable]
    public class HitDoc : IComparable
    {
        /// <summary>
        /// Searcher that GetDoc calls to fetch the stored document; SelectDoc is handed this hit
        /// itself.
        /// </summary>
        private ISearcher _searcher;

        private int _docId;

        private List<Position> _positions;

        private float _boost;

        private float _score;

        /// <summary>
        /// Cached result of the last SelectDoc call, null until the first GetDoc. Every overload
        /// shares it, so the field list used by the load that filled it decides what later calls
        /// without reload get back.
        /// </summary>
        private Document _doc;

        internal ISearcher Searcher
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                ISearcher result = _searcher;
                return result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _searcher = value;
            }
        }

        public int DocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                int result = _docId;
                return result;
            }
        }

        public List<Position> Positions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                List<Position> result = _positions;
                return result;
            }
        }

        public float Boost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                float result = _boost;
                return result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _boost = value;
            }
        }

        public float Score
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                float result = _score;
                return result;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _score = value;
            }
        }

        /// <summary>
        /// Gives the hit a default score of 1, unlike the IndexDocInfo and SequenceDocInfo
        /// constructors, which leave the score at 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitDoc(int docId, List<Position> positions, float boost, ISearcher searcher)
            : this(docId, positions, boost, 1f, searcher)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitDoc(int docId, List<Position> positions, float boost, float score, ISearcher searcher)
        {
            _boost = 1f;
            _score = 0f;
            _doc = null;
            _docId = docId;
            // A new list is built from the argument, so later adds or removals on the caller's
            // list do not change this hit's positions.
            _positions = new List<Position>(positions);
            _boost = boost;
            _score = score;
            _searcher = searcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitDoc(IndexDocInfo docInfo, ISearcher searcher)
        {
            _boost = 1f;
            _score = 0f;
            _doc = null;
            // Score is never assigned here, so it stays at the 0 set just above until a caller
            // sets Score.
            _docId = docInfo.DocId;
            _positions = new List<Position>(docInfo.Positions);
            _boost = docInfo.Boost;
            _searcher = searcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitDoc(SequenceDocInfo docInfo, ISearcher searcher)
        {
            _boost = 1f;
            _score = 0f;
            _doc = null;
            _docId = docInfo.DocId;
            // Starts with an empty positions list; only the id and the boost are taken from
            // docInfo.
            _positions = new List<Position>();
            _boost = docInfo.Boost;
            _searcher = searcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Document GetDoc()
        {
            bool flag = default(bool);
            Document result;
            HitDoc obj = default(HitDoc);
            try
            {
                // Locking on the instance joins the null check and the SelectDoc call into one
                // step, so two threads asking at once cause a single fetch and get the same
                // Document.
                Monitor.Enter((object)(obj = this), ref flag);
                bool flag2 = _doc == null;
                if (flag2)
                {
                    _doc = _searcher.SelectDoc(this);
                }
                result = _doc;
            }
            finally
            {
                // flag is true only if Monitor.Enter actually took the lock, so Exit is never
                // called for a lock that was not acquired.
                bool flag2 = flag;
                if (flag2)
                {
                    Monitor.Exit((object)obj);
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Document GetDoc(bool reload)
        {
            bool flag = default(bool);
            Document result;
            HitDoc obj = default(HitDoc);
            try
            {
                Monitor.Enter((object)(obj = this), ref flag);
                // A reload of true fetches again even when a document is cached, and the new one
                // replaces the cache for all later calls.
                bool flag2 = _doc == null || reload;
                if (flag2)
                {
                    _doc = _searcher.SelectDoc(this);
                }
                result = _doc;
            }
            finally
            {
                bool flag2 = flag;
                if (flag2)
                {
                    Monitor.Exit((object)obj);
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Document GetDoc(params string[] fieldnames)
        {
            bool flag = default(bool);
            Document result;
            HitDoc obj = default(HitDoc);
            try
            {
                Monitor.Enter((object)(obj = this), ref flag);
                // When a document is already cached, fieldnames is ignored: after GetDoc() loads
                // everything, GetDoc("title") returns that full cached document rather than a
                // title-only one.
                bool flag2 = _doc == null;
                if (flag2)
                {
                    _doc = _searcher.SelectDoc(this, fieldnames);
                }
                result = _doc;
            }
            finally
            {
                bool flag2 = flag;
                if (flag2)
                {
                    Monitor.Exit((object)obj);
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Document GetDoc(bool reload, params string[] fieldnames)
        {
            bool flag = default(bool);
            Document result;
            HitDoc obj = default(HitDoc);
            try
            {
                Monitor.Enter((object)(obj = this), ref flag);
                // A missing cache or a reload triggers a fetch limited to fieldnames. Its result
                // becomes the cache, so a later GetDoc() without reload returns this possibly
                // narrower document.
                bool flag2 = _doc == null || reload;
                if (flag2)
                {
                    _doc = _searcher.SelectDoc(this, fieldnames);
                }
                result = _doc;
            }
            finally
            {
                bool flag2 = flag;
                if (flag2)
                {
                    Monitor.Exit((object)obj);
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // Only DocId is compared; positions, boost, score and searcher play no part.
            bool result = DocId.Equals((obj as HitDoc).DocId);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            int result = DocId.GetHashCode();
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
        {
            // Orders by DocId alone, so hits with ids 7, 3 and 5 sort as 3, 5, 7 whatever their
            // scores.
            int result = DocId.CompareTo((obj as HitDoc).DocId);
            return result;
        }
    }
}
