/*
 * Removes hits whose named field is missing or falls outside an inclusive minimum-to-maximum
 * range, comparing values with a culture-aware Comparer.
 */
using System;
using System.Collections;
using Zendarel.Documents;

namespace Zendarel.Search
{
    [Serializable]
	public class FieldFilter:IHitsFilter
	{
		private string _field;
		private object _minValue;
		private object _maxValue;

		private bool _cached;

		public FieldFilter( string fieldname, object minValue, object maxValue )
			: this( fieldname, minValue, maxValue, true )
		{
		}

		public FieldFilter( string fieldname, object minValue, object maxValue, bool enableDocCache )
		{
			_field = fieldname;
			_minValue   = minValue;
			_maxValue   = maxValue;
			_cached     = enableDocCache;
		}
		#region IHitsFilter Members
		public void Filter( Hits hits )
		{
			for( int i = 0; i < hits.Count; i++ )
			{
				// When caching is off, only the filtered field is requested for the document.
				Document doc = _cached ? hits.GetDoc( i ) : hits.GetDoc( i, new string[]{_field} );
				IComparer comp = new Comparer( System.Globalization.CultureInfo.CurrentCulture );
				Field f = doc.GetField( _field );
				// Bounds are inclusive: with 10 and 20, the values 10 and 20 stay while 9 and 21
				// are removed. Strings compare by the current culture.
				if( f == null || comp.Compare( f.Value, _minValue ) < 0 || comp.Compare( f.Value, _maxValue ) > 0 )
				{
					hits.HitDocs.RemoveAt( i );
					// Stepping back re-checks index i, which after RemoveAt holds the next hit.
					i--;
				}
			}
		}

		#endregion

		public override bool Equals(object obj)
		{
			FieldFilter filter = obj as FieldFilter;
			if( filter == null )
				return false;
			// The single & evaluates all four comparisons instead of stopping at the first false
			// one.
			return _field.Equals( filter._field ) & _minValue.Equals( filter._minValue ) & _maxValue.Equals( filter._maxValue ) & _cached.Equals( filter._cached );
		}

		public override int GetHashCode()
		{
			return string.Format( "{0}{1}{2}{3}", _field.GetHashCode(), _minValue.GetHashCode(), _maxValue.GetHashCode(), _cached.GetHashCode() ).GetHashCode();
		}

		public override string ToString()
		{
			return string.Format( "FieldFilter({0}, {1}, {2}, {3})", _field, _minValue, _maxValue, _cached );
		}
	}
}
