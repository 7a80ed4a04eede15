/*
 * Gives static access to strings and images in the ZwMigRes.dll resource library. Constructing an
 * instance with a language flag points the resource center at that language's folder and loads the
 * library into the shared static field. Every static getter reads that field and returns an empty
 * string or null until a constructor has run. A later construction replaces the library for all
 * callers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZwRibbonBase;

namespace WelroVex
{
    /// <summary>
    /// 安装程序资源句柄实现文件.
    /// 从dll中获取资源
    /// </summary>
    public class MigResourceUtil
    {
        protected static IResource mMigResDll = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sLang"> 语言Flag.</param>
        public MigResourceUtil(string sLang)
        {
            ZwWpfHelp.m_ResCenter.SetResourceFilesDirectory(sLang);
            mMigResDll = ZwWpfHelp.m_ResCenter.CreateResourceLibrary("ZwMigRes.dll",
                true, "ZwMigRes");
        }

        public static string GetString(string sResId)
        {
            if (mMigResDll == null)
                return "";
            return mMigResDll.getResourceString(sResId);
        }

        public static Icon GetIcon(string sID, Size sSize)
        {
            if (mMigResDll == null)
                return null;
            return mMigResDll.getResourceIcon(sID, sSize) as Icon;
        }

        public static Bitmap GetBitmap(string sID, Size sSize)
        {
            if (mMigResDll == null)
                return null;
            return mMigResDll.getResourceBitmap(sID, sSize) as Bitmap;
        }

        public static ImageSource GetWpfIco(string icoName)
        {
            if (mMigResDll == null)
            {
                return null;
            }

            // Icons are always fetched at 16 by 16 here, and a result that is not an ImageSource
            // comes back as null.
            var iconSource = mMigResDll.getResourceIcon(icoName, new Size(16, 16));

            var imageSource = iconSource as ImageSource;

            return imageSource;
        }

        public static object GetObject(string resName)
        {
            if (mMigResDll == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(resName))
            {
                return null;
            }

            return mMigResDll.getResourceString(resName);
        }


        public static BitmapSource GetBitmapSource(string sID, Size sSize)
        {
            var bitmap = GetBitmap(sID, sSize);
            if (bitmap == null)
            {
                return null;
            }

            // GetHbitmap creates a new GDI bitmap handle that the caller owns. It is freed after
            // WPF copies the pixels into the BitmapSource, and leaving out DeleteObject would leak
            // one GDI object per call.
            var hBitmap = bitmap.GetHbitmap();
            if (hBitmap == IntPtr.Zero)
            {
                return null;
            }

            var bitMapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero,
                System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            DeleteObject(hBitmap);
            return bitMapSource;
        }

        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);
    }
}
