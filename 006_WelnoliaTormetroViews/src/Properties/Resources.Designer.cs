// The strongly typed access to Resources.resx (strings, the _4 picture); the other pictures come from the
// embedded files under Resources/ through ViewAssets.
namespace Welnolia.Tormetro.Views.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Welnolia.Tormetro.Views.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string AdaptFramName => ResourceManager.GetString("AdaptFramName", Culture);
        internal static string AddCostumFrame => ResourceManager.GetString("AddCostumFrame", Culture);
        internal static string Cancel => ResourceManager.GetString("Cancel", Culture);
        internal static string ChongmingTips => ResourceManager.GetString("ChongmingTips", Culture);
        internal static string CleanFrameFail => ResourceManager.GetString("CleanFrameFail", Culture);
        internal static string CleanFrameSucc => ResourceManager.GetString("CleanFrameSucc", Culture);
        internal static string CleanFrameTip => ResourceManager.GetString("CleanFrameTip", Culture);
        internal static string CustomFileNameTips => ResourceManager.GetString("CustomFileNameTips", Culture);
        internal static string CustomFileNameTipsChongmingTips => ResourceManager.GetString("CustomFileNameTipsChongmingTips", Culture);
        internal static string DEVICE_NO_SUPPORT_SETTING_TIPS => ResourceManager.GetString("DEVICE_NO_SUPPORT_SETTING_TIPS", Culture);
        internal static string DefaultOutDir => ResourceManager.GetString("DefaultOutDir", Culture);
        internal static string DwgSaveTip => ResourceManager.GetString("DwgSaveTip", Culture);
        internal static string Frame => ResourceManager.GetString("Frame", Culture);
        internal static string FrameNameChongfu => ResourceManager.GetString("FrameNameChongfu", Culture);
        internal static string FrameNameTip => ResourceManager.GetString("FrameNameTip", Culture);
        internal static string FrameSizeTip => ResourceManager.GetString("FrameSizeTip", Culture);
        internal static string Landscape => ResourceManager.GetString("Landscape", Culture);
        internal static string LoginFail => ResourceManager.GetString("LoginFail", Culture);
        internal static string MustInputFrameName => ResourceManager.GetString("MustInputFrameName", Culture);
        internal static string NonStardandFrameTip => ResourceManager.GetString("NonStardandFrameTip", Culture);
        internal static string OutFileExists => ResourceManager.GetString("OutFileExists", Culture);
        internal static string OutFileMergeTips => ResourceManager.GetString("OutFileMergeTips", Culture);
        internal static string OutFileNameCheckTip => ResourceManager.GetString("OutFileNameCheckTip", Culture);
        internal static string OutFileNameSettingError => ResourceManager.GetString("OutFileNameSettingError", Culture);
        internal static string OutPathVarCheckFial => ResourceManager.GetString("OutPathVarCheckFial", Culture);
        internal static string Portrait => ResourceManager.GetString("Portrait", Culture);
        internal static string PrintChongfuFileNameTip => ResourceManager.GetString("PrintChongfuFileNameTip", Culture);
        internal static string PrintConfigNotFound => ResourceManager.GetString("PrintConfigNotFound", Culture);
        internal static string RemoveFrameTip => ResourceManager.GetString("RemoveFrameTip", Culture);
        internal static string RemoveFrameXunwen => ResourceManager.GetString("RemoveFrameXunwen", Culture);
        internal static string RestartCADTip => ResourceManager.GetString("RestartCADTip", Culture);
        internal static string RevertError => ResourceManager.GetString("RevertError", Culture);
        internal static string RevertTip => ResourceManager.GetString("RevertTip", Culture);
        internal static string RotationError => ResourceManager.GetString("RotationError", Culture);
        internal static string SaveError => ResourceManager.GetString("SaveError", Culture);
        internal static string ScaleTip => ResourceManager.GetString("ScaleTip", Culture);
        internal static string SetDeviceFormatTip => ResourceManager.GetString("SetDeviceFormatTip", Culture);
        internal static string SetPrintStyleFormatTip => ResourceManager.GetString("SetPrintStyleFormatTip", Culture);
        internal static string StartNumberError => ResourceManager.GetString("StartNumberError", Culture);
        internal static string Total => ResourceManager.GetString("Total", Culture);
        internal static string TuMingTuhao => ResourceManager.GetString("TuMingTuhao", Culture);
        internal static string TypeTip => ResourceManager.GetString("TypeTip", Culture);
        internal static string about => ResourceManager.GetString("about", Culture);
        internal static string add => ResourceManager.GetString("add", Culture);
        internal static string arbitrary_insert_frame => ResourceManager.GetString("arbitrary_insert_frame", Culture);
        internal static string arbitrary_insert_frame_description => ResourceManager.GetString("arbitrary_insert_frame_description", Culture);
        internal static string baseFrame => ResourceManager.GetString("baseFrame", Culture);
        internal static string batch_plot => ResourceManager.GetString("batch_plot", Culture);
        internal static string batch_print => ResourceManager.GetString("batch_print", Culture);
        internal static string buildQrcodeError => ResourceManager.GetString("buildQrcodeError", Culture);
        internal static string cancel1 => ResourceManager.GetString("cancel1", Culture);
        internal static string cantFindFrameByIndex => ResourceManager.GetString("cantFindFrameByIndex", Culture);
        internal static string close => ResourceManager.GetString("close", Culture);
        internal static string confirm => ResourceManager.GetString("confirm", Culture);
        internal static string copy_download_url => ResourceManager.GetString("copy_download_url", Culture);
        internal static string degree => ResourceManager.GetString("degree", Culture);
        internal static string download_lable => ResourceManager.GetString("download_lable", Culture);
        internal static string download_page => ResourceManager.GetString("download_page", Culture);
        internal static string dwg_split_test => ResourceManager.GetString("dwg_split_test", Culture);
        internal static string error_filename => ResourceManager.GetString("error_filename", Culture);
        internal static string extent => ResourceManager.GetString("extent", Culture);
        internal static string firstColumnCellHasProblem => ResourceManager.GetString("firstColumnCellHasProblem", Culture);
        internal static string folderPathInvalid => ResourceManager.GetString("folderPathInvalid", Culture);
        internal static string frameReadProgressFormat => ResourceManager.GetString("frameReadProgressFormat", Culture);
        internal static string getQrcodeFial => ResourceManager.GetString("getQrcodeFial", Culture);
        internal static string insert_frame => ResourceManager.GetString("insert_frame", Culture);
        internal static string jiaruqqqun => ResourceManager.GetString("jiaruqqqun", Culture);
        internal static string licenseConfigError => ResourceManager.GetString("licenseConfigError", Culture);
        internal static string loadding => ResourceManager.GetString("loadding", Culture);
        internal static string login => ResourceManager.GetString("login", Culture);
        internal static string logined => ResourceManager.GetString("logined", Culture);
        internal static string main_menu_name => ResourceManager.GetString("main_menu_name", Culture);
        internal static string mulitFileMenuTips => ResourceManager.GetString("mulitFileMenuTips", Culture);
        internal static string mulu => ResourceManager.GetString("mulu", Culture);
        internal static string mustInputVerifyCode => ResourceManager.GetString("mustInputVerifyCode", Culture);
        internal static string mustSelectOneMore => ResourceManager.GetString("mustSelectOneMore", Culture);
        internal static string must_select_frame_type => ResourceManager.GetString("must_select_frame_type", Culture);
        internal static string mutil_file_batch_print => ResourceManager.GetString("mutil_file_batch_print", Culture);
        internal static string newFrame => ResourceManager.GetString("newFrame", Culture);
        internal static string no_format_tip => ResourceManager.GetString("no_format_tip", Culture);
        internal static string notReadFrame => ResourceManager.GetString("notReadFrame", Culture);
        internal static string open => ResourceManager.GetString("open", Culture);
        internal static string paperScale => ResourceManager.GetString("paperScale", Culture);
        internal static string pl_select_one => ResourceManager.GetString("pl_select_one", Culture);
        internal static string pl_select_only_one => ResourceManager.GetString("pl_select_only_one", Culture);
        internal static string please_select_yct_frame => ResourceManager.GetString("please_select_yct_frame", Culture);
        internal static string plot => ResourceManager.GetString("plot", Culture);
        internal static string ploting => ResourceManager.GetString("ploting", Culture);
        internal static string printSetting => ResourceManager.GetString("printSetting", Culture);
        internal static string print_error_tip1 => ResourceManager.GetString("print_error_tip1", Culture);
        internal static string print_format_setting_tip => ResourceManager.GetString("print_format_setting_tip", Culture);
        internal static string print_setting => ResourceManager.GetString("print_setting", Culture);
        internal static string qrcodeLoading => ResourceManager.GetString("qrcodeLoading", Culture);
        internal static string rotate => ResourceManager.GetString("rotate", Culture);
        internal static string save_print_wait => ResourceManager.GetString("save_print_wait", Culture);
        internal static string selectFrame => ResourceManager.GetString("selectFrame", Culture);
        internal static string selectNameAndSize => ResourceManager.GetString("selectNameAndSize", Culture);
        internal static string select_print => ResourceManager.GetString("select_print", Culture);
        internal static string set_frame_name => ResourceManager.GetString("set_frame_name", Culture);
        internal static string set_frame_name_description => ResourceManager.GetString("set_frame_name_description", Culture);
        internal static string share => ResourceManager.GetString("share", Culture);
        internal static string share_description => ResourceManager.GetString("share_description", Culture);
        internal static string share_downloadurl => ResourceManager.GetString("share_downloadurl", Culture);
        internal static string share_qr => ResourceManager.GetString("share_qr", Culture);
        internal static string shiyongjiaochneg => ResourceManager.GetString("shiyongjiaochneg", Culture);
        internal static string smartResultFormat => ResourceManager.GetString("smartResultFormat", Culture);
        internal static string smartResultSuccessFormat => ResourceManager.GetString("smartResultSuccessFormat", Culture);
        internal static string smart_insert_frame => ResourceManager.GetString("smart_insert_frame", Culture);
        internal static string smart_insert_frame_description => ResourceManager.GetString("smart_insert_frame_description", Culture);
        internal static string split => ResourceManager.GetString("split", Culture);
        internal static string split_fial => ResourceManager.GetString("split_fial", Culture);
        internal static string success => ResourceManager.GetString("success", Culture);
        internal static string tip => ResourceManager.GetString("tip", Culture);
        internal static string tip1 => ResourceManager.GetString("tip1", Culture);
        internal static string unselect_yct_frame => ResourceManager.GetString("unselect_yct_frame", Culture);
        internal static string userStopPrint => ResourceManager.GetString("userStopPrint", Culture);
        internal static string verifyCodeError => ResourceManager.GetString("verifyCodeError", Culture);
        internal static string verifyCodeMaxTimes => ResourceManager.GetString("verifyCodeMaxTimes", Culture);
        internal static string xunwen => ResourceManager.GetString("xunwen", Culture);

        internal static Bitmap _4 => (Bitmap)ResourceManager.GetObject("_4", Culture);
        internal static Icon logo => ViewAssets.CreateLogoIcon();
        internal static Bitmap pen => ViewAssets.CreatePenBitmap();
        internal static Bitmap reset => ViewAssets.CreateResetBitmap();
        internal static Bitmap up => ViewAssets.CreateUpBitmap();
        internal static Bitmap down => ViewAssets.CreateDownBitmap();
        internal static Bitmap 分享 => ViewAssets.CreateShareBitmap();
    }
}
