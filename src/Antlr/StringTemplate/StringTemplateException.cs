/*
 * Exception that can carry an arbitrary context object alongside the usual message and inner
 * exception. Constructors that take no context leave it null, and it is exposed read-only through
 * StringTemplateContext.
 */
using System;

namespace Antlr.StringTemplate
{
	/// <summary>
	/// 字符模板异常类
	/// </summary>
	[Serializable]
    public class StringTemplateException : ApplicationException
	{
		#region 字段
		/// <summary>
		/// Typed as object, so any value can be attached; callers reading StringTemplateContext
		/// must cast it themselves.
		/// </summary>
		private object templateContext;
        #endregion

		#region 构造

		/// <summary>
		/// 初始化
		/// </summary>
		public StringTemplateException() 
		{
            this.templateContext = null;
		}

		/// <summary>
		/// 初始化
		/// </summary>
		public StringTemplateException(object context) 
		{
            // A null context is accepted and stored as is, the same as with the context-free
            // constructors.
            this.templateContext = context;
		}

		/// <summary>
		/// 初始化
		/// </summary>
        public StringTemplateException(string message)
            : base(message)
		{
            this.templateContext = null;
		}

		/// <summary>
		/// 初始化
		/// </summary>
        public StringTemplateException(object context, string message)
            : base(message)
		{
            this.templateContext = context;
		}

		/// <summary>
		/// 初始化
		/// </summary>
        public StringTemplateException(string message, Exception innerException)
            : base(message, innerException)
		{
            this.templateContext = null;
		}

		/// <summary>
		/// 初始化
		/// </summary>
        public StringTemplateException(object context, string message, Exception innerException)
            : base(message, innerException)
		{
            this.templateContext = context;
		}

		#endregion

		#region 属性

		/// <summary>
		/// 字符串模板上下文
		/// </summary>
        public object StringTemplateContext
        {
            get { return this.templateContext; }
        }

		#endregion
	}
}
