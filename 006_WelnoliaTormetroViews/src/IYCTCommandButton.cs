namespace Welnolia.Tormetro.Views;

/// <summary>
/// 带命令语义的按钮控件。
/// </summary>
internal interface IYCTCommandButton : IYCTThemeItem
{
    /// <summary>
    /// 按钮唯一标识。
    /// </summary>
    YCTCommandButtonId ButtonId { get; }

    /// <summary>
    /// 按钮对应的命令标识。
    /// </summary>
    string Command { get; set; }

    /// <summary>
    /// 按钮对应的命令参数。
    /// </summary>
    object? CommandParameter { get; set; }
}
