using System;

namespace Zendarel.Analysis
{
    /// <summary>
    /// 词语预处理器：判断字典外的字符串能否成词
    /// </summary>
    public interface IWordPreprocessor
    {
        /// <summary>
        /// 字符串整体能否作为一个词
        /// </summary>
        bool IsKeyword(string keyword);
    }
}
