// Stand-in for the QrCode.Net WinForms control (Gma.QrCodeNet.Encoding.Windows.Controls
// .QrCodeControl): a control that shows its Text as a QR code. The served QRCoder package
// encodes and draws the code.
using System.Drawing;
using System.Windows.Forms;
using QRCoder;

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    // The renderers' namespace, which 002 Interactivity.cs names in a using line only.
    internal static class RenderNamespace
    {
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Controls
{
    public class QrCodeControl : Control
    {
        public QrCodeControl()
        {
            BackColor = Color.White;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (string.IsNullOrEmpty(Text)) return;
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(Text, QRCodeGenerator.ECCLevel.M))
            using (QRCode code = new QRCode(data))
            using (Bitmap bitmap = code.GetGraphic(10, ForeColor, BackColor, true))
            {
                int side = System.Math.Min(ClientSize.Width, ClientSize.Height);
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                e.Graphics.DrawImage(bitmap, new Rectangle(0, 0, side, side));
            }
        }
    }
}
