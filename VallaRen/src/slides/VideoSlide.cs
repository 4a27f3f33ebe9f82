using System;
using System.Collections;
using System.IO;
using System.Xml;
using com.bramero.util;
using com.bramero.logging;

namespace com.bramero.slides
{
	/// <summary>
	/// Plays one video file (field "file", relative to the resource folder) through the slide
	/// show's "video" player, with the scale, loop, sound, volume and balance fields. With
	/// video_play_duration "video_length", or a video shorter than the slot, the slide lasts as
	/// long as the video.
	/// </summary>
	public class VideoSlide : Slide
	{
		private string videoPath;
		private string scale = "no_scale";
		private bool loop = false;
		private bool sound = false;
		private int volume = 0;
		private int balance = 0;
		private string videoPlayDuration;
		private int videoDuration = 0;
		private bool badFile = false;

		public VideoSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
			try
			{
				videoPath = (string)fields["file"];
				if (string.IsNullOrEmpty(videoPath))
				{
					badFile = true;
					return;
				}
				if (videoPath.IndexOf(":") != 1 && videoPath.IndexOf("\\") != 0)
				{
					videoPath = Path.Combine(getResourcePath(), videoPath);
				}
				if (!File.Exists(videoPath))
				{
					badFile = true;
					return;
				}
				string s = (string)fields["scale"];
				if (s == "proportional" || s == "true")
					scale = "proportional";
				else if (s == "exactfit")
					scale = "exactfit";
				loop = (string)fields["loop"] == "true";
				sound = (string)fields["sound"] == "true";
				string v = (string)fields["volume"];
				if (!string.IsNullOrEmpty(v))
					volume = int.Parse(v);
				v = (string)fields["balance"];
				if (!string.IsNullOrEmpty(v))
					balance = int.Parse(v) * 1000;//balance int: -1000 ==> 1000
				videoPlayDuration = (string)fields["video_play_duration"];
				videoDuration = VideoInformation.getVideoDuration(videoPath);
			}
			catch (Exception e)
			{
				Logger.severe("[VideoSlide]Create VideoSlide error:" + e.Message);
				badFile = true;
			}
			BadSlide = badFile;
		}

		private ArrayList getParams()
		{
			ArrayList param = new ArrayList();
			param.Add(videoPath);
			param.Add(scale);
			param.Add(loop.ToString());
			param.Add(sound.ToString());
			param.Add(volume.ToString());
			param.Add(balance.ToString());
			return param;
		}

		protected override void init()
		{
			// Preloading hands the video to the player ahead of play, unless the show has just
			// this slide.
			if (Player.VideoPreload && !slideShow.justOneSlide && !badFile && File.Exists(videoPath))
			{
				slideShow.loadNextFile("video", getParams());
			}
		}

		protected override bool play()
		{
			try
			{
				if (!badFile && File.Exists(videoPath))
				{
					return slideShow.playFile("video", getParams());
				}
			}
			catch (Exception e)
			{
				Logger.severe("[VideoSlide]play error: " + videoPath + " " + e.Message);
			}
			return false;
		}

		protected override void stop()
		{
			try
			{
				slideShow.stopFile("video");
			}
			catch (Exception e)
			{
				Logger.severe("[VideoSlide]stop error: " + e.Message);
			}
		}

		protected override string pause()
		{
			return null;
		}

		public override int getDuration()
		{
			if (badFile || !File.Exists(videoPath))
				return 0;
			if (videoDuration > 0 && ((videoPlayDuration == "video_length") || (duration > 0 && videoDuration < duration)))
				return videoDuration;
			return duration;
		}
	}
}
