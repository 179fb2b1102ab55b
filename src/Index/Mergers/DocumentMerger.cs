/*
 * Merges several document accessors into one new accessor created through a
 * StandardAccessorFactory with the supplied formatter. Add keeps the sources sorted and without
 * duplicates, and it records the overall document id range, which is taken from the first and last
 * sources. Merge then creates the target for that range and copies every document from each source
 * in sorted order. A document that fails to copy is reported and skipped rather than stopping the
 * merge.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zendarel.IO;
using Zendarel.Index.Accessors;
using Zendarel.Exceptions;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// 文档合并器
    /// </summary>
    internal sealed class DocumentMerger : IDocumentMerger
    {
        #region IDocumentMerger

        AccessorFactory _af;
        IDocumentAccessor _da;
        /// <summary>
        /// Kept sorted at all times, because Add uses BinarySearch on this list.
        /// </summary>
        List<IDocumentAccessor> maccesses;
        int minDocId, maxDocId;

        public DocumentMerger(IFormatter formatter)
        {
            this._af = new StandardAccessorFactory();
            this._da = this._af.CreateDocumentAccesser(formatter);

            this.maccesses = new List<IDocumentAccessor>();

        }

        public void Add(IDocumentAccessor accesser)
        {
            // BinarySearch returns a negative value when no equal accessor exists, so an accessor
            // that compares equal to one already present is ignored. The list is sorted again
            // after each insertion to keep the search valid.
            if (maccesses.BinarySearch(accesser) < 0)
            {
                maccesses.Add(accesser);
                maccesses.Sort();
                // After the sort, the range spans from the first accessor's MinDocId to the last
                // accessor's MaxDocId. For example, with sources covering 0–99 and 100–199, the
                // range becomes 0 to 199.
                minDocId = maccesses[0].MinDocId;
                maxDocId = maccesses[maccesses.Count - 1].MaxDocId;
            }
        }

        public int MinDocId { get { return minDocId; } }

        public int MaxDocId { get { return maxDocId; } }

        /// <summary>
        /// The difference between the two bounds. In the 0 and 199 example it is 199.
        /// </summary>
        public int Capacity { get { return this.maxDocId - this.minDocId; } }
        /// <summary>
        /// 合并逻辑
        /// </summary>
        public IDocumentAccessor Merge(IDirectory dir)
        {
            // With no sources, New is never called and the target is returned without being set up
            // for a directory or range.
            if (this.maccesses.Count > 0)
            {
                this._da.New(dir, this.minDocId, this.maxDocId);
                foreach (IDocumentAccessor acs in this.maccesses)
                {    //遍历每个被合并的Accesser
                    for (int i = 0; i < acs.DocCount; i++)
                    {        //得到每个被合并的Accesser的DocCount
                        try
                        {
                            this._da.AppendData(acs[i]);         //得到doc数据块
                        }
                        catch (Exception e)
                        {
                            // Publishing the exception and continuing means a merged accessor may
                            // hold fewer documents than the sources together.
                            ExceptionManager.Publish(e, Exceptions.ExceptionPublishWays.DoHappened);
                        }
                    }
                    // Called once per source in sorted order, so each call replaces the previous
                    // seed and the last accessor's seed is the one that remains.
                    this._da.SetSeed(acs.Seed);
                }
            }
            return this._da;
        }
        #endregion
    }
}
