/*
 * Presents every element of a source sequence except the first as a read-only collection. Both
 * constructors store the elements in values and record in nProtectedIndex how many remain after
 * the first, which Count reports. Enumeration goes through RestCollectionIterator, which wraps the
 * stored collection's enumerator and steps past the first element when created and on every Reset.
 * Equality, copying and string building all use that iterator, so they see the same shortened
 * sequence.
 */
using System;
using System.Collections;
using System.Text;

namespace Antlr.StringTemplate.Language
{
    /// <summary>Encapsulates smart iteration over a collection.</summary>
    /// <remarks>
    /// A rest collection is a collection that emulates the usual functionality of
    /// a collection, while also managing the first/trailing in a special way.
    /// When a RestCollection is passed to StringTemplate as an attribute, its parent list's
    /// first and last values will remain 'not-first' and 'not-last', while the
    /// items in the RestCollection retain their first and/or last titles.
    /// </remarks>
    sealed class RestCollection : ICollection
    {
        /// <summary>
        /// Holds the source elements including the skipped first one, or an empty array when
        /// nothing would remain.
        /// </summary>
        private ICollection values;
        /// <summary>
        /// Number of elements after the first, returned by Count; for example three stored items
        /// give 2.
        /// </summary>
        private int nProtectedIndex;

        internal RestCollection(ICollection collection)
        {
            this.nProtectedIndex = 0;

            // With fewer than two items nothing remains after skipping the first, so an empty
            // array with Count 0 replaces the input.
            if (collection == null || collection.Count < 2)
            {
                this.values = new Object[] { };
                return;
            }

            this.values = collection;
            this.nProtectedIndex = this.values.Count - 1;
        }

        internal RestCollection(IEnumerator enumerator)
        {
            this.nProtectedIndex = 0;

            if (enumerator == null)
            {
                this.values = new Object[] { };
                return;
            }

            // The enumerator is drained into a list so the elements can be counted and enumerated
            // again later.
            ArrayList list = new ArrayList();
            while (enumerator.MoveNext())
                list.Add(enumerator.Current);

            this.values = list;
            // Math.Max keeps Count at 0 when the enumerator yielded nothing; a single item also
            // gives Count 0.
            this.nProtectedIndex = Math.Max(0, this.values.Count - 1);
        }

        #region Satisfy value equality

        public override bool Equals(Object o)
        {
            if (o is RestCollection)
            {
                RestCollection compareTo = (RestCollection)o;
                if (this.Count == 0 && compareTo.Count == 0)
                    return true;

                // Equal counts are compared pairwise in order with Equals; the final MoveNext
                // check confirms the other sequence holds no extra element.
                if (this.Count == compareTo.Count)
                {
                    IEnumerator compareToEnumerator = compareTo.GetEnumerator();
                    IEnumerator enumerator = this.GetEnumerator();
                    while (enumerator.MoveNext())
                        if (!compareToEnumerator.MoveNext() || !enumerator.Current.Equals(compareToEnumerator.Current))
                            return false;

                    return !compareToEnumerator.MoveNext();
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICollection Members
        public bool IsSynchronized
        {
            get { return this.values.IsSynchronized; }
        }

        public int Count
        {
            get { return this.nProtectedIndex; }
        }

        public void CopyTo(Array array, int index)
        {
            // Copies only the elements after the first: values [a, b, c] with index 1 put b at
            // position 1 and c at position 2.
            foreach (object item in this)
                array.SetValue(item, index++);
        }

        public object SyncRoot
        {
            get { return this.values.SyncRoot; }
        }
        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return new RestCollectionIterator(this);
        }

        #endregion

        internal sealed class RestCollectionIterator : IEnumerator
        {
            private ICollection values;
            private IEnumerator wrappedEnumerator;
            private bool currentConsumed;

            public RestCollectionIterator(RestCollection collection)
            {
                this.values = collection.values;
                Reset();
            }

            public void Reset()
            {
                if (this.wrappedEnumerator == null)
                    this.wrappedEnumerator = this.values.GetEnumerator();

                // Rewinds the wrapped enumerator; the MoveNext that follows drops the first
                // element, so the caller's first MoveNext lands on the second.
                this.wrappedEnumerator.Reset();
                // advance by one so we're past the protected item
                this.wrappedEnumerator.MoveNext();
                // No element is positioned yet, so Current throws until MoveNext has been called.
                this.currentConsumed = true;
            }

            public Object Current
            {
                get
                {
                    if (this.currentConsumed)
                        throw new InvalidOperationException("Can't get current value after MoveNext returns false.");

                    return this.wrappedEnumerator.Current;
                }
            }

            public bool MoveNext()
            {
                this.currentConsumed = false;
                return this.wrappedEnumerator.MoveNext();
            }


            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                // Consumes the remaining elements and concatenates their string forms, leaving the
                // iterator at the end.
                while (MoveNext())
                    sb.Append(Current);
                return sb.ToString();
            }
        }
    }
}
