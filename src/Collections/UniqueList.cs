using System;
using System.Collections.Generic;
using System.Reflection;
using Zendarel.Exceptions;

namespace Zendarel.Collections
{
    [Serializable()]
    public class UniqueList<T> : List<T>, IList<T>
    {
        #region """私有域"""
        /// <summary>
        /// Used as a key set; its values are always null.
        /// </summary>
        private IDictionary<Object, Object> _dict;
        private String _uniqueField;
        #endregion

        #region """属性"""
        public string UniqueField
        {
            get { return _uniqueField; }
            private set { _uniqueField = value; }
        }

        #endregion

        #region """构造函数"""
        /// <summary>
        /// Without a UniqueField, Add refuses every item, while IList&lt;T&gt;.Add takes every item.
        /// </summary>
        public UniqueList()
        {
            _dict = new Dictionary<Object, Object>();
        }

        public UniqueList(String uniqueField)
        {
            _dict = new Dictionary<Object, Object>();
            this.UniqueField = uniqueField;
        }

        public UniqueList(String uniqueField, int capacity)
            : base(capacity)
        {
            _dict = new Dictionary<Object, Object>();
            this.UniqueField = uniqueField;
        }


        #endregion

        #region """公共方法"""

        /// <summary>
        /// Hides List.Add instead of overriding it. Calls through a List&lt;T&gt; reference, and
        /// AddRange or Insert, skip both the check and the key set.
        /// </summary>
        public new void Add(T item)
        {
            if (String.IsNullOrEmpty(this.UniqueField))
            {
                throw new ZendarelCollectionException();
            }
            lock (this)
            {
                // UniqueField must name a public property of T, read by reflection on every Add.
                PropertyInfo pi = typeof(T).GetProperty(this.UniqueField);
                Object key = pi.GetValue(item, null);
                if (_dict.ContainsKey(key) && this.Exists(x => Object.Equals(pi.GetValue(x, null), key)))
                {
                    throw new ZendarelCollectionException();
                }
                else
                {
                    base.Add(item);
                    _dict[key] = null;
                }
            }
        }

        /// <summary>
        /// Checked as Add where a UniqueField is set; a list without one, as Document's fields, takes every item.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            if (String.IsNullOrEmpty(this.UniqueField)) base.Add(item); else Add(item);
        }
        #endregion
    }
}
