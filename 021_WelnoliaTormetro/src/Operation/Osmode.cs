namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Object-snap bit flags; combine them with bitwise OR, e.g. END | MID | INT is 35.
    /// </summary>
    internal class Osmode
    {
        /// <summary> 无动作 </summary>
        public const short None = 0;
        /// <summary> 捕捉端点点 </summary>
        public const short END = 1;
        /// <summary> 捕捉中点 </summary>
        public const short MID = 2;
        /// <summary> 捕捉圆或圆弧中心点 </summary>
        public const short CEN = 4;
        /// <summary> 捕捉节点 </summary>
        public const short NOD = 8;
        //* <summary> 捕捉象限点 </summary>
        public const short QUA = 16;
        //* <summary> 捕捉交点 </summary>
        public const short INT = 32;
        /// <summary> 捕捉插入点 </summary>
        public const short INS = 64;
        /// <summary> 捕捉垂足点 </summary>
        public const short PER = 128;
        //* <summary> 捕捉切点 </summary>
        public const short TAN = 256;
        //* <summary> 捕捉最近点 </summary>
        public const short NEA = 512;
        //* <summary> 捕捉清除微小环境 </summary>
        public const short CLEAN = 1024;
        //* <summary> 自动延伸捕捉点 </summary>
        public const short APP = 2048;
        //* <summary> 从前一点画延长线捕捉点 </summary>
        public const short EXT = 4096;
        //* <summary> 捕捉平行点 </summary>
        public const short PAR = 8192;

    }
}
