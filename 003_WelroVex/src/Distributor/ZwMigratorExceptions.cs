/*
 * Exception types for the distribute phase. Each fixes a message and a FaultLevel and passes empty
 * strings as the first two base arguments. InvalidInputPackException,
 * DirectoryInfoVersionException and ZwMigrateAbortDistributingException use Abort,
 * FileNotOverwirteException uses N, and the others use Caution.
 */
using ZwBase;

//  变化中的、与迁移过程控制相关的异常类
namespace WelroVex.Distributor
{
    public class MigratorDistributorException : ZwException
    {
        public MigratorDistributorException(string desc, FaultLevel fl)
            : base("", "", desc, fl)
        {
        }
    }

    /// <summary>
    /// 无效的输入包
    /// </summary>
    public class InvalidInputPackException : MigratorDistributorException
    {
        /// <summary>
        /// Thrown by the distributor's attribute helpers when a directory element lacks a required
        /// attribute or has one that cannot be parsed.
        /// </summary>
        public InvalidInputPackException(string desc)
            : base(desc, FaultLevel.Abort)
        {
        }
    }

    /// <summary>
    /// 不兼容的文件信息
    /// </summary>
    public class DirectoryInfoVersionException : MigratorDistributorException
    {
        public DirectoryInfoVersionException()
            : base("unexpected package version", FaultLevel.Abort)
        {
        }
    }

    /// <summary>
    /// 目录寻址失败
    /// </summary>
    public class DirectoryAccessFailException : MigratorDistributorException
    {
        public DirectoryAccessFailException(string path)
            : base(string.Format("unable to access directory \n\"{0}\"", path),
            FaultLevel.Caution)
        {
        }
    }

    public class UnsupportedMigMethodException : MigratorDistributorException
    {
        public UnsupportedMigMethodException(string desc)
            : base(desc, FaultLevel.Caution)
        {
        }
    }

    /// <summary>
    /// The file path is embedded in the message with the text that it already exists.
    /// </summary>
    public class FileNotOverwirteException : MigratorDistributorException
    {
        public FileNotOverwirteException(string file)
            : base(string.Format("file :\"{0}\" has already existed", file), FaultLevel.N)
        {
        }
    }

    public class IligelDirectoryNameException : MigratorDistributorException
    {
        public IligelDirectoryNameException(string dir)
            : base(string.Format("unsupported directory name \"{0}\"", dir), FaultLevel.Caution)
        {
        }
    }

    public class UnauthorizedAccessDirectoryException : MigratorDistributorException
    {
        public UnauthorizedAccessDirectoryException(string dir)
            : base(string.Format("unauthorized to access directory \"{0}\"", dir), FaultLevel.Caution)
        {
        }
    }

    public class StorageDeviceHasBeenRemovedException : MigratorDistributorException
    {
        public StorageDeviceHasBeenRemovedException(string root)
            : base(string.Format("storage device:\"{0}\" may have been removed", root),
            FaultLevel.Caution)
        {
        }
    }

    public class AccessReadonlyDirectoryException : MigratorDistributorException
    {
        public AccessReadonlyDirectoryException(string dir)
            : base(string.Format(
                "unable to access directory: \"{0}\", it is readonly or the storage device has been removed"
                , dir), FaultLevel.Caution)
        {
        }
    }

    /// <summary>
    /// The message states that the path is too long, whatever path is passed.
    /// </summary>
    public class InvalidFileNameException : MigratorDistributorException
    {
        public InvalidFileNameException(string fileName)
            : base(string.Format(
                "file path: \"{0}\" is too long"
                , fileName), FaultLevel.Caution)
        {
        }
    }

    /// <summary>
    /// Thrown by HandleSysException and HandleZwException to end a run. As a
    /// MigratorDistributorException it lands in the first catch of ThreadingDelegate, which reports
    /// Error.
    /// </summary>
    public class ZwMigrateAbortDistributingException : MigratorDistributorException
    {
        public ZwMigrateAbortDistributingException()
            : base("distributing was aborted!", FaultLevel.Abort)
        {
        }
    }
}
