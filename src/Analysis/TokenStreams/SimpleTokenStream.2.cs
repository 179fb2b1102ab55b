/*
 * Yields the whole input string as one token: the first Next builds a Token over all of it and
 * returns true, and every later call returns false.
 */
namespace Zendarel.Analysis.TokenStreams
{
  using System;
  [Serializable()]
  public class SimpleTokenStream : Zendarel.Analysis.TokenStreams.ITokenStream, IDisposable
  {
    public SimpleTokenStream(string text)
    {
      currentToken = null;
      returned = false;
      this.text = text;
    }
    public bool Next()
    {
      bool hasNext;
      if(!returned)
      {
        // Length is read from text here, so a null text fails on the first Next rather than at
        // construction.
        currentToken = new Token(text, 0, text.Length);
        returned = true;
        hasNext = true;
      }
      else
      {
        hasNext = false;
      }
      return hasNext;
    }
    public Token Current
    {
      get
      {
        Token ret = this.currentToken;
        return ret;
      }
    }
    public void Close()
    {
    }
    public void Dispose()
    {
      this.Close();
    }

    private Token currentToken;
    private bool returned;
    private string text;
  }
}
