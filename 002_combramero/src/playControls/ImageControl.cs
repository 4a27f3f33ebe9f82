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
    /// with its aspect kept and "no_scale" keeps its own size, both centred in the zone.
    /// </summary>
    public class ImageControl : TransparentImageControl
    {
        private Player player;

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
                ImagePath = (string)args[0];
                return playImage();
            }
            catch (Exception e)
            {
                Logger.severe("[ImageControl]startToPlay:" + e.Message);
                return false;
            }
        }
    }
}
