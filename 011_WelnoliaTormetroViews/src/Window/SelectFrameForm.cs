/*
 * Lists the frames held in the shared FrameCollection, filtered by the standard and custom
 * checkboxes, and lets the user drag a chosen frame into the drawing through the jigger at the
 * entered scale and rotation. Edits to the frame list (adding, deleting, changing the standard
 * size calculation mode) all go through SaveFrameChange. It snapshots the frame file, the settings
 * file and the in-memory list, applies the change and saves. On failure it restores all three and
 * throws an IOException. A configuration picker at the top is kept in step with
 * ConfigurationLibrary through static events, which are detached when the form closes.
 * Construction runs InitializeComponent, then Init (settings and frames), then InitializeProfiles
 * (which rebuilds the top row).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Geometry.Extension;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.DotNetPart.Linq;
using Welnolia.Tormetro.Views.Properties;
using Rectangle = Welnolia.Tormetro.Core.Geometry.Rectangle;

namespace Welnolia.Tormetro.Views.Window
{
	internal class SelectFrameForm : ToolFormBase
	{
		private IJigger _jigger;

		private IDatabase _database;

		private ConfigurationPicker _profiles;

		/// <summary>
		/// Starts as the shared instance and is reassigned to FrameCollection.Instance on every
		/// ConfigurationApplied; every edit in this form mutates this object directly.
		/// </summary>
		private FrameCollection _frameCollection = FrameCollection.Instance;

		/// <summary>
		/// Decides whether LocateFrame opens SelectRegionForm after a placement. LoopLocateFrame
		/// resets it to true, and it turns false once the user cancels that form, so a cancel stops
		/// the prompt for the rest of that placement loop.
		/// </summary>
		private bool _popupSelectRegionForm = true;

		private IContainer components;

		private ListBox listBox_frames;

		private Label label1;

		private Label label_newFrame;

		private Button button_OK;

		private TableLayoutPanel pnlMain;

		private Label label2;

		private Label label3;

		private NumericUpDown numericUpDown_scale;

		private Label label4;

		private ComboBox comboBox_degree;

		private FlowLayoutPanel flowLayoutPanel1;

		private CheckBox chkCustom;

		private CheckBox chkStandard;

		private ContextMenuStrip cmsFrameList;

		private ToolStripMenuItem 删除图幅ToolStripMenuItem;

		private ToolStripMenuItem 标准图幅尺寸计算方式ToolStripMenuItem;

		private ToolStripComboBox cmbStandardFrameSizeCalcMode;

		private Button btnCancel;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IMessageDisplayer Displayer { get; set; }

		/// <summary>
		/// Returning false keeps the designer from ever serializing Displayer, together with the
		/// attributes on the property.
		/// </summary>
		public bool ShouldSerializeDisplayer()
		{
			return false;
		}

		/// <summary>
		/// Order matters: Init needs the controls built by InitializeComponent, and
		/// InitializeProfiles moves flowLayoutPanel1 and reads the list selection that Init has
		/// set.
		/// </summary>
		public SelectFrameForm(IDatabase db, IJigger jigger)
		{
			InitializeComponent();
			_database = db;
			_jigger = jigger;
			Init();
			InitializeProfiles();
		}

		/// <summary>
		/// Builds a three-column row (caption label, stretching picker, checkbox panel), places it
		/// in row 0 of pnlMain spanning four columns, and takes over the spot that flowLayoutPanel1
		/// held in the designer layout.
		/// </summary>
		private void InitializeProfiles()
		{
			ConfigurationLibrary.EnsureCurrent();
			TableLayoutPanel tableLayoutPanel = new TableLayoutPanel
			{
				Name = "configurationRow",
				AutoSize = true,
				Dock = DockStyle.Fill,
				ColumnCount = 3,
				Margin = Padding.Empty
			};
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			// The middle column takes all remaining width, so only the picker grows when the form
			// is resized.
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			float scaleFactor = DpiLayoutHelper.GetScaleFactor(this);
			// The picker's starting size is 130 by 26 passed through the DPI helper with this
			// form's scale factor; the Shown handler later replaces the height.
			Size size = new Size(DpiLayoutHelper.ScaleInt(130, scaleFactor), DpiLayoutHelper.ScaleInt(26, scaleFactor));
			_profiles = new ConfigurationPicker
			{
				AutoSize = false,
				AutoEllipsis = true,
				MinimumSize = size,
				Size = size,
				Anchor = (AnchorStyles.Left | AnchorStyles.Right)
			};
			tableLayoutPanel.Controls.Add((Control)new Label
			{
				Text = "配置列表",
				AutoSize = true,
				Anchor = AnchorStyles.Right,
				TextAlign = ContentAlignment.MiddleRight
			}, 0, 0);
			tableLayoutPanel.Controls.Add(_profiles, 1, 0);
			// Both checkboxes are anchored right through the chained assignment.
			CheckBox checkBox = chkStandard;
			AnchorStyles anchor = (chkCustom.Anchor = AnchorStyles.Right);
			checkBox.Anchor = anchor;
			flowLayoutPanel1.Anchor = AnchorStyles.Left;
			flowLayoutPanel1.Dock = DockStyle.None;
			flowLayoutPanel1.AutoSize = true;
			flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			flowLayoutPanel1.FlowDirection = FlowDirection.LeftToRight;
			flowLayoutPanel1.WrapContents = false;
			// The designer adds chkCustom first, so moving chkStandard to index 0 makes it appear
			// to the left.
			flowLayoutPanel1.Controls.SetChildIndex(chkStandard, 0);
			pnlMain.Controls.Remove(flowLayoutPanel1);
			tableLayoutPanel.SetColumnSpan(flowLayoutPanel1, 1);
			tableLayoutPanel.SetRowSpan(flowLayoutPanel1, 1);
			tableLayoutPanel.Controls.Add(flowLayoutPanel1, 2, 0);
			pnlMain.Controls.Add(tableLayoutPanel, 0, 0);
			pnlMain.SetColumnSpan(tableLayoutPanel, 4);
			pnlMain.RowStyles[0].SizeType = SizeType.AutoSize;
			// After the form is shown and laid out, the picker takes button_OK's height and
			// margin, and the caption label takes the same margin, so the top row lines up with
			// the buttons.
			Shown += delegate
			{
				float scaleFactor2 = DpiLayoutHelper.GetScaleFactor(this);
				Size size2 = (_profiles.MinimumSize = (_profiles.Size = new Size(DpiLayoutHelper.ScaleInt(130, scaleFactor2), button_OK.Height)));
				_profiles.Margin = button_OK.Margin;
				tableLayoutPanel.Controls[0].Margin = button_OK.Margin;
			};
			// A switch is attempted only when the requested profile differs from the current one
			// in the index; any failure is reported in a message box and not propagated.
			_profiles.SelectionRequested += delegate
			{
				try
				{
					if (_profiles.RequestedName != ConfigurationLibrary.ReadIndex().Current)
					{
						ConfigurationDialogs.Switch(this, _profiles.RequestedName);
					}
				}
				catch (Exception ex)
				{
					ShowConfigurationError(ex);
				}
			};
			// OK is usable only while the selected item is a Frame.
			listBox_frames.SelectedIndexChanged += delegate
			{
				button_OK.Enabled = listBox_frames.SelectedItem is Frame;
			};
			// These are static events, so the FormClosed handler removes them again; both handlers
			// also return early once the form is disposed.
			ConfigurationLibrary.Applied += ConfigurationApplied;
			ConfigurationLibrary.FramesChanged += ConfigurationApplied;
			ConfigurationLibrary.ListChanged += ConfigurationListChanged;
			FormClosed += delegate
			{
				ConfigurationLibrary.Applied -= ConfigurationApplied;
				ConfigurationLibrary.FramesChanged -= ConfigurationApplied;
				ConfigurationLibrary.ListChanged -= ConfigurationListChanged;
			};
			// Fills the picker once at startup, and sets the OK state for whatever Init selected.
			ConfigurationListChanged(this, EventArgs.Empty);
			button_OK.Enabled = listBox_frames.SelectedItem is Frame;
		}

		private void ShowConfigurationError(Exception ex)
		{
			Logger.Default.Error(ex);
			MessageBox.Show(this, ex.Message, "配置操作未完成", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Reloads the profile names and the current profile from the library index into the
		/// picker.
		/// </summary>
		private void ConfigurationListChanged(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}
			try
			{
				ConfigurationLibrary.Index index = ConfigurationLibrary.ReadIndex();
				_profiles.SetItems(index.Profiles, index.Current);
			}
			catch (Exception ex)
			{
				ShowConfigurationError(ex);
			}
		}

		/// <summary>
		/// Remembers the selected frame's ID, reloads frames from file and reselects by ID.
		/// RefreshFrameList matches by reference, so the old object is looked up again in the
		/// reloaded collection. The picker is then refreshed as well.
		/// </summary>
		private void ConfigurationApplied(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}
			try
			{
				// Null when nothing is selected, which leaves the reloaded list without a
				// selection.
				decimal? selected = (listBox_frames.SelectedItem as Frame)?.ID;
				_frameCollection = FrameCollection.Instance;
				_frameCollection.ReadFromFile();
				Frame lastSelectFrame = ((!selected.HasValue) ? null : _frameCollection.FirstOrDefault((Frame f) => f.ID == selected.Value));
				RefreshFrameList(lastSelectFrame);
				ConfigurationListChanged(sender, e);
			}
			catch (Exception ex)
			{
				ShowConfigurationError(ex);
			}
		}

		/// <summary>
		/// NotifyFramesChanged runs in finally, so listeners reload even when saving the profile
		/// failed. This form is itself one of them, through ConfigurationApplied.
		/// </summary>
		private void SaveCurrentProfile()
		{
			try
			{
				ConfigurationLibrary.SaveCurrent();
			}
			catch (Exception ex)
			{
				ShowConfigurationError(ex);
			}
			finally
			{
				ConfigurationLibrary.NotifyFramesChanged();
			}
		}

		/// <summary>
		/// Runs change, refreshes the list and saves the frames (and the settings when saveSettings
		/// is true). Backups go to a fresh temp folder first. On failure after change has started,
		/// the in-memory list, the calc mode and both files are rolled back, and an IOException
		/// naming the backup folder is thrown.
		/// </summary>
		private void SaveFrameChange(MethodInvoker change, bool saveSettings)
		{
			// A JSON copy of the in-memory list; the rollback deserializes it to rebuild the
			// collection.
			string value = Newtonsoft.Json.JsonConvert.SerializeObject(new List<Frame>(_frameCollection));
			FrameSizeCalcMode standardFrameSizeCalcMode = YCTSettings.Instance.StandardFrameSizeCalcMode;
			// A unique folder per call, so concurrent or leftover backups never collide.
			string path = Path.Combine(PathHelper.TempPath, Guid.NewGuid().ToString("N"));
			string framePath = PathHelper.GetFramePath();
			string settingsPath = PathHelper.GetSettingsPath();
			bool frameExists = File.Exists(framePath);
			bool settingsExists = File.Exists(settingsPath);
			bool changed = false;
			bool recovering = false;
			// The caller's flag is saved here and restored in finally, whatever the outcome.
			bool requireConfigurationWriteSuccess = PlotterConfigHelper.RequireConfigurationWriteSuccess;
			Directory.CreateDirectory(path);
			try
			{
				if (frameExists)
				{
					File.Copy(framePath, Path.Combine(path, "frame"));
				}
				if (settingsExists)
				{
					File.Copy(settingsPath, Path.Combine(path, "setting"));
				}
				// Set before change runs, so a failure while copying the backups rethrows the
				// original exception without any rollback. Any failure from change onward is
				// rolled back.
				changed = true;
				change();
				RefreshFrameList();
				// Forced on only for the saves below.
				PlotterConfigHelper.RequireConfigurationWriteSuccess = true;
				_frameCollection.Save();
				if (saveSettings)
				{
					YCTSettings.Instance.Save();
				}
			}
			catch (Exception ex)
			{
				if (!changed)
				{
					throw;
				}
				recovering = true;
				// Of the settings, only StandardFrameSizeCalcMode is restored in memory; the
				// settings file is restored from the backup copy below.
				YCTSettings.Instance.StandardFrameSizeCalcMode = standardFrameSizeCalcMode;
				_frameCollection.Clear();
				foreach (Frame item in Newtonsoft.Json.JsonConvert.DeserializeObject<List<Frame>>(value))
				{
					_frameCollection.Add(item);
				}
				Exception recoveryError = null;
				// Each file is restored on its own. A file that did not exist before is deleted if
				// the change created it. When both restores fail, only the second error is
				// reported.
				try
				{
					if (frameExists)
					{
						File.Copy(Path.Combine(path, "frame"), framePath, true);
					}
					else if (File.Exists(framePath))
					{
						File.Delete(framePath);
					}
				}
				catch (Exception exception)
				{
					recoveryError = exception;
				}
				try
				{
					if (settingsExists)
					{
						File.Copy(Path.Combine(path, "setting"), settingsPath, true);
					}
					else if (File.Exists(settingsPath))
					{
						File.Delete(settingsPath);
					}
				}
				catch (Exception exception)
				{
					recoveryError = exception;
				}
				// recovering is already true, so finally keeps the backup folder whose path this
				// message gives.
				throw new IOException("图幅修改未完成，未更新配置快照。纸张可能已部分更新，请检查后重试。" + ((recoveryError == null) ? "原图幅数据已恢复。" : ("数据文件恢复失败：" + recoveryError.Message)) + "恢复材料：" + path, ex);
			}
			finally
			{
				PlotterConfigHelper.RequireConfigurationWriteSuccess = requireConfigurationWriteSuccess;
				if (!recovering)
				{
					try
					{
						Directory.Delete(path, true);
					}
					catch (Exception exception)
					{
						Logger.Default.Warn(exception);
					}
				}
				// Listeners are notified whether the change succeeded or was rolled back, as long
				// as change was attempted.
				if (changed)
				{
					ConfigurationLibrary.NotifyFramesChanged();
				}
			}
		}

		private void Init()
		{
			KeyPreview = true;
			label_newFrame.Text = Resources.newFrame;
			button_OK.Text = Resources.confirm;
			label2.Text = Resources.paperScale;
			label3.Text = Resources.rotate;
			label4.Text = Resources.degree;
			// The stored rotation is used directly as an index into these four items, and
			// FormClosing writes the index back.
			comboBox_degree.Items.Add(0);
			comboBox_degree.Items.Add(90);
			comboBox_degree.Items.Add(180);
			comboBox_degree.Items.Add(270);
			comboBox_degree.SelectedIndex = (int)YCTSettings.Instance.LastFrameRotation;
			Text = string.Format("{0}-{1}", Resources.main_menu_name, Resources.selectFrame);
			_frameCollection.ReadFromFile();
			int val = YCTSettings.Instance.PaperScale;
			numericUpDown_scale.Value = val;
			chkStandard.Checked = YCTSettings.Instance.StandardFrame;
			chkCustom.Checked = YCTSettings.Instance.CustomFrame;
			// A remembered frame forces its own category checkbox on, so the filtered list can
			// show and select it.
			Frame frame = GetLastSelectFrame();
			if (frame != null)
			{
				if (FrameSizeRules.IsStandardSeries(frame))
				{
					chkStandard.Checked = true;
				}
				else
				{
					chkCustom.Checked = true;
				}
			}
			RefreshFrameList(frame);
			// Attached only after the initial Checked assignments, so loading does not trigger a
			// refresh or a settings save.
			chkStandard.CheckedChanged += chkStandard_CheckedChanged;
			chkCustom.CheckedChanged += chkStandard_CheckedChanged;
		}

		/// <summary>
		/// A negative stored ID means no previous choice; otherwise this is a linear search by
		/// exact decimal match.
		/// </summary>
		private Frame GetLastSelectFrame()
		{
			if (YCTSettings.Instance.LastSelectFrameId < 0m)
			{
				return null;
			}
			foreach (Frame frame in _frameCollection)
			{
				if (frame.ID.CompareTo(YCTSettings.Instance.LastSelectFrameId) == 0)
				{
					return frame;
				}
			}
			return null;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			new ScreenAnalyticsItem(Resources.selectFrame).UploadAsync();
			new EventAnalyticsItem(Resources.selectFrame, Resources.tip, null, 0).UploadAsync();
		}

		private void button_OK_Click(object sender, EventArgs e)
		{
			if (listBox_frames.SelectedItem is Frame frame)
			{
				LoopLocateFrame(frame);
			}
		}

		/// <summary>
		/// AddCustomFrameForm raises OnAppendFrame, which saves each frame through SaveFrameChange.
		/// The profile snapshot is written once afterwards, only if a frame was added. Errors are
		/// logged, echoed to Displayer and reported to analytics.
		/// </summary>
		private void label_newFrame_Click(object sender, EventArgs e)
		{
			try
			{
				using AddCustomFrameForm addCustomFrameForm = new AddCustomFrameForm
				{
					ShowInTaskbar = true,
					StartPosition = FormStartPosition.CenterParent,
					Displayer = Displayer
				};
				addCustomFrameForm.OnAppendFrame += AddForm_OnAppendFrame;
				addCustomFrameForm.ShowDialog();
				addCustomFrameForm.OnAppendFrame -= AddForm_OnAppendFrame;
				if (addCustomFrameForm.FrameAdded)
				{
					SaveCurrentProfile();
				}
			}
			catch (Exception ex)
			{
				Logger.Default.Warn(ex);
				Displayer?.Console(ex.Message);
				new ExceptionAnalyticsItem(ex).UploadAsync();
			}
		}

		/// <summary>
		/// Hides the form and starts a drag at the mouse position converted to world coordinates,
		/// sized as the frame measurement times the scale. For example, 841 by 594 at scale 100
		/// drags 84100 by 59400. Returns false after a completed placement, so the loop runs again,
		/// and true when the drag ends any other way.
		/// </summary>
		private bool LocateFrame(Frame selected, IUserInteraction userIter)
		{
			Hide();
			int width = selected.Measurement.Width;
			int height = selected.Measurement.Height;
			Logger.Default.InfoFormat("New frame. Size:{0}; Extent:{1}.", width, height);
			Point3D leftBottom = _database.ScreenToWCS(Control.MousePosition);
			double scale = GetScale();
			if (_jigger.DragRectangle(leftBottom, (double)width * scale, (double)height * scale, GetRotation(), scale, selected, out var rectangle) == JiggerStatus.Complete)
			{
				Logger.Default.DebugFormat("Frame position. LB:{0}; RT:{1}.", rectangle.LeftBottom, rectangle.RightTop);
				// The region form opens only when settings allow it, the user has not cancelled it
				// in this loop, and the frame still lacks a number or title rectangle.
				if (YCTSettings.Instance.PopupSelectRegionForm && _popupSelectRegionForm && (selected.RelNumberRect == null || selected.RelTitleRect == null))
				{
					SelectRegionForm selectRegionForm = new SelectRegionForm(_database, _jigger, selected, _frameCollection, rectangle, GetRotation())
					{
						ShowInTaskbar = true,
						StartPosition = FormStartPosition.CenterParent,
						Displayer = Displayer
					};
					selectRegionForm.ShowDialog();
					_popupSelectRegionForm = !selectRegionForm.Cancelled;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Items are boxed ints, so the unbox works only for the four values added in Init; any
		/// other value throws.
		/// </summary>
		private Rotation GetRotation()
		{
			int degree = (int)comboBox_degree.SelectedItem;
			if (degree == 0)
			{
				return Rotation.DEGREE_0;
			}
			if (degree == 90)
			{
				return Rotation.DEGREE_90;
			}
			if (degree == 180)
			{
				return Rotation.DEGREE_180;
			}
			if (degree == 270)
			{
				return Rotation.DEGREE_270;
			}
			throw new ArgumentOutOfRangeException(Resources.RotationError);
		}

		private double GetScale()
		{
			return Convert.ToDouble(numericUpDown_scale.Value);
		}

		/// <summary>
		/// Null frames are ignored. Non-standard frames are refused once 200 custom frames exist.
		/// Text regions are seeded before the save. Errors are shown and rethrown to the form that
		/// raised the event.
		/// </summary>
		private void AddForm_OnAppendFrame(object sender, Frame frame)
		{
			if (frame == null)
			{
				return;
			}
			if (!FrameSizeRules.IsStandardSeries(frame) && FrameSizeTable.CountCustom(_frameCollection) >= 200)
			{
				throw new InvalidOperationException("自定义图幅最多200个，请先删除不需要的图幅。");
			}
			InitFrameTextRect(frame, _frameCollection);
			try
			{
				SaveFrameChange(delegate
				{
					_frameCollection.Add(frame);
				}, saveSettings: false);
			}
			catch (Exception ex)
			{
				ShowConfigurationError(ex);
				throw;
			}
		}

		/// <summary>
		/// Finds the frame's size class (taken directly for standard frames, classified from the
		/// measurement otherwise) and the stored text-rect setting for that size and direction. It
		/// also finds a standard NORMAL-extent frame of the same size in source. It then maps that
		/// frame's four relative regions onto this frame's rectangle, stored at zero rotation. If
		/// any lookup fails, the frame is left unchanged.
		/// </summary>
		internal static void InitFrameTextRect(Frame frame, IEnumerable<Frame> source)
		{
			FrameSize size = default(FrameSize);
			FrameExtent extent = default(FrameExtent);
			FrameRounding rounding = default(FrameRounding);
			if (frame.IsStandard)
			{
				size = frame.GetFrameSize();
			}
			else if (!FrameSizeRules.TryClassify(frame.Measurement, ref size, ref extent, ref rounding))
			{
				return;
			}
			if (YCTSettings.Instance.NewFrameTextRectSetting == null || !YCTSettings.Instance.NewFrameTextRectSetting.ContainsKey(size) || YCTSettings.Instance.NewFrameTextRectSetting[size] == null || !YCTSettings.Instance.NewFrameTextRectSetting[size].ContainsKey(frame.DirectionMode))
			{
				return;
			}
			FrameTextRectSettingAnthor value = YCTSettings.Instance.NewFrameTextRectSetting[size][frame.DirectionMode];
			Frame frame2 = source.FirstOrDefault((Frame f) => f.IsStandard && f.GetFrameExtent() == FrameExtent.NORMAL && f.GetFrameSize() == size);
			if (frame2 == null)
			{
				return;
			}
			Rectangle frameRect = frame2.GetFrameRect();
			Rectangle frameRect2 = frame.GetFrameRect();
			frame.SetRelItemRect(SelectRegionForm.GetRelRect(SelectRegionForm.GetSelectRectByOgignFrame(frameRect, frame2.RelItemRect, value, frameRect2), frameRect2), Rotation.DEGREE_0);
			frame.SetRelTitleRect(SelectRegionForm.GetRelRect(SelectRegionForm.GetSelectRectByOgignFrame(frameRect, frame2.RelTitleRect, value, frameRect2), frameRect2), Rotation.DEGREE_0);
			frame.SetRelNumberRect(SelectRegionForm.GetRelRect(SelectRegionForm.GetSelectRectByOgignFrame(frameRect, frame2.RelNumberRect, value, frameRect2), frameRect2), Rotation.DEGREE_0);
			frame.SetRelSizeRect(SelectRegionForm.GetRelRect(SelectRegionForm.GetSelectRectByOgignFrame(frameRect, frame2.RelSizeRect, value, frameRect2), frameRect2), Rotation.DEGREE_0);
		}

		/// <summary>
		/// One standard-series frame in the selection cancels the whole delete. An empty selection
		/// shows a hint. Otherwise, after confirmation showing the count, the frames are removed
		/// through SaveFrameChange and the profile is saved.
		/// </summary>
		private void 删除图幅ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			List<Frame> list = new List<Frame>();
			foreach (Frame selectedItem in listBox_frames.SelectedItems)
			{
				if (FrameSizeRules.IsStandardSeries(selectedItem))
				{
					MessageBox.Show(this, "内置标准图幅和标准加长图幅不能删除。", Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
				list.Add(selectedItem);
			}
			if (list.Count < 1)
			{
				MessageBox.Show(this, Resources.RemoveFrameTip, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else if (MessageBox.Show(this, string.Format(Resources.RemoveFrameXunwen, list.Count), Resources.xunwen, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
			{
				try
				{
					SaveFrameChange(delegate
					{
						foreach (Frame item in list)
						{
							_frameCollection.Remove(item);
						}
					}, saveSettings: false);
					SaveCurrentProfile();
				}
				catch (Exception ex)
				{
					ShowConfigurationError(ex);
				}
			}
		}

		/// <summary>
		/// A frame is listed when it is standard-series and Standard is checked, or custom and
		/// Custom is checked; with both unchecked the list is empty. The selection is restored by
		/// reference to lastSelectFrame.
		/// </summary>
		private void RefreshFrameList(Frame lastSelectFrame = null)
		{
			bool standardChecked = chkStandard.Checked;
			bool customChecked = chkCustom.Checked;
			listBox_frames.Items.Clear();
			foreach (Frame frame in _frameCollection)
			{
				bool isStandardSeries = FrameSizeRules.IsStandardSeries(frame);
				if ((standardChecked || !isStandardSeries) && (customChecked || isStandardSeries))
				{
					int index = listBox_frames.Items.Add(frame);
					if (lastSelectFrame == frame && index >= 0)
					{
						listBox_frames.SelectedItem = frame;
					}
				}
			}
			button_OK.Enabled = listBox_frames.SelectedItem is Frame;
		}

		private void listBox_frames_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// IndexFromPoint returns -1 when the click is not on an item, so double-clicks on
			// empty space do nothing.
			if (listBox_frames.IndexFromPoint(e.Location) != -1 && listBox_frames.SelectedItem is Frame frame)
			{
				LoopLocateFrame(frame);
			}
		}

		/// <summary>
		/// Saves the choice as the last selected frame, then keeps placing copies until LocateFrame
		/// reports a drag that did not complete, and shows the form again.
		/// </summary>
		private void LoopLocateFrame(Frame selected)
		{
			try
			{
				YCTSettings.Instance.LastSelectFrameId = selected.ID;
				YCTSettings.Instance.Save();
				_popupSelectRegionForm = true;
				for (bool stopped = false; !stopped; stopped = LocateFrame(selected, null))
				{
				}
				Show();
			}
			catch (Exception ex)
			{
				Logger.Default.Warn(ex);
				Displayer?.Console(ex.Message);
				new ExceptionAnalyticsItem(ex).UploadAsync();
			}
		}

		private void SelectFrameForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}

		/// <summary>
		/// Copies the scale and the rotation index into the settings object; this handler does not
		/// call Save.
		/// </summary>
		private void SelectFrameForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				YCTSettings.Instance.PaperScale = (int)numericUpDown_scale.Value;
				YCTSettings.Instance.LastFrameRotation = (Rotation)comboBox_degree.SelectedIndex;
			}
			catch (Exception ex)
			{
				new ExceptionAnalyticsItem(ex).UploadAsync();
			}
		}

		/// <summary>
		/// Shared by both checkboxes: it stores both states, refilters the list and saves the
		/// settings.
		/// </summary>
		private void chkStandard_CheckedChanged(object sender, EventArgs e)
		{
			YCTSettings.Instance.StandardFrame = chkStandard.Checked;
			YCTSettings.Instance.CustomFrame = chkCustom.Checked;
			RefreshFrameList();
			YCTSettings.Instance.Save();
		}

		private void btnShare_Click(object sender, EventArgs e)
		{
			new ShareForm().Show(this);
		}

		/// <summary>
		/// Brings the menu's combo in line with the stored mode each time the menu opens.
		/// </summary>
		private void cmsFrameList_Opening(object sender, CancelEventArgs e)
		{
			cmbStandardFrameSizeCalcMode.SelectedIndex = (int)YCTSettings.Instance.StandardFrameSizeCalcMode;
		}

		/// <summary>
		/// The combo index is cast to the mode. Each frame's measurement is reset and read again so
		/// it is recomputed under the new mode, and settings are saved too. Resetting SelectedIndex
		/// in finally re-enters this handler, but the mode then equals the setting (the old one
		/// after a rollback), so nothing runs twice.
		/// </summary>
		private void cmbStandardFrameSizeCalcMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			FrameSizeCalcMode mode = (FrameSizeCalcMode)cmbStandardFrameSizeCalcMode.SelectedIndex;
			if (mode != YCTSettings.Instance.StandardFrameSizeCalcMode)
			{
				try
				{
					SaveFrameChange(delegate
					{
						YCTSettings.Instance.StandardFrameSizeCalcMode = mode;
						foreach (Frame frame in _frameCollection)
						{
							frame.ResetMeasurement();
							_ = frame.Measurement;
						}
					}, saveSettings: true);
					SaveCurrentProfile();
				}
				catch (Exception ex)
				{
					ShowConfigurationError(ex);
				}
				finally
				{
					cmbStandardFrameSizeCalcMode.SelectedIndex = (int)YCTSettings.Instance.StandardFrameSizeCalcMode;
					cmsFrameList.Hide();
				}
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Keeps the scale box's margin equal to the rotation combo's so the two columns align;
		/// SelectFrameForm_Load does the same once at load.
		/// </summary>
		private void pnlMain_VisibleChanged(object sender, EventArgs e)
		{
			if (pnlMain.Visible)
			{
				pnlMain.SuspendLayout();
				numericUpDown_scale.Margin = comboBox_degree.Margin;
				pnlMain.ResumeLayout();
			}
		}

		private void SelectFrameForm_Load(object sender, EventArgs e)
		{
			numericUpDown_scale.Margin = comboBox_degree.Margin;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. chkCustom is added before chkStandard, both start checked, and the
		/// scale starts at 100 with a maximum of 10000. The calc-mode combo gets four items whose
		/// index is cast to FrameSizeCalcMode.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(SelectFrameForm));
			listBox_frames = new ListBox();
			cmsFrameList = new ContextMenuStrip(components);
			删除图幅ToolStripMenuItem = new ToolStripMenuItem();
			标准图幅尺寸计算方式ToolStripMenuItem = new ToolStripMenuItem();
			cmbStandardFrameSizeCalcMode = new ToolStripComboBox();
			label1 = new Label();
			label_newFrame = new Label();
			button_OK = new Button();
			pnlMain = new TableLayoutPanel();
			label2 = new Label();
			label3 = new Label();
			numericUpDown_scale = new NumericUpDown();
			label4 = new Label();
			comboBox_degree = new ComboBox();
			flowLayoutPanel1 = new FlowLayoutPanel();
			chkCustom = new CheckBox();
			chkStandard = new CheckBox();
			btnCancel = new Button();
			cmsFrameList.SuspendLayout();
			pnlMain.SuspendLayout();
			((ISupportInitialize)numericUpDown_scale).BeginInit();
			flowLayoutPanel1.SuspendLayout();
			SuspendLayout();
			pnlMain.SetColumnSpan(listBox_frames, 4);
			listBox_frames.ContextMenuStrip = cmsFrameList;
			componentResourceManager.ApplyResources(listBox_frames, "listBox_frames");
			listBox_frames.FormattingEnabled = true;
			listBox_frames.Name = "listBox_frames";
			listBox_frames.MouseDoubleClick += listBox_frames_MouseDoubleClick;
			cmsFrameList.Items.AddRange(new ToolStripItem[2] { 删除图幅ToolStripMenuItem, 标准图幅尺寸计算方式ToolStripMenuItem });
			cmsFrameList.Name = "cmsFrameList";
			cmsFrameList.RenderMode = ToolStripRenderMode.System;
			cmsFrameList.ShowImageMargin = false;
			componentResourceManager.ApplyResources(cmsFrameList, "cmsFrameList");
			cmsFrameList.Opening += cmsFrameList_Opening;
			删除图幅ToolStripMenuItem.Name = "删除图幅ToolStripMenuItem";
			componentResourceManager.ApplyResources(删除图幅ToolStripMenuItem, "删除图幅ToolStripMenuItem");
			删除图幅ToolStripMenuItem.Click += 删除图幅ToolStripMenuItem_Click;
			标准图幅尺寸计算方式ToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[1] { cmbStandardFrameSizeCalcMode });
			标准图幅尺寸计算方式ToolStripMenuItem.Name = "标准图幅尺寸计算方式ToolStripMenuItem";
			componentResourceManager.ApplyResources(标准图幅尺寸计算方式ToolStripMenuItem, "标准图幅尺寸计算方式ToolStripMenuItem");
			cmbStandardFrameSizeCalcMode.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbStandardFrameSizeCalcMode.Items.AddRange(new object[4]
			{
				componentResourceManager.GetString("cmbStandardFrameSizeCalcMode.Items"),
				componentResourceManager.GetString("cmbStandardFrameSizeCalcMode.Items1"),
				componentResourceManager.GetString("cmbStandardFrameSizeCalcMode.Items2"),
				componentResourceManager.GetString("cmbStandardFrameSizeCalcMode.Items3")
			});
			cmbStandardFrameSizeCalcMode.Name = "cmbStandardFrameSizeCalcMode";
			componentResourceManager.ApplyResources(cmbStandardFrameSizeCalcMode, "cmbStandardFrameSizeCalcMode");
			cmbStandardFrameSizeCalcMode.SelectedIndexChanged += cmbStandardFrameSizeCalcMode_SelectedIndexChanged;
			pnlMain.SetColumnSpan(label1, 3);
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			componentResourceManager.ApplyResources(label_newFrame, "label_newFrame");
			label_newFrame.ForeColor = SystemColors.HotTrack;
			label_newFrame.Name = "label_newFrame";
			label_newFrame.Click += label_newFrame_Click;
			componentResourceManager.ApplyResources(button_OK, "button_OK");
			button_OK.Name = "button_OK";
			button_OK.UseVisualStyleBackColor = true;
			button_OK.Click += button_OK_Click;
			componentResourceManager.ApplyResources(pnlMain, "pnlMain");
			pnlMain.Controls.Add(listBox_frames, 0, 1);
			pnlMain.Controls.Add(label1, 0, 2);
			pnlMain.Controls.Add(label2, 0, 3);
			pnlMain.Controls.Add(label3, 0, 4);
			pnlMain.Controls.Add(numericUpDown_scale, 1, 3);
			pnlMain.Controls.Add(label_newFrame, 3, 2);
			pnlMain.Controls.Add(label4, 2, 4);
			pnlMain.Controls.Add(comboBox_degree, 1, 4);
			pnlMain.Controls.Add(flowLayoutPanel1, 1, 0);
			pnlMain.Controls.Add(button_OK, 3, 4);
			pnlMain.Controls.Add(btnCancel, 3, 3);
			pnlMain.Name = "pnlMain";
			pnlMain.VisibleChanged += pnlMain_VisibleChanged;
			componentResourceManager.ApplyResources(label2, "label2");
			label2.Name = "label2";
			componentResourceManager.ApplyResources(label3, "label3");
			label3.Name = "label3";
			componentResourceManager.ApplyResources(numericUpDown_scale, "numericUpDown_scale");
			numericUpDown_scale.Maximum = new decimal(new int[4] { 10000, 0, 0, 0 });
			numericUpDown_scale.Name = "numericUpDown_scale";
			numericUpDown_scale.Value = new decimal(new int[4] { 100, 0, 0, 0 });
			componentResourceManager.ApplyResources(label4, "label4");
			label4.Name = "label4";
			componentResourceManager.ApplyResources(comboBox_degree, "comboBox_degree");
			comboBox_degree.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox_degree.FormattingEnabled = true;
			comboBox_degree.Name = "comboBox_degree";
			pnlMain.SetColumnSpan(flowLayoutPanel1, 3);
			flowLayoutPanel1.Controls.Add(chkCustom);
			flowLayoutPanel1.Controls.Add(chkStandard);
			componentResourceManager.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
			flowLayoutPanel1.Name = "flowLayoutPanel1";
			componentResourceManager.ApplyResources(chkCustom, "chkCustom");
			chkCustom.Checked = true;
			chkCustom.CheckState = CheckState.Checked;
			chkCustom.Name = "chkCustom";
			chkCustom.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(chkStandard, "chkStandard");
			chkStandard.Checked = true;
			chkStandard.CheckState = CheckState.Checked;
			chkStandard.Name = "chkStandard";
			chkStandard.UseVisualStyleBackColor = true;
			btnCancel.DialogResult = DialogResult.Cancel;
			componentResourceManager.ApplyResources(btnCancel, "btnCancel");
			btnCancel.Name = "btnCancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += btnCancel_Click;
			componentResourceManager.ApplyResources(this, "$this");
			CancelButton = btnCancel;
			base.Controls.Add(pnlMain);
			FormBorderStyle = FormBorderStyle.Sizable;
			base.Name = "SelectFrameForm";
			FormClosing += SelectFrameForm_FormClosing;
			Load += SelectFrameForm_Load;
			KeyDown += SelectFrameForm_KeyDown;
			cmsFrameList.ResumeLayout(false);
			pnlMain.ResumeLayout(false);
			pnlMain.PerformLayout();
			((ISupportInitialize)numericUpDown_scale).EndInit();
			flowLayoutPanel1.ResumeLayout(false);
			flowLayoutPanel1.PerformLayout();
			ResumeLayout(false);
		}
	}
}
