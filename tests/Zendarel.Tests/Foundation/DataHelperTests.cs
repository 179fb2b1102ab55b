/*
 * Checks data helpers against fixed results: a GZip round trip, binary search over a sorted list
 * with duplicates, MD5 as Base64 text and CRC-32 over a slice of a buffer. It also packs a folder
 * tree to bytes and to a zip file and unpacks both, from an absolute and from a relative path.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using Zendarel.Helpers;
using Zendarel.Tests.Storage;

namespace Zendarel.Tests.Foundation
{
    public class DataHelperTests
    {
        [Fact]
        public void GZipBinarySearchMd5AndCrcGiveKnownValues()
        {
            byte[] data = Encoding.UTF8.GetBytes(new string('z', 5000));
            Assert.Equal(data, CompressionHelper.Decompress(CompressionHelper.Compress(data)));

            int[] list = { 1, 3, 3, 3, 5, 7 };
            // In {1,3,3,3,5,7} the value 5 is at 4, and the missing 4 gives the complement of its
            // insertion point, ~4 (-5), while GetItemIndex gives that insertion point directly.
            Assert.Equal(4, BinarySearchHelper.Search(list, 5));
            Assert.Equal(~4, BinarySearchHelper.Search(list, 4));
            Assert.Equal(4, BinarySearchHelper.GetItemIndex(list, 4));
            // The range for 3 is its first and last index, 1 and 3; for the missing 4 it is start
            // 4 past end 3, an empty range.
            Assert.Equal(new[] { 1, 3 }, BinarySearchHelper.GetItemIndexRange(list, 3));
            Assert.Equal(new[] { 4, 3 }, BinarySearchHelper.GetItemIndexRange(list, 4));

            // The expected value is a 16-byte digest in Base64, hence 24 characters ending in
            // "==".
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", "abc".GetMd5String());
            // Offset 2 and count 9 skip the "xx" prefix and "yy" suffix, so the result must equal
            // the standard CRC-32 check value for "123456789".
            Assert.Equal(0xCBF43926L, CrcHelper.Crc32(Encoding.ASCII.GetBytes("xx123456789yy"), 2, 9));
        }

        [Fact]
        public void FolderZipsToBytesAndBackFromAbsoluteAndRelativePaths()
        {
            string name = "zip-" + Guid.NewGuid().ToString("N");
            // GetFullPath resolves the name against the current directory, so the loop below
            // reaches the same folder once by absolute and once by relative path.
            string source = Path.GetFullPath(name);
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "hello");
            // The empty folder checks that directories with no files survive both packing ways.
            Directory.CreateDirectory(Path.Combine(source, "empty"));
            try
            {
                using (TempFolder targets = new TempFolder())
                    foreach (string path in new[] { source, name })
                    {
                        // Each pass gets its own target name so the two passes do not overwrite
                        // each other.
                        string target = targets.File(Guid.NewGuid().ToString("N"));
                        DirectoryHelper.ByteToDirectory(DirectoryHelper.DirectoryToByte(path), target);
                        Assert.Equal("hello", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
                        Assert.True(Directory.Exists(Path.Combine(target, "empty")));
                        DirectoryHelper.CompressDirectory(target + ".zip", path);
                        DirectoryHelper.UnCompressDirectory(target + ".zip", target + "z");
                        Assert.True(Directory.Exists(Path.Combine(target + "z", "empty")));
                    }
            }
            finally
            {
                Directory.Delete(source, true);
            }
        }
    }
}
