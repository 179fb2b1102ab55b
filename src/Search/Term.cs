using System;


namespace Zendarel.Search
{
    /// <summary>
    /// 检索词项。对应于索引词项<see cref="Index.Term"/>。
    /// </summary>
    [Serializable]
    public sealed class Term
    {
        private string _field;
        private object _value;

        /// <summary>
        /// 域名
        /// </summary>
        public string FieldName
        {
            get { return _field; }
        }

        /// <summary>
        /// 词项
        /// </summary>
        public object Value
        {
            get { return _value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fieldname">域名</param>
        /// <param name="value">词项</param>
        public Term(string fieldname, object value)
        {
            _field = fieldname;
            _value = value;
        }

        /// <summary>
        /// 重载equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Term t = obj as Term;
            if (t == null)
            {
                return false;
            }
            // Two terms are equal only when both the field name and the value match. The value is
            // compared with its own Equals, so 1 and "1" are different terms.
            return FieldName.Equals(t.FieldName) & Value.Equals(t.Value);
        }

        /// <summary>
        /// 重载哈希
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash is the field name followed by the value's text. Equal terms therefore hash
            // alike. ("ab", "c") and ("a", "bc") also share a hash, and Equals then tells them
            // apart.
            string a = string.Format("{0}{1}", FieldName, Value.ToString());

            return a.GetHashCode();
        }
    }
}
