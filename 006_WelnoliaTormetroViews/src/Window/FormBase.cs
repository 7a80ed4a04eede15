/*
 * Base window for the application's forms: it sets a common icon, white background, 9-point font
 * from FontUtils and font-based auto scaling, and appends login, licence or connection status plus
 * the app version to each title it is given. On load it rescales grid and combo box metrics
 * through DpiLayoutHelper. If the window is bigger than its screen, it shrinks the window and
 * turns on scrolling where child controls overflow. Escape closes the form, and two helpers
 * marshal delegates to the UI thread, swallowing errors when the handle is missing or disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.License;
using Welnolia.Tormetro.Core.Login;
using System.Linq;
using Welnolia.Tormetro.Views.Properties;
using LicenseManager = Welnolia.Tormetro.Core.License.LicenseManager;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// WinForm窗体基类
    /// </summary>
    class FormBase : Form
    {
        [DefaultValue("易出图")]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                // In the designer the title is stored unchanged so no status suffix is saved.
                if (this.DesignMode)
                {
                    base.Text = value;
                    return;
                }

                // Example: title "报表", not logged in but registered, gives "报表[已认证](V" plus
                // AppVersion plus ")"; when logged in, the nickname in brackets is used, or
                // "[已登录]" if it is empty.
                string userTips = string.Empty;
                if (LoginHelper.Instance.IsLogin)
                {
                    userTips = string.Format("{0}(V{1})",
                         LoginHelper.Instance.IsLogin ? string.Format("[{0}]",
                        string.IsNullOrEmpty(LoginHelper.Instance.LoginVo.nickname) ? "已登录" : LoginHelper.Instance.LoginVo.nickname) : "",
                        AppHelper.AppVersion);
                }
                else if (LicenseManager.Instance.Registered)
                {
                    userTips = string.Format("{0}(V{1})", "[已认证]", AppHelper.AppVersion);
                }
                else if (LicenseManager.Instance.Connected)
                {
                    userTips = string.Format("{0}(V{1})", "[已连接]", AppHelper.AppVersion);
                }
                else
                {
                    userTips = string.Format("(V{0})", AppHelper.AppVersion);
                }

                // The EndsWith check keeps a title that already carries the current suffix from
                // getting it twice when assigned again.
                base.Text = this.DesignMode ? value : (value.EndsWith(userTips) ? value : value + userTips);
            }
        }

        public override Color BackColor { get { return base.BackColor; } set { base.BackColor = value; } }

        public FormBase()
        {
            this.BackColor = Color.White;
            this.Icon = Resources.logo;
            this.StartPosition = FormStartPosition.CenterParent;

            // Assigned through base.Text so the default title skips the status suffix.
            base.Text = Views.Properties.Resources.main_menu_name;


            if (!this.DesignMode)
            {
                Font font = this.Font;
                // Replaces the inherited font with a 9-point face; with AutoScaleMode.Font, layout
                // is then scaled by this font's measured size relative to the 6 by 13 baseline set
                // below.
                this.Font = FontUtils.GetFont(9, font.Style, GraphicsUnit.Point, 1);
            }

            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Only when the desktop DPI is above 96, converts the font size toward 96 DPI and
            // rounds the fraction up to a half point: at 120 DPI, 9 gives 7.2, which becomes 7.5;
            // 7.6 would become 8, and exact halves or whole numbers stay.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                if (g.DpiX > DpiLayoutHelper.BaseDpi)//dpi>100%时，比如125%和150%才有缩放
                {
                    float pointDpi = g.DpiX;
                    float tempFontSize = this.Font.Size / pointDpi * DpiLayoutHelper.BaseDpi;
                    int intFontSize = (int)tempFontSize;
                    if (tempFontSize - intFontSize > 0 && (tempFontSize - intFontSize) < 0.5)
                    {
                        tempFontSize = (float)intFontSize + 0.5f;
                    }
                    else if ((tempFontSize - intFontSize) > 0.5)
                    {
                        tempFontSize = (float)intFontSize + 1f;
                    }
                    //最终确定字体大小
                    this.Font = new Font(this.Font.FontFamily, tempFontSize, this.Font.Style, this.Font.Unit);
                }
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBase));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "FormBase";
            this.ResumeLayout(false);

        }


        /// <summary>
        /// 在页面发生key事件前进行拦截
        /// </summary>
        /// <param name="keyData">识别的按键</param>
        /// <returns>是否需要外部继续处理</returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Escape closes any derived form and is reported as handled, so controls do not
            // receive it.
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Queues the delegate on the UI thread without waiting. It returns null instead of
        /// throwing when there is no handle, the form is disposing, or BeginInvoke itself fails.
        /// Errors raised by the delegate are logged on the UI thread rather than propagated.
        /// </summary>
        public IAsyncResult SafeBeginInvoke(MethodInvoker methodInvoker, params object[] args)
        {
            try
            {
                if (!IsHandleCreated || this.IsDisposed || this.Disposing)
                {
                    return null;
                }

                return this.BeginInvoke(new MethodInvoker(() =>
                {
                    try
                    {
                        methodInvoker();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            Logger.Default.Error("SafeBeginInvoke ex", ex);
                        }
                        catch
                        {
                        }
                    }
                }), args);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Runs the delegate on the UI thread and waits; with UseDirectSameThreadInvoke set and the
        /// caller already on the UI thread, it runs inline. Any exception, including one thrown by
        /// the delegate, is swallowed.
        /// </summary>
        public object SafeInvoke(MethodInvoker methodInvoker, params object[] args)
        {
            try
            {
                if (!IsHandleCreated || this.IsDisposed || this.Disposing)
                {
                    return null;
                }

                if (AppHelper.UseDirectSameThreadInvoke && !this.InvokeRequired)
                {
                    methodInvoker();
                    return null;
                }

                return this.Invoke(methodInvoker, args);
            }
            catch
            {
            }

            return null;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Called first so Load event handlers, which may add or resize controls, run before
            // metrics are scaled and the size is checked.
            base.OnLoad(e);

            try
            {
                // Failures in either step are ignored so the form still loads.
                DpiLayoutHelper.ApplyFixedMetrics(this);
                EnsureFitsWorkingArea();
            }
            catch
            {
            }
        }

        protected void EnsureFitsWorkingArea()
        {
            Screen screen = Screen.FromControl(this);
            bool resized = false;

            // Skipped on working areas 640 pixels wide or less or under 480 tall. Example: on a
            // 1366 by 728 working area, a 1400 by 800 form becomes 1229 by 655, 90 percent of each
            // side.
            if (screen != null && screen.WorkingArea.Width > 640 && screen.WorkingArea.Height >= 480)
            {
                if (this.Width > screen.WorkingArea.Width || this.Height > screen.WorkingArea.Height)
                {
                    // The cap is the bounding box of all monitors' working areas, so the window
                    // can still be enlarged across screens.
                    this.MaximumSize = GetCombinedWorkingArea().Size;
                    this.AutoSize = false;
                    this.AutoScroll = true;
                    this.Size = new Size(
                        Math.Min(this.Width, (int)(screen.WorkingArea.Width * 0.9)),
                        Math.Min(this.Height, (int)(screen.WorkingArea.Height * 0.9))
                    );
                    resized = true;
                }
            }

            if (resized || this.AutoScroll)
            {
                // Layout runs first so child bounds are current before overflow is measured.
                this.PerformLayout();
                EnableOverflowScrolling(this);
            }
        }

        /// <summary>
        /// Visits children before their parent, so inner panels get their scroll settings first;
        /// only ScrollableControl instances are changed.
        /// </summary>
        private static void EnableOverflowScrolling(Control control)
        {
            foreach (Control child in control.Controls)
            {
                EnableOverflowScrolling(child);
            }

            ScrollableControl scrollable = control as ScrollableControl;
            if (scrollable == null || control is TextBoxBase || control is ComboBox || control is TabControl)
            {
                return;
            }

            Rectangle childrenBounds;
            if (!TryGetVisibleChildrenBounds(control, out childrenBounds))
            {
                return;
            }

            // Children past the right or bottom edge, or at negative coordinates, count as
            // overflow. The minimum scroll size grows to the children's right and bottom edges but
            // never shrinks: a 400 by 300 client with children reaching 520 by 280 gets at least
            // 520 by 280.
            if (childrenBounds.Right > control.ClientSize.Width ||
                childrenBounds.Bottom > control.ClientSize.Height ||
                childrenBounds.Left < 0 ||
                childrenBounds.Top < 0)
            {
                scrollable.AutoScroll = true;
                scrollable.AutoScrollMinSize = new Size(
                    Math.Max(scrollable.AutoScrollMinSize.Width, childrenBounds.Right),
                    Math.Max(scrollable.AutoScrollMinSize.Height, childrenBounds.Bottom));
            }
        }

        /// <summary>
        /// Unions the bounds of visible direct children in the parent's client coordinates; returns
        /// false when none are visible.
        /// </summary>
        private static bool TryGetVisibleChildrenBounds(Control control, out Rectangle bounds)
        {
            bounds = Rectangle.Empty;
            bool hasBounds = false;

            foreach (Control child in control.Controls)
            {
                if (!child.Visible)
                {
                    continue;
                }

                bounds = hasBounds ? Rectangle.Union(bounds, child.Bounds) : child.Bounds;
                hasBounds = true;
            }

            return hasBounds;
        }

        /// <summary>
        /// Returns the smallest rectangle covering every screen's working area, gaps included: two
        /// side-by-side 1920 by 1040 areas give 3840 by 1040. It is empty when no screens are
        /// reported.
        /// </summary>
        public static Rectangle GetCombinedWorkingArea()
        {
            if (!Screen.AllScreens.Any())
            {
                return Rectangle.Empty;
            }

            return Screen.AllScreens
                .Select(screen => screen.WorkingArea)
                .Aggregate((r1, r2) => Rectangle.Union(r1, r2));
        }
    }
}
