using System;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    /// 图框读取进度
    /// </summary>
    internal delegate void FrameReadProgress(FrameReadProgressEventArgs args);

    /// <summary>
    /// 图框尺寸枚举
    /// </summary>
    internal enum FrameSize
    {
        /// <summary>
        /// Members A0 to A4 take the implicit values 0 to 4, so inserting a size between them
        /// shifts every stored number after it.
        /// </summary>
        A0,
        A1,
        A2,
        A3,
        A4,
        /// <summary>
        /// Custom is pinned at 999 so new standard sizes can be appended before it without changing
        /// its stored value.
        /// </summary>
        Custom = 999
    }


    /// <summary>
    /// 图框图元类型
    /// </summary>
    internal enum FrameType
    {
        /// <summary>
        /// 点标记
        /// </summary>
        Block,
        /// <summary>
        /// 矩形
        /// </summary>
        BlockRect,
        /// <summary>
        /// 块
        /// </summary>
        BlockBlock
    }

    /// <summary>
    /// 旋转枚举
    /// </summary>
    internal enum Rotation
    {
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    /// <summary>
    /// 打印范围枚举
    /// </summary>
    internal enum PrintRange
    {
        /// <summary>
        /// 出图当前空间
        /// </summary>
        Current,
        /// <summary>
        /// 出图全部布局
        /// </summary>
        AllLayout,
        /// <summary>
        /// 模型和全部布局
        /// </summary>
        ModelAndLayout
    }

    /// <summary>
    /// 文字识别方式
    /// 拾取图框
    /// 按属性名
    /// 按图层名
    /// 按范围
    /// </summary>
    internal enum WenziShibieFangshi{
    SelectFrame,
    Att,
    Layer,
    Blend
    }

    /// <summary>
    /// Flags lets values be combined with bitwise OR, so every member must stay a distinct power of
    /// two and None must stay zero.
    /// </summary>
    [Flags]
    internal enum FrameRounding
    {
        None = 0,
        Nearest = 1, // 四舍五入（标准）
        Down = 2,    // 向下取整（Floor）
        Up = 4,      // 向上取整（Ceiling）
        LegacyFixed = 8 // 旧版固定小数
    }

    /// <summary>
    /// Scale modes are numbered implicitly from zero, so reordering changes the meaning of any
    /// persisted value.
    /// </summary>
    internal enum FrameScaleMode
    {
        Any,
        Standard,
        Standard10,
        Standard5
    }

    internal enum FrameSizeCalcMode
    {
        Rounding,
        RoundUp,
        RoundDown,
        Standard
    }

    /// <summary>
    /// The anchor names read as corners left-top, right-top, left-bottom and right-bottom; new
    /// anchors go at the end to keep existing numbers.
    /// </summary>
    internal enum FrameTextRectSettingAnthor
    {
        LT,
        RT,
        LB,
        RB
    }

    /// <summary>
    /// Default keeps value zero, so an uninitialized field of this type falls back to it.
    /// </summary>
    internal enum IndexBuildRule
    {
        Default,
        LRTB,
        TBLR,
        LRBT,
        BTLR

    }
}
