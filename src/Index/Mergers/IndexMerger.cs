/*
 * Combines several index segments into one. Callers register sources with Add, which also widens
 * the overall document id range, then call Merge with a target directory. Merge flushes every
 * source and hands each of its five parts (documents, buffered index, BHS index, sequence and key
 * index) to a matching sub-merger, while gathering all deleted ids. Each sub-merger writes its
 * merged part into the directory. The results are assembled into a single accessor, which is
 * flushed before the sources are closed.
 */
using System;
using System.Collections.Generic;
using Zendarel.Analysis;
using System.Runtime.Serialization;
using Zendarel.IO;
using Zendarel.Index.Accessors;
using Zendarel.Index.Formatters;
using Zendarel.Documents;
namespace Zendarel.Index.Mergers
{
    sealed class IndexMerger : IIndexMerger
    {
        AccessorFactory mAccessFactory;
        IIndexAccessor mMergeTo;

        IDocumentMerger mDocMerger;
        IBufferedIndexMerger mBufIdxMerger;    // 倒排索引缓存
        IBHSIndexMerger mBhsIdxMerger;
        ISequenceMerger mSeqMerger;         // 正排索引缓存
        IKeyMerger mKeyIndexMerger;         // 字段索引缓存

        /// <summary>
        /// Deleted document ids gathered from every source during Merge, then passed unchanged to
        /// the merged accessor.
        /// </summary>
        List<int> mDeletes;
        List<IIndexAccessor> mAccessers;
        IAnalyzer mAnalyzer;
        IFormatter mDocFmt;
        IFormatter mIndexDocFmt;
        IFormatter mSequenceDocFmt;

        /// <summary>
        /// These start at opposite extremes, so the first Add sets both bounds to that accessor's
        /// range.
        /// </summary>
        int mMinDocId = int.MaxValue;
        int mMaxDocId = int.MinValue;
        #region IIndexMerger Members
        public int MinDocId
        {
            get { return mMinDocId; }
        }
        public int MaxDocId
        {
            get { return mMaxDocId; }
        }
        /// <summary>
        /// Spread between the lowest and highest ids seen: sources covering 0..99 and 100..199 give
        /// 199 - 0 = 199.
        /// </summary>
        public int Capacity
        {
            get { return mMaxDocId - mMinDocId; }
        }
        private int mDumpSize = 10;
        /// <summary>
        /// Copied onto the merged accessor inside Merge, so it must be set before Merge to take
        /// effect.
        /// </summary>
        public int DumpSize
        {
            set
            {
                mDumpSize = value;
            }
        }
        private int mDumpDocs = 100;
        public int DumpDocs
        {
            set
            {
                mDumpDocs = value;
            }
        }
        /// <summary>
        /// Returns a copy, so changing the array does not alter the merge list.
        /// </summary>
        public IIndexAccessor[] MergeList
        {
            get
            {
                return mAccessers.ToArray();
            }
        }
        #endregion
        public IndexMerger(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            mAccessFactory = new StandardAccessorFactory();

            mAnalyzer = analyzer;
            mDocFmt = docFormatter;
            mIndexDocFmt = indexDocInfoFormatter;
            mSequenceDocFmt = sequenceDocInfoFormatter;

            mDocMerger = MergerFactory.CreateDocumentMerger(docFormatter);
            mBufIdxMerger = MergerFactory.CreateBufferedIndexMerger(analyzer, indexDocInfoFormatter);
            mBhsIdxMerger = MergerFactory.CreateBHSIndexMerger(analyzer, indexDocInfoFormatter);
            mSeqMerger = MergerFactory.CreateSequenceMerger(sequenceDocInfoFormatter);
            mKeyIndexMerger = MergerFactory.CreateKeyMerger();

            mDeletes = new List<int>();
            mAccessers = new List<IIndexAccessor>();

            // Created once per merger; Merge fills this same instance and returns it.
            mMergeTo = mAccessFactory.CreateIndexAccesser(mAnalyzer, mDocFmt, mIndexDocFmt, mSequenceDocFmt);
        }
        public IndexMerger(IAnalyzer analyzer)
            : this(analyzer, DocumentFormatterFactory.CreateDocumentFormatter(), new IndexDocInfoFormatter(), new SequenceDocInfoFormatter())
        {
        }
        #region IIndexMerger Members

        /// <summary>
        /// Folds the source's MinDocId and MaxDocId into the running bounds. Adding the same
        /// accessor twice lists it twice, so its parts reach each sub-merger twice.
        /// </summary>
        public void Add(IIndexAccessor accesser)
        {
            mAccessers.Add(accesser);
            mMaxDocId = accesser.MaxDocId > mMaxDocId ? accesser.MaxDocId : mMaxDocId;
            mMinDocId = accesser.MinDocId < mMinDocId ? accesser.MinDocId : mMinDocId;
         }

        public IIndexAccessor Merge(IDirectory dir)
        {
            // With no sources nothing is written, and the returned accessor is the one built in
            // the constructor, never given New.
            if (mAccessers.Count > 0)
            {
                // Uses the accessors' own comparison, which decides the order in which their parts
                // are fed to each sub-merger.
                mAccessers.Sort();

                foreach (IIndexAccessor accesser in mAccessers)
                {
                    accesser.Flush();
                    mDocMerger.Add(accesser.DocAccesser);
                    mBufIdxMerger.Add(accesser.BufIdxAccesser);
                    mBhsIdxMerger.Add(accesser.BHSIdxAccesser);
                    mSeqMerger.Add(accesser.SeqAccesser);
                    mKeyIndexMerger.Add(accesser.KeyAccesser);
                    mDeletes.AddRange(accesser.Deletes);
                }
                // All five sub-mergers write into the same directory, and the merged accessor is
                // assembled from their outputs only after all of them finish.
                IDocumentAccessor merge_docAccesser = mDocMerger.Merge(dir);
                IBufferedIndexAccessor merge_bufIndexAccesser = mBufIdxMerger.Merge(dir);
                IBHSIndexAccessor merge_BHSIndexAccessor = mBhsIdxMerger.Merge(dir);
                ISequenceAccessor merge_sequenceAccessor = mSeqMerger.Merge(dir);
                IKeyIndexAccessor merge_KeyAccessor = mKeyIndexMerger.Merge(dir);

                mMergeTo.New(dir, merge_docAccesser, merge_bufIndexAccesser, merge_BHSIndexAccessor, merge_sequenceAccessor, merge_KeyAccessor, mDeletes);
                mMergeTo.DumpSize = mDumpSize;
                mMergeTo.Flush();
                // Sources are closed only after the merged accessor has been built and flushed, so
                // their parts stay open for the whole merge.
                foreach (IIndexAccessor accesser in mAccessers)
                {
                    accesser.Close(true);
                }

                GC.Collect();
            }
            return mMergeTo;
        }
        #endregion
    }
}
