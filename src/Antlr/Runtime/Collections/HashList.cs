/*
 * Keeps a Hashtable for key lookup next to an ArrayList that records keys in the order they were
 * first added, so enumeration, copying and the key and value views all follow insertion order.
 * Each mutating member updates both stores and increments mod_count. Enumerators record that
 * counter when created and throw once it differs. OrderedEnumerator walks the parent's key list
 * and fetches each value from the hash, returning keys, values or entries depending on its mode.
 * KeyCollection and ValueCollection hold a reference to the parent rather than a copy, so they
 * reflect later changes.
 */
namespace Antlr.Runtime.Collections {
	using System;
	using System.Collections;

	/// <summary>Implements a dictionary, a map, as well as an ordered list</summary>
	public sealed class HashList : IDictionary
    {
        /// <summary>
        /// Holds the key-to-value mapping; lookups, Contains and Count read only this table.
        /// </summary>
        private Hashtable hash;
        /// <summary>
        /// Keys in first-insertion order. It must hold exactly the keys in hash, each once, because
        /// every ordered walk indexes hash with these keys.
        /// </summary>
        private ArrayList ordered;
        /// <summary>
        /// Version counter bumped by every write, removal or clear, including overwrites of an
        /// existing key, so that any open enumerator fails on its next MoveNext or Reset.
        /// </summary>
        private int mod_count;
		
		public HashList() : this(-1)
		{	
		}

		/// <summary>
		/// A negative capacity, as passed by the parameterless constructor, falls back to the
		/// default sizes of both stores. Otherwise both are presized to the same capacity.
		/// </summary>
		public HashList(int capacity)
		{
			if (capacity < 0)
			{
				 hash = new Hashtable();
				 ordered = new ArrayList();
			}
			else
			{ 
				hash = new Hashtable(capacity);
				 ordered = new ArrayList(capacity);
			}
			mod_count = 0;
		}

        #region IDictionary Members

        public bool IsReadOnly
        {
            get { return hash.IsReadOnly; }
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            // Enumerates DictionaryEntry items in insertion order rather than the Hashtable's
            // bucket order.
            return new OrderedEnumerator(this, OrderedEnumerator.EnumerationMode.Entry);
        }

        public object this[object key]
        {
            get
            {
                return hash[key];
            }

            set
            {
                // Presence is checked before the write so that an overwrite keeps the key's
                // original position. For example, setting "a", then "b", then "a" again leaves the
                // order as a, b.
                bool isNew = !hash.Contains(key);
                hash[key] = value;
                if (isNew)
                {
                    ordered.Add(key);
                }
                // Incremented even when only a value changes, so an overwrite during enumeration
                // also invalidates enumerators.
                mod_count++;
            }
        }

        /// <summary>
        /// ArrayList.Remove is a linear search, so removal costs time proportional to Count.
        /// Removing an absent key changes neither store but still bumps mod_count.
        /// </summary>
        public void Remove(object key)
        {
            hash.Remove(key);
            ordered.Remove(key);
            mod_count++;
        }

        public bool Contains(object key)
        {
            return hash.Contains(key);
        }

        public void Clear()
        {
            hash.Clear();
            ordered.Clear();
            mod_count++;
        }

        public ICollection Values
        {
            get
            {
                return new ValueCollection(this);
            }
        }
        
        /// <summary>
        /// Hashtable.Add throws on a duplicate or null key before ordered.Add runs, so a failed Add
        /// leaves both stores unchanged and in step.
        /// </summary>
        public void Add(object key, object value)
        {
            hash.Add(key, value);
            ordered.Add(key);
            mod_count++;
        }

        public ICollection Keys
        {
            get
            {
                return new KeyCollection(this);
            }
        }
        #endregion

        #region ICollection Members

        public bool IsFixedSize
        {
            get { return hash.IsFixedSize; }
        }

        public bool IsSynchronized
        {
            get { return hash.IsSynchronized; }
        }

        /// <summary>
        /// Taken from the hash; it matches ordered.Count as long as the two stores stay in step.
        /// </summary>
        public int Count
        {
            get { return hash.Count; }
        }

        /// <summary>
        /// Writes the keys in insertion order starting at array[index]. Array.SetValue throws if
        /// the target runs out of room. This is the backing method for KeyCollection.CopyTo.
        /// </summary>
        private void CopyToKeys(Array array, int index)
        {
            int count = ordered.Count;
            for (int i = 0; i < count; )
                array.SetValue(ordered[i++], index++);
        }

        /// <summary>
        /// Same walk as CopyToKeys, but looks up each key's value in the hash, so values come out
        /// in key-insertion order.
        /// </summary>
        private void CopyToValues(Array array, int index)
        {
            int count = ordered.Count;
            for (int i = 0; i < count; )
                array.SetValue(hash[ordered[i++]], index++);
        }

        /// <summary>
        /// Fills the array with DictionaryEntry pairs in insertion order. With keys x and y and
        /// index 2, array[2] gets (x, value of x) and array[3] gets (y, value of y).
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            int count = ordered.Count;
            for (int i = 0; i < count; )
            {
                DictionaryEntry entry = new DictionaryEntry(ordered[i], hash[ordered[i]]);
                array.SetValue(entry, index++);
                ++i;
            }
        }

        public object SyncRoot
        {
            get { return hash.SyncRoot; }
        }

        #endregion
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new OrderedEnumerator(this, OrderedEnumerator.EnumerationMode.Entry);
        }

        #endregion
        /// <summary>
        /// A single enumerator type serves the dictionary, Keys and Values; mode selects what
        /// Current returns.
        /// </summary>
        private sealed class OrderedEnumerator : IDictionaryEnumerator
        {
            internal enum EnumerationMode { Key, Value, Entry };

            private readonly HashList parent;
            private readonly ArrayList keys;
            private readonly EnumerationMode mode;
            private int index;
            /// <summary>
            /// Snapshot of the parent's counter taken at construction. It is compared on every
            /// MoveNext and Reset.
            /// </summary>
            private readonly int mod_count;
            private object current_key;
            private object current_value;

            internal OrderedEnumerator()
            {
                index = 0;
                current_key = null;
                current_value = null;
            }

            internal OrderedEnumerator(HashList parent, EnumerationMode mode)
            {
                this.parent = parent;
                this.mode = mode;
                this.mod_count = parent.mod_count;
                // Reads the parent's live key list rather than a copy, which is why the mod_count
                // check is needed to detect changes.
                this.keys = parent.ordered;
                index = 0;
                current_key = null;
                current_value = null;
            }

            #region IDictionaryEnumerator Members

            public object Key
            {
                get 
                {
                    // Hashtable rejects null keys, so a null current_key reliably means MoveNext
                    // has not yet returned true or has already returned false.
                    if (current_key == null)
                        throw new InvalidOperationException("Enumerator not started or finished");
                    return this.current_key; 
                }
            }

            public object Value
            {
                get 
                {
                    if (current_key == null)
                        throw new InvalidOperationException("Enumerator not started or finished");
                    return this.current_value;
                }
            }

            public DictionaryEntry Entry
            {
                get 
                {
                    if (current_key == null)
                        throw new InvalidOperationException("Enumerator not started or finished");
                    return new DictionaryEntry(current_key, current_value); 
                }
            }

            #endregion
            #region IEnumerator Members

            public void Reset()
            {
                // Reset is refused after a modification. A fresh enumerator must be obtained from
                // the collection instead.
                if (mod_count != parent.mod_count)
                    throw new InvalidOperationException("Underlying collection modified.");
                this.index = 0;
                this.current_key = null;
                this.current_value = null;
            }

            public object Current
            {
                get
                {
                    if (this.current_key == null)
                        throw new InvalidOperationException("Enumerator not started or finished");
                    // Key and Value modes reuse the property getters. Entry mode, the default,
                    // builds a new DictionaryEntry on each read.
                    switch (this.mode)
                    {
                        case EnumerationMode.Key:
                            return this.Key;
                        case EnumerationMode.Value:
                            return this.Value;
                        default:
                            return new DictionaryEntry(current_key, current_value);
                    }
                }
            }

            public bool MoveNext()
            {
                // The check runs before the bounds test, so a modification is reported even when
                // enumeration has already reached the end.
                if (mod_count != parent.mod_count)
                    throw new InvalidOperationException("Underlying collection modified.");
                // The value is read through the parent's indexer, meaning from the hash, at the
                // moment of the move rather than at construction.
                if (this.index < keys.Count)
                {
                    this.current_key = keys[this.index];
                    this.current_value = this.parent[current_key];
                    index++;
                    return true;
                }
                else
                {
                    // Clearing current_key makes Key, Value, Entry and Current throw after the
                    // end. current_value is left as it was but cannot be read.
                    this.current_key = null;
                    return false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Read-only view of the parent's keys. Count, CopyTo and enumeration all delegate to the
        /// parent, so the view changes as the parent changes.
        /// </summary>
        private sealed class KeyCollection : ICollection
        {
            private readonly HashList parent;
            internal KeyCollection() { }
            internal KeyCollection(HashList parent) { this.parent = parent; }
            public override string ToString()
            {
                // Produces output such as "[a, b, c]" by walking the key list directly, without an
                // enumerator or a mod_count check.
                System.Text.StringBuilder buffer = new System.Text.StringBuilder();
                buffer.Append("[");
                ArrayList keys = this.parent.ordered;
                for (int c = 0; c < keys.Count; c++)
                {
                    if (c > 0) buffer.Append(", ");
                    buffer.Append(keys[c]);
                }
                buffer.Append("]");
                return buffer.ToString();
            }


            /// <summary>
            /// Two key views are equal when their parents hold equal keys in the same order,
            /// compared by reference first and then by Equals. Two empty views are always equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is KeyCollection)
                {
                    KeyCollection okey = (KeyCollection)obj;
                    if (this.Count == 0 && okey.Count == 0)
                        return true;
                    if (this.Count == okey.Count)
                    {
                        for (int i = 0; i < this.Count; i++)
                            if (this.parent.ordered[i] != okey.parent.ordered[i] && !this.parent.ordered[i].Equals(okey.parent.ordered[i]))
                                return false;
                        return true;
                    }
                }
                return false;
            }

            public override int GetHashCode()
            {
                // Uses the ArrayList's own hash code, which comes from the object and not from its
                // contents.
                return this.parent.ordered.GetHashCode();
            }

            #region ICollection Members
            public bool IsSynchronized
            {
                get { return parent.IsSynchronized; }
            }

            public int Count
            {
                get { return parent.Count; }
            }

            public void CopyTo(Array array, int index)
            {
                parent.CopyToKeys(array, index);
            }

            public object SyncRoot
            {
                get { return parent.SyncRoot; }
            }

            #endregion
            #region IEnumerable Members

            public IEnumerator GetEnumerator()
            {
                return new OrderedEnumerator(parent, OrderedEnumerator.EnumerationMode.Key);
            }

            #endregion
        }

        /// <summary>
        /// Read-only view of the parent's values in key-insertion order, delegating to the parent
        /// in the same way as KeyCollection.
        /// </summary>
        private sealed class ValueCollection : ICollection
        {
            private readonly HashList parent;
            internal ValueCollection() { }
            internal ValueCollection(HashList parent) { this.parent = parent; }
            public override string ToString()
            {
                System.Text.StringBuilder buffer = new System.Text.StringBuilder();
                buffer.Append("[");
                // Uses a Value-mode enumerator, so changing the parent while this string is being
                // built throws.
                IEnumerator enu = new OrderedEnumerator(parent, OrderedEnumerator.EnumerationMode.Value);
                if (enu.MoveNext())
                {
                    // Null values print as "(null)". Example output for three entries, one of them
                    // null: "[1, (null), 3]".
                    buffer.Append(enu.Current == null ? "(null)" : enu.Current);
                    while (enu.MoveNext())
                    {
                        buffer.Append(", ");
                        buffer.Append(enu.Current == null ? "(null)" : enu.Current);
                    }
                }
                buffer.Append("]");
                return buffer.ToString();
            }

            #region ICollection Members
            public bool IsSynchronized
            {
                get { return parent.IsSynchronized; }
            }

            public int Count
            {
                get { return parent.Count; }
            }

            public void CopyTo(Array array, int index)
            {
                parent.CopyToValues(array, index);
            }

            public object SyncRoot
            {
                get { return parent.SyncRoot; }
            }
            #endregion
            #region IEnumerable Members

            public IEnumerator GetEnumerator()
            {
                return new OrderedEnumerator(parent, OrderedEnumerator.EnumerationMode.Value);
            }

            #endregion
        }
    }
}
