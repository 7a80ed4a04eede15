/*
 * Packer-specific exceptions derived from ZwException. MigratorPackerException passes the
 * description and fault level to the base, with two empty leading strings. Each subclass formats a
 * fixed message around a file name or directory, and only the abort exception is raised at Fatal
 * level.
 */
using ZwBase;

namespace WelroVex.Packers
{
    public class MigratorPackerException : ZwException
    {
        public MigratorPackerException(string desc, FaultLevel level)
            : base("", "", desc, level)
        {
        }
    }

    public class ZwSourceFileNotFoundException : MigratorPackerException
    {
        public ZwSourceFileNotFoundException(string fileName)
            : base(string.Format("cannot find source file \"{0}\"", fileName), FaultLevel.Error)
        { }
    }

    public class ZwDirectoryNotExistsException : MigratorPackerException
    {
        public ZwDirectoryNotExistsException(string dir)
            : base(string.Format("directory: \"{0}\" does not exist", dir), FaultLevel.Error)
        { }
    }

    public class ZwDirectoryUnauthorizedAccessException : MigratorPackerException
    {
        public ZwDirectoryUnauthorizedAccessException(string dir)
            : base(string.Format("we are not authorized to access directory: \"{0}\"", dir), FaultLevel.Error)
        { }
    }

    public class ZwMigrateAbortPackingException : MigratorPackerException
    {
        /// <summary>
        /// Thrown by the packer's exception handlers when logging decides that packing must stop.
        /// </summary>
        public ZwMigrateAbortPackingException()
            : base("packing was aborted!", FaultLevel.Fatal)
        { }
    }
}
