/*
 * Extension methods that turn GDI+ bitmaps into WPF BitmapSource objects and read values from
 * GrxCAD objects: the MText text, the database annotation scale value and name, and a quarter-turn
 * Rotation for entities. Both bitmap methods ask for a GDI bitmap handle, copy it into a
 * BitmapSource and then free the handle through gdi32 DeleteObject. The Entity overload sends
 * block references and polylines to their own overloads and returns Rotation0 for every other
 * type.
 */
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro
{
    static class Extension
    {
        /// <summary>
        /// Frees the GDI bitmap handle returned by GetHbitmap, which the garbage collector does not
        /// release.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// 转成WPF的位图
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapSource(
            this System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap creates a new GDI object on every call, so it has to be deleted below or
            // it leaks.
            IntPtr hBitmap = bitmap.GetHbitmap();
            var wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // A failed delete throws even though the BitmapSource was already created.
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return wpfBitmap;
        }

        /// <summary>
        /// 转成WPF的位图
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapSource(
            this System.Drawing.Bitmap bitmap, System.Drawing.Size size)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            // FromWidthAndHeight scales the copied image to the requested size.
            var wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return wpfBitmap;
        }


        /// <summary>
        /// 从MText里获取Text
        /// </summary>
        /// <param name="mText"></param>
        /// <returns></returns>
        public static String GetText(this MText mText)
        {
            return mText.Text;
        }

        /// <summary>
        /// 获取比例
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public static double GetCannoscale(this Database database)
        {
            return database.Cannoscale.Scale;
        }

        /// <summary>
        /// 获取比例的文本
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public static String GetCannoscaleText(this Database database)
        {
            return database.Cannoscale.Name;
        }

        /// <summary>
        /// 快捷的获取块参的旋转角度
        /// </summary>
        /// <param name="blockRef"></param>
        /// <returns></returns>
        public static Rotation GetYCTRotation(this BlockReference blockRef)
        {
            // Divides the angle by π/2, rounds it to the nearest quarter turn and wraps it modulo
            // 4. For example, π gives 2, and an angle that rounds to 4 (about 2π) wraps to 0.
            return (Rotation)((int)Math.Round(blockRef.Rotation / Math.PI * 2) % 4);
        }

        /// <summary>
        /// 快捷的获取多段线的旋转角度
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static Rotation GetYCTRotation(this Polyline polyline)
        {
            // An open polyline is always reported as unrotated.
            if(!polyline.Closed)
            {
                return Rotation.Rotation0;
            }

            // Only the direction of the first segment decides the rotation.
            Point3d spt = polyline.GetPoint3dAt(0), ept = polyline.GetPoint3dAt(1);
            var angle = Math.Atan2(ept.Y - spt.Y, ept.X - spt.X);
            // sin(2θ) is zero only at multiples of π/2, so only a first segment that lies along an
            // axis, within this tolerance, counts as rotated. Any other angle falls through to
            // Rotation0.
            if (Math.Abs(Math.Sin(angle * 2)) < 0.00000001)
            {
                // Atan2 returns values from −π to π, so the quotient ranges from −2 to 2, and
                // adding 4 before the second modulo maps it into 0..3. For example, a downward
                // segment gives −π/2 → −1 → 3, and −π gives −2 → 2.
                return (Rotation)(((int)Math.Round(angle / (Math.PI / 2)) % 4 + 4) % 4);
            }
            return Rotation.Rotation0;
        }

        /// <summary>
        /// 快捷的获取实体的旋转角度
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static Rotation GetYCTRotation(this Entity entity)
        {
            if (entity is BlockReference)
            {
                return ((entity as BlockReference).GetYCTRotation());
            }
            else if (entity is Polyline)
            {
                return ((entity as Polyline).GetYCTRotation());
            }
            else
            {
                return Rotation.Rotation0;
            }
        }
    }
}
