/*
 * Removes from a Hits set each hit whose value in one chosen field repeats a value already seen,
 * keeping the first hit for every value in its current order.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Zendarel.Search
{
    [Serializable]
    public class UniqueFilter : IHitsFilter
    {
        private string _field;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UniqueFilter(string field)
        {
            _field = field;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Filter(Hits hits)
        {
            // Keys are the field values seen so far, compared as strings; the stored values are
            // unused.
            Hashtable hashtable = new Hashtable();
            int i = 0;

            while (i < hits.Count)
            {
                string text = hits.GetDoc(i).GetField(_field).Value.ToString();
                bool flag = hashtable.ContainsKey(text);

                if (!flag)
                {
                    hashtable.Add(text, null);
                }
                else
                {
                    hits.HitDocs.RemoveAt(i);
                    // Stepping back cancels the i++ below, so the hit that slid into slot i is
                    // checked next. With values A, B, A, C the second A is removed, and C, now at
                    // index 2, is tested.
                    i--;
                }

                i++;
            }
        }
    }
}
