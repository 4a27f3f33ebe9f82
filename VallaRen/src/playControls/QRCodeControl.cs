/*
 * Shows a QR code for the text given at construction: on each visibility change, the library
 * control receives the text and is drawn into a bitmap, which the docked picture box displays.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Controls;
using System.Windows;

namespace com.bramero.playControls
{
    public partial class QRCodeControl : UserControl
    {
        string _text = "";

        public QRCodeControl(String text, int width, int height, int x, int y)
        {
            _text = text;
            InitializeComponent();
            this.Width = width;
            this.Height = height;
            this.Left = System.Convert.ToInt32(x);
            this.Top = System.Convert.ToInt32(y);
        }

        private void QRCodeControl_VisibleChanged(object sender, EventArgs e)
        {
            qrCodeControl1.Text = _text;
            // The bitmap is sized from the library control (232 by 232 in the designer), not from
            // this control, so StretchImage scales it to fill.
            Bitmap bitmap = new Bitmap(qrCodeControl1.Width, qrCodeControl1.Height);
            qrCodeControl1.DrawToBitmap(bitmap, qrCodeControl1.ClientRectangle);
            QrImg.Image = bitmap;
        }
    }
}
