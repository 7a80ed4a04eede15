/*
 * Static helpers for zip archives through SharpZipLib and for DES string encryption. UnZipFile
 * streams each entry of an archive into a destination folder and skips any entry that would
 * resolve outside that folder. ZipDirectory walks a folder recursively through CreateZipFiles,
 * stores the files under paths relative to that folder, and deletes the partly written archive
 * when the optional cancel callback returns true. CompressString and DeCompressToString only
 * forward to DesEncrypt and DesDecrypt, which turn a string into Base64 of its DES ciphertext and
 * back, using the first eight key characters and one IV shared by both methods.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Welnolia.Tormetro.Core.Common.Utility
{
    /// <summary>
    /// 压缩类
    /// <para><用于Zip压缩解压></para>
    /// </summary>
    public class ZipHelper
    {
        /// <summary>
        /// 解压缩
        /// </summary>
        /// <param name="sourceFileName">待解压文件名称</param>
        /// <param name="destPath">解压路径</param>
        public static void UnZipFile(string sourceFileName, string destPath)
        {
            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }

            var destFullPath = Path.GetFullPath(destPath);

            // The trailing separator makes the prefix test below exact: for destination C:\out, a
            // resolved C:\out2\a.txt does not start with C:\out\ and is skipped.
            if (!destFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destFullPath += Path.DirectorySeparatorChar;
            }

            using (var s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(sourceFileName)))
            {
                ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;

                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // GetFullPath collapses any .. segments in the entry name; for example,
                    // ..\x.txt under C:\out\ becomes C:\x.txt, which fails the prefix check.
                    var fullName = Path.GetFullPath(Path.Combine(destFullPath, theEntry.Name));

                    if (!fullName.StartsWith(destFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Directory entries only create their folder, so empty folders stored in the
                    // archive are recreated.
                    if (theEntry.IsDirectory)
                    {
                        if (!Directory.Exists(fullName))
                        {
                            Directory.CreateDirectory(fullName);
                        }

                        continue;
                    }

                    // Entries that are neither directories nor files are skipped without writing
                    // anything.
                    if (!theEntry.IsFile)
                    {
                        continue;
                    }

                    var theFileInfo = new FileInfo(fullName);
                    // A file's folder may not have been created by an earlier directory entry, so
                    // its parent is created here for each file.
                    var newDirectoryName = theFileInfo.Directory.FullName;

                    if (!Directory.Exists(newDirectoryName))
                    {
                        Directory.CreateDirectory(newDirectoryName);
                    }

                    var fileSize = 2048;
                    byte[] data = new byte[2048];

                    using (var streamWriter = File.Create(fullName))
                    {
                        while (true)
                        {
                            // Read returns data of the current entry only and 0 at its end, so the
                            // loop copies one entry in chunks of up to 2048 bytes.
                            fileSize = s.Read(data, 0, data.Length);

                            if (fileSize <= 0)
                            {
                                break;
                            }

                            streamWriter.Write(data, 0, fileSize);
                        }
                    }

                    var i = new FileInfo(fullName);

                    // This is set after the using block has closed the file, so the later writes
                    // do not replace the copied time.
                    i.LastWriteTimeUtc = theEntry.DateTime.ToUniversalTime();

                    // Only a positive attribute value from the archive is applied, and it is cast
                    // directly to FileAttributes; a value of 0 leaves the file's default
                    // attributes.
                    if (theEntry.ExternalFileAttributes > 0)
                    {
                        i.Attributes = (FileAttributes)theEntry.ExternalFileAttributes;
                    }
                }
            }
        }

        /// <summary>
        /// 压缩文件夹
        /// </summary>
        /// <param name="destFileName">压缩包文件名(带全路径)</param>
        /// <param name="sourcePath">待压缩文件夹</param>
        public static void ZipDirectory(string destFileName, string sourcePath)
        {
            ZipDirectory(destFileName, sourcePath, null);
        }

        /// <summary>
        /// 压缩文件夹
        /// </summary>
        /// <param name="destFileName">压缩包文件名(带全路径)</param>
        /// <param name="sourcePath">待压缩文件夹</param>
        /// <param name="cancel">中断事件</param>
        public static void ZipDirectory(string destFileName, string sourcePath, System.Func<bool> cancel)
        {
            bool isCanceled = false;
            var sourceFullPath = Path.GetFullPath(sourcePath);

            using (var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(destFileName)))
            {
                // SharpZipLib levels run from 0 (store only) to 9 (smallest output).
                zipStream.SetLevel(6);    // 压缩级别
                // The base path always ends in exactly one separator; for example, C:\data and
                // C:\data\ both become C:\data\. CreateZipFiles uses it to cut the entry names.
                isCanceled = CreateZipFiles(sourceFullPath, zipStream, sourceFullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, cancel);
                // Finish runs even after a cancel, so the stream completes and closes before the
                // file is deleted below.
                zipStream.Finish();
                zipStream.Close();
            }

            // A canceled run leaves a partial archive, which is removed here; if the delete fails,
            // the exception is swallowed and the file stays.
            if (isCanceled)
            {
                try
                {
                    if (File.Exists(destFileName))
                    {
                        File.Delete(destFileName);
                    }
                }
                catch
                {
                    //暂时不处理异常
                }
            }
        }

        /// <summary>
        /// 对文件夹进行压缩
        /// </summary>
        /// <param name="sourcePath">待压缩的文件夹所在路径</param>
        /// <param name="zipStream">压缩输出流</param>
        /// <param name="basePath">基本路径</param>
        /// <param name="cancel">中断事件</param>
        private static bool CreateZipFiles(string sourcePath, ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream, string basePath, System.Func<bool> cancel)
        {
            bool isCanceled = false;

            // Cancel is polled before each file or folder of this level, so a run stops at an
            // entry boundary, never in the middle of a file.
            foreach (string path in Directory.GetFileSystemEntries(sourcePath))
            {
                if (cancel != null)
                {
                    isCanceled = cancel();
                }

                if (isCanceled)
                {
                    return isCanceled;
                }

                // Folders get no entry of their own and only the files inside them are added, so
                // an empty folder leaves nothing in the archive.
                if (Directory.Exists(path))
                {
                    // A true result from the subfolder ends this level too, so a cancel unwinds
                    // the whole recursion.
                    isCanceled = CreateZipFiles(path, zipStream, basePath, cancel);

                    if (isCanceled)
                    {
                        return isCanceled;
                    }
                }
                else
                {
                    byte[] bytes = null;
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;

                    using (FileStream fileStream = File.OpenRead(path))
                    {
                        // The whole file is loaded into memory before its entry is written.
                        bytes = new byte[fileStream.Length];
                        fileStream.Read(bytes, 0, bytes.Length);
                        // This cuts off everything up to the base path's final separator: with
                        // basePath C:\data\ (last separator at index 7), C:\data\sub\a.txt becomes
                        // the entry name sub\a.txt.
                        entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(path.Substring(basePath.LastIndexOf(Path.DirectorySeparatorChar) + 1));
                        // The entry's time is the file's creation time, not its last write time.
                        entry.DateTime = new FileInfo(path).CreationTime;
                        entry.Size = fileStream.Length;
                        fileStream.Close();
                    }

                    zipStream.PutNextEntry(entry);
                    zipStream.Write(bytes, 0, bytes.Length);
                }
            }

            return isCanceled;
        }

        /// <summary>
        /// 将strText进行des解密
        /// </summary>
        /// <param name="strText">被解密文本</param>
        /// <param name="password">密钥</param>
        /// <returns></returns>
        public static string DeCompressToString(string strText, string password)
        {
            // The result is null when decryption fails, because DesDecrypt catches every
            // exception.
            return DesDecrypt(strText, password);
        }

        /// <summary>
        /// 将strToCompress进行des加密
        /// </summary>
        /// <param name="strToCompress">被加密文本</param>
        /// <param name="password">密钥</param>
        /// <returns></returns>
        public static string CompressString(string strToCompress, string password)
        {
            // The result is an empty string when encryption fails, because DesEncrypt catches
            // every exception.
            string responseTypeString = DesEncrypt(strToCompress, password);
            return responseTypeString;
        }

        /// <summary>
        /// DES 加密算法
        /// </summary>
        public static string DesEncrypt(string strText, string strEncrKey)
        {
            try
            {
                byte[] byKey = null;
                byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                // Only the first eight characters of the key are used, encoded as UTF-8, so keys
                // that share those characters give the same output. A key shorter than eight
                // characters makes Substring throw, which ends in the empty result.
                byKey = System.Text.Encoding.UTF8.GetBytes(strEncrKey.Substring(0, 8));

                System.Security.Cryptography.DESCryptoServiceProvider des = new
                    System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                // The ciphertext collects in ms, and FlushFinalBlock below pads and writes the
                // last block, without which ms would be missing it.
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey, IV),
                    CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();

                // Base64 turns the binary ciphertext into text that DesDecrypt can read back.
                return Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                // Any failure, including a null text or key, yields an empty string instead of an
                // exception.
                return "";
            }
        }

        /// <summary>
        /// DES 解密算法
        /// </summary>
        public static string DesDecrypt(string strText, string sDecrKey)
        {
            try
            {
                byte[] byKey = null;
                byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                byte[] inputByteArray = new byte[strText.Length];
                // Decryption only restores the text with the same eight key characters and the
                // same IV that DesEncrypt used.
                byKey = System.Text.Encoding.UTF8.GetBytes(sDecrKey.Substring(0, 8));

                System.Security.Cryptography.DESCryptoServiceProvider des = new
                    System.Security.Cryptography.DESCryptoServiceProvider();
                // Input that is not valid Base64 throws here and ends in the null result.
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey, IV),
                    CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();

                Encoding encoding = new System.Text.UTF8Encoding();

                // The plaintext bytes are read back as UTF-8, matching the encoding DesEncrypt
                // used on the input.
                return encoding.GetString(ms.ToArray());
            }
            catch
            {
                // Failures give null here but an empty string in DesEncrypt, so callers of the two
                // methods must check for different values.
                return null;
            }
        }
    }
}
