/*
 * Wraps a WPF MediaElement driven by argument lists. loadVideo sets source, stretch and volume,
 * then calls Play followed by Pause. playVideo applies the same settings and starts playback, but
 * skips that setup when preloading is on and a source is already set. stopVideo releases the
 * source, and looping is done by rewinding in the MediaEnded handler when the stored flag is set.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using com.bramero.logging;
namespace com.bramero.playControls.VideoControls
{
    /// <summary>
    /// Interaction logic for WPFMediaElement.xaml
    /// </summary>
    public partial class WPFMediaElement : System.Windows.Controls.UserControl
    {
        public MediaElement videoPlayer
        {
            get { 
                return mediaElement1;
            }
            set {
                mediaElement1 = value;
            }
        }
        /// <summary>
        /// Set from args[2] by loadVideo, or by playVideo when it does the full setup, and read by
        /// mediaElement1_MediaEnded to decide whether to rewind.
        /// </summary>
        private Boolean videoLoop = false;
        public WPFMediaElement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects at least six entries, read through ToString: source URI, fit mode, loop flag,
        /// sound flag, volume and priority. With fewer entries it returns false, and a parse or URI
        /// failure is logged and also returns false.
        /// </summary>
        public Boolean loadVideo(ArrayList args)
        {
            try
            {
                if (args.Count >= 6)
                {
                    mediaElement1.Source = new Uri(args[0].ToString());
                    String videoFit = args[1].ToString();
                    Boolean isLoop = Boolean.Parse(args[2].ToString());
                    Boolean isSound = Boolean.Parse(args[3].ToString());
                    int soundVol = int.Parse(args[4].ToString());
                    int priority = int.Parse(args[5].ToString());
                    this.videoLoop = isLoop;

                    // exactfit stretches to fill and ignores aspect ratio, proportional keeps the
                    // aspect ratio inside the area, and any other string shows the video at its
                    // natural size.
                    if (videoFit == "exactfit")
                    {
                        mediaElement1.Stretch = System.Windows.Media.Stretch.Fill;
                    }
                    else if (videoFit == "proportional")
                    {
                        mediaElement1.Stretch = System.Windows.Media.Stretch.Uniform;
                    }
                    else
                    {
                        mediaElement1.Stretch = System.Windows.Media.Stretch.None;
                    }

                    if (isSound)
                    {
                        // The volume is on a 0 to 10 scale divided down to MediaElement's 0 to 1
                        // scale, so 7 becomes 0.7.
                        mediaElement1.Volume = (double)soundVol / 10;
                    }
                    else
                    {
                        mediaElement1.Volume = 0;
                    }
                    // Play then Pause opens the media and leaves it paused, so that a later
                    // playVideo with preloading on only has to call Play.
                    mediaElement1.Play();
                    mediaElement1.Pause();
                    return true;
                }
                else
                {
                    return false;
                }
            }catch(Exception ex){
                Logger.info("[WMPMediaElement]loadVideo: " + ex.Message);
            }
            return false;
        }
        public Boolean playVideo(ArrayList args)
        {
            try
            { 
                if (args.Count >= 6)
                {                      
                    String videoFit = args[1].ToString();
                    Boolean isLoop = Boolean.Parse(args[2].ToString());
                    Boolean isSound = Boolean.Parse(args[3].ToString());
                    int soundVol = int.Parse(args[4].ToString());
                    int priority = int.Parse(args[5].ToString());
                    // When preloading is on and a source is already set, the settings made by
                    // loadVideo are kept. Otherwise stretch and volume are applied here and the
                    // source is assigned last.
                    if (!(Player.VideoPreload
                        && mediaElement1.Source != null))
                    {
                        this.videoLoop = isLoop;
                        if (videoFit == "exactfit")
                        {
                            mediaElement1.Stretch = System.Windows.Media.Stretch.Fill;
                        }
                        else if (videoFit == "proportional")
                        {
                            mediaElement1.Stretch = System.Windows.Media.Stretch.Uniform;
                        }
                        else
                        {
                            mediaElement1.Stretch = System.Windows.Media.Stretch.None;
                        }
                        if (isSound)
                        {
                            mediaElement1.Volume = (double)soundVol / 10;
                        }
                        else
                        {
                            mediaElement1.Volume = 0;
                        }
                        mediaElement1.Source = new Uri(args[0].ToString());
                    }
                    mediaElement1.Play();
                    return true;
                }
            }catch(Exception ex){
                Logger.info("[WMPMediaElement]playVideo: " + ex.Message);
            }
            return false;
        }

        public void stopVideo()
        {
                try
                {
                    mediaElement1.Stop();
                    mediaElement1.Close();
                    // Clearing Source means the next playVideo fails the preload check and takes
                    // the full setup path.
                    mediaElement1.Source = null;
                }
                catch (Exception ex)
                {
                    Logger.info("[WMPMediaElement]stopVideo: " + ex.Message);
                }
        }

        /// <summary>
        /// This pauses playback as a side effect, so callers resume with continueToPlayVideo.
        /// </summary>
        public double getVideoPosition()
        {
            mediaElement1.Pause();
            double video_pos = mediaElement1.Position.TotalSeconds;
            return video_pos;
        }

        public void continueToPlayVideo()
        {
            mediaElement1.Play();
        }

        public double getVideoDuration()
        {
            // Falls back to 0 when NaturalDuration has no TimeSpan yet, such as before the media
            // has opened, since reading it then throws.
            double length = 0;
            try
            {
                length = mediaElement1.NaturalDuration.TimeSpan.TotalSeconds;
            }
            catch (Exception e)
            {
                Logger.severe("[WPFControls]getVideoDuration..." + e.Message);
                length = 0;
            }
            return length;
          
        }

        private void mediaElement1_MediaEnded(object sender, RoutedEventArgs e)
        {
            // When the loop flag is off, the position is left at the end.
            if (this.videoLoop)
            {
                mediaElement1.Position = System.TimeSpan.Zero;
            }
        }
    }
}
