/*
 * Merges several index accessors into one index written to a directory. Add collects the sources
 * and widens the combined internal DocId range. Merge then sorts the sources and flushes each one.
 * It hands each source's document, buffered index, BHS index, sequence and key parts to five
 * matching sub-mergers and pools every source's delete list. Each part is merged into the target
 * directory, and the single result accessor is built from those parts. The sources are closed once
 * the result is flushed, so all Add calls must come before Merge.
 */
using System;
using System.Collections.Generic;
using Zendarel.Analysis;
using System.Runtime.Serialization;
using Zendarel.IO;
using Zendarel.Index.Accessors;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// 複数のデータをマージする。
    /// </summary>
    internal sealed class IndexMerger : IIndexMerger
    {
        private AccessorFactory m_factory;
        private IIndexAccessor m_accesser;
        private IDocumentMerger m_docMerger;
        private IBufferedIndexMerger m_bufMerger;
        private IBHSIndexMerger m_bhsMerger;
        private ISequenceMerger m_seqMerger;
        private IKeyMerger m_keyMerger;
        private List<int> m_deletes;
        private List<IIndexAccessor> m_readers;
        private IAnalyzer m_analyzer;
        private IFormatter m_docFormatter, m_indexFormatter, m_seqFormatter;
        /// <summary>
        /// The DocId bounds start at opposite extremes, so the first Add replaces both with that
        /// accessor's own range.
        /// </summary>
        private int m_minInnerDocId, m_maxInnerDocId, m_dumpSize, m_dumpDocs;

        /// <summary>
        /// インデックス作成に使用している最小の内部DocIdを取得。
        /// </summary>
        public int MinDocId
        {
            get
            {
                return m_minInnerDocId;
            }
        }

        /// <summary>
        /// インデックス作成に使用している最大の内部DocIdを取得。
        /// </summary>
        public int MaxDocId
        {
            get
            {
                return m_maxInnerDocId;
            }
        }

        /// <summary>
        /// インデックスを作成するのに使用する内部DocId数を取得。
        /// </summary>
        public int Capacity
        {
            get
            {
                // With sources spanning 0–100 and 50–300, Add leaves min 0 and max 300, so
                // Capacity is 300.
                return m_maxInnerDocId - m_minInnerDocId;
            }
        }

        /// <summary>
        /// キーバッファの最大保持数を設定する。
        /// </summary>
        public int DumpSize
        {
            set
            {
                m_dumpSize = value;
            }
        }

        /// <summary>
        /// ドキュメントバッファの最大保持数を設定する。
        /// </summary>
        public int DumpDocs
        {
            set
            {
                m_dumpDocs = value;
            }
        }

        public IIndexAccessor[] MergeList
        {
            get
            {
                // ToArray copies the list, so changing the returned array doesn't change which
                // accessors get merged.
                return m_readers.ToArray();
            }
        }

        /// <summary>
        /// IndexMergerを初期化する。
        /// </summary>
        /// <param name="analyzer">マージ時に使用するアナライザ。基本的に作成されたインデックスからの検索に使用するアナライザと同じものを利用すること。</param>
        public IndexMerger(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            m_factory = new StandardAccessorFactory();
            m_minInnerDocId = Int32.MaxValue;
            m_maxInnerDocId = Int32.MinValue;
            m_dumpSize = 10;
            m_dumpDocs = 100;
            m_analyzer = analyzer;
            m_docFormatter = docFormatter;
            m_indexFormatter = indexDocInfoFormatter;
            m_seqFormatter = sequenceDocInfoFormatter;
            // Each sub-merger is given the formatter for the part it handles; the key merger takes
            // none.
            m_docMerger = MergerFactory.CreateDocumentMerger(docFormatter);
            m_bufMerger = MergerFactory.CreateBufferedIndexMerger(indexDocInfoFormatter);
            m_bhsMerger = MergerFactory.CreateBHSIndexMerger(indexDocInfoFormatter);
            m_seqMerger = MergerFactory.CreateSequenceMerger(sequenceDocInfoFormatter);
            m_keyMerger = MergerFactory.CreateKeyMerger();
            m_deletes = new List<int>();
            m_readers = new List<IIndexAccessor>();
            // The result accessor exists from construction on. Merge fills it through New, and
            // Merge returns this same object even when nothing was added.
            m_accesser = m_factory.CreateIndexAccesser(m_analyzer, m_docFormatter, m_indexFormatter, m_seqFormatter);
        }

        /// <summary>
        /// 指定したIIndexAccessorをマージする為にマージリストに追加する。
        /// </summary>
        /// <param name="accesser">マージに使用するIIndexAccessor</param>
        #region IMerger メンバ<IDocumentAccesser>

        public void Add(IIndexAccessor accesser)
        {
            m_readers.Add(accesser);
            // Keeps the widest range seen: adding 50–300 after 0–100 moves the max to 300 and
            // leaves the min at 0.
            m_maxInnerDocId = accesser.MaxDocId > m_maxInnerDocId ? accesser.MaxDocId : m_maxInnerDocId;
            m_minInnerDocId = accesser.MinDocId < m_minInnerDocId ? accesser.MinDocId : m_minInnerDocId;
        }

        /// <summary>
        /// マージ対象のIIndexAccessorを指定したディレクトリにマージする。
        /// </summary>
        /// <param name="dir">マージ先ディレクトリ</param>
        /// <returns>マージしたIIndexAccessor</returns>
        public IIndexAccessor Merge(IDirectory dir)
        {
            IIndexAccessor result;
            if(m_readers.Count > 0)
            {
                // List.Sort with no comparer uses the accessors' own ordering, which fixes the
                // order in which every sub-merger receives its parts.
                m_readers.Sort();
                foreach(IIndexAccessor idx in m_readers)
                {
                    // Each source is flushed before its parts are handed on, so the sub-merges see
                    // what Flush has written.
                    idx.Flush();
                    m_docMerger.Add(idx.DocAccesser);
                    m_bufMerger.Add(idx.BufIdxAccesser);
                    m_bhsMerger.Add(idx.BHSIdxAccesser);
                    m_seqMerger.Add(idx.SeqAccesser);
                    m_keyMerger.Add(idx.KeyAccesser);
                    // 削除リストをマージ
                    m_deletes.AddRange(idx.Deletes);
                }
                // All five parts are merged into the same directory and then passed together, with
                // the pooled deletes, to New.
                IDocumentAccessor docs = m_docMerger.Merge(dir);
                IBufferedIndexAccessor mapBuf = m_bufMerger.Merge(dir);
                IBHSIndexAccessor sortBHS = m_bhsMerger.Merge(dir);
                ISequenceAccessor seq = m_seqMerger.Merge(dir);
                IKeyIndexAccessor key = m_keyMerger.Merge(dir);
                m_accesser.New(dir, docs, mapBuf, sortBHS, seq, key, m_deletes);
                // DumpSize is set on the result after New has built it and before it is flushed.
                m_accesser.DumpSize = m_dumpSize;
                m_accesser.Flush();
                // The sources are closed only after the merged result has been flushed.
                foreach(IIndexAccessor ia in m_readers)
                {
                    ia.Close(true);
                }
                GC.Collect();
            }
            result = m_accesser;
            return result;
        }

        #endregion
    }
}
