/*
 * Combines the index data held by several source accessors into one target accessor created in the
 * constructor. Sources are registered with Add; Merge then opens a fresh target in the given
 * directory. For every field name found in any source, and every keyword found for that field, it
 * gathers the matching space blocks from all sources and appends them to the target. Blocks are
 * passed through as blocks rather than decoded. A failure on one keyword is published and skipped,
 * so the rest of the merge continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Collections;
using Zendarel.Index.Accessors;
using Zendarel.Index.Formatters;
using Zendarel.SpaceManagement;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// BHS索引合并实现类
    /// </summary>
    sealed class BHSIndexMerger : IBHSIndexMerger
    {
        private AccessorFactory factory;
        private IBHSIndexAccessor accesser;
        private List<IBHSIndexAccessor> accessers;

        /// <summary>
        /// 构造BHS索引合并实现类的实例
        /// </summary>
        /// <param name="analyzer">文本分析器</param>
        /// <param name="formatter">BHS索引信息格式器</param>
        public BHSIndexMerger(Zendarel.Analysis.IAnalyzer analyzer, IFormatter formatter)
        {
            factory = new StandardAccessorFactory();
            // The target accessor is built once here, and this same instance is what every Merge
            // call returns.
            accesser = factory.CreateBHSIndexAccesser(analyzer, formatter);
            accessers = new List<IBHSIndexAccessor>();
        }

        /// <summary>
        /// 添加BHS索引信息访问器
        /// </summary>
        /// <param name="accesser">BHS索引信息访问器</param>
        public void Add(IBHSIndexAccessor accesser)
        {
            accessers.Add(accesser);
        }

        /// <summary>
        /// 合并所有BHS索引访问器的索引信息
        /// </summary>
        /// <param name="dir">要合并索引信息的目录</param>
        public IBHSIndexAccessor Merge(IDirectory dir)
        {
            // With no sources registered, New is not called and the target is returned as it was.
            if (accessers.Count > 0)
            {
                accesser.New(dir);

                foreach(string fieldname in GetFields())
                {
                    foreach (string keyword in GetKeywords(fieldname).Keys)
                    {
                        // Exceptions are caught per keyword: the error is published to file and
                        // trace output, and that keyword's blocks are left out of the target while
                        // the loop moves on.
                        try
                        {
                            List<ISpaceBlock> blocks = GetIndexSpaces(fieldname, keyword);
                            accesser.AppendData(fieldname, keyword, blocks);
                        }
                        catch (Exception e)
                        {
                            Exceptions.ExceptionManager.Publish(e,
                                Exceptions.ExceptionPublishWays.File | Exceptions.ExceptionPublishWays.Trace);
                        }
                    }
                }
            }

            return accesser;
        }

        /// <summary>
        /// 获取所有索引信息访问对象的字段集合
        /// </summary>
        private List<string> GetFields()
        {
            List<string> fieldnames = new List<string>();

            foreach (IBHSIndexAccessor item in accessers)
            {
                foreach (string fieldname in item.FieldNames)
                {
                    // Duplicates are dropped with a linear Contains check that keeps first-seen
                    // order, so field names appear in the order of the first source that has them.
                    if (!fieldnames.Contains(fieldname))
                    {
                        fieldnames.Add(fieldname);
                    }
                }
            }

            return fieldnames;
        }

        /// <summary>
        /// 获取所有索引信息访问对象指定字段的关键字集合
        /// </summary>
        private IDictionary GetKeywords(string fieldname)
        {
            // The Hashtable serves as a set: keys are the distinct keywords and every value is
            // null. Merge reads only Keys, whose order the Hashtable does not define.
            Hashtable keywords = new Hashtable();

            foreach (IBHSIndexAccessor item in accessers)
            {
                foreach (string keyword in item.GetKeys(fieldname))
                {
                    if (!keywords.ContainsKey(keyword))
                    {
                        keywords.Add(keyword, null);
                    }
                }
            }

            return keywords;
        }

        /// <summary>
        /// 获取所有索引信息访问对象指定字段指定关键字的索引信息集合
        /// </summary>
        private List<IndexDocInfo> GetIndexDocs(string fieldname, string keyword)
        {
            List<IndexDocInfo> docs = new List<IndexDocInfo>();

            // Concatenates decoded IndexDocInfo lists in Add order; a source returning null for
            // the field and keyword pair contributes nothing.
            foreach (IBHSIndexAccessor item in accessers)
            {
                List<IndexDocInfo> info = item.SelectIndex(fieldname, keyword);
                if (info != null)
                {
                    docs.AddRange(info);
                }
            }

            return docs;
        }

        /// <summary>
        /// 获取所有索引信息访问对象指定字段指定关键字的索引信息块集合
        /// </summary>
        private List<ISpaceBlock> GetIndexSpaces(string fieldname, string keyword)
        {
            List<ISpaceBlock> blocks = new List<ISpaceBlock>();

            // Blocks from all sources are concatenated in the order the sources were added; a
            // source returning null is skipped.
            foreach (IBHSIndexAccessor item in accessers)
            {
                List<ISpaceBlock> info = item.SelectIndexBlocks(fieldname, keyword);
                if (info != null)
                {
                    blocks.AddRange(info);
                }
            }

            return blocks;
        }
    }
}
