/*
 * Builds the modal dialogs that manage named configurations and runs the delete and switch flows
 * through them. Ask is a general button dialog that returns the index of the clicked button, or
 * -1. Delete and Switch call Ask and then drive ConfigurationLibrary. Delete may also call Choose
 * and Switch, so that the active configuration is replaced before it is removed.
 * ConfigurationExportForm and ConfigurationNameForm are the export-selection dialog and the
 * name/reference dialog. Every dialog here calls AlignControls from its Shown handler, which
 * reapplies DPI-scaled spacing and sizes over the whole control tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.License;
using Padding = System.Windows.Forms.Padding;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// Ask, Choose, Delete and Switch each block on modal dialogs shown over owner.
    /// </summary>
    internal static class ConfigurationDialogs
    {
        // 简洁的自绘对齐：统一边距，控件高度自动跟随当前 DPI，
        // 提示文字支持自动换行，不用逐像素计算控件坐标。
        internal static void AlignControls(Form form)
        {
            // The scale factor is read once and passed down, so every control in the tree is
            // scaled by the same value.
            float scale = DpiLayoutHelper.GetScaleFactor(form);
            foreach (Control child in form.Controls)
            {
                // Only the form's direct children get the scaled 10-unit padding; deeper controls
                // get only margins and sizes from AlignChildren.
                child.Padding = new Padding(DpiLayoutHelper.ScaleInt(10, scale));
                AlignChildren(child, scale);
            }
        }

        private static void AlignChildren(Control parent, float scale)
        {
            foreach (Control child in parent.Controls)
            {
                // Margin is 3 scaled with banker's rounding: at scale 1.25 it is 3.75 → 4, at 1.5
                // it is 4.5 → 4 (to even), and at 2.0 it is 6.
                int margin = (int)Math.Round(3f * scale, MidpointRounding.ToEven);
                child.Margin = new Padding(margin);
                if (child is Button button)
                {
                    button.UseVisualStyleBackColor = true;
                    button.MinimumSize = new System.Drawing.Size(DpiLayoutHelper.ScaleInt(80, scale), DpiLayoutHelper.ScaleInt(24, scale));
                }

                // Text boxes and combo boxes get one fixed scaled width, which replaces the
                // unscaled 260 that ConfigurationNameForm sets.
                if (child is TextBox || child is ComboBox) child.Width = DpiLayoutHelper.ScaleInt(260, scale);
                // Only labels that already have a positive maximum width are treated as wrapping
                // prompt text; their cap is reset to a scaled 580, and the larger bottom margin
                // separates them from the buttons.
                if (child is Label label && label.MaximumSize.Width > 0)
                {
                    label.MaximumSize = new System.Drawing.Size(DpiLayoutHelper.ScaleInt(580, scale), 0);
                    label.Margin = new Padding(margin, margin, margin, DpiLayoutHelper.ScaleInt(12, scale));
                }
                // Recurses so that controls inside nested panels, such as the button row, are
                // aligned too.
                AlignChildren(child, scale);
            }
        }
        /// <summary>
        /// Shows a fixed dialog with the text and one button per entry in actions, and returns the
        /// zero-based index of the clicked button; closing the window any other way leaves -1.
        /// Callers pass the choices in a fixed order and compare the result against those indices.
        /// </summary>
        public static int Ask(IWin32Window owner, string title, string text, params string[] actions)
        {
            int result = -1;
            using (var form = new ToolFormBase())
            {
                form.Text = title;
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                var layout = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8), ColumnCount = 1 };
                layout.Controls.Add(new Label
                {
                    Text = text,
                    AutoSize = true,
                    MaximumSize = new System.Drawing.Size(580, 0),
                    Margin = new System.Windows.Forms.Padding(3, 3, 3, 12)
                });
                var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, Anchor = AnchorStyles.Right };
                for (int i = 0; i < actions.Length; i++)
                {
                    // Copies the loop variable so each handler captures its own index rather than
                    // the final value of i.
                    int choice = i;
                    var button = new Button { Text = actions[i], AutoSize = true, MinimumSize = new System.Drawing.Size(75, 23) };
                    // result is set before Close, so it is already in place when ShowDialog
                    // returns.
                    button.Click += (s, e) => { result = choice; form.DialogResult = DialogResult.OK; form.Close(); };
                    buttons.Controls.Add(button);
                    // The last action becomes the Enter default; in Delete and Switch that is the
                    // "取消" entry, so Enter and Escape both pick index 2 there.
                    if (i == actions.Length - 1) form.AcceptButton = button;
                    // Matching is by exact label text; pressing Escape clicks this button, so its
                    // handler records its index instead of leaving -1.
                    if (actions[i] == "取消") form.CancelButton = button;
                }
                layout.Controls.Add(buttons);
                form.Controls.Add(layout);
                // Focus starts on the default button.
                form.ActiveControl = form.AcceptButton as Control;
                // Alignment runs on Shown, after all controls exist, and rescales the unscaled
                // sizes set above, such as the label's 580 cap.
                form.Shown += (s, e) => AlignControls(form);
                form.ShowDialog(owner);
            }
            return result;
        }
        /// <summary>
        /// Reuses ConfigurationNameForm with the name row hidden, so only the reference combo is
        /// shown; returns the selected entry, or null when cancelled. With no choices, OK does
        /// nothing and cancelling is the only way out.
        /// </summary>
        public static string Choose(IWin32Window owner, string title, IEnumerable<string> choices)
        {
            using (var dialog = new ConfigurationNameForm(title, null, choices, false))
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.ReferenceName : null;
        }
        public static void Delete(IWin32Window owner, string name)
        {
            // Index 0 exports and then deletes, 1 deletes directly, and 2 cancels.
            int action = Ask(owner, "删除配置",
                "确定删除“" + name + "”吗？\r\n删除后无法恢复，建议先导出备份。",
                "导出备份后删除", "直接删除", "取消");
            // A window close (-1) and cancel (2) both stop before anything is written.
            if (action < 0 || action == 2) return;
            ConfigurationLibrary.Index index;
            if (action == 0)
            {
                using (var dialog = new SaveFileDialog { Filter = "易出图配置（*.yctconfig）|*.yctconfig",
                    FileName = name + ".yctconfig" })
                {
                    // Cancelling the save dialog stops the whole delete.
                    if (dialog.ShowDialog(owner) != DialogResult.OK) return;
                    ConfigurationLibrary.Backup(name, dialog.FileName);
                }
            }
            index = ConfigurationLibrary.ReadIndex();
            // The active configuration is not deleted in place. The user must first pick another
            // one and switch to it; declining, or a switch that returns false, stops the delete.
            // Any backup written above remains.
            if (index.Current == name)
            {
                // The new list is a copy, so removing the name leaves index.Profiles unchanged.
                var remaining = new List<string>(index.Profiles); remaining.Remove(name);
                string replacement = Choose(owner, "删除前切换到另一配置", remaining);
                if (replacement == null || !Switch(owner, replacement)) return;
            }
            // Reached only when name is not active, or after a successful switch away from it.
            ConfigurationLibrary.Delete(name);
        }
        /// <summary>
        /// Returns true after switching and false if the user cancels the unsaved-changes prompt;
        /// Delete uses this result to decide whether to continue.
        /// </summary>
        public static bool Switch(IWin32Window owner, string name)
        {
            if (ConfigurationLibrary.HasActiveChanges())
            {
                int action = Ask(owner, "切换配置", "当前配置有尚未保存的修改，切换前如何处理？",
                    "保存并切换", "不保存并切换", "取消");
                if (action < 0 || action == 2) return false;
                if (action == 0)
                {
                    // Settings and text regions are saved before SaveCurrent; choosing index 1
                    // skips all three saves.
                    YCTSettings.Instance.Save(); FrameCollection.Instance.SaveTextRegions();
                    ConfigurationLibrary.SaveCurrent();
                }
            }
            // The license manager is started again after every switch, including when there were
            // no changes to handle.
            ConfigurationLibrary.Switch(name); LicenseManager.Instance.start(); return true;
        }
    }

    /// <summary>
    /// Export selection dialog: a checklist of every profile, all checked at first, with a
    /// select-all box kept in sync and a status line naming which checked configuration would be
    /// marked current in the package.
    /// </summary>
    internal sealed class ConfigurationExportForm : ToolFormBase
    {
        private readonly CheckedListBox list; private readonly CheckBox all; private readonly Label current;
        private readonly Button confirm;
        private readonly string currentName;
        /// <summary>
        /// Set while code changes check states itself, so the handlers it triggers don't rerun and
        /// bounce between the select-all box and the list.
        /// </summary>
        private bool updating;
        public List<string> SelectedNames
        {
            // Returns the checked names in list order; read it after ShowDialog returns OK.
            get { var names = new List<string>(); foreach (string item in list.CheckedItems) names.Add(item); return names; }
        }
        public ConfigurationExportForm(ConfigurationLibrary.Index index)
        {
            Text = "导出配置"; Name = "ConfigurationExportForm"; StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog; MinimizeBox = MaximizeBox = false;
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; currentName = index.Current;
            var table = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 1 };
            all = new CheckBox { Text = "全选", AutoSize = true, Checked = true };
            list = new CheckedListBox { Name = "exportConfigurationList", CheckOnClick = true, HorizontalScrollbar = true,
                IntegralHeight = false, Size = new System.Drawing.Size(330, 200) };
            foreach (string name in index.Profiles) list.Items.Add(name, true);
            current = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0) };
            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            confirm = new Button { Text = "确定", AutoSize = true, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "取消", AutoSize = true, DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(confirm); buttons.Controls.Add(cancel);
            table.Controls.Add(all); table.Controls.Add(list); table.Controls.Add(current); table.Controls.Add(buttons); Controls.Add(table);
            AcceptButton = confirm; CancelButton = cancel;
            all.CheckedChanged += (s, e) => {
                if (updating) return;
                updating = true;
                // Each SetItemChecked raises ItemCheck, which is ignored while updating; one
                // UpdateSelection call afterwards recomputes the status.
                for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, all.Checked);
                updating = false;
                UpdateSelection(-1, CheckState.Unchecked);
            };
            // ItemCheck fires before the new state is applied, so the changing row and its new
            // value are passed in rather than read back from the list.
            list.ItemCheck += (sender, e) => { if (!updating) UpdateSelection(e.Index, e.NewValue); };
            // Runs once so the status line and OK button match the initial all-checked list.
            UpdateSelection(-1, CheckState.Unchecked);
            Shown += (s, e) => { ConfigurationDialogs.AlignControls(this);
                float scale = DpiLayoutHelper.GetScaleFactor(this);
                // The list keeps its unscaled 330×200 until shown; this rescales it after
                // AlignControls, which does not size list boxes.
                list.Size = new System.Drawing.Size(DpiLayoutHelper.ScaleInt(330, scale), DpiLayoutHelper.ScaleInt(200, scale));
            };
        }
        /// <summary>
        /// changing is -1 when no row is mid-change, so every row is read from the list.
        /// </summary>
        private void UpdateSelection(int changing, CheckState value)
        {
            int count = 0; string included = null;
            for (int i = 0; i < list.Items.Count; i++)
            {
                bool checkd = i == changing ? value == CheckState.Checked : list.GetItemChecked(i);
                if (!checkd) continue;
                string name = (string)list.Items[i]; count++;
                // Keeps the first checked name unless the current configuration is checked, in
                // which case the current one is used: with A, B, C and current B, checking A and C
                // gives A, and checking A and B gives B.
                if (included == null || name == currentName) included = name;
            }
            // All checked → Checked, none → Unchecked, otherwise Indeterminate; wrapped in
            // updating so the select-all handler does not push its state back onto every row.
            updating = true; all.CheckState = count == list.Items.Count ? CheckState.Checked : count == 0 ? CheckState.Unchecked : CheckState.Indeterminate; updating = false;
            // OK stays disabled while nothing is checked.
            confirm.Enabled = count > 0;
            current.Text = count == 0 ? "请至少选择一份配置。" : "已选 " + count + " 项；包内当前配置：" + included;
        }
    }

    /// <summary>
    /// Name and reference dialog: an optional name field and an optional read-only reference list,
    /// validated on OK before the dialog closes.
    /// </summary>
    internal sealed class ConfigurationNameForm : ToolFormBase
    {
        private readonly TextBox name; private readonly ComboBox reference;
        public string ConfigurationName { get { return name.Text; } }
        public string ReferenceName { get { return reference.SelectedItem as string; } }
        /// <summary>
        /// -1 when no reference is selected or the reference list was not shown.
        /// </summary>
        public int ReferenceIndex { get { return reference.SelectedIndex; } }
        /// <summary>
        /// Only consulted when editName is true; set it before ShowDialog.
        /// </summary>
        public bool RequireUniqueName { get; set; }
        public ConfigurationNameForm(string title, string initialName,
                                     IEnumerable<string> references, bool editName)
        {
            Text = title; StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog; MinimizeBox = MaximizeBox = false;
            AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var table = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            name = new TextBox { Text = initialName ?? "", Width = 260, Anchor = AnchorStyles.Left };
            reference = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, Anchor = AnchorStyles.Left };
            // row advances only for rows that are added, so hidden rows leave no gap and the
            // buttons sit just below the last shown row.
            int row = 0;
            if (editName)
            {
                table.Controls.Add(new Label { Text = "配置名", AutoSize = true, Anchor = AnchorStyles.Right,
                    TextAlign = System.Drawing.ContentAlignment.MiddleRight}, 0, row);
                table.Controls.Add(name, 1, row++);
            }
            if (references != null)
            {
                foreach (string item in references) reference.Items.Add(item);
                if (reference.Items.Count > 0) reference.SelectedIndex = 0;
                table.Controls.Add(new Label { Text = "参考配置", AutoSize = true, Anchor = AnchorStyles.Right,
                    TextAlign = System.Drawing.ContentAlignment.MiddleRight}, 0, row);
                table.Controls.Add(reference, 1, row++);
            }
            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            var ok = new Button { Text = "确定", AutoSize = true, MinimumSize = new System.Drawing.Size(75, 23) };
            ok.Click += (s, e) => { try {
                if (editName) ConfigurationLibrary.ValidateName(name.Text);
                // The uniqueness check ignores case, so a name that differs from an existing
                // profile only in letter case is rejected.
                if (editName && RequireUniqueName && ConfigurationLibrary.ReadIndex().Profiles.Exists(p => string.Equals(p, name.Text, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException("已存在同名配置，请使用其他名称。");
                // With references shown but none selected (an empty list), OK silently does
                // nothing.
                if (references != null && reference.SelectedIndex < 0) return;
                DialogResult = DialogResult.OK; Close();
            } catch (Exception exception) {
                MessageBox.Show(this, exception.Message, "配置名", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                name.Focus();
            } };
            var cancel = new Button { Text = "取消", AutoSize = true, MinimumSize = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(ok); buttons.Controls.Add(cancel);
            table.Controls.Add(buttons, 1, row); Controls.Add(table);
            AcceptButton = ok; CancelButton = cancel;
            Shown += (s, e) => ConfigurationDialogs.AlignControls(this);
        }
    }
}
