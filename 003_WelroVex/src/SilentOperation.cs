/*
 * Runs the two silent command-line jobs: applying a configuration package to this machine
 * (DistributeSilently) and packing this machine's configuration into a package (PackSilently).
 * Both check the two paths given to the constructor and do their work through a temp file. They
 * report results only through ZwMigratorApp.SilentFeedback, with sUnused as the first code and
 * sParamError, sException or sJobDone as the second. After a successful job, UpdateTimeStamp
 * writes a registry snapshot to the local evidence file, stamped with the same time as the
 * package. SilentReporter keeps no log and turns error-level faults into sException feedback plus
 * an Exit result.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ZwBase;
using ZwXML;
using ZwXMLWin;
using ZwWinBase;

namespace WelroVex
{
    /// <summary>
    /// Holds the package path and the evidence path, so one instance can run either job.
    /// </summary>
    public class SilentOperation
    {
        /// <summary>
        /// The package path has a different role in each job. DistributeSilently reads it and
        /// requires it to exist. PackSilently creates or overwrites it.
        /// </summary>
        private string m_sourcePath = string.Empty;
        /// <summary>
        /// UpdateTimeStamp overwrites this file. Both jobs create its parent directory when it is
        /// missing.
        /// </summary>
        private string m_localEvidenceXMLFilePath = string.Empty;

        public SilentOperation(string sourcePath, string localEvidenceXMLFilePath)
        {
            m_sourcePath = sourcePath;
            m_localEvidenceXMLFilePath = localEvidenceXMLFilePath;
        }

        /// <summary>
        /// 通过执行命令的方式 分发配置文件
        /// </summary>
        public void DistributeSilently()
        {
            try
            {
                // For distribution the package must already exist. An empty or missing path ends
                // with a parameter error before any temp file is made.
                if (string.IsNullOrEmpty(m_sourcePath) || !System.IO.File.Exists(m_sourcePath))
                {
                    ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sParamError);
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(m_localEvidenceXMLFilePath))
                    {
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sParamError);
                        return;
                    }

                    // Only the parent directory is ensured here. The file itself is created later
                    // by UpdateTimeStamp with FileMode.Create. A bare file name such as
                    // "evidence.xml" has an empty directory part, so no directory is created and
                    // the path resolves against the current directory.
                    if (System.IO.File.Exists(m_localEvidenceXMLFilePath) == false)
                    {
                        string dirName = Path.GetDirectoryName(m_localEvidenceXMLFilePath);
                        if (!string.IsNullOrEmpty(dirName) && (Directory.Exists(dirName) == false))
                        {
                            Directory.CreateDirectory(dirName);
                        }
                    }

                    // 先移除压缩包中的 TimeStamp
                    var distributeTempPath = Path.GetTempFileName();
                    // Path.GetTempFileName creates a zero-byte file, so in the normal case this
                    // existence check passes.
                    if (string.IsNullOrEmpty(distributeTempPath) || !System.IO.File.Exists(distributeTempPath))
                    {
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                        return;
                    }
                    DateTime? oriDateTime = null;
                    using (var fileStreamSrc = File.Open(m_sourcePath, FileMode.Open, FileAccess.Read))
                    {
                        // RemoveTimeStampAndWriteTo copies the package into the temp file without
                        // its timestamp and returns that timestamp. A null result counts as
                        // failure: the temp copy is deleted before sException is reported.
                        using (var fileStreamDist = File.Open(distributeTempPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                        {
                            oriDateTime = LORVATECTimeStampHelper.RemoveTimeStampAndWriteTo(fileStreamSrc, fileStreamDist);
                            if (oriDateTime == null || !oriDateTime.HasValue)
                            {
                                if (File.Exists(distributeTempPath))
                                {
                                    File.Delete(distributeTempPath);
                                }
                                ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                                return;
                            }
                        }
                    }
                    // This inner try catches failures from the factory, the distributor or
                    // UpdateTimeStamp and reports them here instead of in the outer catch.
                    try
                    {
                        // The distributor works on the stripped temp copy, never on m_sourcePath
                        // itself.
                        IZwAppConfigDistributor distributor = ZwMigratorApp.GetMigApp().Factory.CreateDistributor(distributeTempPath, ZwMigratorApp.GetMigApp().MigrateContext, new ProgressService(0, 100, 1, null, null));
                        if (distributor == null)
                        {
                            if (File.Exists(distributeTempPath))
                            {
                                File.Delete(distributeTempPath);
                            }
                            ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                            return;
                        }
                        distributor.UseMultithread = false;

                        // An exception from Distribute is reported and ends the job. The finally
                        // block deletes the temp copy on both success and failure, so it is
                        // already gone before the evidence file is written.
                        try
                        {
                            distributor.Distribute();
                        }
                        catch (Exception)
                        {
                            ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                            return;
                        }
                        finally
                        {
                            if (File.Exists(distributeTempPath))
                            {
                                File.Delete(distributeTempPath);
                            }
                        }
                        
                        // The evidence file takes the timestamp that was removed from the package,
                        // not the current time, so it matches the package that was applied.
                        // oriDateTime cannot be null here because the null case returned above.
                        this.UpdateTimeStamp((DateTime)oriDateTime);
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sJobDone);
                    }
                    catch (Exception)
                    {
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                return;
            }
        }
        /// <summary>
        /// 通过执行命令的方式 打包配置文件
        /// </summary>
        public void PackSilently()
        {
            try
            {
                // Only emptiness is checked, because m_sourcePath is the output of this job. Its
                // directory is created just before the package is written.
                if (string.IsNullOrEmpty(m_sourcePath))
                {
                    ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sParamError);
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(m_localEvidenceXMLFilePath))
                    {
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sParamError);
                        return;
                    }

                    if (System.IO.File.Exists(m_localEvidenceXMLFilePath) == false)
                    {
                        string dirName = Path.GetDirectoryName(m_localEvidenceXMLFilePath);
                        if (!string.IsNullOrEmpty(dirName) && (Directory.Exists(dirName) == false))
                        {
                            Directory.CreateDirectory(dirName);
                        }
                    }
                    var zipTempPath = Path.GetTempFileName();
                    if (string.IsNullOrEmpty(zipTempPath) || !System.IO.File.Exists(zipTempPath))
                    {
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                        return;
                    }

                    Int32 compressLevel = 9;
                    // The packer writes the raw archive to the temp file. The final, timestamped
                    // package is produced from that file below.
                    IZwAppConfigPacker packer = ZwMigratorApp.GetMigApp().Factory.CreatePacker(zipTempPath, ZwMigratorApp.GetMigApp().MigrateContext, compressLevel, new ProgressService(0, 100, 1, null, null));
                    if (packer == null)
                    {
                        if (File.Exists(zipTempPath))
                        {
                            File.Delete(zipTempPath);
                        }
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                        return;
                    }
                    packer.UseMultithread = false;

                    // Any result other than MigResult.Succeed is reported as sException.
                    var rlt = packer.Packup();
                    if (rlt == MigResult.Succeed)
                    {
                        // One UTC time stamps both the package and the evidence file, so the two
                        // match.
                        DateTime datetime = DateTime.UtcNow;
                        // 加入时间戳
                        using (var fileStreamSrc = File.Open(zipTempPath, FileMode.Open, FileAccess.Read))
                        {
                            if (!string.IsNullOrEmpty(Path.GetDirectoryName(m_sourcePath)) && !Directory.Exists(Path.GetDirectoryName((m_sourcePath))))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName((m_sourcePath)));
                            }
                            // FileMode.Create truncates an existing package, so packing again
                            // replaces the old package completely. AddTimeStampAndWriteTo copies
                            // the archive in with the timestamp, and a result with no value is
                            // reported as failure.
                            using (var fileStreamDist = File.Open(m_sourcePath, FileMode.Create, FileAccess.ReadWrite))
                            {
                                var time = LORVATECTimeStampHelper.AddTimeStampAndWriteTo(fileStreamSrc, datetime, fileStreamDist);
                                if (!time.HasValue)
                                {
                                    ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                                    return;
                                }
                            }
                        }
                        if (File.Exists(zipTempPath))
                        {
                            File.Delete(zipTempPath);
                        }
                        
                        // This runs after the temp archive has been removed and reads the registry
                        // again, so the evidence reflects the state that was just packed.
                        UpdateTimeStamp(datetime);
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sJobDone);
                    }
                    else
                    {
                        ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                    }
                }
            }
            catch (Exception)
            {
                ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                return;
            }
        }

        /// <summary>
        /// Takes a snapshot of the current profile registry key and writes it to the evidence file.
        /// The data moves from registry to Document, then to temp XML, then to a timestamped copy
        /// at m_localEvidenceXMLFilePath. Both jobs call it only after they succeed, and each call
        /// sits inside a try whose catch reports sException.
        /// </summary>
        protected void UpdateTimeStamp( DateTime datetime)
        {
            ZaldeLixMigrateContext ctx = ZwMigratorApp.GetMigApp().MigrateContext;
            // 更新电脑端登记信息
            var xmlTmpPath = System.IO.Path.GetTempFileName();
            if (string.IsNullOrEmpty(xmlTmpPath))
            {
                ZwMigratorApp.GetMigApp().SilentFeedback(SilentCallResult.sUnused, SilentCallResult.sException);
                return;
            }
            // 收集电脑端信息
            using (Document tmpDoc = new Document(new SystemRegistryValidatorFactory()))
            {
                // 读取并创建电脑的登记信息
                string keyPath = ctx.ZaldeLixProductProfileRegistryEntry(ctx.CurrentVersion, ctx.CurrentLanguage);
                // Opens the same profile registry entry, for the current version and language,
                // that ZwProfiles reads.
                RegistryKey profileKey = SystemRegistry.OpenRegistry(keyPath, true, false);
                using (SystemRegisterDeserializer desrt = new SystemRegisterDeserializer(profileKey))
                {
                    // The deserializer is disposed right after reading. The document stays in
                    // memory until it is serialized below.
                    tmpDoc.Deserialize(desrt);
                }

                using (XMLFileSerializer srlr = new XMLFileSerializer(xmlTmpPath))
                {
                    tmpDoc.Serialize(srlr);
                }
            }
            //  用新创建的 distributeTempPath 替换压缩包中的同名文件并加上时间戳： 
            using (var fileStreamSrc = File.Open(xmlTmpPath, FileMode.Open, FileAccess.Read))
            {
                // FileMode.Create replaces any earlier evidence file. Its content is whatever
                // AddTimeStampAndWriteTo produces from the XML and datetime, the same helper and
                // time used for the package.
                using (var fileStreamDist = File.Open(m_localEvidenceXMLFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    var time = LORVATECTimeStampHelper.AddTimeStampAndWriteTo(fileStreamSrc, datetime, fileStreamDist);
                    if (!time.HasValue)
                    {
                        // A result with no value becomes a plain exception, which the caller's
                        // catch turns into sException feedback.
                        throw new Exception();
                    }
                }
            }

            if (File.Exists(xmlTmpPath))
            {
                File.Delete(xmlTmpPath);
            }
        }
    }
    /// <summary>
    /// Reporter and exception sink for silent runs. Every Record, Flush and Reset method returns
    /// immediately, so nothing is logged and problems surface only through SilentFeedback.
    /// </summary>
    internal class SilentReporter : IZwMigrateReporter, IExceptionMedia
    {
        /// <summary>
        /// May be null, in which case Feedback does nothing.
        /// </summary>
        private ZwMigratorApp m_app = null;
        public bool IsOEM { get; set; } = false;     // 判断在静默压缩配置中是否要用到怎么判断是开始压缩还是结束压缩
        public SilentReporter(ZwMigratorApp app)
        {
            m_app = app;
        }
        public void Feedback(int wResult, int lResult)
        {
            if (m_app != null)
            {
                m_app.SilentFeedback(wResult, lResult);
            }
        }
        public void Flush(string logFileName)
        {
            return;
        }
        public void RecordOperation(string message, string name = "Operation")
        {
            return;
        }
        public void RecordRegOperation(string message)
        {
            return;
        }
        public void RecordFailOperation(string message)
        {
            return;
        }
        /// <summary>
        /// A null exception or a fault below Error level returns Normal so the operation continues.
        /// An Error-level fault sends sException and returns Exit.
        /// </summary>
        public ExceptionResult Noise(IException e)
        {
            if (e == null)
                return ExceptionResult.Normal;
            if (e.Level != FaultLevel.Error)    // 静默时失败直接退出
                return ExceptionResult.Normal;
            Feedback(SilentCallResult.sUnused, SilentCallResult.sException);
            return ExceptionResult.Exit;
        }

        public void RecordError(string message)
        {
            return;
        }

        public void RecordEvent(string message)
        {
            return;
        }

        public void RecordSilently(IException e)
        {
            return;
        }

        public void RecordWarning(string message)
        {
            return;
        }

        public void ResetRecord()
        {
            return;
        }

        /// <summary>
        /// Unlike Noise, this does not look at the exception: every system exception sends
        /// sException and ends the run.
        /// </summary>
        public ExceptionResult SystemNoise(Exception se)
        {
            Feedback(SilentCallResult.sUnused, SilentCallResult.sException);
            return ExceptionResult.Exit;
        }
    }
}
