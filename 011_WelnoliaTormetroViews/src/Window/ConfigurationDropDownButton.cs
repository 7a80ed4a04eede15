/*
 * A button that paints a combo-box style drop-down arrow at its right edge and keeps a DPI-scaled
 * right padding of the same width, so its text and auto-size width leave the arrow's area free.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>按钮内部始终为下拉箭头保留空间，避免长配置名覆盖箭头。</summary>
    internal class ConfigurationDropDownButton : Button
    {
        public ConfigurationDropDownButton()
        {
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            UseVisualStyleBackColor = true;
            AutoSize = true;
            UpdateArrowPadding();
        }
        /// <summary>
        /// 20 units scaled by the control's current DPI factor, recomputed on every use.
        /// </summary>
        private int ArrowWidth { get { return DpiLayoutHelper.ScaleInt(20, DpiLayoutHelper.GetScaleFactor(this)); } }
        private void UpdateArrowPadding() { Padding = new Padding(0, 0, ArrowWidth, 0); }
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdateArrowPadding();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Padding is checked on each paint, so a scale factor that changed after construction
            // resizes the reserved area.
            if (Padding.Right != ArrowWidth) UpdateArrowPadding();
            base.OnPaint(e);
            var rectangle = new Rectangle(Math.Max(1, Width - ArrowWidth - 1), 1, ArrowWidth, Math.Max(1, Height - 2));
            // Disabled takes precedence, then Pressed while the mouse is captured, then Hot while
            // the cursor is inside.
            var state = !Enabled ? ComboBoxState.Disabled : Capture ? ComboBoxState.Pressed : ClientRectangle.Contains(PointToClient(MousePosition)) ? ComboBoxState.Hot : ComboBoxState.Normal;
            // Without visual styles the classic combo button is drawn instead, with only normal
            // and inactive states.
            if (ComboBoxRenderer.IsSupported) ComboBoxRenderer.DrawDropDownButton(e.Graphics, rectangle, state);
            else ControlPaint.DrawComboButton(e.Graphics, rectangle, Enabled ? ButtonState.Normal : ButtonState.Inactive);
        }
    }
}
