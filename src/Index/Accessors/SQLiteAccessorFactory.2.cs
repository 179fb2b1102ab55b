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
            return new SQLite.BHSIndexAccessor(analyzer, formatter);
        }

        /// <summary>
        /// 创建实时索引的索引数据访问器
        /// </summary>
        /// <param name="analyzer">词语分析仪</param>
        /// <param name="formatter">序列化特征</param>
        /// <returns>新的实时索引数据文件存取器</returns>
        public override IBufferedIndexAccessor CreateBufferedIndexAccesser(IAnalyzer analyzer, System.Runtime.Serialization.IFormatter formatter) {
            return new SQLite.BufferedIndexAccessor(analyzer, formatter);
        }

        /// <summary>
        /// 创建文档集文件存取器
        /// </summary>
        /// <param name="formatter">序列化特征</param>
        /// <returns>新的文档集存取器</returns>
        public override IDocumentAccessor CreateDocumentAccesser(IFormatter formatter) {
            // The constructor only stores the formatter. New or Open must run before the other
            // members, because they go through the SQLite helper that those methods create.
            return new SQLite.DocumentAccessor(formatter);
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
            return new SQLite.IndexAccessor(analyzer, docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
        }

        /// <summary>
        /// 创建索引集文件存取器
        /// </summary>
        /// <param name="analyzer">词语分析仪</param>
        /// <returns>新的索引集存取器</returns>
        public override IIndexAccessor CreateIndexAccesser(
            IAnalyzer analyzer) {
            // Unlike the overload above, no formatters are passed here.
            return new SQLite.IndexAccessor(analyzer);
        }

        /// <summary>
        /// 创建关键词-文档存取器
        /// </summary>
        /// <returns>新的关键词-文档存取器</returns>
        public override IKeyIndexAccessor CreateKeyIndexAccesser() {
            return new KeyIndexAccessor();
        }

        /// <summary>
        /// 创建词语-文档存取器
        /// </summary>
        /// <param name="formatter">序列化特征</param>
        /// <returns>新的词语-文档记录存取器</returns>
        public override ISequenceAccessor CreateSequenceAccesser(IFormatter formatter) {
            return new SQLite.SequenceAccessor(formatter);
        }
    }
}
