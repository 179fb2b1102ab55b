using System;

namespace Zendarel.Search
{
	[Serializable]
	public class RangeQuery : Query
	{		
		private const bool DEFAULT_IS_ASC = true;
		/// <summary>
		/// Used as the result limit when none is given, so in practice there is no limit.
		/// </summary>
		private const int DEFAULT_LENGTH = int.MaxValue;
		
		private Term _mintm;
		private Term _maxtm;
		private int _length;
		private bool _asc;
		
		internal Term MinTerm { get { return _mintm; } }
		internal Term MaxTerm { get { return _maxtm; } }
		internal int Length { get { return _length; } }
		internal bool Asc { get { return _asc; } }
		
		/// <summary>
		/// 范围查询(检索时返回前length个结果)
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="length"></param>
		/// <param name="boost">激励因子</param>
		public RangeQuery(Term min, Term max, int length, float boost) : this(min, max, length, DEFAULT_IS_ASC, boost) { }
		
		/// <summary>
		/// 范围查询
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="asc">排序方式，true升序，false降序</param>
		/// <param name="boost">激励因子</param>
		public RangeQuery(Term min, Term max, bool asc, float boost) : this(min, max, DEFAULT_LENGTH, asc, boost) { }
		
		/// <summary>
		/// 范围查询
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="boost">激励因子</param>
		public RangeQuery(Term min, Term max, float boost) : this(min, max, DEFAULT_LENGTH, boost) { }

		/// <summary>
		/// 范围查询
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <param name="length">最大返回结果数</param>
		/// <param name="asc">排序方式，true升序，false降序</param>
		/// <param name="boost">激励因子</param>
		public RangeQuery(Term min, Term max, int length, bool asc, float boost) : base(boost)
		{
			_mintm = min;
			_maxtm = max;
			_length = length;
			_asc = asc;
		}		

		/// <summary>
		/// 范围查询
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		public RangeQuery(Term min, Term max) : this(min, max, 1f) { }
				
		internal override Query Clone()
		{
			// Equality ignores Boost. The single & is non-short-circuit, so all four comparisons
			// always run, and a null _mintm or _maxtm throws here.
			return new RangeQuery(this.MinTerm, this.MaxTerm, this.Length, this.Asc, this.Boost);
		}
		
		public override bool Equals(object obj)
		{
			if (obj is RangeQuery)
			{
				var query = obj as RangeQuery;
				// Equality ignores Boost. The single & is non-short-circuit, so all four
				// comparisons always run, and a null _mintm or _maxtm throws here.
				return 
					(_mintm.Equals(query._mintm)
					&
					(_maxtm.Equals(query._maxtm)))
					&
					(_asc.Equals(query._asc))
					&
					(_length.Equals(query._length));
			}
			else
				return false;
		}

		public override int GetHashCode()
		{
			// Hashes a string built from the same four values Equals compares, so equal queries
			// get equal hash codes.
			string hCode = string.Format(Strings.Get(41118),
				_mintm.GetHashCode(),
				_maxtm.GetHashCode(),
				_asc,
				_length);
			return hCode.GetHashCode();
		}
		
		public override string ToString()
		{
			// Only the min term's field name is shown; the max term is assumed to name the same
			// field.
			var text = string.Format(Strings.Get(41200), _mintm.FieldName, _mintm.Value, _maxtm.Value);
			return text;
		}
	}
}
