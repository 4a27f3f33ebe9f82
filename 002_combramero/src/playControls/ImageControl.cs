using System;
using System.Collections;
using com.bramero.logging;

namespace com.bramero.playControls
{
    /// <summary>
    /// The image player of FormControls: a TransparentImageControl that takes its file from the
    /// arguments ImageSlide builds (path, scale, animated-GIF flag, zoom type, zoom percent,
    /// zoom x, zoom y, duration) and draws it over the whole zone.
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
