using System;

namespace antlr {
	// Wrapper on exceptions thrown within the lexer
	[Serializable]
	public class TokenStreamRecognitionException : TokenStreamException
	{
		public RecognitionException recog;

		public override string ToString()
		{
			// This shows the wrapped lexer error, so recog must be set first.
			return recog.ToString();
		}
	}
}
