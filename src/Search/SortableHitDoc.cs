/*
 * A search hit that also carries one field's name and value, set at construction and changeable
 * afterward through the properties.
 */
using System;
using Zendarel.Index;

namespace Zendarel.Search
{
    [Serializable()]
    public class SortableHitDoc : HitDoc
    {
        public string FieldName { get; set; }
        public object FieldValue { get; set; }

        public SortableHitDoc(SequenceDocInfo docInfo, ISearcher searcher, string fieldName, object fieldValue)
            : base(docInfo, searcher)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
        }
    }
}
