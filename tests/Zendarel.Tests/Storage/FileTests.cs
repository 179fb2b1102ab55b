/*
 * Checks the file and object-stream storage types in two xUnit tests. The first writes CSV and
 * text files in a temporary folder, reopens them, and searches them. The second serializes records
 * with BinaryFormatter into a fixed byte buffer and into an allocated space block, then reads them
 * back.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;
using Zendarel.Helpers;
using Zendarel.IO;
using Zendarel.IO.ObjectStream;
using Zendarel.SpaceManagement;

namespace Zendarel.Tests.Storage
{
    public class FileTests
    {
        [Fact]
        public void CsvAndTextFilesAppendLinesAndFindThem()
        {
            using (TempFolder tmp = new TempFolder())
            {
                using (CSVFile csv = new CSVFile(tmp.File("a.csv"), Encoding.UTF8, FileMode.Create))
                    csv.Write("alpha", "1");
                // The file is reopened with FileMode.Open before writing, and the next block
                // expects only the "beta" row back.
                using (CSVFile csv = new CSVFile(tmp.File("a.csv"), Encoding.UTF8, FileMode.Open))
                {
                    csv.Write("beta", "2");
                    csv.Close();
                }
                // "BE" finds the "beta" row, so the test expects FindNext to ignore case.
                using (CSVFile csv = new CSVFile(tmp.File("a.csv"), Encoding.UTF8, FileMode.Open))
                    Assert.Equal(new[] { "beta", "2" }, csv.FindNext("BE"));

                using (TextFile text = new TextFile(tmp.File("a.txt"), Encoding.UTF8, FileMode.Create))
                {
                    text.Write("first line");
                    // An empty line sits between the two text lines.
                    text.Write("");
                    text.Write("second line");
                }
                using (TextFile text = new TextFile(tmp.File("a.txt"), Encoding.UTF8, FileMode.Open))
                {
                    Assert.Equal("second line", text.FindNext("COND"));
                    // Read returns null after the FindNext match, so the matched line was the last
                    // one.
                    Assert.Null(text.Read());
                }
            }
        }

        [Fact]
        public void ObjectStreamsWriteAndReadRecords()
        {
            BinaryFormatter f = new BinaryFormatter();
            BytesObjectStreamWriter bw = new BytesObjectStreamWriter(new byte[64], f);
            Assert.True(bw.Write("abc") > 0);
            Assert.True(bw.Write(42) > 0);
            // A 100-character string does not fit in what is left of the 64-byte buffer. Write
            // returns a negative value, and ReadToEnd still finds only two records.
            Assert.True(bw.Write(new string('x', 100)) < 0);
            bw.Flush();
            Assert.Equal(new object[] { "abc", 42 }, new BytesObjectStreamReader(bw.Buffer, f).ReadToEnd());
            // Clear resets the buffer so it can be reused, and the next read sees only "z".
            bw.Clear();
            bw.Write("z");
            bw.Flush();
            Assert.Equal(new object[] { "z" }, new BytesObjectStreamReader(bw.Buffer, f).ReadToEnd());

            ISpaceBlock block = new BoundTag(new MemoryStream()).Allocate(256);
            SpaceBlockObjectStreamWriter sw = new SpaceBlockObjectStreamWriter(block, f);
            sw.Write(7L);
            sw.Write(new uint[] { 1, 4000000000 });
            sw.Close();
            sw.Dispose();
            // Length is the record count, 2.
            Assert.Equal(2, new SpaceBlockObjectStreamReader(block, f).Length);
            object[] back = new SpaceBlockObjectStreamReader(block, f).ReadToEnd();
            Assert.Equal(7L, back[0]);
            // 4000000000 is above int range, so this checks that uint elements survive the round
            // trip.
            Assert.Equal(new uint[] { 1, 4000000000 }, back[1]);
        }
    }
}
