/*
 * Copies the bytes of a stream into a new entry of a ZipArchive, reading through a buffer whose
 * size is kept between 64 KB and 1 MB. The base class reads from a Stream that the caller supplies
 * and keeps open. The derived class opens a named file itself, lends that stream to the base copy
 * and closes it afterwards. The buffer is created on the first read inside Compress and dropped
 * when the copy ends, and BufferSize can change only while no buffer exists. Each entry's
 * compression level comes from ZwMigratorApp.GetMigApp().GetCompressionLevel().
 */
using System.IO;
using System.IO.Compression;
using ZwBase;

namespace WelroVex
{
    /// <summary>
    /// 直接把二进制流压缩为zip归档文件
    /// </summary>
    public class DirectBinaryZipCompresser
    {
        /// <summary>
        /// Upper and lower bounds that the BufferSize setter clamps to: 1,048,576 and 65,536 bytes.
        /// </summary>
        public static readonly int sMaxBufSize = 1024 * 1024;
        public static readonly int sMinBufSize = 1024 * 64;
        private ZipArchive m_compresser = null;
        private string m_entryName = null;
        private Stream m_streamToCompress = null;
        /// <summary>
        /// Read buffer, null outside Compress; Buffer allocates it on demand and Compress clears it
        /// at the end, and while it is non-null the BufferSize setter throws.
        /// </summary>
        private byte[] m_buf = null;
        private int m_bufSize = sMinBufSize;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="compresser">包含压缩档案的ZipArchive对象</param>
        /// <param name="entryName">档案中的对象名</param>
        public DirectBinaryZipCompresser(ZipArchive compresser, string entryName)
        {
            m_compresser = compresser;
            // The name is stored without checks; Compress throws LogicalException if it is still
            // null or empty.
            EntryName = entryName;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="compresser">包含压缩档案的ZipArchive对象</param>
        /// <param name="entryName">档案中的对象名</param>
        /// <param name="dataToCompress">要被压缩数据的Stream流</param>
        /// <param name="bufSize">读取数据的缓冲区大小，大于64k且是必需64的倍数</param>
        public DirectBinaryZipCompresser(ZipArchive compresser, string entryName,
            Stream dataToCompress, int bufSize)
        {
            m_compresser = compresser;
            EntryName = entryName;
            m_streamToCompress = dataToCompress;
            // Routed through the BufferSize setter, so bufSize is clamped or rounded rather than
            // stored as given.
            BufferSize = bufSize;
        }

        public Stream StreamToCompress
        {
            get
            {
                return m_streamToCompress;
            }
            set
            {
                m_streamToCompress = value;
            }
        }

        public string EntryName
        {
            get
            {
                return m_entryName;
            }
            set
            {
                m_entryName = value;
            }
        }

        public int BufferSize
        {
            get
            {
                return m_bufSize;
            }

            set
            {
                if(m_buf != null)
                    throw new System.InvalidOperationException("you can not modify the buffer size after the compressing has begun");
                // Values below 64 KB become 64 KB and values above 1 MB become 1 MB. Other values
                // go up to the next multiple of 64 KB: 100000 gives (100000 + 65536) / 65536 = 2
                // blocks, so 131072. The comparison uses the raw value, so setting the current
                // size again changes nothing.
                if(m_bufSize != value)
                {
                    //长度应大于64且是64的倍数
                    if(value < sMinBufSize)
                        value = sMinBufSize;
                    else if(value > sMaxBufSize)
                        value = sMaxBufSize;
                    else
                        value = (value + sMinBufSize) / sMinBufSize * sMinBufSize;
                    m_bufSize = value;
                }
            }
        }

        protected byte[] Buffer
        {
            get
            {
                // Allocated with the BufferSize in force at first access, which is why the setter
                // refuses changes once the buffer exists.
                if(m_buf == null)
                    m_buf = new byte[BufferSize];

                return m_buf;
            }
        }

        /// <summary>
        /// 压缩流为档案一个Entry
        /// </summary>
        public virtual void Compress()
        {
            if(m_compresser == null)
                throw new LogicalException(GetType().FullName, "Compress", "zip output stream object must not be null before compressing");
            if(string.IsNullOrEmpty(EntryName))
                throw new LogicalException(GetType().FullName, "Compress", "you must specify a valid entry name before compressing");

            // The bytes come from StreamToCompress, which must be readable before compressing.
            ZipArchiveEntry tem = m_compresser.CreateEntry(EntryName, ZwMigratorApp.GetMigApp().GetCompressionLevel());

            // Disposing the entry stream at the end of the using block completes that entry's data
            // in the archive.
            using(Stream tem_1 = tem.Open())
            {
                // The source stream is not disposed here, so the caller keeps ownership of it and
                // of its position. Reading starts from wherever that position currently is.
                Stream tem_2 = StreamToCompress;
                {
                    int nLen = 0;
                    // Copies until Read returns 0 and writes only the nLen bytes actually read
                    // each time, so a short final chunk is not padded.
                    while((nLen = tem_2.Read(Buffer, 0, BufferSize)) > 0)
                    {
                        tem_1.Write(Buffer, 0, nLen);
                    }
                }
            }

            // Dropping the buffer lets BufferSize be set again before a later Compress.
            m_buf = null;
        }
    }

    /// <summary>
    /// Checks that FileName exists before compressing; the bytes themselves are read from
    /// FileName.
    /// </summary>
    public class DirectBinaryFileZipCompresser : DirectBinaryZipCompresser
    {
        /// <summary>
        /// Path of the file to read; it is set through FileName, which passes it to
        /// ValidateFilePath first.
        /// </summary>
        private string m_fileName = null;

        public DirectBinaryFileZipCompresser(ZipArchive compresser, string entryName)
            : base(compresser, entryName)
        {
        }

        /// <summary>
        /// Passes null as the base stream because Compress opens the file and supplies the stream
        /// itself.
        /// </summary>
        public DirectBinaryFileZipCompresser(ZipArchive compresser, string entryName, string fileName, int bufSize)
            :
            base(compresser, entryName, null, bufSize)
        {
            FileName = fileName;
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
            set
            {
                // The value is stored only if ValidateFilePath returns normally.
                ZwWinBase.FileSystem.Path.ValidateFilePath(value);
                m_fileName = value;
            }
        }

        public override void Compress()
        {
            // Existence is checked first, so a missing file raises FileNotExistsException naming
            // the path before any open is tried.
            if(!System.IO.File.Exists(FileName))
                throw new FileNotExistsException(GetType().FullName, "Compress", FileName);

            using(FileStream fileStream = System.IO.File.OpenRead(FileName))
            {
                // The file stream is lent to the base copy for the length of this one call.
                StreamToCompress = fileStream;
                try
                {
                    base.Compress();
                }
                finally
                {
                    // Cleared in finally so the stream, which the using block closes next, is not
                    // left reachable through StreamToCompress even if the copy throws.
                    StreamToCompress = null;
                }
            }
        }

    }

}
