/*
 * Turns the rotation settings into a clockwise angle of 0, 90, 180 or 270. A fixed angle is
 * snapped to a quarter turn. Landscape and portrait modes rotate only when the paper's orientation
 * differs from the wanted one, and the direction comes from the setting or, in auto, from the
 * frame rotation.
 */
using System;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Plotter
{
    /// <summary>
    ///     输出转向：按设置算出打印结果需要再顺时针转多少度(0/90/180/270)
    /// </summary>
    internal static class PlotRotationPolicy
    {
        /// <summary>不转向</summary>
        public const int ModeNone = 0;
        /// <summary>转为横向</summary>
        public const int ModeLandscape = 1;
        /// <summary>转为纵向</summary>
        public const int ModePortrait = 2;
        /// <summary>按指定角度</summary>
        public const int ModeAngle = 3;

        /// <summary>自动选择方向</summary>
        public const int DirectionAuto = 0;
        /// <summary>顺时针</summary>
        public const int DirectionClockwise = 1;
        /// <summary>逆时针</summary>
        public const int DirectionCounterClockwise = 2;

        /// <param name="mode">YCTSettings.PdfXuanzhuan</param>
        /// <param name="direction">YCTSettings.PdfXuanzhuanFangxiang</param>
        /// <param name="angle">YCTSettings.PlotRotationAngle，指定角度时使用</param>
        /// <param name="frameRotation">图框在图中的方向，自动方向时转回正向</param>
        /// <param name="isA4">A4 图幅按纵向出图，横向设置对它不生效</param>
        /// <param name="width">纸张宽(打印旋转之后)</param>
        /// <param name="height">纸张高(打印旋转之后)</param>
        public static int GetClockwiseDegrees(int mode, int direction, int angle, Rotation frameRotation, bool isA4,
            double width, double height)
        {
            if (mode == ModeAngle)
            {
                // Rounds to the nearest quarter turn using banker's rounding and folds the result
                // into 0..359. For example, 100 gives 90, 135 gives 180, 45 gives 0, and -90 gives
                // (-90 + 360) % 360 = 270.
                int degrees = ((int)Math.Round(angle / 90.0) * 90 % 360 + 360) % 360;
                // Counter-clockwise turns the same amount the other way, so 90 becomes 270.
                return direction == DirectionCounterClockwise ? (360 - degrees) % 360 : degrees;
            }
            if (mode != ModeLandscape && mode != ModePortrait)
            {
                return 0;
            }
            bool wantLandscape = mode == ModeLandscape && !isA4;
            // Square paper never rotates. Width 297 and height 210 with landscape wanted already
            // match, so this returns 0.
            if (width == height || (width > height) == wantLandscape)
            {
                return 0;
            }
            if (direction == DirectionClockwise) return 90;
            // Any direction value other than clockwise or counter-clockwise, not only
            // DirectionAuto, falls through to the automatic choice.
            if (direction == DirectionCounterClockwise) return 270;
            // 自动：图框逆时针转了270°(即顺时针90°)时逆时针转回，其余顺时针
            return frameRotation == Rotation.Rotation270 ? 270 : 90;
        }
    }
}
