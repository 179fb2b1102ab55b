/*
 * Packs and unpacks whole directories as zip archives with SharpZipLib's FastZip, recursing into
 * subfolders and keeping empty ones. DirectoryToByte and ByteToDirectory move a directory through
 * a byte array by way of a temporary zip file: they write or read it with WriteFile and ReadFile,
 * then delete it. Copy mirrors a directory tree file by file.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// 压缩目录
        /// </summary>
        public static void CompressDirectory(string zipFileName, string sourceDirectory)
        {
            try
            {
                FastZip FZ = new FastZip();

                FZ.CreateEmptyDirectories = true;

                // The true argument recurses into subdirectories, and the empty filter puts no
                // file filter in the call.
                FZ.CreateZip(zipFileName, sourceDirectory, true, "");
                FZ = null;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 解压文件夹
        /// </summary>
        public static void UnCompressDirectory(string zipFileName, string targetDirectory)
        {
            FastZip FZ = new FastZip();

            FZ.ExtractZip(zipFileName, targetDirectory, "");
            FZ = null;
        }

        /// <summary>
        /// 读取文件流
        /// </summary>
        public static byte[] ReadFile(string fileName)
        {
            // Returns an empty array when opening or reading fails, so callers cannot tell a
            // failure from an empty file.
            FileStream pFileStream = null;
            byte[] pReadByte = new byte[0];
            try
            {
                pFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(pFileStream);
                r.BaseStream.Seek(0, SeekOrigin.Begin);
                pReadByte = r.ReadBytes((int)r.BaseStream.Length);
                return pReadByte;
            }
            catch
            {
                return pReadByte;
            }
            finally
            {
                if (pFileStream != null)
                    pFileStream.Close();
            }
        }

        /// <summary>
        /// 写入文件
        /// </summary>
        public static bool WriteFile(byte[] pReadByte, string fileName)
        {
            // Returns false on any exception, including a null pReadByte. OpenOrCreate does not
            // truncate, so when an existing file is longer than the data, its bytes past
            // pReadByte.Length keep their old content.
            FileStream pFileStream = null;
            try
            {
                pFileStream = new FileStream(fileName, FileMode.OpenOrCreate);
                pFileStream.Write(pReadByte, 0, pReadByte.Length);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (pFileStream != null)
                    pFileStream.Close();
            }

            return true;
        }

        /// <summary>
        /// 目录转换为byte[]
        /// </summary>
        public static byte[] DirectoryToByte(string path)
        {
            // Zips the directory to a temporary file, reads it back into memory, then deletes it.
            // If path has no parent, info.Parent is null and the resulting exception is rethrown.
            try
            {
                FastZip FZ = new FastZip();

                FZ.CreateEmptyDirectories = true;
                DirectoryInfo info = new DirectoryInfo(path);
                // Deletes every occurrence of the parent folder's name from path and appends a
                // marker. Path.Combine returns the second part unchanged when that part is rooted.
                string tempFileName = path.Replace(info.Parent.Name.ToString(), "");
                tempFileName += ("+*" + "Temp" + "*+");
                string fileName = Path.Combine(info.Parent.Name, tempFileName);

                FZ.CreateZip(fileName, path, true, "");
                FZ = null;

                // ReadFile swallows errors, so a failed read comes back as an empty array, and the
                // temporary file is still deleted.
                byte[] data = ReadFile(fileName);

                System.IO.File.Delete(fileName);

                return data;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// byte[]转换为目录
        /// </summary>
        public static void ByteToDirectory(byte[] data, string path)
        {
            // The temporary zip sits beside the target, named as path plus a marker. The bool
            // returned by WriteFile is ignored, so extraction runs even when the write failed.
            string fileName = path + ("+*" + "Temp" + "*+");
            WriteFile(data, fileName);

            FastZip FZ = new FastZip();
            FZ.ExtractZip(fileName, path, "");
            FZ = null;

            System.IO.File.Delete(fileName);
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        public static void Copy(string sourceDir, string destDir)
        {
            Copy(sourceDir, destDir, true);
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="includeSubDir">是否包含文件夹的子文件夹</param>
        public static void Copy(string sourceDir, string destDir, bool includeSubDir)
        {
            // Files already in destDir with the same name are overwritten, and files that exist
            // only there are kept.
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            //复制文件
            string[] files = Directory.GetFiles(sourceDir);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destDir, name);
                File.Copy(file, dest, true);
            }

            //复制子文件夹
            if (includeSubDir)
            {
                string[] dirs = Directory.GetDirectories(sourceDir);
                foreach (string dir in dirs)
                {
                    string name = Path.GetFileName(dir);
                    string dest = Path.Combine(destDir, name);
                    Copy(dir, dest, includeSubDir);
                }
            }
        }
    }
}
