using System;


namespace Zendarel.Exceptions
{
    /// <summary>
    /// EventArgs of exception.
    /// </summary>
    [Serializable]
    public class ExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// This holds the exception passed to handlers; it stays null until Error is set.
        /// </summary>
        private Exception error;

        /// <summary>
        /// Inner exception.
        /// </summary>
        public Exception Error
        {
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public ExceptionEventArgs()
        {
        }
    }
}
