/*
 * Gives sheet sizes in millimetres for the frames handled here, and reports whether the TArch
 * setup path can be found. TryGet looks up the landscape A0–A4 base size and widens only the long
 * side by eighths according to the extent. IsInstalled treats any failure of the path lookup as
 * not installed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Install;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     天正图框的尺寸：加长宽度向下取整，与标准表可能相差1~2mm
    /// </summary>
    internal static class TangentFrameSizes
    {
        private static readonly Dictionary<FrameSize, Size> BaseSizes = new Dictionary<FrameSize, Size>
        {
            { FrameSize.A0, new Size(1189, 841) },
            { FrameSize.A1, new Size(841, 594) },
            { FrameSize.A2, new Size(594, 420) },
            { FrameSize.A3, new Size(420, 297) },
            { FrameSize.A4, new Size(297, 210) }
        };

        public static bool TryGet(FrameSize size, FrameExtent extent, out Size measurement)
        {
            Size baseSize;
            // Custom extents and sizes outside A0–A4 have no table entry, so measurement is
            // Size.Empty and the result is false.
            if (extent == FrameExtent.Custom || !BaseSizes.TryGetValue(size, out baseSize))
            {
                measurement = Size.Empty;
                return false;
            }
            // Each extent step adds an eighth of the base width, then floors it. For A1 with an
            // extent whose value is 2: floor(841 × 1.25) = floor(1051.25) = 1051, giving 1051 ×
            // 594.
            measurement = new Size((int)Math.Floor(baseSize.Width * (1 + (int)extent / 8.0)), baseSize.Height);
            return true;
        }

        /// <summary>
        ///     本机是否安装了天正
        /// </summary>
        public static bool IsInstalled()
        {
            try
            {
                return TchHelper.GetTArchSetupPath().Length > 0;
            }
            catch (Exception ex)
            {
                Logger.Default.Debug("TangentFrameSizes.IsInstalled", ex);
                return false;
            }
        }
    }
}
