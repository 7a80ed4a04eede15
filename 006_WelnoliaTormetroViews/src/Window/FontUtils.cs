/*
 * Loads the SimSun font file from the Windows fonts folder into a private in-memory font
 * collection once, when the class is first used, and hands out Font objects preferring that face.
 * If the file cannot be read, the error is swallowed, the collection stays empty, and GetFont then
 * asks for the face by name.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 字体管理工具类
    /// </summary>
    class FontUtils
    {
        private static PrivateFontCollection PFC;
        static FontUtils()
        {
            PFC = new PrivateFontCollection();

            try
            {
                using (Stream s = File.OpenRead("C:\\Windows\\Fonts\\simsun.ttc"))
                {
                    byte[] bs = new byte[s.Length];
                    s.Read(bs, 0, (int)s.Length);
                    s.Close();

                    // The font data is copied to unmanaged memory that stays allocated for the life of the collection.
                    System.IntPtr pFont = Marshal.AllocCoTaskMem(bs.Length);
                    Marshal.Copy(bs, 0, pFont, bs.Length);
                    PFC.AddMemoryFont(pFont, bs.Length);
                }
            }
            catch { }
        }

        /// <summary>
        /// 获取字体
        /// </summary>
        public static Font GetFont(float emSize, FontStyle fontStyle, GraphicsUnit unit = GraphicsUnit.Pixel, byte gdiCharSet = 134)
        {
            // Matches the localized family name first, then the English name case-insensitively,
            // then falls back to the first loaded family.
            foreach (FontFamily item in PFC.Families)
            {
                if (item.Name == "宋体")
                {
                    return new Font("宋体", emSize, fontStyle, unit, gdiCharSet);
                }
            }

            foreach (FontFamily item in PFC.Families)
            {
                if (item.Name.ToLower() == "simsun")
                {
                    return new Font(item.Name, emSize, fontStyle, unit, gdiCharSet);
                }
            }

            if (PFC.Families.Length < 1)
            {
                // With nothing loaded, the font is requested by name from the installed fonts.
                return new Font("宋体", emSize, fontStyle, unit, gdiCharSet);
            }

            return new Font(PFC.Families[0], emSize, fontStyle, unit, gdiCharSet);
        }
    }
}
