using System.IO;

namespace Antlr.StringTemplate
{
    /// <summary>
    /// Write everything straight through...no auto-indent, no wheeling.
    /// </summary>
    public class NoIndentWriter : AutoIndentWriter
    {
        public NoIndentWriter(TextWriter output)
            : base(output)
        {
        }

        /// <summary>
        /// Passes text through unchanged and reports its full length as the number of characters
        /// written.
        /// </summary>
        public override int Write(string str)
        {
            output.Write(str);
            return str.Length;
        }
    }
}
