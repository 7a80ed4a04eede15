/*
 * Exposes resource strings as static readonly fields, each read from Resources once when the class
 * is first used and never changed here.
 */
using Welnolia.Tormetro.Core.Properties;

namespace Welnolia.Tormetro.Core.Entity
{
    internal class Devices
    {
        /// <summary>
        /// Fields with no prefix form the first group; the G and Z groups below share names such as
        /// DWF, PDF, PNG, JPG and SVG but read different resource entries.
        /// </summary>
        public static readonly string DWG = Resources.out_dwg;

        public static readonly string DWF = Resources.out_dwf;

        public static readonly string PDF = Resources.out_pdf;

        public static readonly string PLT = Resources.out_plt;

        public static readonly string PNG = Resources.out_png;

        public static readonly string PNG2 = Resources.out_png2;

        public static readonly string JPG = Resources.out_jpg;

        public static readonly string GDWF = Resources.g_out_dwf;

        public static readonly string GPDF = Resources.g_out_pdf;

        public static readonly string GPNG = Resources.g_out_png;

        public static readonly string GJPG = Resources.g_out_jpg;

        public static readonly string GSVG = Resources.g_out_svg;
        /// <summary>
        /// 高清
        /// </summary>
        public static readonly string GPDF_HDI = Resources.g_out_pdf_hdi;
        //缩略图
        public static readonly string GPDF_THR = Resources.g_out_pdf_thrpart;

        /// <summary>
        /// The Z group adds EPS and has no HDI or THR variants.
        /// </summary>
        public static readonly string ZDWF = Resources.z_out_dwf;
        public static readonly string ZPDF = Resources.z_out_pdf;
        public static readonly string ZPNG = Resources.z_out_png;
        public static readonly string ZJPG = Resources.z_out_jpg;
        public static readonly string ZSVG = Resources.z_out_svg;
        public static readonly string ZEPS = Resources.z_out_eps;
    }
}
