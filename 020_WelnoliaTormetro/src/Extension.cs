/*
 * Extension helpers that convert a GDI bitmap to a WPF BitmapSource, wrap MText and database
 * annotation-scale values in thin accessors, and snap the rotation of block references and closed
 * polylines to quarter turns as Rotation values.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Welnolia.Tormetro.Core.Entity;
using Autodesk.AutoCAD.Geometry;

namespace Welnolia.Tormetro
{
    internal static class Extension
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// GetHbitmap hands a new GDI handle to the caller, so it is freed with DeleteObject once
        /// the BitmapSource exists. If the free fails, a Win32Exception is thrown.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            var hBitmap = bitmap.GetHbitmap();
            var result = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return result;
        }
        /// <summary>
        /// Same as the overload above, but the source is sized to the given width and height.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap, System.Drawing.Size size)
        {
            var hBitmap = bitmap.GetHbitmap();
            var result = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return result;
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

        /// <summary>
        /// Converts radians to quarter turns, rounds, then takes the remainder of 4. For example, a
        /// rotation of 3π/2 gives 3, and 2π gives 4, which wraps to 0.
        /// </summary>
        public static Rotation GetYCTRotation(this BlockReference blockRef)
        {
            return (Rotation)((int)Math.Round(blockRef.Rotation / Math.PI * 2) % 4);
        }

        /// <summary>
        /// Uses the direction of the first edge, from vertex 0 to vertex 1, so the polyline needs
        /// at least two vertices. Open polylines, and edges not on a multiple of 90 degrees, return
        /// NONE.
        /// </summary>
        public static Rotation GetYCTRotation(this Polyline polyline)
        {
            if (!polyline.Closed) return Rotation.NONE;
            Point3d pt1 = polyline.GetPoint3dAt(0);
            Point3d pt2 = polyline.GetPoint3dAt(1);
            double rote = Math.Atan2(pt2.Y - pt1.Y, pt2.X - pt1.X);
            // sin(2θ) is zero exactly when θ is a multiple of π/2; the 1E-8 tolerance absorbs
            // floating-point error.
            if (Math.Abs(Math.Sin(rote * 2)) < 1E-8) //角度是PI/2的整数倍
            {
                // Adding 4 before the final remainder maps negative counts into 0..3. An edge
                // pointing straight down has angle -π/2, which gives -1, and (-1 + 4) % 4 = 3.
                return (Rotation)((((int)Math.Round(rote / Math.PI * 2) % 4) + 4) % 4); //为正数
            }
            return Rotation.NONE;
        }

        /// <summary>
        /// Entity types other than block references and polylines return NONE.
        /// </summary>
        public static Rotation GetYCTRotation(this Entity entity)
        {
            if (entity is BlockReference) return GetYCTRotation(entity as BlockReference);
            if (entity is Polyline) return GetYCTRotation(entity as Polyline);
            return Rotation.NONE;
        }


    }
}
