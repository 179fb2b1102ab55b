/*
 * Removes hits whose value in one named field falls outside an inclusive range. Filter fetches
 * each hit's document and compares the field value with both bounds using a culture-aware
 * Comparer. Failing entries are deleted from HitDocs in place. Equals and GetHashCode let two
 * filters with the same settings count as equal.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using Zendarel.Documents;

namespace Zendarel.Search
{
    /// <summary>
    /// FieldにおいてminValue以上maxValue以下の範囲のドキュメントを抽出する。
    /// </summary>
    [Serializable]
    public class FieldFilter : IHitsFilter
    {
        string m_fieldName;
        object m_minValue, m_maxValue;
        bool m_enableDocCache;

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        /// <param name="fieldname">Field名</param>
        /// <param name="minValue">範囲下界</param>
        /// <param name="maxValue">範囲上界</param>
        public FieldFilter(string fieldname, object minValue, object maxValue) : this(fieldname, minValue, maxValue, true)
        {
        }

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        /// <param name="fieldname">Field名</param>
        /// <param name="minValue">範囲下界</param>
        /// <param name="maxValue">範囲上界</param>
        /// <param name="enableDocCache">Hit済みのDocumentをキャッシュするかどうか</param>
        public FieldFilter(string fieldname, object minValue, object maxValue, bool enableDocCache)
        {
            m_fieldName = fieldname;
            m_minValue = minValue;
            m_maxValue = maxValue;
            m_enableDocCache = enableDocCache;
        }

        /// <summary>
        /// 検索結果のフィルタリングを行う。
        /// </summary>
        /// <param name="hits">ヒット結果</param>
        #region IHitsFilter メンバ

        public void Filter(Hits hits)
        {
            for(int i = 0; i < hits.Count; i++)
            {
                // With caching on, the whole document is fetched by index; otherwise only the
                // filtered field is requested.
                Document doc = m_enableDocCache ? hits.GetDoc(i) : hits.GetDoc(i, new string[] { m_fieldName });
                // Comparer orders a null below any value and compares strings with the current
                // culture's rules, so the same filter can keep different hits under different
                // cultures.
                IComparer comparer = new Comparer(CultureInfo.CurrentCulture);
                Field field = doc.GetField(m_fieldName);
                // Both bounds are inclusive: with a range of 10 to 20, values 10 and 20 are kept
                // while 9 and 21 are removed.
                if(!(comparer.Compare(field.Value, m_minValue) >= 0 && comparer.Compare(field.Value, m_maxValue) <= 0))
                {
                    hits.HitDocs.RemoveAt(i);
                    // Removing shifts the next hit into slot i, so i steps back to test it instead
                    // of skipping it.
                    i--;
                }
            }
        }

        #endregion

        /// <summary>
        /// FieldFilterを比較する。
        /// </summary>
        /// <param name="obj">比較対象(FieldFilter)</param>
        /// <returns>比較結果</returns>
        public override bool Equals(object obj)
        {
            FieldFilter filter = obj as FieldFilter;
            if(filter == null)
            {
                return false;
            }
            bool result = m_fieldName.Equals(filter.m_fieldName) && m_minValue.Equals(filter.m_minValue) && m_maxValue.Equals(filter.m_maxValue) && m_enableDocCache.Equals(filter.m_enableDocCache);
            return result;
        }

        /// <summary>
        /// オブジェクトのハッシュを作成する。
        /// </summary>
        /// <returns>ハッシュ</returns>
        public override int GetHashCode()
        {
        	// Equal filters yield the same four hash codes and so the same joined string; for
        	// example, hashes 12, 3, 45 and 1 join to "123451".
        	string key = string.Format("{0}{1}{2}{3}", m_fieldName.GetHashCode(), m_minValue.GetHashCode(), m_maxValue.GetHashCode(), m_enableDocCache.GetHashCode());
            return key.GetHashCode();
        }
    }
}
