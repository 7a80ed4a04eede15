/// <summary>
/// 静默设置命令的返回值.
/// <code>
/// 0  -  异常
/// 1  -  进程占用
/// 2  -  参数错误
/// 3  -  资源错误
///</code>
/// </summary>

namespace WelroVex
{
    /// <summary>
    /// The fields are static readonly rather than const, so they are not compile-time constants and
    /// cannot be used as switch case labels or attribute arguments.
    /// </summary>
    public static class SilentCallResult
    {
        /// <summary>
        /// Apart from this one, the codes run from 0 to 11 with no repeats.
        /// </summary>
        public static readonly int sUnused = -111;
        public static readonly int sException = 0;
        public static readonly int sProcessRunning = 1;
        public static readonly int sParamError = 2;
        public static readonly int sResourceError =3;

        // 磁盘空间不足
        public static readonly int sInsufficientDiskSpace = 4;

        // 开关未开
        public static readonly int sSwitchIsOff = 5;

        // 云端文件受损
        public static readonly int sCloudFileBroken = 6;

        // 本地版本较新
        public static readonly int sLocalIsNewer = 7;
        public static readonly int sCloudIsNewer = 8;
        public static readonly int sEqual = 9;
        public static readonly int sNotSure = 10;

        // 任务完成
        public static readonly int sJobDone = 11;

        
    }
    
}
