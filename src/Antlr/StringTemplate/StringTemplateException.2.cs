using System;

namespace Antlr.StringTemplate
{
	/// <summary>
	/// 表示StringTemplate编译过程中的异常
	/// </summary>
	[Serializable]
	public class StringTemplateException : ApplicationException
	{
		/// <summary>
		/// An optional object describing where the error occurred. It is null for every constructor
		/// that takes no context argument.
		/// </summary>
		private object context;

		/// <summary>
		/// 构造函数
		/// </summary>
		public StringTemplateException()
		{
			context = null;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public StringTemplateException(object context)
		{
			// No message is passed on, so the base class supplies its default message.
			this.context = context;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="message">消息</param>
		public StringTemplateException(string message)
			: base(message)
		{
			context = null;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="context">出错的上下文</param>
		/// <param name="message">消息</param>
		public StringTemplateException(object context, string message)
			: base(message)
		{
			this.context = context;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="message">消息</param>
		/// <param name="innerException">内部异常</param>
		public StringTemplateException(string message, Exception innerException)
			: base(message, innerException)
		{
			context = null;
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="context">出错的上下文</param>
		/// <param name="message">消息</param>
		/// <param name="innerException">内部异常</param>
		public StringTemplateException(object context, string message, Exception innerException)
			: base(message, innerException)
		{
			this.context = context;
		}

		/// <summary>
		/// 获取发生此异常的上下文
		/// </summary>
		public object StringTemplateContext
		{
			get { return context; }
		}
	}
}
