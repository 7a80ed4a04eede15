/*
 * A dialog for reviewing and editing the frame-size list held in a FrameSizeTable.Edit. Frames can
 * be filtered by standard or custom series, added, removed, imported from an .xlsx workbook or
 * exported to one. Every change goes to the edit object, and only the confirm button calls Commit;
 * closing any other way leaves the changes uncommitted. Each button action runs through Run, which
 * logs any exception and shows its message instead of letting it escape the event handler, and
 * RefreshFrames rebuilds the visible list after each change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Padding = System.Windows.Forms.Padding;

namespace Welnolia.Tormetro.Views.Window
{
	internal sealed class FrameManagementForm : ToolFormBase
	{
		/// <summary>
		/// The working copy of the frame table; it is not readonly because PreviewFile replaces it
		/// with one read from a file.
		/// </summary>
		private FrameSizeTable.Edit edit;
		private readonly ListBox frames;
		private readonly CheckBox standard;
		private readonly CheckBox custom;
		private readonly Label status;
		public FrameManagementForm()
		{
			Text = "易出图-图幅管理";
			Name = "FrameManagementForm";
			Size = new Size(410, 540);
			MinimumSize = new Size(350, 400);
			StartPosition = FormStartPosition.CenterParent;
			edit = new FrameSizeTable.Edit();
			TableLayoutPanel layout = new TableLayoutPanel
			{
				Dock = DockStyle.Fill,
				ColumnCount = 1,
				RowCount = 4,
				Padding = new Padding(12)
			};
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			FlowLayoutPanel filters = new FlowLayoutPanel
			{
				AutoSize = true,
				Dock = DockStyle.Fill,
				FlowDirection = FlowDirection.RightToLeft
			};
			standard = new CheckBox { Name = "standardFrames", Text = "标准", Checked = true, AutoSize = true };
			custom = new CheckBox { Name = "customFrames", Text = "自定义", Checked = true, AutoSize = true };
			// With right-to-left flow the first control added sits rightmost, so custom appears to
			// the right of standard.
			filters.Controls.Add(custom);
			filters.Controls.Add(standard);
			frames = new ListBox
			{
				Name = "frameList",
				Dock = DockStyle.Fill,
				HorizontalScrollbar = true,
				IntegralHeight = false,
				SelectionMode = SelectionMode.MultiExtended
			};
			status = new Label
			{
				Name = "importStatus",
				AutoSize = true,
				Dock = DockStyle.Fill,
				ForeColor = Color.DarkGoldenrod,
				Padding = new Padding(0, 5, 0, 5)
			};
			TableLayoutPanel actions = new TableLayoutPanel
			{
				AutoSize = true,
				Dock = DockStyle.Fill,
				ColumnCount = 6,
				Margin = new Padding(0, 12, 0, 0)
			};
			actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			// The stretching fifth column is an empty spacer that pushes confirm to the right
			// edge, away from the four buttons on the left.
			actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			actions.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			ConfigurationDropDownButton export = new ConfigurationDropDownButton
			{
				Name = "exportFrames",
				Text = "导出",
				AutoSize = true
			};
			Button import = new Button { Name = "importFrames", Text = "导入", AutoSize = true };
			Button add = new Button { Name = "addFrame", Text = "新增", AutoSize = true };
			Button remove = new Button { Name = "removeFrames", Text = "删除", AutoSize = true, Enabled = false };
			Button confirm = new Button { Name = "confirmFrames", Text = "确定", AutoSize = true };
			actions.Controls.Add(export, 0, 0);
			actions.Controls.Add(import, 1, 0);
			actions.Controls.Add(add, 2, 0);
			actions.Controls.Add(remove, 3, 0);
			actions.Controls.Add(confirm, 5, 0);
			layout.Controls.Add(filters, 0, 0);
			layout.Controls.Add(frames, 0, 1);
			layout.Controls.Add(status, 0, 2);
			layout.Controls.Add(actions, 0, 3);
			Controls.Add(layout);
			AcceptButton = confirm;
			standard.CheckedChanged += delegate { RefreshFrames(); };
			custom.CheckedChanged += delegate { RefreshFrames(); };
			import.Click += delegate { Run(ImportFrames); };
			add.Click += delegate { Run(AddFrame); };
			frames.SelectedIndexChanged += delegate
			{
				// Removal is allowed only when something is selected and none of the selected
				// frames is in the standard series; one standard frame in a mixed selection
				// disables the button.
				bool canRemove = frames.SelectedItems.Count > 0;
				foreach (object value in frames.SelectedItems)
				{
					Frame frame = (Frame)value;
					if (FrameSizeRules.IsStandardSeries(frame))
					{
						canRemove = false;
					}
				}
				remove.Enabled = canRemove;
			};
			remove.Click += delegate
			{
				Run(delegate
				{
					List<Frame> selected = new List<Frame>();
					// The selection is copied into a list for edit.Remove, and the copy stays
					// valid after RefreshFrames clears the list items.
					foreach (Frame frame in frames.SelectedItems)
					{
						selected.Add(frame);
					}
					if (selected.Count == 0)
					{
						return;
					}
					DialogResult result = MessageBox.Show(
						this,
						"确定删除选中的 " + selected.Count + " 个自定义图幅吗？",
						"删除图幅",
						MessageBoxButtons.OKCancel,
						MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button2);
					if (result != DialogResult.OK)
					{
						return;
					}
					edit.Remove(selected);
					RefreshFrames();
				});
			};
			confirm.Click += delegate
			{
				Run(delegate
				{
					edit.Commit();
					DialogResult = DialogResult.OK;
					Close();
				});
			};
			export.Click += delegate
			{
				ContextMenuStrip menu = new ContextMenuStrip { Font = Font };
				menu.Items.Add("导出图幅列表", null, delegate { Run(delegate { ExportFrames(false); }); });
				menu.Items.Add("导出模板（含示例）", null, delegate { Run(delegate { ExportFrames(true); }); });
				// Disposal is posted with BeginInvoke so it runs after the Closed event finishes,
				// not from inside the menu's own handler.
				menu.Closed += delegate { menu.BeginInvoke((MethodInvoker)menu.Dispose); };
				menu.Show(export, new Point(0, export.Height));
			};
			Shown += delegate
			{
				// Button sizes are scaled once the form is shown, using the form's DPI factor. The
				// margin rounds half to even: at factor 1.5, 3 × 1.5 = 4.5 becomes 4 pixels, and
				// at 1.25, 3.75 rounds to 4.
				float factor = DpiLayoutHelper.GetScaleFactor(this);
				foreach (Control control in actions.Controls)
				{
					control.MinimumSize = new Size(DpiLayoutHelper.ScaleInt(55, factor), DpiLayoutHelper.ScaleInt(24, factor));
					int margin = (int)Math.Round(3 * factor, MidpointRounding.ToEven);
					control.Margin = new Padding(margin);
				}
				// Raises the minimum form width so the button row, plus the layout padding and 30
				// pixels of slack, cannot be squeezed below its preferred width.
				MinimumSize = new Size(Math.Max(MinimumSize.Width, actions.PreferredSize.Width + layout.Padding.Horizontal + 30), MinimumSize.Height);
			};
			// Fills the list once at construction, after the filter handlers are wired.
			RefreshFrames();
		}
		private void AddFrame()
		{
			AddCustomFrameForm form = new AddCustomFrameForm();
			// The add dialog sees the current working list, and SavePreferences is turned off for
			// it.
			form.ExistingFrames = edit.Frames;
			form.SavePreferences = false;
			form.StartPosition = FormStartPosition.CenterParent;
			using (form)
			{
				form.OnAppendFrame += delegate(object sender, Frame frame)
				{
					// Each appended frame gets its text rectangle set against the frames already
					// in the working list before it is added, so a later frame in the same session
					// sees the earlier ones.
					SelectFrameForm.InitFrameTextRect(frame, edit.Frames);
					edit.Add(frame);
				};
				form.ShowDialog(this);
				// The list is redrawn only when the dialog reports that a frame was added.
				if (form.FrameAdded)
				{
					RefreshFrames();
				}
			}
		}
		/// <summary>
		/// Parameterless callback type used by Run.
		/// </summary>
		private delegate void FrameAction();
		private void Run(FrameAction action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				Logger.Default.Error(ex);
				MessageBox.Show(this, ex.Message, "图幅操作未完成", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		private void RefreshFrames()
		{
			frames.BeginUpdate();
			try
			{
				frames.Items.Clear();
				foreach (Frame frame in edit.Frames)
				{
					bool isStandard = FrameSizeRules.IsStandardSeries(frame);
					// A frame is shown when the filter box for its series is checked; unchecking
					// both boxes empties the list without changing edit.
					if ((isStandard && standard.Checked) || (!isStandard && custom.Checked))
					{
						frames.Items.Add(frame);
					}
				}
			}
			finally
			{
				frames.EndUpdate();
			}
			// The pending-changes notice appears only while the current edit reports an import.
			status.Text = edit.HasImport ? "图幅修改待确认；点击确定才保存" : "";
		}
		private void ImportFrames()
		{
			OpenFileDialog dialog = new OpenFileDialog
			{
				Filter = "图幅列表（*.xlsx）|*.xlsx",
				Title = "导入图幅列表"
			};
			using (dialog)
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				PreviewFile(dialog.FileName);
			}
		}
		internal void PreviewFile(string path)
		{
			// The file is read into a fresh edit object, so a failed read (caught by Run) leaves
			// the current working copy untouched.
			FrameSizeTable.Edit value = new FrameSizeTable.Edit();
			value.Read(path);
			// These are the IDs from the table before the import. Frames whose ID is not among
			// them count as new and get their text rectangle set against that original list.
			Dictionary<decimal, bool> old = new Dictionary<decimal, bool>();
			foreach (Frame frame in value.Original)
			{
				old[frame.ID] = true;
			}
			foreach (Frame frame in value.Frames)
			{
				if (!old.ContainsKey(frame.ID))
				{
					SelectFrameForm.InitFrameTextRect(frame, value.Original);
				}
			}
			// The previous edit object is dropped, along with any uncommitted changes made to it
			// in this dialog.
			edit = value;
			RefreshFrames();
		}
		private void ExportFrames(bool template)
		{
			SaveFileDialog dialog = new SaveFileDialog
			{
				Filter = "图幅列表（*.xlsx）|*.xlsx",
				DefaultExt = "xlsx",
				FileName = template ? "图幅模板.xlsx" : "图幅列表.xlsx"
			};
			using (dialog)
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				List<FrameSizeTable.Row> rows;
				// A plain export writes the current working frames, uncommitted changes included;
				// the template writes three fixed example rows instead.
				if (!template)
				{
					rows = FrameSizeTable.Export(edit.Frames);
				}
				else
				{
					rows = new List<FrameSizeTable.Row>();
					rows.Add(new FrameSizeTable.Row(2, "A0", 1189, 841));
					rows.Add(new FrameSizeTable.Row(3, "A0+1/8", 1337, 841));
					rows.Add(new FrameSizeTable.Row(4, "自定义示例", 650, 450));
				}
				FrameTableWorkbook.Write(dialog.FileName, rows);
			}
		}
	}
}
