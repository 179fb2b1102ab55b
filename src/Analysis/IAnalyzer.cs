using System;

namespace Zendarel.Analysis
{
    /// <summary>
    /// 分析器：把字段或文本切成词流
    /// </summary>
    public interface IAnalyzer
    {
        /// <summary>
        /// 获取字段的词流；不能分析的字段返回 null
        /// </summary>
        ITokenStream GetTokenStream(Zendarel.Documents.Field field);

        /// <summary>
        /// 获取文本的词流
        /// </summary>
        ITokenStream GetTokenStream(string value);
    }
}
