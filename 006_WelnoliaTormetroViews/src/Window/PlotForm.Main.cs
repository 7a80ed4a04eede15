/*
 * Holds the state of the batch-plot window and prepares it for one of three modes: the frames of
 * the active drawing, a folder of drawings listed in a second grid, or the split of frames into
 * drawings through the DWG device. Print and split clicks pass the same gates (_ploting,
 * _printPathNow, FramesLoaded, Check) before PrintFile or SplitFile run, and both clear _ploting
 * in finally. Output names come from ComputeFileNameByFormat, which fills a FileNameFormat's
 * variables from a frame through GetFormatVarValue. Errors go to the red log in folder mode and to
 * a dialog otherwise, and configuration events recompute the names through SafeBeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    /// <summary>
    /// The main piece of the batch-plot window: its state, its start in each of the three modes (the active drawing,
    /// a folder of drawings, the split into drawings) and the helpers the other pieces call.
    /// </summary>
    internal partial class PlotForm : FormBase
    {
        /// <summary>
        /// The extended-data key under which a frame keeps its custom output file name.
        /// </summary>
        private const string KEY_FRAMEBLOCK_NAME = "YCT_FRAMEBLOCK_NAME";

        private readonly IPrinter _printer;
        private readonly IDatabase _database;
        private ISmartFrame _smartFrame;
        private FileNameFormat _fileNameFormat;

        /// <summary>
        /// Bound to the paper grid at start and handed to the print-order labels and to the name
        /// refresh.
        /// </summary>
        private List<FrameBlock> _frameBlocks = new List<FrameBlock>();
        private readonly List<FrameBlock> _analyzedBlocks = new List<FrameBlock>();
        private readonly List<FrameBlock> _allFileFrameBlocks = new List<FrameBlock>();
        /// <summary>
        /// Cleared at the start of each PrintFile run.
        /// </summary>
        private readonly List<FrameBlock> _completedPrintBlocks = new List<FrameBlock>();
        private List<DwgFilePrintInfo> _dwgFilePrintInfos = new List<DwgFilePrintInfo>();
        /// <summary>
        /// Set while a folder batch works on one drawing; when set, the drawing name and relative
        /// path come from it instead of the active drawing, and failures mark it Stop.
        /// </summary>
        private DwgFilePrintInfo _currentPrintFile;
        /// <summary>
        /// FramesLoaded gates print, split and the name refresh; folder mode sets it at once
        /// because it reads no active drawing.
        /// </summary>
        private FrameLoadState _loadState = new FrameLoadState();
        private BatchDrawingOpen _pendingBatchOpen;
        private BatchDrawingOpen _batchPrintDocument;
        private List<PrintResultArg> _mergePrintResults;
        private readonly Dictionary<string, List<KeyValuePair<DwgFilePrintInfo, FrameBlock>>> _printPathOutDicTemp =
            new Dictionary<string, List<KeyValuePair<DwgFilePrintInfo, FrameBlock>>>();
        private IPrintOrderDisplay _printOrderDisplay;
        private FrameBlock _lastMouseEnterRow;
        private ToolTip _listToolTip;
        private CheckBox _recognizeNonStandard;

        /// <summary>
        /// Folder mode, set by InitFileBatchPrint: print and split clicks go to PrintPath and
        /// SplitPath, and errors go to the log instead of a dialog.
        /// </summary>
        private bool _printPath;
        private bool _split;
        /// <summary>
        /// True while PrintFile or SplitFile runs; the button handlers return at once while it is
        /// set, and the configuration refresh leaves the names alone.
        /// </summary>
        private bool _ploting;
        /// <summary>
        /// Read by the split stop test, the label refresh and CheckBatchDocument, so a closing
        /// window stops a split and leaves the drawing's labels alone.
        /// </summary>
        private bool _closing;
        private bool _printCancelled;
        private bool _printStateUnsafe;
        /// <summary>
        /// Blocks print and split clicks just as _ploting does.
        /// </summary>
        private bool _printPathNow;
        private bool _selectAll = true;
        /// <summary>
        /// Read by the split stop test; SplitFile clears it before each split.
        /// </summary>
        private bool _splitStop;

        private int _smartFrameTotalCount;
        private int _smartFrameCurrentSpaceCount;
        private int _frameTotalCount;
        private int _frameCurrentSpaceCount;

        /// <summary>
        /// Raised when the user asks for a preview; the host shows it while the window is hidden.
        /// </summary>
        public event DisplayPreviewEventHandler DisplayPreview;

        /// <summary>
        /// Frames sent to the printer (or merged into a PDF) since the window opened.
        /// </summary>
        public int PrintedCount { get; set; }

        /// <summary>
        /// True while the window is hidden for a preview; the host sets it back when the preview ends.
        /// </summary>
        public bool IsPreviewing { get; set; }

        /// <summary>
        /// Wires the grids, the printer and the configuration events, then loads the last settings
        /// with an empty frame list; InitFileBatchPrint and InitSplitDwg switch the mode
        /// afterwards.
        /// </summary>
        public PlotForm(IPrinter printer, IDatabase database)
        {
            _printer = printer;
            _database = database;
            _fileNameFormat = new FileNameFormat();

            // Must run before the steps below, which use components, chkAutoCover and pnlRight.
            InitializeComponent();

            // Built on components, so it is disposed with the form's container.
            _listToolTip = new ToolTip(components);
            _recognizeNonStandard = new CheckBox
            {
                Name = "chkRecognizeNonStandard",
                Text = "识别非标图框",
                AutoSize = true,
                Visible = false
            };
            // Placed 6 pixels under the auto-cover check box; it stays hidden except in folder
            // mode.
            _recognizeNonStandard.Location = new Point(chkAutoCover.Left, chkAutoCover.Bottom + 6);
            pnlRight.Controls.Add(_recognizeNonStandard);
            RefreshRecognitionPreference();

            // The header cast throws unless GridViewCheckBoxColumn gives a
            // DatagridViewCheckBoxHeaderCell header; only the paper grid's header is wired to
            // select-all.
            var paperSelected = new GridViewCheckBoxColumn { Name = "Selected", DataPropertyName = "Selected", HeaderText = "", ReadOnly = true };
            ((DatagridViewCheckBoxHeaderCell)paperSelected.HeaderCell).OnCheckBoxClicked += PlotForm_OnCheckBoxClicked;
            dataGridView_paper.Columns.Add(paperSelected);
            dataGridView_file.Columns.Add(new GridViewCheckBoxColumn { Name = "Selected", DataPropertyName = "Selected", HeaderText = "", ReadOnly = true });

            dataGridView_paper.CellMouseDown += DataGridView_paper_CellClick;
            // The code finds the bound columns by property name, as .NET names them; Mono names them by their
            // display name, so the name is set to the property here.
            dataGridView_paper.DataBindingComplete += NameColumnsByProperty;
            dataGridView_file.DataBindingComplete += NameColumnsByProperty;
            // The frame columns come with the first bound frames.
            dataGridView_paper.DataBindingComplete += (sender, e) =>
            {
                // This handler is added after NameColumnsByProperty, and handlers run in the order
                // they were added, so the Number column already carries its property name when
                // this test runs.
                if (dataGridView_paper.Columns.Contains("Number"))
                    SetColStyle();
            };
            dataGridView_paper.DataBindingComplete += DataGridView_paper_DataBindingComplete;
            dataGridView_paper.ColumnHeaderMouseClick += DataGridView_paper_ColumnHeaderMouseClick;
            dataGridView_file.CellMouseDown += DataGridView_file_CellClick;
            dataGridView_file.DataBindingComplete += DataGridView_file_DataBindingComplete;
            pnlPrint.DocumentCompleted += PnlPrint_DocumentCompleted;

            _printer.OnPrindEnd += Printer_OnPrindEnd;
            _printer.OnBatchPrintEnd += Printer_OnBatchPrintEnd;
            // Both configuration events lead to the same name refresh.
            ConfigurationLibrary.Applied += OnConfigurationApplied;
            ConfigurationLibrary.FramesChanged += OnConfigurationApplied;

            // The list is still empty here; binding it now gives the grid a source before any
            // frames load.
            SetDataSource(_frameBlocks, false);
            SetLastConfig();
            SetPlotDevice();
            SetProgressVisible(true);
            dataGridView_file.Visible = false;
            rchTxtPrintLog.Visible = false;
        }

        /// <summary>
        /// Folder mode: lists every drawing under the folder (sub-folders too) instead of reading the active drawing.
        /// </summary>
        public void InitFileBatchPrint(string folder, ISmartFrame smartFrame)
        {
            _printPath = true;
            _smartFrame = smartFrame;
            // All .dwg files under the folder and its sub-folders, ordered by
            // NaturalOrderComparer; each file's number follows that order, starting at 1.
            var files = Directory.GetFiles(folder, "*.dwg", SearchOption.AllDirectories)
                .OrderBy(f => f, NaturalOrderComparer.Instance).ToList();
            // Trailing separators are cut from the folder before it goes to each entry, so
            // "D:\dwg\" and "D:\dwg" give the same value.
            _dwgFilePrintInfos = files.Select((f, i) => new DwgFilePrintInfo(i + 1, folder.TrimEnd('\\', '/'), f)).ToList();

            labOutDwg.Text = "文件夹：";
            labDwg.Text = folder;
            dataGridView_paper.Visible = false;
            dataGridView_file.Visible = true;
            rchTxtPrintLog.Visible = true;
            _recognizeNonStandard.Visible = true;
            dataGridView_file.DataSource = _dwgFilePrintInfos;
            textBox_outDir.Text = GetBatchOutputDirectory(textBox_outDir.Text);
            SetProgressVisible(false);
            // No frames are read in this mode, so the load is marked done at once and the button
            // gates let clicks through.
            _loadState.Loading = false;
            _loadState.FramesLoaded = true;
        }

        /// <summary>
        /// Split mode: the frames of the active drawing are written out as separate drawings.
        /// </summary>
        public void InitSplitDwg()
        {
            // If the device list lacks DWG, the selection stays as it was, yet SwitchDwg(true)
            // still shows the split controls.
            var index = comboBox_device.Items.IndexOf(Devices.DWG);
            if (index >= 0)
            {
                comboBox_device.SelectedIndex = index;
            }
            SwitchDwg(true);
        }

        /// <summary>
        /// Renames each bound column whose name differs from its property; columns with no property
        /// name keep their names.
        /// </summary>
        private static void NameColumnsByProperty(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn column in ((DataGridView)sender).Columns)
            {
                if (!string.IsNullOrEmpty(column.DataPropertyName) && column.Name != column.DataPropertyName)
                {
                    column.Name = column.DataPropertyName;
                }
            }
        }

        /// <summary>
        /// In folder mode the drawing being processed, otherwise the drawing the printer reports as
        /// active.
        /// </summary>
        private string getDwgFileName()
        {
            return _currentPrintFile != null ? _currentPrintFile.FullFileName : _printer.getDwgFileName();
        }

        /// <summary>
        /// The typed text is used when nothing is selected or the selected item is not a string.
        /// </summary>
        private string GetCurrentDeviceName()
        {
            return comboBox_device.SelectedItem as string ?? comboBox_device.Text;
        }

        private static bool IsPdf(string deviceName)
        {
            // Any device whose name contains "pdf" in any case counts, e.g. "Office PDF" or
            // "pdf-a3"; null and empty give false.
            return !string.IsNullOrEmpty(deviceName) && deviceName.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsDwg(string deviceName)
        {
            return Devices.DWG.Equals(deviceName);
        }

        /// <summary>
        /// The DWG device splits the drawing instead of plotting it: the split button takes the place of print and
        /// preview, and the style sheet does not apply.
        /// </summary>
        private void SwitchDwg(bool isDwg)
        {
            _split = isDwg;
            btnSplitDwg.Visible = isDwg;
            labSplit.Visible = isDwg;
            button_print.Visible = !isDwg;
            button_preview.Visible = !isDwg;
            // A split writes drawings, not plots, so the style sheet and its editor are turned
            // off.
            comboBox_style.Enabled = !isDwg;
            btnStyleEdit.Enabled = !isDwg;
        }

        /// <summary>
        /// Checks the device and the output folder before a print, preview or split.
        /// </summary>
        private bool Check()
        {
            // Only the first problem is reported: a missing device hides an empty output folder. A
            // folder of only spaces counts as empty.
            string error = null;
            if (string.IsNullOrEmpty(GetCurrentDeviceName()))
            {
                error = "请选择打印格式";
            }
            else if (string.IsNullOrWhiteSpace(textBox_outDir.Text))
            {
                error = Resources.folderPathInvalid;
            }
            if (error == null)
            {
                return true;
            }
            if (_printPath)
            {
                AddPrintLog(error, Color.Red);
            }
            else
            {
                MessageBox.Show(this, error, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return false;
        }

        private void button_print_Click(object sender, EventArgs e)
        {
            // Ignored while a print or split runs, so a second click cannot start a second run.
            if (_ploting || _printPathNow)
            {
                return;
            }
            if (_printPath)
            {
                // Folder mode returns here, before the loaded-frames and selection checks below.
                PrintPath();
                return;
            }
            if (!_loadState.FramesLoaded)
            {
                return;
            }
            if (GetCheckedBlocks().Count < 1)
            {
                MessageBox.Show(this, Resources.mustSelectOneMore, Resources.tip, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The cancel and unsafe flags are reset for each run, before PrintFile starts.
            _printCancelled = false;
            _printStateUnsafe = false;
            ResetPlotStatus();
            PrintFile();
        }

        private void btnSplitDwg_Click(object sender, EventArgs e)
        {
            if (_ploting || _printPathNow)
            {
                return;
            }
            if (_printPath)
            {
                SplitPath();
                return;
            }
            // Check is tested before the plot status is reset, so a failed check leaves the status
            // as it was.
            if (!_loadState.FramesLoaded || !Check())
            {
                return;
            }
            ResetPlotStatus();
            SplitFile();
        }

        /// <summary>
        /// Prints the checked frames of the current drawing; in folder mode a failure is logged for that file.
        /// </summary>
        private void PrintFile()
        {
            // Set before any work and cleared in finally, so a print that throws cannot leave the
            // buttons blocked.
            _ploting = true;
            _completedPrintBlocks.Clear();
            try
            {
                // The order labels are taken out of the drawing during the print and put back in
                // finally, whether or not the print failed.
                SuspendPrintOrderLabels();
                InternalPrint(GetCurrentDeviceName());
            }
            catch (Exception ex)
            {
                Logger.Default.Error("打印失败", ex);
                ReportBatchFailure(ExceptionHelper.GetOperationErrorMessage(ex, "打印失败"));
            }
            finally
            {
                _ploting = false;
                dataGridView_paper.Refresh();
                RefreshPrintOrderLabels();
            }
        }

        /// <summary>
        /// Saves the checked frames as separate drawings; a close of the window stops the split.
        /// </summary>
        private void SplitFile()
        {
            if (!Check())
            {
                return;
            }
            _ploting = true;
            _splitStop = false;
            try
            {
                // The requests are built and checked before anything is written, so a name clash
                // writes no drawing at all.
                var plotRequests = GeneratePlotRequests(textBox_outDir.Text, GetCheckedBlocks(), false);
                if (SelectedHasDuFileName(plotRequests))
                {
                    ReportBatchFailure(Resources.PrintChongfuFileNameTip);
                    return;
                }
                // The printer polls this test; it turns true once the split is stopped or the
                // window starts to close.
                _printer.SplitDwg(plotRequests, () => _splitStop || _closing);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("拆图失败", ex);
                ReportBatchFailure(ExceptionHelper.GetOperationErrorMessage(ex, "拆图失败"));
            }
            finally
            {
                _ploting = false;
                dataGridView_paper.Refresh();
            }
        }

        /// <summary>
        /// In folder mode the current file is marked Stop and the message goes to the log;
        /// otherwise a warning dialog titled with the window text shows it.
        /// </summary>
        private void ReportBatchFailure(string message)
        {
            if (_printPath)
            {
                if (_currentPrintFile != null)
                {
                    _currentPrintFile.Stop = true;
                }
                AddPrintLog(message, Color.Red);
            }
            else
            {
                MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// True when two requests write the same output file (compared without case).
        /// </summary>
        private static bool SelectedHasDuFileName(List<PlotRequest> plotRequests)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A null OutPath counts as empty, so two requests without a path clash; "D:\out\A1"
            // and "d:\OUT\a1" clash too.
            return plotRequests.Any(p => !names.Add(p.OutPath ?? string.Empty));
        }

        /// <summary>
        /// The output files (OutPath plus the device's extension) that already exist.
        /// </summary>
        private static List<string> CheckHasExistsFileName(List<PlotRequest> plotRequests, string ext)
        {
            // e.g. OutPath "D:\out\A1" with ext ".pdf" tests "D:\out\A1.pdf"; ext must carry its
            // own dot.
            return plotRequests.Select(p => p.OutPath + ext).Where(File.Exists).ToList();
        }

        /// <summary>
        /// Replaces the characters Windows does not allow with '_'. A file name loses separators and ':' too; a path
        /// keeps them.
        /// </summary>
        private static string ClearFileNameInvalidChars(string name, bool isFile)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            var invalid = isFile ? "\\/:*?\"<>|" : "*?\"<>|";
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Control characters below space are replaced as well. As a file name "A:B/C"
                // gives "A_B_C"; as a path "D:\out\a?b" gives "D:\out\a_b".
                if (chars[i] < ' ' || invalid.IndexOf(chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Fills the format's variables ({0}..{17}, in the order of FileNameFormat.GetVarName) from the frame. A file
        /// name is cleared of invalid characters whole; in a path only the values are.
        /// </summary>
        private string ComputeFileNameByFormat(string format, FrameBlock frameBlock, int frameBlockCount, bool isFile)
        {
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }
            // One slot per variable; a format that names an index above 17 throws FormatException
            // and falls into the catch below.
            var values = new object[18];
            for (int i = 0; i < values.Length; i++)
            {
                var varName = FileNameFormat.GetVarName(i);
                var isPathValue = varName == FrameBlock.COL_DWG_ABS_PATH || varName == FrameBlock.COL_DWG_RELATIVE_PATH;
                var value = GetFormatVarValue(varName, frameBlock, frameBlockCount);
                // Only the two path variables, and only in path mode, keep their separators; every
                // other value, and every value in file mode, loses them.
                values[i] = isPathValue && !isFile ? value : ClearFileNameInvalidChars(value, true);
            }
            string result;
            try
            {
                result = string.Format(format, values);
            }
            catch (FormatException)
            {
                // A malformed format, such as an unclosed brace, is used as the literal name
                // instead of failing the whole run.
                result = format;
            }
            // In file mode the whole result is cleared again, so separators typed in the format
            // itself also become '_'.
            return isFile ? ClearFileNameInvalidChars(result, true) : result;
        }

        private string GetFormatVarValue(string varName, FrameBlock frameBlock, int frameBlockCount)
        {
            var dwgFileName = string.Empty;
            // The drawing name is read again for each variable; a failure is logged and the
            // name-based variables come out empty.
            try
            {
                dwgFileName = getDwgFileName() ?? string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Default.Error("读取图纸文件名失败", ex);
            }
            switch (varName)
            {
                case FrameBlock.COL_INDEX:
                    // The sequence number keeps the width of the start text ("001" gives 001, 002 ...), else the
                    // width of the frame count.
                    var width = !string.IsNullOrEmpty(YCTSettings.Instance.StartIndexStr)
                        ? YCTSettings.Instance.StartIndexStr.Length
                        : frameBlockCount.ToString().Length;
                    // PadLeft never cuts: with width 3, SortNo 7 gives "007" but 1234 stays
                    // "1234".
                    return frameBlock.SortNo.ToString().PadLeft(width, '0');
                case FrameBlock.COL_LIEBIAO_NO: return frameBlock.Index.ToString();
                case FrameBlock.COL_ITEM: return frameBlock.Item ?? string.Empty;
                case FrameBlock.COL_NAME: return frameBlock.Name ?? string.Empty;
                case FrameBlock.COL_NUMBER: return frameBlock.Number ?? string.Empty;
                case FrameBlock.COL_FRAMESIZE: return frameBlock.Frame == null ? string.Empty : frameBlock.SizeName;
                case FrameBlock.COL_TUQIAN_FRAMESIZE: return frameBlock.TuqianSize ?? string.Empty;
                case FrameBlock.COL_FRAMESIZECODE: return frameBlock.Frame?.MediaName ?? string.Empty;
                case FrameBlock.COL_FRAMESIZECODEPLUS: return frameBlock.Frame?.StandardMediaName ?? string.Empty;
                // Rounded to whole units; e.g. 420.6 by 297.4 gives "421x297". Math.Round rounds
                // halves to even, so 420.5 gives 420.
                case FrameBlock.COL_SIZE: return string.Format("{0}x{1}", (long)Math.Round(frameBlock.Width), (long)Math.Round(frameBlock.Height));
                case FrameBlock.COL_SPACE: return frameBlock.Space ?? string.Empty;
                case FrameBlock.COL_DWG_FILENAME: return Path.GetFileNameWithoutExtension(dwgFileName);
                case FrameBlock.COL_DWG_ABS_PATH: return string.IsNullOrEmpty(dwgFileName) ? string.Empty : Path.GetDirectoryName(dwgFileName);
                // Empty outside folder mode, where no current file is set.
                case FrameBlock.COL_DWG_RELATIVE_PATH: return _currentPrintFile?.GetAbsDirName() ?? string.Empty;
                default: return string.Empty;
            }
        }

        private void RefreshRecognitionPreference()
        {
            // The check box mirrors the setting and is read again after each configuration change.
            _recognizeNonStandard.Checked = YCTSettings.Instance.EnabledSmartInsertNonStandardFrame;
        }

        /// <summary>
        /// A profile switch or a frame-library change gives new name rules: the names are computed again.
        /// </summary>
        private void OnConfigurationApplied(object sender, EventArgs e)
        {
            SafeBeginInvoke(delegate
            {
                // A new FileNameFormat is made before the names are recomputed, so the refresh
                // uses the rules now in force.
                _fileNameFormat = new FileNameFormat();
                RefreshRecognitionPreference();
                // Names change only for loaded frames of the active drawing and never during a
                // print or split, so a running job keeps the names it started with.
                if (_loadState.FramesLoaded && !_printPath && !_ploting)
                {
                    RefreshOutFileNameByFormat(_frameBlocks);
                    dataGridView_paper.Refresh();
                }
            });
        }

        #region print order labels
        /// <summary>
        /// Shows the print order of the listed frames in the drawing when the setting asks for it.
        /// </summary>
        private void RefreshPrintOrderLabels()
        {
            // The labels belong to the active drawing's frame list, so folder mode and a closing
            // window leave the drawing untouched.
            if (_printPath || _closing)
            {
                return;
            }
            if (!YCTSettings.Instance.ShowPrintOrderLabels)
            {
                // Turning the setting off removes labels already drawn but keeps the display
                // object.
                SuspendPrintOrderLabels();
                return;
            }
            if (_printOrderDisplay == null)
            {
                // Created on first use; if the database gives null, the next refresh asks again.
                _printOrderDisplay = _database.CreatePrintOrderDisplay();
            }
            _printOrderDisplay?.Update(_frameBlocks, true);
        }

        /// <summary>
        /// Takes the temporary labels out of the drawing, keeping the display for a later refresh.
        /// </summary>
        private void SuspendPrintOrderLabels()
        {
            _printOrderDisplay?.Update(_frameBlocks, false);
        }

        private void DisposePrintOrderLabels()
        {
            // The field is cleared before Dispose, so even if Dispose throws, no later refresh
            // reaches the old display.
            var display = _printOrderDisplay;
            _printOrderDisplay = null;
            display?.Dispose();
        }
        #endregion

        #region advert panel
        /// <summary>
        /// No advert service is reached from this build: the panel keeps its built-in picture.
        /// </summary>
        private void LoadAd()
        {
            picAd.Visible = picAd.BackgroundImage != null;
        }

        private void picAd_Click(object sender, EventArgs e)
        {
        }

        private void PnlPrint_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Once the web page has loaded, it takes the place of the picture.
            pnlPrint.Visible = true;
            picAd.Visible = false;
        }
        #endregion

        #region folder batch helpers
        /// <summary>
        /// The frames of the fast source: the library frames first, then the recognised ones that are not already
        /// there (same object, or the same bounds).
        /// </summary>
        private static List<FrameBlock> MergeFrameSources(List<FrameBlock> globalFrames, List<FrameBlock> localFrames)
        {
            // The library frames are copied first, so on a clash the library frame wins and keeps
            // its place; null inputs count as empty lists.
            var result = new List<FrameBlock>(globalFrames ?? new List<FrameBlock>());
            foreach (var frame in localFrames ?? new List<FrameBlock>())
            {
                // An ObjectID of 0 never matches by ID, so such frames are matched by bounds
                // alone; static Equals treats two null bounds as equal.
                if (!result.Any(f => (frame.ObjectID != 0 && f.ObjectID == frame.ObjectID) || Equals(f.FrameBounds, frame.FrameBounds)))
                {
                    result.Add(frame);
                }
            }
            return result;
        }

        /// <summary>
        /// False when the window closes or the active drawing is no longer the one the batch opened; the file is
        /// then stopped.
        /// </summary>
        private bool CheckBatchDocument(BatchDrawingOpen opening)
        {
            if (_closing)
            {
                return false;
            }
            if (opening == null || _database.IsCurrentPrintDocument(opening))
            {
                return true;
            }
            // Closing returns false without marking or logging the file; only a changed document
            // does both.
            if (_currentPrintFile != null)
            {
                _currentPrintFile.Stop = true;
                AddPrintLog(_currentPrintFile.FullFileName + " 未打印：活动文档已改变", Color.Red);
            }
            return false;
        }

        private void SkipUnreadableBatchDrawing(DwgFilePrintInfo dwgFile, BatchDrawingOpen opening, Exception ex)
        {
            // The drawing is marked Stop first; then the error goes to the log file with the
            // opened path, and to the window log with the drawing's name and the exception
            // message.
            dwgFile.Stop = true;
            Logger.Default.Error("读取图框时文档已改变：" + opening.PathName, ex);
            AddPrintLog(dwgFile.FullFileName + " 未打印：" + ex.Message, Color.Red);
        }
        #endregion

        #region controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView dataGridView_paper;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem 打开ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 打开文件夹ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator 打开ToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem 预览ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 设置图名图号ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 修改图幅ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 刷新ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 全部刷新ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 仅刷新选中ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 重新识别可视区域ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 清理图幅ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 删除自定义文件名ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 删除选中ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 删除全部ToolStripMenuItem;
        private System.Windows.Forms.Label labOutFormat;
        private System.Windows.Forms.ComboBox comboBox_device;
        private System.Windows.Forms.Label labStyle;
        private System.Windows.Forms.ComboBox comboBox_style;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox textBox_outDir;
        private System.Windows.Forms.Button button_select;
        private System.Windows.Forms.Button button_setFilename;
        private System.Windows.Forms.Button button_preview;
        private System.Windows.Forms.Button button_print;
        private System.Windows.Forms.TableLayoutPanel pnlMain;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.CheckBox chkAutoCover;
        private System.Windows.Forms.Button btnShare;
        private System.Windows.Forms.PictureBox picAd;
        private System.Windows.Forms.WebBrowser pnlPrint;
        private System.Windows.Forms.Button btnBuildFrameTable;
        private System.Windows.Forms.Label labSplit;
        private System.Windows.Forms.Button btnCacnel;
        private System.Windows.Forms.Button btnSplitDwg;
        private System.Windows.Forms.Panel pnlPring;
        private System.Windows.Forms.TableLayoutPanel tabPlnFilePrint;
        private System.Windows.Forms.Panel pnlFilePrintProgress;
        private System.Windows.Forms.Label labFilePrint;
        private System.Windows.Forms.ProgressBar progressFilePrint;
        private System.Windows.Forms.Panel pnlGrid;
        private System.Windows.Forms.DataGridView dataGridView_file;
        private System.Windows.Forms.RichTextBox rchTxtPrintLog;
        private System.Windows.Forms.Panel pnlFilePrintTotalProgress;
        private System.Windows.Forms.Label labFilePrintTotal;
        private System.Windows.Forms.ProgressBar progressFilePrintTotal;
        private System.Windows.Forms.Panel pnlPrintBottom;
        private System.Windows.Forms.Label labSplitTip;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TableLayoutPanel pnlTop;
        private System.Windows.Forms.TableLayoutPanel pnlFormat;
        private System.Windows.Forms.Button btnResetPlotterConfig;
        private System.Windows.Forms.Button btnStyleEdit;
        private System.Windows.Forms.Button btnSetPlotterConfig;
        private System.Windows.Forms.Label labDwg;
        private System.Windows.Forms.TableLayoutPanel pnlOut;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Label labOutDwg;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Timer timer1;
        #endregion
    }
}
