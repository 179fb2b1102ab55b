using System;

namespace Antlr.StringTemplate
{
	/// <summary>
	/// TemplateLoadException is used when an error occurs during loading of a template
	/// from a stream.
	/// </summary>
	[Serializable]
    public class TemplateLoadException : StringTemplateException
	{
		#region Constructors
		/// <summary>
		/// Creates a new TemplateLoadException.
		/// </summary>
        public TemplateLoadException()
            : base()
		{
		}

		/// <summary>
		/// Creates a new TemplateLoadException.
		/// </summary>
		/// <param name="context">The StringTemplate context.</param>
        public TemplateLoadException(object context)
            : base(context)
		{
		}

		/// <summary>
		/// Creates a new TemplateLoadException.
		/// </summary>
		/// <param name="message">The error message.</param>
        public TemplateLoadException(string message)
            : base(message)
		{
		}

		/// <summary>
		/// Creates a new TemplateLoadException.
		/// </summary>
		/// <param name="context">The StringTemplate context.</param>
		/// <param name="message">The error message.</param>
        public TemplateLoadException(object context, string message)
            : base(context, message, null)
		{
		}

		/// <summary>
		/// Creates a new TemplateLoadException.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="innerException">The chained exception.</param>
        public TemplateLoadException(string message, Exception innerException)
            : base(message, innerException)
		{
		}

        /// <summary>
        /// Creates a new TemplateLoadException.
        /// </summary>
        /// <param name="context">The StringTemplate context.</param>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The chained exception.</param>
        public TemplateLoadException(object context, string message, Exception innerException)
            : base(context, message, innerException)
        {
        }
		#endregion
	}
}
