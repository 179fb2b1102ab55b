/*
 * Copies a whole seekable stream into another and puts the source back where it was.
 */
using System.IO;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 流帮助类
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// 把源流的全部内容从头复制到目标流，源流的位置不变。
        /// </summary>
        public static void CloneStream(Stream source, Stream target)
        {
            long position = source.Position;
            // Rewinding needs a seekable source; only the source is repositioned, and the target
            // stays after the bytes written to it.
            source.Position = 0;
            source.CopyTo(target);
            target.Flush();
            source.Position = position;
        }
    }
}
