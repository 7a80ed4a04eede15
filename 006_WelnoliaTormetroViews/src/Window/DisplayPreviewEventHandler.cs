namespace Welnolia.Tormetro.Views.Window;

/// <summary>
/// 显示预览事件的委托类型。
/// </summary>
/// <param name="sender">事件发送者。</param>
/// <param name="e">事件参数。</param>
internal delegate void DisplayPreviewEventHandler(object sender, PreviewArg e);
