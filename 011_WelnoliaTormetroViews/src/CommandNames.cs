namespace Welnolia.Tormetro.Views
{
    /// <summary>
    /// 命令名称
    /// </summary>
    class CommandNames
    {
        /// <summary>
        /// 插入绘图框
        /// </summary>
        public const string CMD_InsertFrameWCS = "YCT_CRTF_WCS";
        /// <summary>
        /// 插入绘图框
        /// </summary>
        public const string CMD_InsertFrame = "YCT_CRTF";
        /// <summary>
        /// 智能插入绘图框
        /// </summary>
        public const string CMD_SmartInsertFrame = "YCT_ZNST";
        /// <summary>
        /// 智能插入绘图框对话框
        /// </summary>
        public const string CMD_SmartInsertFrameDialog = "YCT_ZNSTDHK";

        /// <summary>
        /// 任意插入绘图框
        /// </summary>
        public const string CMD_ArbitraryInsertFrame = "YCT_RYST";

        /// <summary>
        /// 任意插入绘图框对话框
        /// </summary>
        public const string CMD_ArbitraryInsertFrameDialog = "YCT_RYSTDHK";

        /// <summary>
        /// 设置图名
        /// </summary>
        public const string CMD_SetFrameName = "YCT_SZTMTH";

        /// <summary>
        /// 设置图名WCS
        /// </summary>
        public const string CMD_SetFrameName_WCS = "YCT_SZTMTH_WCS";

        /// <summary>
        /// 生成目录
        /// </summary>
        public const string CMD_BuildFrameTable = "YCT_SCML";
        /// <summary>
        /// 批量打印
        /// </summary>
        public const string CMD_BatchPrint = "YCT_PLDY";
        /// <summary>
        /// 全部打印图纸
        /// </summary>
        public const string CMD_MutilFileBatchPrint = "YCT_DWJDY";
        /// <summary>
        /// 运行全部打印图纸对话框
        /// </summary>
        public const string CMD_RunMutilFileBatchPrintDialog = "YCT_DWJDYDHK";
        /// <summary>
        /// 图纸重分
        /// </summary>
        public const string CMD_Split = "YCT_TZCF";
        /// <summary>
        /// 选中绘图框打印
        /// </summary>
        public const string CMD_SelectPrint = "YCT_XZDY";
        /// <summary>
        /// 绘图框打印对话框
        /// </summary>
        public const string CMD_RunPrintDialog = "YCT_PLDYDHK";
        /// <summary>
        /// 图纸重分对话框
        /// </summary>
        public const string CMD_RunSplitDialog = "YCT_TZCFHK";
        /// <summary>
        /// 选中绘图框打印对话框
        /// </summary>
        public const string CMD_RunSelectPrintDialog = "YCT_XZDYDHK";
        /// <summary>
        /// 批量预览
        /// </summary>
        public const string CMD_BatchPreview = "YCT_PLYL";
        /// <summary>
        /// 打印设置
        /// </summary>
        public const string CMD_PrintSetting = "YCT_DYSZ";
        /// <summary>
        /// 登录
        /// </summary>
        public const string CMD_Login = "YCT_DL";
        /// <summary>
        /// 刷新打印设置窗口
        /// </summary>
        public const string CMD_RefreshPrintFrameList = "YCT_SXDYLB";
        /// <summary>
        /// 刷新打印设置里面的选中图纸列表窗口命名
        /// </summary>
        public const string CMD_RefreshSelectedPrintFrameList = "YCT_SXXZDYLB";
        /// <summary>
        /// 缩放全部
        /// </summary>
        public const string CMD_ZoomAll = "ZOOM\nE\n";
        /// <summary>
        /// 窗显
        /// </summary>
        public const string CMD_ZoomWindow = "ZOOM\nW\n";
        /// <summary>
        /// 使用教程
        /// </summary>
        public const string CMD_Shiyongjiaocheng = "YCT_SYJC";
        /// <summary>
        /// 加入讨论群
        /// </summary>
        public const string CMD_QQQun = "YCT_JRQQQ";
        /// <summary>
        /// 分享易出图
        /// </summary>
        public const string CMD_Share = "YCT_FXYCT";

        /// <summary>
        /// 命令带回车执行
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public static string GetCommandExecScript(string command)
        {
            // The trailing space acts as the Enter that submits the command on the CAD command
            // line, e.g. "YCT_CRTF" becomes "YCT_CRTF ". Constants that already end in "\n", such
            // as the zoom scripts, carry their own line breaks and need no wrapping.
            return string.Format("{0} ", command);
        }
    }
}
