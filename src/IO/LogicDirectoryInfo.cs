/*
 * Keeps a name-keyed collection of stream information and tracks whether it has changed since the
 * flag was last reset. Every dictionary operation is passed to an inner Dictionary. Each mutating
 * call (both Add overloads, both Remove overloads, Clear and the indexer setter) also raises the
 * directory's own modified flag. The Modified property combines that flag with each entry's own
 * Modified flag, and setting it pushes the value down to every current entry.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.IO
{
    /// <summary>
    /// 文件目录信息
    /// </summary>
    [Serializable]
    class LogicDirectoryInfo : global::System.Collections.Generic.IDictionary<global::System.String, global::Zendarel.IO.LogicStreamInfo>, global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<global::System.String, global::Zendarel.IO.LogicStreamInfo>>, global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<global::System.String, global::Zendarel.IO.LogicStreamInfo>>, global::System.Collections.IEnumerable
    {
        #region field

        // 集合对象
        private global::System.Collections.Generic.IDictionary<global::System.String, global::Zendarel.IO.LogicStreamInfo> dictionary;
        // 是否已经改变
        private global::System.Boolean modified;
        #endregion

        #region 属性

        /// <summary>
        /// 版本
        /// </summary>
        public string Version
        {
            // A constant identifier returned on every call; it does not vary with the contents.
            get { return "zendarel.logic.streamdir.v1.0.0.0"; }
        }

        /// <summary>
        /// 是否已经改变
        /// </summary>
        public bool Modified
        {
            get
            {
                // If only an entry changed, say one of three entries has Modified true while the
                // own flag is false, the scan below still returns true; the scan visits every
                // entry, so its cost grows with Count.
                if (modified)
                {
                    return true;
                }
                else
                {
                    foreach (LogicStreamInfo info in this.Values)
                    {
                        if (info.Modified)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            set
            {
                modified = value;

                // Only entries present now are updated, so setting false clears the directory and
                // all its current entries, while entries removed earlier keep their own flag.
                foreach (LogicStreamInfo info in this.Values)
                {
                    info.Modified = value;
                }
            }
        }
        #endregion

        #region 构造

        /// <summary>
        /// 初始化
        /// </summary>
        public LogicDirectoryInfo()
        {
            this.dictionary = null;
            this.modified = false;
            // The default string comparer makes keys case-sensitive, and a null key makes the
            // inner dictionary throw ArgumentNullException.
            this.dictionary = new global::System.Collections.Generic.Dictionary<global::System.String, global::Zendarel.IO.LogicStreamInfo>();
        }
        #endregion

        #region IDictionary<string,LogicStreamInfo> 成员

        /// <summary>
        /// 添加
        /// </summary>
        public void Add(global::System.String key, global::Zendarel.IO.LogicStreamInfo value)
        {
            // A duplicate key throws ArgumentException before the flag is set, so a failed Add
            // leaves Modified as it was.
            this.dictionary.Add(key, value);
            this.modified = true;
        }

        /// <summary>
        /// 包含关键字
        /// </summary>
        public bool ContainsKey(global::System.String key)
        {
            return this.dictionary.ContainsKey(key);
        }

        /// <summary>
        /// 关键字集合
        /// </summary>
        public global::System.Collections.Generic.ICollection<global::System.String> Keys
        {
            get { return this.dictionary.Keys; }
        }

        /// <summary>
        /// 移除
        /// </summary>
        public bool Remove(global::System.String key)
        {
            // The flag is raised even when the key was absent and f is false.
            bool f = this.dictionary.Remove(key);
            this.modified = true;
            return f;
        }

        /// <summary>
        /// 尝试获取值
        /// </summary>
        public bool TryGetValue(global::System.String key, out global::Zendarel.IO.LogicStreamInfo value)
        {
            // Reading through TryGetValue, ContainsKey or the indexer getter never changes the
            // flag.
            return this.dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// 值集合
        /// </summary>
        public global::System.Collections.Generic.ICollection<global::Zendarel.IO.LogicStreamInfo> Values
        {
            get { return this.dictionary.Values; }
        }

        /// <summary>
        /// 索引
        /// </summary>
        public global::Zendarel.IO.LogicStreamInfo this[global::System.String key]
        {
            get
            {
                // Throws KeyNotFoundException for a missing key; TryGetValue avoids that.
                return this.dictionary[key];
            }
            set
            {
                // Adds or replaces the entry; replacing it with the same object still marks the
                // directory modified.
                this.dictionary[key] = value;
                this.modified = true;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,LogicStreamInfo>> 成员

        /// <summary>
        /// 添加
        /// </summary>
        public void Add(global::System.Collections.Generic.KeyValuePair<global::System.String, global::Zendarel.IO.LogicStreamInfo> item)
        {
            this.dictionary.Add(item);
            this.modified = true;
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            this.dictionary.Clear();
            // Marks the directory modified even if it was already empty.
            this.modified = true;
        }

        /// <summary>
        /// 包含条目
        /// </summary>
        public bool Contains(global::System.Collections.Generic.KeyValuePair<global::System.String, global::Zendarel.IO.LogicStreamInfo> item)
        {
            return this.dictionary.Contains(item);
        }

        /// <summary>
        /// 复制
        /// </summary>
        public void CopyTo(global::System.Collections.Generic.KeyValuePair<global::System.String, global::Zendarel.IO.LogicStreamInfo>[] array, int arrayIndex)
        {
            this.dictionary.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// 计数
        /// </summary>
        public int Count
        {
            get { return this.dictionary.Count; }
        }

        /// <summary>
        /// 是否可写
        /// </summary>
        public bool IsReadOnly
        {
            // Always false for the inner Dictionary.
            get { return this.dictionary.IsReadOnly; }
        }

        /// <summary>
        /// 移除
        /// </summary>
        public bool Remove(global::System.Collections.Generic.KeyValuePair<global::System.String, global::Zendarel.IO.LogicStreamInfo> item)
        {
            // Removes only when both key and value match the stored pair; the flag is raised
            // whether or not anything was removed.
            bool f = this.dictionary.Remove(item);
            this.modified = true;
            return f;
        }

        #endregion

        #region IEnumerable<KeyValuePair<string,LogicStreamInfo>> 成员

        /// <summary>
        /// 获取枚举器
        /// </summary>
        public global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<global::System.String, global::Zendarel.IO.LogicStreamInfo>> GetEnumerator()
        {
            // Enumerators come straight from the inner dictionary, so adding or removing entries
            // while enumerating throws InvalidOperationException.
            return this.dictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        /// <summary>
        /// 获取枚举器2
        /// </summary>
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
        {
            return this.dictionary.GetEnumerator();
        }

        #endregion
    }
}
