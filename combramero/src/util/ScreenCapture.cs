using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace com.bramero.util
{
	/// <summary>
	/// Saves what the screen, or one window of this program, shows to an image file.
	/// </summary>
	public class ScreenCapture
	{
		/// <summary>
		/// A handle that is not a control of this program falls back to the whole primary screen.
		/// Otherwise only the client area, in screen coordinates, is saved.
		/// </summary>
		public void CaptureWindowToFile(IntPtr handle, string filename, ImageFormat format)
		{
			Control control = Control.FromHandle(handle);
			Rectangle bounds = control == null ? Screen.PrimaryScreen.Bounds : control.RectangleToScreen(control.ClientRectangle);
			CaptureToFile(bounds, filename, format);
		}

		public void CaptureScreenToFile(string filename, ImageFormat format)
		{
			CaptureToFile(Screen.PrimaryScreen.Bounds, filename, format);
		}

		private static void CaptureToFile(Rectangle bounds, string filename, ImageFormat format)
		{
			using (Bitmap image = new Bitmap(bounds.Width, bounds.Height))
			{
				using (Graphics g = Graphics.FromImage(image))
				{
					// Pixels are read from the screen itself, so anything lying over the window is
					// captured too.
					g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
				}
				image.Save(filename, format);
			}
		}
	}
}
