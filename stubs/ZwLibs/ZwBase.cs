// Stand-in for the host's ZwBase library: a small working replacement with only the members
// that ZwMigrator and EvviBex call (exceptions, fault levels, the exception media contract).
using System;

namespace ZwBase
{
    public enum FaultLevel { Abort, Caution, Critical, Error, Event, Fatal, kFatal, FeaturesUntrusted, Info, N, Warning }

    /// <summary>What the user or the media decided about an exception. The eRes names are the
    /// same two answers under the names the message-box media give them.</summary>
    public enum ExceptionResult { Abort, Exit, Normal, eResAbort = Abort, eResIgnore = Normal }

    public interface IException
    {
        string Description { get; }
        FaultLevel Level { get; }
    }

    public interface IExceptionMedia
    {
        ExceptionResult SystemNoise(Exception e);
        ExceptionResult Noise(IException e);
        void RecordSilently(IException e);
        void RecordEvent(string message);
        void RecordWarning(string message);
        void RecordError(string message);
    }

    public class ZwException : Exception, IException
    {
        public ZwException(string cls, string method, string desc, FaultLevel level)
            : base(desc)
        {
            ClassName = cls;
            MethodName = method;
            Description = desc;
            Level = level;
        }

        public string ClassName { get; }
        public string MethodName { get; }
        public string Description { get; }
        public FaultLevel Level { get; }

        /// <summary>Tells the media (it may ask the user) and returns its answer.</summary>
        public ExceptionResult Notify(IExceptionMedia media)
        {
            if (media == null) return ExceptionResult.Abort;
            return media.Noise(this);
        }

        /// <summary>Shows the exception through the media; the answer is not needed.</summary>
        public void Emerge(IExceptionMedia media)
        {
            if (media != null) media.Noise(this);
        }

        /// <summary>Records the exception without asking anyone.</summary>
        public void Log(IExceptionMedia media)
        {
            if (media != null) media.RecordSilently(this);
        }
    }

    public class LogicalException : ZwException
    {
        public LogicalException(string cls, string method, string desc) : base(cls, method, desc, FaultLevel.Error) { }
    }

    public class InvalidArgException : ZwException
    {
        public InvalidArgException(string cls, string method, string desc) : base(cls, method, desc, FaultLevel.Error) { }
    }

    public class FileNotExistsException : ZwException
    {
        public FileNotExistsException(string cls, string method, string desc) : base(cls, method, desc, FaultLevel.Error) { }
    }

    public class IllogicalOperationException : ZwException
    {
        public IllogicalOperationException(string cls, string method, string desc) : base(cls, method, desc, FaultLevel.Error) { }
    }

    public class FeaturesNotSupportedException : ZwException
    {
        public FeaturesNotSupportedException(string cls, string method, string desc) : base(cls, method, desc, FaultLevel.Error) { }
    }

    public class AssemblyException : ZwException
    {
        public AssemblyException(string cls, string method, string desc) : base(cls, method, desc, FaultLevel.Fatal) { }
    }

    /// <summary>Carries a system exception through the ZwException handlers.</summary>
    public class SystemExceptionCarrier : ZwException
    {
        public SystemExceptionCarrier(string cls, string method, FaultLevel level, Exception inner)
            : base(cls, method, inner == null ? string.Empty : inner.Message, level)
        {
            Carried = inner;
        }

        public Exception Carried { get; }
    }

    public class ApplicationConfigException : ZwException
    {
        public ApplicationConfigException(string desc) : base("", "", desc, FaultLevel.Fatal) { }
    }

    public class ApplicationIsRunningException : ZwException
    {
        public ApplicationIsRunningException(string name, string msg) : base(name, "", msg, FaultLevel.Fatal) { }
    }

    public class MissingApplicationInstallPathException : ZwException
    {
        public MissingApplicationInstallPathException(string app)
            : base("", "", string.Format("unable to find the install path of \"{0}\"", app), FaultLevel.Error) { }
    }
}
