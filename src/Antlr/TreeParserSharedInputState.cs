/*
 * Holds the guessing counter that a tree parser's input state shares, and reset sets it back to
 * zero.
 */
namespace antlr {
  using ASTFactory = antlr.ASTFactory;
  using TokenBuffer              = antlr.TokenBuffer;
  using AST          = antlr.collections.AST;
  using BitSet       = antlr.collections.impl.BitSet;
  public class TreeParserSharedInputState {
    //Tree parser input state
    public int guessing = 0;
    public virtual void reset() {
      guessing = 0;
    }
  }
}
