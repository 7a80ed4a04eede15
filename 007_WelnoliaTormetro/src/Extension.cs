/*
 * Extension helpers that convert GDI bitmaps into WPF BitmapSource objects, read MText and the
 * database's current annotation scale, and map an entity's orientation to one of four quarter-turn
 * Rotation values. A block reference uses its rotation angle. A closed polyline uses the direction
 * of its first edge. The Entity overload dispatches to those two and treats any other type as
 * unrotated.
 */
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Internal;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.EditorInput;
using System.Windows.Interop;
using Rotation = Welnolia.Tormetro.Core.Entity.Rotation;

namespace Welnolia.Tormetro
{
    static class Extension
    {
        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap allocates; the WPF copy no longer needs the
        /// handle once it has been created.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);


        /// <summary>
        /// 位图原样获取位图资源
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            var handle = bitmap.GetHbitmap();
            var bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // If the handle cannot be deleted, this throws instead of returning the converted
            // image.
            if (!DeleteObject(handle))
            {
                throw new Win32Exception();
            }
            return bs;
        }

        /// <summary>
        /// 根据指定的尺寸返回位图资源
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap, Size size)
        {
            var handle = bitmap.GetHbitmap();
            // FromWidthAndHeight scales the copy to the requested size.
            var bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));
            if (!DeleteObject(handle))
            {
                throw new Win32Exception();
            }
            return bs;
        }

        public static string GetText(this MText text)
        {
            return text.Text;
        }

        public static double GetCannoscale(this Database database)
        {
            return database.Cannoscale.Scale;
        }

        public static string GetCannoscaleText(this Database database)
        {
            return database.Cannoscale.Name;
        }

        public static Rotation GetYCTRotation(this BlockReference blockRef)
        {
            // Divides the angle in radians by a quarter turn, rounds, and takes the result mod 4.
            // For example, 3.14 gives 1.999, which rounds to 2; 2π gives 4, which becomes 0.
            return (Rotation)((int)Math.Round(blockRef.Rotation / (Math.PI * 0.5)) % 4);
        }

        public static Rotation GetYCTRotation(this Polyline polyline)
        {
            // Open polylines, or ones whose Closed is not true, count as unrotated.
            if (polyline.Closed != true)
            {
                return Rotation.Rotation0;
            }

            // Only the first edge, from vertex 0 to vertex 1, decides the orientation.
            Point3d p0 = polyline.GetPoint3dAt(0);
            Point3d p1 = polyline.GetPoint3dAt(1);

            double ang = Math.Atan2(p1.Y - p0.Y, p1.X - p0.X);

            // sin(2a) is zero only at multiples of 90 degrees, so any tilted edge falls through to
            // Rotation0.
            if (Math.Abs(Math.Sin(ang * 2)) < 1e-8) // 确定是水平或者垂直方向
            {
                // Atan2 returns a value from -π to π, so the quotient ranges from -2 to 2; adding
                // 4 before the second mod makes it non-negative. For example, an edge pointing
                // down gives -π/2, then -1, then (-1 + 4) % 4 = 3.
                return (Rotation)(((int)Math.Round(ang / (Math.PI * 0.5)) % 4 + 4) % 4);
            }

            return Rotation.Rotation0;
        }

        public static Rotation GetYCTRotation(this Entity entity)
        {
            if (entity is BlockReference)
            {
                return GetYCTRotation(entity as BlockReference);
            }
            else if (entity is Polyline)
            {
                return GetYCTRotation(entity as Polyline);
            }

            return Rotation.Rotation0;
        }


    }
}
