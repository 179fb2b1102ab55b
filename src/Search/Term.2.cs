using System;

namespace Zendarel.Search
{
    /// <summary>
    /// Encapsulates a Term, the basic unit for searching.<br/>注意：此类可被序列化，请不要修改其中定义的字段名。
    /// </summary>
    [Serializable]
    public sealed class Term
    {
        /// <summary>
        /// Constructs a Term with the given field and value.<br/>初始化类 Term 的新实例。
        /// </summary>
        /// <param name="fieldname">要搜索的字段的名称</param>
        /// <param name="value">要搜索的对象</param>
        public Term(string fieldname, object value)
        {
            this.fieldName = fieldname;
            this.value = value;
        }
        private string fieldName;
        private object value;
        /// <summary>
        /// Returns the field name for this term.<br/>获取要搜索的字段名称
        /// </summary>
        public string FieldName { get { return fieldName; } }
        /// <summary>
        /// Returns the value of this term.<br/>获取要搜索的对象
        /// </summary>
        public object Value { get { return value; } }
        /// <summary>
        /// Override the Equals method.<br/>重写 Equals 方法。
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null or non-Term argument compares unequal.
            Term o = obj as Term;
            if (o == null)
                return false;
            // Value uses its own Equals, so a boxed 5 and 5L differ.
            return this.FieldName.Equals(o.FieldName) &&
                this.Value.Equals(o.Value);
        }
        /// <summary>
        /// Override the GetHashCode method.<br/>重写 GetHashCode 方法。
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is taken from the text "field:value", so Term("title", 5) hashes "title:5".
            // Value's ToString must agree with its Equals for equal terms to hash alike.
            return string.Format("{0}:{1}", FieldName,
                Value.ToString()).GetHashCode();
        }
    }
}
