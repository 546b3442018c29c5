using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALVATO.component
{
    partial class VideoCut
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoCut));
            this.panel1 = new System.Windows.Forms.Panel();
            this.saveBtn = new System.Windows.Forms.Button();
            this.playBtn = new System.Windows.Forms.Button();
            this.addBtn = new System.Windows.Forms.Button();
            this.autoCut = new System.Windows.Forms.Button();
            this.rowTextBox = new System.Windows.Forms.TextBox();
            this.columnLabel = new System.Windows.Forms.Label();
            this.columnTextBox = new System.Windows.Forms.TextBox();
            this.sizeModel = new System.Windows.Forms.ComboBox();
            this.rowLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.onlyTranscode = new System.Windows.Forms.Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Location = new System.Drawing.Point(0, 56);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(665, 446);
            this.panel1.TabIndex = 9;
            // 
            // saveBtn
            // 
            this.saveBtn.Enabled = false;
            this.saveBtn.Location = new System.Drawing.Point(166, 13);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new System.Drawing.Size(65, 23);
            this.saveBtn.TabIndex = 7;
            this.saveBtn.Text = "save";
            this.saveBtn.UseVisualStyleBackColor = true;
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // playBtn
            // 
            this.playBtn.Enabled = false;
            this.playBtn.Location = new System.Drawing.Point(75, 13);
            this.playBtn.Name = "playBtn";
            this.playBtn.Size = new System.Drawing.Size(88, 23);
            this.playBtn.TabIndex = 6;
            this.playBtn.Text = "play/pause";
            this.playBtn.UseVisualStyleBackColor = true;
            this.playBtn.Click += new System.EventHandler(this.playBtn_Click);
            // 
            // addBtn
            // 
            this.addBtn.Location = new System.Drawing.Point(5, 13);
            this.addBtn.Name = "addBtn";
            this.addBtn.Size = new System.Drawing.Size(66, 23);
            this.addBtn.TabIndex = 5;
            this.addBtn.Text = "open";
            this.addBtn.UseVisualStyleBackColor = true;
            this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
            // 
            // autoCut
            // 
            this.autoCut.Enabled = false;
            this.autoCut.Location = new System.Drawing.Point(3, 3);
            this.autoCut.Name = "autoCut";
            this.autoCut.Size = new System.Drawing.Size(75, 23);
            this.autoCut.TabIndex = 10;
            this.autoCut.Text = "auto cut";
            this.autoCut.UseVisualStyleBackColor = true;
            this.autoCut.Click += new System.EventHandler(this.autoCut_Click);
            // 
            // rowTextBox
            // 
            this.rowTextBox.Location = new System.Drawing.Point(125, 4);
            this.rowTextBox.Margin = new System.Windows.Forms.Padding(5, 4, 5, 3);
            this.rowTextBox.Name = "rowTextBox";
            this.rowTextBox.Size = new System.Drawing.Size(32, 21);
            this.rowTextBox.TabIndex = 11;
            this.rowTextBox.Text = "1";
            this.rowTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // columnLabel
            // 
            this.columnLabel.AutoSize = true;
            this.columnLabel.Location = new System.Drawing.Point(167, 5);
            this.columnLabel.Margin = new System.Windows.Forms.Padding(5, 5, 5, 0);
            this.columnLabel.Name = "columnLabel";
            this.columnLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 5);
            this.columnLabel.Size = new System.Drawing.Size(47, 21);
            this.columnLabel.TabIndex = 12;
            this.columnLabel.Text = "Column:";
            // 
            // columnTextBox
            // 
            this.columnTextBox.Location = new System.Drawing.Point(224, 4);
            this.columnTextBox.Margin = new System.Windows.Forms.Padding(5, 4, 5, 3);
            this.columnTextBox.Name = "columnTextBox";
            this.columnTextBox.Size = new System.Drawing.Size(32, 21);
            this.columnTextBox.TabIndex = 13;
            this.columnTextBox.Text = "1";
            this.columnTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // sizeModel
            // 
            this.sizeModel.DisplayMember = "1";
            this.sizeModel.FormattingEnabled = true;
            this.sizeModel.Items.AddRange(new object[] {
            "512",
            "720",
            "768",
            "1024"});
            this.sizeModel.Location = new System.Drawing.Point(266, 4);
            this.sizeModel.Margin = new System.Windows.Forms.Padding(5, 4, 5, 3);
            this.sizeModel.Name = "sizeModel";
            this.sizeModel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.sizeModel.Size = new System.Drawing.Size(68, 20);
            this.sizeModel.TabIndex = 14;
            this.sizeModel.Text = "720";
            // 
            // rowLabel
            // 
            this.rowLabel.AutoSize = true;
            this.rowLabel.Location = new System.Drawing.Point(86, 5);
            this.rowLabel.Margin = new System.Windows.Forms.Padding(5, 5, 5, 0);
            this.rowLabel.Name = "rowLabel";
            this.rowLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 5);
            this.rowLabel.Size = new System.Drawing.Size(29, 21);
            this.rowLabel.TabIndex = 15;
            this.rowLabel.Text = "Row:";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(0, 46);
            this.progressBar.Margin = new System.Windows.Forms.Padding(0);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(665, 11);
            this.progressBar.TabIndex = 16;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanel1.Controls.Add(this.autoCut);
            this.flowLayoutPanel1.Controls.Add(this.rowLabel);
            this.flowLayoutPanel1.Controls.Add(this.rowTextBox);
            this.flowLayoutPanel1.Controls.Add(this.columnLabel);
            this.flowLayoutPanel1.Controls.Add(this.columnTextBox);
            this.flowLayoutPanel1.Controls.Add(this.sizeModel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(324, 10);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(339, 29);
            this.flowLayoutPanel1.TabIndex = 17;
            // 
            // onlyTranscode
            // 
            this.onlyTranscode.Enabled = false;
            this.onlyTranscode.Location = new System.Drawing.Point(235, 13);
            this.onlyTranscode.Name = "onlyTranscode";
            this.onlyTranscode.Size = new System.Drawing.Size(75, 23);
            this.onlyTranscode.TabIndex = 18;
            this.onlyTranscode.Text = "Compress";
            this.onlyTranscode.UseVisualStyleBackColor = true;
            this.onlyTranscode.Click += new System.EventHandler(this.onlyTranscode_Click);
            // 
            // VideoCut
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(714, 546);
            this.Controls.Add(this.onlyTranscode);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.saveBtn);
            this.Controls.Add(this.playBtn);
            this.Controls.Add(this.addBtn);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "VideoCut";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "视频剪切(VideoCut)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.VideoCut_FormClosed);
            this.Load += new System.EventHandler(this.videoCut_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button saveBtn;
        private System.Windows.Forms.Button playBtn;
        private System.Windows.Forms.Button addBtn;
        private System.Windows.Forms.Button autoCut;
        private System.Windows.Forms.TextBox rowTextBox;
        private System.Windows.Forms.Label columnLabel;
        private System.Windows.Forms.TextBox columnTextBox;
        private System.Windows.Forms.ComboBox sizeModel;
        private System.Windows.Forms.Label rowLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button onlyTranscode;
    }
}
