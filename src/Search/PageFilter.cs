using System;

namespace Zendarel.Search
{
  /// <summary>
  /// 页记号过滤器
  /// </summary>
  [Serializable]
  public class PageFilter : IHitsFilter
  {
    private int index;    // 开始位置
    private int count;    // 取的个数

    /// <summary>
    /// 构造过滤器
    /// </summary>
    /// <param name="index">索引位置</param>
    /// <param name="count">取得长度</param>
    public PageFilter(int index, int count)
    {
      this.index = index;
      this.count = count;
    }

    /// <summary>
    /// 过滤匹配结果集
    /// </summary>
    /// <param name="hits">结果集</param>
    public void Filter(Hits hits)
    {
      lock (this)
      {
        // Clamp the start to the hit count so RemoveRange never runs past the end; e.g. index 50
        // on 30 hits removes all 30.
        int index = this.index < hits.Count ? this.index : hits.Count;
        /// 移除结果集开头
        hits.HitDocs.RemoveRange(0, index);

        /// 移除结果集结尾
        if (hits.Count > count)
        {
          // After the head is gone, keep only the first count hits; e.g. 30 left with count 10
          // removes 20 starting at position 10.
          hits.HitDocs.RemoveRange(this.count, hits.Count - this.count);
        }
      }
    }

    /// <summary>
    /// 比较是否相等
    /// </summary>
    /// <param name="obj">比较对象</param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      PageFilter filter = obj as PageFilter;
      return (index.Equals(filter.index) && count.Equals(filter.count));
    }

    /// <summary>
    /// 返回Hash值
    /// </summary>
    /// <returns>哈希值</returns>
    public override int GetHashCode()
    {
      string s = string.Format("Index({0})(1)", this.index, this.count);
      return s.GetHashCode();
    }
  }
}
