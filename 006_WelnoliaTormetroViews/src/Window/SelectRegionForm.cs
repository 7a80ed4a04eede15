using System;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Properties;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// Lets the user pick, in the drawing, where a frame keeps its title (图名), number (图号), size (图幅) and item
    /// (子项) texts; on OK the picked regions are stored on the frame, relative to it, and the frame library saved.
    /// </summary>
    internal class SelectRegionForm : ToolFormBase
    {
        private readonly IDatabase _database;
        private readonly IJigger _jigger;
        private readonly Frame _frame;
        private readonly FrameCollection _frames;
        private readonly Rectangle _frameRect;
        private readonly Rotation _rotation;
        private readonly FrameGeometry _geometry;

        private readonly string[] _regionNames = { "图名", "图号", "图幅", "子项" };
        private readonly Rectangle[] _regions = new Rectangle[4];
        private readonly Label[] _regionStates = new Label[4];
        private readonly Button[] _regionButtons = new Button[4];
        private Button _buttonOk;
        private Button _buttonCancel;

        /// <summary>
        /// Where the picking prompts are echoed (the CAD command line).
        /// </summary>
        public IMessageDisplayer Displayer { get; set; }

        /// <summary>
        /// True when the user left without OK; nothing was stored then.
        /// </summary>
        public bool Cancelled { get; private set; } = true;

        public SelectRegionForm(IDatabase database, IJigger jigger, Frame frame, FrameCollection frames, Rectangle frameRect, Rotation rotation)
            : this(database, jigger, frame, frames, frameRect, rotation, null)
        {
        }

        /// <summary>
        /// With a frame geometry the regions are picked in the frame's own coordinates, so a frame at any angle gives
        /// the same relative regions.
        /// </summary>
        public SelectRegionForm(IDatabase database, IJigger jigger, Frame frame, FrameCollection frames, Rectangle frameRect, Rotation rotation, FrameGeometry geometry)
        {
            _database = database;
            _jigger = jigger;
            _frame = frame;
            _frames = frames;
            _frameRect = frameRect;
            _rotation = rotation;
            _geometry = geometry;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            Name = "SelectRegionForm";
            Text = Resources.main_menu_name + "-" + Resources.selectNameAndSize;
            ClientSize = new Size(330, 190);

            var labFrame = new Label
            {
                Name = "labFrame",
                AutoSize = true,
                Location = new Point(12, 12),
                Text = Resources.baseFrame + "：" + (_frame?.DisplayName ?? string.Empty)
            };
            Controls.Add(labFrame);

            for (int i = 0; i < _regionNames.Length; i++)
            {
                var index = i;
                _regionButtons[i] = new Button
                {
                    Name = "btnRegion" + i,
                    Text = "选择" + _regionNames[i] + "区域",
                    Location = new Point(12, 40 + i * 32),
                    Size = new Size(130, 26),
                    UseVisualStyleBackColor = true
                };
                _regionButtons[i].Click += (sender, e) => SelectRegion(index);
                _regionStates[i] = new Label
                {
                    Name = "labRegion" + i,
                    AutoSize = true,
                    Location = new Point(150, 46 + i * 32),
                    Text = GetStateText(i)
                };
                Controls.Add(_regionButtons[i]);
                Controls.Add(_regionStates[i]);
            }

            _buttonOk = new Button { Name = "btnOK", Text = Resources.confirm, Location = new Point(162, 158), Size = new Size(75, 26), UseVisualStyleBackColor = true };
            _buttonOk.Click += ButtonOk_Click;
            _buttonCancel = new Button { Name = "btnCancel", Text = Resources.Cancel, Location = new Point(243, 158), Size = new Size(75, 26), UseVisualStyleBackColor = true, DialogResult = DialogResult.Cancel };
            Controls.Add(_buttonOk);
            Controls.Add(_buttonCancel);
            AcceptButton = _buttonOk;
            CancelButton = _buttonCancel;
            ResumeLayout(false);
            PerformLayout();
        }

        private string GetStateText(int index)
        {
            if (_regions[index] != null)
            {
                return "已选择";
            }
            return GetStoredRegion(index) != null ? "已设置" : "未设置";
        }

        private Rectangle GetStoredRegion(int index)
        {
            if (_frame == null)
            {
                return null;
            }
            switch (index)
            {
                case 0: return _frame.RelTitleRect;
                case 1: return _frame.RelNumberRect;
                case 2: return _frame.RelSizeRect;
                default: return _frame.RelItemRect;
            }
        }

        /// <summary>
        /// The input goes to the drawing (the host's user interaction) while the user drags the region.
        /// </summary>
        private void SelectRegion(int index)
        {
            try
            {
                using (var interaction = _database.CreateUserInteraction(this))
                {
                    interaction?.SwitchToACAD();
                    Displayer?.Console("请选择{0}区域", _regionNames[index]);
                    Rectangle rect;
                    var selected = _geometry != null
                        ? _jigger.SelectWindow(_regionNames[index], _geometry, out rect)
                        : _jigger.SelectWindow(_regionNames[index], out rect);
                    if (selected && rect != null)
                    {
                        _regions[index] = rect;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("选择区域失败", ex);
                Displayer?.Console(ex.Message);
            }
            _regionStates[index].Text = GetStateText(index);
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            // In frame coordinates the regions are already unrotated; in drawing coordinates the frame's rotation is
            // taken off by the frame.
            var frameRect = _geometry != null
                ? new Rectangle { LeftBottom = new Point3D(0, 0, 0), RightTop = new Point3D(_geometry.Width, _geometry.Height, 0) }
                : _frameRect;
            var rotation = _geometry != null ? Rotation.Rotation0 : _rotation;
            if (_regions[0] != null) _frame.SetRelTitleRect(GetRelRect(_regions[0], frameRect), rotation);
            if (_regions[1] != null) _frame.SetRelNumberRect(GetRelRect(_regions[1], frameRect), rotation);
            if (_regions[2] != null) _frame.SetRelSizeRect(GetRelRect(_regions[2], frameRect), rotation);
            if (_regions[3] != null) _frame.SetRelItemRect(GetRelRect(_regions[3], frameRect), rotation);
            try
            {
                _frames.SaveTextRegions();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("保存图名图号区域失败", ex);
                MessageBox.Show(this, ex.Message, Resources.SaveError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            Cancelled = false;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The region as fractions of the frame (0 to 1 on each side), corners ordered left-bottom and right-top.
        /// </summary>
        public static Rectangle GetRelRect(Rectangle selectRect, Rectangle frameRect)
        {
            if (selectRect == null || frameRect == null)
            {
                return null;
            }
            var p1 = selectRect.LeftBottom.WCSToRelative(frameRect);
            var p2 = selectRect.RightTop.WCSToRelative(frameRect);
            return new Rectangle
            {
                LeftBottom = new Point3D(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), 0),
                RightTop = new Point3D(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), 0)
            };
        }

        /// <summary>
        /// Carries a region of the original frame onto a new frame of another size: the region keeps its distances to
        /// the anchor corner (left/right-top/bottom), so a title block at the bottom right stays at the bottom right.
        /// </summary>
        public static Rectangle GetSelectRectByOgignFrame(Rectangle originFrameRect, Rectangle relRect, FrameTextRectSettingAnthor anthor, Rectangle newFrameRect)
        {
            if (originFrameRect == null || relRect == null || newFrameRect == null)
            {
                return null;
            }
            var lb = relRect.LeftBottom.RelativeToWCS(originFrameRect);
            var rt = relRect.RightTop.RelativeToWCS(originFrameRect);
            var right = anthor == FrameTextRectSettingAnthor.RT || anthor == FrameTextRectSettingAnthor.RB;
            var top = anthor == FrameTextRectSettingAnthor.LT || anthor == FrameTextRectSettingAnthor.RT;
            var dx = right ? newFrameRect.RightTop.X - originFrameRect.RightTop.X : newFrameRect.LeftBottom.X - originFrameRect.LeftBottom.X;
            var dy = top ? newFrameRect.RightTop.Y - originFrameRect.RightTop.Y : newFrameRect.LeftBottom.Y - originFrameRect.LeftBottom.Y;
            return new Rectangle
            {
                LeftBottom = new Point3D(lb.X + dx, lb.Y + dy, 0),
                RightTop = new Point3D(rt.X + dx, rt.Y + dy, 0)
            };
        }
    }
}
