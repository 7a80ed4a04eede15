namespace Welnolia.Tormetro.Views;

/// <summary>
/// 命令按钮的稳定标识。
/// </summary>
public enum YCTCommandButtonId
{
    /// <summary>
    /// 插入画框。
    /// </summary>
    MenuButton_InsertFrame,

    /// <summary>
    /// 智能插入画框。
    /// </summary>
    MenuButton_SmartInsertFrame,

    /// <summary>
    /// 设置画框名字。
    /// </summary>
    MenuButton_SetFrameName,

    /// <summary>
    /// 批量打印。
    /// </summary>
    MenuButton_BatchPrint,

    /// <summary>
    /// 多文件批量打印。
    /// </summary>
    MenuButton_MutilFileBatchPrint,

    /// <summary>
    /// 拆分。
    /// </summary>
    MenuButton_Split,

    /// <summary>
    /// 选择打印。
    /// </summary>
    MenuButton_SelectPrint,

    /// <summary>
    /// 打印设置。
    /// </summary>
    MenuButton_PrintSetting,

    /// <summary>
    /// 使用教程。
    /// </summary>
    MenuBttton_Shiyongjiaocheng,

    /// <summary>
    /// 加入 QQ 群。
    /// </summary>
    MenuBttton_JiaruQQqun,

    /// <summary>
    /// 分享。
    /// </summary>
    MenuBttton_Share,

    /// <summary>
    /// 登录。
    /// </summary>
    MenuBttton_Login,

    /// <summary>
    /// 任意插入画框。
    /// </summary>
    MenuButton_ArbitraryInsertFrame,
}
