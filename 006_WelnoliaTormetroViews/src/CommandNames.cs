/*
 * Collects the command strings this view layer sends to the CAD host. Each constant is a
 * registered command name, grouped by feature, and GetCommandExecScript turns one into the text
 * that is submitted for execution.
 */
namespace Welnolia.Tormetro.Views
{
    class CommandNames
    {
        #region 打印框命令
        public const string CMD_InsertFrameWCS = "YCT_CRTF_WCS";
        public const string CMD_InsertFrame = "YCT_CRTF";
        public const string CMD_SmartInsertFrame = "YCT_ZNST";
        public const string CMD_SmartInsertFrameDialog = "YCT_ZNSTDHK";
        public const string CMD_ArbitraryInsertFrame = "YCT_RYST";
        public const string CMD_ArbitraryInsertFrameDialog = "YCT_RYSTDHK";
        public const string CMD_SetFrameName = "YCT_SZTMTH";
        public const string CMD_SetFrameName_WCS = "YCT_SZTMTH_WCS";
        #endregion

        #region 统计命令
        public const string CMD_BuildFrameTable = "YCT_SCML";
        #endregion

        #region 批量打印命令
        public const string CMD_BatchPrint = "YCT_PLDY";
        public const string CMD_MutilFileBatchPrint = "YCT_DWJDY";
        public const string CMD_RunMutilFileBatchPrintDialog = "YCT_DWJDYDHK";
        #endregion

        #region 图纸切分
        public const string CMD_Split = "YCT_TZCF";
        #endregion

        #region 选择打印
        public const string CMD_SelectPrint = "YCT_XZDY";
        #endregion

        #region 快速运行命令
        public const string CMD_RunPrintDialog = "YCT_PLDYDHK";
        public const string CMD_RunSplitDialog = "YCT_TZCFHK";
        public const string CMD_RunSelectPrintDialog = "YCT_XZDYDHK";
        #endregion

        #region 打印命令
        public const string CMD_BatchPreview = "YCT_PLYL";
        #endregion

        #region 打印设置
        public const string CMD_PrintSetting = "YCT_DYSZ";
        #endregion

        #region 登录
        public const string CMD_Login = "YCT_DL";
        #endregion

        #region 命令需立即执行3
        public const string CMD_RefreshPrintFrameList = "YCT_SXDYLB";
        public const string CMD_RefreshSelectedPrintFrameList = "YCT_SXXZDYLB";  
        #endregion

        #region CAD官方命令
        /// <summary>
        /// These built-in CAD commands carry their option inline: each newline ends one input as
        /// Enter would, so ZOOM receives its option letter without a further prompt.
        /// </summary>
        public const string CMD_ZoomAll = "ZOOM\nE\n";
        public const string CMD_ZoomWindow = "ZOOM\nW\n";
        #endregion

        #region 快捷命令
        public const string CMD_Shiyongjiaocheng = "YCT_SYJC";
        public const string CMD_QQQun = "YCT_JRQQQ";
        public const string CMD_Share = "YCT_FXYCT";
        #endregion

        /// <summary>
        /// Appends one trailing space to the command. For example, "YCT_DL" becomes "YCT_DL ", and
        /// CMD_ZoomAll ends in its final newline followed by the space. A null command yields just
        /// " ", because string.Format treats a null argument as empty.
        /// </summary>
        public static string GetCommandExecScript(string command)
        {
            return string.Format("{0} ", command);
        }
    }
}
