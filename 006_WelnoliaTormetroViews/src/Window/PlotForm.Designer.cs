namespace Welnolia.Tormetro.Views.Window
{
    partial class PlotForm
    {
        
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotForm));
            dataGridView_paper = new System.Windows.Forms.DataGridView();
            contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            打开ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            打开文件夹ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            打开ToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            预览ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            设置图名图号ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            修改图幅ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            刷新ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            全部刷新ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            仅刷新选中ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            重新识别可视区域ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            清理图幅ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            删除自定义文件名ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            删除选中ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            删除全部ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            labOutFormat = new System.Windows.Forms.Label();
            comboBox_device = new System.Windows.Forms.ComboBox();
            labStyle = new System.Windows.Forms.Label();
            comboBox_style = new System.Windows.Forms.ComboBox();
            label4 = new System.Windows.Forms.Label();
            textBox_outDir = new System.Windows.Forms.ComboBox();
            button_select = new System.Windows.Forms.Button();
            button_setFilename = new System.Windows.Forms.Button();
            button_preview = new System.Windows.Forms.Button();
            button_print = new System.Windows.Forms.Button();
            pnlMain = new System.Windows.Forms.TableLayoutPanel();
            pnlRight = new System.Windows.Forms.Panel();
            chkAutoCover = new System.Windows.Forms.CheckBox();
            btnShare = new System.Windows.Forms.Button();
            picAd = new System.Windows.Forms.PictureBox();
            pnlPrint = new System.Windows.Forms.WebBrowser();
            pnlPrint.Visible = false;
            btnBuildFrameTable = new System.Windows.Forms.Button();
            labSplit = new System.Windows.Forms.Label();
            btnCacnel = new System.Windows.Forms.Button();
            btnSplitDwg = new System.Windows.Forms.Button();
            pnlPring = new System.Windows.Forms.Panel();
            tabPlnFilePrint = new System.Windows.Forms.TableLayoutPanel();
            pnlFilePrintProgress = new System.Windows.Forms.Panel();
            labFilePrint = new System.Windows.Forms.Label();
            progressFilePrint = new System.Windows.Forms.ProgressBar();
            pnlGrid = new System.Windows.Forms.Panel();
            dataGridView_file = new System.Windows.Forms.DataGridView();
            rchTxtPrintLog = new System.Windows.Forms.RichTextBox();
            pnlFilePrintTotalProgress = new System.Windows.Forms.Panel();
            labFilePrintTotal = new System.Windows.Forms.Label();
            progressFilePrintTotal = new System.Windows.Forms.ProgressBar();
            pnlPrintBottom = new System.Windows.Forms.Panel();
            labSplitTip = new System.Windows.Forms.Label();
            panel2 = new System.Windows.Forms.Panel();
            pnlTop = new System.Windows.Forms.TableLayoutPanel();
            pnlFormat = new System.Windows.Forms.TableLayoutPanel();
            btnResetPlotterConfig = new System.Windows.Forms.Button();
            btnStyleEdit = new System.Windows.Forms.Button();
            btnSetPlotterConfig = new System.Windows.Forms.Button();
            labDwg = new System.Windows.Forms.Label();
            pnlOut = new System.Windows.Forms.TableLayoutPanel();
            btnUp = new System.Windows.Forms.Button();
            btnDown = new System.Windows.Forms.Button();
            labOutDwg = new System.Windows.Forms.Label();
            toolTip = new System.Windows.Forms.ToolTip(components);
            timer1 = new System.Windows.Forms.Timer(components);
                        ((System.ComponentModel.ISupportInitialize)dataGridView_paper).BeginInit();
            contextMenuStrip.SuspendLayout();
            pnlMain.SuspendLayout();
            pnlRight.SuspendLayout();
                        ((System.ComponentModel.ISupportInitialize)picAd).BeginInit();
            pnlPring.SuspendLayout();
            tabPlnFilePrint.SuspendLayout();
            pnlFilePrintProgress.SuspendLayout();
            pnlGrid.SuspendLayout();
                        ((System.ComponentModel.ISupportInitialize)dataGridView_file).BeginInit();
            pnlFilePrintTotalProgress.SuspendLayout();
            pnlPrintBottom.SuspendLayout();
            panel2.SuspendLayout();
            pnlTop.SuspendLayout();
            pnlFormat.SuspendLayout();
            pnlOut.SuspendLayout();
            SuspendLayout();
            // 
            // dataGridView_paper
            // 
            dataGridView_paper.AllowUserToAddRows = false;
            dataGridView_paper.AllowUserToDeleteRows = false;
            dataGridView_paper.AllowUserToResizeRows = false;
            dataGridView_paper.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridView_paper.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView_paper.ContextMenuStrip = contextMenuStrip;
            resources.ApplyResources(dataGridView_paper, "dataGridView_paper");
            dataGridView_paper.Name = "dataGridView_paper";
            dataGridView_paper.RowHeadersVisible = false;
            dataGridView_paper.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridView_paper.RowTemplate.Height = 23;
            dataGridView_paper.CellEndEdit += dataGridView_paper_CellEndEdit;
            dataGridView_paper.CellMouseDoubleClick += dataGridView_paper_CellMouseDoubleClick;
            dataGridView_paper.CellMouseEnter += dataGridView_paper_CellMouseEnter;
            dataGridView_paper.CellMouseLeave += dataGridView_paper_CellMouseLeave;
            dataGridView_paper.CellPainting += dataGridView_paper_CellPainting;
            dataGridView_paper.KeyDown += dataGridView_paper_KeyDown;
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { 打开ToolStripMenuItem, 打开文件夹ToolStripMenuItem, 打开ToolStripSeparator, 预览ToolStripMenuItem, 设置图名图号ToolStripMenuItem, 修改图幅ToolStripMenuItem, 刷新ToolStripMenuItem, 清理图幅ToolStripMenuItem, 删除自定义文件名ToolStripMenuItem });
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            contextMenuStrip.ShowImageMargin = false;
            resources.ApplyResources(contextMenuStrip, "contextMenuStrip");
            contextMenuStrip.Opening += contextMenuStrip_Opening;
            // 
            // 打开ToolStripMenuItem
            // 
            打开ToolStripMenuItem.Name = "打开ToolStripMenuItem";
            resources.ApplyResources(打开ToolStripMenuItem, "打开ToolStripMenuItem");
            打开ToolStripMenuItem.Click += 打开ToolStripMenuItem_Click;
            // 
            // 打开文件夹ToolStripMenuItem
            // 
            打开文件夹ToolStripMenuItem.Name = "打开文件夹ToolStripMenuItem";
            resources.ApplyResources(打开文件夹ToolStripMenuItem, "打开文件夹ToolStripMenuItem");
            打开文件夹ToolStripMenuItem.Click += 打开文件夹ToolStripMenuItem_Click;
            // 
            // 打开ToolStripSeparator
            // 
            打开ToolStripSeparator.Name = "打开ToolStripSeparator";
            resources.ApplyResources(打开ToolStripSeparator, "打开ToolStripSeparator");
            // 
            // 预览ToolStripMenuItem
            // 
            预览ToolStripMenuItem.Name = "预览ToolStripMenuItem";
            resources.ApplyResources(预览ToolStripMenuItem, "预览ToolStripMenuItem");
            预览ToolStripMenuItem.Click += 预览ToolStripMenuItem_Click;
            // 
            // 设置图名图号ToolStripMenuItem
            // 
            设置图名图号ToolStripMenuItem.Name = "设置图名图号ToolStripMenuItem";
            resources.ApplyResources(设置图名图号ToolStripMenuItem, "设置图名图号ToolStripMenuItem");
            设置图名图号ToolStripMenuItem.Click += 设置图名图号ToolStripMenuItem_Click;
            // 
            // 修改图幅ToolStripMenuItem
            // 
            修改图幅ToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            修改图幅ToolStripMenuItem.Name = "修改图幅ToolStripMenuItem";
            resources.ApplyResources(修改图幅ToolStripMenuItem, "修改图幅ToolStripMenuItem");
            修改图幅ToolStripMenuItem.Click += 修改图幅ToolStripMenuItem_Click;
            // 
            // 刷新ToolStripMenuItem
            // 
            刷新ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { 全部刷新ToolStripMenuItem, 仅刷新选中ToolStripMenuItem, 重新识别可视区域ToolStripMenuItem });
            刷新ToolStripMenuItem.Name = "刷新ToolStripMenuItem";
            resources.ApplyResources(刷新ToolStripMenuItem, "刷新ToolStripMenuItem");
            // 
            // 全部刷新ToolStripMenuItem
            // 
            全部刷新ToolStripMenuItem.Name = "全部刷新ToolStripMenuItem";
            resources.ApplyResources(全部刷新ToolStripMenuItem, "全部刷新ToolStripMenuItem");
            全部刷新ToolStripMenuItem.Click += 全部刷新ToolStripMenuItem_Click;
            // 
            // 仅刷新选中ToolStripMenuItem
            // 
            仅刷新选中ToolStripMenuItem.Name = "仅刷新选中ToolStripMenuItem";
            resources.ApplyResources(仅刷新选中ToolStripMenuItem, "仅刷新选中ToolStripMenuItem");
            仅刷新选中ToolStripMenuItem.Click += 仅刷新选中ToolStripMenuItem_Click;
            // 
            // 重新识别可视区域ToolStripMenuItem
            // 
            重新识别可视区域ToolStripMenuItem.Name = "重新识别可视区域ToolStripMenuItem";
            resources.ApplyResources(重新识别可视区域ToolStripMenuItem, "重新识别可视区域ToolStripMenuItem");
            重新识别可视区域ToolStripMenuItem.Click += 重新识别可视区域ToolStripMenuItem_Click;
            // 
            // 清理图幅ToolStripMenuItem
            // 
            清理图幅ToolStripMenuItem.Name = "清理图幅ToolStripMenuItem";
            resources.ApplyResources(清理图幅ToolStripMenuItem, "清理图幅ToolStripMenuItem");
            清理图幅ToolStripMenuItem.Click += 清理图幅ToolStripMenuItem_Click;
            // 
            // 删除自定义文件名ToolStripMenuItem
            // 
            删除自定义文件名ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { 删除选中ToolStripMenuItem, 删除全部ToolStripMenuItem });
            删除自定义文件名ToolStripMenuItem.Name = "删除自定义文件名ToolStripMenuItem";
            resources.ApplyResources(删除自定义文件名ToolStripMenuItem, "删除自定义文件名ToolStripMenuItem");
            // 
            // 删除选中ToolStripMenuItem
            // 
            删除选中ToolStripMenuItem.Name = "删除选中ToolStripMenuItem";
            resources.ApplyResources(删除选中ToolStripMenuItem, "删除选中ToolStripMenuItem");
            删除选中ToolStripMenuItem.Click += 删除选中自定义文件名ToolStripMenuItem_Click;
            // 
            // 删除全部ToolStripMenuItem
            // 
            删除全部ToolStripMenuItem.Name = "删除全部ToolStripMenuItem";
            resources.ApplyResources(删除全部ToolStripMenuItem, "删除全部ToolStripMenuItem");
            删除全部ToolStripMenuItem.Click += 删除全部自定义文件名ToolStripMenuItem_Click;
            // 
            // labOutFormat
            // 
            resources.ApplyResources(labOutFormat, "labOutFormat");
            labOutFormat.Name = "labOutFormat";
            // 
            // comboBox_device
            // 
            resources.ApplyResources(comboBox_device, "comboBox_device");
            comboBox_device.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox_device.FormattingEnabled = true;
            comboBox_device.Name = "comboBox_device";
            comboBox_device.SelectedIndexChanged += comboBox_device_SelectedIndexChanged;
            comboBox_device.MouseHover += comboBox_device_MouseHover;
            // 
            // labStyle
            // 
            resources.ApplyResources(labStyle, "labStyle");
            labStyle.Name = "labStyle";
            // 
            // comboBox_style
            // 
            comboBox_style.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox_style.DropDownWidth = 220;
            comboBox_style.FormattingEnabled = true;
            resources.ApplyResources(comboBox_style, "comboBox_style");
            comboBox_style.Name = "comboBox_style";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            toolTip.SetToolTip(label4, resources.GetString("label4.ToolTip"));
            // 
            // textBox_outDir
            // 
            resources.ApplyResources(textBox_outDir, "textBox_outDir");
            textBox_outDir.Name = "textBox_outDir";
            toolTip.SetToolTip(textBox_outDir, resources.GetString("textBox_outDir.ToolTip"));
            textBox_outDir.TextChanged += textBox_outDir_TextChanged;
            // 
            // button_select
            // 
            resources.ApplyResources(button_select, "button_select");
            button_select.Name = "button_select";
            button_select.UseVisualStyleBackColor = true;
            button_select.Click += button_select_Click;
            // 
            // button_setFilename
            // 
            resources.ApplyResources(button_setFilename, "button_setFilename");
            button_setFilename.Name = "button_setFilename";
            button_setFilename.UseVisualStyleBackColor = true;
            button_setFilename.Click += button_setFilename_Click;
            // 
            // button_preview
            // 
            resources.ApplyResources(button_preview, "button_preview");
            button_preview.Name = "button_preview";
            button_preview.UseVisualStyleBackColor = true;
            button_preview.Click += button_preview_Click;
            // 
            // button_print
            // 
            resources.ApplyResources(button_print, "button_print");
            button_print.Name = "button_print";
            button_print.UseVisualStyleBackColor = true;
            button_print.Click += button_print_Click;
            // 
            // pnlMain
            // 
            resources.ApplyResources(pnlMain, "pnlMain");
            pnlMain.BackColor = System.Drawing.Color.White;
            pnlMain.Controls.Add(pnlRight, 1, 0);
            pnlMain.Controls.Add(pnlPring, 0, 1);
            pnlMain.Controls.Add(panel2, 0, 0);
            pnlMain.Name = "pnlMain";
            // 
            // pnlRight
            // 
            pnlRight.Controls.Add(chkAutoCover);
            pnlRight.Controls.Add(btnShare);
            pnlRight.Controls.Add(button_preview);
            pnlRight.Controls.Add(button_print);
            pnlRight.Controls.Add(picAd);
            pnlRight.Controls.Add(pnlPrint);
            pnlRight.Controls.Add(btnBuildFrameTable);
            pnlRight.Controls.Add(labSplit);
            pnlRight.Controls.Add(button_setFilename);
            pnlRight.Controls.Add(btnCacnel);
            pnlRight.Controls.Add(btnSplitDwg);
            resources.ApplyResources(pnlRight, "pnlRight");
            pnlRight.Name = "pnlRight";
            pnlMain.SetRowSpan(pnlRight, 2);
            // 
            // chkAutoCover
            // 
            resources.ApplyResources(chkAutoCover, "chkAutoCover");
            chkAutoCover.Name = "chkAutoCover";
            chkAutoCover.UseVisualStyleBackColor = true;
            // 
            // btnShare
            // 
            resources.ApplyResources(btnShare, "btnShare");
            btnShare.ForeColor = System.Drawing.Color.Green;
            btnShare.Name = "btnShare";
            btnShare.UseVisualStyleBackColor = true;
            btnShare.Click += btnShare_Click;
            // 
            // picAd
            // 
            picAd.BackgroundImage = Properties.Resources._4;
            resources.ApplyResources(picAd, "picAd");
            picAd.Name = "picAd";
            picAd.TabStop = false;
            picAd.Click += picAd_Click;
            // 
            // pnlPrint
            // 
            pnlPrint.AllowNavigation = false;
            pnlPrint.CausesValidation = false;
            pnlPrint.IsWebBrowserContextMenuEnabled = false;
            resources.ApplyResources(pnlPrint, "pnlPrint");
            pnlPrint.Name = "pnlPrint";
            pnlPrint.WebBrowserShortcutsEnabled = false;
            // 
            // btnBuildFrameTable
            // 
            resources.ApplyResources(btnBuildFrameTable, "btnBuildFrameTable");
            btnBuildFrameTable.Name = "btnBuildFrameTable";
            btnBuildFrameTable.UseVisualStyleBackColor = true;
            btnBuildFrameTable.Click += btnBuildFrameTable_Click;
            // 
            // labSplit
            // 
            labSplit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(labSplit, "labSplit");
            labSplit.Name = "labSplit";
            // 
            // btnCacnel
            // 
            resources.ApplyResources(btnCacnel, "btnCacnel");
            btnCacnel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCacnel.Name = "btnCacnel";
            btnCacnel.UseVisualStyleBackColor = true;
            btnCacnel.Click += btnCacnel_Click;
            // 
            // btnSplitDwg
            // 
            resources.ApplyResources(btnSplitDwg, "btnSplitDwg");
            btnSplitDwg.Name = "btnSplitDwg";
            btnSplitDwg.UseVisualStyleBackColor = true;
            btnSplitDwg.Click += btnSplitDwg_Click;
            // 
            // pnlPring
            // 
            resources.ApplyResources(pnlPring, "pnlPring");
            pnlPring.Controls.Add(tabPlnFilePrint);
            pnlPring.Controls.Add(pnlPrintBottom);
            pnlPring.Name = "pnlPring";
            // 
            // tabPlnFilePrint
            // 
            resources.ApplyResources(tabPlnFilePrint, "tabPlnFilePrint");
            tabPlnFilePrint.Controls.Add(pnlFilePrintProgress, 0, 3);
            tabPlnFilePrint.Controls.Add(pnlGrid, 0, 0);
            tabPlnFilePrint.Controls.Add(rchTxtPrintLog, 0, 1);
            tabPlnFilePrint.Controls.Add(pnlFilePrintTotalProgress, 0, 2);
            tabPlnFilePrint.Name = "tabPlnFilePrint";
            // 
            // pnlFilePrintProgress
            // 
            resources.ApplyResources(pnlFilePrintProgress, "pnlFilePrintProgress");
            pnlFilePrintProgress.Controls.Add(labFilePrint);
            pnlFilePrintProgress.Controls.Add(progressFilePrint);
            pnlFilePrintProgress.Name = "pnlFilePrintProgress";
            // 
            // labFilePrint
            // 
            resources.ApplyResources(labFilePrint, "labFilePrint");
            labFilePrint.Name = "labFilePrint";
            // 
            // progressFilePrint
            // 
            resources.ApplyResources(progressFilePrint, "progressFilePrint");
            progressFilePrint.Name = "progressFilePrint";
            // 
            // pnlGrid
            // 
            pnlGrid.Controls.Add(dataGridView_paper);
            pnlGrid.Controls.Add(dataGridView_file);
            resources.ApplyResources(pnlGrid, "pnlGrid");
            pnlGrid.Name = "pnlGrid";
            // 
            // dataGridView_file
            // 
            dataGridView_file.AllowUserToAddRows = false;
            dataGridView_file.AllowUserToDeleteRows = false;
            dataGridView_file.AllowUserToResizeRows = false;
            dataGridView_file.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridView_file.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(dataGridView_file, "dataGridView_file");
            dataGridView_file.Name = "dataGridView_file";
            dataGridView_file.ReadOnly = true;
            dataGridView_file.RowHeadersVisible = false;
            dataGridView_file.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridView_file.RowTemplate.Height = 23;
            // 
            // rchTxtPrintLog
            // 
            rchTxtPrintLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(rchTxtPrintLog, "rchTxtPrintLog");
            rchTxtPrintLog.Name = "rchTxtPrintLog";
            rchTxtPrintLog.ReadOnly = true;
            // 
            // pnlFilePrintTotalProgress
            // 
            resources.ApplyResources(pnlFilePrintTotalProgress, "pnlFilePrintTotalProgress");
            pnlFilePrintTotalProgress.Controls.Add(labFilePrintTotal);
            pnlFilePrintTotalProgress.Controls.Add(progressFilePrintTotal);
            pnlFilePrintTotalProgress.Name = "pnlFilePrintTotalProgress";
            // 
            // labFilePrintTotal
            // 
            resources.ApplyResources(labFilePrintTotal, "labFilePrintTotal");
            labFilePrintTotal.Name = "labFilePrintTotal";
            // 
            // progressFilePrintTotal
            // 
            resources.ApplyResources(progressFilePrintTotal, "progressFilePrintTotal");
            progressFilePrintTotal.Name = "progressFilePrintTotal";
            // 
            // pnlPrintBottom
            // 
            resources.ApplyResources(pnlPrintBottom, "pnlPrintBottom");
            pnlPrintBottom.Controls.Add(labSplitTip);
            pnlPrintBottom.Name = "pnlPrintBottom";
            // 
            // labSplitTip
            // 
            resources.ApplyResources(labSplitTip, "labSplitTip");
            labSplitTip.Name = "labSplitTip";
            // 
            // panel2
            // 
            resources.ApplyResources(panel2, "panel2");
            panel2.Controls.Add(pnlTop);
            panel2.Name = "panel2";
            // 
            // pnlTop
            // 
            resources.ApplyResources(pnlTop, "pnlTop");
            pnlTop.Controls.Add(pnlFormat, 1, 1);
            pnlTop.Controls.Add(labDwg, 1, 0);
            pnlTop.Controls.Add(pnlOut, 1, 2);
            pnlTop.Controls.Add(labOutFormat, 0, 1);
            pnlTop.Controls.Add(label4, 0, 2);
            pnlTop.Controls.Add(labOutDwg, 0, 0);
            pnlTop.Name = "pnlTop";
            // 
            // pnlFormat
            // 
            resources.ApplyResources(pnlFormat, "pnlFormat");
            pnlFormat.Controls.Add(btnResetPlotterConfig, 2, 0);
            pnlFormat.Controls.Add(comboBox_device, 0, 0);
            pnlFormat.Controls.Add(btnStyleEdit, 6, 0);
            pnlFormat.Controls.Add(btnSetPlotterConfig, 1, 0);
            pnlFormat.Controls.Add(labStyle, 4, 0);
            pnlFormat.Controls.Add(comboBox_style, 5, 0);
            pnlFormat.Name = "pnlFormat";
            // 
            // btnResetPlotterConfig
            // 
            resources.ApplyResources(btnResetPlotterConfig, "btnResetPlotterConfig");
            btnResetPlotterConfig.Image = Properties.Resources.reset;
            btnResetPlotterConfig.Name = "btnResetPlotterConfig";
            toolTip.SetToolTip(btnResetPlotterConfig, resources.GetString("btnResetPlotterConfig.ToolTip"));
            btnResetPlotterConfig.UseVisualStyleBackColor = true;
            btnResetPlotterConfig.Click += btnResetPlotterConfig_Click;
            // 
            // btnStyleEdit
            // 
            resources.ApplyResources(btnStyleEdit, "btnStyleEdit");
            btnStyleEdit.Image = Properties.Resources.pen;
            btnStyleEdit.Name = "btnStyleEdit";
            toolTip.SetToolTip(btnStyleEdit, resources.GetString("btnStyleEdit.ToolTip"));
            btnStyleEdit.UseVisualStyleBackColor = true;
            btnStyleEdit.Click += btnStyleEdit_Click;
            // 
            // btnSetPlotterConfig
            // 
            resources.ApplyResources(btnSetPlotterConfig, "btnSetPlotterConfig");
            btnSetPlotterConfig.Image = Properties.Resources.pen;
            btnSetPlotterConfig.Name = "btnSetPlotterConfig";
            toolTip.SetToolTip(btnSetPlotterConfig, resources.GetString("btnSetPlotterConfig.ToolTip"));
            btnSetPlotterConfig.UseVisualStyleBackColor = true;
            btnSetPlotterConfig.Click += btnPlotterConfigEdit_Click;
            // 
            // labDwg
            // 
            resources.ApplyResources(labDwg, "labDwg");
            labDwg.Name = "labDwg";
            // 
            // pnlOut
            // 
            resources.ApplyResources(pnlOut, "pnlOut");
            pnlOut.Controls.Add(btnUp, 4, 0);
            pnlOut.Controls.Add(btnDown, 3, 0);
            pnlOut.Controls.Add(textBox_outDir, 0, 0);
            pnlOut.Controls.Add(button_select, 1, 0);
            pnlOut.Name = "pnlOut";
            // 
            // btnUp
            // 
            resources.ApplyResources(btnUp, "btnUp");
            btnUp.Image = Properties.Resources.up;
            btnUp.Name = "btnUp";
            toolTip.SetToolTip(btnUp, resources.GetString("btnUp.ToolTip"));
            btnUp.UseVisualStyleBackColor = true;
            btnUp.Click += btnUp_Click;
            // 
            // btnDown
            // 
            resources.ApplyResources(btnDown, "btnDown");
            btnDown.Image = Properties.Resources.down;
            btnDown.Name = "btnDown";
            toolTip.SetToolTip(btnDown, resources.GetString("btnDown.ToolTip"));
            btnDown.UseVisualStyleBackColor = true;
            btnDown.Click += btnDown_Click;
            // 
            // labOutDwg
            // 
            resources.ApplyResources(labOutDwg, "labOutDwg");
            labOutDwg.Name = "labOutDwg";
            // 
            // timer1
            // 
            timer1.Interval = 1000;
            timer1.Tick += timer1_Tick;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            CancelButton = btnCacnel;
            Controls.Add(pnlMain);
            Name = "PlotForm";
            FormClosing += PlotForm_FormClosing;
            Load += PlotForm_Load;
                        ((System.ComponentModel.ISupportInitialize)dataGridView_paper).EndInit();
            contextMenuStrip.ResumeLayout(false);
            pnlMain.ResumeLayout(false);
            pnlMain.PerformLayout();
            pnlRight.ResumeLayout(false);
            pnlRight.PerformLayout();
                        ((System.ComponentModel.ISupportInitialize)picAd).EndInit();
            pnlPring.ResumeLayout(false);
            pnlPring.PerformLayout();
            tabPlnFilePrint.ResumeLayout(false);
            tabPlnFilePrint.PerformLayout();
            pnlFilePrintProgress.ResumeLayout(false);
            pnlFilePrintProgress.PerformLayout();
            pnlGrid.ResumeLayout(false);
                        ((System.ComponentModel.ISupportInitialize)dataGridView_file).EndInit();
            pnlFilePrintTotalProgress.ResumeLayout(false);
            pnlFilePrintTotalProgress.PerformLayout();
            pnlPrintBottom.ResumeLayout(false);
            pnlPrintBottom.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            pnlTop.ResumeLayout(false);
            pnlTop.PerformLayout();
            pnlFormat.ResumeLayout(false);
            pnlFormat.PerformLayout();
            pnlOut.ResumeLayout(false);
            pnlOut.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
