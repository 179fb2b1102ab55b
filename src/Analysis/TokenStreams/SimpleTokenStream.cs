/*
 * Wraps a whole string as a stream that yields exactly one token, built with offset 0 and the
 * text's length. The first call to Next builds that token and returns true, and every later call
 * returns false without changing it. Current returns null until Next has run once, then keeps
 * returning the single token. Close does nothing, and Dispose only forwards to it.
 */
namespace Zendarel.Analysis.TokenStreams
{
    using System;

    /// <summary>
    /// ITokenStream implementation that just returns the text passed into it as the constructor
    /// </summary>
    [Serializable]
    public class SimpleTokenStream : ITokenStream, IDisposable
    {
        #region Attributes

        private Token token;

        private Boolean finished;

        private String text;

        #endregion

        #region Construtor

        /// <summary>
        /// Constrói
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SimpleTokenStream(String text)
        {
            this.token = null;

            this.finished = false;

            this.text = text;
        }

        #endregion
        
        #region Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean Next()
        {
            if (!finished)
            {
                // The text is first read here, so a null text passes the constructor and only
                // throws on the first call to Next.
                token = new Token(text, 0, text.Length);

                finished = true;

                return true;
            }
            else
            {
                return false;
            }
        }

        public Token Current
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return token; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.Close();
        }

        #endregion
    }
}
