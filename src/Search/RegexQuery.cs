/*
 * Holds a term, a boost and RegexOptions for a regular-expression query; the shorter constructors
 * default the boost to 1.0 and the options to Compiled.
 */
using System;
using System.Text.RegularExpressions;

namespace Zendarel.Search
{
    /// <summary>
    /// 表示正则表达式查询
    /// </summary>
    [Serializable]
    public class RegexQuery : Query
    {
        public RegexQuery(Term term)
            : this(term, 1.0f, RegexOptions.Compiled)
        {
        }

        public RegexQuery(Term term, float boost)
            : this(term, boost, RegexOptions.Compiled)
        {
        }

        public RegexQuery(Term term, float boost, RegexOptions options)
            : base(boost)
        {
            this._term = term;
            this._options = options;
        }

        private Term _term = null;

        /// <summary>
        /// 获取查询条件
        /// </summary>
        public Term QueryTerm
        {
            get { return this._term; }
        }

        private RegexOptions _options = RegexOptions.Compiled;

        /// <summary>
        /// 获取正则表达式选项
        /// </summary>
        public RegexOptions Options
        {
            get { return this._options; }
        }

        internal override Query Clone()
        {
            // The clone shares the same Term instance and carries over boost and options.
            return new RegexQuery(_term, Boost, Options);
        }

        /// <summary>
        /// 检查当前实例和另一指定 Object 是否相等。
        /// </summary>
        /// <param name="obj">要与当前实例进行比较的对象。</param>
        /// <returns>如果为 true，则为当前实例，否则为 false。</returns>
        public override bool Equals(object obj)
        {
            // Equality depends only on the term and the options; boost and the negation flag are
            // not compared, and null or another query type gives false.
            if (obj is RegexQuery)
            {
                RegexQuery q = obj as RegexQuery;
                return _term.Equals(q._term) && _options == q.Options;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 返回当前实例的哈希代码。
        /// </summary>
        /// <returns>当前实例的哈希代码。</returns>
        public override int GetHashCode()
        {
            // The hash comes only from the term's hash, rendered as decimal text and hashed again,
            // so queries differing only in options share a hash.
            string text = string.Format("{0}", this._term.GetHashCode());
            return text.GetHashCode();
        }

        public override string ToString()
        {
            // A negated query on field title with value ab.c, default options and boost 1 prints
            // !title:/ab.c/Compiled^1.
            return string.Format("{0}{1}:/{2}/{3}^{4}", IsNOT ? "!" : "", _term.FieldName, _term.Value, _options, Boost);
        }
    }
}
