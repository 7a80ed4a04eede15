namespace Welnolia.Tormetro.Views;

/// <summary>
/// 可接收主题变更的界面对象。
/// </summary>
internal interface IYCTThemeItem
{
    /// <summary>
    /// 将当前控件添加到主题管理中。
    /// </summary>
    void AddToThemeManager();

    /// <summary>
    /// 将当前控件从主题管理中移除。
    /// </summary>
    void RemoveFromThemeManager();

    /// <summary>
    /// 立即应用一次当前主题。
    /// </summary>
    void ApplyTheme();
}
