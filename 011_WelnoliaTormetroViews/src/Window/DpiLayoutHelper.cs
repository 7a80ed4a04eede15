/*
 * Scales fixed pixel metrics of a control tree by a DPI factor: combo box drop-down widths, data
 * grid row template and row heights, and column minimum widths, with checkbox columns also handed
 * the factor through their own ApplyDpi. The first value seen for each metric is stored as its
 * base in static dictionaries, so repeated calls scale from that base instead of compounding. Each
 * visited control gets one Disposed handler, which drops its stored bases and those of its
 * children.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Welnolia.Tormetro.Views.Window
{
    internal class DpiLayoutHelper
    {
        public const float BaseDpi = 96F;
        /// <summary>
        /// Read through reflection, so when Control exposes no public DeviceDpi property this is
        /// null and GetScaleFactor goes straight to the Graphics fallback.
        /// </summary>
        private static readonly PropertyInfo DeviceDpiProperty = typeof(Control).GetProperty("DeviceDpi", BindingFlags.Instance | BindingFlags.Public);
        /// <summary>
        /// Guards the dictionaries below, which are static and shared by every control tree passed
        /// in.
        /// </summary>
        private static readonly object MetricsLock = new object();
        private static readonly Dictionary<object, int> BaseDropDownWidths = new Dictionary<object, int>();
        private static readonly Dictionary<object, int> BaseRowHeights = new Dictionary<object, int>();
        private static readonly Dictionary<object, int> BaseColumnMinimumWidths = new Dictionary<object, int>();
        private static readonly Dictionary<Control, bool> TrackedControls = new Dictionary<Control, bool>();
        /// <summary>
        /// Keys recorded per owning control so that its disposal can remove them; row templates,
        /// rows and columns are recorded under their DataGridView.
        /// </summary>
        private static readonly Dictionary<Control, List<object>> MetricKeysByControl = new Dictionary<Control, List<object>>();

        public static void ApplyFixedMetrics(Control root)
        {
            ApplyFixedMetrics(root, GetScaleFactor(root));
        }

        /// <summary>
        /// A null root or a factor of zero or below does nothing.
        /// </summary>
        internal static void ApplyFixedMetrics(Control root, float scaleFactor)
        {
            if (root == null || scaleFactor <= 0)
            {
                return;
            }

            ApplyToControl(root, scaleFactor);
        }

        /// <summary>
        /// Tries DeviceDpi first, so 144 gives 144 / 96 = 1.5. A DPI of exactly 96, or any failure,
        /// moves on to a Graphics object from the control's window if its handle exists, or from
        /// the screen otherwise. Returns 1 when both attempts fail.
        /// </summary>
        public static float GetScaleFactor(Control control)
        {
            try
            {
                if (control != null && DeviceDpiProperty != null)
                {
                    object value = DeviceDpiProperty.GetValue(control, null);
                    if (value is int)
                    {
                        int dpi = (int)value;
                        if (dpi > 0 && dpi != (int)BaseDpi)
                        {
                            return dpi / BaseDpi;
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {
                using (Graphics g = control != null && control.IsHandleCreated ? Graphics.FromHwnd(control.Handle) : Graphics.FromHwnd(IntPtr.Zero))
                {
                    if (g.DpiX > 0)
                    {
                        return g.DpiX / BaseDpi;
                    }
                }
            }
            catch
            {
            }

            return 1F;
        }

        /// <summary>
        /// Only enlarges: non-positive values, and factors up to 1.01, return the value unchanged.
        /// Otherwise it rounds half away from zero with a floor of 1, so 22 at 1.25 is 27.5 and
        /// gives 28, and 20 at 1.5 gives 30.
        /// </summary>
        internal static int ScaleInt(int value, float scaleFactor)
        {
            if (value <= 0 || scaleFactor <= 1.01F)
            {
                return value;
            }

            return Math.Max(1, (int)Math.Round(value * scaleFactor, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// The control is tracked before its metrics are touched, so every control that records a
        /// base value already has its Disposed handler.
        /// </summary>
        private static void ApplyToControl(Control control, float scaleFactor)
        {
            TrackControl(control);

            DataGridView dataGridView = control as DataGridView;
            if (dataGridView != null)
            {
                ApplyToDataGridView(dataGridView, scaleFactor);
            }

            ComboBox comboBox = control as ComboBox;
            if (comboBox != null && comboBox.DropDownWidth > 0)
            {
                comboBox.DropDownWidth = ScaleInt(GetBaseValue(BaseDropDownWidths, comboBox, comboBox, comboBox.DropDownWidth), scaleFactor);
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
                dataGridView.RowTemplate.Height = ScaleInt(GetBaseValue(BaseRowHeights, dataGridView, dataGridView.RowTemplate, dataGridView.RowTemplate.Height), scaleFactor);
            }

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (row.Height > 0)
                {
                    row.Height = ScaleInt(GetBaseValue(BaseRowHeights, dataGridView, row, row.Height), scaleFactor);
                }
            }

            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                GridViewCheckBoxColumn checkBoxColumn = column as GridViewCheckBoxColumn;
                if (checkBoxColumn != null)
                {
                    // The column gets the raw factor on every call, and no base value is stored
                    // for it here.
                    checkBoxColumn.ApplyDpi(scaleFactor);
                }

                if (column.MinimumWidth > 0)
                {
                    column.MinimumWidth = ScaleInt(GetBaseValue(BaseColumnMinimumWidths, dataGridView, column, column.MinimumWidth), scaleFactor);
                }
            }
        }

        /// <summary>
        /// Returns the stored base if the key already has one and ignores currentValue. Otherwise
        /// it stores currentValue as the base and records the key under its owner. For example, a
        /// row first seen at 22 and set to 33 at 1.5 reads back 22 on the next call, so it is set
        /// to 33 again rather than 50.
        /// </summary>
        private static int GetBaseValue(Dictionary<object, int> values, Control owner, object key, int currentValue)
        {
            lock (MetricsLock)
            {
                int value;
                if (values.TryGetValue(key, out value))
                {
                    return value;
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

        /// <summary>
        /// The dictionary check limits the Disposed subscription to one per control, even when the
        /// same tree is scaled again.
        /// </summary>
        private static void TrackControl(Control control)
        {
            lock (MetricsLock)
            {
                if (TrackedControls.ContainsKey(control))
                {
                    return;
                }

                TrackedControls[control] = true;
            }

            control.Disposed += Control_Disposed;
        }

        private static void Control_Disposed(object sender, EventArgs e)
        {
            CleanupMetrics(sender as Control);
        }

        /// <summary>
        /// Removes the control's tracking entry and every base recorded under it, then repeats for
        /// each current child. Removing keys that are already gone has no effect, so a child
        /// cleaned both here and by its own Disposed event is fine.
        /// </summary>
        private static void CleanupMetrics(Control control)
        {
            if (control == null)
            {
                return;
            }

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
        /// Runs with MetricsLock held by its caller, and removes the key from all three
        /// dictionaries so the caller need not know which metric it belonged to.
        /// </summary>
        private static void RemoveBaseValues(object key)
        {
            BaseDropDownWidths.Remove(key);
            BaseRowHeights.Remove(key);
            BaseColumnMinimumWidths.Remove(key);
        }
    }
}
