/*
 * Orders hits by score, descending by default, with document id breaking ties in the same
 * direction.
 */
using System;
using System.Collections.Generic;
using Zendarel.Documents;

namespace Zendarel.Search
{
	/// <summary>
	/// 按关联度排序
	/// </summary>
    [Serializable]
	public class ScoreSorter : IHitsSorter, IComparer<HitDoc>
	{
		bool _asc = true;
		public ScoreSorter() : this( false )
		{
		}
		/// <param name="ascending">true表示升序，false表示降序</param>
		public ScoreSorter( bool ascending )
		{
			_asc = ascending;
		}

		public void Sort( Hits hits )
		{
            hits.HitDocs.Sort(this);
		}

		/// <summary>
		/// Sorting descending with two hits of score 0.8, doc 5 comes before doc 3. The id
		/// tie-break gives the same order on every sort.
		/// </summary>
		public int Compare( HitDoc x, HitDoc y )
		{
			if( _asc )
			{
				int ret = x.Score.CompareTo( y.Score );
				if( ret != 0 )
					return ret;

				return x.DocId.CompareTo( y.DocId );
			}
			else
			{
				int ret = y.Score.CompareTo( x.Score );
				if( ret != 0 )
					return ret;

				return y.DocId.CompareTo( x.DocId );
			}
		}

		public override bool Equals(object obj)
		{
			return obj is ScoreSorter && ((ScoreSorter)obj)._asc == _asc;
		}

		/// <summary>
		/// Constant for both directions, which still agrees with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return string.Format( "Score" ).GetHashCode();
		}

		public override string ToString()
		{
			return string.Format( "ScoreSorter({0})", _asc );
		}
	}
}
