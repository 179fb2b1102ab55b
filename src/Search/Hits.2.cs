/*
 * Wraps a list of HitDoc results and exposes it as a count, an indexer, a non-generic enumeration
 * and per-index document loading, each delegating to that list. SearchTime and OriginalCount are
 * plain values that callers set; nothing here computes them.
 */
using System;
using System.Collections.Generic;

using Zendarel.Documents;

namespace Zendarel.Search
{
    [Serializable]
    public class Hits : System.Collections.IEnumerable
    {
        // the Hits we wrap
        private List<HitDoc> hitdocs;
        private TimeSpan searchtime;
        /// <summary>
        /// Starts at zero and is only changed through the setter; nothing here keeps it equal to
        /// Count.
        /// </summary>
        private int originalcount;

        /// <summary>
        /// The list passed in is stored itself, not copied, so later changes to it show through
        /// Count, the indexer and enumeration.
        /// </summary>
        public Hits(List<HitDoc> hitdocs)
        {
            this.hitdocs = hitdocs;
            searchtime = new TimeSpan(0);
        }

        public Hits()
        {
            hitdocs = new List<HitDoc>();
            searchtime = new TimeSpan(0);
        }

        public Hits(int capacity)
        {
            hitdocs = new List<HitDoc>(capacity);
            searchtime = new TimeSpan(0);
        }

        public List<HitDoc> HitDocs
        {
            get { return hitdocs; }
        }

        public int OriginalCount
        {
            get { return originalcount; }
            set { originalcount = value; }
        }

        public TimeSpan SearchTime
        {
            get { return searchtime; }
            set { searchtime = value; }
        }

        /// <summary>
        /// Loading is delegated to the HitDoc at that position; an index outside 0 to Count-1
        /// throws from the list.
        /// </summary>
        public Document GetDoc(int index)
        {
            return hitdocs[index].GetDoc();
        }

        public Document GetDoc(int index, string[] fieldnames)
        {
            return hitdocs[index].GetDoc(fieldnames);
        }

        public int Count
        {
            get { return hitdocs.Count; }
        }

        public HitDoc this[int index]
        {
            get { return hitdocs[index]; }
        }

        /// <summary>
        /// Changing the list while this enumerator is in use makes the enumerator throw.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return hitdocs.GetEnumerator();
        }
    }
}
