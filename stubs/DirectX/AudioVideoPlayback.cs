// Stand-in for Managed DirectX's Microsoft.DirectX.AudioVideoPlayback (a video renderer that
// these machines lack). It shows no picture: it reads a clip's Duration and DefaultSize from
// the file with TagLibSharp, and once played it raises Ending when that duration has passed.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.DirectX
{
}

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public class Audio : IDisposable
    {
        public int Volume { get; set; }
        public int Balance { get; set; }
        public event EventHandler Ending;

        internal void OnEnding(object sender)
        {
            EventHandler handler = Ending;
            if (handler != null) handler(sender, EventArgs.Empty);
        }

        public void Dispose() { }
    }

    public class Video : IDisposable
    {
        private readonly Audio audio = new Audio();
        private System.Threading.Timer timer;
        private DateTime startedAt;
        private double position;

        public Video(string fileName, bool autoRun)
        {
            using (TagLib.File file = TagLib.File.Create(fileName))
            {
                Duration = file.Properties.Duration.TotalSeconds;
                DefaultSize = new Size(file.Properties.VideoWidth, file.Properties.VideoHeight);
            }
            Size = DefaultSize;
            if (autoRun) Play();
        }

        public static Video FromFile(string fileName, bool autoRun)
        {
            return new Video(fileName, autoRun);
        }

        public event EventHandler Ending;
        public Audio Audio { get { return audio; } }
        public Control Owner { get; set; }
        public Size DefaultSize { get; private set; }
        public Size Size { get; set; }
        public double Duration { get; private set; }
        public bool Playing { get; private set; }
        public bool Paused { get; private set; }

        public double CurrentPosition
        {
            get { return Playing ? position + (DateTime.Now - startedAt).TotalSeconds : position; }
            set { position = value; if (Playing) Play(); }
        }

        public void Play()
        {
            StopTimer();
            startedAt = DateTime.Now;
            Playing = true;
            Paused = false;
            timer = new System.Threading.Timer(End, null, (long)(Math.Max(0, Duration - position) * 1000), Timeout.Infinite);
        }

        public void Pause()
        {
            position = CurrentPosition;
            StopTimer();
            Playing = false;
            Paused = true;
        }

        public void Stop()
        {
            StopTimer();
            position = 0;
            Playing = false;
            Paused = false;
        }

        private void End(object state)
        {
            Stop();
            position = Duration;
            Control owner = Owner;
            if (owner != null && owner.IsHandleCreated)
                owner.BeginInvoke(new MethodInvoker(RaiseEnding));
            else
                RaiseEnding();
        }

        private void RaiseEnding()
        {
            EventHandler handler = Ending;
            if (handler != null) handler(this, EventArgs.Empty);
            audio.OnEnding(this);
        }

        private void StopTimer()
        {
            if (timer != null) timer.Dispose();
            timer = null;
        }

        public void Dispose()
        {
            StopTimer();
        }
    }
}
