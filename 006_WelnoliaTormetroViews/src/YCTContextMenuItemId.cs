namespace Welnolia.Tormetro.Views;

/// <summary>
/// 上下文菜单项的稳定标识。
/// </summary>
public enum YCTContextMenuItemId
{
    /// <summary>
    /// 设置画框名字。
    /// </summary>
    ContextMenuItem_SetFrameName,
}
