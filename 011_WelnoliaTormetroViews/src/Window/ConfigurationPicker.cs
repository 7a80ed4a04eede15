/*
 * A drop-down style button that lists configuration names in a context menu built fresh on each
 * click. SetItems supplies the names and the current one. Choosing a row stores its name in
 * RequestedName and raises SelectionRequested, or DeleteRequested when the click landed on the
 * row's × area. Handlers should read RequestedName inside the event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 当前配置切换入口：外观接近普通下拉框，但点击后使用自绘菜单以
    /// 保持与软件一致的字体和不规则 DPI 下的尺寸。
    /// </summary>
    internal sealed class ConfigurationPicker : ConfigurationDropDownButton
    {
        public event EventHandler SelectionRequested, DeleteRequested;
        public string RequestedName { get; private set; }
        public bool AllowDelete { get; set; }
        public string CurrentName { get; private set; }
        private readonly List<string> names = new List<string>();
        public ConfigurationPicker()
        {
            Name = "configurationPicker"; TextAlign = ContentAlignment.MiddleLeft; BackColor = Color.White; UseVisualStyleBackColor = false;
            AutoSize = true;
            MinimumSize = new Size(210, 26);
            Click += OpenList;
        }
        public void SetItems(IEnumerable<string> items, string current)
        {
            names.Clear(); names.AddRange(items); CurrentName = current;
            // A null current shows a default label, while CurrentName stays null.
            Text = current ?? "易出图（默认）";
        }
        private sealed class ConfigurationRow : ToolStripMenuItem
        {
            private readonly bool allowDelete;
            public bool DeleteHit { get; private set; }
            public ConfigurationRow(string name, bool canDelete) : base(name)
            {
                allowDelete = canDelete;
                AutoSize = false;
            }
            protected override void OnMouseDown(MouseEventArgs e)
            {
                // The delete zone is the rightmost max(28, 2 × font height) pixels; with a
                // 17-pixel font it is 34 wide. It is recorded on mouse down and read later by the
                // Click handler.
                DeleteHit = allowDelete && e.X >= Width - Math.Max(28, Font.Height * 2);
                base.OnMouseDown(e);
            }
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (!allowDelete) return;
                TextRenderer.DrawText(e.Graphics, "×", Font,
                    new Rectangle(Width - Math.Max(28, Font.Height * 2), 0, Math.Max(28, Font.Height * 2), Height),
                    ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
        private void OpenList(object sender, EventArgs e)
        {
            var menu = new ContextMenuStrip(); menu.Font = Font; menu.ShowImageMargin = false;
            if (names.Count == 0) menu.Items.Add(new ToolStripMenuItem("尚无命名配置") { Enabled = false });
            foreach (string name in names)
            {
                // The × appears only when deletion is allowed and at least two names exist, so the
                // last remaining configuration cannot be deleted from this menu.
                var item = new ConfigurationRow(name, AllowDelete && names.Count > 1);
                item.Font = Font;
                // Rows are at least as wide as the button and wide enough for the name plus room
                // for the ×; the menu's minimum width grows to fit the widest row.
                item.Width = Math.Max(Width, TextRenderer.MeasureText(name + "     ×", Font).Width + 24);
                menu.MinimumSize = new Size(Math.Max(menu.MinimumSize.Width, item.Width + menu.Padding.Horizontal), 0);
                item.Height = Math.Max(26, Font.Height + 12);
                // RequestedName is set and the menu is closed before the event fires.
                item.Click += (s, a) => { RequestedName = item.Text; menu.Close(); (item.DeleteHit ? DeleteRequested : SelectionRequested)?.Invoke(this, EventArgs.Empty); };
                menu.Items.Add(item);
            }
            // Disposal is posted through BeginInvoke so the menu is not disposed inside its own
            // Closed event.
            menu.Closed += (by, f) => menu.BeginInvoke(new MethodInvoker(menu.Dispose));
            menu.Show(this, new Point(0, Height));
        }
    }
}
