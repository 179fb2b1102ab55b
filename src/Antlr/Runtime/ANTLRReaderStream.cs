using System;
using System.IO;

using StringBuilder = System.Text.StringBuilder;
using Encoding = System.Text.Encoding;
using Path = System.IO.Path;

namespace Antlr.Runtime 
{
    public class ANTLRReaderStream : ANTLRStringStream
    {
	    public static readonly int READ_BUFFER_SIZE = 1024;
	    public static readonly int INITIAL_BUFFER_SIZE = 1024;

	    /** Establish defaults, but must be subclassed to open an
	     *  actual file input stream.
	     */
	    protected ANTLRReaderStream() {
	    }

	    /** Wrap an existing Reader object.  This is handy if you want
	     *  to set a different size buffer than INITIAL_BUFFER_SIZE
	     */
	    public ANTLRReaderStream(TextReader reader, int size, int readChunkSize)
	    {
		    Load(reader, size, readChunkSize);
	    }

	    /** Read the contents of the reader, parsing as we go.  This handles
	     *  large files and such.
	     *  @param r The opened reader to read from.
	     *  @param size
	     *  @param readChunkSize
         *  @throws IOException
	     */
	    public virtual void Load(TextReader reader, int size, int readChunkSize) {
            // A null reader leaves the buffer and length untouched and closes nothing.
            if (reader == null) 
            {
                return;
            }

            if (size <= 0) 
            {
                size = INITIAL_BUFFER_SIZE;
            }
            if (readChunkSize <= 0) 
            {
                readChunkSize = READ_BUFFER_SIZE;
            }

		    try {
			    // just in case the file is < 100 characters :)
			    data = new char[size];
			    int numRead = 0;
			    int totalRead = 0;
			    do {
				    // Grow before each read so the next chunk always has room; with the defaults,
				    // once the first 1024 chars are read the buffer doubles to 2048.
				    if ((totalRead + readChunkSize) > data.Length) {
					    char[] newData = new char[Math.Max(data.Length*2, totalRead + readChunkSize)];
					    Array.Copy(data, 0, newData, 0, data.Length);
					    data = newData;
				    }
				    numRead = reader.Read(data, totalRead, readChunkSize);
				    totalRead += numRead;
			    } while ( numRead != 0 ); // while not EOF
               // Only the filled prefix counts; the final Read that returns 0 adds nothing.
               n = totalRead;
		    } finally {
			    // The reader is closed even if reading throws, so callers must not reuse it.
			    reader.Close();
		    }
	    }

    }
}
