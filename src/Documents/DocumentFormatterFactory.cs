/*
 * Hands out document serialization formatters: one shared whole-document formatter, or a new
 * partial one limited to the named fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using Zendarel.Documents.Formatters;

namespace Zendarel.Documents
{
    /// <summary>文章格式化工厂</summary>
    public static class DocumentFormatterFactory
    {
        /// <summary>
        /// Built once with the class, so every CreateDocumentFormatter caller gets this same
        /// instance.
        /// </summary>
        private static DocumentFormatter _default = new DocumentFormatter();

        /// <summary>创建文章格式化器</summary>
        /// <returns>文章格式化器</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IFormatter CreateDocumentFormatter()
        {
            return _default;
        }

        /// <summary>创建部分文章格式化器</summary>
        /// <param name="fieldnames">文章字段名</param>
        /// <returns>部分文章格式化器</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IFormatter CreatePartialDocumentFormatter(params string[] fieldnames)
        {
            // A new formatter on each call; calling with no names passes an empty array.
            return new PartialDocumentFormatter(fieldnames);
        }
    }
}
