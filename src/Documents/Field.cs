/*
 * An immutable, serialisable field: name, value and attribute flags are set once in the
 * constructor and only read afterwards; the two-argument constructor passes 0, meaning no flags at
 * all.
 */
using System;

namespace Zendarel.Documents
{
    /// <summary>
    /// 文档字段
    /// </summary>
    [Serializable]
    public class Field
    {
        private readonly string name;
        private readonly object value;
        private readonly FieldAttributes attribute;

        /// <summary>
        /// 只存储的字段
        /// </summary>
        public Field(string name, object value)
            : this(name, value, 0)
        {
        }

        /// <summary>
        /// Nothing is checked here: null names or values, and any mix of flags, are kept as given.
        /// </summary>
        public Field(string name, object value, FieldAttributes attribute)
        {
            this.name = name;
            this.value = value;
            this.attribute = attribute;
        }

        /// <summary>字段名</summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>字段值</summary>
        public object Value
        {
            get { return value; }
        }

        /// <summary>字段属性</summary>
        public FieldAttributes Attribute
        {
            get { return attribute; }
        }
    }
}
