using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Views.Window;

/// <summary>
/// 追加画框事件处理器。
/// </summary>
/// <param name="sender">事件发送者。</param>
/// <param name="frame">追加画框的数据对象。</param>
internal delegate void OnAppendFrameEventHandler(object sender, Frame frame);
