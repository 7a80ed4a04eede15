namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Object snap mode bits; each value is a separate power of two, so modes combine with bitwise
    /// OR, e.g. END | MID | INT = 35.
    /// </summary>
    internal class Osmode
    {
        /// <summary>
        ///  无
        /// </summary>
        public const short None = 0;

        /// <summary>
        /// 端点， 在距离光标拾取点最近的可见线条的端点上对齐。
        /// </summary>
        public const short END = 1;

        /// <summary>
        /// 中点， 在距离光标拾取点最近的可见线条的中点上对齐。
        /// </summary>
        public const short MID = 2;

        /// <summary>
        /// 圆心， 在最靠近光标拾取点的弧线、 圆、椭圆或椭圆弧的中心上对齐。
        /// </summary>
        public const short CEN = 4;

        /// <summary>
        /// 节点， 在多段线、 线或圆弧顶部最靠近光标拾取点的点上对齐。
        /// </summary>
        public const short NOD = 8;

        /// <summary>
        /// 象限点， 在弧线、 圆或椭圆上距离光标拾取点最近的象限点上对齐。
        ///  ( 圆弧、 圆或椭圆的0、 90、 180 和270。 度点）。
        /// </summary>
        public const short QUA = 16;

        /// <summary>
        /// 交点， 在可见线条的交点上对齐。
        /// </summary>
        public const short INT = 32;

        /// <summary>
        /// 插入点， 在文本或块的定位点上对齐。
        /// </summary>
        public const short INS = 64;

        /// <summary>
        /// 垂点， 与对象垂直对齐， 以创建90 度角。
        /// </summary>
        public const short PER = 128;

        /// <summary>
        ///  切点， 对选定对象创建切线。
        /// </summary>
        public const short TAN = 256;

        /// <summary>
        ///  最近点， 在距离光标拾取点最近的一个对象上对齐。
        /// </summary>
        public const short NEA = 512;

        /// <summary>
        /// 禁止对象捕捉。 功能键<F3> ( 打开或关闭） 不会影响该模式。
        /// </summary>
        public const short CLEAN = 1024;

        /// <summary>
        /// 外观交点 ／虚拟相交， 在实际上不相交， 但其在三维空间的不同视图中可能显示为相交的两条线之间对齐。
        /// 例如， 使用此选项可以捕捉显示在俯视图中的交点。
        /// </summary>
        public const short APP = 2048;

        /// <summary>
        ///  延伸点， 当光标在对象的端点移动时， 所显示的虚线路径上对齐。
        ///  拾取一次端点之后， 使用该选项可以跟踪到端点的虚线上。
        /// </summary>
        public const short EXT = 4096;

        /// <summary>
        /// 平行线， 将选定路径的第一个点限制在与另一线性对象平行的方向上。
        /// </summary>
        public const short PAR = 8192;
    }
}
