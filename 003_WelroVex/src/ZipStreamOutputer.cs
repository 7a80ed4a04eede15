/*
 * Implements OutputBase by writing strings as text into one entry of a ZipArchive. Init checks the
 * archive, creates the named entry at once, and fixes the buffer size and encoding. The entry's
 * stream and a StreamWriter over it open only on the first use of Writer, by OutputString or
 * Flush. Close and Dispose dispose the writer, which flushes the text and closes the entry stream,
 * and then drop the entry reference; after that, Writer throws.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using ZwBase;
using ZwXMLWin;

namespace WelroVex
{
    /// <summary>
    /// 用Zip归档格式实现的Stream对象输出器
    /// </summary>
    public class ZipStreamOutputer : OutputBase, IDisposable
    {
        /// <summary>
        /// Bounds applied by the BufferSize setter; the result is also passed as the StreamWriter's
        /// bufferSize.
        /// </summary>
        private static readonly int m_iMinBufSize = 1024 * 64;//缓冲区大小最小值
        private static readonly int m_iMaxBufSize = 1024 * 1024;//缓冲区大小最大值
        private int m_iBufSize = m_iMinBufSize;//设置缓冲区大小   
        private ZipArchive m_compresser = null;//压缩处理器
        private ZipArchiveEntry m_entry = null;//压缩档案Entry
        private Stream stream = null;//流输出器
        /// <summary>
        /// Set to false by the first non-empty OutputString, so the entry check there runs only
        /// once.
        /// </summary>
        private bool m_bVeryBegining = true;//刚启动写

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="compresser">流压缩器</param>
        /// <param name="entry">entry名称，不应为空</param>>
        /// <param name="encoding">编码，若未null则不做编码方面的事。XMLStreamSerializer会处理编码问题，因为其会输出编码名称而避免将unicode字符转为“？”</param>>
        public ZipStreamOutputer(ZipArchive compresser, string entry, Encoding encoding)
        {
            // Passes 0 as the buffer size, which the BufferSize setter raises to the 64 KB
            // minimum.
            Init(compresser, entry, encoding, 0);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init(ZipArchive compresser, string entry, Encoding encoding, int bufSize)
        {
            //step1：设置压缩处理器
            if(compresser == null)
                throw new InvalidArgException(GetType().FullName, "ZipStreamOutputer", "null zip output stream object");
            // Stored before Entry is set because the Entry setter creates the entry in this
            // archive.
            m_compresser = compresser;

            //step2：Entry名
            Entry = entry;

            //step3：缓冲区大小
            BufferSize = bufSize;

            //step4：编码
            if(encoding != null)
                m_encoding = encoding;
        }

        /// <summary>
        /// 设置缓冲区大小
        /// </summary>
        public int BufferSize
        {
            get
            {
                return m_iBufSize;
            }
            protected set
            {
                // Values up to 64 KB become 64 KB and values above 1 MB become 1 MB. Others are
                // rounded down to a multiple of 64, so 100000 becomes 1562 * 64 = 99968.
                if(value <= m_iMinBufSize)
                    m_iBufSize = m_iMinBufSize;
                else if(value > m_iMaxBufSize)
                    m_iBufSize = m_iMaxBufSize;
                else
                    m_iBufSize = value / 64 * 64;//保证为64的整数倍                
            }
        }

        /// <summary>
        /// Entry
        /// </summary>
        public string Entry
        {
            get
            {
                //有可能没有指定Entry（如果不需要指定的话）
                return (m_entry == null) ? null : m_entry.FullName;

            }
            protected set
            {
                if(string.IsNullOrEmpty(value))
                    throw new System.InvalidOperationException("entry directory should never be null");

                // Each assignment adds a new entry to the archive; an entry created earlier stays
                // in the archive but is no longer referenced here.
                m_entry = m_compresser.CreateEntry(value, ZwMigratorApp.GetMigApp().GetCompressionLevel());
            }
        }

        /// <summary>
        /// 编码
        /// </summary>
        public override System.Text.Encoding Encoding
        {
            get
            {
                return m_encoding;
            }
            set
            {
                //编码不可为空
                if(value == null)
                    throw new System.InvalidOperationException("encoding can not be null");

                // Only a writer created after this point uses the new encoding; an existing
                // StreamWriter keeps the one it was built with.
                m_encoding = value;
            }
        }

        /// <summary>
        /// 执行输出的Writer
        /// </summary>
        private StreamWriter m_writer = null;//指定的writer
        /// <summary>
        /// UTF-16 is the default when the constructor gets a null encoding. Field initializers run
        /// before the constructor body, so Init can overwrite this value.
        /// </summary>
        private Encoding m_encoding = Encoding.Unicode;
        private StreamWriter Writer
        {
            get
            {
                //压缩处理器应已指定
                if(m_compresser == null)
                    throw new System.InvalidOperationException(@"you must specify a zip output stream before outputting");

                //entry应已指定
                if(m_entry == null)
                {
                    throw new System.InvalidOperationException(@"you must specify a zip output stream before outputting");
                }

                //如果未打开Entry
                if(m_writer == null)
                {
                    // The entry stream is opened once and kept until Dispose, and every later
                    // output goes through the same writer.
                    stream = m_entry.Open();
                    //新建Writer
                    m_writer = new System.IO.StreamWriter(stream, m_encoding, BufferSize);
                    return m_writer;
                }

                //使用已有writer
                return m_writer;
            }
        }

        /// <summary>
        /// 输出的字符串，若遇到参数为NULL或空串则不输出任何字符（连空格都不输出）
        /// </summary>
        public override void OutputString(string str)
        {
            // Null or empty input returns before the first-call check, so it neither opens the
            // entry nor clears m_bVeryBegining.
            if(string.IsNullOrEmpty(str))
                return;

            //第一次输出字符串时要求Entry不为空
            if(m_bVeryBegining)
            {
                m_bVeryBegining = false;

                //有可能没有指定Entry（如果不需要指定的话）
                if(m_entry == null)
                    throw new LogicalException(GetType().FullName, "OutputString", "you must specify the entry before outputting");
            }

            // Text may stay in the StreamWriter buffer until Flush or Dispose.
            Writer.Write(str);
        }

        /// <summary>
        /// 刷新，将数据写入底层的stream对象
        /// </summary>
        public override void Flush()
        {
            // Calling Flush before any output still opens the entry stream, because Writer creates
            // it on first access.
            Writer.Flush();
        }

        /// <summary>
        /// 关闭输出流
        /// </summary>
        public override void Close()
        {
            // Close is the same as Dispose, so nothing can be written afterwards.
            this.Dispose();
        }

        #region 实现IDisposable接口
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                //释放writer
                if(m_writer != null)
                {
                    // Disposing the StreamWriter flushes pending text and closes the entry stream,
                    // which completes the entry's data. The archive itself is not disposed here
                    // and stays with the caller.
                    m_writer.Dispose();
                    m_writer = null;
                }

                //释放对流的引用
                stream = null;              

                //释放对其包含的entry的引用
                m_entry = null;
            }
        }
        #endregion
    }
}
