/*
 * Hosts a Windows Media Player ActiveX control inside a user control and drives it from loosely
 * typed argument lists. The constructor builds the player hidden, with its built-in UI, autostart
 * and context menu turned off. If that setup throws, the field stays null, and each public method
 * then returns false or 0, or does nothing. A caller may assign the file early with loadVideo.
 * playVideo then applies loop, sound, volume, balance and sizing, assigns the file unless
 * Player.VideoPreload is set, starts playback and shows the player. Pause, continue and stop act
 * on that same player, and stop hides it again.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using com.bramero.logging;

namespace com.bramero.playControls.VideoControls
{
    public partial class WMPControl : UserControl
    {
        
        public WMPControl()
        {
            InitializeComponent();
            // The player is created here, in code, after the designer layout, so that a setup
            // failure can be caught instead of breaking the constructor.
            initWMP();
        }

        private void initWMP()
        {
            try
            {
                this.axWindowsMediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
                ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer)).BeginInit();
                this.SuspendLayout();
                // 
                // axWindowsMediaPlayer
                // 
                this.axWindowsMediaPlayer.Enabled = true;
                this.axWindowsMediaPlayer.Location = new System.Drawing.Point(0, 0);
                this.axWindowsMediaPlayer.Name = "axWindowsMediaPlayer";
                this.axWindowsMediaPlayer.Size = new System.Drawing.Size(402, 301);
                this.axWindowsMediaPlayer.Visible = false;
                this.Controls.Add(this.axWindowsMediaPlayer);
                ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer)).EndInit();
                this.ResumeLayout(false);
                this.axWindowsMediaPlayer.uiMode = "none";
                this.axWindowsMediaPlayer.settings.autoStart = false;
                this.axWindowsMediaPlayer.enableContextMenu = false;
            }
            catch
            {
                // Any setup failure leaves the field null. Every public method checks for null
                // before touching the player.
                axWindowsMediaPlayer = null;
            }
        }

        public bool loadVideo(ArrayList args)
        {
            try
            {
                // args[0] is the file path. A path that does not exist returns false without
                // logging, while an empty list throws and is logged below.
                string fileName = args[0].ToString();
                if (axWindowsMediaPlayer != null && File.Exists(fileName))
                {
                    axWindowsMediaPlayer.URL = fileName;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.info("[WMPControl]playWindowsMediaPlayer: " + ex.Message);
            }
            return false;
        }

        public bool playVideo(ArrayList args)
        {
            try
            {
                // Eight entries are expected: path, stretch mode, loop flag, sound flag, volume,
                // balance, video width and video height. Any value that fails to parse throws, is
                // logged, and the method returns false.
                if (args.Count < 8)
                {
                    return false;
                }
                string stretch = args[1].ToString();
                bool isLoop = bool.Parse(args[2].ToString());
                bool isSound = bool.Parse(args[3].ToString());
                int volume = int.Parse(args[4].ToString());
                int balance = int.Parse(args[5].ToString());
                int video_width = int.Parse(args[6].ToString());
                int video_height = int.Parse(args[7].ToString());

                string fileName = args[0].ToString();
                if (axWindowsMediaPlayer != null && File.Exists(fileName))
                {
                    if (isLoop)
                    {
                        axWindowsMediaPlayer.settings.setMode("Loop", true);
                    }
                    else
                    {
                        axWindowsMediaPlayer.settings.setMode("Loop", false);
                    }
                    // The incoming volume is multiplied by ten, so 5 becomes 50.
                    axWindowsMediaPlayer.settings.volume = volume * 10;
                    axWindowsMediaPlayer.settings.mute = !isSound;
                    axWindowsMediaPlayer.settings.balance = balance;
                    this.axWindowsMediaPlayer.Location = new System.Drawing.Point(0, 0);
                    // The player fills the whole control by default. Only "exactfit" with a
                    // positive video size replaces this size and location below.
                    this.axWindowsMediaPlayer.Size = new System.Drawing.Size(this.Width, this.Height);

                    if (stretch != "false")
                    {
                        axWindowsMediaPlayer.stretchToFit = true;
                        // The larger scale is rounded down and increased by one, so the player is
                        // larger than the control on one axis. It is then centred, with negative
                        // offsets pushing the overflow outside the control. For example, with a
                        // 800x600 control and 320x240 video, both scales are 2.5, so the else
                        // branch gives 960x600 at (-80, 0).
                        if (stretch == "exactfit" && video_width > 0 && video_height > 0)
                        {
                            //need resize or not
                            double scaleW = this.Width / (double)video_width;
                            double scaleH = this.Height / (double)video_height;
                            if (scaleW > scaleH)
                            {
                                axWindowsMediaPlayer.Height = video_height * ((int)scaleW + 1);
                                axWindowsMediaPlayer.Width = this.Width;
                            }
                            else
                            {
                                axWindowsMediaPlayer.Height = this.Height;
                                axWindowsMediaPlayer.Width = video_width * ((int)scaleH + 1);
                            }
                            int tolWidth = this.Width / 2;
                            tolWidth = tolWidth - this.axWindowsMediaPlayer.Width / 2;
                            int tolHeight = this.Height / 2;
                            tolHeight = tolHeight - this.axWindowsMediaPlayer.Height / 2;
                            this.axWindowsMediaPlayer.Location = new System.Drawing.Point(tolWidth, tolHeight);
                        }
                    }
                    else
                    {
                        axWindowsMediaPlayer.stretchToFit = false;
                    }
                    // With preloading on, the URL set earlier (for example by loadVideo) is played
                    // without being reassigned.
                    if(!Player.VideoPreload)
                    {
                       axWindowsMediaPlayer.URL = fileName; 
                    }
                     
                    axWindowsMediaPlayer.Ctlcontrols.play();

                    axWindowsMediaPlayer.Visible = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.info("[WMPControl]playWindowsMediaPlayer: " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Returns the position after pausing, or 0 when there is no player or it is not playing,
        /// so 0 alone cannot tell the two cases apart.
        /// </summary>
        public double pauseWindowsMediaPlayer()
        {
            if (axWindowsMediaPlayer != null && axWindowsMediaPlayer.playState == WMPLib.WMPPlayState.wmppsPlaying)
            {
                axWindowsMediaPlayer.Ctlcontrols.pause();
                return axWindowsMediaPlayer.Ctlcontrols.currentPosition;
            }
            return 0;
        }

        public void continueWindowsMediaPlayer()
        {
            // Resumes only from a paused state, so calling it while stopped or already playing
            // does nothing.
            if (axWindowsMediaPlayer != null && axWindowsMediaPlayer.playState == WMPLib.WMPPlayState.wmppsPaused)
            {
                axWindowsMediaPlayer.Ctlcontrols.play();
            }
        }
        public void stopVideo()
        {
            try
            {
                if (axWindowsMediaPlayer != null)
                {
                    axWindowsMediaPlayer.Ctlcontrols.stop();
                    // close unloads the current media after stopping, and hiding restores the
                    // hidden state that initWMP set up.
                    axWindowsMediaPlayer.close();
                    axWindowsMediaPlayer.Visible = false;
                }
            }
             catch (Exception ex)
            {
                Logger.info("[WMPControl]stopVideo: " + ex.Message);
            }
        }
    }
}
