using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace com.bramero.playControls
{
	/// <summary>
	/// Interaction logic for WPFControls.xaml
	/// A User Control that manages video playback.
	/// </summary>
	public partial class WPFControls : UserControl {
		//initialize the various private variables we'll be using throughout the control.
		private bool videoLoop = false;

		public WPFControls() {
			InitializeComponent();
		}

		/// <summary>
		/// Exposes this control's main media element.
		/// </summary>
		public MediaElement videoPlayer {
			get {
				return mediaElement1;
			}
			set {
				mediaElement1 = value;
			}
		}

		/// <summary>
		/// Play the specified video. Depending on the loop flag, the video
		/// may loop continiously.
		/// </summary>
		/// <param name="args"></param>
		public void playVideo(ArrayList args) {
			//the video is only played when all of the arguments have been supplied.
			try {
				// Fewer than six arguments means nothing is played and no error is logged. All
				// parsing happens before any setting changes, so a bad value leaves the previous
				// loop flag, stretch and volume as they were.
				if(args.Count >= 6) {
					//get the parameters required to play the video.
					//videoMode adjusts the vertical and horizontal scaling of the video, if turned on.
					String videoMode			= args[1].ToString();
					//has video looping been turned on?
					bool   loop					= Boolean.Parse(args[2].ToString());
					//has audio been turned on?
					bool audioOn				= Boolean.Parse(args[3].ToString());
					//what's the volume setting?
					int audioVolume				= int.Parse(args[4].ToString());
					//what's the video quality?
					int videoQuality			= int.Parse(args[5].ToString());
					
					//set the local loop flag. this will control playback through the end of the video
					//stream.
					videoLoop = loop;

					//set the video scaling mode to match the DVT setting.
					if(videoMode == "exactfit") {
						mediaElement1.Stretch = System.Windows.Media.Stretch.Fill;
					} else if(videoMode == "true") {
						// "true" keeps the aspect ratio; any other value shows the video at its
						// native size.
						mediaElement1.Stretch = System.Windows.Media.Stretch.Uniform;
					}  else {
						mediaElement1.Stretch = System.Windows.Media.Stretch.None;
					}

					//set the audio level.
					if(audioOn) {
						// The WPF volume runs from 0 to 1, so a setting of 7 gives 0.7.
						mediaElement1.Volume	= audioVolume / 10.0;
					} else {
						mediaElement1.Volume	= 0.0;
					}

					//set the video source pointing to the file name provided by our caller.
					mediaElement1.Source = new Uri(args[0].ToString());
					//play the video.
					mediaElement1.Play();
				}
			} catch (Exception e) {
				logging.Logger.throwing(e);
			}
		}

		public void stopVideo() {
			try	{
				mediaElement1.Stop();
				// Close releases the media, and clearing the Source leaves nothing loaded until
				// the next playVideo.
				mediaElement1.Close();
				mediaElement1.Source = null;
			} catch (Exception e) {
				logging.Logger.throwing(e);
			}
		}

		public double getVideoPosition() {
			// Reading the position also pauses playback; the caller must call continueToPlayVideo
			// to resume.
			mediaElement1.Pause();
			return mediaElement1.Position.TotalSeconds;
		}

		public void continueToPlayVideo() {
			mediaElement1.Play();
		}

		public double getVideoDuration() {
			double duration = 0.0;
			try {
				// NaturalDuration has no TimeSpan until the media has opened, so reading it early
				// throws and the method returns 0.
				duration = mediaElement1.NaturalDuration.TimeSpan.TotalSeconds;
			} catch (Exception e) {
				logging.Logger.severe("[WPFControls]getVideoDuration..." + e.Message);
				duration = 0.0;
			}
			return duration;
		}

		public void setLogo(string filePath, string position) {
		}

		private void mediaElement1_MediaEnded(object sender, RoutedEventArgs e) {
			if(this.videoLoop) {
				// This rewinds to the start when looping is on; otherwise the element stays at the
				// end.
				mediaElement1.Position = TimeSpan.Zero;
			}
		}		
	}
}
