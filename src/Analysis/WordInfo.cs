using System;

namespace Zendarel.Analysis
{
    /// <summary>
    /// 切出的词语及其在源标记中的起始位置
    /// </summary>
    [Serializable]
    public struct WordInfo
    {
        /// <summary>词语</summary>
        public string Keyword;
        /// <summary>在源标记中的起始位置</summary>
        public int Start;
    }
}
