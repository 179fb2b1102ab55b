using System;
using System.Runtime.Serialization;

using Zendarel.Analysis;

namespace Zendarel.Index.Accessors {
    /// <summary>
    /// 访问器工厂
    /// </summary>
    internal class SQLiteAccessorFactory : AccessorFactory {

        /// <summary>
        /// 创建BHSIndex使用的索引数据访问器
        /// </summary>
        /// <param name="analyzer">词语分析仪</param>
        /// <param name="formatter">序列化特征</param>
        /// <returns>新的索引文件存取器</returns>
        public override IBHSIndexAccessor CreateBHSIndexAccesser(IAnalyzer analyzer, System.Runtime.Serialization.IFormatter formatter) {
            // SQLite here resolves to the Zendarel.Index.Accessors.SQLite namespace, since this
            // class sits in Zendarel.Index.Accessors. Every method builds a new accessor on each
            // call, and nothing is cached or shared.
            IBHSIndexAccessor ret = new SQLite.BHSIndexAccessor(analyzer, formatter);
            return ret;
        }

        /// <summary>
        /// 创建实时索引的索引数据访问器
        /// </summary>
        /// <param name="analyzer">词语分析仪</param>
        /// <param name="formatter">序列化特征</param>
        /// <returns>新的实时索引数据文件存取器</returns>
        public override IBufferedIndexAccessor CreateBufferedIndexAccesser(IAnalyzer analyzer, System.Runtime.Serialization.IFormatter formatter) {
            IBufferedIndexAccessor ret = new SQLite.BufferedIndexAccessor(analyzer, formatter);
            return ret;
        }

        /// <summary>
        /// 创建文档集文件存取器
        /// </summary>
        /// <param name="formatter">序列化特征</param>
        /// <returns>新的文档集存取器</returns>
        public override IDocumentAccessor CreateDocumentAccesser(IFormatter formatter) {
            // The constructor only stores the formatter. New or Open must run before the other
            // members, because they go through the SQLite helper that those methods create.
            IDocumentAccessor ret = new SQLite.DocumentAccessor(formatter);
            return ret;
        }
       
        /// <summary>
        /// 创建索引集文件存取器
        /// </summary>
        /// <param name="analyzer">词语分析仪</param>
        /// <param name="docFormatter">文档序列化器</param>
        /// <param name="indexDocInfoFormatter">索引文档关联的序列化器</param>
        /// <param name="sequenceDocInfoFormatter">索引本地关联文档序列构造器</param>
        /// <returns>新的索引集存取器</returns>
        public override IIndexAccessor CreateIndexAccesser(
            IAnalyzer analyzer,
            IFormatter docFormatter,
            IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter) {
            IIndexAccessor ret = new SQLite.IndexAccessor(analyzer, docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
            return ret;
        }

        /// <summary>
        /// 创建索引集文件存取器
        /// </summary>
        /// <param name="analyzer">词语分析仪</param>
        /// <returns>新的索引集存取器</returns>
        public override IIndexAccessor CreateIndexAccesser(
            IAnalyzer analyzer) {
            // Unlike the overload above, no formatters are passed here.
            IIndexAccessor ret = new SQLite.IndexAccessor(analyzer);
            return ret;
        }

        /// <summary>
        /// 创建关键词-文档存取器
        /// </summary>
        /// <returns>新的关键词-文档存取器</returns>
        public override IKeyIndexAccessor CreateKeyIndexAccesser() {
            IKeyIndexAccessor ret = new KeyIndexAccessor();
            return ret;
        }

        /// <summary>
        /// 创建词语-文档存取器
        /// </summary>
        /// <param name="formatter">序列化特征</param>
        /// <returns>新的词语-文档记录存取器</returns>
        public override ISequenceAccessor CreateSequenceAccesser(IFormatter formatter) {
            ISequenceAccessor ret = new SQLite.SequenceAccessor(formatter);
            return ret;
        }
    }
}
