using System;

namespace Zendarel.Documents
{
    /// <summary>
    /// 字段属性；值须在一个字节内（格式化器按字节存储）
    /// </summary>
    [Serializable]
    [Flags]
    public enum FieldAttributes
    {
        /// <summary>进入倒排索引</summary>
        Index = 1,
        /// <summary>经分析器分词</summary>
        Analyse = 2,
        /// <summary>进入排序存储</summary>
        Sort = 4,
        /// <summary>值压缩存储</summary>
        Compress = 8,
        /// <summary>值不存储</summary>
        UnStore = 16
    }
}
