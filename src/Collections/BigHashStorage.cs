/*
 * A string-keyed dictionary kept on disk as a chain of sub-tables, each a BigHashStorageCore in
 * its own subdirectory bhs0, bhs1 and so on, with sizing state kept in info.xml. Lookups scan the
 * sub-tables in order, and inserts go to the newest one until it is full; then a new sub-table is
 * created with a capacity ResizeFactor times larger. Every mutation sets a dirty flag, and Flush
 * writes the sub-tables, the info file and the directory only while that flag is set. Most public
 * members lock on the instance; the enumerator does not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Zendarel.IO;
using Zendarel.Exceptions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Zendarel.Collections
{
    #region """大型哈希存储器"""
    public class BigHashStorage : IDictionary, IBHS
    {
        /// <summary>
        /// Holds the FileSize and UnitSize values that the opening constructor needs to resume
        /// growth where it stopped.
        /// </summary>
        private const String m_infoFile = "info.xml";
        #region """私有域"""
        //1->2->4->8->16......
        private int m_ResizeFactor = 2;
        /// <summary>
        /// Insert compares against m_UnitSize / ResizeFactor, so changing this after sub-tables
        /// exist shifts when the newest one counts as full.
        /// </summary>
        public int ResizeFactor
        {
            get { return m_ResizeFactor; }
            set { m_ResizeFactor = value; }
        }

        private int m_InitSize = 100000;
        public int InitSize
        {
            get { return m_InitSize; }
            set { m_InitSize = value; }
        }
        /// <summary>
        /// Capacity for the next sub-table to be created, which is ResizeFactor times the newest
        /// one's capacity. With the defaults it runs 100000, 200000, 400000 and so on.
        /// </summary>
        private int m_UnitSize;
        //记录文件大小
        private double m_FileSize = 0;
        //文件访问
        private IDirectory m_FileAccesser = null;
        /// <summary>
        /// Position i maps to subdirectory bhs{i}. GetIndex, Keys and the enumerator all rely on
        /// this order.
        /// </summary>
        internal IList<BigHashStorageCore> m_BHSList = null;
        private IFormatter m_Formatter = null;

        /// <summary>
        /// Set by every mutation and by sub-table creation, and cleared only by Flush.
        /// </summary>
        private bool HaveChanged = false;
        #endregion

        #region """私有方法"""
        /// <summary>
        /// Returns the position of the first sub-table that holds the key, or -1. Each call is a
        /// linear scan over all sub-tables. Insert keeps each key in one sub-table only.
        /// </summary>
        private int GetIndex(String key)
        {
            lock (this)
            {
                for (int i = 0; i < m_BHSList.Count; i++)
                {
                    if (m_BHSList[i].ContainsKey(key))
                    {
                        return i;
                    }
                }
                return -1;
            }
        }
        #endregion

        #region """构造函数"""
        /// <summary>
        /// Opens an existing store. It throws ZendarelBadFormatException when info.xml is absent,
        /// and it restores m_UnitSize from that file so that later sub-tables keep the doubling
        /// sequence.
        /// </summary>
        public BigHashStorage(IDirectory dir, IFormatter formatter)
        {
            m_FileAccesser = dir;
            m_Formatter = formatter;
            if (m_FileAccesser.Exists(m_infoFile))
            {
                ReadInfoFile();
            }
            else
            {
                throw new ZendarelBadFormatException();
            }

            int index = 0;
            m_BHSList = new List<BigHashStorageCore>();
            // Stops at the first missing bhsN. Any directory numbered past a gap is not loaded.
            while (m_FileAccesser.ExistsDirectory(String.Format("bhs{0}", index)))
            {
                IDirectory subdir = m_FileAccesser.OpenDirectory(String.Format(@"bhs{0}", index));
                m_BHSList.Add(new BigHashStorageCore(subdir, this.m_Formatter));
                index++;
            }
        }

        /// <summary>
        /// Creates a new store. For example, with InitSize 100000 it creates bhs0 with capacity
        /// 100000 and leaves m_UnitSize at 200000 for the next sub-table.
        /// </summary>
        public BigHashStorage(IDirectory dir, double n, IFormatter formatter)
        {
            m_FileAccesser = dir;
            m_Formatter = formatter;
            m_FileSize = n;
            m_UnitSize = m_InitSize;
            m_BHSList = new List<BigHashStorageCore>();
            IDirectory subdir = m_FileAccesser.NewDirectory(@"bhs0");
            m_BHSList.Add(new BigHashStorageCore(subdir, m_UnitSize, n, m_Formatter));
            m_UnitSize *= m_ResizeFactor;
            HaveChanged = true;
        }


        #endregion

        #region """公共方法"""

        /// <summary>
        /// A directory with any files is opened, so it must already contain info.xml. An empty
        /// directory gets a new store created with FileSize 2.0.
        /// </summary>
        public static BigHashStorage OpenOrCreate(IDirectory dir, IFormatter formatter)
        {
            if (dir.FileCount > 0)
            {
                return new BigHashStorage(dir, formatter);
            }
            else
            {
                return new BigHashStorage(dir, 2.0d, formatter);
            }
        }

        public static BigHashStorage OpenOrCreate(IDirectory dir)
        {
            return OpenOrCreate(dir, new BinaryFormatter());
        }


        /// <summary>
        /// Returns whatever the chosen sub-table's Insert returns.
        /// </summary>
        public int Insert(String key, Object value)
        {
            lock (this)
            {
                if (GetIndex(key) == -1)
                {
                    IBHS subhashtable;
                    if (m_BHSList.Count > 0)
                    {
                        subhashtable = m_BHSList[m_BHSList.Count - 1];
                        // m_UnitSize / m_ResizeFactor equals the newest sub-table's capacity.
                        // Example: bhs1 was created with 200000 and m_UnitSize is now 400000, so
                        // bhs1 accepts keys until it holds 200000.
                        if (subhashtable.Count < m_UnitSize / m_ResizeFactor)
                        {
                            HaveChanged = true;
                            return subhashtable.Insert(key, value);
                        }
                    }
                    // Saves the existing sub-tables before the directory for the new one is
                    // created.
                    Flush();
                    IDirectory subdir = m_FileAccesser.NewDirectory(String.Format(@"bhs{0}", m_BHSList.Count));
                    m_BHSList.Add(new BigHashStorageCore(subdir, m_UnitSize, this.m_FileSize, m_Formatter));
                    m_UnitSize *= m_ResizeFactor;
                    HaveChanged = true;
                    // Retries the insert. The new sub-table is empty and below its capacity, so
                    // the second pass stores the key there.
                    return Insert(key, value);
                }
                else
                {
                    // A duplicate key is rejected with an exception, never overwritten.
                    throw new Exception(String.Format(@"The key:{0} exists in big hashtable!", key));
                }
            }
        }

        /// <summary>
        /// Writes sub-tables first, then info.xml, then flushes the directory.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                // Nothing is written unless an insert, Clear, Remove or an indexer set has marked
                // the table changed.
                if (HaveChanged)
                {
                    foreach (IBHS hs in m_BHSList)
                    {
                        hs.Flush();
                    }
                    WriteInfoFile();
                    m_FileAccesser.Flush();
                    HaveChanged = false;
                }
            }
        }

        /// <summary>
        /// Writes a single element of the form CLASS containing FileSize and UnitSize, replacing
        /// any earlier info.xml.
        /// </summary>
        private void WriteInfoFile()
        {
            lock (this)
            {
                using (Stream sw = m_FileAccesser.New(m_infoFile, true))
                {
                    using (StreamWriter swrite = new StreamWriter(sw, Encoding.UTF8))
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        XmlNode xn = xmldoc.CreateNode(XmlNodeType.Element, @"CLASS", "");
                        XmlNode fileSizeNode = xmldoc.CreateNode(XmlNodeType.Element, @"FileSize", "");
                        fileSizeNode.InnerText = this.m_FileSize.ToString();
                        xn.AppendChild(fileSizeNode);
                        XmlNode unitSizeNode = xmldoc.CreateNode(XmlNodeType.Element, @"UnitSize", "");
                        unitSizeNode.InnerText = this.m_UnitSize.ToString();
                        xn.AppendChild(unitSizeNode);
                        xmldoc.AppendChild(xn);
                        swrite.Write(xmldoc.OuterXml);
                    }
                }

            }
        }

        /// <summary>
        /// Throws if either element is missing or does not parse as a number.
        /// </summary>
        private void ReadInfoFile()
        {
            lock (this)
            {
                using (Stream s = m_FileAccesser.Open(m_infoFile))
                {
                    using (StreamReader sread = new StreamReader(s, Encoding.UTF8))
                    {
                        String strinfo = sread.ReadToEnd();
                        XmlDocument xmldoc = new XmlDocument();
                        // Stops the loader from resolving external resources that the XML might
                        // refer to.
                        xmldoc.XmlResolver = null;
                        xmldoc.LoadXml(strinfo);
                        m_FileSize = double.Parse(xmldoc.SelectSingleNode(@"CLASS/FileSize").InnerText);
                        m_UnitSize = int.Parse(xmldoc.SelectSingleNode(@"CLASS/UnitSize").InnerText);
                    }
                }

            }
        }

        /// <summary>
        /// Flushes before closing the sub-tables, so pending changes and the info file are written
        /// first.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                Flush();
                foreach (IBHS hs in m_BHSList)
                {
                    hs.Close();
                }
                m_FileAccesser.Close();
            }
        }

        public void Optimize()
        {
            throw new Exception(@"No Implemented!");
        }

        #region """IDictionary接口实现"""
        public bool ContainsKey(object key)
        {
            return Contains(key);
        }

        public void Add(object key, object value)
        {
            Insert((String)key, value);
        }

        /// <summary>
        /// Empties each sub-table but keeps all of them, along with their directories and
        /// m_UnitSize. Later inserts still go to the newest sub-table.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                foreach (IBHS hs in m_BHSList)
                {
                    hs.Clear();
                }
                HaveChanged = true;
            }
        }

        /// <summary>
        /// The key is cast to String, so a key of any other type throws InvalidCastException.
        /// </summary>
        public bool Contains(object key)
        {
            lock (this)
            {
                int index = -1;
                if ((index = GetIndex((String)key)) == -1)
                {
                    return false;
                }
                return true;
            }
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return new BigHashStorageEnumerator(this);
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Concatenates keys in sub-table order, as a new ArrayList that later changes do not
        /// affect.
        /// </summary>
        public ICollection Keys
        {
            get
            {
                lock (this)
                {
                    ArrayList sal = new ArrayList();
                    foreach (IBHS bhs in m_BHSList)
                    {
                        sal.AddRange(bhs.Keys);
                    }
                    return sal;
                }

            }
        }

        /// <summary>
        /// A missing key changes nothing in the sub-tables but still marks the store as changed.
        /// </summary>
        public void Remove(object key)
        {
            lock (this)
            {
                int index = -1;
                if ((index = GetIndex((String)key)) != -1)
                {
                    m_BHSList[index].Remove((String)key);
                }
                HaveChanged = true;
            }
        }

        /// <summary>
        /// Looks up each key again through the indexer, so each value costs another scan of the
        /// sub-tables.
        /// </summary>
        public ICollection Values
        {
            get
            {

                lock (this)
                {
                    ArrayList sal = new ArrayList();
                    foreach (String s in Keys)
                    {
                        sal.Add(this[s]);
                    }
                    return sal;
                }

            }
        }

        /// <summary>
        /// Both accessors find the sub-table first. Setting a value never adds a key; a missing key
        /// throws.
        /// </summary>
        public object this[object key]
        {
            get
            {
                lock (this)
                {
                    int index = -1;
                    if ((index = GetIndex((String)key)) != -1)
                    {
                        return m_BHSList[index][key];
                    }
                    else
                    {
                        throw new ArgumentNullException("The key doesn't exist in current big hashtable");
                    }
                }

            }
            set
            {
                lock (this)
                {
                    int index = -1;
                    if ((index = GetIndex((String)key)) != -1)
                    {
                        m_BHSList[index][key] = value;
                    }
                    else
                    {
                        throw new Exception("This key dosen't exist!");
                    }
                    HaveChanged = true;
                }

            }
        }

        /// <summary>
        /// Copies only the keys, one slot per entry starting at index; array must have room for
        /// Count of them.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            lock (this)
            {
                IDictionaryEnumerator ide = GetEnumerator();
                while (ide.MoveNext())
                {
                    array.SetValue(ide.Key, index);
                    index++;
                }
            }
        }

        /// <summary>
        /// Adds up the sub-table counts on every call.
        /// </summary>
        public int Count
        {
            get
            {
                lock (this)
                {
                    int total = 0;
                    foreach (IBHS bhs in m_BHSList)
                    {
                        total += bhs.Count;
                    }
                    return total;
                }

            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (this)
            {
                return new BigHashStorageEnumerator(this);
            }
        }
        #endregion
        #endregion
    }

    #endregion
}
