namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Bit flags for the OSMODE system variable; combine with bitwise OR, e.g. END | MID = 3.
    /// </summary>
    class Osmode
    {
        /// <summary>
        /// Zero turns all object snaps off.
        /// </summary>
        public const short None = 0;
        /// <summary>
        /// 端点
        /// </summary>
        public const short END = 1;
        /// <summary>
        /// 中点
        /// </summary>
        public const short MID = 2;
        /// <summary>
        /// 圆心
        /// </summary>
        public const short CEN = 4;
        /// <summary>
        /// 节点
        /// </summary>
        public const short NOD = 8;
        /// <summary>
        /// 象限点
        /// </summary>
        public const short QUA = 16;
        /// <summary>
        /// 交点
        /// </summary>
        public const short INT = 32;
        /// <summary>
        /// 插入点
        /// </summary>
        public const short INS = 64;
        /// <summary>
        /// 垂直
        /// </summary>
        public const short PER = 128;
        /// <summary>
        /// 切点
        /// </summary>
        public const short TAN = 256;
        /// <summary>
        /// 最近点
        /// </summary>
        public const short NEA = 512;
        /// <summary>
        /// 清除所有捕捉
        /// </summary>
        public const short CLEAN = 1024;
        /// <summary>
        /// 外观交点
        /// </summary>
        public const short APP = 2048;
        /// <summary>
        /// 延伸
        /// </summary>
        public const short EXT = 4096;
        /// <summary>
        /// 平行线
        /// </summary>
        public const short PAR = 8192;

    }
}
