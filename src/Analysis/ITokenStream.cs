using System;

namespace Zendarel.Analysis
{
    /// <summary>
    /// 词流：Next 移至下一个标记，Current 为当前标记
    /// </summary>
    public interface ITokenStream : IDisposable
    {
        /// <summary>
        /// 移至下一个标记；没有更多标记时返回 false
        /// </summary>
        bool Next();

        /// <summary>
        /// 当前标记
        /// </summary>
        Token Current { get; }

        /// <summary>
        /// 关闭词流
        /// </summary>
        void Close();
    }
}
