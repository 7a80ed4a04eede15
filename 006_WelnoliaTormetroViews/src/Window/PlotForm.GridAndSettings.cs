/*
 * Keeps the plot form's frame grid in step with the frame list and runs the external editors for
 * plotter configurations and plot styles. The frame list flows from _frameBlocks through
 * RefreshDataSource, which may sort it by the saved sort column, into SetDataSource. SetDataSource
 * rebinds the grid and renumbers every frame's Index. The double-click, edit and reorder handlers
 * find frames by that Index, so it must be renumbered after any reorder. The grid handlers return
 * early while _ploting is set. getYLine and getXLine merge frame extents into start/end bands
 * along one axis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Plotter;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    internal partial class PlotForm : FormBase
    {
        /// <summary>
        /// Rebinds the grid from _frameBlocks, re-applying the saved sort when one is configured;
        /// with no usable sort, the current order is bound and file names are not refreshed.
        /// </summary>
        private void RefreshDataSource()
        {

            // Works on a new list; whichever list reaches SetDataSource becomes the new
            // _frameBlocks.
            var frameBlocks = _frameBlocks.ToList();

            bool needRefreshFileName = false;
            // Sorting needs at least one frame, a saved sort column with a non-empty name, and an
            // order other than None.
            if (frameBlocks.Count > 0 &&
                YCTSettings.Instance.PlotListSortColumn != null &&
                !string.IsNullOrEmpty(YCTSettings.Instance.PlotListSortColumn.Name) &&
                YCTSettings.Instance.PlotListSortColumn.SortOrder != SortOrder.None)
            {
                List<FrameBlock> sortedSource = null;
                var sortcolumn = YCTSettings.Instance.PlotListSortColumn;
                // A saved column that no longer exists in the grid leaves the list unsorted.
                if (dataGridView_paper.Columns.Contains(sortcolumn.Name))
                {
                    // Sorts first with NaturalOrderComparer; if that throws, the catch block
                    // repeats the same sort with the default comparer.
                    try
                    {

                        // Direction comes from the column header's sort glyph, not from the saved
                        // SortOrder; any glyph other than Ascending, including None, gives a
                        // descending sort.
                        if (dataGridView_paper.Columns[sortcolumn.Name].HeaderCell.SortGlyphDirection ==
                            SortOrder.Ascending) //正排
                        {
                            if (sortedSource == null)
                                sortedSource = frameBlocks.OrderBy(p => GetValue(p, sortcolumn.Name), NaturalOrderComparer.Instance)
                                    .ToList();
                            else
                                sortedSource = sortedSource.OrderBy(p => GetValue(p, sortcolumn.Name), NaturalOrderComparer.Instance).ToList();
                        }
                        else //倒排
                        {
                            if (sortedSource == null)
                                sortedSource = frameBlocks.OrderByDescending(p => GetValue(p, sortcolumn.Name), NaturalOrderComparer.Instance)
                                    .ToList();
                            else
                                sortedSource =
                                    sortedSource.OrderByDescending(p => GetValue(p, sortcolumn.Name), NaturalOrderComparer.Instance).ToList();
                        }

                    }
                    catch
                    {
                        if (dataGridView_paper.Columns[sortcolumn.Name].HeaderCell.SortGlyphDirection ==
                            SortOrder.Ascending) //正排
                        {
                            if (sortedSource == null)
                                sortedSource = frameBlocks.OrderBy(p => GetValue(p, sortcolumn.Name))
                                    .ToList();
                            else
                                sortedSource = sortedSource.OrderBy(p => GetValue(p, sortcolumn.Name)).ToList();
                        }
                        else //倒排
                        {
                            if (sortedSource == null)
                                sortedSource = frameBlocks.OrderByDescending(p => GetValue(p, sortcolumn.Name))
                                    .ToList();
                            else
                                sortedSource =
                                    sortedSource.OrderByDescending(p => GetValue(p, sortcolumn.Name)).ToList();
                        }
                    }
                    // The sort changed the order, so SetDataSource is asked to recompute the
                    // output file names for it.
                    frameBlocks = sortedSource.ToList();
                    needRefreshFileName = true;
                }
            }
            SetDataSource(frameBlocks, needRefreshFileName);
        }

        /// <summary>
        /// 为防止丢失小框选，扩大图框范围
        /// </summary>
        private List<long> getYLine(List<FrameBlock> frameBlocks)
        {
            // Merges the frames' vertical extents into bands and returns them flat as start, end,
            // start, end. For example, frames spanning Y 0-100, 10-50 and 300-400 give [0, 100,
            // 300, 400]: the 10-50 frame folds into the first band, and the third frame starts a
            // new one. An empty input yields an empty list.
            if (frameBlocks.Count < 1)
            {
                return new List<long>();
            }

            SortedList<long, long> lineSizes = new SortedList<long, long>();
            foreach (var item in frameBlocks)
            {
                // The bottom edge is truncated by the cast, and the top edge is rounded by adding
                // 0.5 before the cast, so a band never ends short of a frame's top for positive
                // values.
                long yLineMin = (long)item.FrameBounds.LeftBottom.Y;
                long yLineMax = (long)(item.FrameBounds.RightTop.Y + 0.5);
                // Frames that share a start keep only the largest end, so each start appears once.
                // The SortedList then visits starts in ascending order.
                if (!lineSizes.ContainsKey(yLineMin))
                {
                    lineSizes.Add(yLineMin, yLineMax);
                }
                else
                {
                    long curSize = lineSizes[yLineMin];
                    lineSizes[yLineMin] = yLineMax > curSize ? yLineMax : curSize;
                }
            }

            // The first band is seeded from the smallest start. That same key is visited again in
            // the loop, where it always merges with itself.
            List<long> lstResult = new List<long>();
            lstResult.Add(lineSizes.First().Key);
            lstResult.Add(lineSizes.First().Value);
            foreach (var item in lineSizes.Keys)
            {
                // A frame joins the last band if its midpoint is at or before the band's end, or
                // if the band's midpoint is at or past the frame's start. Example: band 0-100 has
                // midpoint 50; a frame at 60-200 has midpoint 130, past 100, but 50 < 60 fails
                // too, so it starts a new band.
                if (item + (long)((lineSizes[item] - item) / 2.0 + 0.5) <= lstResult[lstResult.Count - 1] ||
                    lstResult[lstResult.Count - 2] + (long)((lstResult[lstResult.Count - 1] - lstResult[lstResult.Count - 2]) / 2.0 + 0.5) >= item)
                {
                    // A merge can only extend the band's end, never shrink it.
                    if (lineSizes[item] > lstResult[lstResult.Count - 1])
                    {
                        lstResult[lstResult.Count - 1] = lineSizes[item];
                    }
                }
                else
                {
                    // Otherwise a new start/end pair is appended, and later frames are compared
                    // only against this last band.
                    lstResult.Add(item);
                    lstResult.Add(lineSizes[item]);
                }
            }
            return lstResult;
        }

        /// <summary>
        /// Same banding as getYLine, applied to horizontal extents: left edges are truncated and
        /// right edges rounded up.
        /// </summary>
        private List<long> getXLine(List<FrameBlock> frameBlocks)
        {
            SortedList<long, long> lineSizes = new SortedList<long, long>();
            foreach (var item in frameBlocks)
            {
                long yLineMin = (long)item.FrameBounds.LeftBottom.X;
                long yLineMax = (long)(item.FrameBounds.RightTop.X + 0.5);
                if (!lineSizes.ContainsKey(yLineMin))
                {
                    lineSizes.Add(yLineMin, yLineMax);
                }
                else
                {
                    long curSize = lineSizes[yLineMin];
                    lineSizes[yLineMin] = yLineMax > curSize ? yLineMax : curSize;
                }
            }
            List<long> lstResult = new List<long>();
            lstResult.Add(lineSizes.First().Key);
            lstResult.Add(lineSizes.First().Value);
            foreach (var item in lineSizes.Keys)
            {
                if (item + (long)((lineSizes[item] - item) / 2.0 + 0.5) <= lstResult[lstResult.Count - 1] ||
                    lstResult[lstResult.Count - 2] + (long)((lstResult[lstResult.Count - 1] - lstResult[lstResult.Count - 2]) / 2.0 + 0.5) >= item)
                {
                    if (lineSizes[item] > lstResult[lstResult.Count - 1])
                    {
                        lstResult[lstResult.Count - 1] = lineSizes[item];
                    }
                }
                else
                {
                    lstResult.Add(item);
                    lstResult.Add(lineSizes[item]);
                }
            }
            return lstResult;
        }
        /// <summary>
        /// Makes dataSource the form's frame list, numbers its frames 1, 2, 3… in list order and
        /// binds the grid to it. The Index values set here are what the cell handlers and the
        /// reorder buttons use to find frames.
        /// </summary>
        private void SetDataSource(List<FrameBlock> dataSource, bool needRefreshFileName)
        {
            _frameBlocks = dataSource;
            for (int i = 0; i < dataSource.Count; i++)
            {
                dataSource[i].Index = i + 1;
            }
            dataGridView_paper.DataSource = dataSource;
            if (needRefreshFileName)
            {
                // Only sorts and reorders pass true; other callers keep existing file names.
                RefreshOutFileNameByFormat(dataSource, false);
            }

            dataGridView_paper.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
            // Print order labels are refreshed after every rebind so they match the new Index
            // values.
            RefreshPrintOrderLabels();
        }

        /// <summary>
        /// Maps a grid column name to the matching FrameBlock value, used as the sort key. Any
        /// other column returns 0 for every frame, and because OrderBy is stable the list then
        /// keeps its current order.
        /// </summary>
        private object GetValue(FrameBlock frameBlock, string pName)
        {
            switch (pName)
            {
                case "Index": return frameBlock.Index;
                case "Name": return frameBlock.Name;
                case "Number": return frameBlock.Number;
                case "SizeName": return frameBlock.SizeName;
                case "Space": return frameBlock.Space;
                case "FileName": return frameBlock.FileName;
                case "PlotStatus": return frameBlock.PlotStatus;
                default: return 0;
            }
        }

        /// <summary>
        /// Double-clicking a row switches the drawing to the frame's space, zooms to all and
        /// focuses the frame's object. Header cells and the loading state are ignored.
        /// </summary>
        private void dataGridView_paper_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (_ploting)
                return;
            if (e.ColumnIndex < 0 || e.RowIndex < 0 || this._loadState.Loading)
            {
                return;
            }
            // The frame is found by the value in the row's Index cell rather than by row position.
            DataGridViewCell index = dataGridView_paper.Rows[e.RowIndex].Cells["Index"];
            int frameIndex = (int)index.Value;
            FrameBlock frameBlock = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
            // A frame with no space name or a non-positive ObjectID is logged the same way as a
            // frame that was not found.
            if (frameBlock != null && !string.IsNullOrEmpty(frameBlock.Space) && frameBlock.ObjectID > 0)
            {
                _database.SwitchToSpaceAndZoomAll(frameBlock.Space);
                _database.FocusOnObject(frameBlock.ObjectID);
            }
            else
            {
                Logger.Default.Error("Cannot find frame with index:" + frameIndex);
            }
        }

        /// <summary>
        /// After a FileName cell is edited, stores the typed name as the frame's override; edits in
        /// other columns are ignored.
        /// </summary>
        private void dataGridView_paper_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (_ploting)
                return;
            if (e.ColumnIndex != dataGridView_paper.Columns[nameof(FrameBlock.FileName)].Index)
                return;

            int frameIndex = GetIndexOfFrame(e.RowIndex);
            FrameBlock frameBlock = _frameBlocks.FirstOrDefault(f => f.Index == frameIndex);
            if (frameBlock != null)
            {
                var cell = this.dataGridView_paper[e.ColumnIndex, e.RowIndex];
                // Typing exactly the name GetFileName would generate stores null instead, so the
                // frame goes back to the generated name rather than keeping a fixed copy.
                if (GetFileName(frameBlock, _frameBlocks.Count) == (string)cell.Value)
                {
                    SetFileNameInFrameExData(frameBlock, null, true);
                }
                else
                {
                    SetFileNameInFrameExData(frameBlock, (string)cell.Value, true);
                }
                // RefreshChongming is then run over the whole frame list, not just the edited
                // frame.
                RefreshChongming(_frameBlocks);
            }
            else
            {
                Logger.Default.Error("Cannot find frame with index:" + frameIndex);
            }
        }

        private void btnShare_Click(object sender, EventArgs e)
        {
            // Opened modeless with this form as owner.
            var form = new ShareForm();
            form.Show(this);
        }

        private void btnStyleEdit_Click(object sender, EventArgs e)
        {
            EditStyle(this.comboBox_style.Text);
        }

        private void btnPlotterConfigEdit_Click(object sender, EventArgs e)
        {
            // Editing goes through GetCurrentDeviceName, while reset passes the combo box text as
            // it is.
            if (string.IsNullOrEmpty(comboBox_device.Text))
                return;
            EditPlotterConfig(GetCurrentDeviceName());
        }

        private void btnResetPlotterConfig_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.comboBox_device.Text))
                return;
            ResetPlotterConfig(this.comboBox_device.Text);
        }

        /// <summary>
        /// Asks for confirmation, then resets the named plotter configuration; the frame setup is
        /// saved again only when the helper reports a change.
        /// </summary>
        public void ResetPlotterConfig(string plotterConfig)
        {
            string unRestart = string.Empty;
            // The editor executable depends on the CAD vendor. If it is missing, the confirmation
            // also carries the restart tip.
            string strApp = Path.Combine(Application.StartupPath, "pc3exe.exe");
            if (AppHelper.AcadInfo.Company == Core.Install.CadCompany.ZWCAD)
                strApp = Path.Combine(Application.StartupPath, "ZwPC5Edit.exe");

            if (!File.Exists(strApp))
                unRestart = "\r\n\r\n" + Resources.RestartCADTip;
            var dlg = MessageBox.Show(this, Resources.RevertTip + plotterConfig + unRestart, Resources.tip, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (dlg == DialogResult.Yes)
            {
                try
                {
                    bool isModify = PlotterConfigHelper.ResetPlotterConfig(plotterConfig);
                    if (isModify)
                    {
                        ApplyPlotterConfig();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and shown to the user, not rethrown.
                    Logger.Default.Error("ResetPlotterConfig error", ex);
                    MessageBox.Show(this, Resources.RevertError + "\r\n" + plotterConfig + "\r\n" + ex.Message, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Saves the custom frames with the configured padding while the form shows a wait title
        /// and is disabled. Exceptions from the save reach the caller after the title and Enabled
        /// state are restored.
        /// </summary>
        private void ApplyPlotterConfig()
        {
            string text = this.Text;
            try
            {
                this.Text = Resources.save_print_wait;
                this.Enabled = false;
                // DoEvents lets the wait title and disabled state paint before the blocking save
                // starts.
                Application.DoEvents();
                PlotterConfigHelper.SaveCustomFrame(FrameCollection.Instance, YCTSettings.Instance.PrintSettings.Padding);
            }
            finally
            {
                this.Enabled = true;
                this.Text = text;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Opens a plotter configuration in the vendor's editor and waits for the editor to close.
        /// Changes are detected by comparing last-write times of the configuration file and its
        /// .pmp companion from before and after.
        /// </summary>
        public void EditPlotterConfig(string plotterConfig)
        {
            try
            {
                string strApp = Path.Combine(Application.StartupPath, "pc3exe.exe");
                if (AppHelper.AcadInfo.Company == Core.Install.CadCompany.ZWCAD)
                    strApp = Path.Combine(Application.StartupPath, "ZwPC5Edit.exe");
                if (!File.Exists(strApp))
                {
                    MessageBox.Show(this, Resources.SetDeviceFormatTip, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                string unPc3Filename = string.Empty;
                // Devices the application supplies are looked up in its own source plotters
                // folder. Any other device is searched for in each folder of the CAD plotter path,
                // separated by ';', and the first match wins.
                if (_database.GetYctAvaiableDevices().Contains(PathHelper.GetFileNameWithoutExtension(plotterConfig)))
                {
                    unPc3Filename = Path.Combine(PlotterConfigPath.PlottersConfigSourcePlottersPath, plotterConfig);
                    if (!File.Exists(unPc3Filename))
                    {
                        MessageBox.Show(this, Resources.PrintConfigNotFound + unPc3Filename, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                else
                {
                    string[] dirs = PlotterConfigHelper.GetPlotterConfig().CadPlotterPath().Split(';');
                    foreach (string dir in dirs)
                    {
                        string pc3File = Path.Combine(dir.TrimStart(), plotterConfig);
                        if (File.Exists(pc3File))
                        {
                            unPc3Filename = pc3File;
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(unPc3Filename))
                    {
                        MessageBox.Show(this, Resources.DEVICE_NO_SUPPORT_SETTING_TIPS, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                // The last four characters, the extension, are replaced with .pmp to find the
                // companion file.
                string pmpFilename = unPc3Filename.Substring(0, unPc3Filename.Length - 4) + ".pmp";
                DateTime dt1 = File.GetLastWriteTime(unPc3Filename);
                // For a .pmp that does not exist yet, GetLastWriteTime returns a fixed placeholder
                // time, so creating the file in the editor also counts as a change.
                DateTime dt11 = File.GetLastWriteTime(pmpFilename);
                Process pro;
                if (File.Exists(strApp))
                    pro = Process.Start(strApp, $@"""{unPc3Filename}""");
                else
                    pro = Process.Start(unPc3Filename);
                // Blocks the UI thread until the external editor exits.
                pro.WaitForExit();
                if (!dt1.Equals(File.GetLastWriteTime(unPc3Filename))
                    || !dt11.Equals(File.GetLastWriteTime(pmpFilename)))
                {
                    ApplyPlotterConfig();
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and uploaded as analytics instead of being shown.
                Logger.Default.Error(exc);
                AnalyticsItemBase analytics = new ExceptionAnalyticsItem(exc, "", false);
                analytics.UploadAsync();
            }
        }

        /// <summary>
        /// Opens the named plot style in the vendor's style editor from the first style sheet
        /// folder that contains it. If no folder has the file, nothing is opened and no message
        /// appears.
        /// </summary>
        public void EditStyle(string plotStyle)
        {
            try
            {
                string strApp = Path.Combine(Application.StartupPath, "styexe.exe");
                if (AppHelper.AcadInfo.Company == Core.Install.CadCompany.ZWCAD)
                    strApp = Path.Combine(Application.StartupPath, "ZwPStyleEdit.exe");
                if (!File.Exists(strApp))
                {
                    MessageBox.Show(this, Resources.SetPrintStyleFormatTip, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                string styleSheetDir = getStyleSheetDir();
                List<string> parentDirs = new List<string>();
                // The directory setting is split on ';' with empty parts dropped, so an empty
                // setting searches no folders.
                if (!string.IsNullOrEmpty(styleSheetDir))
                    parentDirs.AddRange(styleSheetDir.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                foreach (var item in parentDirs)
                {
                    string filename = Path.Combine(item, plotStyle);
                    if (File.Exists(filename))
                    {
                        Process pro;
                        if (File.Exists(strApp))
                            pro = Process.Start(strApp, $@"""{filename}""");
                        else
                            pro = Process.Start(filename);
                        pro.WaitForExit();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error(ex);
                AnalyticsItemBase analytics = new ExceptionAnalyticsItem(ex, "", false);
                analytics.UploadAsync();
            }
        }

        private string getStyleSheetDir()
        {
            return AppHelper.AcadInfo.PrinterStyleSheetDir();
        }

        /// <summary>
        /// Moves each selected frame up one place while keeping selected frames in their relative
        /// order. Frames are handled top-down, and minIndex stops a frame from passing one moved
        /// before it. Example: in [A,B,C,D] with B and D selected, B moves to 0 and D moves to 2,
        /// giving [B,A,D,C]. A selection already at the top stays put.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            if (_ploting)
                return;
            if (this._loadState.Loading)
            {
                return;
            }
            var frameBlocks = GetSelectedBlocks().OrderBy(p => p.Index).ToList();
            int minIndex = 0;
            foreach (var item in frameBlocks)
            {
                int resultIndex = _frameBlocks.IndexOf(item);
                _frameBlocks.RemoveAt(resultIndex);
                resultIndex = Math.Max(minIndex, resultIndex - 1);
                minIndex = resultIndex + 1;
                _frameBlocks.Insert(resultIndex, item);
            }
            // Renumbers, refreshes file names for the new order, then reselects the same frames.
            SetDataSource(this._frameBlocks, true);
            SelectFrames(frameBlocks);
            dataGridView_paper.Refresh();
        }

        /// <summary>
        /// Mirror of btnUp_Click: frames are handled bottom-up, and maxIndex stops a frame from
        /// passing one moved after it. With C and D selected in [A,B,C,D], nothing moves.
        /// </summary>
        private void btnDown_Click(object sender, EventArgs e)
        {
            if (_ploting)
                return;
            if (this._loadState.Loading)
            {
                return;
            }
            var frameBlocks = GetSelectedBlocks().OrderByDescending(p => p.Index).ToList();
            // After a frame is removed the list is one shorter, so inserting at Count-1 appends it
            // at the end.
            int maxIndex = _frameBlocks.Count - 1;
            foreach (var item in frameBlocks)
            {
                int resultIndex = _frameBlocks.IndexOf(item);
                _frameBlocks.RemoveAt(resultIndex);
                resultIndex = Math.Min(maxIndex, resultIndex + 1);
                maxIndex = resultIndex - 1;
                _frameBlocks.Insert(resultIndex, item);
            }
            SetDataSource(this._frameBlocks, true);
            SelectFrames(frameBlocks);
            dataGridView_paper.Refresh();
        }

        /// <summary>
        /// Moves the drawing highlight to the hovered row's frame. The previous frame's object is
        /// passed to SwitchHighlight, or 0 when there is none, so only one frame stays highlighted.
        /// </summary>
        private void dataGridView_paper_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (_ploting)
                return;
            try
            {
                if (e.RowIndex < 0 || e.ColumnIndex < 0)
                    return;

                var cell = dataGridView_paper[e.ColumnIndex, e.RowIndex];
                if (cell == null)
                    return;
                var frame = cell.OwningRow.DataBoundItem as FrameBlock;
                if (frame == null)
                    return;
                // Frames without an object, or in another space, leave the current highlight and
                // _lastMouseEnterRow as they are.
                if (frame.ObjectID != 0 && _database.GetCurrentSpaceName().Equals(frame.Space))
                {
                    _database.SwitchHighlight(_lastMouseEnterRow == null ? 0 : _lastMouseEnterRow.ObjectID, frame.ObjectID);
                    _lastMouseEnterRow = frame;
                }

            }
            catch (Exception ex)
            {
                Logger.Default.Error("图框高亮失败" , ex);
            }
        }

        /// <summary>
        /// Clears the highlight set by the last hover and forgets that row.
        /// </summary>
        private void dataGridView_paper_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (_ploting)
                return;
            if (_lastMouseEnterRow == null || _lastMouseEnterRow.ObjectID == 0)
                return;
            this._database.SwitchHighlight(_lastMouseEnterRow.ObjectID, 0);
            _lastMouseEnterRow = null;
        }

        /// <summary>
        /// Replaces the grid selection with the rows bound to the given frames. A working copy
        /// shrinks as matches are found, so the row scan stops once every frame is selected.
        /// </summary>
        private void SelectFrames(List<FrameBlock> frameBlocks)
        {
            var sources = new List<FrameBlock>(frameBlocks);
            var rows = GetSelectRows();
            rows.ForEach(p => p.Selected = false);
            if (sources.Count > 0)
            {
                foreach (DataGridViewRow item in dataGridView_paper.Rows)
                {
                    if (frameBlocks.Contains(item.DataBoundItem as FrameBlock))
                    {
                        item.Selected = true;
                        sources.Remove(item.DataBoundItem as FrameBlock);
                    }
                    if (sources.Count < 1)
                        return;
                }
            }
        }

        /// <summary>
        /// Alt+Up and Alt+Down run the same reordering as the up and down buttons.
        /// </summary>
        private void dataGridView_paper_KeyDown(object sender, KeyEventArgs e)
        {
            if (_ploting)
                return;
            if (e.Alt)
            {
                if (e.KeyCode == Keys.Up)
                {
                    btnUp_Click(sender, EventArgs.Empty);
                }
                else if (e.KeyCode == Keys.Down)
                {
                    btnDown_Click(sender, EventArgs.Empty);
                }
            }
        }

        private void btnCacnel_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // The flag is set before base.OnClosed, so it is already true when Closed handlers
            // run.
            _splitStop = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// Shows the plotter-settings tip for five seconds unless _split is set, then disables the
        /// timer so it fires only once.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!_split)
            {
                toolTip.Show(Resources.print_format_setting_tip, btnSetPlotterConfig, 5000);
            }
            timer1.Enabled = false;
        }
    }
}
