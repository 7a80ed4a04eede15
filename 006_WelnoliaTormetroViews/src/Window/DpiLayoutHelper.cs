/*
 * Records each control's first-seen size metrics and rescales from that baseline, so repeated
 * layout passes at one DPI give the same result instead of compounding. ApplyFixedMetrics walks a
 * control tree recursively. It scales DataGridView row template heights, row heights and column
 * minimum widths, plus ComboBox drop-down widths, by a factor from GetScaleFactor or the caller.
 * Baselines live in static dictionaries shared by all windows under one lock. They are keyed by
 * the row, column, template or combo box and grouped under an owning control. When a visited
 * control is disposed, its baselines and its children's are dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// 统一兼容新式 DPI 缩放和旧式整窗位图缩放的布局辅助工具。
    /// 窗口启动后只记录一次原始尺寸，后续仅按需重算，避免重复放大。
    /// </summary>
    internal class DpiLayoutHelper
    {
        /// <summary>
        /// Reference DPI for a 100% display; scale factors are measured against it, so 144 DPI
        /// gives 1.5.
        /// </summary>
        public const float BaseDpi = 96f;

        /// <summary>
        /// Looked up by reflection so the code still runs where Control has no DeviceDpi property;
        /// then this is null and GetScaleFactor falls back to the Graphics DPI.
        /// </summary>
        private static readonly PropertyInfo DeviceDpiProperty = typeof(Control).GetProperty("DeviceDpi", BindingFlags.Instance | BindingFlags.Public);
        private static readonly object MetricsLock = new object();
        /// <summary>
        /// Baselines keyed by the object that carries the metric; once a key has an entry, later
        /// passes scale from it rather than from the already scaled current value.
        /// </summary>
        private static readonly Dictionary<object, int> BaseDropDownWidths = new Dictionary<object, int>();
        private static readonly Dictionary<object, int> BaseRowHeights = new Dictionary<object, int>();
        private static readonly Dictionary<object, int> BaseColumnMinimumWidths = new Dictionary<object, int>();
        /// <summary>
        /// Controls whose Disposed event is already hooked, so walking the same tree again does not
        /// subscribe twice.
        /// </summary>
        private static readonly Dictionary<Control, bool> TrackedControls = new Dictionary<Control, bool>();
        /// <summary>
        /// Baseline keys grouped by owning control: a DataGridView owns its template, row and
        /// column keys, a ComboBox owns itself; disposal uses this to find what to forget.
        /// </summary>
        private static readonly Dictionary<Control, List<object>> MetricKeysByControl = new Dictionary<Control, List<object>>();

        /// <summary>
        /// 保留原调用入口，兼容现有创建流程。
        /// </summary>
        public static void ApplyFixedMetrics(Control root)
        {
            ApplyFixedMetrics(root, GetScaleFactor(root));
        }

        internal static void ApplyFixedMetrics(Control root, float scaleFactor)
        {
            // A non-positive factor leaves the tree untouched.
            if (root == null || scaleFactor <= 0f) return;

            ApplyToControl(root, scaleFactor);
        }

        /// <summary>
        /// 获取当前可用于主导布局缩放的系数。
        /// 现代 .NET WinForms 优先读取 DeviceDpi；读不到时再退回 Graphics.DpiX。
        /// </summary>
        public static float GetScaleFactor(Control control)
        {
            try
            {
                if (control != null && DeviceDpiProperty != null)
                {
                    var value = DeviceDpiProperty.GetValue(control, null);
                    if (value is int)
                    {
                        int deviceDpi = (int)value;
                        // A reading of exactly 96 is not taken as final; the code continues to the
                        // Graphics DPI, which may still report a higher value.
                        if (deviceDpi > 0 && deviceDpi != (int)BaseDpi)
                        {
                            return deviceDpi / BaseDpi;
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Uses the control's own window when it has one, otherwise the desktop device
                // context.
                using (var graphics = control != null && control.IsHandleCreated
                    ? Graphics.FromHwnd(control.Handle)
                    : Graphics.FromHwnd(IntPtr.Zero))
                {
                    if (graphics.DpiX > 0f)
                    {
                        return graphics.DpiX / BaseDpi;
                    }
                }
            }
            catch
            {
            }

            // When neither source gives a positive DPI, layouts stay at their recorded size.
            return 1f;
        }

        internal static int ScaleInt(int value, float scaleFactor)
        {
            // Factors up to 1.01 change nothing, so this helper only enlarges: at 0.8 a value of
            // 25 stays 25; zero and negative values also pass through.
            if (value <= 0 || scaleFactor <= 1.01f) return value;

            // Example: 22 at 1.25 is 27.5, rounded away from zero to 28; the floor of 1 keeps tiny
            // values from vanishing.
            return Math.Max(1, (int)Math.Round(value * scaleFactor, MidpointRounding.AwayFromZero));
        }

        private static void ApplyToControl(Control control, float scaleFactor)
        {
            // Tracking first ensures baselines recorded below can be released when this control is
            // disposed.
            TrackControl(control);

            DataGridView dataGridView = control as DataGridView;
            if (dataGridView != null)
            {
                ApplyToDataGridView(dataGridView, scaleFactor);
            }

            ComboBox comboBox = control as ComboBox;
            // A drop-down width of 0 is skipped, so it is never recorded as a baseline.
            if (comboBox != null && comboBox.DropDownWidth > 0)
            {
                // Example: DropDownWidth 120 at 1.5 records 120 and sets 180; a second pass reads
                // 120 again and sets 180, not 270.
                comboBox.DropDownWidth = ScaleInt(
                    GetBaseValue(BaseDropDownWidths, comboBox, comboBox, comboBox.DropDownWidth),
                    scaleFactor);
            }

            foreach (Control child in control.Controls)
            {
                ApplyToControl(child, scaleFactor);
            }
        }

        private static void ApplyToDataGridView(DataGridView dataGridView, float scaleFactor)
        {
            if (dataGridView.RowTemplate != null && dataGridView.RowTemplate.Height > 0)
            {
                dataGridView.RowTemplate.Height = ScaleInt(
                    GetBaseValue(BaseRowHeights, dataGridView, dataGridView.RowTemplate, dataGridView.RowTemplate.Height),
                    scaleFactor);
            }

            // Only rows present now are scaled here; the row template above governs the height of
            // rows added later.
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (row.Height <= 0) continue;

                row.Height = ScaleInt(
                    GetBaseValue(BaseRowHeights, dataGridView, row, row.Height),
                    scaleFactor);
            }

            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                GridViewCheckBoxColumn checkBoxColumn = column as GridViewCheckBoxColumn;
                if (checkBoxColumn != null)
                {
                    // Check box columns scale themselves through their own method, separately from
                    // the minimum width stored here.
                    checkBoxColumn.ApplyDpi(scaleFactor);
                }

                if (column.MinimumWidth <= 0) continue;

                column.MinimumWidth = ScaleInt(
                    GetBaseValue(BaseColumnMinimumWidths, dataGridView, column, column.MinimumWidth),
                    scaleFactor);
            }
        }

        /// <summary>
        /// Returns the stored baseline for key, or stores currentValue as the baseline and returns
        /// it; the first call per key fixes the baseline and registers the key under owner for
        /// cleanup.
        /// </summary>
        private static int GetBaseValue(Dictionary<object, int> values, Control owner, object key, int currentValue)
        {
            lock (MetricsLock)
            {
                int baseValue;
                if (values.TryGetValue(key, out baseValue))
                {
                    return baseValue;
                }

                values[key] = currentValue;

                List<object> keys;
                if (!MetricKeysByControl.TryGetValue(owner, out keys))
                {
                    keys = new List<object>();
                    MetricKeysByControl[owner] = keys;
                }
                keys.Add(key);

                return currentValue;
            }
        }

        private static void TrackControl(Control control)
        {
            lock (MetricsLock)
            {
                if (TrackedControls.ContainsKey(control)) return;

                TrackedControls[control] = true;
            }

            // Subscribed outside the lock; the dictionary entry already blocks a second
            // subscription for the same control.
            control.Disposed += Control_Disposed;
        }

        private static void Control_Disposed(object sender, EventArgs e)
        {
            CleanupMetrics(sender as Control);
        }

        /// <summary>
        /// Runs from each Disposed event and recurses into children, which may be cleaned again
        /// when their own Disposed fires; removing absent keys has no effect.
        /// </summary>
        private static void CleanupMetrics(Control control)
        {
            if (control == null) return;

            lock (MetricsLock)
            {
                TrackedControls.Remove(control);

                List<object> keys;
                if (MetricKeysByControl.TryGetValue(control, out keys))
                {
                    foreach (object key in keys)
                    {
                        RemoveBaseValues(key);
                    }
                    MetricKeysByControl.Remove(control);
                }
            }

            foreach (Control child in control.Controls)
            {
                CleanupMetrics(child);
            }
        }

        /// <summary>
        /// Removes the key from all three maps so callers need not know which metric it belonged
        /// to; callers hold MetricsLock.
        /// </summary>
        private static void RemoveBaseValues(object key)
        {
            BaseDropDownWidths.Remove(key);
            BaseRowHeights.Remove(key);
            BaseColumnMinimumWidths.Remove(key);
        }
    }
}
