using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using com.bramero.logging;

namespace com.bramero.playControls
{
    /// <summary>
    /// The image player of FormControls: a TransparentImageControl that takes its file from the
    /// arguments ImageSlide builds (path, scale, animated-GIF flag, zoom type, zoom percent,
    /// zoom x, zoom y, duration). "exactfit" draws it over the whole zone; "proportional" fits it
    /// with its aspect kept and "no_scale" keeps its own size, both centred in the zone. A zoom
    /// type other than "off" grows the image steadily over the duration to (1 + zoom percent)
    /// times its size, keeping the zoom point (in the shown image's pixels, -1 for its centre)
    /// where it is.
    /// </summary>
    public class ImageControl : TransparentImageControl
    {
        private Player player;
        private Timer zoomTimer;
        private Rectangle zoomStart;
        private PointF zoomPoint;
        private float zoomPercent;
        private int zoomDuration;
        private DateTime zoomStartedAt;

        public ImageControl(Player player)
        {
            this.player = player;
        }

        public bool startToPlay(ArrayList args)
        {
            try
            {
                string scale = (string)args[1];
                if (scale != "exactfit" && Parent != null)
                {
                    Size size;
                    using (Image image = Image.FromFile((string)args[0]))
                    {
                        size = image.Size;
                    }
                    Size area = Parent.ClientSize;
                    if (scale == "proportional")
                    {
                        float ratio = Math.Min((float)area.Width / size.Width, (float)area.Height / size.Height);
                        size = new Size((int)(size.Width * ratio), (int)(size.Height * ratio));
                    }
                    Dock = DockStyle.None;
                    Bounds = new Rectangle((area.Width - size.Width) / 2, (area.Height - size.Height) / 2, size.Width, size.Height);
                }
                string zoomType = (string)args[3];
                if (!string.IsNullOrEmpty(zoomType) && zoomType != "off" && Parent != null)
                {
                    zoomPercent = float.Parse((string)args[4]);
                    zoomDuration = Convert.ToInt32(args[7]);
                    if (Dock == DockStyle.Fill)
                    {
                        Dock = DockStyle.None;
                        Bounds = Parent.ClientRectangle;
                    }
                    zoomStart = Bounds;
                    float x = float.Parse((string)args[5]);
                    float y = float.Parse((string)args[6]);
                    zoomPoint = new PointF(x < 0 ? zoomStart.Width / 2f : x, y < 0 ? zoomStart.Height / 2f : y);
                }
                // Setting the path plays the image.
                ImagePath = (string)args[0];
                bool played = !BadFile;
                if (played && zoomPercent > 0 && zoomDuration > 0)
                {
                    zoomStartedAt = DateTime.Now;
                    zoomTimer = new Timer();
                    zoomTimer.Interval = 40;
                    zoomTimer.Tick += new EventHandler(zoomTimer_Tick);
                    zoomTimer.Start();
                }
                return played;
            }
            catch (Exception e)
            {
                Logger.severe("[ImageControl]startToPlay:" + e.Message);
                return false;
            }
        }

        private void zoomTimer_Tick(object sender, EventArgs e)
        {
            float done = Math.Min(1f, (float)(DateTime.Now - zoomStartedAt).TotalMilliseconds / zoomDuration);
            float factor = 1 + zoomPercent * done;
            Bounds = new Rectangle((int)(zoomStart.X - zoomPoint.X * (factor - 1)), (int)(zoomStart.Y - zoomPoint.Y * (factor - 1)),
                (int)(zoomStart.Width * factor), (int)(zoomStart.Height * factor));
            Invalidate();
            if (done >= 1)
                zoomTimer.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && zoomTimer != null)
            {
                zoomTimer.Dispose();
                zoomTimer = null;
            }
            base.Dispose(disposing);
        }
    }
}
