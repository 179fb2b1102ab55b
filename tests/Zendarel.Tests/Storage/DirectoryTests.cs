/*
 * Tests the directory abstractions. A LogicDirectory keeps files and named subdirectories inside a
 * single stream and must reopen from it. Its streams' SetLength must grow and shrink correctly,
 * and a header of the wrong type must be refused. A PhysicalDirectory maps files and
 * subdirectories onto a real folder. Put, Get and ReadAll copy whole files through the IDirectory
 * interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;
using Zendarel.Helpers;
using Zendarel.IO;
using Zendarel.SpaceManagement;

namespace Zendarel.Tests.Storage
{
    public class DirectoryTests
    {
        static void Put(IDirectory dir, string name, byte[] data)
        {
            // The stream is disposed right after the write, so the file is complete before
            // anything reads it.
            using (Stream s = dir.New(name)) s.Write(data, 0, data.Length);
        }

        static byte[] Get(IDirectory dir, string name)
        {
            using (Stream s = dir.Open(name)) return ReadAll(s);
        }

        static byte[] ReadAll(Stream s)
        {
            // ReadAll reads from the current position to the end, not from 0. It loops because
            // Read may return fewer bytes than asked.
            byte[] data = new byte[s.Length - s.Position];
            int n = 0;
            while (n < data.Length) n += s.Read(data, n, data.Length - n);
            return data;
        }

        [Fact]
        public void LogicDirectoryKeepsFilesAndASubDirectoryInOneFile()
        {
            using (TempFolder tmp = new TempFolder())
            {
                // The 200000 bytes follow the pattern i × 7 modulo 256, so any misplaced chunk
                // would fail the comparison.
                byte[] big = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
                LogicDirectory dir = new LogicDirectory(new FileStream(tmp.File("one.dat"), FileMode.Create));
                Put(dir, "a.txt", Encoding.UTF8.GetBytes("alpha"));
                Put(dir, "big.bin", big);
                IDirectory sub = dir.NewDirectory("sub");
                Put(sub, "c.txt", Encoding.UTF8.GetBytes("gamma"));
                sub.Close();
                // The empty subdirectory "beta" still has to be listed after the reopen.
                dir.NewDirectory("beta").Close();
                dir.Close();

                dir = new LogicDirectory(new FileStream(tmp.File("one.dat"), FileMode.Open));
                // Only the top-level files are listed; "c.txt" belongs to "sub".
                Assert.Equal(new[] { "a.txt", "big.bin" }, dir.FileNames.OrderBy(n => n));
                Assert.Equal("alpha", Encoding.UTF8.GetString(Get(dir, "a.txt")));
                Assert.Equal(big, Get(dir, "big.bin"));
                Assert.Equal("gamma", Encoding.UTF8.GetString(Get(dir.OpenDirectory("sub"), "c.txt")));
                Assert.Equal(new[] { "beta", "sub" }, dir.DirectoryNames.OrderBy(n => n));
                // The argument is a regex, and "^b" matches "beta" but not "sub".
                Assert.Equal(new[] { "beta" }, dir.SearchDirectories("^b"));
                dir.OpenDirectory(dir.DirectoryNames.First()).Close();
                dir.Close();

                // A header that holds an object of any other type is refused.
                using (MemoryStream ms = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(ms, new List<string> { "a.txt" });
                    byte[] other = CompressionHelper.Compress(ms.ToArray());
                    // A compressed, serialized List<string> goes into a new block, and block 0 is
                    // set to that block's position. Reopening then reads the list as the directory
                    // header.
                    BoundTag tags = new BoundTag(new FileStream(tmp.File("one.dat"), FileMode.Open));
                    ISpaceBlock block = tags.Allocate(other.Length);
                    block.SetData(other);
                    tags.GetBlock(0).SetData(BitConverter.GetBytes(block.Position));
                    tags.Close();
                }
                using (FileStream fs = new FileStream(tmp.File("one.dat"), FileMode.Open))
                    Assert.Throws<SerializationException>(() => new LogicDirectory(fs));
            }
        }

        [Fact]
        public void LogicStreamSetLengthGrowsKeepingDataAndShrinksAcrossBlocks()
        {
            MemoryStream ms = new MemoryStream();
            LogicDirectory dir = new LogicDirectory(ms);
            Stream s = dir.New("f");
            s.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
            s.Position = 0;
            // The position was set back to 0, so ReadAll returns all 8 bytes; the 4 new ones are
            // zero.
            s.SetLength(8);
            Assert.Equal(8, s.Length);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0 }, ReadAll(s));

            // ReadAll left the position at 8, so 300000 zero bytes are written from there before
            // the file is cut to 10.
            s.Write(new byte[300000], 0, 300000);
            s.SetLength(10);
            s.Position = 10;
            // Reading at the new end gives 0 bytes, so nothing of the longer content can be read
            // past it.
            Assert.Equal(0, s.Read(new byte[16], 0, 16));
            s.Close();
            dir.Close();
            // The length of 10 is kept after Close and is read back from a copy of the stream's
            // bytes.
            Assert.Equal(10, new LogicDirectory(new MemoryStream(ms.ToArray())).Open("f").Length);
        }

        [Fact]
        public void PhysicalDirectoryPutsFilesAndSubFoldersInsideItsFolder()
        {
            using (TempFolder tmp = new TempFolder())
            {
                IDirectory dir = new PhysicalDirectory(tmp.Path);
                Put(dir, "a.txt", new byte[] { 1 });
                Put(dir.NewDirectory("sub"), "b.txt", new byte[] { 2, 3 });
                // The subdirectory is a real folder under the root, and its file lies inside it.
                Assert.True(File.Exists(Path.Combine(tmp.Path, "sub", "b.txt")));

                // A new instance over the same folder sees the files and subfolder written by the
                // first.
                dir = new PhysicalDirectory(tmp.Path);
                Assert.Equal(new[] { "a.txt" }, dir.FileNames);
                Assert.Equal(new[] { "sub" }, dir.DirectoryNames);
                Assert.Equal(new byte[] { 2, 3 }, Get(dir.OpenDirectory("sub"), "b.txt"));
            }
        }
    }
}
