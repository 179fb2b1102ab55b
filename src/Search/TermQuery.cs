using System;
using Zendarel.Analysis;
using Zendarel.IO;
using Zendarel.Documents;
using Zendarel.Documents.Formatters;

namespace Zendarel.Search
{
    /// <summary>
    /// 表示一个精确查询.
    /// </summary>	
    [Serializable()]
    public class TermQuery : Query
	{
		private Term queryTerm = null;
		/// <summary>
		/// 取要查询的词
		/// </summary>
		internal Term QueryTerm
		{
			get{return queryTerm;}
		}

        /// <summary>
        /// 创建一个新的TermQuery
        /// </summary>
        /// <param name="term">要查询的对象</param>
		public TermQuery(Term term)
			:this(term,1.0f)
		{
		}
        /// <summary>
        /// 创建一个新的TermQuery
        /// </summary>
        /// <param name="term">要查询的对象</param>
        /// <param name="boost">权重</param>
		public TermQuery(Term term,float boost)
			:base(boost)
		{
			queryTerm = term;
		}

        /// <summary>
        /// 查询一个当前TermQuery的复件
        /// </summary>
        /// <returns>一个新的TermQuery.</returns>
		internal override Query	Clone()
		{
			// The clone shares the same Term object and keeps the boost.
			return new TermQuery(QueryTerm,this.Boost);
		}
		#region 重写基类的成员

        /// <summary>
        /// 确定此实例是否与指定的对象(也必须可为对象的唯一约束)相等.
        /// </summary>
        /// <param name="obj">要与当前实例进行比较的对象.</param>
        /// <returns>如果 <paramref name="obj"/> 与当前实例的类型和值相等，则为 true；否则为 false.</returns>
		public override bool Equals(object obj)
		{
			if(obj is TermQuery)
			{
				// Only the term is compared and boost is ignored, so queries that differ only in
				// boost are equal. A null term throws here.
				return this.queryTerm.Equals((obj as TermQuery).queryTerm);
			}
			return false;
		}
        /// <summary>
        /// 对象的哈希代码.
        /// </summary>
        /// <returns>32位签名整数.</returns>
		public override int GetHashCode()
		{
			// Hashes only the term, which keeps it consistent with Equals; a term hash of 42
			// becomes the hash of "term42".
			string str = string.Format("term{0}", this.queryTerm.GetHashCode());
			return str.GetHashCode();
		}

        /// <summary>
        /// 返回一个表示当前对象的字符串.
        /// </summary>
        /// <returns>一个名称+值的字符串</returns>
		public override string ToString()
		{
			return string.Format("{0}{1}:{2}^{3}", IsNOT ? "!" : "", this.queryTerm.FieldName, this.queryTerm.Value, Boost);
		}
		#endregion


	}
}
