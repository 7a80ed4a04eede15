namespace Welnolia.Tormetro.Views.Window
{
    using Welnolia.Tormetro.Views.Properties;

    internal partial class PlotForm : FormBase
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotForm));
            this.dataGridView_paper = new System.Windows.Forms.DataGridView();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.打开ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.打开文件夹ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.打开ToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.预览ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.设置图名图号ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.修改图幅ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.刷新ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.全部刷新ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.仅刷新选中ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.重新识别可视区域ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.清理图幅ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除自定义文件名ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除选中ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除全部ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.labOutFormat = new System.Windows.Forms.Label();
            this.comboBox_device = new System.Windows.Forms.ComboBox();
            this.labStyle = new System.Windows.Forms.Label();
            this.comboBox_style = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBox_outDir = new System.Windows.Forms.ComboBox();
            this.button_select = new System.Windows.Forms.Button();
            this.button_setFilename = new System.Windows.Forms.Button();
            this.button_preview = new System.Windows.Forms.Button();
            this.button_print = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.TableLayoutPanel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.chkAutoCover = new System.Windows.Forms.CheckBox();
            this.btnShare = new System.Windows.Forms.Button();
            this.picAd = new System.Windows.Forms.PictureBox();
            this.pnlPrint = new System.Windows.Forms.WebBrowser();
            this.pnlPrint.Visible = false;
            this.btnBuildFrameTable = new System.Windows.Forms.Button();
            this.labSplit = new System.Windows.Forms.Label();
            this.btnCacnel = new System.Windows.Forms.Button();
            this.btnSplitDwg = new System.Windows.Forms.Button();
            this.pnlPring = new System.Windows.Forms.Panel();
            this.tabPlnFilePrint = new System.Windows.Forms.TableLayoutPanel();
            this.pnlFilePrintProgress = new System.Windows.Forms.Panel();
            this.labFilePrint = new System.Windows.Forms.Label();
            this.progressFilePrint = new System.Windows.Forms.ProgressBar();
            this.pnlGrid = new System.Windows.Forms.Panel();
            this.dataGridView_file = new System.Windows.Forms.DataGridView();
            this.rchTxtPrintLog = new System.Windows.Forms.RichTextBox();
            this.pnlFilePrintTotalProgress = new System.Windows.Forms.Panel();
            this.labFilePrintTotal = new System.Windows.Forms.Label();
            this.progressFilePrintTotal = new System.Windows.Forms.ProgressBar();
            this.pnlPrintBottom = new System.Windows.Forms.Panel();
            this.labSplitTip = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.TableLayoutPanel();
            this.pnlFormat = new System.Windows.Forms.TableLayoutPanel();
            this.btnResetPlotterConfig = new System.Windows.Forms.Button();
            this.btnStyleEdit = new System.Windows.Forms.Button();
            this.btnSetPlotterConfig = new System.Windows.Forms.Button();
            this.labDwg = new System.Windows.Forms.Label();
            this.pnlOut = new System.Windows.Forms.TableLayoutPanel();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.labOutDwg = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_paper)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.pnlRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAd)).BeginInit();
            this.pnlPring.SuspendLayout();
            this.tabPlnFilePrint.SuspendLayout();
            this.pnlFilePrintProgress.SuspendLayout();
            this.pnlGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_file)).BeginInit();
            this.pnlFilePrintTotalProgress.SuspendLayout();
            this.pnlPrintBottom.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.pnlFormat.SuspendLayout();
            this.pnlOut.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView_paper
            // 
            this.dataGridView_paper.AllowUserToAddRows = false;
            this.dataGridView_paper.AllowUserToDeleteRows = false;
            this.dataGridView_paper.AllowUserToResizeRows = false;
            this.dataGridView_paper.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView_paper.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_paper.ContextMenuStrip = this.contextMenuStrip;
            resources.ApplyResources(this.dataGridView_paper, "dataGridView_paper");
            this.dataGridView_paper.Name = "dataGridView_paper";
            this.dataGridView_paper.RowHeadersVisible = false;
            this.dataGridView_paper.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView_paper.RowTemplate.Height = 23;
            this.dataGridView_paper.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_paper_CellEndEdit);
            this.dataGridView_paper.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_paper_CellMouseDoubleClick);
            this.dataGridView_paper.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_paper_CellMouseEnter);
            this.dataGridView_paper.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_paper_CellMouseLeave);
            this.dataGridView_paper.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView_paper_CellPainting);
            this.dataGridView_paper.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView_paper_KeyDown);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[]{
            this.打开ToolStripMenuItem,
            this.打开文件夹ToolStripMenuItem,
            this.打开ToolStripSeparator,
            this.预览ToolStripMenuItem,
            this.设置图名图号ToolStripMenuItem,
            this.修改图幅ToolStripMenuItem,
            this.刷新ToolStripMenuItem,
            this.清理图幅ToolStripMenuItem,
            this.删除自定义文件名ToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip.ShowImageMargin = false;
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // 打开ToolStripMenuItem
            // 
            this.打开ToolStripMenuItem.Name = "打开ToolStripMenuItem";
            resources.ApplyResources(this.打开ToolStripMenuItem, "打开ToolStripMenuItem");
            this.打开ToolStripMenuItem.Click += new System.EventHandler(this.打开ToolStripMenuItem_Click);
            // 
            // 打开文件夹ToolStripMenuItem
            // 
            this.打开文件夹ToolStripMenuItem.Name = "打开文件夹ToolStripMenuItem";
            resources.ApplyResources(this.打开文件夹ToolStripMenuItem, "打开文件夹ToolStripMenuItem");
            this.打开文件夹ToolStripMenuItem.Click += new System.EventHandler(this.打开文件夹ToolStripMenuItem_Click);
            // 
            // 打开ToolStripSeparator
            // 
            this.打开ToolStripSeparator.Name = "打开ToolStripSeparator";
            resources.ApplyResources(this.打开ToolStripSeparator, "打开ToolStripSeparator");
            // 
            // 预览ToolStripMenuItem
            // 
            this.预览ToolStripMenuItem.Name = "预览ToolStripMenuItem";
            resources.ApplyResources(this.预览ToolStripMenuItem, "预览ToolStripMenuItem");
            this.预览ToolStripMenuItem.Click += new System.EventHandler(this.预览ToolStripMenuItem_Click);
            // 
            // 设置图名图号ToolStripMenuItem
            // 
            this.设置图名图号ToolStripMenuItem.Name = "设置图名图号ToolStripMenuItem";
            resources.ApplyResources(this.设置图名图号ToolStripMenuItem, "设置图名图号ToolStripMenuItem");
            this.设置图名图号ToolStripMenuItem.Click += new System.EventHandler(this.设置图名图号ToolStripMenuItem_Click);
            // 
            // 修改图幅ToolStripMenuItem
            // 
            this.修改图幅ToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.修改图幅ToolStripMenuItem.Name = "修改图幅ToolStripMenuItem";
            resources.ApplyResources(this.修改图幅ToolStripMenuItem, "修改图幅ToolStripMenuItem");
            this.修改图幅ToolStripMenuItem.Click += new System.EventHandler(this.修改图幅ToolStripMenuItem_Click);
            // 
            // 刷新ToolStripMenuItem
            // 
            this.刷新ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]{
            this.全部刷新ToolStripMenuItem,
            this.仅刷新选中ToolStripMenuItem,
            this.重新识别可视区域ToolStripMenuItem});
            this.刷新ToolStripMenuItem.Name = "刷新ToolStripMenuItem";
            resources.ApplyResources(this.刷新ToolStripMenuItem, "刷新ToolStripMenuItem");
            // 
            // 全部刷新ToolStripMenuItem
            // 
            this.全部刷新ToolStripMenuItem.Name = "全部刷新ToolStripMenuItem";
            resources.ApplyResources(this.全部刷新ToolStripMenuItem, "全部刷新ToolStripMenuItem");
            this.全部刷新ToolStripMenuItem.Click += new System.EventHandler(this.全部刷新ToolStripMenuItem_Click);
            // 
            // 仅刷新选中ToolStripMenuItem
            // 
            this.仅刷新选中ToolStripMenuItem.Name = "仅刷新选中ToolStripMenuItem";
            resources.ApplyResources(this.仅刷新选中ToolStripMenuItem, "仅刷新选中ToolStripMenuItem");
            this.仅刷新选中ToolStripMenuItem.Click += new System.EventHandler(this.仅刷新选中ToolStripMenuItem_Click);
            // 
            // 重新识别可视区域ToolStripMenuItem
            // 
            this.重新识别可视区域ToolStripMenuItem.Name = "重新识别可视区域ToolStripMenuItem";
            resources.ApplyResources(this.重新识别可视区域ToolStripMenuItem, "重新识别可视区域ToolStripMenuItem");
            this.重新识别可视区域ToolStripMenuItem.Click += new System.EventHandler(this.重新识别可视区域ToolStripMenuItem_Click);
            // 
            // 清理图幅ToolStripMenuItem
            // 
            this.清理图幅ToolStripMenuItem.Name = "清理图幅ToolStripMenuItem";
            resources.ApplyResources(this.清理图幅ToolStripMenuItem, "清理图幅ToolStripMenuItem");
            this.清理图幅ToolStripMenuItem.Click += new System.EventHandler(this.清理图幅ToolStripMenuItem_Click);
            // 
            // 删除自定义文件名ToolStripMenuItem
            // 
            this.删除自定义文件名ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]{
            this.删除选中ToolStripMenuItem,
            this.删除全部ToolStripMenuItem});
            this.删除自定义文件名ToolStripMenuItem.Name = "删除自定义文件名ToolStripMenuItem";
            resources.ApplyResources(this.删除自定义文件名ToolStripMenuItem, "删除自定义文件名ToolStripMenuItem");
            // 
            // 删除选中ToolStripMenuItem
            // 
            this.删除选中ToolStripMenuItem.Name = "删除选中ToolStripMenuItem";
            resources.ApplyResources(this.删除选中ToolStripMenuItem, "删除选中ToolStripMenuItem");
            this.删除选中ToolStripMenuItem.Click += new System.EventHandler(this.删除选中自定义文件名ToolStripMenuItem_Click);
            // 
            // 删除全部ToolStripMenuItem
            // 
            this.删除全部ToolStripMenuItem.Name = "删除全部ToolStripMenuItem";
            resources.ApplyResources(this.删除全部ToolStripMenuItem, "删除全部ToolStripMenuItem");
            this.删除全部ToolStripMenuItem.Click += new System.EventHandler(this.删除全部自定义文件名ToolStripMenuItem_Click);
            // 
            // labOutFormat
            // 
            resources.ApplyResources(this.labOutFormat, "labOutFormat");
            this.labOutFormat.Name = "labOutFormat";
            // 
            // comboBox_device
            // 
            resources.ApplyResources(this.comboBox_device, "comboBox_device");
            this.comboBox_device.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_device.FormattingEnabled = true;
            this.comboBox_device.Name = "comboBox_device";
            this.comboBox_device.SelectedIndexChanged += new System.EventHandler(this.comboBox_device_SelectedIndexChanged);
            this.comboBox_device.MouseHover += new System.EventHandler(this.comboBox_device_MouseHover);
            // 
            // labStyle
            // 
            resources.ApplyResources(this.labStyle, "labStyle");
            this.labStyle.Name = "labStyle";
            // 
            // comboBox_style
            // 
            this.comboBox_style.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_style.DropDownWidth = 220;
            this.comboBox_style.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_style, "comboBox_style");
            this.comboBox_style.Name = "comboBox_style";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.toolTip.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
            // 
            // textBox_outDir
            // 
            resources.ApplyResources(this.textBox_outDir, "textBox_outDir");
            this.textBox_outDir.Name = "textBox_outDir";
            this.toolTip.SetToolTip(this.textBox_outDir, resources.GetString("textBox_outDir.ToolTip"));
            this.textBox_outDir.TextChanged += new System.EventHandler(this.textBox_outDir_TextChanged);
            // 
            // button_select
            // 
            resources.ApplyResources(this.button_select, "button_select");
            this.button_select.Name = "button_select";
            this.button_select.UseVisualStyleBackColor = true;
            this.button_select.Click += new System.EventHandler(this.button_select_Click);
            // 
            // button_setFilename
            // 
            resources.ApplyResources(this.button_setFilename, "button_setFilename");
            this.button_setFilename.Name = "button_setFilename";
            this.button_setFilename.UseVisualStyleBackColor = true;
            this.button_setFilename.Click += new System.EventHandler(this.button_setFilename_Click);
            // 
            // button_preview
            // 
            resources.ApplyResources(this.button_preview, "button_preview");
            this.button_preview.Name = "button_preview";
            this.button_preview.UseVisualStyleBackColor = true;
            this.button_preview.Click += new System.EventHandler(this.button_preview_Click);
            // 
            // button_print
            // 
            resources.ApplyResources(this.button_print, "button_print");
            this.button_print.Name = "button_print";
            this.button_print.UseVisualStyleBackColor = true;
            this.button_print.Click += new System.EventHandler(this.button_print_Click);
            // 
            // pnlMain
            // 
            resources.ApplyResources(this.pnlMain, "pnlMain");
            this.pnlMain.BackColor = System.Drawing.Color.White;
            this.pnlMain.Controls.Add(this.pnlRight, 1, 0);
            this.pnlMain.Controls.Add(this.pnlPring, 0, 1);
            this.pnlMain.Controls.Add(this.panel2, 0, 0);
            this.pnlMain.Name = "pnlMain";
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.chkAutoCover);
            this.pnlRight.Controls.Add(this.btnShare);
            this.pnlRight.Controls.Add(this.button_preview);
            this.pnlRight.Controls.Add(this.button_print);
            this.pnlRight.Controls.Add(this.picAd);
            this.pnlRight.Controls.Add(this.pnlPrint);
            this.pnlRight.Controls.Add(this.btnBuildFrameTable);
            this.pnlRight.Controls.Add(this.labSplit);
            this.pnlRight.Controls.Add(this.button_setFilename);
            this.pnlRight.Controls.Add(this.btnCacnel);
            this.pnlRight.Controls.Add(this.btnSplitDwg);
            resources.ApplyResources(this.pnlRight, "pnlRight");
            this.pnlRight.Name = "pnlRight";
            this.pnlMain.SetRowSpan(this.pnlRight, 2);
            // 
            // chkAutoCover
            // 
            resources.ApplyResources(this.chkAutoCover, "chkAutoCover");
            this.chkAutoCover.Name = "chkAutoCover";
            this.chkAutoCover.UseVisualStyleBackColor = true;
            // 
            // btnShare
            // 
            resources.ApplyResources(this.btnShare, "btnShare");
            this.btnShare.ForeColor = System.Drawing.Color.Green;
            this.btnShare.Name = "btnShare";
            this.btnShare.UseVisualStyleBackColor = true;
            this.btnShare.Click += new System.EventHandler(this.btnShare_Click);
            // 
            // picAd
            // 
            this.picAd.BackgroundImage = global::Welnolia.Tormetro.Views.Properties.Resources._4;
            resources.ApplyResources(this.picAd, "picAd");
            this.picAd.Name = "picAd";
            this.picAd.TabStop = false;
            this.picAd.Click += new System.EventHandler(this.picAd_Click);
            // 
            // pnlPrint
            // 
            this.pnlPrint.AllowNavigation = false;
            this.pnlPrint.CausesValidation = false;
            this.pnlPrint.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(this.pnlPrint, "pnlPrint");
            this.pnlPrint.Name = "pnlPrint";
            this.pnlPrint.WebBrowserShortcutsEnabled = false;
            // 
            // btnBuildFrameTable
            // 
            resources.ApplyResources(this.btnBuildFrameTable, "btnBuildFrameTable");
            this.btnBuildFrameTable.Name = "btnBuildFrameTable";
            this.btnBuildFrameTable.UseVisualStyleBackColor = true;
            this.btnBuildFrameTable.Click += new System.EventHandler(this.btnBuildFrameTable_Click);
            // 
            // labSplit
            // 
            this.labSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.labSplit, "labSplit");
            this.labSplit.Name = "labSplit";
            // 
            // btnCacnel
            // 
            resources.ApplyResources(this.btnCacnel, "btnCacnel");
            this.btnCacnel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCacnel.Name = "btnCacnel";
            this.btnCacnel.UseVisualStyleBackColor = true;
            this.btnCacnel.Click += new System.EventHandler(this.btnCacnel_Click);
            // 
            // btnSplitDwg
            // 
            resources.ApplyResources(this.btnSplitDwg, "btnSplitDwg");
            this.btnSplitDwg.Name = "btnSplitDwg";
            this.btnSplitDwg.UseVisualStyleBackColor = true;
            this.btnSplitDwg.Click += new System.EventHandler(this.btnSplitDwg_Click);
            // 
            // pnlPring
            // 
            resources.ApplyResources(this.pnlPring, "pnlPring");
            this.pnlPring.Controls.Add(this.tabPlnFilePrint);
            this.pnlPring.Controls.Add(this.pnlPrintBottom);
            this.pnlPring.Name = "pnlPring";
            // 
            // tabPlnFilePrint
            // 
            resources.ApplyResources(this.tabPlnFilePrint, "tabPlnFilePrint");
            this.tabPlnFilePrint.Controls.Add(this.pnlFilePrintProgress, 0, 3);
            this.tabPlnFilePrint.Controls.Add(this.pnlGrid, 0, 0);
            this.tabPlnFilePrint.Controls.Add(this.rchTxtPrintLog, 0, 1);
            this.tabPlnFilePrint.Controls.Add(this.pnlFilePrintTotalProgress, 0, 2);
            this.tabPlnFilePrint.Name = "tabPlnFilePrint";
            // 
            // pnlFilePrintProgress
            // 
            resources.ApplyResources(this.pnlFilePrintProgress, "pnlFilePrintProgress");
            this.pnlFilePrintProgress.Controls.Add(this.labFilePrint);
            this.pnlFilePrintProgress.Controls.Add(this.progressFilePrint);
            this.pnlFilePrintProgress.Name = "pnlFilePrintProgress";
            // 
            // labFilePrint
            // 
            resources.ApplyResources(this.labFilePrint, "labFilePrint");
            this.labFilePrint.Name = "labFilePrint";
            // 
            // progressFilePrint
            // 
            resources.ApplyResources(this.progressFilePrint, "progressFilePrint");
            this.progressFilePrint.Name = "progressFilePrint";
            // 
            // pnlGrid
            // 
            this.pnlGrid.Controls.Add(this.dataGridView_paper);
            this.pnlGrid.Controls.Add(this.dataGridView_file);
            resources.ApplyResources(this.pnlGrid, "pnlGrid");
            this.pnlGrid.Name = "pnlGrid";
            // 
            // dataGridView_file
            // 
            this.dataGridView_file.AllowUserToAddRows = false;
            this.dataGridView_file.AllowUserToDeleteRows = false;
            this.dataGridView_file.AllowUserToResizeRows = false;
            this.dataGridView_file.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView_file.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dataGridView_file, "dataGridView_file");
            this.dataGridView_file.Name = "dataGridView_file";
            this.dataGridView_file.ReadOnly = true;
            this.dataGridView_file.RowHeadersVisible = false;
            this.dataGridView_file.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView_file.RowTemplate.Height = 23;
            // 
            // rchTxtPrintLog
            // 
            this.rchTxtPrintLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.rchTxtPrintLog, "rchTxtPrintLog");
            this.rchTxtPrintLog.Name = "rchTxtPrintLog";
            this.rchTxtPrintLog.ReadOnly = true;
            // 
            // pnlFilePrintTotalProgress
            // 
            resources.ApplyResources(this.pnlFilePrintTotalProgress, "pnlFilePrintTotalProgress");
            this.pnlFilePrintTotalProgress.Controls.Add(this.labFilePrintTotal);
            this.pnlFilePrintTotalProgress.Controls.Add(this.progressFilePrintTotal);
            this.pnlFilePrintTotalProgress.Name = "pnlFilePrintTotalProgress";
            // 
            // labFilePrintTotal
            // 
            resources.ApplyResources(this.labFilePrintTotal, "labFilePrintTotal");
            this.labFilePrintTotal.Name = "labFilePrintTotal";
            // 
            // progressFilePrintTotal
            // 
            resources.ApplyResources(this.progressFilePrintTotal, "progressFilePrintTotal");
            this.progressFilePrintTotal.Name = "progressFilePrintTotal";
            // 
            // pnlPrintBottom
            // 
            resources.ApplyResources(this.pnlPrintBottom, "pnlPrintBottom");
            this.pnlPrintBottom.Controls.Add(this.labSplitTip);
            this.pnlPrintBottom.Name = "pnlPrintBottom";
            // 
            // labSplitTip
            // 
            resources.ApplyResources(this.labSplitTip, "labSplitTip");
            this.labSplitTip.Name = "labSplitTip";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.pnlTop);
            this.panel2.Name = "panel2";
            // 
            // pnlTop
            // 
            resources.ApplyResources(this.pnlTop, "pnlTop");
            this.pnlTop.Controls.Add(this.pnlFormat, 1, 1);
            this.pnlTop.Controls.Add(this.labDwg, 1, 0);
            this.pnlTop.Controls.Add(this.pnlOut, 1, 2);
            this.pnlTop.Controls.Add(this.labOutFormat, 0, 1);
            this.pnlTop.Controls.Add(this.label4, 0, 2);
            this.pnlTop.Controls.Add(this.labOutDwg, 0, 0);
            this.pnlTop.Name = "pnlTop";
            // 
            // pnlFormat
            // 
            resources.ApplyResources(this.pnlFormat, "pnlFormat");
            this.pnlFormat.Controls.Add(this.btnResetPlotterConfig, 2, 0);
            this.pnlFormat.Controls.Add(this.comboBox_device, 0, 0);
            this.pnlFormat.Controls.Add(this.btnStyleEdit, 6, 0);
            this.pnlFormat.Controls.Add(this.btnSetPlotterConfig, 1, 0);
            this.pnlFormat.Controls.Add(this.labStyle, 4, 0);
            this.pnlFormat.Controls.Add(this.comboBox_style, 5, 0);
            this.pnlFormat.Name = "pnlFormat";
            // 
            // btnResetPlotterConfig
            // 
            resources.ApplyResources(this.btnResetPlotterConfig, "btnResetPlotterConfig");
            this.btnResetPlotterConfig.Image = global::Welnolia.Tormetro.Views.Properties.Resources.reset;
            this.btnResetPlotterConfig.Name = "btnResetPlotterConfig";
            this.toolTip.SetToolTip(this.btnResetPlotterConfig, resources.GetString("btnResetPlotterConfig.ToolTip"));
            this.btnResetPlotterConfig.UseVisualStyleBackColor = true;
            this.btnResetPlotterConfig.Click += new System.EventHandler(this.btnResetPlotterConfig_Click);
            // 
            // btnStyleEdit
            // 
            resources.ApplyResources(this.btnStyleEdit, "btnStyleEdit");
            this.btnStyleEdit.Image = global::Welnolia.Tormetro.Views.Properties.Resources.pen;
            this.btnStyleEdit.Name = "btnStyleEdit";
            this.toolTip.SetToolTip(this.btnStyleEdit, resources.GetString("btnStyleEdit.ToolTip"));
            this.btnStyleEdit.UseVisualStyleBackColor = true;
            this.btnStyleEdit.Click += new System.EventHandler(this.btnStyleEdit_Click);
            // 
            // btnSetPlotterConfig
            // 
            resources.ApplyResources(this.btnSetPlotterConfig, "btnSetPlotterConfig");
            this.btnSetPlotterConfig.Image = global::Welnolia.Tormetro.Views.Properties.Resources.pen;
            this.btnSetPlotterConfig.Name = "btnSetPlotterConfig";
            this.toolTip.SetToolTip(this.btnSetPlotterConfig, resources.GetString("btnSetPlotterConfig.ToolTip"));
            this.btnSetPlotterConfig.UseVisualStyleBackColor = true;
            this.btnSetPlotterConfig.Click += new System.EventHandler(this.btnPlotterConfigEdit_Click);
            // 
            // labDwg
            // 
            resources.ApplyResources(this.labDwg, "labDwg");
            this.labDwg.Name = "labDwg";
            // 
            // pnlOut
            // 
            resources.ApplyResources(this.pnlOut, "pnlOut");
            this.pnlOut.Controls.Add(this.btnUp, 4, 0);
            this.pnlOut.Controls.Add(this.btnDown, 3, 0);
            this.pnlOut.Controls.Add(this.textBox_outDir, 0, 0);
            this.pnlOut.Controls.Add(this.button_select, 1, 0);
            this.pnlOut.Name = "pnlOut";
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Image = global::Welnolia.Tormetro.Views.Properties.Resources.up;
            this.btnUp.Name = "btnUp";
            this.toolTip.SetToolTip(this.btnUp, resources.GetString("btnUp.ToolTip"));
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Image = global::Welnolia.Tormetro.Views.Properties.Resources.down;
            this.btnDown.Name = "btnDown";
            this.toolTip.SetToolTip(this.btnDown, resources.GetString("btnDown.ToolTip"));
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // labOutDwg
            // 
            resources.ApplyResources(this.labOutDwg, "labOutDwg");
            this.labOutDwg.Name = "labOutDwg";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // PlotForm
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCacnel;
            this.Controls.Add(this.pnlMain);
            this.Name = "PlotForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlotForm_FormClosing);
            this.Load += new System.EventHandler(this.PlotForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_paper)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlRight.ResumeLayout(false);
            this.pnlRight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAd)).EndInit();
            this.pnlPring.ResumeLayout(false);
            this.pnlPring.PerformLayout();
            this.tabPlnFilePrint.ResumeLayout(false);
            this.tabPlnFilePrint.PerformLayout();
            this.pnlFilePrintProgress.ResumeLayout(false);
            this.pnlFilePrintProgress.PerformLayout();
            this.pnlGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_file)).EndInit();
            this.pnlFilePrintTotalProgress.ResumeLayout(false);
            this.pnlFilePrintTotalProgress.PerformLayout();
            this.pnlPrintBottom.ResumeLayout(false);
            this.pnlPrintBottom.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.pnlFormat.ResumeLayout(false);
            this.pnlFormat.PerformLayout();
            this.pnlOut.ResumeLayout(false);
            this.pnlOut.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
