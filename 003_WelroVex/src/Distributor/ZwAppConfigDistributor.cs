/*
 * Restores a migration package into the current install. Distribute either runs SubDistribute on
 * the calling thread or starts it on a ZwThreadWorker with a ThreadParam, and answers Busy while
 * an earlier worker of the same instance is still working. SubDistribute calls BeginConfig, then
 * walks every child element of DirectoryInfo's root. It classifies each element first as a
 * FileExtensionType and, if that yields Unkown, as a FileType, and dispatches it to the abstract
 * Config hooks that subclasses implement. It then runs EndConfig, the custom-file and registry
 * fixes, the finished callback and Dispose. Hook failures go through HandleSysException, which
 * logs and then either continues or throws ZwMigrateAbortDistributingException. The zip subclass
 * adds a decompresser that extracts a package file into TempPath and is released together with
 * DirectoryInfo.
 */
namespace WelroVex.Distributor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZwBase;
    using ZwWinBase;
    using WelroVex.Domian;

    /// <summary>
    /// 还原器基类
    /// </summary>
    public abstract class ZwAppConfigDistributorBase
        : IZwAppConfigDistributor, IDisposable
    {
        #region Infrastructure

        /// <summary>
        /// 线程类Distribute()的依附对象
        /// </summary>
        public class ThreadParam
        {
            /// <summary>
            /// Starts as Unkown; ThreadingDelegate overwrites it with SubDistribute's result, or
            /// with Error when SubDistribute throws.
            /// </summary>
            public MigResult migResult = MigResult.Unkown;
            public ZwAppConfigDistributorBase distributor = null;
            /// <summary>
            /// Becomes "Finished" on success, or the exception's description or message on failure;
            /// the failure text is also what ProcedureFinishedCallback receives.
            /// </summary>
            public string migMessage = null;
            public ThreadParam(ZwAppConfigDistributorBase distr)
            {
                distributor = distr;
            }
        }

        #endregion

        #region Properties

        public abstract ZaldeLixVer Version
        {
            get;
        }

        /// <summary>
        /// Passed, together with the context's CurrentVersion, to the file-path lookup at the start
        /// of SubDistribute.
        /// </summary>
        public abstract ZaldeLixVer FromVersion
        {
            get;
            set;
        }

        #endregion

        #region Fields

        /// <summary>
        /// 1024 * 64 = 65536 bytes.
        /// </summary>
        public static readonly int sBufferSize = 1024 * 64;

        /// <summary>
        /// Defaults to true, so Distribute starts a worker thread unless UseMultithread is set to
        /// false first.
        /// </summary>
        private bool m_bUseMT = true;
        /// <summary>
        /// Assigned once by the constructor and read through MigrateContext for language, registry
        /// entries and the log medium.
        /// </summary>
        private ZaldeLixMigrateContext m_migCtx = null;
        /// <summary>
        /// Holds the last started worker; IsThreadWorking checks it so that an overlapping
        /// Distribute gets Busy instead of a second run.
        /// </summary>
        private ZwThreadWorker m_workThread = null;
        /// <summary>
        /// Must be set before SubDistribute runs, because SubDistribute reads its Root directly;
        /// Dispose releases it and sets it to null.
        /// </summary>
        protected ZwXML.Document m_dirInfo = null;
        private ZwProfiles m_MigProfiles = null;
        private Dictionary<string, string> m_curReplace = null;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx">迁移上下文</param>
        /// <param name="prService">用于保存回调信息</param>
        public ZwAppConfigDistributorBase(ZaldeLixMigrateContext ctx, ProgressService prService)
        {
            // The constructor accepts either argument as null, but a run dereferences both
            // MigrateContext and ProgressSvc, so both must be supplied for Distribute to finish.
            m_migCtx = ctx;
            m_prService = prService;
        }
        #region 源信息

        public string OriginalRoaming
        {
            get { return m_sourceRoaming; }
            set { m_sourceRoaming = value; }
        }
        public string OriginalLocal
        {
            get { return m_sourceLocal; }
            set { m_sourceLocal = value; }
        }
        public string OriginalTemp
        {
            get { return m_sourceTemp; }
            set { m_sourceTemp = value; }
        }
        public string OriginalDesktop
        {
            get { return m_sourceDesktop; }
            set { m_sourceDesktop = value; }
        }
        public string OriginalMyDocuments
        {
            get { return m_sourceMyDocuments; }
            set { m_sourceMyDocuments = value; }
        }
        public string OriginalInstallPath
        {
            get { return m_sourceInstallPath; }
            set { m_sourceInstallPath = value; }
        }
        public string OriginalUserName
        {
            get { return m_sourceUserName; }
            set { m_sourceUserName = value; }
        }

        #endregion

        #region 目标信息

        public ZaldeLixMigrateContext MigrateContext
        {
            get{ return m_migCtx; }
        }

        public AppLanguage Language
        {
            get { return MigrateContext.CurrentLanguage; }
        }

        #endregion

        #region Protected & Internal

        /// <summary>
        /// 相当于导出时自己的Profiles
        /// </summary>
        protected ZwProfiles MigrateProfiles
        {
            get
            {
                return m_MigProfiles;
            }
            set
            {
                m_MigProfiles = value;
            }
        }

        /// <summary>
        /// ZwCAD方维护的一个XML文档，保存zws多语言包中的数据。
        /// </summary>
        public ZwXML.Document DirectoryInfo
        {
            get { return m_dirInfo; }
        }

        /// <summary>
        /// 判断是否继续执行操作，反馈迁移进度。
        /// </summary>
        public DelegateCancelProcedure ProcedureInfoCallback
        {
            get
            {
                // Without a ProgressService the getter yields null and the setter drops the value,
                // so callers must null-check before invoking.
                return m_prService == null ? null : m_prService.ProcedureInfoCallback;
            }
            set
            {
                if (m_prService != null)
                    m_prService.ProcedureInfoCallback = value;
            }
        }

        /// <summary>
        /// 返回迁移结果
        /// </summary>
        public DelegateMigrateDone ProcedureFinishedCallback
        {
            get
            {
                return m_prService == null ? null : m_prService.ProcedureDoneCallback;
            }
            set
            {
                if (m_prService != null)
                    m_prService.ProcedureDoneCallback = value;
            }
        }

        public ProgressService ProgressSvc
        {
            get
            {
                return m_prService;
            }
        }

        public bool UseMultithread
        {
            get
            {
                return m_bUseMT;
            }
            set
            {
                m_bUseMT = value;
            }
        }

        /// <summary>
        /// Distributor中替换的字段
        /// </summary>
        public Dictionary<string, string> ReplaceRecord
        {
            get
            {
                return m_curReplace;
            }
            set
            {
                m_curReplace = value;
            }
        }

        /// <summary>
        /// 线程类的状态
        /// </summary>
        /// <returns></returns>
        private bool IsThreadWorking()
        {
            // False when no worker has been started yet; otherwise the worker's IsWorking decides.
            return m_workThread != null &&
                m_workThread.IsWorking();
        }

        /// <summary>
        /// 配置适配
        /// </summary>
        /// <returns></returns>
        public MigResult Distribute()
        {
            // In threaded mode Succeed only means that the worker was started. The real outcome
            // arrives through ProcedureFinishedCallback: Succeed from the end of SubDistribute, or
            // Error from ThreadingDelegate's catch blocks.
            if (UseMultithread)//具有子线程
            {
                if (IsThreadWorking())
                    return MigResult.Busy;

                // The previous worker reference is replaced only after the Busy check, so each
                // instance tracks a single worker at a time.
                m_workThread = ZwThreadWorker.Start(ThreadingDelegate,new ThreadParam(this));
                return MigResult.Succeed;
            }
            else//主线程
            {
                // On the calling thread any exception from SubDistribute, including the abort
                // exception, propagates to the caller, and the finished callback is not invoked
                // for it.
                return SubDistribute();
            }
        }

        /// <summary>
        /// 线程类中用以调用的代理函数值
        /// </summary>
        /// <param name="obj"></param>
        private static void ThreadingDelegate(object obj)
        {
            // Runs on the worker thread. These three checks throw outside the try block, so such
            // failures never reach ProcedureFinishedCallback.
            if (obj == null)
                throw new InvalidArgException("ZwAppConfigDistributorBase", "ThreadingDelegate", "null thread param");

            ThreadParam thrParam = obj as ThreadParam;
            if (thrParam == null)
                throw new InvalidArgException("ZwAppConfigDistributorBase", "ThreadingDelegate", "wrong type of param");

            ZwAppConfigDistributorBase distr = thrParam.distributor;
            if (distr == null)
                throw new LogicalException("ZwAppConfigDistributorBase", "ThreadingDelegate", "null distributor");

            try
            {
                thrParam.migResult = distr.SubDistribute();
                thrParam.migMessage = "Finished";
            }
            catch( MigratorDistributorException zwe)
            {
                // Distribution exceptions, including the abort thrown by HandleSysException, go to
                // Emerge with the log medium; other exceptions are only recorded as an error
                // message below.
                zwe.Emerge( distr.MigrateContext.LogMedia);

                thrParam.migMessage = zwe.Description;
                thrParam.migResult = MigResult.Error;

                // Failures are reported to the callback here, because SubDistribute calls it only
                // after a successful run.
                if (thrParam.distributor.ProcedureFinishedCallback != null)
                    thrParam.distributor.ProcedureFinishedCallback(thrParam.migMessage, thrParam.migResult);

            }
            catch(Exception expt)
            {
                distr.MigrateContext.LogMedia.RecordError(expt.Message);

                thrParam.migMessage = expt.Message;
                thrParam.migResult = MigResult.Error;

                if (thrParam.distributor.ProcedureFinishedCallback != null)
                    thrParam.distributor.ProcedureFinishedCallback(thrParam.migMessage, thrParam.migResult);
            }
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// 执行还原
        /// </summary>
        protected virtual MigResult SubDistribute()
        {
            //初始化
            BeginConfig();

            // 获取当前迁移的文件路径元组 
            MigrateFileUtility.GetCorrespondingFilePathOfCurrentVerTuple(
                ZwMigratorApp.GetMigApp().MigrateContext, FromVersion,
                ZwMigratorApp.GetMigApp().MigrateContext.CurrentVersion);

            // 遍历子文件夹
            ZwXML.Element root = DirectoryInfo.Root;
            // Each child element describes one data-type folder of the package; dispatch reads
            // only the element's attributes, not the dictionary key.
            Dictionary<string, ZwXML.Element> subDirs = root.SubElements;
            // With no subdirectories the loop below does nothing and the remaining steps still run.
            if (subDirs == null)
                subDirs = new Dictionary<string, ZwXML.Element>();

            #region 处理每个数据类型文件夹
            foreach (KeyValuePair<string, ZwXML.Element> kvp in subDirs)
            {
                // Null entries are skipped without any report.
                ZwXML.Element dirInfo = kvp.Value;
                if ( dirInfo == null)
                    continue;

                // 判断文件夹类型
                FileType fType = FileType.Unkown;
                // Both start as Unkown. A recognized extension type leaves fType Unkown, so the
                // second switch matches nothing and the folder is handled exactly once.
                FileExtensionType feType = FileExtensionType.Unkown;

                //扩展类型,先识别扩展，再识别非扩展
                try
                {
                    // A DataType that names a FileType instead comes back as Unkown. If the
                    // attribute is missing or empty, this throws before feType is assigned; the
                    // same input then throws again in GetFileTypeFromDirInfo below, where it is
                    // handled.
                    feType = GetFileExtensionTypeFromDirInfo(dirInfo);
                    switch (feType)
                    {
                        case FileExtensionType.Unkown:
                            break;
                        case FileExtensionType.SmartMouse:
                            ConfigSmartMouseDir(dirInfo);
                            break;
                        case FileExtensionType.StyleZus:
                            ConfigStyleZusDir(dirInfo);
                            break;
                        case FileExtensionType.XrefDisplay:
                            ConfigXrefDisplayDir(dirInfo);
                            break;
                        case FileExtensionType.OEMData:
                            ConfigOemDataDir(dirInfo);
                            break;
                        case FileExtensionType.SettingsRegistry:
                            // Settings and ETransmit folders share one hook. They differ only in
                            // the name and in the registry entry computed from the current version
                            // and language.
                            ConfigRegistryDir(dirInfo, "Settings", MigrateContext.ZaldeLixProductSettingRegistryEntry(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage));
                            break;
                        case FileExtensionType.ETransmitRegistry:
                            ConfigRegistryDir(dirInfo, "ETransmit", MigrateContext.ZaldeLixProductETransmitRegistryEntry(MigrateContext.CurrentVersion, MigrateContext.CurrentLanguage));
                            break;
                    }
                }
                catch (Exception expt)
                {
                    // Failures are handled here only for a recognized extension hook; with feType
                    // still Unkown, the failure came from classification and the element is
                    // retried as a FileType.
                    if (feType != FileExtensionType.Unkown)
                        HandleSysException(expt);
                }

                //非扩展
                try
                {
                    // Runs only when no extension type matched. FileType names other than the four
                    // cases below, such as Lisp or CUIX, parse without error but reach no case and
                    // are skipped.
                    if (feType == FileExtensionType.Unkown)
                    {
                        fType = GetFileTypeFromDirInfo(dirInfo);
                    }
                    switch (fType)
                    {
                        case FileType.ProfileRegistry:
                            ConfigProfileRegistryDir(dirInfo);
                            break;
                        case FileType.CmdAlias:
                            ConfigCmdAliasDir(dirInfo);
                            break;
                        case FileType.LooseFiles:
                            ConfigLooseFilesDistribute(dirInfo);
                            break;
                        case FileType.Other:
                            ConfigAdditionalDir(dirInfo);
                            break;
                    }
                }
                catch (Exception expt)
                {
                    // HandleSysException either returns, letting the loop move to the next folder,
                    // or throws the abort exception, which leaves SubDistribute before EndConfig
                    // and the steps after it.
                    HandleSysException(expt);
                }
            }
            #endregion
            // These steps run once after all folders, in this order: EndConfig, custom items with
            // true, the registry fix, then custom items with false.
            EndConfig();//结束

            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("ImportingFiles"),
                MigResourceUtil.GetString("MDLGCustomItem")));
            WelroVex.Domian.FixItemHelper.MigrateCustomFiles(true);

            ProgressSvc.Notify(string.Format(MigResourceUtil.GetString("ImportingFiles"),
    MigResourceUtil.GetString("MDLGFixItem")));

            WelroVex.Domian.FixItemHelper.FixRegInfo();
            WelroVex.Domian.FixItemHelper.MigrateCustomFiles(false);

            if (ProcedureFinishedCallback != null)
                ProcedureFinishedCallback("Finished", MigResult.Succeed);

            // Releases DirectoryInfo, and in the zip subclass also the decompresser, so after a
            // completed run the instance's DirectoryInfo is null.
            Dispose();
            return MigResult.Succeed;
        }

        #endregion

        #region 初始化/结束配置处理
        /// <summary>
        /// Called first in SubDistribute, before the file-path lookup and the directory walk.
        /// </summary>
        protected abstract void BeginConfig();
        protected abstract ZwXML.Document GetDirectoryInfo();

        #region 特殊迁移类型
        /// <summary>
        /// profile 260, 导入注册表 EntryName 处理
        /// </summary>
        /// <param name="elm"></param>
        protected abstract void ConfigProfileRegistryDir(ZwXML.Element elm);

        /// <summary>
        ///  处理 cmll 文件
        /// </summary>
        /// <param name="elm"></param>
        protected abstract void ConfigCmdAliasDir(ZwXML.Element elm);

        protected abstract void ConfigXrefDisplayDir(ZwXML.Element elm);

        protected abstract void ConfigSmartMouseDir(ZwXML.Element elm);

        protected abstract void ConfigStyleZusDir(ZwXML.Element elm);

        protected abstract void ConfigOemDataDir(ZwXML.Element elm);

        /// <summary>
        /// Name is "Settings" or "ETransmit", and Path is the registry entry from MigrateContext
        /// that SubDistribute chose for that folder type.
        /// </summary>
        protected abstract void ConfigRegistryDir(ZwXML.Element elm, string Name, string Path);

        /// <summary>
        /// 处理非数据文件夹, 多语言包为<Directory No="268435456" Name="非数据" DataType="Other">
        /// 需要旧插件类，由提供软件重要实现
        /// </summary>
        /// <param name="elm"></param>
        protected abstract void ConfigAdditionalDir(ZwXML.Element elm);
        #endregion
        
        /// <summary>
        /// 移动zwmod大部分文件
        /// </summary>
        /// <param name="elm"></param>
        protected abstract void ConfigLooseFilesDistribute(ZwXML.Element elm);

        /// <summary>
        /// 结束配置
        /// </summary>
        protected abstract void EndConfig();
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The base part releases only m_dirInfo; a subclass overrides this to free its own
        /// resources and then calls the base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                if (m_dirInfo != null)
                {
                    m_dirInfo.Dispose();
                    m_dirInfo = null;
                }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Throws InvalidInputPackException when the element, its attributes or the source data
        /// type attribute is missing or empty, or when the value is not a FileType. Enum.TryParse
        /// is case-sensitive here and also accepts numbers and comma-separated names, so "CmdAlias,
        /// Lisp" yields a combined flag that SubDistribute's switch does not match.
        /// </summary>
        protected FileType GetFileTypeFromDirInfo(ZwXML.Element elm)
        {
            if (elm == null )
                throw new InvalidInputPackException("missing source type information");
            if (elm.Attributs == null)
                throw new InvalidInputPackException("missing source type information");
            if (!elm.Attributs.ContainsKey(MigrateConstant.sSourceDataTypeName))
                throw new InvalidInputPackException("missing source type information");

            string t = elm.Attributs[MigrateConstant.sSourceDataTypeName];
            if (string.IsNullOrEmpty(t))
                throw new InvalidInputPackException("missing source type information");

            FileType ft = FileType.Unkown;
            if (!Enum.TryParse(t, out ft))
                throw new InvalidInputPackException("unrecognized source type information");

            return ft;
        }

        protected FileExtensionType GetFileExtensionTypeFromDirInfo(ZwXML.Element elm)
        {
            if (elm == null)
                throw new InvalidInputPackException("missing source type information");
            if (elm.Attributs == null)
                throw new InvalidInputPackException("missing source type information");
            if (!elm.Attributs.ContainsKey(MigrateConstant.sSourceDataTypeName))
                throw new InvalidInputPackException("missing source type information");

            string t = elm.Attributs[MigrateConstant.sSourceDataTypeName];
            if (string.IsNullOrEmpty(t))
                throw new InvalidInputPackException("missing source type information");

            FileExtensionType ft = FileExtensionType.Unkown;
            // A value that is not a FileExtensionType name is not an error here: on failure
            // TryParse leaves ft at Unkown (0), which tells SubDistribute to try FileType next.
            if (!Enum.TryParse(t, out ft))
            {
            }

            return ft;
        }

        public string GetEntryNameFromDirInfo(ZwXML.Element elm)
        {
            // Expects a non-null element; a null or empty entry name throws
            // InvalidInputPackException.
            if (elm.Attributs == null)
                throw new InvalidInputPackException("missing entry name information");
            string eName = elm.Attributs[MigrateConstant.sEntryName];
            if (string.IsNullOrEmpty(eName))
                throw new InvalidInputPackException("missing entry name information");

            return eName;
        }

        public MigrateMethod GetMigMethodFromDirInfo(ZwXML.Element elm)
        {
            if (elm.Attributs == null)
                throw new InvalidInputPackException("missing migrate method information");
            string mName = elm.Attributs[MigrateConstant.sMigrateMethodName];
            if (string.IsNullOrEmpty(mName))
                throw new InvalidInputPackException("missing migrate method information");

            MigrateMethod m = MigrateMethod.Discard;
            // An unrecognized method name throws, so the Discard starting value is never returned
            // as a fallback.
            if (!Enum.TryParse(mName, out m))
                throw new InvalidInputPackException("unrecognized migrate method information");
            return m;
        }
        public void HandleZwException(ZwException e)
        {
            if (e == null)
                return;
            // The exception's Notify result decides: Abort stops distribution by throwing, and any
            // other result returns so processing continues.
            if (e.Notify(MigrateContext.LogMedia) == ExceptionResult.Abort)
                throw new ZwMigrateAbortDistributingException();
        }

        public void HandleSysException(System.Exception e)
        {
            if (e == null)
                return;
            // Exceptions that are not ZwException carry no fault level, so they are logged and
            // then always abort.
            ZwException zwExpt = e as ZwException;
            if (zwExpt != null)
            {
                HandleZwException(zwExpt);
            }
            else
            {
                MigrateContext.LogMedia.RecordError(e.Message);
                throw new ZwMigrateAbortDistributingException();
            }
        }

        #endregion

        /// <summary>
        /// Source-side locations and user name, set and read only through the Original properties.
        /// </summary>
        private string m_sourceRoaming = null;
        private string m_sourceLocal = null;
        private string m_sourceTemp = null;
        private string m_sourceDesktop = null;
        private string m_sourceUserName = null;
        private string m_sourceMyDocuments = null;
        private string m_sourceInstallPath = null;
        /// <summary>
        /// May be null: the callback properties tolerate that, but the progress notifications at
        /// the end of SubDistribute call it without a check.
        /// </summary>
        private ProgressService m_prService = null;
    }

    /// <summary>
    /// Adds a package file that must exist and a decompresser targeting tmpPath; subclasses call
    /// Decompress to extract the file before reading it.
    /// </summary>
    public abstract class ZwAppConfigZipFileDistributorBase : ZwAppConfigDistributorBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="zipFile">需要额外解压的文件名</param>
        /// <param name="tmpPath">解压到的位置</param>
        public ZwAppConfigZipFileDistributorBase(ZaldeLixMigrateContext ctx, string zipFile, string tmpPath, ProgressService prService)
            : base(ctx, prService)
        {
            // Keeps ctx a second time in m_ctx; assigning ZwMigrateContext later does not change
            // the base MigrateContext.
            ZwMigrateContext = ctx;
            // Goes through the ZipFileName setter, so a missing file throws
            // InvalidOperationException here, before any decompresser is created.
            ZipFileName = zipFile;
            m_decompresser = new ZwFileDecompresser(zipFile, tmpPath);
        }

        #region 基本属性

        public string ZipFileName
        {
            get
            {
                return m_zipFileName;
            }
            set
            {
                // The path is validated first, and the file must already exist at the moment of
                // assignment.
                ZwWinBase.FileSystem.Path.ValidateFilePath(value);
                if (!File.Exists(value))
                    throw new InvalidOperationException(String.Format(
                        "file :\n\"{0}\"\ndoes not exist.", value));
                m_zipFileName = value;
            }
        }

        public ZaldeLixMigrateContext ZwMigrateContext { get => m_ctx; set => m_ctx = value; }

        /*
         * 
         *  zip包解压后文件一般放在的指定位置
         */
        public string TempPath
        {
            // Reads through m_decompresser, which is null after Dispose.
            get { return m_decompresser.DestinationDirectory; }
            set
            {
                m_decompresser.DestinationDirectory = value;
            }
        }

        protected bool Decompress()
        {
            // Requires a non-empty zip file name, an existing decompresser and a non-empty
            // TempPath; otherwise it throws LogicalException.
            if (!(!string.IsNullOrEmpty(ZipFileName) && m_decompresser != null)
                || string.IsNullOrEmpty(TempPath))
                throw new LogicalException(GetType().FullName, "Decompress",
                    "please specify the source zip file name and destination directory first");
            bool r = false;
            try
            {
                r = m_decompresser.Decompress();
            }
            catch (ZwException zwe)
            {
                // A ZwException from extraction is logged and turned into false; any other
                // exception propagates to the caller.
                zwe.Log(MigrateContext.LogMedia);
                return false;
            }
            return r;
        }
        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Released before base.Dispose, so a single Dispose call frees both the
                // decompresser and DirectoryInfo.
                if (m_decompresser != null)
                {
                    m_decompresser.Dispose();
                    m_decompresser = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        private string m_zipFileName = null;
        private ZwFileDecompresser m_decompresser = null;

        private ZaldeLixMigrateContext m_ctx = null;
    }
}
