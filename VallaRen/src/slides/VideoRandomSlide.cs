using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using com.bramero.util;
using com.bramero.logging;
using System.IO;
namespace com.bramero.slides
{
	/// <summary>
	/// VideoRandomSlide extends Slide
	/// </summary>
	public class VideoRandomSlide : Slide
	{
		private string url;
		private bool loop = false;
		private bool sound = false;
		private int volume = 0;
		private int balance = 0;
		private bool canPlay = false;
		private int lastFileNo = 0;
		private string scale = "no_scale";
		private ArrayList fileList;
		private System.Random random = new System.Random();
		private bool badFile = false;
		private int videoDuration = 0;

		/// <summary>
		/// Construct a VideoRandomSlide, seting initial properties.
		/// </summary>
		/// <param name="config">The config info from the playlist xml file</param>
		/// <param name="w">The window width</param>
		/// <param name="h">The window height</param>
		public VideoRandomSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
			: base(config, w, h, player, ss)
		{
			String directory = (String)fields["file"];
			String recursive = (String)fields["recursive"];
			bool r = true;
			// Any value other than "true" means a non-recursive search.
			if (((String)fields["recursive"]).Equals("true"))
			{
				r = true;
			}
			else
			{
				r = false;
			}
			fileList = FileUtil.getVideoFileList(directory, r);
			if (fileList != null && fileList.Count > 0)
			{
				// Picked early so getDuration can return a real value before init runs; init picks
				// again.
				getRandomVideoFile();
			}

			if (((String)fields["scale"]) != ("no_scale"))
			{
				if (((String)fields["scale"]).Equals("proportional") || ((String)fields["scale"]).Equals("true"))
				{
					scale = "proportional";
				}
				else if (((String)fields["scale"]).Equals("exactfit"))
				{
					scale = "exactfit";
				}
			}

			if (((String)fields["loop"]).Equals("true"))
			{
				loop = true;
			}
			if (((String)fields["sound"]).Equals("true"))
			{
				sound = true;
			}
			String volumeStr = (String)fields["volume"];
			if (volumeStr != null && volumeStr.Length > 0)
			{
				volume = int.Parse((String)fields["volume"]);
			}
			volumeStr = (String)fields["balance"];
			if (volumeStr != null && volumeStr.Length > 0)
			{
				// Unlike MediaRssFeedSlide, balance is passed through unscaled.
				balance = int.Parse((String)fields["balance"]);
			}
		}

		protected void getRandomVideoFile()
		{
			try
			{
				if (fileList != null && fileList.Count > 0)
				{

					int index = 0;
					if (fileList.Count == 1)
					{
						index = 0;
					}
					else
					{
						if (random == null)
						{
							random = new System.Random();
						}
						index = random.Next(fileList.Count);

						// enhance here, avoid that the current random number = last random number, must do shift.
						if ((index == lastFileNo) && (fileList.Count > 3))
						{
							if (index > fileList.Count / 2)
							{
								index = random.Next(0, index - 1);
							}
							else
							{
								index = random.Next(index + 1, fileList.Count);
							}
						}
						lastFileNo = index;
					}
					// replaced with get and list
					url = (String)(fileList[index]);
					if (!File.Exists(url))
					{
						Logger.severe("WinMediaRandomSlide: file doesn't exist - " + url);
						canPlay = false;
						return;
					}
					Logger.fine("WinMediaRandomSlide play=" + index + " total=" + fileList.Count + " " + url);
					// The probed length is used by getDuration to end the slide early when the
					// video is shorter than the slot.
					videoDuration = VideoInformation.getVideoDuration(url);
					canPlay = true;
				}
				else
				{
					url = "";
					canPlay = false;// video file doesn't exist
				}
			}
			catch (Exception e)
			{
				Logger.severe("WinMediaRandomSlide getRandomVideoFile ERROR: " + url);
				canPlay = false;
				url = "";
				Logger.throwing(e);
			}
		}

		/// <summary>
		/// Init before the slide is played: picks a random video file.
		/// </summary>
		protected override void init()
		{
			getRandomVideoFile();
			badFile = !canPlay;
		}

		/// <summary>
		/// Play the slide
		/// </summary>
		protected override bool play()
		{
			try
			{
				if (!badFile)
				{
					try
					{
						ArrayList videoParams = new ArrayList();
						videoParams.Add(url);
						videoParams.Add(scale);
						videoParams.Add(loop.ToString());
						videoParams.Add(sound.ToString());
						videoParams.Add(volume.ToString());
						videoParams.Add(balance.ToString());
						// On an inner exception the result is false but badFile stays unchanged,
						// so the next play tries again.
						return slideShow.playFile("video", videoParams);
					}
					catch (Exception e)
					{
						// audio is a bit hard to control, use it lately
						Logger.fine("VideoTestSlide AUDIO ERROR file=" + url + ", " + e.Message);
					}
				}
			}
			catch (Exception e)
			{
				badFile = true;
				Logger.severe("VideoTestSlide ERROR-play: " + url + "..." + e.Message);
			}
			return false;
		}

		/// <summary>
		/// Stop the slide
		/// </summary>
		protected override void stop()
		{
			try
			{
				slideShow.stopFile("video");
			}
			catch (Exception e)
			{
				badFile = true;
				Logger.severe("VideoTestSlide ERROR-stop: " + url + "..." + e.Message);
			}
		}

		protected override String pause()
		{
			try
			{
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Over, ie, for Browser/Play/Floorplan, etc,because 
		///  it cannot identify the file duration automatially, so the user have to define 
		///  it in the slide's config properties
		/// </summary>
		public override int getDuration()
		{
			// Zero duration when no playable file was found lets the show skip this slide.
			if (!canPlay)
			{
				return 0;
			}
			else if ((videoDuration > 0) && (duration > 0) && (videoDuration < duration))
			{
				return videoDuration;
			}
			return duration;
		}
	}
}
