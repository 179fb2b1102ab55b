/*
 * Implements a disk-backed dictionary with string keys, built as an open-addressing hash table of
 * fixed 25-byte slots kept in one stream, while key text and serialized values live in two
 * space-managed streams. Each key is hashed three ways: the first hash picks the home slot, and
 * the other two are stored in the slot and compared during linear probing to recognise the key.
 * Insert, lookups, the indexer and Remove all find slots through the probing methods, then read or
 * write a slot by seeking to slot*25. An in-memory bitmap mirrors slot occupancy, and an entry
 * count is kept alongside it; Flush writes both out and flushes every stream when IsModified is
 * set. Members lock on the instance, so nested calls re-enter the same monitor.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Zendarel.IO;
using Zendarel.SpaceManagement;
using Zendarel.Helpers;
using System.Runtime.CompilerServices;
using Zendarel.CompressionStreamHelper;
using Zendarel.Exceptions;
using Zendarel.Collections.HashLibrary;


namespace Zendarel.Collections
{
	public class BigHashStorageCore: IDictionary, IBHS, IEnumerable, ICollection
	{
		/// <summary>
		/// Slot layout in the HashTable stream: byte 0 is the enable flag, bytes 1-4 hold hash_a,
		/// bytes 5-8 hold hash_b, bytes 9-16 hold the value pointer and bytes 17-24 hold the key
		/// pointer, which adds up to 25 bytes.
		/// </summary>
		internal const int ITEMSIZE=25;

		internal const int ENABLE_FLAG=0;
		internal const int HASH_A_FLAG=1;
		internal const int HASH_B_FLAG=5;
		internal const int VALUE_POINTER_FLAG=9;
		internal const int KEY_POINTER_FLAG=17;
	
		
		
		/// <summary>
		/// Set by every mutating call and cleared by Flush; Flush does nothing while it is false.
		/// </summary>
		bool IsModified=false;

		/// <summary>
		/// The three comparers are static, so replacing one affects every instance. Slot positions
		/// and the stored hash_a and hash_b depend on them, so a table must be read with the same
		/// comparers that wrote it, or its entries can no longer be found.
		/// </summary>
		static IEqualityComparer m_Hash1=HashFactory.CreateEqualityComparer(HashType.MD5);
		public static IEqualityComparer Hash1
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				m_Hash1=value;
			}
		}
	
		static IEqualityComparer m_Hash2=HashFactory.CreateEqualityComparer(HashType.MySql);
		public static IEqualityComparer Hash2
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				m_Hash2=value;
			}
		}

		static IEqualityComparer m_Hash3=HashFactory.CreateEqualityComparer(HashType.JSHash);
		public static IEqualityComparer Hash3
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				m_Hash3=value;
			}
		}
	
		
		IDirectory m_DataDir=null;
	
		Stream m_HashTableStream=null;
		Stream m_HashValueStream=null;
		Stream m_HashKeyStream=null;	
		Stream m_BitArrayStream=null;
		Stream m_CapacityStream=null;

		ISpaceManager m_HashValueMan=null;
		ISpaceManager m_HashKeyMan=null;
		
		/// <summary>
		/// Over-allocation factor applied to the requested size in the creating constructor; for
		/// example, size 1000 with N 2 gives 2000 slots.
		/// </summary>
		double m_N=2f;
		public double N
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				lock(this)
				{
					m_N=value;
				    IsModified=true;
				}
			}
		}
		
		int m_Size=0;
		/// <summary>
		/// Returns the number of slots, not the number of entries; Count gives the number of
		/// entries.
		/// </summary>
		public int Capacity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock(this)
				{
					return m_Size;
				}
			}
		}
	
			
		/// <summary>
		/// One bit per slot, true when the slot is occupied; it is kept in step with the enable
		/// byte by Insert, Remove and Clear.
		/// </summary>
		BitArray m_Map=null;
		public BitArray Map
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get{lock (this) {return m_Map;}}
		}

		IFormatter m_SerializationFormatter;

		int m_Count=0;
				
		/// <summary>
		/// Opens existing files. The slot count comes from the HashTable length divided by 25, so a
		/// 50000-byte table gives 2000 slots.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal BigHashStorageCore(IDirectory dir, IFormatter formatter)
		{
			
			m_DataDir=dir;
			m_SerializationFormatter=formatter;

			string strCapacityFileName="Capacity";
			string strHashTableFileName="HashTable";
			string strHashValueFileName="HashValue";
			string strHashKeyFileName="HashKey";
			string strBitArrayFileName="HashMap";

	
			m_HashTableStream=m_DataDir.Open(strHashTableFileName);
			m_HashValueStream=m_DataDir.Open(strHashValueFileName);
			m_HashKeyStream=m_DataDir.Open(strHashKeyFileName);
			m_BitArrayStream=m_DataDir.Open(strBitArrayFileName);
			m_CapacityStream=m_DataDir.Open(strCapacityFileName);

			m_Size=(int)(m_HashTableStream.Length/ITEMSIZE);

			if(m_Size<=0)
				throw new ZendarelOverflowException("HashTable×ÊÔ´ºÄ¾¡¡£");

			m_HashValueMan=new BoundTag(m_HashValueStream);
			m_HashKeyMan=new BoundTag(m_HashKeyStream);

			// LoadProfile restores the entry count from the Capacity XML, and LoadMap rebuilds the
			// bitmap by scanning the enable bytes of the table instead of reading the HashMap
			// stream.
			LoadProfile();	
			LoadMap();
		}
		
		/// <summary>
		/// Creates new files and sizes the table to size*n slots, each 25 bytes long.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal BigHashStorageCore(IDirectory dir,int size,double n, IFormatter formatter)
		{
			m_DataDir=dir;
			m_SerializationFormatter=formatter;

			string strCapacityFileName="Capacity";
			string strHashTableFileName="HashTable";
			string strHashValueFileName="HashValue";
			string strHashKeyFileName="HashKey";
			string strBitArrayFileName="HashMap";
	
			m_HashTableStream=m_DataDir.New(strHashTableFileName);
			m_HashValueStream=m_DataDir.New(strHashValueFileName);
			m_HashKeyStream=m_DataDir.New(strHashKeyFileName);
			m_BitArrayStream=m_DataDir.New(strBitArrayFileName);
			m_CapacityStream=m_DataDir.New(strCapacityFileName);

			m_N=n;
			m_Size=(int)(size * m_N);

			if(m_Size<=0)
				throw new ZendarelOverflowException("size must be greater than 0.");

			// Extending the table to its full length up front lets every slot be addressed by
			// seeking, even before anything has been written to it.
			m_HashTableStream.SetLength(m_Size * ITEMSIZE);

			m_HashValueMan=new BoundTag(m_HashValueStream);
			m_HashKeyMan=new BoundTag(m_HashKeyStream);
			
			m_Map=new BitArray(m_Size);
			IsModified=true;
		}

		/// <summary>
		/// Same probe as GetHashtablePos, but it hands hash_a and hash_b back through ref so that
		/// Insert can store them in the new slot.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		int query_hashpos(string keyword,string action,ref int hash_a,ref int hash_b)
		{
			int pos=-1;
			lock(this)
			{
				// Adding 0x80000000 to the int hash promotes the sum to long and shifts it into
				// 0..2^32-1. For example, a hash of -5 becomes 2147483643, and taking that modulo
				// m_Size gives a non-negative home slot.
				long lnHashA=m_Hash1.GetHashCode(keyword) + 0x80000000;  
				uint nHashStart=(uint)lnHashA;
				hash_a=m_Hash2.GetHashCode(keyword);
				hash_b=m_Hash3.GetHashCode(keyword); 


				int nHashPos=(int)( nHashStart % m_Size);

				int index=nHashPos;
				
				byte[] _Tmp=new byte[25];
				long d=0;

				lock(this)
				{
					while(true)
					{
						// Subtracting the current position and seeking from Current lands on
						// absolute offset index*25; for example, index 4 lands on byte 100.
						d=index*_Tmp.Length - m_HashTableStream.Position;
						m_HashTableStream.Seek(d,SeekOrigin.Current);
						m_HashTableStream.Read(_Tmp,0,_Tmp.Length);

						if(_Tmp[ENABLE_FLAG] == 0)
						{
							if(action=="write")
							{
								pos=index;
								break;
							}
							if(action=="read")
								break;
						}
						else if(_Tmp[ENABLE_FLAG] == 1)
						{
							// A key is identified only by its hash_a and hash_b pair. The key text
							// is never compared, so two keys that share both hashes count as the
							// same key.
							if(BitConverter.ToInt32(_Tmp,HASH_A_FLAG) == hash_a && BitConverter.ToInt32(_Tmp,HASH_B_FLAG) == hash_b)
							{
								if(action=="write")
								{
									throw new ArgumentException(string.Format("Key '{0}' already exists.",keyword.ToString()));
								}
								else if(action=="read")
								{
									pos=index;
									break;
								}
							}
							else
							{
								// Linear probing moves to the next slot and wraps around at
								// m_Size. Once the probe comes back to the home slot, the loop
								// ends with -1, which Insert reports as a full table.
								index = (index + 1) % m_Size;
							}
							
							if(index==nHashPos)break;
						}
					}
				}			
			}
			return pos;
		}
	
		/// <summary>
		/// Probes from the key's home slot. With "write" it returns the first empty slot and throws
		/// if the key is already present. With "read" it returns the slot holding the key, or -1
		/// once an empty slot or a full wrap is reached.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int GetHashtablePos(string keyword, string action)
		{
			int pos=-1;
			lock(this)
			{
				long lnHashA=m_Hash1.GetHashCode(keyword) + 0x80000000;  
				uint nHashStart=(uint)lnHashA;
				int hash_a=m_Hash2.GetHashCode(keyword);
				int hash_b=m_Hash3.GetHashCode(keyword); 


				int nHashPos=(int)( nHashStart % m_Size);

				int index=nHashPos;
				
				byte[] _Tmp=new byte[25];
				long d=0;

				lock(this)
				{
					while(true)
					{
						d=index*_Tmp.Length - m_HashTableStream.Position;
						m_HashTableStream.Seek(d,SeekOrigin.Current);
						m_HashTableStream.Read(_Tmp,0,_Tmp.Length);

						if(_Tmp[ENABLE_FLAG] == 0)
						{
							if(action=="write")
							{
								pos=index;
								break;
							}
							if(action=="read")
								break;
						}
						else if(_Tmp[ENABLE_FLAG] == 1)
						{
							if(BitConverter.ToInt32(_Tmp,HASH_A_FLAG) == hash_a && BitConverter.ToInt32(_Tmp,HASH_B_FLAG) == hash_b)
							{
								if(action=="write")
								{
									throw new ArgumentException(string.Format("Key '{0}' already exists.",keyword.ToString()));
								}
								else if(action=="read")
								{
									pos=index;
									break;
								}
							}
							else
							{
								index = (index + 1) % m_Size;
							}
							
							if(index==nHashPos)break;
						}
					}
				}			
			}

			return pos;
		}

		/// <summary>
		/// Reads the whole 25-byte slot record at hashPos.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal byte[] ReadHashItem(int hashPos)
		{
			lock(this)
			{
				long d=hashPos*ITEMSIZE;
			
				byte[] _Tmp=new byte[ITEMSIZE];
				lock(m_HashTableStream)
				{
					long _d=d - m_HashTableStream.Position;
					m_HashTableStream.Seek(_d,SeekOrigin.Current);
					m_HashTableStream.Read(_Tmp,0,_Tmp.Length);	
				}
			
				return _Tmp;
			}
		}
        /// <summary>
        /// Writes buf at the start of slot hashPos; callers pass a full 25-byte record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void WriteHashItem(int hashPos,byte[] buf)
		{
			lock(this)
			{
				long d=hashPos*ITEMSIZE;
				lock(m_HashTableStream)
				{
					long _d=d - m_HashTableStream.Position;
					m_HashTableStream.Seek(_d,SeekOrigin.Current);
					m_HashTableStream.Write(buf,0,buf.Length);
				}
			}
		}
		
		/// <summary>
		/// Encodes the string as UTF-8 into a newly allocated block and returns the block position,
		/// which is stored as a slot pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		long StoreString(string s,ISpaceManager man)
		{
			lock(this)
			{
				byte[] bytes=Encoding.UTF8.GetBytes(s);
				ISpaceBlock block=man.Allocate(bytes.Length);
				block.SetData(bytes);

				return block.Position;
			}
		}

		/// <summary>
		/// Serializes the value with the instance formatter. A null value is stored as an empty
		/// block, and ExtractObject turns an empty block back into null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		long StoreString(object obj, ISpaceManager man)
		{
			lock(this)
			{
				byte[] bytes=null;
				if(obj != null)
				{
					bytes=ObjectConverter.ObjectToBytes(obj, m_SerializationFormatter);
				}
				else
				{
					bytes=new byte[0];
				}
				ISpaceBlock block=man.Allocate(bytes.Length);
				block.SetData(bytes);

				return block.Position;
			}
		}
	
		[MethodImpl(MethodImplOptions.NoInlining)]
		string ExtractString(long id,ISpaceManager man)
		{
			lock(this)
			{
				ISpaceBlock block=man.GetBlock(id);
				byte[] bytes=block.GetData();
				
				return System.Text.Encoding.UTF8.GetString(bytes);
			}		
		}
	
		[MethodImpl(MethodImplOptions.NoInlining)]
		object ExtractObject(long id, ISpaceManager man)
		{
			lock(this)
			{
				byte[] bytes=man.GetBlock(id).GetData();
				if(bytes.Length > 0)
				{	
					return ObjectConverter.BytesToObject(bytes, m_SerializationFormatter);
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Replaces the HashMap stream contents with the BinaryFormatter form of the bitmap.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveMap() 
		{
			lock(this)
			{
				BinaryFormatter formatter = new BinaryFormatter();
	
				m_BitArrayStream.SetLength(0);
				formatter.Serialize(m_BitArrayStream, m_Map);
				m_BitArrayStream.Flush();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadMap()
		{
			lock(this)
			{
				BitArray map=new BitArray(m_Size);
				byte[] item=new byte[ITEMSIZE];

				m_HashTableStream.Seek(0,SeekOrigin.Begin);
				// Stops early if the table stream ends partway through a slot, which leaves the
				// remaining bits false.
				for(int i=0;i<m_Size;i++)
				{
					int read=0;
					while(read<item.Length)
					{
						int n=m_HashTableStream.Read(item,read,item.Length-read);
						if(n<=0)
							break;
						read+=n;
					}
					if(read<item.Length)
						break;

					map[i]=(item[ENABLE_FLAG] == 1);
				}

				m_Map=map;
			}
		}
			
		/// <summary>
		/// Writes the entry count as
		/// &lt;Capacity&gt;&lt;Size&gt;count&lt;/Size&gt;&lt;/Capacity&gt;, truncating the old
		/// content first; for example, a count of 3 gives
		/// &lt;Capacity&gt;&lt;Size&gt;3&lt;/Size&gt;&lt;/Capacity&gt;.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveProfile()
		{
			lock(this)
			{
				XmlDocument xml=new XmlDocument();
				XmlNode root=xml.CreateNode(XmlNodeType.Element,"Capacity","");
				XmlNode node=xml.CreateNode(XmlNodeType.Element,"Size","");
				node.InnerText=m_Count.ToString();
				root.AppendChild(node);
				xml.AppendChild(root);
				
				byte[] bytes=System.Text.Encoding.UTF8.GetBytes(xml.OuterXml);

				m_CapacityStream.SetLength(0);
				m_CapacityStream.Write(bytes,0,bytes.Length);
				m_CapacityStream.Flush();
			}
		}
		/// <summary>
		/// Parses the entry count back from the Capacity/Size element written by SaveProfile.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadProfile()
		{
			lock(this)
			{
				byte[] bytes=new byte[m_CapacityStream.Length];
				m_CapacityStream.Read(bytes,0,bytes.Length);

				string strCapacity=System.Text.Encoding.UTF8.GetString(bytes);
				XmlDocument xml=new XmlDocument();
				xml.LoadXml(strCapacity);
				m_Count=int.Parse(xml.SelectSingleNode("Capacity/Size").InnerText);
			}
		}

		/// <summary>
		/// Returns the slot the entry was written to. The key goes through the string overload of
		/// StoreString into m_HashValueMan, and the value goes through the object overload into
		/// m_HashKeyMan.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Insert(string key, object value)
		{
			int result=-1;

			if(key == null)
				throw new ArgumentNullException("Insert(key,value) key is null.");
			
			lock(this)
			{
				int hash_a=0;
				int hash_b=0;
				
				int hashpos=query_hashpos(key,"write",ref hash_a,ref hash_b);
				
				if(hashpos >= 0)
				{
					long key_pointer=StoreString(key,m_HashValueMan);
					long value_pointer=StoreString(value,m_HashKeyMan);

					byte[] hashitem=new byte[ITEMSIZE];
					hashitem[ENABLE_FLAG]=(byte)1;
                    
					BitConverter.GetBytes(hash_a).CopyTo(hashitem,HASH_A_FLAG);
					BitConverter.GetBytes(hash_b).CopyTo(hashitem,HASH_B_FLAG);
					BitConverter.GetBytes(value_pointer).CopyTo(hashitem,VALUE_POINTER_FLAG);
					BitConverter.GetBytes(key_pointer).CopyTo(hashitem,KEY_POINTER_FLAG);

					// The slot is written before m_Count and the bitmap are updated, so a throw
					// from the probe above leaves nothing changed.
					WriteHashItem(hashpos,hashitem);	

					m_Count++;
					m_Map[hashpos]=true;
					IsModified=true;
					result=hashpos;
				}
				else
					throw new ArgumentOutOfRangeException("Hashtable is full.");
			}
			return result;
			
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Flush()
		{
			lock(this)
			{

				// SaveMap and SaveProfile run before the stream flushes, so their writes are
				// included in the flush.
				if(IsModified)
				{
					if(m_BitArrayStream.CanSeek && m_BitArrayStream.CanWrite)
					    SaveMap();
					
					if(m_CapacityStream.CanSeek && m_BitArrayStream.CanWrite)
						SaveProfile();

					m_HashTableStream.Flush();
					m_BitArrayStream.Flush();
					m_CapacityStream.Flush();
					m_HashValueMan.Flush();
					m_HashKeyMan.Flush();
					m_DataDir.Flush();

					IsModified=false;
				}
			}
		}

		/// <summary>
		/// Flushes first so that the bitmap and count are written before the streams and managers
		/// are closed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close() 
		{
			lock(this)
			{
				Flush();
				m_HashTableStream.Close();
				m_BitArrayStream.Close();
				m_CapacityStream.Close();
				m_HashValueMan.Close();
				m_HashKeyMan.Close();
				m_DataDir.Close();
			}
		}
        
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Optimize() 
		{
		}

		#region IDictionary Members
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool ContainsKey(object key)
		{
 			bool result=Contains(key);
			return result;
		}

	
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(object key, object value)
		{
			Insert((string)key,value);
		}

		
		/// <summary>
		/// Shrinking the table to zero and growing it back discards the old slot records but keeps
		/// the byte length, so a reopen computes the same slot count.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			lock(this)
			{
				long oldLength = m_HashTableStream.Length;
				m_HashTableStream.SetLength(0);
				m_HashTableStream.SetLength(oldLength);

				m_HashValueMan.Clear();
				m_HashKeyMan.Clear();

				m_Count=0;
				m_Map=new BitArray(m_Map.Count);

				IsModified=true;
			}
		}

	
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Contains(object key)
		{
			lock(this)
			{
				int pos=GetHashtablePos((string)key,"read");

				if(pos >= 0)
					return true;
			
				return false;
			}
		}

	
		/// <summary>
		/// Both enumerator entry points return a BigHashStorageCoreEnumerator over this instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.IDictionaryEnumerator GetEnumerator()
		{
			lock(this)
			{
				return new BigHashStorageCoreEnumerator(this);
			}
		}

		public bool IsFixedSize
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return false;
			}
		}

		public bool IsReadOnly
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Builds a snapshot list by running the enumerator, so its cost grows with the number of
		/// slots and entries.
		/// </summary>
		public System.Collections.ICollection Keys
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock(this)
				{
					System.Collections.ArrayList _keys=new ArrayList();

					System.Collections.IDictionaryEnumerator enumerater=GetEnumerator();

					while(enumerater.MoveNext())
						_keys.Add(enumerater.Key);

					return _keys;
				}
			}
		}

		
		/// <summary>
		/// Clears the slot, releases the key and value blocks, then places each later entry in the
		/// same probe run again until an empty slot is reached.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Remove(object key)
		{
			lock(this)
			{
				int pos=GetHashtablePos((string)key,"read");
		
				if(pos >= 0)
				{
					byte[] _HashItem=ReadHashItem(pos);
			
					_HashItem[0]=(byte)0;
					// VALUE_POINTER_FLAG points into m_HashKeyMan and KEY_POINTER_FLAG points into
					// m_HashValueMan, matching how Insert stored them.
					m_HashKeyMan.Release(BitConverter.ToInt64(_HashItem,VALUE_POINTER_FLAG));
				
					m_HashValueMan.Release(BitConverter.ToInt64(_HashItem,KEY_POINTER_FLAG));
			
					WriteHashItem(pos,_HashItem);
			
					m_Count--;
					m_Map[pos]=false;

					// Entries after the freed slot in the same run are placed again, so a later
					// probe does not stop early at the empty slot.
					int next=(pos+1)%m_Size;
					// Example: with slots 4, 5 and 6 occupied and 4 removed, slot 5 is cleared and
					// probed again from its home; if that home is 4, the entry moves into 4. The
					// same then happens for slot 6, and the loop stops at slot 7 if it is empty.
					// m_Count is unchanged while entries move.
					while(next!=pos)
					{
						byte[] _NextItem=ReadHashItem(next);
						if(_NextItem[ENABLE_FLAG] != 1)
							break;
						string nextKey=GetKeyByPos(next);
						_NextItem[ENABLE_FLAG]=(byte)0;
						WriteHashItem(next,_NextItem);
						m_Map[next]=false;
						int newPos=GetHashtablePos(nextKey,"write");
						_NextItem[ENABLE_FLAG]=(byte)1;
						WriteHashItem(newPos,_NextItem);
						m_Map[newPos]=true;
						next=(next+1)%m_Size;
					}
					IsModified=true;
				}
				else
				{
					throw new ArgumentOutOfRangeException("The key is non-exists."+key.ToString());
				}
			}
		}

		/// <summary>
		/// Looks up each key again through the indexer, so every value costs one more probe.
		/// </summary>
		public System.Collections.ICollection Values
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock(this)
				{
					System.Collections.ArrayList _values=new ArrayList();

					foreach(string key in Keys)
						_values.Add(this[key]);

					return _values;
				}
			}
		}


		public object this[object key]
		{
			// A key that is not found raises ArgumentNullException rather than returning null.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock(this)
				{
					int pos=GetHashtablePos((string)key,"read");

					if(pos >= 0)
					{
					   byte[] _HashItem=ReadHashItem(pos);
					   long valuestringpos=BitConverter.ToInt64(_HashItem,VALUE_POINTER_FLAG);
				
					   object value=ExtractObject(valuestringpos,m_HashKeyMan);

					   return value;				
					}
					else
						throw new ArgumentNullException("key is null.");
				}
			}
			// For an existing key, releases the old value block and points the slot at a newly
			// stored value. For a missing key, falls back to Insert, which also increments the
			// count.
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				lock(this)
				{
					int pos=GetHashtablePos((string)key,"read");
		
					if(pos >= 0)
					{
						byte[] _HashItem=ReadHashItem(pos);

						m_HashKeyMan.Release(BitConverter.ToInt64(_HashItem,VALUE_POINTER_FLAG));
				
						long valuestringpos=StoreString(value,m_HashKeyMan);
						BitConverter.GetBytes(valuestringpos).CopyTo(_HashItem,VALUE_POINTER_FLAG);
						WriteHashItem(pos,_HashItem);
					}
					else
					{
						Insert((string)key,value);
					}
					IsModified=true;
				}
			}
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// Writes each enumerator Current into array, one after another from index; array must have
		/// room for Count items.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyTo(Array array, int index)
		{
			lock(this)
			{
				System.Collections.IDictionaryEnumerator _enum=GetEnumerator();

				while(_enum.MoveNext())
				{
					array.SetValue(_enum.Current,index);
					index++;
				}
			}
		}

		public int Count
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock(this)
				{
					return m_Count;
				}
			}
		}

		public bool IsSynchronized
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock(this)
				{
					return false;
				}
			}
		}

		public object SyncRoot
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (object)this;
			}
		}

		#endregion

		#region IEnumerable Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			lock (this)
			{
				return new BigHashStorageCoreEnumerator(this);
			}
		}

		#endregion

		/// <summary>
		/// Reads the slot at nHashPos and decodes the key text from its key pointer. Remove uses it
		/// to place entries again.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetKeyByPos(int nHashPos)
		{
			lock(this)
			{
				long d=nHashPos * ITEMSIZE;
							
				byte[] bytes=new byte[ITEMSIZE];
				lock(this)
				{
					long _d=d - m_HashTableStream.Position;

					m_HashTableStream.Seek(_d,SeekOrigin.Current);
					m_HashTableStream.Read(bytes,0,bytes.Length);
				}

				long keypointer=BitConverter.ToInt64(bytes,KEY_POINTER_FLAG);
				string key=ExtractString(keypointer,m_HashValueMan);

				return key;
			}
		}
	}
}
