// Stand-in for the Windows Media Player ActiveX control (AxWMPLib.AxWindowsMediaPlayer), a
// renderer that these machines lack. It shows no picture: it reads the clip's duration from the
// file with TagLibSharp, and once played its state turns to wmppsMediaEnded after that duration
// (or starts over when the "Loop" mode is set).
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        private readonly Settings playerSettings = new Settings();
        private readonly Controls controls;

        public AxWindowsMediaPlayer()
        {
            controls = new Controls(this);
        }

        public void BeginInit() { }
        public void EndInit() { }

        public string uiMode { get; set; }
        public bool enableContextMenu { get; set; }
        public bool stretchToFit { get; set; }
        public Settings settings { get { return playerSettings; } }
        public Controls Ctlcontrols { get { return controls; } }

        internal double duration;
        private string url;
        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                controls.Reset();
                try
                {
                    using (TagLib.File file = TagLib.File.Create(value))
                    {
                        duration = file.Properties.Duration.TotalSeconds;
                    }
                }
                catch
                {
                    duration = 0;
                }
                if (playerSettings.autoStart) controls.play();
            }
        }

        public WMPPlayState playState { get { return controls.State; } }

        public void close()
        {
            controls.stop();
            url = null;
        }

        public class Settings
        {
            private bool loop;
            public bool autoStart { get; set; }
            public int volume { get; set; }
            public int balance { get; set; }
            public bool mute { get; set; }
            public void setMode(string mode, bool value)
            {
                if (mode == "Loop") loop = value;
            }
            public bool getMode(string mode)
            {
                return mode == "Loop" && loop;
            }
        }

        public class Controls
        {
            private readonly AxWindowsMediaPlayer owner;
            private DateTime startedAt;
            private double position;
            private WMPPlayState state = WMPPlayState.wmppsUndefined;

            internal Controls(AxWindowsMediaPlayer owner)
            {
                this.owner = owner;
            }

            internal void Reset()
            {
                position = 0;
                state = owner.url == null ? WMPPlayState.wmppsUndefined : WMPPlayState.wmppsReady;
            }

            internal WMPPlayState State
            {
                get
                {
                    if (state == WMPPlayState.wmppsPlaying && currentPosition >= owner.duration)
                    {
                        if (owner.settings.getMode("Loop"))
                        {
                            position = 0;
                            startedAt = DateTime.Now;
                        }
                        else
                        {
                            position = owner.duration;
                            state = WMPPlayState.wmppsMediaEnded;
                        }
                    }
                    return state;
                }
            }

            public double currentPosition
            {
                get
                {
                    if (state != WMPPlayState.wmppsPlaying) return position;
                    return position + (DateTime.Now - startedAt).TotalSeconds;
                }
                set
                {
                    position = value;
                    startedAt = DateTime.Now;
                }
            }

            public void play()
            {
                if (owner.url == null) return;
                if (State == WMPPlayState.wmppsMediaEnded) position = 0;
                startedAt = DateTime.Now;
                state = WMPPlayState.wmppsPlaying;
            }

            public void pause()
            {
                if (State != WMPPlayState.wmppsPlaying) return;
                position = currentPosition;
                state = WMPPlayState.wmppsPaused;
            }

            public void stop()
            {
                position = 0;
                state = WMPPlayState.wmppsStopped;
            }
        }
    }
}
