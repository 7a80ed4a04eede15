/*
 * Extracts every file entry of a zip archive into a destination directory, copying each one
 * through a single reusable buffer. The two path properties validate their input when set. Setting
 * ZipFileName also drops any archive already opened, and the Decompresser property opens the file
 * lazily on first use, so the zip path must be set before Decompress runs. Decompress keeps going
 * past failing entries and reports through its return value whether all of them were written.
 * Dispose releases the open archive and clears both paths.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Permissions;

namespace WelroVex
{
    public class ZwFileDecompresser : IDisposable
    {
        /// <summary>
        /// Default and minimum copy buffer size: 0x10000, which is 65536 bytes.
        /// </summary>
        public static readonly int s_standardBufSize = 0x10000;
        private int m_bufSize = s_standardBufSize;
        private string m_destDir = null;
        private string m_zipFile = null;
        private ZipArchive m_decompresser = null;

        public ZwFileDecompresser(string zipFile, string destDir)
        {
            ZipFileName = zipFile;
            DestinationDirectory = destDir;
        }

        /// <summary>
        /// Never reports less than the standard size. Setting 4096 still yields 65536, while
        /// setting 131072 yields 131072.
        /// </summary>
        public int MemoryBufSize
        {
            get
            {
                return m_bufSize > s_standardBufSize ? m_bufSize : s_standardBufSize;
            }

            set
            {
                m_bufSize = value;
            }
        }

        public string DestinationDirectory
        {
            get
            {
                return this.m_destDir;
            }

            set
            {
                ZwWinBase.FileSystem.Path.ValidatePath(value);
                this.m_destDir = value;
                // Normalized to the platform separator (backslashes on Windows) with a trailing
                // separator, so on Windows "out/dir" becomes
                // "out\dir\" and entry names can be appended directly.
                m_destDir = m_destDir.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                if (!m_destDir.EndsWith("\\"))
                    m_destDir += "\\";
            }
        }

        public string ZipFileName
        {
            get
            {
                return this.m_zipFile;
            }

            set
            {
                ZwWinBase.FileSystem.Path.ValidatePath(value);
                // A path that does not exist is rejected before it is stored, so the stored name
                // pointed at an existing file when it was set.
                if (!File.Exists(value))
                    throw new InvalidOperationException(string.Format("file \"{0}\" does not exist", value));

                this.m_zipFile = value;
                // The open archive belongs to the previous file. It is disposed and cleared so
                // that the next Decompresser access reopens from the new name.
                if (m_decompresser != null)
                {
                    m_decompresser.Dispose();
                }
                m_decompresser = null;
            }
        }

        protected ZipArchive Decompresser
        {
            get
            {
                // Opened on first access and reused until the zip name changes or the object is
                // disposed. The ZipArchive wraps the FileStream opened here.
                if (m_decompresser == null)
                {
                    if (string.IsNullOrEmpty(ZipFileName))
                        throw new InvalidOperationException("you must specify the zip file path before decompressing");
                    FileStream zipRead = File.OpenRead(ZipFileName);

                    m_decompresser = new ZipArchive(zipRead, ZipArchiveMode.Read);
                }

                return m_decompresser;
            }
        }

        public bool Decompress()
        {
            // The destination is created before any entry is written. A failure here is outside
            // the per-entry try, so it propagates to the caller.
            ZwWinBase.FileSystem.Path.CreateDirectory(DestinationDirectory);
            byte[] buffer = new byte[this.MemoryBufSize];
            bool allExtracted = true;
            foreach(var en in Decompresser.Entries)
            {
                // A failing entry is skipped and the rest still extract, but Decompress then
                // returns false.
                try
                {
                    // Null entries, directory entries (names ending in "/") and entries without a
                    // file name are skipped and do not affect the result.
                    if (en == null || string.IsNullOrEmpty(en.FullName) || en.FullName.EndsWith("/")
                        || string.IsNullOrEmpty(en.Name))
                    {
                        continue;
                    }

                    // back slash detection
                    string entryName = null;
                    // Only the first colon is removed, so "C:/a.txt" becomes "C/a.txt" and lands
                    // under the destination rather than at a drive root.
                    int delimitor = en.FullName.IndexOf(':');
                    if (delimitor >= 0)
                        entryName = en.FullName.Remove(delimitor, 1);
                    else
                        entryName = en.FullName;
                    entryName = entryName.Replace('/', '\\');

                    // Leading and trailing backslashes are trimmed so the name appends under the
                    // destination. For example, "\cfg\a.ini" with destination "out\" gives
                    // "out\cfg\a.ini".
                    string fulldst = DestinationDirectory + entryName.Trim(new char[] { '\\' });
                    // Entries whose resolved full path falls outside the destination, for example
                    // through ".." segments, are skipped silently and do not make the result
                    // false.
                    if (!Path.GetFullPath(fulldst).StartsWith(Path.GetFullPath(DestinationDirectory), StringComparison.OrdinalIgnoreCase))
                        continue;
                    // create new folder 
                    string path = Path.GetDirectoryName(fulldst);
                    Directory.CreateDirectory(path);
                    string filePath = fulldst;

                    // copy
                    using (Stream zipStream = en.Open())
                    {
                        // File.Create overwrites an existing file of the same name.
                        using (FileStream fsWrite = File.Create(filePath))
                        {
                            int bytesRead;
                            while((bytesRead = zipStream.Read(buffer, 0, buffer.Length))>0)
                            {
                                fsWrite.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from one entry, such as a locked target file, only marks the
                    // result false.
                    allExtracted = false;
                }
            }

            return allExtracted;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing both paths means this instance cannot decompress again until ZipFileName and
        /// DestinationDirectory are set anew.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_decompresser != null)
                    m_decompresser.Dispose();
                m_decompresser = null;
                m_destDir = null;
                m_zipFile = null;
            }
        }
    }
}
