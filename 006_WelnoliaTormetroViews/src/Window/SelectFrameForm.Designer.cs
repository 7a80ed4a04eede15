using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Views.Properties;

namespace Welnolia.Tormetro.Views.Window
{
    partial class SelectFrameForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private ListBox listBox_frames;
        private Label label1;
        private Label label_newFrame;
        private Button button_OK;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMessageDisplayer Displayer { get; set; }
        public bool ShouldSerializeDisplayer() => false;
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
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
                typeof(SelectFrameForm));
            this.listBox_frames = new System.Windows.Forms.ListBox();
            this.cmsFrameList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.删除图幅ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.标准图幅尺寸计算方式ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cmbStandardFrameSizeCalcMode = new System.Windows.Forms.ToolStripComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label_newFrame = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.pnlMain = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDown_scale = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBox_degree = new System.Windows.Forms.ComboBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.chkCustom = new System.Windows.Forms.CheckBox();
            this.chkStandard = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();

            this.cmsFrameList.SuspendLayout();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_scale)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBox_frames
            // 
            this.pnlMain.SetColumnSpan(this.listBox_frames, 4);
            this.listBox_frames.ContextMenuStrip = this.cmsFrameList;
            resources.ApplyResources(this.listBox_frames, "listBox_frames");
            this.listBox_frames.FormattingEnabled = true;
            this.listBox_frames.Name = "listBox_frames";
            this.listBox_frames.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBox_frames_MouseDoubleClick);
            // 
            // cmsFrameList
            // 
            this.cmsFrameList.Items.AddRange(new System.Windows.Forms.ToolStripItem[]{
            this.删除图幅ToolStripMenuItem,
            this.标准图幅尺寸计算方式ToolStripMenuItem});
            this.cmsFrameList.Name = "cmsFrameList";
            this.cmsFrameList.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.cmsFrameList.ShowImageMargin = false;
            resources.ApplyResources(this.cmsFrameList, "cmsFrameList");
            this.cmsFrameList.Opening += new System.ComponentModel.CancelEventHandler(this.cmsFrameList_Opening);
            // 
            // 删除图幅ToolStripMenuItem
            // 
            this.删除图幅ToolStripMenuItem.Name = "删除图幅ToolStripMenuItem";
            resources.ApplyResources(this.删除图幅ToolStripMenuItem, "删除图幅ToolStripMenuItem");
            this.删除图幅ToolStripMenuItem.Click += new System.EventHandler(this.删除图幅ToolStripMenuItem_Click);
            // 
            // 标准图幅尺寸计算方式ToolStripMenuItem
            // 
            this.标准图幅尺寸计算方式ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[]{
            this.cmbStandardFrameSizeCalcMode});
            this.标准图幅尺寸计算方式ToolStripMenuItem.Name = "标准图幅尺寸计算方式ToolStripMenuItem";
            resources.ApplyResources(this.标准图幅尺寸计算方式ToolStripMenuItem, "标准图幅尺寸计算方式ToolStripMenuItem");
            // 
            // cmbStandardFrameSizeCalcMode
            // 
            this.cmbStandardFrameSizeCalcMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStandardFrameSizeCalcMode.Items.AddRange(new object[]{
            resources.GetString("cmbStandardFrameSizeCalcMode.Items"),
            resources.GetString("cmbStandardFrameSizeCalcMode.Items1"),
            resources.GetString("cmbStandardFrameSizeCalcMode.Items2"),
            resources.GetString("cmbStandardFrameSizeCalcMode.Items3")});
            this.cmbStandardFrameSizeCalcMode.Name = "cmbStandardFrameSizeCalcMode";
            resources.ApplyResources(this.cmbStandardFrameSizeCalcMode, "cmbStandardFrameSizeCalcMode");
            this.cmbStandardFrameSizeCalcMode.SelectedIndexChanged += new System.EventHandler(this.cmbStandardFrameSizeCalcMode_SelectedIndexChanged);
            // 
            // label1
            // 
            this.pnlMain.SetColumnSpan(this.label1, 3);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label_newFrame
            // 
            resources.ApplyResources(this.label_newFrame, "label_newFrame");
            this.label_newFrame.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.label_newFrame.Name = "label_newFrame";
            this.label_newFrame.Click += new System.EventHandler(this.label_newFrame_Click);
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // pnlMain
            // 
            resources.ApplyResources(this.pnlMain, "pnlMain");
            this.pnlMain.Controls.Add(this.listBox_frames, 0, 1);
            this.pnlMain.Controls.Add(this.label1, 0, 2);
            this.pnlMain.Controls.Add(this.label2, 0, 3);
            this.pnlMain.Controls.Add(this.label3, 0, 4);
            this.pnlMain.Controls.Add(this.numericUpDown_scale, 1, 3);
            this.pnlMain.Controls.Add(this.label_newFrame, 3, 2);
            this.pnlMain.Controls.Add(this.label4, 2, 4);
            this.pnlMain.Controls.Add(this.comboBox_degree, 1, 4);
            this.pnlMain.Controls.Add(this.flowLayoutPanel1, 1, 0);
            this.pnlMain.Controls.Add(this.button_OK, 3, 4);
            this.pnlMain.Controls.Add(this.btnCancel, 3, 3);

            this.pnlMain.Name = "pnlMain";
            this.pnlMain.VisibleChanged += new System.EventHandler(this.pnlMain_VisibleChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // numericUpDown_scale
            // 
            resources.ApplyResources(this.numericUpDown_scale, "numericUpDown_scale");
            this.numericUpDown_scale.Maximum = new decimal(new int[]{
            10000,
            0,
            0,
            0});
            this.numericUpDown_scale.Name = "numericUpDown_scale";
            this.numericUpDown_scale.Value = new decimal(new int[]{
            100,
            0,
            0,
            0});
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // comboBox_degree
            // 
            resources.ApplyResources(this.comboBox_degree, "comboBox_degree");
            this.comboBox_degree.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_degree.FormattingEnabled = true;
            this.comboBox_degree.Name = "comboBox_degree";
            // 
            // flowLayoutPanel1
            // 
            this.pnlMain.SetColumnSpan(this.flowLayoutPanel1, 3);
            this.flowLayoutPanel1.Controls.Add(this.chkCustom);
            this.flowLayoutPanel1.Controls.Add(this.chkStandard);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // chkCustom
            // 
            resources.ApplyResources(this.chkCustom, "chkCustom");
            this.chkCustom.Checked = true;
            this.chkCustom.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCustom.Name = "chkCustom";
            this.chkCustom.UseVisualStyleBackColor = true;
            // 
            // chkStandard
            // 
            resources.ApplyResources(this.chkStandard, "chkStandard");
            this.chkStandard.Checked = true;
            this.chkStandard.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkStandard.Name = "chkStandard";
            this.chkStandard.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SelectFrameForm
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "SelectFrameForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectFrameForm_FormClosing);
            this.Load += new System.EventHandler(this.SelectFrameForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectFrameForm_KeyDown);
            this.cmsFrameList.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_scale)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
