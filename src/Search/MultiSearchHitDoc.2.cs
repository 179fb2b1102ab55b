/*
 * Adds to a hit the id of the index it was found in; the rest of the hit comes from passing an
 * existing HitDoc to the base constructor.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Search
{
    [Serializable]
    internal class MultiSearchHitDoc : HitDoc
    {
        private int _indexId;

        public int IndexId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                int result = _indexId;
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MultiSearchHitDoc(int indexId, HitDoc docInfo)
            : base(docInfo)
        {
            _indexId = indexId;
        }
    }
}
