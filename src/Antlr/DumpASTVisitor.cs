/*
 * Prints an AST to standard output by walking each sibling chain and recursing into first
 * children, indenting three spaces per nesting level. Each node shows its text, or nil, then its
 * type in brackets. A chain where no node has children is printed on one line; otherwise each node
 * gets its own line.
 */
namespace antlr {
  using System;

  using ASTVisitor = antlr.ASTVisitor;
  using AST = antlr.collections.AST;


  public class DumpASTVisitor : ASTVisitor {

    protected int level = 0;

    private void tabs() {
      for (int i = 0; i < level; i++) {
        Console.Out.Write("   ");
      }
    }

    public void visit(AST node) {
      bool isFlatAST;

      isFlatAST = true;

      AST sibling = node;
      // A single child anywhere in the chain switches the whole chain to one line per node.
      while (sibling != null) {
        if (sibling.getFirstChild() != null) {
          isFlatAST = false;
          break;
        }
        sibling = sibling.getNextSibling();
      }

      sibling = node;
      while (sibling != null) {
        // this is the condition for Flat format
        if (!(isFlatAST && sibling != node)) {
          // In flat format only the first node of the chain is indented, and the rest follow it on
          // the same line.
          tabs();
        }

        // Print out the current element
        if (sibling.getText() == null) {
          Console.Out.Write("nil");
        } else {
          Console.Out.Write(sibling.getText());
        }

        Console.Out.Write(" [" + sibling.Type + "] ");

        if (isFlatAST) {
          Console.Out.Write(" ");
        } else {
          Console.Out.WriteLine("");
        }

        // Visit all the children
        if (sibling.getFirstChild() != null) {
          level++;
          visit(sibling.getFirstChild());
          level--;
        }

        sibling = sibling.getNextSibling();
      }
      if (isFlatAST) {
        Console.Out.WriteLine("");
      }

    }
  }
}
