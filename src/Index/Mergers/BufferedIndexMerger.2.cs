/*
 * Combines several buffered index accessors into one. Accessors are queued with Add, and Merge
 * starts a fresh merged accessor in the target directory. It takes the union of field names and,
 * for each field, the union of keys across the queue. For each key it appends the concatenated
 * SelectIndex results of every queued accessor. A failure on one key is published and only that
 * key is skipped. Every Merge call returns the same merged accessor instance.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using Zendarel.Exceptions;
using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// 带有缓冲作用的索引合并器
    /// </summary>
    internal sealed class BufferedIndexMerger : IBufferedIndexMerger
    {
        /// <summary>
        /// 存取器工厂
        /// </summary>
        private AccessorFactory accessorFactory;
        /// <summary>
        /// 索引合并存储器
        /// </summary>
        private IBufferedIndexAccessor bufferedIndexMerger;
        /// <summary>
        /// 索引存储器队列
        /// </summary>
        private List<IBufferedIndexAccessor> accessorQueue;

        /// <summary>
        /// The merged accessor is created once here with a null first argument and the supplied
        /// formatter; Merge later calls New on it with the target directory.
        /// </summary>
        public BufferedIndexMerger(IFormatter formatter)
        {
            this.accessorFactory = new StandardAccessorFactory();
            this.bufferedIndexMerger = this.accessorFactory.CreateBufferedIndexAccesser(null, formatter);
            this.accessorQueue = new List<IBufferedIndexAccessor>();
        }

        /// <summary>
        /// 将需要进行融合的对象添加到融合队列中
        /// </summary>
        /// <param name="accesser">存储器句柄</param>
        public void Add(IBufferedIndexAccessor accesser)
        {
            this.accessorQueue.Add(accesser);
        }

        /// <summary>
        /// 合并
        /// </summary>
        /// <param name="dir">合并的目标路径</param>
        /// <returns>返回合并的结果</returns>
        public IBufferedIndexAccessor Merge(IDirectory dir)
        {
            // With an empty queue New is never called and the accessor is returned as it was.
            if (this.accessorQueue.Count > 0)
            {
                bufferedIndexMerger.New(dir);
                foreach (string fieldName in GetFieldNames())
                    //遍历所有域名
                    foreach (string key in GetKeyNames(fieldName).Keys)
                        try
                        {
                            //将合并的结果追加到这个键值上
                            List<IndexDocInfo> docInfoList = GetSelectResult(fieldName, key);
                            bufferedIndexMerger.AppendData(fieldName, key, docInfoList);
                        }
                        catch (Exception ex)
                        {
                            // Errors are recorded and swallowed per key, so a failing key is left
                            // out of the result without stopping the merge.
                            ExceptionManager.Publish(ex, ExceptionPublishWays.Record);
                        }
            }
            return bufferedIndexMerger;
        }

        /// <summary>
        /// 获取所有存储器中的域名名称
        /// </summary>
        /// <returns>以域名为元素的集合</returns>
        private List<string> GetFieldNames()
        {
            // Field names keep the order in which they first appear across the queue; Contains
            // makes the de-duplication a linear scan.
            List<string> result = new List<string>();

            foreach (IBufferedIndexAccessor eachAccessor in this.accessorQueue)
            {
                foreach (string fieldName in eachAccessor.FieldNames)
                    if (!result.Contains(fieldName))
                        result.Add(fieldName);
            }

            return result;
        }

        /// <summary>
        /// 在给定的域名下获取所有存储器的键值名称
        /// </summary>
        /// <param name="fieldName">给定的域名</param>
        /// <returns>以键值名为元素的集合</returns>
        private IDictionary GetKeyNames(string fieldName)
        {
            // The Hashtable serves only as a set of key names: values are null and Merge reads
            // just its Keys, whose order is not defined.
            Hashtable result = new Hashtable();

            foreach (IBufferedIndexAccessor eachAccessor in this.accessorQueue)
                foreach (string keyName in eachAccessor.GetKeys(fieldName))
                    if (!result.ContainsKey(keyName))
                        result.Add(keyName, null);

            return result;
        }

        /// <summary>
        /// 根据指定的域名和存储器获取文档信息集合
        /// </summary>
        /// <param name="fieldName">域名</param>
        /// <param name="keyName">存储器中的键值名</param>
        /// <returns>以文档信息为元素的集合</returns>
        private List<IndexDocInfo> GetSelectResult(string fieldName, string keyName)
        {
            List<IndexDocInfo> result = new List<IndexDocInfo>();

            // Results are concatenated in queue order without removing duplicates, and an accessor
            // returning null for a key is skipped.
            foreach (IBufferedIndexAccessor eachAccessor in this.accessorQueue)
            {
                List<IndexDocInfo> queryResult = eachAccessor.SelectIndex(fieldName, keyName);
                if (queryResult != null)
                    result.AddRange(queryResult);
            }

            return result;
        }
    }
}
