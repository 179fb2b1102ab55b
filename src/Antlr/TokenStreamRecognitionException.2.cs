using System;

namespace antlr
{	
	/// <summary> Wraps a RecognitionException in a TokenStreamException so you
	/// can pass it along by convention.
	/// </summary>
	[Serializable]
	public class TokenStreamRecognitionException : TokenStreamException
	{
		public RecognitionException recog;
		
		public override string ToString()
		{
			// recog must be set before this is called; its text is returned as is.
			return recog.ToString();
		}
	}
}
