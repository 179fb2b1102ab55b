/*
 * Keeps a List<T> in which no two items share the value of the property named by UniqueField. Add
 * reads that property by reflection and rejects a repeated value with ZendarelCollectionException.
 * It records each accepted value as a key in m_fieldValueSet. Because Add hides the base method
 * rather than overriding it, only calls made through a UniqueList<T> reference reach this check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zendarel.Exceptions;

namespace Zendarel.Collections
{
    /// <summary>
    /// 指定某个字段为唯一字段的可筛选重复项的列表
    /// </summary>
    [Serializable]
    public class UniqueList<T> : List<T>
    {
        private IDictionary<object, object> m_fieldValueSet;

        public string UniqueField
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UniqueList(string uniqueField)
        {
            m_fieldValueSet = new Dictionary<object, object>();
            UniqueField = uniqueField;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UniqueList(string uniqueField, int capacity)
            : base(capacity)
        {
            m_fieldValueSet = new Dictionary<object, object>();
            UniqueField = uniqueField;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public new void Add(T item)
        {
            if (string.IsNullOrEmpty(UniqueField))
            {
                throw new ZendarelCollectionException();
            }
            lock (this)
            {
                PropertyInfo propInfo = typeof(T).GetProperty(UniqueField);
                object uniqueFieldValue = propInfo.GetValue(item, null);
                if (m_fieldValueSet.ContainsKey(uniqueFieldValue))
                {
                    throw new ZendarelCollectionException();
                }
                // The item is appended before its value is recorded. The check and both inserts
                // run under the same lock, so a concurrent Add cannot slip in between them.
                base.Add(item);
                m_fieldValueSet.Add(uniqueFieldValue, null);
            }
        }
    }
}
