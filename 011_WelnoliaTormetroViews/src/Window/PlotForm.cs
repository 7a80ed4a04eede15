using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.ComponentModel;

using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Win32;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.License;
using System.Linq;
using Welnolia.Tormetro.Core.Login;
using LicenseManager = Welnolia.Tormetro.Core.License.LicenseManager;


namespace Welnolia.Tormetro.Views.Window
{
	/// <summary>
	/// 图纸打印
	/// </summary>
	internal partial class PlotForm : FormBase
	{
		private void DataGridView_paper_CellClick(object sender, DataGridViewCellMouseEventArgs e)
        {
			if (_loadState.Loading)
				return;

			if (e.ColumnIndex < 0)
				return;

			if (dataGridView_paper.Columns[e.ColumnIndex].Name == "Selected")
			{
				var headerCell = (DatagridViewCheckBoxHeaderCell)dataGridView_paper.Columns[e.ColumnIndex].HeaderCell;
				if (e.ColumnIndex == 0 && e.RowIndex == -1)
				{
					_frameBlocks.ForEach(p => p.Selected = !headerCell.Checked);
					dataGridView_paper.InvalidateColumn(e.ColumnIndex);
				}
				else if (e.ColumnIndex == 0 && e.RowIndex >= 0)
				{
					if ((bool)dataGridView_paper[e.ColumnIndex, e.RowIndex].Value)
					{
						_selectAll = false;
						headerCell.Checked = _selectAll;
						dataGridView_paper.InvalidateCell(headerCell);
					}

					var frameBlockIndex = _frameBlocks.FindIndex(p => p.Index == (int)dataGridView_paper["Index", e.RowIndex].Value);
					if (frameBlockIndex >= 0)
					{
						_frameBlocks[frameBlockIndex].Selected = !_frameBlocks[frameBlockIndex].Selected;
						var selectedBlocks = GetSelectedBlocks();
						if (selectedBlocks.Contains(_frameBlocks[frameBlockIndex]))
						{
							foreach (var item in selectedBlocks)
								item.Selected = _frameBlocks[frameBlockIndex].Selected;
						}
					}

					dataGridView_paper.InvalidateColumn(e.ColumnIndex);
				}
			}
        }

        private void DataGridView_file_CellClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex < 0)
                return;
            if (dataGridView_file.Columns[e.ColumnIndex].Name == "Selected")
            {
                var headerCell = (DatagridViewCheckBoxHeaderCell)dataGridView_file.Columns[e.ColumnIndex].HeaderCell;
                if (e.ColumnIndex == 0 && e.RowIndex == -1)
                {
                    _dwgFilePrintInfos.ForEach(p => p.Selected = !headerCell.Checked);
                    dataGridView_file.InvalidateColumn(e.ColumnIndex);
                }
                else if (e.ColumnIndex == 0 && e.RowIndex >= 0)
                {
                    if ((bool)dataGridView_file[e.ColumnIndex, e.RowIndex].Value)
                    {
                        _selectAll = false;
                        headerCell.Checked = _selectAll;
                        dataGridView_file.InvalidateCell(headerCell);
                    }

                    var frameBlockIndex = _dwgFilePrintInfos.FindIndex(p => p.Index == (int)dataGridView_file["Index", e.RowIndex].Value);
                    if (frameBlockIndex >= 0)
                    {
                        _dwgFilePrintInfos[frameBlockIndex].Selected = !_dwgFilePrintInfos[frameBlockIndex].Selected;
                        var selectedFile = GetSelectedFile();
                        if (selectedFile.Contains(_dwgFilePrintInfos[frameBlockIndex]))
                        {
                            foreach (var item in selectedFile)
                                item.Selected = _dwgFilePrintInfos[frameBlockIndex].Selected;
                        }
                    }

                    dataGridView_file.InvalidateColumn(e.ColumnIndex);
                }
            }
        }

        private void PlotForm_OnCheckBoxClicked(int columnIndex, bool state)
		{
			_frameBlocks.ForEach(p => p.Selected = state);
		}

        /// <summary>
        /// 初始化打印进度
        /// </summary>
        private void InitPrintProgress()
		{
			_frameBlocks = new List<FrameBlock>();
			_lastMouseEnterRow = null;
			SetDataSource(_frameBlocks, false);

			_loadState = new FrameLoadState();

            dataGridView_paper.Refresh();

            SetProgressVisible(true);
		}

		private void SetProgressVisible(bool visible)
        {
            pnlFilePrintTotalProgress.Visible = visible;
            labFilePrintTotal.Text = "";
            progressFilePrintTotal.Value = 0;
            pnlFilePrintProgress.Visible = visible;
            labFilePrint.Text = "";
            progressFilePrint.Value = 0;
        }

        private void DataGridView_paper_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            if (dataGridView_paper.Columns != null)
            {
				var cell = dataGridView_paper.Columns["Selected"].HeaderCell as DatagridViewCheckBoxHeaderCell;
				if (cell != null)
					cell.Checked = _selectAll;
				if (dataGridView_paper.Columns["Selected"].HeaderCell != null)
					dataGridView_paper.InvalidateCell(dataGridView_paper.Columns["Selected"].HeaderCell);

				foreach (DataGridViewColumn column in dataGridView_paper.Columns)
				{
					if (string.IsNullOrEmpty(column.DataPropertyName))
						continue;

					column.SortMode = DataGridViewColumnSortMode.Programmatic;
					//恢复排序
					if (column.HeaderCell != null 
						&& YCTSettings.Instance.PlotListSortColumn != null 
						&& YCTSettings.Instance.PlotListSortColumn.Name == column.Name)
						column.HeaderCell.SortGlyphDirection = YCTSettings.Instance.PlotListSortColumn.SortOrder;
					var header = FrameBlock.GetHeaderText(column.DataPropertyName);
					if (!string.IsNullOrEmpty(header))
						column.HeaderText = header;
				}
			}

            dataGridView_paper.Refresh();
            dataGridView_paper.RefreshEdit();
		}

        private void DataGridView_file_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            if (dataGridView_file.Columns != null)
            {
                var cell = dataGridView_file.Columns["Selected"].HeaderCell as DatagridViewCheckBoxHeaderCell;
                if (cell != null)
                    cell.Checked = _selectAll;
                if (dataGridView_file.Columns["Selected"].HeaderCell != null)
                    dataGridView_file.InvalidateCell(dataGridView_file.Columns["Selected"].HeaderCell);
            }

            dataGridView_file.Refresh();
            dataGridView_file.RefreshEdit();
        }

        private void DataGridView_paper_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (_loadState.Loading)
				return;

			var column = dataGridView_paper.Columns[e.ColumnIndex];
			if (column == null || string.IsNullOrEmpty(column.DataPropertyName) || column.DataPropertyName == "Selected")
				return;

			var sortOrder = column.HeaderCell.SortGlyphDirection;
			switch (sortOrder)
			{
				case SortOrder.None:
					column.HeaderCell.SortGlyphDirection = SortOrder.Ascending;
					YCTSettings.Instance.PlotListSortColumn = new ColumnSortEntity { Name = column.Name, SortOrder = SortOrder.Ascending };
					break;
				case SortOrder.Ascending:
					column.HeaderCell.SortGlyphDirection = SortOrder.Descending;
					YCTSettings.Instance.PlotListSortColumn = new ColumnSortEntity { Name = column.Name, SortOrder = SortOrder.Descending };
					break;
				case SortOrder.Descending:
					//恢复默认
					YCTSettings.Instance.PlotListSortColumn = null;
					_frameBlocks = SortFrame(_frameBlocks, YCTSettings.Instance.StartIndex);
					RefreshOutFileNameByFormat(_frameBlocks, false);
					break;
			}
			YCTSettings.Instance.Save();

			foreach (DataGridViewColumn itemColumn in dataGridView_paper.Columns)
			{
				if (YCTSettings.Instance.PlotListSortColumn == null || YCTSettings.Instance.PlotListSortColumn.Name != itemColumn.Name)
					itemColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
			}
			RefreshDataSource();
			dataGridView_paper.Refresh();
		}

		private int GetRowNo(DataGridViewRow row)
		{
			return int.Parse(row.Cells["Index"].Value.ToString());
		}

		/// <summary>
		/// 设置上次打印参数
		/// </summary>
		private void SetLastConfig()
		{
			if (!string.IsNullOrEmpty(YCTSettings.Instance.LastPlotDir))
				textBox_outDir.Text = YCTSettings.Instance.LastPlotDir;
			else
				textBox_outDir.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Plot");
			if (YCTSettings.Instance.LastPlotDirs != null)
			{
				string batchOutPathDesc = "{DWG所在文件夹}";
				var dirs = YCTSettings.Instance.LastPlotDirs.Distinct().ToList();
				try
				{
					GetLastPlotDirs(dirs, Path.GetDirectoryName(getDwgFileName()));
				}
				catch { }
				GetLastPlotDirs(dirs, batchOutPathDesc);
				textBox_outDir.Items.AddRange(dirs.ToArray());
			}
			chkAutoCover.Checked = YCTSettings.Instance.AutoCoverOutFile;
		}

		/// <summary>
		/// 获取批量打印的输出路径
		/// </summary>
		/// <param name="directory"></param>
		/// <returns></returns>
		private static string GetBatchOutputDirectory(string directory)
		{
			string placeholderDwgInternal = "{多文件打印时DWG相对路径}";
			// 打印输出为PDF时也不替换
			if (string.IsNullOrEmpty(directory)
				|| directory.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
				|| directory.Contains(placeholderDwgInternal))
				return directory;
			return Path.Combine(directory, placeholderDwgInternal);
		}

		/// <summary>
		/// 最近打印路径处理
		/// </summary>
		/// <param name="dirs"></param>
		/// <param name="insertDir"></param>
		/// <returns></returns>
		private static List<string> GetLastPlotDirs(List<string> dirs, string insertDir)
		{
			if (string.IsNullOrEmpty(insertDir))
				return dirs;

			dirs.Remove(insertDir);
			dirs.Insert(0, insertDir);
			return dirs;
		}

		/// <summary>
		/// 打印时收集目录里所有的图框
		/// </summary>
		/// <param name="selectedBlocks"></param>
		private void CollectCatalogFrames(List<FrameBlock> selectedBlocks)
		{
			if (!_printPath)
				return;

			foreach (FrameBlock frame in selectedBlocks)
			{
				if (!_allFileFrameBlocks.Contains(frame))
					_allFileFrameBlocks.Add(frame);
			}
		}

		/// <summary>
		/// 获取图框的输出文件名
		/// </summary>
		/// <param name="frameBlock"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		private string GetFileName(FrameBlock frameBlock, int count)
		{
			string fileName = ComputeFileNameByFormat(frameBlock, count);
			if (fileName.Equals(ComputeNullFileNameByFormat()) ||
				fileName.Equals(_fileNameFormat.Format))
			{
				fileName = frameBlock.Index.ToString().PadLeft(count.ToString().Length, '0');
			}
			return fileName;
		}

		/// <summary>
		/// 设置列样式
		/// </summary>
		private void SetColStyle()
		{
			dataGridView_paper.Columns["Number"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			dataGridView_paper.Columns["SizeName"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			dataGridView_paper.Columns["Index"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			dataGridView_paper.Columns["Index"].HeaderCell.Style.WrapMode = DataGridViewTriState.False;
			foreach (DataGridViewColumn c in dataGridView_paper.Columns)
			{
				c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
			}
		}

		/// <summary>
		/// 设置默认的打印设备
		/// </summary>
		private void SetPlotDevice()
		{
			try
			{
				var devices = _database.GetPlotDevices();
				var yctDevices = _database.GetYctPlotDevices(devices);
				if (yctDevices.Count() < 1)
				{
					MessageBox.Show(this, Properties.Resources.no_format_tip, string.Format(Properties.Resources.tip1, AppHelper.ProductName), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					UploadDebug();
				}
				comboBox_device.Items.Clear();
				foreach (var item in yctDevices)
					comboBox_device.Items.Add(item);
				comboBox_device.Items.Add(Devices.DWG);
				comboBox_device.Items.AddRange(devices.Where(p => !yctDevices.Contains(p)).ToArray());

				//恢复默认
				if (comboBox_device.Items.Count > 0)
				{
					if (!string.IsNullOrEmpty(YCTSettings.Instance.LastPlotDevice))
					{
						var index = comboBox_device.Items.IndexOf(YCTSettings.Instance.LastPlotDevice);
						if (index < 0)
						{
							var length = comboBox_device.Items.Count;
							for (int i = 0; i < length; i++)
							{
								if (comboBox_device.Items[i].ToString().EndsWith(YCTSettings.Instance.LastPlotDevice))
								{
									index = i;
									break;
								}
							}
						}
						comboBox_device.SelectedIndex = index < 0 ? 0 : index;
					}
					else if (comboBox_device.Items.Count > 0)
						comboBox_device.SelectedIndex = 0;
				}

				var deviceName = GetCurrentDeviceName();
				btnResetPlotterConfig.Enabled = _database.GetYctAvaiableDevices().Contains(PathHelper.GetFileNameWithoutExtension(deviceName));
				SwitchDwg(IsDwg(deviceName));
			}
			catch (Exception ex)
			{
				Logger.Default.Error("设置默认打印格式失败", ex);
			}
		}

		private void UploadDebug()
		{
			try
			{
				var debug = new Dictionary<string, object>();
				debug.Add(nameof(AppHelper.AcadInfo.PrinterConfigDir), AppHelper.AcadInfo.PrinterConfigDir());
				debug.Add(nameof(AppHelper.AcadInfo.PrinterDescDir), AppHelper.AcadInfo.PrinterDescDir());
				debug.Add(nameof(PlotterConfigPath.PlottersSourcePath), PlotterConfigPath.PlottersSourcePath);
				debug.Add(nameof(PlotterConfigPath.PlottersWorkPath), PlotterConfigPath.PlottersWorkPath);
				debug.Add("PMP", Directory.GetFiles(PlotterConfigPath.PlottersWorkPath, "*.pmp", System.IO.SearchOption.AllDirectories));
				if (PlotterConfigPath.CNS_ZW.Equals(PlotterConfigPath.CadName))
				{
					debug.Add("PC5", Directory.GetFiles(PlotterConfigPath.PlottersWorkPath, "*.pc5", System.IO.SearchOption.AllDirectories));
				}
				else
				{
					debug.Add("PC3", Directory.GetFiles(PlotterConfigPath.PlottersWorkPath, "*.pc3", System.IO.SearchOption.AllDirectories));
				}

				new ExceptionAnalyticsItem(new Exception(debug.SerializeObject()), "调试", false).UploadAsync();
			}
			catch { }
		}

		/// <summary>
		/// 加载打印样式表
		/// </summary>
		private void SetPlotSheet()
		{
			var sheets = _database.GetStyleSheets();
			comboBox_style.Items.Clear();
			foreach (var item in sheets)
			{
				comboBox_style.Items.Add(item);
			}
			if (comboBox_style.Items.Count > 0)
			{
				if (!string.IsNullOrEmpty(YCTSettings.Instance.LastStyleSheet))
				{
					var index = comboBox_style.Items.IndexOf(YCTSettings.Instance.LastStyleSheet);
					comboBox_style.SelectedIndex = index < 0 ? 0 : index;
				}
				else
					comboBox_style.SelectedIndex = 0;
			}

		}

		/// <summary>
		/// Raises the <see cref="E:Load" /> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
#if !DEBUG
			new ScreenAnalyticsItem(Properties.Resources.batch_print).UploadAsync();
			new EventAnalyticsItem(Properties.Resources.batch_print, Properties.Resources.open).UploadAsync();
#endif
			if (!LicenseManager.Instance.Registered && !LoginHelper.Instance.IsLogin)
			{
				try
				{
					using WxLoginForm loginForm = new WxLoginForm();
					loginForm.ShowDialog(this);
				}
				finally
				{
					if (!LoginHelper.Instance.IsLogin)
						SafeBeginInvoke(new MethodInvoker(Close));
				}

				if (!LoginHelper.Instance.IsLogin)
					return;
			}
			if (this.Height > Screen.FromControl(this).WorkingArea.Height)
				this.Height = this.PreferredSize.Height;
			base.OnLoad(e);

			if (_split)
				this.Text = Properties.Resources.main_menu_name + "-" + Properties.Resources.dwg_split_test;
			else
				this.Text = Properties.Resources.main_menu_name + "-" + Properties.Resources.plot;

			SetPlotSheet();

			//激活窗口
			SafeBeginInvoke(new MethodInvoker(() =>
			{
				timer1.Enabled = true;
				if (this.WindowState == FormWindowState.Minimized)
				{
					this.WindowState = FormWindowState.Normal;
					if (this.WindowState != FormWindowState.Normal)
					{
						this.WindowState = FormWindowState.Maximized;
						this.WindowState = FormWindowState.Normal;
					}
				}
				this.BringToFront();
				this.TopMost = true;
				this.TopMost = false;
				API.FlashWindow(this.Handle, true);
			}));
		}

		/// <summary>
		/// Shown event.
		/// </summary>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			if (this.DesignMode)
				return;

			LoadAd();

			if (WindowState != FormWindowState.Normal)
				return;

			Rectangle workingArea = Screen.FromControl(this).WorkingArea;
			if (workingArea.Width <= 640 || workingArea.Height < 480)
				return;

			Location = new Point(
				Math.Max(workingArea.Left, Math.Min(Left, workingArea.Right - Width)),
				Math.Max(workingArea.Top, Math.Min(Top, workingArea.Bottom - Height)));
		}

		/// <summary>
		/// 获取图框的文件名
		/// </summary>
		/// <param name="frameBlock">图框对象</param>
		/// <param name="spaceChanged">是否需要先切换到图框所在空间</param>
		/// <returns>如果找不到或读取错误，将返回空字符串，否则返回文件名</returns>
		private string GetFileNameInFrameExData(FrameBlock frameBlock, bool spaceChanged)
		{
			if (frameBlock == null || frameBlock.ObjectID == 0)
				return string.Empty;

			try
			{
				if (spaceChanged)
					_database.SwitchToSpaceAndZoomAll(frameBlock.Space);
				return _database.GetFrameExData(frameBlock.ObjectID, KEY_FRAMEBLOCK_NAME);
			}
			catch (Exception ex)
			{
				Logger.Default.ErrorFormat("Fail to get ex data from Frame: {0}", ex);
				new ExceptionAnalyticsItem(ex).UploadAsync();
				return string.Empty;
			}
		}

		/// <summary>
		/// 设置扩展数据的名称
		/// </summary>
		/// <param name="frameBlock"></param>
		/// <param name="name"></param>
		private void SetFileNameInFrameExData(FrameBlock frameBlock, string name, bool spaceChanged)
		{
			if (frameBlock == null || frameBlock.ObjectID == 0)
				return;

			try
			{
				if (spaceChanged)
					_database.SwitchToSpaceAndZoomAll(frameBlock.Space);
				_database.SetFrameExData(frameBlock.ObjectID, KEY_FRAMEBLOCK_NAME, name);
				frameBlock.IsCustomFileName = !string.IsNullOrEmpty(name);
			}
			catch (Exception ex)
			{
				Logger.Default.ErrorFormat("Fail to set ex data of Frame: {0}", ex);
				new ExceptionAnalyticsItem(ex).UploadAsync();
			}
		}

		/// <summary>
		/// 按空参数计算文件名格式
		/// </summary>
		/// <returns></returns>
		private string ComputeNullFileNameByFormat()
		{
            try
            {
				return string.Format(_fileNameFormat.Format, new string[18]);
			}
			catch { return ""; }
		}

		/// <summary>
		/// 按格式计算文件名
		/// </summary>
		/// <returns></returns>
		private string ComputeFileNameByFormat(FrameBlock frameBlock, int frameBlockCount)
		{
			return ComputeFileNameByFormat(_fileNameFormat.Format, frameBlock, frameBlockCount, true);
		}
	}
}
