using System;

namespace Zendarel.Exceptions
{
	/// <summary>
	/// 访问越界异常
	/// </summary>
	[Serializable]
    public class ZendarelOutOfRangeException : ZendarelException
	{
        /// <summary>
        /// 使用参数构造一个新的 ZendarelOutOfRangeException 类实例
        /// </summary>
		public ZendarelOutOfRangeException() : base()
		{
		}
	}
}
