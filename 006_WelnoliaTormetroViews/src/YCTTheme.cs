namespace Welnolia.Tormetro.Views;

/// <summary>
/// 当前可用的界面主题。
/// </summary>
internal enum YCTTheme
{
    /// <summary>
    /// 深色主题。
    /// </summary>
    Dark,

    /// <summary>
    /// 浅色主题。
    /// </summary>
    Light,
}
