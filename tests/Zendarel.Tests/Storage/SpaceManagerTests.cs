/*
 * Runs the same block tests against the three ISpaceManager implementations over a MemoryStream:
 * allocate, write, read at an offset, release, flush, then reopen from the same stream and expect
 * the used flags and contents to survive. Two more tests cover BitTag alone: a 9000-byte block
 * read at various offsets after reopening, and Clear leaving the bitmap pages reserved.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zendarel.SpaceManagement;

namespace Zendarel.Tests.Storage
{
    public class SpaceManagerTests
    {
        static ISpaceManager Open(string kind, Stream s)
        {
            // Any kind other than the two named ones opens a SimpleTag.
            switch (kind)
            {
                case "BoundTag": return new BoundTag(s);
                case "BitTag": return new BitTag(s);
                default: return new SimpleTag(s);
            }
        }

        [Theory]
        [InlineData("BoundTag")]
        [InlineData("BitTag")]
        [InlineData("SimpleTag")]
        public void BlocksAreWrittenReadAtAnOffsetReleasedAndReopened(string kind)
        {
            MemoryStream ms = new MemoryStream();
            ISpaceManager m = Open(kind, ms);
            ISpaceBlock first = m.Allocate(100);
            first.SetData(Encoding.ASCII.GetBytes("hello world"));
            ISpaceBlock second = m.Allocate(100);
            second.SetData(Encoding.ASCII.GetBytes("second"));
            Assert.Equal("world", Encoding.ASCII.GetString(first.GetData(6, 5)));
            // Reading from offset 6 with no length returns the rest of the 11 stored bytes, not
            // the rest of the 100 allocated.
            Assert.Equal("world", Encoding.ASCII.GetString(first.GetData(6)));
            m.Release(first);
            Assert.False(m.GetBlock(first.Position).Header.Used);
            m.Flush();

            m = Open(kind, ms);
            ISpaceBlock again = m.GetBlock(second.Position);
            Assert.True(again.Header.Used);
            Assert.Equal("second", Encoding.ASCII.GetString(again.GetData()));
        }

        [Fact]
        public void BitTagBlockSpansPagesAtAnyOffset()
        {
            MemoryStream ms = new MemoryStream();
            BitTag tag = new BitTag(ms);
            // Byte values cycle with period 251, which makes a read from a wrong offset unlikely
            // to match the expected bytes.
            byte[] data = Enumerable.Range(0, 9000).Select(i => (byte)(i % 251)).ToArray();
            ISpaceBlock block = tag.Allocate(data.Length);
            Assert.True(block.Position >= (long)BitTag.BitmapPageCount * BitTag.PageCapacity);
            block.SetData(data);
            tag.Flush();

            block = new BitTag(ms).GetBlock(block.Position);
            Assert.Equal(9000, block.Header.Size);
            Assert.Equal(data, block.GetData());
            foreach (int at in new[] { 0, 4, 4070, 4071, 8000 })
                Assert.Equal(data.Skip(at).Take(500), block.GetData(at, 500));
            // Only 10 bytes lie past offset 8990, so the 500-byte read is expected to stop at the
            // block's end.
            Assert.Equal(data.Skip(8990), block.GetData(8990, 500));

            block.SetData(new byte[104]);
            Assert.Equal(104, block.Header.Size);
        }

        [Fact]
        public void BitTagClearKeepsTheBitmapPages()
        {
            MemoryStream ms = new MemoryStream();
            BitTag tag = new BitTag(ms);
            tag.Allocate(10);
            tag.Clear();
            tag.Flush();
            ISpaceBlock block = new BitTag(ms).Allocate(10);
            // After Clear and reopening, the first allocation starts exactly at the end of the
            // bitmap pages.
            Assert.Equal((long)BitTag.BitmapPageCount * BitTag.PageCapacity, block.Position);
        }
    }
}
