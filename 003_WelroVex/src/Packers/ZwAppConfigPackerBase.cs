/*
 * Base for packers that write migration configuration into an output stream. Packup runs SubPackup
 * either on the calling thread or on a ZwThreadWorker. SubPackup calls BeginPacking, then the
 * abstract Build steps chosen by the context's MigrationConfig flags, then EndPacking and the
 * finished callback. Subclasses supply the output format through those steps. The base owns the
 * media stream, the lazily built directory-info document and access to the progress-service
 * callbacks.
 */
using System.IO;
using ZwBase;
using System.Collections.Generic;
using ZwWinBase.FileSystem;
using ZwXML;
using ZwXMLWin;
using System.Threading;

namespace WelroVex.Packers
{
    public abstract class ZwAppConfigPackerBase : IZwAppConfigPacker, System.IDisposable
    {
        public static readonly int sBufferSize = 65536;

        /// <summary>
        /// Defaults to true, so Packup runs asynchronously unless a caller turns this off.
        /// </summary>
        private  bool m_bUseMT = true;
        /// <summary>
        /// Worker from the last threaded Packup, kept so that a second call can see it is still
        /// running and return Busy.
        /// </summary>
        private ZwThreadWorker m_workThread = null;

        protected System.IO.Stream m_media = null;
        protected ZwXML.Document m_DirInfo = null;

        /// <summary>
        /// Carries the packer into the worker thread and records the thread's outcome. m_result
        /// starts as Error and m_threadMsg as "Fine" until the thread overwrites them.
        /// </summary>
        protected class ThreadParam
        {
            public ZwAppConfigPackerBase m_packer = null;
            public MigResult m_result = MigResult.Error;
            public string m_threadMsg = "Fine";

            public ThreadParam(ZwAppConfigPackerBase packer)
            {
                m_packer = packer;
            }
        }

        private ZaldeLixMigrateContext m_migCtx  =null;
        private ProgressService m_prService = null;

        public ZwAppConfigPackerBase(ZaldeLixMigrateContext ctx, ProgressService prService)
        {
            m_migCtx = ctx;
            m_prService = prService;
        }

        public AppLanguage Language
        {
            get
            {
                return this.MigrateContext.CurrentLanguage;
            }
        }

        public ZaldeLixMigrateContext MigrateContext
        {
            get
            {
                return m_migCtx;
            }
        }

        public abstract ZaldeLixVer Version
        {
            get;
        }

        public System.IO.Stream MediaStream
        {
            get
            {
                return m_media;
            }
            set
            {
                // Rejects null or read-only streams before touching the current one, so a failed
                // assignment leaves the old stream in place.
                if (value == null || !value.CanWrite)
                    throw new System.InvalidOperationException("output stream is null or can not be written");
                // Closes and disposes the previous stream, which ends any output already written
                // there.
                if (m_media != null)
                {
                    m_media.Close();
                    m_media.Dispose();
                    m_media = null;
                }

                m_media = value;
            }
        }

        public abstract int CompressLevel
        {
            get;
            set;
        }

        public virtual ZwXML.Document DirectoryInfo
        {
            get
            {
                // Created on first access and released in Dispose(bool).
                if (m_DirInfo == null)
                    m_DirInfo = new ZwXML.Document(new ValidatorFactory());
                return m_DirInfo;
            }
        }

        /// <summary>
        /// Both callback properties go through the progress service. Without one, the getter yields
        /// null and the setter drops the value.
        /// </summary>
        public DelegateCancelProcedure ProcedureInfoCallback
        {
            get
            {
                return m_prService == null ? null : m_prService.ProcedureInfoCallback;
            }
            set
            {
                if (m_prService != null)
                    m_prService.ProcedureInfoCallback = value;
            }
        }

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

        protected ProgressService ProgressSvc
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

        private bool IsThreadWorking()
        {
            return m_workThread != null && m_workThread.IsWorking();
        }

        /// <summary>
        /// In threaded mode, Succeed only means the worker started; the real outcome arrives
        /// through ProcedureFinishedCallback. A call made while the worker is still running returns
        /// Busy without starting another. In synchronous mode, exceptions from SubPackup reach the
        /// caller.
        /// </summary>
        public MigResult Packup()
        {
            if (this.UseMultithread)
            {
                if (IsThreadWorking())
                    return MigResult.Busy;
                m_workThread = ZwThreadWorker.Start(new ParameterizedThreadStart(ThreadingDelegate), new ThreadParam(this));
                return MigResult.Succeed;
            }
            else
            {
                return this.SubPackup();
            }
        }

        private static void ThreadingDelegate(object obj)
        {
            // A null or non-ThreadParam argument ends the thread with no callback. A missing
            // packer does the same, and only sets m_threadMsg.
            if (obj == null)
                return;

            var th = obj as ThreadParam;
            if (th == null) return;

            if (th.m_packer == null)
            {
                th.m_threadMsg = "null packer object";
                return;
            }

            try
            {
                th.m_result = th.m_packer.SubPackup();
            }
            catch (ZwException e)
            {
                // On failure, EndPacking runs, the message is stored and the finished callback, if
                // set, receives Error. The exception is not rethrown from the worker thread.
                th.m_packer.EndPacking();
                th.m_threadMsg = e.Message;
                th.m_result = MigResult.Error;

                if (th.m_packer.ProcedureFinishedCallback != null)
                    th.m_packer.ProcedureFinishedCallback(th.m_threadMsg, MigResult.Error);
            }
            catch (System.Exception e)
            {
                th.m_packer.EndPacking();
                th.m_threadMsg = e.Message;
                th.m_result = MigResult.Error;

                if (th.m_packer.ProcedureFinishedCallback != null)
                    th.m_packer.ProcedureFinishedCallback(th.m_threadMsg, MigResult.Error);
            }
        }

        public virtual MigResult SubPackup()
        {
            // MigrationConfig is a flag set, and only the profile-registry and cmd-alias steps
            // depend on it. For example, a value holding just CmdAlias skips
            // BuildProfileRegistryDir but still runs every later step.
            FileType ft = this.MigrateContext.MigrationConfig;
            this.BeginPacking();

            if (ft.HasFlag(FileType.ProfileRegistry))
                BuildProfileRegistryDir();

            if (ft.HasFlag(FileType.CmdAlias))
                BuildCmdAliasDir();

            // The remaining steps run unconditionally in this fixed order.
            BuildSmartMouseDir();

            BuildStyleZusDir();

            BuildOemDir();

            this.BuildRegistryDir();

            BuildXrefDisplayDir();

            this.EndPacking();

            if (ProcedureFinishedCallback != null)
                ProcedureFinishedCallback("Finished!", MigResult.Succeed);
            return MigResult.Succeed;
        }

        protected abstract void BeginPacking();

        protected abstract Dictionary<string, string> BuildProfileRegistryDir();

        protected abstract Dictionary<string, string> BuildCmdAliasDir();

        protected abstract Dictionary<string, string> BuildXrefDisplayDir();

        protected abstract Dictionary<string, string> BuildSmartMouseDir();

        protected abstract Dictionary<string, string> BuildOemDir();

        protected abstract Dictionary<string, string> BuildStyleZusDir();

        protected abstract void BuildRegistryDir();

        protected abstract void BuildDirectoryInfoDir();

        protected abstract void BuildAdditionalDir();

        protected abstract void EndPacking();

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the directory-info document and clears the field, so a later DirectoryInfo
        /// access would build a new one.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_DirInfo != null)
                {
                    m_DirInfo.Dispose();
                    m_DirInfo = null;
                }
            }
        }

        /// <summary>
        /// Lets the exception notify the context's log media. If that returns Abort, packing stops
        /// with ZwMigrateAbortPackingException; otherwise the caller continues. Null is ignored.
        /// </summary>
        public void HandleZwException(ZwException e)
        {
            if (e == null)
                return;
            if (ExceptionResult.Abort == e.Notify(MigrateContext.LogMedia))
                throw new ZwMigrateAbortPackingException();
        }

        /// <summary>
        /// A ZwException goes through HandleZwException and may continue. Any other exception is
        /// recorded as an error and always aborts packing.
        /// </summary>
        public void HandleSysException(System.Exception e)
        {
            if (e == null)
                return;
            ZwException ze = e as ZwException;
            if (ze != null)
            {
                this.HandleZwException(ze);
            }
            else
            {
                MigrateContext.LogMedia.RecordError(e.Message);
                throw new ZwMigrateAbortPackingException();
            }
        }
    }
}
