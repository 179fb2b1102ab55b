/*
 * Serializes a Document to bytes with the formatter from DocumentFormatterFactory and writes them
 * out, and reads such bytes back into a Document. The file-path overloads only open a file stream
 * and hand it to the stream overloads, which do the conversion.
 */
namespace Zendarel.Helpers
{
  using System.IO;

  using Zendarel.Documents;

  public static class DocumentHelper
  {
    public static void Write(Document doc, string file)
    {
      FileInfo fi = new FileInfo(file);
      // Creating missing parent folders first lets FileMode.Create open a path whose directory
      // does not exist yet.
      if (!fi.Directory.Exists)
      {
        fi.Directory.Create();
      }
      using (FileStream fs = new FileStream(file, FileMode.Create))
      {
        Write(doc, fs);
      }
    }
    public static void Write(Document doc, Stream stream)
    {
      System.Runtime.Serialization.IFormatter formatter =
        DocumentFormatterFactory.CreateDocumentFormatter();
      byte[] buffer = ObjectConverter.ObjectToBytes(doc, formatter);
      stream.Write(buffer, 0, buffer.Length);
    }
    public static Document Read(string file)
    {
      using (FileStream fs = new FileStream(file, FileMode.Open))
      {
        return Read(fs);
      }
    }
    public static Document Read(Stream stream)
    {
      System.Runtime.Serialization.IFormatter formatter =
        DocumentFormatterFactory.CreateDocumentFormatter();
      // The buffer is sized from Length, so this expects the document bytes to run from the
      // current position to the end of the stream.
      byte[] buffer = new byte[stream.Length];
      stream.Read(buffer, 0, buffer.Length);
      // The as cast yields null instead of throwing when the bytes decode to something other than
      // a Document.
      Document doc = ObjectConverter.BytesToObject(buffer, formatter)
        as Document;
      return doc;
    }
  }
}
