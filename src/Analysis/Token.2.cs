using System;

namespace Zendarel.Analysis
{
    /// <summary>
    /// 一个查询分析以后的 Keyword 的扼要信息对象
    /// </summary>
    [Serializable]
    public sealed class Token:IComparable
    {
        internal string _keyword;
        private int _start;
        private int _length;

        /// <summary>
        /// 查询分析以后的 Keyword 的值
        /// </summary>
        public string Keyword
        {
            get
            {
                return this._keyword;
            }
        }

        /// <summary>
        /// 该 Token 的开始位置
        /// </summary>
        public int Start
        {
            get
            {
                return _start;
            }
        }

        /// <summary>
        /// 该 token 的长度
        /// </summary>
        public int Length
        {
            get
            {
                return _length;
            }
        }

        /// <summary>
        /// 该 Token 的结束位置
        /// </summary>
        public int End
        {
            get
            {
                // End is exclusive: Start 3 and Length 2 give End 5.
                return _start + _length;
            }
        }

        /// <summary>
        /// 使用关键词、开始位置、长度初始化一个 Token
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        public Token(string keyword, int start, int length)
        {
            this._keyword = keyword;
            this._start = start;
            this._length = length;
        }

        /// <summary>
        /// 判断该 Token 是否与另外一个对象相等
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality, hashing and ordering use only Start, so tokens at the same offset with
            // different keywords count as equal. A null or non-Token argument ends in a
            // NullReferenceException.
            return this.Start.Equals((obj as Token).Start);
        }

        /// <summary>
        /// 返回该对象的 hash值
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return this.Start.GetHashCode();
        }

        /// <summary>
        /// 比较该 Token与另外一个 Token的偏移量
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(Object obj)
        {
            // Sorting a list of tokens orders them by their position in the analysed text.
            return this.Start.CompareTo((obj as Token).Start);
        }
    }
}
