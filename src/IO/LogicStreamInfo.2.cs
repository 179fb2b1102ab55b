/*
 * Keeps the bookkeeping for one logical stream: a list of long offsets exposed through
 * IList<long>, a separate BlockOffset list, a stored length and capacity, and a Modified flag.
 * Each member that changes the offset list also sets Modified, so callers can tell the list
 * changed since the flag was last cleared through its setter. Members that only read simply
 * forward to the inner list.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace Zendarel.IO
{
    /// <summary>
    /// 逻辑文件信息
    /// </summary>
    [Serializable]
    internal class LogicStreamInfo : ICollection<long>, IList<long>
    {
        #region Private Fields

        /// <summary>
        /// Backing list for the IList&lt;long&gt; members; it is separate from m_BlockOffsets, and
        /// nothing in this class keeps the two in step.
        /// </summary>
        IList<long> m_list = null;
        /// <summary>
        /// Becomes true on any change to m_list and is only reset by assigning Modified; changes
        /// made through BlockOffset or to Length and Capacity do not touch it.
        /// </summary>
        bool m_bNeedUpdate = false;
        /// <summary>
        /// Length and Capacity are stored as given, with no check that the length stays within the
        /// capacity.
        /// </summary>
        long m_lStreamLength = 0L;
        long m_lStreamCapacity = 0L;
        List<long> m_BlockOffsets = null;

        #endregion

        #region Constructors

        /// <summary>
        /// 无参构造函数
        /// </summary>
        public LogicStreamInfo()
        {
            m_list = new List<long>();
            m_BlockOffsets = new List<long>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// 逻辑流是否修改过
        /// </summary>
        public bool Modified
        {
            get
            {
                return m_bNeedUpdate;
            }
            set
            {
                m_bNeedUpdate = value;
            }
        }

        /// <summary>
        /// 流长度
        /// </summary>
        public long Length
        {
            get
            {
                return m_lStreamLength;
            }
            set
            {
                m_lStreamLength = value;
            }
        }

        /// <summary>
        /// 流容量
        /// </summary>
        public long Capacity
        {
            get
            {
                return m_lStreamCapacity;
            }
            set
            {
                m_lStreamCapacity = value;
            }
        }

        /// <summary>
        /// 流占用的块的偏移量
        /// </summary>
        public List<long> BlockOffset
        {
            // Returns the live list itself, so callers can add or remove offsets directly without
            // Modified being set.
            get
            {
                return m_BlockOffsets;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 是否存在指定的偏移量
        /// </summary>
        /// <param name="item">偏移量</param>
        /// <returns>返回存在的位置索引</returns>
        public int IndexOf(long item)
        {
            return m_list.IndexOf(item);
        }

        /// <summary>
        /// 插入一个项目
        /// </summary>
        /// <param name="index">位置</param>
        /// <param name="item">偏移量</param>
        public void Insert(int index, long item)
        {
            // Insert follows List<long> rules: index may equal Count to append, and anything
            // outside 0..Count throws ArgumentOutOfRangeException before Modified is set.
            m_list.Insert(index, item);
            m_bNeedUpdate = true;
        }

        /// <summary>
        /// 删除指定索引的项目
        /// </summary>
        /// <param name="index">位置索引</param>
        public void RemoveAt(int index)
        {
            m_list.RemoveAt(index);
            m_bNeedUpdate = true;
        }

        /// <summary>
        /// 数组索引
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns>块偏移量</returns>
        public long this[int index]
        {
            get
            {
                return m_list[index];
            }
            set
            {
                m_list[index] = value;
                m_bNeedUpdate = true;
            }
        }

        /// <summary>
        /// 添加一个项目
        /// </summary>
        /// <param name="item">偏移量</param>
        public void Add(long item)
        {
            m_list.Add(item);
            // For example, Add(4096) then Add(8192) gives Count 2, IndexOf(8192) 1 and Modified
            // true.
            m_bNeedUpdate = true;
        }

        /// <summary>
        /// 清除集合
        /// </summary>
        public void Clear()
        {
            m_list.Clear();
            // Modified is set even when the list was already empty.
            m_bNeedUpdate = true;
        }

        /// <summary>
        /// 是否存在指定的偏移量
        /// </summary>
        /// <param name="item">偏移量</param>
        /// <returns>是否存在</returns>
        public bool Contains(long item)
        {
            return m_list.Contains(item);
        }

        /// <summary>
        /// 复制到一个新的数组
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="arrayIndex">索引</param>
        public void CopyTo(long[] array, int arrayIndex)
        {
            m_list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// 块的数量
        /// </summary>
        public int Count
        {
            get
            {
                return m_list.Count;
            }
        }

        /// <summary>
        /// 是否是只读的
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // A List<long> is not read-only, so this returns false.
                return m_list.IsReadOnly;
            }
        }

        /// <summary>
        /// 删除一个项目
        /// </summary>
        /// <param name="item">被删除的偏移量</param>
        /// <returns>是否成功</returns>
        public bool Remove(long item)
        {
            bool ret = m_list.Remove(item);
            // The flag is set whether or not the item was found, so Remove(5) on a list without 5
            // returns false yet still marks the info modified.
            m_bNeedUpdate = true;

            return ret;
        }

        #endregion

        #region Implement IEnumerator Interface

        /// <summary>
        /// 获得枚举器
        /// </summary>
        /// <returns></returns>
        public IEnumerator<long> GetEnumerator()
        {
            // Changing the list while enumerating makes the List<long> enumerator throw
            // InvalidOperationException on its next step.
            return m_list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        #endregion
    }
}
