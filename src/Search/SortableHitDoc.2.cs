/*
 * Extends HitDoc with a field name and that field's value, so a hit carries the key it can be
 * sorted on. Both are set by the constructor and can be changed afterwards, while the document
 * info and searcher go to the HitDoc base.
 */
using System;
using System.Runtime.CompilerServices;
using Zendarel.Index;

namespace Zendarel.Search
{
    /// <summary>
    /// A HitDoc that has additional field/value
    /// properties useful for sorting.
    /// </summary>
    [Serializable]
    public class SortableHitDoc : HitDoc
    {
        public string FieldName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public object FieldValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SortableHitDoc(SequenceDocInfo docInfo, ISearcher searcher, string fieldName, object fieldValue)
          : base(docInfo, searcher)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
        }
    }
}
