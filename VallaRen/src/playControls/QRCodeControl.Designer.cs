using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Controls;
namespace com.bramero.playControls
{
    partial class QRCodeControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.qrCodeControl1 = new Gma.QrCodeNet.Encoding.Windows.Controls.QrCodeControl();
            this.QrImg = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.QrImg)).BeginInit();
            this.SuspendLayout();
            // 
            // qrCodeControl1
            // 
            this.qrCodeControl1.AutoSize = true;
            this.qrCodeControl1.Location = new System.Drawing.Point(0, 0);
            this.qrCodeControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.qrCodeControl1.Name = "qrCodeControl1";
            this.qrCodeControl1.Size = new System.Drawing.Size(232, 232);
            this.qrCodeControl1.TabIndex = 0;
            this.qrCodeControl1.Text = "qrCodeControl1";
            // 
            // QrImg
            // 
            this.QrImg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QrImg.Location = new System.Drawing.Point(0, 0);
            this.QrImg.Name = "QrImg";
            this.QrImg.Size = new System.Drawing.Size(301, 299);
            this.QrImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.QrImg.TabIndex = 1;
            this.QrImg.TabStop = false;
            // 
            // QRCodeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.QrImg);
            this.Controls.Add(this.qrCodeControl1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "QRCodeControl";
            this.Size = new System.Drawing.Size(301, 299);
            this.VisibleChanged += new System.EventHandler(this.QRCodeControl_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.QrImg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private QrCodeControl qrCodeControl1;
        private PictureBox QrImg;
    }
}
