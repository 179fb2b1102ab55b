/*
 * Presents a Stack whose storage is an SQLiteList opened on a file. Every Stack member forwards to
 * a StackWrapper built over that list, while Flush, Rollback and Close go to the list directly.
 * The Create overloads first create the file through SQLiteList.Create and close it, then open a
 * fresh stack on the same file, with overwrite and extra performance defaulting to false.
 */
namespace Zendarel.Collections.SQLite
{
  using System;
  using System.Collections;
  public class SQLiteStack : Stack
  {
    public static SQLiteStack Create(string fileName, bool overWrite, bool extraPerformance)
    {
      // This list is created only to set up the file and is closed at once; the new stack opens
      // its own list afterward.
      SQLiteList.Create(fileName, overWrite).Close();
      SQLiteStack ss = new SQLiteStack(fileName, extraPerformance);
      return ss;
    }
    public static SQLiteStack Create(string fileName, bool overWrite)
    {
      SQLiteStack ss = SQLiteStack.Create(fileName, overWrite, false);
      return ss;
    }
    public static SQLiteStack Create(string fileName)
    {
      SQLiteStack ss = SQLiteStack.Create(fileName, false, false);
      return ss;
    }
    public SQLiteStack(string fileName, bool extraPerformance)
    {
      list = new SQLiteList(fileName, extraPerformance);
      // The wrapper is given this same list, which Flush, Rollback and Close also act on.
      stack = new StackWrapper(list);
    }
    public SQLiteStack(string fileName) : this(fileName, false)
    {
    }
    public override void Clear()
    {
      stack.Clear();
    }
    public override object Clone()
    {
      object o = stack.Clone();
      return o;
    }
    public override bool Contains(object obj)
    {
      bool r = stack.Contains(obj);
      return r;
    }
    public override void CopyTo(Array array, int index)
    {
      stack.CopyTo(array, index);
    }
    public override int Count
    {
      get
      {
        int n = stack.Count;
        return n;
      }
    }
    public override bool Equals(object obj)
    {
      // Equality and hash code come from the inner stack, not from this wrapper instance.
      bool r = stack.Equals(obj);
      return r;
    }
    public override IEnumerator GetEnumerator()
    {
      IEnumerator ie = stack.GetEnumerator();
      return ie;
    }
    public override int GetHashCode()
    {
      int n = stack.GetHashCode();
      return n;
    }
    public override bool IsSynchronized
    {
      get
      {
        bool r = stack.IsSynchronized;
        return r;
      }
    }
    public override object Peek()
    {
      object o = stack.Peek();
      return o;
    }
    public override object Pop()
    {
      object o = stack.Pop();
      return o;
    }
    public override void Push(object obj)
    {
      stack.Push(obj);
    }
    public override object SyncRoot
    {
      get
      {
        object o = stack.SyncRoot;
        return o;
      }
    }
    public override object[] ToArray()
    {
      object[] ret = stack.ToArray();
      return ret;
    }
    public override string ToString()
    {
      string str = stack.ToString();
      return str;
    }
    public void Flush()
    {
      list.Flush();
    }
    public void Rollback()
    {
      list.Rollback();
    }
    public void Close()
    {
      list.Close();
    }

    /// <summary>
    /// Set once in the constructor and never replaced.
    /// </summary>
    private Stack stack;
    private SQLiteList list;
  }
}
