using System;

namespace Zendarel.Index
{
	/// <summary>
	/// 表示一个位置索引。
	/// </summary>
	[Serializable]
	public sealed class Position : IComparable
	{
		/// <summary>
		/// 获取一个值，该值表示位置的起始偏移量。
		/// </summary>
		public int Start => start;

		/// <summary>
		/// 获取一个值，该值表示位置的长度。
		/// </summary>
		public int Length => length;

		/// <summary>
		/// 获取一个值，该值表示位置的字段索引。
		/// </summary>
		/// <remarks>适用于FreeText检索。</remarks>
		public int FieldIndex => fieldIndex;

		/// <summary>
		/// 获取一个值，该值表示位置寻址时的偏移量。
		/// </summary>
		public int Offset => offset;

		/// <summary>
		/// 获取或设置一个值，该值表示当前位置的检索命中代码。
		/// </summary>
		public int HitsCode
		{
			get { return hitsCode; }
			set { hitsCode = value; }
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="start">位置的起始偏移量。</param>
		/// <param name="length">位置的长度。</param>
		/// <param name="offset">位置寻址时的偏移量。</param>
		/// <param name="fieldIndex">位置的字段索引。</param>
		public Position(int start, int length, int offset, int fieldIndex)
		{
			this.start = start;
			this.length = length;
			this.offset = offset;
			this.fieldIndex = fieldIndex;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="start">位置的起始偏移量。</param>
		/// <param name="length">位置的长度。</param>
		/// <param name="fieldindex">位置的字段索引。</param>
		public Position(int start, int length, int fieldindex)
			: this(start, length, -1, fieldindex)
		{
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="fieldIndex">位置的字段索引。</param>
		public Position(int fieldIndex)
			: this(-1, -1, -1, fieldIndex)
		{
		}

		/// <summary>
		/// 比较两个位置是否相同。
		/// </summary>
		/// <param name="obj">需要比较的对象。</param>
		public override bool Equals(object obj)
		{
			var position = obj as Position;

			return position == null
				? false
				: FieldIndex == position.FieldIndex && Start == position.Start && Length == position.Length && Offset == position.Offset;
		}

		/// <summary>
		/// 获取对象的HashCode。
		/// </summary>
		public override int GetHashCode()
		{
			// The hash uses the same four fields that Equals compares, so equal positions get
			// equal hashes. HitsCode is left out of both.
			return string.Format("[Field:{0},Start:{1},Length:{2},Offset:{3}]", FieldIndex, Start, Length, Offset).GetHashCode();
		}

		/// <summary>
		/// 比较两个对象是否相同。
		/// </summary>
		/// <param name="obj">需要比较的对象。</param>
		public int CompareTo(object obj)
		{
			// Orders positions by start offset only, so two positions with the same start compare
			// equal even if their length, offset or field differ.
			return start.CompareTo((obj as Position).start);
		}

		private int start;
		private int length;
		private int fieldIndex;
		private int offset;
		private int hitsCode;
	}
}
