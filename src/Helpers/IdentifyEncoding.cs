using System;
using System.Text;
using UtfUnknown;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 识别文本编码，由 UTF.Unknown 完成识别。
    /// </summary>
    public class IdentifyEncoding
    {
        /// <summary>
        /// 返回样本数据最可能的编码名称，只返回 Encoding.GetEncoding 认得的名称，识别不出时为 utf-8。
        /// </summary>
        public string GetEncodingString(sbyte[] sampleData)
        {
            byte[] data = new byte[sampleData.Length];
            Buffer.BlockCopy(sampleData, 0, data, 0, data.Length);
            DetectionDetail detected = CharsetDetector.DetectFromBytes(data).Detected;
            if (detected == null || detected.EncodingName == null || detected.EncodingName == "ascii")
                return "utf-8";
            try
            {
                // GB2312/GBK text is reported as gb18030, whose Mono decoder drops a character split
                // across two reads; GBK reads that text and keeps the split byte.
                return Encoding.GetEncoding(detected.EncodingName == "gb18030" ? "gbk" : detected.EncodingName).WebName;
            }
            catch (ArgumentException)
            {
                return "utf-8";
            }
        }
    }
}
