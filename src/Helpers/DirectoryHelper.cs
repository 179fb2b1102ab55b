/*
 * Packs a folder into a zip archive and unpacks one, either on disk or as a byte array, using
 * SharpZipLib's FastZip; it also reads and writes whole files and copies folder trees. The
 * byte-array methods build on the disk methods: DirectoryToByte zips into a temporary file and
 * reads it back with ReadFile, and ByteToDirectory writes the bytes with WriteFile and extracts
 * them. ReadFile and WriteFile report failure through their return value instead of throwing.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

using Zendarel.Exceptions;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 有关文件夹处理的相关操作封装。
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>
        /// 压缩文件夹。
        /// </summary>
        /// <param name="zipFileName">压缩后的文件名。</param>
        /// <param name="sourceDirectory">被压缩的文件夹。</param>
        public static void CompressDirectory( string zipFileName, string sourceDirectory )
        {
            try
            {
                FastZip fz = new FastZip();
                // Keeps empty subfolders as entries in the archive, so the folder tree survives
                // unchanged after extraction.
                fz.CreateEmptyDirectories = true;
                // The third argument asks for recursion, so every subfolder of sourceDirectory
                // goes into the archive as well.
                fz.CreateZip( zipFileName, sourceDirectory, true, "" );
                fz= null;
            }
            catch
            {
                throw ;
            }
        }

        /// <summary>
		/// 解压缩Zip文件。
		/// </summary>
		/// <param name="zipFileName">压缩文件名。</param>
		/// <param name="targetDirectory">解压缩后存放的路径。</param>
        public static void UnCompressDirectory( string zipFileName, string targetDirectory )
        {
            FastZip fz = new FastZip();
            // Recreates empty folders stored in the archive, which CompressDirectory and
            // DirectoryToByte put there.
            fz.CreateEmptyDirectories = true;
            fz.ExtractZip( zipFileName, targetDirectory, "" );
            fz = null;
        }

        #region 不压缩的处理

        /// <summary>
        /// 读取文件。
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static byte[] ReadFile( string fileName )
        {
            FileStream pFileStream = null;
            // Returned as-is when opening or reading fails, so callers get a zero-length array in
            // place of an exception.
            byte[] pReadByte = new byte[0];
            try
            {
                pFileStream = new FileStream( fileName, FileMode.Open, FileAccess.Read );
                BinaryReader r = new BinaryReader( pFileStream );
                r.BaseStream.Seek( 0, SeekOrigin.Begin );		//将文件指针设置到文件开
                // The length is cast to int, so only files that fit an int length can be read this
                // way.
                pReadByte = r.ReadBytes( ( int )r.BaseStream.Length );
                return pReadByte;
            }
            catch
            {
                // Any failure, such as a missing file or a denied read, ends up here; the caller
                // cannot tell it from an empty file.
                return pReadByte;
            }
            finally
            {
                if( pFileStream != null )
                    pFileStream.Close();
            }
        }

        /// <summary>
        /// 写入文件。
        /// </summary>
        /// <param name="pReadByte"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool WriteFile( byte[] pReadByte, string fileName )
        {
            FileStream pFileStream = null;

            try
            {
                // FileMode.Create overwrites an existing file, so old content is replaced and not
                // appended to.
                pFileStream = new FileStream( fileName, FileMode.Create );
                // A null array throws here and is caught below; by then the file has already been
                // created or truncated to zero bytes.
                pFileStream.Write( pReadByte, 0, pReadByte.Length );
            }
            catch
            {
                return false;
            }
            finally
            {
                if( pFileStream != null )
                    pFileStream.Close();
            }

            return true;
        }
        #endregion

        #region 对象压缩与解压：

        /// <summary>
        /// 将文件夹压缩为二进制数据。
        /// </summary>
        /// <param name="path">需压缩的文件夹。</param>
        /// <returns>压缩后的二进制字节。</returns>
        public static byte[] DirectoryToByte( string path )
        {
            // The archive is built in a temporary file, read back whole and then deleted.
            try
            {
                FastZip fz = new FastZip();
                fz.CreateEmptyDirectories = true;

                // GetTempFileName creates an empty file with a unique name, and CreateZip then
                // writes the archive into that file.
                string i = System.IO.Path.GetTempFileName();
                fz.CreateZip( i, path, true, "" );

                fz = null;
                // ReadFile does not throw; if the read fails, the method returns an empty array.
                byte[] data = ReadFile( i );
                File.Delete( i );
                return data;
            }
            catch
            {
                throw ;
            }
        }

        /// <summary>
        /// 将二进制数据转为文件夹。
        /// </summary>
        /// <param name="data">压缩数据。</param>
        /// <param name="path">解压目标目录。</param>
        public static void ByteToDirectory( byte[] data, string path )
        {
            // The archive is written next to the target folder, for example "out/idx" gives
            // "out/idx.gzip"; the data must be a zip archive, such as one produced by
            // DirectoryToByte.
            string filename = path + ".gzip";

            DirectoryHelper.WriteFile( data, filename );

            FastZip fz = new FastZip();
            fz.CreateEmptyDirectories = true;
            FileInfo info = new FileInfo( path );
            // Extracts into path itself and creates the folder if needed.
            fz.ExtractZip( filename, path, "" );

            fz = null;
            File.Delete( filename );
        }
        #endregion

        #region 文件夹拷贝

        /// <summary>
        /// 将文件夹内容拷贝到另外一个文件夹。
        /// </summary>
        /// <param name="sourceDir">源文件夹。</param>
        /// <param name="destDir">目标文件夹。</param>
        public static void Copy( string sourceDir, string destDir )
        {
            // By default the whole tree is copied, subfolders included.
            Copy( sourceDir, destDir, true );
        }

        /// <summary>
        /// 将文件夹内容拷贝到另外一个文件夹。
        /// </summary>
        /// <param name="sourceDir">源文件夹。</param>
        /// <param name="destDir">目标文件夹。</param>
        /// <param name="includeSubDir">是否拷贝子文件夹。</param>
        public static void Copy( string sourceDir, string destDir, bool includeSubDir )
        {
            // Creating the target first lets each recursive call build its own level of the tree.
            if( !Directory.Exists( destDir ) )
                Directory.CreateDirectory( destDir );

            string[] files = Directory.GetFiles( sourceDir );

            foreach( string file in files )
            {
                string fileName = Path.GetFileName( file );
                string desFile = Path.Combine( destDir, fileName );
                // The third argument is true, so files that already exist in destDir are
                // overwritten.
                File.Copy( file, desFile, true );
            }

            if( includeSubDir )
            {
                string[] dirs = Directory.GetDirectories( sourceDir );

                foreach( string dir in dirs )
                {
                    // GetFileName on a folder path returns its last segment, so "a/b" copied into
                    // "c" becomes "c/b".
                    string fileName = Path.GetFileName( dir );
                    string desDir = Path.Combine( destDir, fileName );
                    Copy( dir, desDir, includeSubDir );
                }


            }
        }

        #endregion
    }
}
