/*
 * Spreads string-keyed entries over a chain of BigHashStorageCore instances, each stored in a
 * subdirectory c_0, c_1 and so on, plus an info.xml file that records num and the next core's
 * capacity. Insert fills the last core until it holds m_MaxEntries / ResizeFactor entries. It then
 * flushes, adds a new core of m_MaxEntries capacity and multiplies m_MaxEntries by the factor.
 * Lookups, updates and removals scan the cores in order through FindCoreIndex. Changes set
 * m_IsDirty, and Flush writes the cores, the metadata and the directory only while that flag is
 * set.
 */
namespace Zendarel.Collections
{
	using System;
	using System.Collections;
	using Zendarel.IO;
	using Zendarel.Exceptions;

	#region  --- BigHashStorage ---

	using Zendarel;
	using System.Runtime.CompilerServices;


	public class BigHashStorage : IDictionary, IBHS
	{
		#region Private Fields

		/// <summary>
		/// The opening constructor requires this file; OpenOrCreate decides between opening and
		/// creating by whether the directory has any files.
		/// </summary>
		private const string MetaDataFileName = "info.xml";

		/// <summary>
		/// Capacity handed to the next core created, persisted as numE. After each creation it is
		/// multiplied by the resize factor, so dividing by the factor gives the last core's
		/// capacity.
		/// </summary>
		private int m_MaxEntries;
		/// <summary>
		/// Passed unchanged to every new core and persisted as num; ReadMetaData reads it back with
		/// int.Parse.
		/// </summary>
		private double m_Num;
		private IDirectory m_Dir;
		/// <summary>
		/// Order matters: the core at index i lives in subdirectory c_i, and new cores are appended
		/// at the end.
		/// </summary>
		internal System.Collections.Generic.IList<BigHashStorageCore> m_BHSList;
		private System.Runtime.Serialization.IFormatter m_Formatter;
		/// <summary>
		/// Flush and Close skip all writing while this is false.
		/// </summary>
		private bool m_IsDirty;

		#region Storage settings

		/// <summary>
		/// Control the growth of the storage core's max entries
		/// max_entries[n+1] = max_entries[n] * ResizeFactor
		/// </summary>
		private int m_ResizeFactor;
		public int ResizeFactor
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
				int result;(result) = m_ResizeFactor;return(result);
			}
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			set
			{
				m_ResizeFactor = value;
			}
		}


		/// <summary>
		/// Control the init size of the storage
		/// </summary>
		private int m_InitSize;
		public int InitSize 
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
				int result;(result) = m_InitSize;return (result);
			}
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			set
			{
				m_InitSize = value;
			}
		}

		#endregion Storage settings
		
		/// <summary>
		/// Linear scan returning the index of the first core whose ContainsKey is true, or -1; the
		/// cost grows with the number of cores. The lock is reentrant, so callers already holding
		/// it do not block.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
private int FindCoreIndex(string numHashKey)
		{
			
		lock(this) {
			for (int i = 0; i < m_BHSList.Count; i++)
			{
				if (m_BHSList[i].ContainsKey(numHashKey))
				{int foundIndex;(foundIndex) = i;return(foundIndex);}
			}
			int notFound;(notFound) = -1;return(notFound);
		}
		}
		#endregion

		#region Public Methods

		#region  --- Constructor ---

		/// <summary>
		/// Open a existing storage
		/// </summary>
		/// <remarks>
		/// The created instance use a default init size - 100000
		/// </remarks>
		/// <param name="dir">Target directory</param>
		/// <param name="formatter">The formatter used to serialize the key/values</param>
		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public BigHashStorage(IDirectory dir, System.Runtime.Serialization.IFormatter formatter)
		{
			// Defaults are set first so ReadMetaData can overwrite m_Num and m_MaxEntries;
			// ResizeFactor is not stored in info.xml, so a reopened storage uses 2 unless changed
			// later.
			m_ResizeFactor = 2; m_InitSize = 100000;m_BHSList = null;m_IsDirty = false;

			this.m_Dir = dir;
			this.m_Formatter = formatter;

			if (m_Dir.Exists(MetaDataFileName))
			{
				ReadMetaData();
			}
			else
			{
				throw new ZendarelBadFormatException();
			}

			int i = 0;
			m_BHSList = new System.Collections.Generic.List<BigHashStorageCore>();
			// Cores are loaded by consecutive index from c_0 and loading stops at the first
			// missing number.
			while (this.m_Dir.ExistsDirectory(string.Format("c_{0}", i)))
			{
				IDirectory dirZ = this.m_Dir.OpenDirectory(string.Format("c_{0}", i));
				m_BHSList.Add(new BigHashStorageCore(dirZ, this.m_Formatter));
				i++;
			}
		}


		/// <summary>
		/// Create a empty storage with specified init size
		/// </summary>
		/// <param name="dir">Target directory</param>
		/// <param name="formatter">The formatter would be used to serialize the key/values</param>
		/// <param name="n">Initial size</param>
		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public BigHashStorage(IDirectory dir, double n, System.Runtime.Serialization.IFormatter formatter)
		{
			m_ResizeFactor = 2; m_InitSize = 100000;m_BHSList = null;m_IsDirty = false;

			this.m_Dir = dir;
			this.m_Formatter = formatter;
			this.m_Num = n;
			// With the default init size 100000 and factor 2, c_0 gets capacity 100000 and
			// m_MaxEntries becomes 200000.
			this.m_MaxEntries = m_InitSize;
			m_BHSList = new System.Collections.Generic.List<BigHashStorageCore>();
			IDirectory newDir = this.m_Dir.NewDirectory("c_0");
			m_BHSList.Add(new BigHashStorageCore(newDir, this.m_MaxEntries, n, this.m_Formatter));
			this.m_MaxEntries *= this.m_ResizeFactor;
			
			// Marked dirty so the first Flush writes info.xml for the new storage.
			this.m_IsDirty = true;
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public static BigHashStorage OpenOrCreate(IDirectory dir, System.Runtime.Serialization.IFormatter formatter)
		{
			BigHashStorage BHSF;
			// A directory with files but no info.xml makes the opening constructor throw
			// ZendarelBadFormatException. An empty directory creates a storage with n = 2.
			if (dir.FileCount > 0)
				BHSF = new BigHashStorage(dir, formatter);
			else
				BHSF = new BigHashStorage(dir, 2, formatter);
			return BHSF;
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public static BigHashStorage OpenOrCreate(IDirectory dir)
		{
			BigHashStorage BHSF = OpenOrCreate(dir, new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter());
			return BHSF;
		}


		/// <summary>
		/// Insert a key/pair
		/// </summary>
		/// <remarks>
		/// When the size of the storage oversize predefined count - init size
		/// it will create a new storage entries
		/// </remarks>
		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public int Insert(string key, object value)
		{
			
		lock(this) {
			// Uniqueness is checked across all cores, so a duplicate key throws even if it lives
			// in an older core.
			if (FindCoreIndex(key) != -1) 
				throw new Exception(string.Format("{0} already exist", key));

			if (m_BHSList.Count > 0)
			{
				IBHS temp = m_BHSList[m_BHSList.Count - 1] as IBHS;
				// Threshold example: after creation m_MaxEntries is 200000, so c_0 accepts entries
				// while Count < 100000. Then c_1 is made with 200000, m_MaxEntries becomes 400000,
				// and c_1 fills to 200000.
				if (temp.Count < (m_MaxEntries / this.m_ResizeFactor))
				{int insertResult;(insertResult) = temp.Insert(key, value);return(insertResult);}
			}

			// Existing cores and metadata are written out before a new core directory is added.
			this.Flush();

			IDirectory newDir = this.m_Dir.NewDirectory(string.Format("c_{0}", m_BHSList.Count));
			m_BHSList.Add(new BigHashStorageCore(newDir, this.m_MaxEntries, m_Num, this.m_Formatter));
			this.m_MaxEntries *= this.m_ResizeFactor;

			this.m_IsDirty = true;
			// The new core starts empty, so the retry inserts into it as long as its threshold is
			// above zero.
			int retryResult;(retryResult) = Insert(key, value);return(retryResult);
		}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public void Flush()
		{
			
		lock(this) {
			if (m_IsDirty) 
			{
				foreach (IBHS temp in this.m_BHSList)
				{
					temp.Flush();
				}
				WriteMetaData();
				this.m_Dir.Flush();
				m_IsDirty = false;
			}
		}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
private void WriteMetaData()
		{
			
			lock(this) {
				// Writes a document of the form <info><num>…</num><numE>…</numE></info>, the shape
				// ReadMetaData queries with info/num and info/numE.
				using (System.IO.Stream stream = this.m_Dir.New(MetaDataFileName, true))
				using (System.IO.StreamWriter writer = new System.IO.StreamWriter(stream, System.Text.Encoding.UTF8))
				{
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					System.Xml.XmlNode xn = doc.CreateNode(System.Xml.XmlNodeType.Element, "info", "");

					System.Xml.XmlNode xn1 = doc.CreateNode(System.Xml.XmlNodeType.Element, "num", "");
					xn1.InnerText = m_Num.ToString();
					xn.AppendChild(xn1);

					System.Xml.XmlNode xn2 = doc.CreateNode(System.Xml.XmlNodeType.Element, "numE", "");
					xn2.InnerText = this.m_MaxEntries.ToString();
					xn.AppendChild(xn2);

					doc.AppendChild(xn);
					writer.Write(doc.OuterXml);
				}
			}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
private void ReadMetaData()
		{
			
			lock(this) {
				using (System.IO.Stream stream = this.m_Dir.Open(MetaDataFileName))
				using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
				{
					string xml = reader.ReadToEnd();

					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					// With no resolver, loading does not fetch external DTDs or entities
					// referenced by the XML.
					doc.XmlResolver = null;
					doc.LoadXml(xml);

					this.m_Num = int.Parse(doc.SelectSingleNode("info/num").InnerText);
					this.m_MaxEntries = int.Parse(doc.SelectSingleNode("info/numE").InnerText);
				}
			}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public void Close()
		{
			
		lock(this) {
			// Flushing first ensures dirty data reaches the cores before each core and then the
			// directory is closed.
			this.Flush();

			foreach (IBHS temp in this.m_BHSList)
			{
				temp.Close();
			}
			this.m_Dir.Close();
		}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public void Optimize()
		{
			throw new Exception("C# language feature not supported");
		}
		#endregion

		#region  --- IDictionary Requirements ---
		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public bool ContainsKey(object key)
		{
			bool result;(result) = Contains(key);
			return (result);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public void Add(object key, object value)
		{
			// The key is cast to string, so a non-string key throws InvalidCastException.
			Insert((string)key, value);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public void Clear()
		{
			
		lock(this) {
			// Each core is emptied, but the core list and its subdirectories stay, so later
			// inserts still go to the last core.
			foreach (IBHS temp in this.m_BHSList)
			{
				temp.Clear();
			}
			m_IsDirty = true;
		}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public bool Contains(object key)
		{
			
		int lintIndex = -1;

		lock(this) {
				if ((lintIndex = FindCoreIndex((string)key)) != -1)
				{bool found;(found) = true;return(found);}
			
		bool notFound;(notFound) = false;return(notFound);}
			
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public IDictionaryEnumerator GetEnumerator()
		{
			System.Collections.IDictionaryEnumerator enumerator = new BigHashStorageEnumerator(this); return enumerator;
		}

public bool IsFixedSize
		{ [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return false; } }
public bool IsReadOnly 
		{ [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return false; } }

public ICollection Keys
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
				
		lock(this) {
					// Builds a snapshot of keys in core order; later changes to the storage do not
					// alter the returned list.
					ArrayList list = new ArrayList();
					foreach (IBHS temp in this.m_BHSList)
					{
						list.AddRange(temp.Keys);
					}
					ICollection result;(result) = list;return (result);}
				
			}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public void Remove(object key)
		{
			
		int lintIndex = -1;
		lock(this) {
				// Removing an absent key does nothing to the cores but still marks the storage
				// dirty.
				if ((lintIndex = FindCoreIndex((string)key)) != -1)
				{
					m_BHSList[lintIndex].Remove((string)key);
				}
				m_IsDirty = true;
			}
			
		}


public ICollection Values
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
				
		lock(this) {
					ArrayList list = new ArrayList();
					// Each value is fetched through the indexer, which rescans the cores per key;
					// the order matches Keys.
					foreach (string temp in this.Keys)
					{
						list.Add(this[temp]);
					}
					ICollection result;(result) = list;return (result);}
				
			}
		}

public object this[object key]
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
					
		lock(this) {
						int lintIndex = -1;
						if ((lintIndex = FindCoreIndex((string)key)) != -1)
						{
							object lobjValue = m_BHSList[lintIndex][key];
							object result;(result) = lobjValue;return(result);
						}

						// An absent key throws ArgumentNullException with the message text shown.
						throw new ArgumentNullException("unknow key");}
					
			}
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			set
			{
				
		lock(this) {
					int lintIndex = -1;
					// The setter only replaces values of existing keys; new keys must go through
					// Insert or Add.
					if ((lintIndex = FindCoreIndex((string)key)) != -1)
					{
						m_BHSList[lintIndex][key] = value;
					}
					else
					{
						throw new Exception("unknow key");
					}
					m_IsDirty = true;
				}
				
			}
		}


		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
public void CopyTo(Array array, int index)
		{
			
		lock(this) {
				IDictionaryEnumerator lEnum = GetEnumerator();
				while (lEnum.MoveNext())
				{
					// Only keys are copied, into consecutive slots starting at index; the array
					// must have room for Count items.
					array.SetValue(lEnum.Key, index++);
				}
			}
			
		}

public int Count
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
				
		lock(this) {
					// Sums the per-core counts, so the total reflects every core in the chain.
					int N = 0;
					foreach (IBHS temp in this.m_BHSList)
						N += temp.Count;
					int result;(result) = N;return(result);}
				
			}
		}

public bool IsSynchronized
		{[MethodImplAttribute(MethodImplOptions.NoInlining)] get {return false;}

		}
/// <summary>
/// Returns the same object the methods lock on, so an external lock on SyncRoot excludes them all.
/// </summary>
public object SyncRoot
		{[MethodImplAttribute(MethodImplOptions.NoInlining)] get {return(this);}

		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)] 
IEnumerator IEnumerable.GetEnumerator()
		{bool lockTaken=false;
			// Only creating the enumerator runs under the lock; the lock is released on return,
			// before any iteration.
			try {System.Threading.Monitor.Enter(this,ref lockTaken);
return (new BigHashStorageEnumerator(this));} finally {if(lockTaken){System.Threading.Monitor.Exit(this);}}
		}
		#endregion
		#endregion
	}
	#endregion
}
