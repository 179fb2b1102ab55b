using System;

namespace Zendarel.Exceptions
{
	/// <summary>
	/// 表示在处理过程中发生了一个溢出异常。
	/// </summary>
	[Serializable]
	public class ZendarelOverflowException : ZendarelException
	{
		#region 构造函数和析构函数

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="message">异常消息</param>
		public ZendarelOverflowException(string message) : base(message)
		{}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ZendarelOverflowException() : base()
		{}

		#endregion 构造函数和析构函数
	}
}
