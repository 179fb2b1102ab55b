/*
 * Orders hits by score, breaking ties by DocId in the same direction. Sort sorts the Hits' HitDocs
 * list in place with this object as its comparer. The parameterless constructor gives descending
 * order.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.Search
{
    /// <summary>
    /// スコアによる検索結果をソートするクラス。
    /// </summary>
    [Serializable]
    public class ScoreSorter : IHitsSorter, IComparer<HitDoc>
    {
        private bool m_ascending = true;

        /// <summary>
        /// スコア降順にソートするインスタンスを生成する。
        /// </summary>
        public ScoreSorter() : this(false)
        {
        }

        /// <summary>
        /// ソート順を決めてインスタンスを生成する。
        /// </summary>
        /// <param name="ascending">スコア昇順ソートする場合はtrue、スコア降順ソートする場合はfalseを設定する。</param>
        public ScoreSorter(bool ascending)
        {
            m_ascending = ascending;
        }

        /// <summary>
        /// 指定したヒットリストをソートする。
        /// </summary>
        /// <param name="hits">ソートするHits。</param>
        #region IHitsSorter メンバ

        public void Sort(Hits hits)
        {
            hits.HitDocs.Sort(this);
        }

        #endregion
   
        /// <summary>
        /// IComparerの実装。
        /// HitDoc同士を比較する。
        /// </summary>
        /// <returns>比較結果</returns>
        #region IComparer<Document> メンバ

        public int Compare(HitDoc x, HitDoc y)
        {
            if(m_ascending)
            {
                int result = x.Score.CompareTo(y.Score);
                return result == 0 ? x.DocId.CompareTo(y.DocId) : result;
            }
            else
            {
                // Descending order swaps the operands: scores 2.0 and 1.5 put 2.0 first, and on
                // equal scores DocId 7 comes before DocId 3.
                int result = y.Score.CompareTo(x.Score);
                return result == 0 ? y.DocId.CompareTo(x.DocId) : result;
            }
        }

        #endregion

        /// <summary>
        /// ScoreSorterを比較する。
        /// </summary>
        /// <param name="obj">比較対象</param>
        /// <returns>比較結果</returns>
        public override bool Equals(object obj)
        {
            ScoreSorter other = obj as ScoreSorter;
            // Two sorters are equal exactly when they sort in the same direction.
            bool result = other != null && other.m_ascending == m_ascending;

            return result;
        }

        /// <summary>
        /// オブジェクトのハッシュを作成する。
        /// </summary>
        /// <returns>ハッシュ</returns>
        public override int GetHashCode()
        {
            // The hash comes from a fixed string independent of the sort direction, so every
            // instance hashes alike and equal sorters always share a hash.
            string key = string.Format(IdString.Value(51284), new object[0]);
            return key.GetHashCode();
        }
    }
}
