/*
 * Converts Document objects to and from bytes with the formatter from DocumentFormatterFactory,
 * and moves those bytes through files or streams. The file overloads open a FileStream and
 * delegate to the stream overloads, so both paths share the same formatter and byte conversion.
 */
using System.IO;
using System.Runtime.Serialization;

using Zendarel.Documents;

namespace Zendarel.Helpers
{
    public static class DocumentHelper
    {
        #region 将文档转换到流(Stream) 或从流表示转换文档
        /// <summary>
        /// 将文档对象写入
        /// </summary>
        public static void Write(Document doc, string file)
        {
            FileInfo fi = new FileInfo(file);
            // Creates a missing parent directory so that opening the FileStream below does not
            // fail on a new path.
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }

            // FileMode.Create replaces any existing file, so the file ends up holding only this
            // document.
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                Write(doc, fs);
            }
        }

        /// <summary>
        /// 将文档对象写入流
        /// </summary>
        public static void Write(Document doc, Stream stream)
        {
            IFormatter binaryFormatter = DocumentFormatterFactory.CreateDocumentFormatter();

            byte[] buffer = ObjectConverter.ObjectToBytes(doc, binaryFormatter);
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 从文件读取文档
        /// </summary>
        public static Document Read(string file)
        {
            using (FileStream fs = new FileStream(file, FileMode.Open))
            {
                return Read(fs);
            }
        }

        /// <summary>
        /// 从流中读取文档
        /// </summary>
        public static Document Read(Stream stream)
        {
            IFormatter formatter = DocumentFormatterFactory.CreateDocumentFormatter();

            // The buffer is sized from stream.Length, so the stream must be able to report its
            // length.
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            // The as cast gives null when the bytes deserialize to something that is not a
            // Document.
            return ObjectConverter.BytesToObject(buffer, formatter) as Document;
        }
        #endregion
    }
}
