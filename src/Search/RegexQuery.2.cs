using System;
using System.Text.RegularExpressions;

namespace Zendarel.Search
{
	/// <summary>
	/// 实现支持正则表达式检索
	/// </summary>
	[Serializable]
	public class RegexQuery : Query
	{
		private Term m_term;
		private RegexOptions m_options;

		/// <summary>
		/// 使用规则表达式查询构造器初始化构造一个 RegexQuery实例
		/// </summary>
		/// <param name="term"></param>
		public RegexQuery(Term term) :this(term, 1, RegexOptions.Compiled)
		{}
		
		/// <summary>
		/// 使用规则表达式查询构造器和提升值初始化构造一个 RegexQuery实例
		/// </summary>
		/// <param name="term"></param>
		/// <param name="boost">提升值</param>
		public RegexQuery(Term term, float boost) :this(term, boost, RegexOptions.Compiled){}
		
		/// <summary>
		/// 使用规则表达式查询构造器、提升值和正则筛选器初始化构造一个 RegexQuery实例
		/// </summary>
		/// <param name="term"></param>
		/// <param name="boost">提升值</param>
		/// <param name="options">正则筛选器</param>
		public RegexQuery(Term term, float boost, RegexOptions options) : base(boost)
		{
			// The shorter constructors pass boost 1 and RegexOptions.Compiled.
			m_term = term;
			m_options = options;
		}

		/// <summary>
		/// 返回该查询使用的查询构造器
		/// </summary>
		public Term QueryTerm
		{
			get{ return m_term; }
		}

		/// <summary>
		/// 返回正则表达式筛选器
		/// </summary>
		public RegexOptions Options
		{
			get{ return m_options; }
		}

		internal override Query Clone()
		{
			return new RegexQuery(m_term, this.Boost, m_options);
		}

		public override bool Equals(object obj)
		{
			if(obj is RegexQuery)
			{
				RegexQuery q = obj as RegexQuery;
				// Boost is not compared, so queries that differ only in boost are equal.
				return m_term.Equals(q.m_term) && m_options == q.Options;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// The hash depends only on the term, which keeps it consistent with Equals. The fixed
			// prefix changes the hash value but not which queries collide.
			return string.Format("outerVisitInfoID{0}", m_term.GetHashCode()).GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}{1}:/{2}/{3}^{4}", IsNOT ? "!" : "", m_term.FieldName, m_term.Value, m_options, Boost);
		}
	}
}
