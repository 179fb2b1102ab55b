/*
 * Hands out document formatters. The full formatter is one static instance returned on every call,
 * while each partial request builds a new PartialDocumentFormatter bound to the given field names.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Zendarel.Documents
{
    using Zendarel.Documents.Formatters;

    /// <summary>
    /// 文档格式化工厂类
    /// </summary>
    public static class DocumentFormatterFactory
    {
        /// <summary>
        /// 完全文档格式化，不作任何筛选
        /// </summary>
        private static DocumentFormatter formatterInstance = new DocumentFormatter();

        /// <summary>
        /// 获取完全文档格式化
        /// </summary>
        /// <returns>文档格式器</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Runtime.Serialization.IFormatter CreateDocumentFormatter()
        {
            // All callers receive the same object, so any state it keeps is shared among them.
            System.Runtime.Serialization.IFormatter ret = formatterInstance;
            return ret;
        }

        /// <summary>
        /// 根据参数创建相应的文档格式化
        /// </summary>
        /// <param name="fieldnames">希望保存的字段名称</param>
        /// <returns>文档格式器</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Runtime.Serialization.IFormatter CreatePartialDocumentFormatter(params string[] fieldnames)
        {
            // Because of params, zero names is allowed, and the resulting empty array is passed to
            // the constructor.
            System.Runtime.Serialization.IFormatter ret = new PartialDocumentFormatter(fieldnames);
            return ret;
        }
    }
}
