using System;
using System.Text;
using System.Collections;

namespace Antlr.StringTemplate.Language
{
	/// <summary>
	/// An unmodifiable <code>ICollection</code> wrapper class that allows access
	/// to all the items in the original <code>ICollection</code> except the first.
	/// </summary>
	sealed class RestCollection : ICollection
	{
		#region members
		// The subject, over which this is implemented.
		ICollection collection;
		int count;
		#endregion

		#region constructors

		internal RestCollection(ICollection collection)
		{
			// A null, empty or single-item source leaves nothing after the first item, so it
			// becomes an empty array with Count 0.
			if (collection != null && collection.Count > 1)
			{
				this.collection = collection;
				// The first item is excluded, so a 3-item source gives a Count of 2.
				count = collection.Count - 1;
			}
			else
			{
				this.collection = new object[0];
				count = 0;
			}
		}


		/// <summary>
		/// The enumerator is drained into a list once and is left exhausted.
		/// </summary>
		internal RestCollection(IEnumerator enumerator)
		{
			if (enumerator != null)
			{
				ArrayList list = new ArrayList();
				while (enumerator.MoveNext())
					list.Add(enumerator.Current);
				this.collection = list;
				// An empty source yields 0 rather than -1.
				count = collection.Count > 0 ? collection.Count - 1 : 0;
			}
			else
			{
				this.collection = new object[0];
				count = 0;
			}
		}

		#endregion

		public override bool Equals(object o)
		{
			if (o is RestCollection)
			{
				RestCollection that = (RestCollection)o;
				// Two empty views are equal without enumerating either one.
				if (this.Count == 0 && that.Count == 0)
					return true;

				if (this.Count == that.Count)
				{
					IEnumerator items = this.GetEnumerator();
					IEnumerator otherItems = that.GetEnumerator();
					while (items.MoveNext())
					{
						if (!otherItems.MoveNext() || !items.Current.Equals(otherItems.Current))
							return false;
					}
					// The other view must also be exhausted, or it holds extra items.
					return !otherItems.MoveNext();
				}
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#region Properties
		public bool IsSynchronized
		{
			get
			{
				return collection.IsSynchronized;
			}
		}

		public int Count
		{
			get
			{
				return count;
			}
		}
		#endregion
		#region Methods
		public void CopyTo(Array array, int index)
		{
			foreach (object item in this)
				array.SetValue(item, index++);
		}

		public object SyncRoot
		{
			get
			{
				return collection.SyncRoot;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new RestCollectionIterator(this);
		}

		#endregion
		#region Inner Classes

		/// <summary>
		/// An internal iterator for this implementation of 
		/// <code>ICollection</code>
		/// </summary>
		internal sealed class RestCollectionIterator : IEnumerator
		{
			#region members
			/// <summary>
			/// The <code>ICollection</code> that this iterator will iterate over.
			/// </summary>
			ICollection collection;

			/// <summary>
			/// The <code>IEnumerator</code> that is used to assist in the
			/// iteration over the <code>ICollection</code> originally given
			/// to this class.
			/// </summary>
			IEnumerator iterator;

			/// <summary>
			/// Flag that indicates that <code>MoveNext</code> has not been
			/// called since the last reset.
			/// </summary>
			bool first;
			#endregion

			#region Constructors

			public RestCollectionIterator(RestCollection collection)
			{
				this.collection = collection.collection;
				Reset();
			}

			#endregion

			#region IEnumerator Members

			public void Reset()
			{
				if (iterator == null)
				{
					iterator = collection.GetEnumerator();
				}
				iterator.Reset();
				// The wrapped enumerator is moved past the first item here, so MoveNext starts at
				// the second.
				iterator.MoveNext();
				first = true;
			}

			public object Current
			{
				get
				{
					// The wrapped enumerator already sits on the skipped first item, so reading
					// before MoveNext is refused.
					if (first)
					{
						throw new InvalidOperationException("Call 'MoveNext' at least once before invoking this method");
					}
					return iterator.Current;
				}
			}

			public bool MoveNext()
			{
				first = false;
				return iterator.MoveNext();
			}

			public override string ToString()
			{
				StringBuilder answer = new StringBuilder();
				// This consumes the iterator, and it stays at the end afterwards.
				while (MoveNext())
				{
					answer.Append(Current);
				}
				return answer.ToString();
			}

			#endregion
		}
		#endregion
	}
}
