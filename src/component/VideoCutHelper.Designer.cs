using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALVATO.component
{
    partial class VideoCutHelper
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// 释放所有正在使用的资源。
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
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VideoCutHelper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "VideoCutHelper";
            this.Text = "VideoCutHelper";
            this.Load += new System.EventHandler(this.VideoCutHelper_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VideoCutHelper_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.VideoCutHelper_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.VideoCutHelper_MouseUp);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
