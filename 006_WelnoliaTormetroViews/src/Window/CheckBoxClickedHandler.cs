namespace Welnolia.Tormetro.Views.Window;

/// <summary>
/// 复选框点击回调。
/// </summary>
internal delegate void CheckBoxClickedHandler(int columnIndex, bool state);
