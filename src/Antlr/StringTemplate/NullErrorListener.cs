using System;

namespace Antlr.StringTemplate
{
	/// <summary>
	/// The default error listener does nothing.
	/// </summary>

    internal sealed class NullErrorListener : IStringTemplateErrorListener
    {
        /// <summary>
        /// Represents the default error listener used when additional error listeners are added.
        /// </summary>
        public static IStringTemplateErrorListener DefaultNullListener;

        /// <summary>
        /// Creates the single shared instance once, before the type is first used.
        /// </summary>
        static NullErrorListener()
        {
            // Error and Warning discard everything and the class holds no state, so one instance
            // can serve all templates.
            DefaultNullListener = new NullErrorListener();
        }

        #region IStringTemplateErrorListener Members

        /// <summary>
        /// Handles error messages.
        /// </summary>
        /// <param name="s">The error message</param>
        /// <param name="e">Exception</param>
        public void Error(string s, Exception e)
        {
        }

        /// <summary>
        /// Handles warning messages
        /// </summary>
        /// <param name="s">The warning message</param>
        public void Warning(string s)
        {
        }

        #endregion
    }
}
