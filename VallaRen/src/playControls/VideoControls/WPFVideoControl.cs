using System;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace com.bramero.playControls.VideoControls
{
    /// <summary>
    /// The WPF video player of VideoControl (video_mode "wpf", the default): a Windows Forms
    /// host of WPFMediaElement. It needs WPF, which Mono lacks, so its field is typed as a plain
    /// Control: Mono then loads the WPF types only when this player is used.
    /// </summary>
    public class WPFVideoControl : UserControl
    {
        private Control host;

        public WPFVideoControl()
        {
            ElementHost elementHost = new ElementHost();
            elementHost.Child = new WPFMediaElement();
            elementHost.Dock = DockStyle.Fill;
            host = elementHost;
            Controls.Add(host);
        }

        private WPFMediaElement media
        {
            get { return (WPFMediaElement)((ElementHost)host).Child; }
        }

        public bool loadVideo(ArrayList args)
        {
            return media.loadVideo(args);
        }

        public bool playVideo(ArrayList args)
        {
            return media.playVideo(args);
        }

        /// <summary>
        /// Pauses and returns the position, in seconds (getVideoPosition pauses).
        /// </summary>
        public double pauseVideoPosition()
        {
            return media.getVideoPosition();
        }

        public void continueToPlayVideo()
        {
            media.continueToPlayVideo();
        }

        public void stopVideo()
        {
            media.stopVideo();
        }
    }
}
