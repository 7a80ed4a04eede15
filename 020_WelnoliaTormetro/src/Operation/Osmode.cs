namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// The values are single-bit flags, so several snap modes combine with bitwise OR into one
    /// OSMODE value; for example, END|MID|INT gives 35.
    /// </summary>
    internal class Osmode //对象捕捉模式
    {
        /// <summary>
        /// 无捕捉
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
        /// 垂足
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
        /// 无清除
        /// </summary>
        public const short CLEAN = 1024;

        /// <summary>
        /// 外观
        /// </summary>
        public const short APP = 2048;

        /// <summary>
        /// 延长点
        /// </summary>
        public const short EXT = 4096;

        /// <summary>
        /// 平行线
        /// </summary>
        public const short PAR = 8192;
    }
}
