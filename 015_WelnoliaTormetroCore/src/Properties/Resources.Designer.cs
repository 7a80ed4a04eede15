namespace Welnolia.Tormetro.Core.Properties
{
    /// <summary>
    ///     Core 的字符串资源(Resources.resx)
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager(
                        "Welnolia.Tormetro.Core.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///     PDF 打印驱动 pdfplot9.hdi(32位)。驱动文件不在仓库中：空白占位
        /// </summary>
        internal static byte[] pdfplot9_hdi_32
        {
            get { return new byte[0]; }
        }

        /// <summary>
        ///     PDF 打印驱动 pdfplot9.hdi(64位)。驱动文件不在仓库中：空白占位
        /// </summary>
        internal static byte[] pdfplot9_hdi_64
        {
            get { return new byte[0]; }
        }

        internal static string mm
        {
            get { return ResourceManager.GetString("mm", resourceCulture); }
        }

        internal static string xiangsu
        {
            get { return ResourceManager.GetString("xiangsu", resourceCulture); }
        }

        internal static string yingcun
        {
            get { return ResourceManager.GetString("yingcun", resourceCulture); }
        }

        internal static string hengxiang
        {
            get { return ResourceManager.GetString("hengxiang", resourceCulture); }
        }

        internal static string zongxiang
        {
            get { return ResourceManager.GetString("zongxiang", resourceCulture); }
        }

        internal static string mulu
        {
            get { return ResourceManager.GetString("mulu", resourceCulture); }
        }

        internal static string shuzi_quan
        {
            get { return ResourceManager.GetString("shuzi_quan", resourceCulture); }
        }

        internal static string shuzi_daxie_quan
        {
            get { return ResourceManager.GetString("shuzi_daxie_quan", resourceCulture); }
        }

        internal static string zimu_quan
        {
            get { return ResourceManager.GetString("zimu_quan", resourceCulture); }
        }

        internal static string yi
        {
            get { return ResourceManager.GetString("yi", resourceCulture); }
        }

        internal static string er
        {
            get { return ResourceManager.GetString("er", resourceCulture); }
        }

        internal static string san
        {
            get { return ResourceManager.GetString("san", resourceCulture); }
        }

        internal static string si
        {
            get { return ResourceManager.GetString("si", resourceCulture); }
        }

        internal static string wu
        {
            get { return ResourceManager.GetString("wu", resourceCulture); }
        }

        internal static string liu
        {
            get { return ResourceManager.GetString("liu", resourceCulture); }
        }

        internal static string qi
        {
            get { return ResourceManager.GetString("qi", resourceCulture); }
        }

        internal static string ba
        {
            get { return ResourceManager.GetString("ba", resourceCulture); }
        }

        internal static string jiu
        {
            get { return ResourceManager.GetString("jiu", resourceCulture); }
        }

        internal static string shi
        {
            get { return ResourceManager.GetString("shi", resourceCulture); }
        }

        internal static string out_dwg
        {
            get { return ResourceManager.GetString("out_dwg", resourceCulture); }
        }

        internal static string out_dwf
        {
            get { return ResourceManager.GetString("out_dwf", resourceCulture); }
        }

        internal static string out_pdf
        {
            get { return ResourceManager.GetString("out_pdf", resourceCulture); }
        }

        internal static string out_plt
        {
            get { return ResourceManager.GetString("out_plt", resourceCulture); }
        }

        internal static string out_png
        {
            get { return ResourceManager.GetString("out_png", resourceCulture); }
        }

        internal static string out_png2
        {
            get { return ResourceManager.GetString("out_png2", resourceCulture); }
        }

        internal static string out_jpg
        {
            get { return ResourceManager.GetString("out_jpg", resourceCulture); }
        }

        internal static string g_out_dwf
        {
            get { return ResourceManager.GetString("g_out_dwf", resourceCulture); }
        }

        internal static string g_out_pdf
        {
            get { return ResourceManager.GetString("g_out_pdf", resourceCulture); }
        }

        internal static string g_out_png
        {
            get { return ResourceManager.GetString("g_out_png", resourceCulture); }
        }

        internal static string g_out_jpg
        {
            get { return ResourceManager.GetString("g_out_jpg", resourceCulture); }
        }

        internal static string g_out_svg
        {
            get { return ResourceManager.GetString("g_out_svg", resourceCulture); }
        }

        internal static string g_out_pdf_hdi
        {
            get { return ResourceManager.GetString("g_out_pdf_hdi", resourceCulture); }
        }

        internal static string g_out_pdf_thrpart
        {
            get { return ResourceManager.GetString("g_out_pdf_thrpart", resourceCulture); }
        }

        internal static string z_out_dwf
        {
            get { return ResourceManager.GetString("z_out_dwf", resourceCulture); }
        }

        internal static string z_out_pdf
        {
            get { return ResourceManager.GetString("z_out_pdf", resourceCulture); }
        }

        internal static string z_out_png
        {
            get { return ResourceManager.GetString("z_out_png", resourceCulture); }
        }

        internal static string z_out_jpg
        {
            get { return ResourceManager.GetString("z_out_jpg", resourceCulture); }
        }

        internal static string z_out_svg
        {
            get { return ResourceManager.GetString("z_out_svg", resourceCulture); }
        }

        internal static string z_out_eps
        {
            get { return ResourceManager.GetString("z_out_eps", resourceCulture); }
        }

        internal static string COL_INDEX
        {
            get { return ResourceManager.GetString("COL_INDEX", resourceCulture); }
        }

        internal static string COL_ITEM
        {
            get { return ResourceManager.GetString("COL_ITEM", resourceCulture); }
        }

        internal static string COL_NAME
        {
            get { return ResourceManager.GetString("COL_NAME", resourceCulture); }
        }

        internal static string COL_NUMBER
        {
            get { return ResourceManager.GetString("COL_NUMBER", resourceCulture); }
        }

        internal static string COL_FRAMESIZE
        {
            get { return ResourceManager.GetString("COL_FRAMESIZE", resourceCulture); }
        }

        internal static string COL_TUQIAN_FRAMESIZE
        {
            get { return ResourceManager.GetString("COL_TUQIAN_FRAMESIZE", resourceCulture); }
        }

        internal static string COL_FILENAME
        {
            get { return ResourceManager.GetString("COL_FILENAME", resourceCulture); }
        }

        internal static string COL_STATUS
        {
            get { return ResourceManager.GetString("COL_STATUS", resourceCulture); }
        }

        internal static string COL_SPACE
        {
            get { return ResourceManager.GetString("COL_SPACE", resourceCulture); }
        }

        internal static string COL_DATE
        {
            get { return ResourceManager.GetString("COL_DATE", resourceCulture); }
        }

        internal static string COL_SIZE
        {
            get { return ResourceManager.GetString("COL_SIZE", resourceCulture); }
        }

        internal static string COL_LIEBIAO_NO
        {
            get { return ResourceManager.GetString("COL_LIEBIAO_NO", resourceCulture); }
        }

        internal static string COL_FRAMESIZE2
        {
            get { return ResourceManager.GetString("COL_FRAMESIZE2", resourceCulture); }
        }

        internal static string COL_FRAMESIZECODE
        {
            get { return ResourceManager.GetString("COL_FRAMESIZECODE", resourceCulture); }
        }

        internal static string COL_FRAMESIZECODEPLUS
        {
            get { return ResourceManager.GetString("COL_FRAMESIZECODEPLUS", resourceCulture); }
        }

        internal static string COL_FRAMESIZENAME_ZHEJIANG
        {
            get { return ResourceManager.GetString("COL_FRAMESIZENAME_ZHEJIANG", resourceCulture); }
        }

        internal static string COL_FRAMESIZENAME_GANSU
        {
            get { return ResourceManager.GetString("COL_FRAMESIZENAME_GANSU", resourceCulture); }
        }

        internal static string COL_TUZHI_TYPE_ZHEJIANG
        {
            get { return ResourceManager.GetString("COL_TUZHI_TYPE_ZHEJIANG", resourceCulture); }
        }

        internal static string COL_DWG_FILENAME
        {
            get { return ResourceManager.GetString("COL_DWG_FILENAME", resourceCulture); }
        }

        internal static string COL_DWG_ABS_PATH
        {
            get { return ResourceManager.GetString("COL_DWG_ABS_PATH", resourceCulture); }
        }

        internal static string COL_DWG_RELATIVE_PATH
        {
            get { return ResourceManager.GetString("COL_DWG_RELATIVE_PATH", resourceCulture); }
        }
    }
}
