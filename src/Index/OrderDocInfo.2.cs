/*
 * Holds a document number paired with a position index as two plain mutable integers; both default
 * to 0 and are stored without any validation.
 */
#region Using Directives

using System;

#endregion

namespace Zendarel.Index
{
    #region OrderDocInfo

    // *******OrderDocInfo*******

    /// <summary>
    /// 搜索到的文档结果
    /// </summary>
    [Serializable]
    public class OrderDocInfo
    {
        #region Private Fields

        private int m_iDocId;
        /// <summary>
        /// Index is kept separately from DocId, and nothing in this class relates or checks the two
        /// values against each other.
        /// </summary>
        private int m_iIndex;

        #endregion

        #region Public Properties

        /// <summary>
        /// 文档编号
        /// </summary>
        public int DocId
        {
            get
            {
                return m_iDocId;
            }
            set
            {
                m_iDocId = value;
            }
        }

        /// <summary>
        /// 文档的序号
        /// </summary>
        public int Index
        {
            get
            {
                return m_iIndex;
            }
            set
            {
                m_iIndex = value;
            }
        }

        #endregion
    }
    #endregion
}
