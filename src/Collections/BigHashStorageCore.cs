using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Zendarel.IO;
using Zendarel.Exceptions;
using Zendarel.Helpers;
using Zendarel.SpaceManagement;
using Zendarel.Collections.HashLibrary;

namespace Zendarel.Collections
{
	/// <summary>
	/// This is the core implementation of a disk based hash storage.
	/// It persists a hash table which records hash values and pointers,
	/// a key space and a value space which hold the actual data bytes,
	/// a map of used slots and the storage information.
	/// </summary>
	public class BigHashStorageCore : IDictionary, IBHS
	{
		#region Constant and Inner Variablies

		/// <summary>
		/// Item size
		/// </summary>
		internal const int ITEMSIZE = 25;

		/// <summary>
		/// The position of enable flag in data
		/// </summary>
		internal const int ENABLE_FLAG = 0;

		/// <summary>
		/// The position of hash value a in data
		/// </summary>
		internal const int HASH_A_FLAG = 1;

		/// <summary>
		/// The position of hash value b in data
		/// </summary>	
		internal const int HASH_B_FLAG = 5;

		/// <summary>
		/// The position of value pointer in data
		/// </summary>
		internal const int VALUE_POINTER_FLAG = 9;

		/// <summary>
		/// The position of key pointer in data
		/// </summary>
		internal const int KEY_POINTER_FLAG = 17;

		/// <summary>
		/// Whether the hash table has changed since the last flush
		/// </summary>
		private bool m_hashTableChanged;

		/// <summary>
		/// The hash object
		/// </summary>
		private static IEqualityComparer m_hash1;
		
		/// <summary>
		/// The hash object
		/// </summary>
		private static IEqualityComparer m_hash2;
		
		/// <summary>
		/// The hash object
		/// </summary>
		private static IEqualityComparer m_hash3;

		/// <summary>
		/// Hash object set method
		/// </summary>
		public static IEqualityComparer Hash1 {set {m_hash1 = value;}}
	
		/// <summary>
		/// Hash object set method
		/// </summary>
		public static IEqualityComparer Hash2 {set {m_hash2 = value;}}
	
		/// <summary>
		/// Hash object set method
		/// </summary>
		public static IEqualityComparer Hash3 {set {m_hash3 = value;}}

		/// <summary>
		/// The directory object
		/// </summary>
		private IDirectory m_dir;

		/// <summary>
		/// The hash file stream
		/// </summary>
		private Stream m_hashFile;

		/// <summary>
		/// Key space
		/// </summary>
		private Stream m_keySpace;

		/// <summary>
		/// Storage information file
		/// </summary>
		private Stream m_keySpaceIndex;

		/// <summary>
		/// Value space
		/// </summary>
		private Stream m_valSpace;

		/// <summary>
		/// Hash map file
		/// </summary>
		private Stream m_valSpaceIndex;

		/// <summary>
		/// The space manager
		/// </summary>
		private ISpaceManager m_keySpaceManager;

		/// <summary>
		/// The space manager
		/// </summary>
		private ISpaceManager m_valSpaceManager;

		/// <summary>
		/// The rate to expand the space
		/// </summary>
		private double m_n;

		/// <summary>
		/// The capacity of the hash table
		/// </summary>
		private int m_capacity;

		/// <summary>
		/// The hash set index
		/// </summary>
		private BitArray m_map;

		/// <summary>
		/// Formatter object
		/// </summary>
		private IFormatter m_formatter;
	
		/// <summary>
		/// Object count
		/// </summary>
		private int m_iTotalObjects;

		/// <summary>
		/// The N rate which the hash table size probably multiply from the given size
		/// </summary>
		public double N {
			// Capacity is fixed in the constructors, so setting N later does not resize the table.
			// It only marks the store for the next Flush.
			set
			{
				lock (this)
				{
					m_n = value;
					m_hashTableChanged = true;
				}
			}
		}

		/// <summary>
		/// Get the capacity of the hash table
		/// </summary>
		public int Capacity
		{
			get
			{
				lock (this)
				{
					return m_capacity;
				}
			}
		}

		/// <summary>
		/// Get the hash table map list
		/// </summary>
		public BitArray Map
		{
			get
			{
				lock (this)
				{
					// Returns the live map, not a copy. Changes made to it are what WriteList
					// persists.
					return m_map;
				}
			}
		}
		#endregion
		#region Creator

		/// <summary>
		/// Set up the default hash objects
		/// </summary>
		static BigHashStorageCore()
		{
			// These hashes are shared by all instances. Slot positions and the stored A/B values
			// come from them, so replacing one through Hash1..Hash3 after data is written leaves
			// existing entries unfindable.
			m_hash1 = HashFactory.CreateEqualityComparer(HashType.MD5);
			m_hash2 = HashFactory.CreateEqualityComparer(HashType.MySql);
			m_hash3 = HashFactory.CreateEqualityComparer(HashType.JSHash);
		}

		/// <summary>
		/// Constructor with one parameter to specify the existed directory
		/// </summary>
		/// <param name="dir">The directory object</param>
		/// <param name="formatter">The formatter object</param>
		internal BigHashStorageCore(IDirectory dir, IFormatter formatter)
		{
			m_hashTableChanged = false;
			m_dir = null;
			m_hashFile = null;
			m_keySpace = null;
			m_keySpaceIndex = null;
			m_valSpace = null;
			m_valSpaceIndex = null;
			m_keySpaceManager = null;
			m_valSpaceManager = null;
			m_n = 2;
			m_capacity = 0;
			m_map = null;
			m_iTotalObjects = 0;

			//Init variables
			m_dir = dir;
			m_formatter = formatter;

			string myInfo = "Info.bin";
			string myHashTable = "MyHashTable.bin";
			string myKeySpace = "MyKeySpace.bin";
			string myValSpace = "MyValueSpace.bin";
			string myMap = "MyMap.bin";

			m_hashFile = m_dir.Open(myHashTable);
			m_keySpace = m_dir.Open(myKeySpace);
			m_valSpace = m_dir.Open(myValSpace);
			m_valSpaceIndex = m_dir.Open(myMap);
			m_keySpaceIndex = m_dir.Open(myInfo);

			// Get the capacity
			m_capacity = (int)(m_hashFile.Length / ITEMSIZE);

			// Capacity comes from the table file length at 25 bytes per slot. An empty table file
			// gives zero and is rejected, and trailing bytes short of one slot are dropped by the
			// integer division.
			if(m_capacity <= 0)
				throw new ZendarelOverflowException("The file length is not the multiple of data item!");
			m_keySpaceManager = new BoundTag(m_keySpace);
			m_valSpaceManager = new BoundTag(m_valSpace);
			// Loads the item count from the info file, then the slot map. Both exist only after a
			// Flush has written them.
			LoadInfo();
			ReadList();
		}

		/// <summary>
		/// Constructor with three parameters
		/// </summary>
		/// <param name="dir">The directory to hold data files</param>
		/// <param name="size">Hash table size</param>
		/// <param name="n">rate</param>
		/// <param name="formatter">Formatter</param>
		internal BigHashStorageCore(IDirectory dir, int size, double n, IFormatter formatter)
		{
			m_hashTableChanged = false;
			m_dir = null;
			m_hashFile = null;
			m_keySpace = null;
			m_keySpaceIndex = null;
			m_valSpace = null;
			m_valSpaceIndex = null;
			m_keySpaceManager = null;
			m_valSpaceManager = null;
			m_n = 2;
			m_capacity = 0;
			m_map = null;
			m_iTotalObjects = 0;

			//Init variables
			m_dir = dir;
			m_formatter = formatter;
			string myInfo = "Info.bin";
			string myHashTable = "MyHashTable.bin";
			string myKeySpace = "MyKeySpace.bin";
			string myValSpace = "MyValueSpace.bin";
			string myMap = "MyMap.bin";
			
			m_hashFile = m_dir.New(myHashTable);
			m_keySpace = m_dir.New(myKeySpace);
			m_valSpace = m_dir.New(myValSpace);
			m_valSpaceIndex = m_dir.New(myMap);
			m_keySpaceIndex = m_dir.New(myInfo);

			m_n = n;

			// Get the capacity
			m_capacity = (int)(size * m_n);

			// Capacity is size times n. For example, size 1000 with n 2 gives 2000 slots and a
			// 50,000-byte table file. The SetLength below zero-fills the file, so every slot
			// starts with flag 0, meaning empty.
			if(m_capacity <= 0)
				throw new ZendarelOverflowException("Hashtable capacity can not be changed!");

			// Make a big hash table file
			m_hashFile.SetLength(m_capacity*ITEMSIZE);

			// Equip this table with space manager
			m_keySpaceManager = new BoundTag(m_keySpace);
			m_valSpaceManager = new BoundTag(m_valSpace);

			// Create a new hashMap
			m_map = new BitArray(m_capacity);
			// This is set so the first Flush writes the map and the info file, which LoadInfo and
			// ReadList need when the store is reopened.
			m_hashTableChanged = true;
		}

		#endregion

		#region Private Methods
		
		/// <summary>
		/// Find a position for saving.
		/// </summary>
		/// <param name="keyword">keyword</param>
		/// <param name="action">SEARCHFORWRITE: find an empty position; SEARCH: find the position of the key</param>
		/// <param name="hashValueA">hash value a</param>
		/// <param name="hashValueB">hash value b</param>
		/// <returns></returns>
		private int FindPos(string keyword, string action, ref int hashValueA, ref int hashValueB) 
		{
			lock(this) 
			{
				// In the default unchecked context this int sum wraps, which flips the top bit of
				// the first hash. Cast to uint it is never negative, so the modulo always gives a
				// slot in 0..capacity-1. For example, hash 0 gives 2147483648, which with 1000
				// slots is slot 648.
				long hashValue = m_hash1.GetHashCode(keyword) + int.MaxValue + 1;
				uint loc = (uint)hashValue;
				
				hashValueA = m_hash2.GetHashCode (keyword);
				hashValueB = m_hash3.GetHashCode (keyword);

				byte[] slot = new byte[ITEMSIZE];
				long offset;
				int pos = (int)(loc % m_capacity);
				int start = pos;

				lock(this) 
				{
					do 
					{
						// This relative seek from the current position amounts to an absolute seek
						// to pos * 25 bytes.
						offset = (pos * slot.Length - m_hashFile.Position);
						
						m_hashFile.Seek(offset,SeekOrigin.Current);
						m_hashFile.Read (slot,0,slot.Length);
			
						// The probe stops at the first empty slot. For writing that is the free
						// slot; for searching it means the key is absent.
						if(slot[ENABLE_FLAG] == 0) 
						{
							if(action == "SEARCHFORWRITE")
								return pos;
							
							if(action == "SEARCH")
								break;
						}
						else if(slot[ENABLE_FLAG] == 1) 
						{
							// A slot matches on the two secondary hashes alone. The stored key
							// text is never read back or compared here.
							if(BitConverter.ToInt32 (slot,HASH_A_FLAG) == hashValueA 
								&& BitConverter.ToInt32 (slot,HASH_B_FLAG) == hashValueB ) 
							{
								if(action == "SEARCHFORWRITE") 
									throw new ArgumentException(string.Format("The key is exist!", keyword.ToString()));
								
								if(action == "SEARCH")
									return pos;

							} 
							else
								pos = (pos+1) % m_capacity;
							
							// This is linear probing: after a mismatch the next slot is tried,
							// wrapping to 0. Coming back to the start slot means every slot was
							// visited, so -1 is returned.
							if(pos == start)
								break;
						}
						// A removed slot (flag 2) takes a write, but a search steps over it.
						else if(action == "SEARCHFORWRITE")
							return pos;
						else if((pos = (pos+1) % m_capacity) == start)
							break;
					} while (true);
				}
				return -1;
			}
		}

		/// <summary>
		/// Hash pos
		/// </summary>
		/// <param name="keyword"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		internal int GetHashtablePos(string keyword, string action)
		{
			lock(this) 
			{
				long hashValue = m_hash1.GetHashCode (keyword) + int.MaxValue + 1;
				uint loc = (uint)hashValue;

				int hashValueA = m_hash2.GetHashCode (keyword) ;
				int hashValueB = m_hash3.GetHashCode (keyword) ;

				byte[] slot = new byte[ITEMSIZE];
				long offset;
				int pos = (int)(loc % m_capacity);
				int start = pos;

				lock(this) 
				{					
					do 
					{
						offset = (pos * slot.Length - m_hashFile.Position);
						m_hashFile.Seek(offset,SeekOrigin.Current);
						m_hashFile.Read (slot,0,slot.Length);
					
						if(slot[ENABLE_FLAG] == 0) 
						{
							if(action == "SEARCHFORWRITE")
								return pos;
							if(action == "SEARCH")
								break;
						}
						else if(slot[ENABLE_FLAG] == 1) 
						{
							if(BitConverter.ToInt32 (slot,HASH_A_FLAG) == hashValueA 
								&& BitConverter.ToInt32 (slot,HASH_B_FLAG) == hashValueB )  
							{
								if(action == "SEARCHFORWRITE") 
									throw new ArgumentException(string.Format("The key is exist!", keyword.ToString()));
							
								if(action == "SEARCH")
									return pos;
							} 
							else
								pos = (pos+1) % m_capacity;
							
							if(pos == start)
								break;
						}
						else if(action == "SEARCHFORWRITE")
							return pos;
						else if((pos = (pos+1) % m_capacity) == start)
							break;
					} while (true);
				}
				return -1;
			}
		}

		/// <summary>
		/// Read the hash item at special pos
		/// </summary>
		/// <param name="hashPos">The hash pos</param>
		/// <returns></returns>
		internal byte[] ReadHashItem(int hashPos) 
		{
			lock(this) 
			{
				long offset = hashPos * ITEMSIZE;
				byte[] buf = new byte[ITEMSIZE];

				lock(m_hashFile) 
				{					
					long nTempOffset = offset-m_hashFile.Position;
					m_hashFile.Seek(nTempOffset, SeekOrigin.Current);
					m_hashFile.Read(buf,0,buf.Length);
				}

				return buf;
			}
		}
		
		/// <summary>
		/// Write the hash item at special pos
		/// </summary>
		/// <param name="hashPos">The hash pos</param>
		/// <param name="buf">Data</param>
		internal void WriteHashItem(int hashPos, byte[] buf) 
		{
			lock(this) 
			{
				long offset = hashPos * ITEMSIZE;
				lock(m_hashFile) 
				{
					long nTempOffset = offset-m_hashFile.Position;
					m_hashFile.Seek (nTempOffset,SeekOrigin.Current);
					m_hashFile.Write (buf,0,buf.Length);
				}
			}
		}

		/// <summary>
		/// Put a string to the spaces and return the address
		/// </summary>
		/// <param name="szStr"></param>
		/// <param name="spaceManager"></param>
		/// <returns></returns>
		private long PutString(string szStr, ISpaceManager spaceManager)
		{
			lock(this) 
			{
				byte[] buf = System.Text.Encoding.UTF8.GetBytes(szStr);
				ISpaceBlock block = spaceManager.Allocate (buf.Length);
				block.SetData(buf);

				return block.Position;	
			}
		}

		/// <summary>
		/// Put a object to the spaces and return the address
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="spaceManager"></param>
		/// <returns></returns>
		private long PutObject(object obj, ISpaceManager spaceManager)
		{
			lock(this) 
			{
				byte[] buf = null;
				// A null value is stored as a zero-length block, and GetObject maps length 0 back
				// to null.
				if (obj!=null)
					buf = ObjectConverter.ObjectToBytes(obj, m_formatter);
				else 
					buf = new byte[0];

				ISpaceBlock block = spaceManager.Allocate (buf.Length);
				block.SetData(buf);

				return block.Position;	
			}
		}

		/// <summary>
		/// Get string from the address
		/// </summary>
		/// <param name="loc">Address</param>
		/// <param name="spaceManager"></param>
		/// <returns></returns>
		private string GetString(long loc, ISpaceManager spaceManager)
		{
			lock(this) 
			{
				ISpaceBlock block = spaceManager.GetBlock(loc);
				byte[] buf = block.GetData();
				return System.Text.Encoding.UTF8.GetString(buf);
			}
		}

		/// <summary>
		/// Get object from the address
		/// </summary>
		/// <param name="loc"></param>
		/// <param name="spaceManager"></param>
		/// <returns></returns>
		private object GetObject(long loc, ISpaceManager spaceManager)
		{
			lock(this) 
			{
				byte[] buf = spaceManager.GetBlock(loc).GetData();
				if (buf.Length > 0)
					return ObjectConverter.BytesToObject(buf, m_formatter);
				
				return null;
			}
		}

		/// <summary>
		/// Write the hashmap into storage
		/// </summary>
		private void WriteList()
		{
			lock(this) 
			{
				// Truncate and rewind so that a previous, longer map leaves no trailing bytes.
				m_valSpaceIndex.SetLength(0);
				m_valSpaceIndex.Position = 0;
				new BinaryFormatter().Serialize(m_valSpaceIndex, m_map);
				m_valSpaceIndex.Flush();
			}
		}

		/// <summary>
		/// Read the hashmap from storage
		/// </summary>
		private void ReadList()
		{
			lock(this) 
			{
				BinaryFormatter formatter = new BinaryFormatter();
				// The binder rejects every type but BitArray, so reading the map file can produce
				// no other object.
				formatter.Binder = new BitArrayBinder();
				m_map =
					(BitArray)formatter.Deserialize (m_valSpaceIndex);
			}
		}

		/// <summary>
		/// Save infomation of storage to the information file
		/// </summary>
		private void SaveInfo()
		{
			lock(this) 
			{
				XmlDocument doc = new XmlDocument();
				XmlNode root = doc.CreateNode(XmlNodeType.Element, "Info", "");
				
				XmlNode num = doc.CreateNode(XmlNodeType.Element, "Num","");
				num.InnerText = m_iTotalObjects.ToString();
				root.AppendChild(num);

				doc.AppendChild(root);

				byte[] xmlBuf = System.Text.Encoding.UTF8.GetBytes( doc.OuterXml);
				
				// Truncate first so the new XML replaces the old file instead of overwriting only
				// its start.
				m_keySpaceIndex.SetLength(0);
				m_keySpaceIndex.Write(xmlBuf, 0, xmlBuf.Length);
				m_keySpaceIndex.Flush();
			}
		}

		/// <summary>
		/// Load infomation from the information file
		/// </summary>
		private void LoadInfo()
		{
			lock(this) 
			{
				byte[] buf = new byte[(int)m_keySpaceIndex.Length];
				m_keySpaceIndex.Read(buf, 0, buf.Length);
				string xml = System.Text.Encoding.UTF8.GetString(buf);

				XmlDocument doc = new XmlDocument();
				// External resources referenced by the XML are not resolved.
				doc.XmlResolver = null;
				doc.LoadXml(xml);

				// A missing Num element or non-numeric text throws here.
				m_iTotalObjects = int.Parse(doc.SelectSingleNode("//Info/Num").InnerText);
			}
		}

		/// <summary>
		/// Only lets the hash map type through when reading the map file
		/// </summary>
		private sealed class BitArrayBinder : SerializationBinder
		{
			/// <summary>
			/// Matches on the full type name only; the assembly name is ignored.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(BitArray).FullName)
					return typeof(BitArray);

				throw new SerializationException("Unexpected type in hash map: " + typeName);
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Insert object which key is string
		/// </summary>
		/// <param name="key">object key</param>
		/// <param name="value">object value</param>
		/// <returns></returns>
		public int Insert(string key, object value)
		{
			if (key == null)
				throw new ArgumentNullException("key");

			lock(this)
			{
				int hashValueA = 0;		//Hash value of a
				int hashValueB = 0;		//Hash value of b
				// The slot is searched before any space is allocated, so a duplicate key throws
				// ArgumentException without leaving key or value blocks behind.
				int	hashPos = FindPos(key, "SEARCHFORWRITE", ref hashValueA, ref hashValueB);

				if (hashPos >= 0)
				{
					//Insert into key and value storage
					long keyPointer = PutString (key, m_keySpaceManager);
					long valuePointer = PutObject (value, m_valSpaceManager);;

					//Insert into hash table
					byte [] buf = new byte[ITEMSIZE];

					// Slot layout is 25 bytes: the flag (1 = used), hash A at 1, hash B at 5, then
					// the 8-byte value pointer at 9 and the 8-byte key pointer at 17.
					buf[ENABLE_FLAG]	= 1;

					BitConverter.GetBytes (hashValueA).CopyTo (buf,HASH_A_FLAG);
					BitConverter.GetBytes (hashValueB).CopyTo (buf,HASH_B_FLAG);
					BitConverter.GetBytes (valuePointer).CopyTo (buf,VALUE_POINTER_FLAG);
					BitConverter.GetBytes (keyPointer).CopyTo (buf,KEY_POINTER_FLAG);
					WriteHashItem (hashPos,buf);
					// The count reaches disk only through SaveInfo during Flush.
					m_iTotalObjects++;

					// Refresh table list
					m_map[hashPos] = true;
					m_hashTableChanged = true;
					return hashPos;
				}

				// Reached when FindPos walked every slot without finding an empty one.
				throw new ArgumentOutOfRangeException("File is full!");
			}
		}
		/// <summary>
		/// Force to flush file 
		/// </summary>
		public void Flush()
		{
			lock(this) 
			{
				// Nothing is written unless m_hashTableChanged is set. Insert, Remove, Clear, the
				// indexer setter and N all set it.
				if(m_hashTableChanged)
				{
					// Serialize hashmap object
					if(m_valSpaceIndex.CanSeek && m_valSpaceIndex.CanWrite)
						WriteList();
					// Save infomation of storage
					if(m_keySpaceIndex.CanSeek && m_keySpaceIndex.CanWrite)
						SaveInfo();

					// Flush all storages
					m_hashFile.Flush(); 
					m_valSpaceIndex.Flush();
					m_keySpaceIndex.Flush();
					m_keySpaceManager.Flush();
					m_valSpaceManager.Flush();
					m_dir.Flush();

					m_hashTableChanged = false;
				}
			}
		}

		/// <summary>
		/// Close storage
		/// </summary>
		public void Close()
		{
			lock(this) 
			{
				// Flush first so the map and item count are saved before the streams close.
				Flush();

				m_hashFile.Close();
				m_valSpaceIndex.Close();
				m_keySpaceIndex.Close();
				m_keySpaceManager.Close();
				m_valSpaceManager.Close();
				m_dir.Close();
			}
		}

		/// <summary>
		/// Do not implement this method in file system storage
		/// </summary>
		public void Optimize()
		{
		}
		#endregion

		#region IDictionary Members
		public bool ContainsKey(object key)
		{
			return Contains(key);
		}

		/// <summary>
		/// Add an item with a string key
		/// </summary>
		/// <param name="key">The key to be added</param>
		/// <param name="value">The value to be added</param>
		public void Add(object key, object value)
		{
			// A key that is not a string throws InvalidCastException. A null key passes the cast
			// and Insert throws ArgumentNullException.
			Insert( (string)key, value );
		}
		
		/// <summary>
		/// Cleear the Hash table
		/// </summary>
		public void Clear()
		{
			lock(this) 
			{
				long fileLen = m_hashFile.Length;
				m_hashFile.SetLength(0);
				// Shrinking to zero and growing back zero-fills the table. This marks every slot
				// empty while keeping the capacity.
				m_hashFile.SetLength(fileLen);	// reset file length
				
				// Clear space manager
				m_keySpaceManager.Clear();
				m_valSpaceManager.Clear();

				m_iTotalObjects = 0;
				// The new map has the same length as before, with all bits false.
				m_map = new BitArray(m_map.Count);
				m_hashTableChanged = true;
			}
		}
		
		/// <summary>
		/// Weathet contains the specified key
		/// </summary>
		/// <param name="key">the specified key</param>
		/// <returns></returns>
		public bool Contains(object key)
		{
			lock(this) 
			{
				int iPos = GetHashtablePos((string)key, "SEARCH");
	
				if (iPos >= 0)
				{
					return true; //HasKey
				}

				return false;
			}
		}

		/// <summary>
		/// Get the enumerator for 
		/// </summary>
		/// <returns></returns>
		public IDictionaryEnumerator GetEnumerator()
		{
			lock(this) 
			{
				return new BigHashStorageCoreEnumerator(this);
			}
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public ICollection Keys
		{
			get 
			{
				lock(this) 
				{
					ArrayList keyList = new ArrayList();

					IDictionaryEnumerator e = this.GetEnumerator();
					while (e.MoveNext())
						keyList.Add(e.Key);

					return keyList;
				}
			}
		}
		
		/// <summary>
		/// Remove the item with specified key
		/// </summary>
		/// <param name="key">The specified key</param>
		public void Remove(object key)
		{
			lock(this) 
			{
				int iPos = GetHashtablePos( (string)key, "SEARCH" );
				if(iPos >= 0) 
				{
					byte[] buf = ReadHashItem(iPos);
					// Flag 2 frees the slot and keeps the probe chain going past it. The old hashes
					// and pointers stay in the bytes but are ignored, and the pointers are still read
					// from this buffer below.
					buf[ENABLE_FLAG] = 2;

					//Release current space
					m_valSpaceManager.Release(BitConverter.ToInt64(buf, VALUE_POINTER_FLAG));
					m_keySpaceManager.Release(BitConverter.ToInt64(buf, KEY_POINTER_FLAG));

					WriteHashItem (iPos,buf);
					m_iTotalObjects--;

					// Refresh table list
					m_map[iPos] = false;
					m_hashTableChanged = true;
				} 
				else 
				{
					// A missing key throws instead of being ignored.
					throw new ArgumentOutOfRangeException ("Cannot find the key " + key.ToString());
				}
			}
		}

		public ICollection Values
		{
			get 
			{
				lock(this) 
				{
					ArrayList valueList = new ArrayList();
					// Two passes: the keys are collected first, then each value is looked up again
					// by key.
					foreach(string szKey in this.Keys)
						valueList.Add(this[szKey]);

					return valueList;
				}
			}
		}

		public object this[object key]
		{
			get
			{
				lock(this) 
				{
					int iPos = GetHashtablePos((string)key, "SEARCH");

					if (iPos >= 0)
					{
						byte[] buf = ReadHashItem(iPos);
						long pointer = BitConverter.ToInt64(buf,VALUE_POINTER_FLAG);
						
						return GetObject(pointer, m_valSpaceManager);
					}
					
					// A missing key throws ArgumentNullException; null is returned only for a
					// stored null value.
					throw new ArgumentNullException("Cannot find the value");
				}
			}
			set
			{
				lock(this) 
				{
					int iPos = GetHashtablePos ((string)key,"SEARCH");
					if (iPos >= 0)
					{
						byte[] buf = ReadHashItem (iPos);
						// The old value block is released before the new one is allocated, so its
						// space can be reused. The key block and hashes are kept.
						m_valSpaceManager.Release (BitConverter.ToInt64(buf,VALUE_POINTER_FLAG));
						long pointer = PutObject(value, m_valSpaceManager);
						BitConverter.GetBytes (pointer).CopyTo (buf,VALUE_POINTER_FLAG);
						WriteHashItem (iPos,buf);
					}
					else
					{
						// Insert raises the item count; replacing an existing value does not.
						this.Insert ((string)key, value);						
					}
					// Needed even when only the slot was rewritten, so that Flush flushes the
					// table file.
					m_hashTableChanged = true;
				}
			}
		}


		public void CopyTo(Array array, int index) 
		{ 
			lock(this) 
			{
				IDictionaryEnumerator myEnumerator = this.GetEnumerator();
				while (myEnumerator.MoveNext()) 
				{
					array.SetValue (myEnumerator.Current, index);
					index++;
				}
			}
		}

		public int Count 
		{
			get 
			{
				lock(this) 
				{
					// Returns the saved count rather than scanning the slots.
					return m_iTotalObjects;
				}
			}
		}
        
		public bool IsSynchronized
		{
			get { lock(this) {return false;} }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			lock(this) 
			{
				return new BigHashStorageCoreEnumerator(this);
			}
		}
		#endregion
		#region Inner Methods
		/// <summary>
		/// Get key by hash pos
		/// </summary>
		/// <param name="nHashPos">The hash pos</param>
		/// <returns></returns>
		internal string GetKeyByPos(int nHashPos) 
		{	
			lock(this) 
			{
				long offset = nHashPos * ITEMSIZE;
				byte[] buf = new byte[ITEMSIZE];
				
				lock(this)
				{
					long nTempOffset = offset-m_hashFile.Position;
					m_hashFile.Seek (nTempOffset,SeekOrigin.Current);
					m_hashFile.Read (buf,0,buf.Length);
				}

				// The flag byte is not checked here, so the caller must pass a used slot.
				long pointer = BitConverter.ToInt64(buf,KEY_POINTER_FLAG);
		
				return this.GetString(pointer, this.m_keySpaceManager);
			}
		}
		#endregion
	}
}
