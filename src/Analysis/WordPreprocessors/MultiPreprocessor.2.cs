/*
 * Combines several word preprocessors into one: a word counts as a keyword when any wrapped
 * preprocessor accepts it, checked in the order they were passed.
 */
#region Using Directives

using System;

#endregion

namespace Zendarel.Analysis.WordPreprocessors
{
    /// <summary>
    /// 多预处理器
    /// </summary>
    [Serializable]
    public class MultiPreprocessor : IWordPreprocessor
    {
        #region Private Fields

        /// <summary>
        /// Holds the caller's array as passed; calling the constructor with no arguments gives an
        /// empty array, so IsKeyword then returns false.
        /// </summary>
        IWordPreprocessor[] m_preproc = null;

        #endregion

        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="preprocList">IWordPreprocessor接口的数组</param>
        public MultiPreprocessor(params IWordPreprocessor[] preprocList)
        {
            m_preproc = preprocList;
        }

        #endregion

        #region Implement IWordPreprocessor Interface

        /// <summary>
        /// 判断一个单词是否是关键词
        /// </summary>
        /// <param name="keyword">被判断的单词</param>
        /// <returns>是否是关键词</returns>
        public bool IsKeyword(string keyword)
        {
            foreach (IWordPreprocessor wp in m_preproc)
            {
                // Stops at the first match, so later preprocessors are not consulted; with [A, B]
                // where A accepts, B never runs.
                if (wp.IsKeyword(keyword))
                {
                    return true;    // *******若有一个认为是关键词，则认为是关键词
                }
            }
            return false;
        }


        #endregion
    }
}
