// Stand-in for the CAD host's runtime (EvnoTec.ZaldeLix.Runtime): the command attribute, the host's exception
// with its error status, and runtime classes.
using System;
using System.Globalization;

namespace EvnoTec.ZaldeLix.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Transparent = 1,
        UsePickSet = 2,
        Redraw = 4,
        NoPerspective = 8,
        NoMultiple = 16,
        NoTileMode = 32,
        NoPaperSpace = 64,
        NoOem = 256,
        Undefined = 512,
        InProgress = 1024,
        Defun = 2048,
        NoNewStack = 65536,
        NoInternalLock = 131072,
        DocReadLock = 524288,
        DocExclusiveLock = 1048576,
        Session = 2097152,
        Interruptible = 4194304,
        NoHistory = 8388608,
        NoUndoMarker = 16777216,
        NoBlockEditor = 33554432,
    }

    /// <summary>Marks a method the host runs when its global command name is typed.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(groupName, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
        public string HelpTopic { get; set; }
        public string HelpFileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public abstract class RXObject
    {
        public static RXClass GetClass(Type type) => new RXClass(type);
        public RXClass GetRXClass() => new RXClass(GetType());
    }

    /// <summary>The runtime class of a host object type.</summary>
    public sealed class RXClass
    {
        internal RXClass(Type type) { Type = type; }
        internal Type Type { get; }
        public string Name => "Zc" + Type.Name;
        public string DxfName => DxfNameOf(Type);

        /// <summary>The DXF name of an object type, as selection filters name it.</summary>
        internal static string DxfNameOf(Type type)
        {
            switch (type.Name)
            {
                case "Polyline": return "LWPOLYLINE";
                case "Polyline2d":
                case "Polyline3d": return "POLYLINE";
                case "DBText": return "TEXT";
                case "BlockReference": return "INSERT";
                case "AttributeDefinition": return "ATTDEF";
                case "AttributeReference": return "ATTRIB";
                case "DBPoint": return "POINT";
                case "RasterImage": return "IMAGE";
                case "Table": return "ACAD_TABLE";
                case "MLeader": return "MULTILEADER";
                case "ProxyEntity": return "ACAD_PROXY_ENTITY";
                case "Solid3d": return "3DSOLID";
                case "Face": return "3DFACE";
                case "DBDictionary": return "DICTIONARY";
                case "RotatedDimension":
                case "AlignedDimension": return "DIMENSION";
                default: return type.Name.ToUpperInvariant();
            }
        }
        public string AppName => "ObjectDBX Classes";
        public RXClass MyParent => Type.BaseType == null ? null : new RXClass(Type.BaseType);
        public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);
        public static bool operator ==(RXClass a, RXClass b) => ReferenceEquals(a, b) || (!(a is null) && !(b is null) && a.Type == b.Type);
        public static bool operator !=(RXClass a, RXClass b) => !(a == b);
        public override bool Equals(object obj) => obj is RXClass other && other.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
        public override string ToString() => Name;
    }

    public enum ErrorStatus
    {
        OK = 0,
        NotImplementedYet = 1,
        NotApplicable = 2,
        InvalidInput = 3,
        OutOfMemory = 5,
        UserBreak = 7,
        KeyNotFound = 8,
        DuplicateKey = 9,
        InvalidKey = 10,
        FileNotFound = 17,
        InvalidIndex = 25,
        NotInDatabase = 30,
        NullObjectId = 39,
        InvalidObjectId = 40,
        NotOpenForWrite = 41,
        WasErased = 42,
        AlreadyInDb = 50,
        UnknownHandle = 57,
        NullHandle = 58,
        BadDwgFile = 64,
        DuplicateRecordName = 75,
        OnLockedLayer = 88,
        NoActiveTransactions = 104,
        InvalidExtents = 107,
        InvalidPlotInfo = 150,
        NotAllowedForThisProxy = 196,
        LockViolation = 192,
        InvalidLayer = 200,
        DeviceNotFound = 300,
        InvalidPlotArea = 301,
        CannotChangeActiveViewport = 302,
        NoLayout = 303,
        LayoutNotCurrent = 304,
        CannotRenameLayout = 305,
        InvalidObjectType = 306,
        FileAccessErr = 307,
        NotThatKindOfClass = 308,
        OutOfRange = 309,
    }

    /// <summary>The host's exception, carrying the error status of the failed call.</summary>
    public class Exception : System.Exception
    {
        public Exception() : this(ErrorStatus.NotApplicable) { }
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
        public Exception(ErrorStatus errorStatus, string message) : base(errorStatus + ": " + message) { ErrorStatus = errorStatus; }
        public ErrorStatus ErrorStatus { get; }
    }
}
