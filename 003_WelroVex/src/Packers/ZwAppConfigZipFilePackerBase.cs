/*
 * Zip-format packer whose output is a ZipArchive opened in Create mode over the base MediaStream,
 * with the stream set from the constructor's file name. EndPacking disposes the archive, which
 * completes the zip, then disposes the packer.
 */
using ZwBase;
using System.IO.Compression;
using ZwWinBase.FileSystem;
using System;

namespace WelroVex.Packers
{
    /// <summary>
    /// Zip文件打包器
    /// </summary>
    public abstract class ZwAppConfigZipFilePackerBase : ZwAppConfigPackerBase
    {
        public ZwAppConfigZipFilePackerBase(ZaldeLixMigrateContext ctx, string zipFileName, ProgressService prService)
            : base(ctx, prService)
        {
            this.ZipFileName = zipFileName;
        }

        /// <summary>
        /// Compression level is fixed at 0, and assignments are ignored.
        /// </summary>
        public override int CompressLevel
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        private ZipArchive m_zipStream = null;

        public ZipArchive ZipStream
        {
            get
            {
                // Built on demand if the file-name setter has not already created it. Throws when
                // no output stream exists yet.
                if (m_zipStream == null)
                {
                    if (this.MediaStream == null)
                        throw new InvalidOperationException("no output stream was specified");
                    m_zipStream = new ZipArchive(this.MediaStream, ZipArchiveMode.Create);
                }
                return m_zipStream;
            }
        }

        public string ZipFileName
        {
            set
            {
                // The path is validated and made absolute if relative. The new file becomes
                // MediaStream, which closes any previous stream, and a fresh archive replaces the
                // old one.
                Path.ValidateFilePath(value);
                var fp = value;
                if (Path.IsRelativePath(fp))
                    fp = Path.GetAbsolutePath(fp);
                this.MediaStream = File.CreateFile((fp));
                if (m_zipStream != null)
                {
                    m_zipStream.Dispose();
                }

                m_zipStream = new ZipArchive(this.MediaStream, ZipArchiveMode.Create);
            }
        }

        protected override void BeginPacking()
        {
        }

        protected override void EndPacking()
        {
            this.ZipStream.Dispose();
            Dispose();
        }
    }
}
