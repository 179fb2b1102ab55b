using System;

namespace Zendarel.Analysis
{
	/// <summary>
	/// 表示一个分词单元
	/// </summary>
	[Serializable]
	public sealed class Token : IComparable
	{
		/// <summary>
		/// Internal so code in this assembly can replace the keyword in place.
		/// </summary>
		internal string _keyword;
		/// <summary>
		/// 获取分词结果字符串
		/// </summary>
		public string Keyword
		{
			get { return this._keyword; }
		}

		private int _start;
		/// <summary>
		/// 获取分词在原始字符串中的起始位置
		/// </summary>
		public int Start
		{
			get { return _start; }
		}

		private int _length;
		/// <summary>
		/// 获取分词的长度
		/// </summary>
		public int Length
		{
			get { return this._length; }
		}

		/// <summary>
		/// 获取分词在原始字符串中的结束位置
		/// </summary>
		public int End
		{
			// End is exclusive: start 4 and length 3 give 7.
			get { return _start + _length; }
		}

		/// <summary>
		/// 使用分词字符串和其位置属性构造一个 Token 的实例
		/// </summary>
		/// <param name="keyword">分词结果字符串</param>
		/// <param name="start">分词在原始字符串中的起始位置</param>
		/// <param name="length">分词的长度</param>
		public Token(string keyword, int start, int length)
		{
			this._keyword = keyword;
			this._start = start;
			this._length = length;
		}

		/// <summary>
		/// 检查当前实例和另一指定 Object 是否相等。
		/// </summary>
		/// <param name="obj">要与当前实例进行比较的对象。</param>
		/// <returns>如果为 true，则为当前实例，否则为 false。</returns>
		public override bool Equals(object obj)
		{
			// Only Start is compared, so tokens at the same position are equal whatever their
			// keyword or length; a non-Token argument casts to null and throws.
			return Start.Equals((obj as Token).Start);
		}

		/// <summary>
		/// 返回当前实例的哈希代码。
		/// </summary>
		/// <returns>当前实例的哈希代码。</returns>
		public override int GetHashCode()
		{
			// Kept consistent with Equals by hashing Start alone.
			return Start.GetHashCode();
		}

		#region IComparable 成员

		/// <summary>
		/// 比较当前实例与同一类型的另一对象，并返回一个整数来指示当前实例在排序顺序中的位置是位于另一个对象之前、之后还是与其位置相同。 
		/// </summary>
		/// <param name="obj">与此实例进行比较的对象。</param>
		/// <returns>
		/// 一个有符号整数，指示此实例与 obj 在排序顺序中的相对位置，如下所示：
		/// 值 | 含义
		/// Less than zero:This instance precedes obj in the sort order.
		/// Zero | This instance occurs in the same position in the sort order as obj.
		/// Greater than zero | This instance follows obj in the sort order.
		/// </returns>
		public int CompareTo(object obj)
		{
			// Tokens sort by start position; a non-Token argument throws, as in Equals.
			return Start.CompareTo((obj as Token).Start);
		}

		#endregion
	}
}
