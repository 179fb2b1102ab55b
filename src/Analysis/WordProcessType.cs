using System;

namespace Zendarel.Analysis
{
    /// <summary>
    /// 词语处理类型（最大匹配的方向）
    /// </summary>
    [Serializable]
    public enum WordProcessType
    {
        /// <summary>正向最大匹配</summary>
        Forward,
        /// <summary>逆向最大匹配</summary>
        Backward,
        /// <summary>双向最大匹配，取词数较少者</summary>
        Both
    }
}
