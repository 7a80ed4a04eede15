/*
 * Reads the SimSun collection file from the Windows fonts folder into a private font collection
 * once, and builds fonts that prefer that face.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 解决字体问题
    /// </summary>
    class FontUtils
    {
        /// <summary>
        /// Stays empty if the file cannot be read, because the static constructor swallows every
        /// exception.
        /// </summary>
        private static PrivateFontCollection PFC;

        static FontUtils()
        {
            PFC = new PrivateFontCollection();
            string path = "C:\\Windows\\Fonts\\simsun.ttc";
            try
            {
                using (Stream s = File.OpenRead(path))
                {
                    byte[] arrFont = new byte[s.Length];
                    s.Read(arrFont, 0, (int)s.Length);
                    s.Close();
                    // The font data is copied to unmanaged memory that stays allocated for the life of the collection.
                    IntPtr p = Marshal.AllocCoTaskMem(arrFont.Length);
                    Marshal.Copy(arrFont, 0, p, arrFont.Length);
                    PFC.AddMemoryFont(p, arrFont.Length);
                }
            }
            catch { }
        }

        /// <summary>
        /// Tries, in order, a family named 宋体, then a family named simsun in any letter case, then
        /// the name 宋体 again if the collection is empty, and finally the collection's first family.
        /// The first three cases build the font by name, not from the loaded family object. The
        /// default unit is Pixel, so emSize is measured in pixels.
        /// </summary>
        public static Font GetFont(float emSize, FontStyle fontStyle, GraphicsUnit unit = GraphicsUnit.Pixel, byte gdiCharSet = 0x86)
        {
            foreach (FontFamily font in PFC.Families)
            {
                if (font.Name == "宋体")
                {
                    return new Font("宋体", emSize, fontStyle, unit, gdiCharSet);
                }
            }

            foreach (FontFamily font in PFC.Families)
            {
                if (font.Name.ToLower() == "simsun")
                {
                    return new Font(font.Name, emSize, fontStyle, unit, gdiCharSet);
                }
            }

            if (PFC.Families.Length < 1)
            {
                return new Font("宋体", emSize, fontStyle, unit, gdiCharSet);
            }

            return new Font(PFC.Families[0], emSize, fontStyle, unit, gdiCharSet);
        }
    }
}
