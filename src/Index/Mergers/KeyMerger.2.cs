/*
 * Concatenates the keys of several key index accessors into one accessor. Add only queues a
 * source. Merge starts a fresh accessor in the directory with New, then copies each source's keys,
 * indexes 0 to KeyCount−1, in the order the sources were added.
 */
using System;
using System.Collections.Generic;
using Zendarel.IO;
using Zendarel.Index.Accessors;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// 複数のIKeyIndexAccessorを1つのIKeyIndexAccessorにマージする。
    /// </summary>
    internal sealed class KeyMerger : IKeyMerger
    {
        private AccessorFactory m_factory;
        private IKeyIndexAccessor m_accesser;
        private List<IKeyIndexAccessor> m_list;

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        public KeyMerger()
        {
            m_factory = new StandardAccessorFactory();
            m_accesser = m_factory.CreateKeyIndexAccesser();
            m_list = new List<IKeyIndexAccessor>();
        }

        /// <summary>
        /// マージするIKeyAccessorを追加する。
        /// </summary>
        /// <param name="accesser">マージ対象のIKeyIndexAccessor</param>
        #region IKeyMerger メンバ

        public void Add(IKeyIndexAccessor accesser)
        {
            m_list.Add(accesser);
        }

        /// <summary>
        /// マージを行う。
        /// </summary>
        /// <param name="dir">マージしたデータを出力するディレクトリ。</param>
        /// <returns>マージしたIKeyIndexAccessorオブジェクト。</returns>
        public IKeyIndexAccessor Merge(IDirectory dir)
        {
            // With no sources queued, New is never called and the accessor created by the
            // constructor is returned as is. A source whose KeyCount is 0 adds nothing.
            if(m_list.Count > 0)
            {
                m_accesser.New(dir);
                foreach(IKeyIndexAccessor acc in m_list)
                {
                    for(int i = 0; i < acc.KeyCount; i++)
                    {
                        m_accesser.Add(acc[i]);
                    }
                }
            }
            return m_accesser;
        }

        #endregion
   }
}
