using System;
using System.Collections;
using System.Xml;
using System.IO;
using com.bramero.util;
using com.bramero.logging;

namespace com.bramero.slides
{
	/// <summary>
	/// MediaRssFeedSlide extends Slide.
	/// MediaRssFeed for media RSS: http://en.wikipedia.org/wiki/Media_RSS
	/// There are different types of media which can be supported: internal type and external type. 
	/// media content = internal type, medal enclosure = external type
	/// </summary>
	public class MediaRssFeedSlide : Slide
	{
		/// <summary>
		/// Type codes compared against fileType; any other value, such as the -1 set by
		/// isValidFile, plays and stops nothing.
		/// </summary>
		private static int IMAGE_FILE = 0;
		private static int FLASH_SWF_FILE = 1;
		private static int VIDEO_FILE = 3;

		public const string DELIM = "|||";
		public const string SUCCESS = "1";
		public const string ERROR = "0";
		private ArrayList existFileList; // Array

		string rssFile;
		// the actual file for load: from file reference - compatible with Jdk1.4
		public string filePath;

		public string playedFilePath; // used in win32 BOT - skip repeated file

		/// <summary>
		/// Starts at -1 so the first sequential pick, (fileIndex + 1) % Count, lands on index 0.
		/// </summary>
		private int fileIndex = -1;
		private int lastFileNo = 0; // for random play, no repeatialbe
		private string playMode = "random";
		private string scale = "no_scale"; // no_scale|exactfit|proportionally
		private string fileExtension;
		private int fileType;
		private bool badFile = false;
		private string imagePath;
		private bool isAnimatedGIF;
		private bool loop = true;
		private bool sound = true;
		private int volume = 100;
		private int balance = 0;
		private string videoPath;
		// slot_duration or video_length
		private string videoPlayDuration = "slot_duration";
		private int videoDuration = 0;

		private string FlashVars = "";
		private string Base = "";


		/// <summary>
		/// Construct a MediaRssFeedSlide, seting initial properties.
		/// </summary>
		/// <param name="config">The config info from the playlist xml file</param>
		/// <param name="w">The window width</param>
		/// <param name="h">The window height</param>
		public MediaRssFeedSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
			: base(config, w, h, player, ss)
		{
			try
			{
				// get properties, w,h, duration... 
				rssFile = (String)fields["rss_url"];
				// A missing feed file marks the slide bad and returns before BadSlide is assigned,
				// so BadSlide keeps whatever the base constructor set.
				if (!File.Exists(rssFile))
				{
					Logger.info("[MediaRssFeedSlide] rss file doesnot exist, skip");
					badFile = true;
					return;
				}
				playMode = (String)fields["play_mode"];
				videoPlayDuration = (String)fields["video_play_duration"];
				if (((String)fields["loop"]).Equals("true"))
				{
					loop = true;
				}
				else
				{
					loop = false;
				}
				if (((String)fields["sound"]).Equals("true"))
				{
					sound = true;
				}
				else
				{
					sound = false;
				}
				String volumeStr = (String)fields["volume"];
				if (volumeStr != null && volumeStr.Length > 0)
				{
					volume = int.Parse((String)fields["volume"]);
				}
				volumeStr = (String)fields["balance"];
				if (volumeStr != null && volumeStr.Length > 0)
				{
					// The configured balance is scaled by 1000 before being passed to the video
					// player; for example a balance of 5 becomes 5000.
					balance = int.Parse((String)fields["balance"]) * 1000;
				}

				if (((String)fields["scale"]) != ("no_scale"))
				{
					if (((String)fields["scale"]).Equals("proportional"))
					{
						scale = "proportional";
					}
					else if (((String)fields["scale"]).Equals("exactfit"))
					{
						scale = "exactfit";
					}
				}
				// Reached only when the feed file exists, so badFile is always false at this
				// point.
				BadSlide = badFile;

			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]" + e.Message);
			}
		}

		/*
		 * Over, ie, for Browser/Play/Floorplan, etc,because 
		 *  it cannot identify the file duration automatially, so the user have to define 
		 *  it in the slide's config properties
		 */
		public override int getDuration()
		{
			if (fileType == VIDEO_FILE)
			{
				// Video length replaces the slide duration when the config asks for it, or when a
				// known video length is shorter than the slot; for example 8000 ms of video in a
				// 10000 ms slot gives 8000.
				if ((videoPlayDuration != null && videoPlayDuration.Equals("video_length") && (videoDuration > 0))
					|| (((videoDuration > 0) && (duration > 0) && (videoDuration < duration))))
				{
					// for wmv video, the playing time is less than the file time, so just set duration as the video duration, so it will not pause
					// and start to play the mext slide
					return videoDuration;
				}
				return duration;
			}
			else
			{
				return duration;
			}
		}


		/// <summary>
		/// Init before the slide is played,such as loading data...
		/// This methods is empty, because directoryPath is defined in config
		/// </summary>
		protected override void init()
		{

		}

		/// <summary>
		/// Play the slide --- image
		/// </summary>
		protected override bool play()
		{
			// Picks the next file and sets fileType, filePath and videoDuration as side effects,
			// so it must run before any of those are read below.
			badFile = !isNextValidFilePath();
			if (!badFile && System.IO.File.Exists(filePath))
			{
				// here playedFilePath only for logging
				playedFilePath = filePath;
				if (fileType == IMAGE_FILE)
				{
					imagePath = playedFilePath;
					initImage();
				}
				else if (fileType == FLASH_SWF_FILE)
				{
					// May replace filePath with the flv template, so playFlash must not run before
					// it.
					initFlash();
				}
				else if (fileType == VIDEO_FILE)
				{
					videoPath = playedFilePath;
				}
				badFile = false;
			}
			else
			{
				badFile = true;
				return false;
			}
			if (fileType == IMAGE_FILE)
			{
				playImage();
			}
			else if (fileType == FLASH_SWF_FILE)
			{
				playFlash();
			}
			else if (fileType == VIDEO_FILE)
			{

				playVideo();
			}
			return true;
		}

		/// <summary>
		/// Stop the slide
		/// </summary>
		protected override void stop()
		{
			try
			{
				if (fileType == IMAGE_FILE)
				{
					stopImage();
				}
				else if (fileType == FLASH_SWF_FILE)
				{
					stopFlash();
				}
				else if (fileType == VIDEO_FILE)
				{
					stopVideo();
				}
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]stop " + e.Message);
			}
		}

		protected override String pause()
		{
			return null;
		}

		private bool isNextValidFilePath()
		{
			try
			{
				// Rereads the feed on every play so newly downloaded media is picked up; null or
				// empty means nothing can play.
				getExistFileList(); // must repull one time
				if (existFileList == null || existFileList.Count == 0)
				{
					return false;
				}

				// make sure the file exists
				for (int i = 0; i < existFileList.Count; i++)
				{
					getNextFilePath();
					if ((filePath != null) && (!filePath.Equals(""))
						&& File.Exists(filePath)
						&& isValidFile())
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]isNextValidFilePath " + e.Message);
				filePath = "";
				return false;
			}
		}

		public ArrayList GetRssMedia()
		{
			if (!File.Exists(rssFile))
			{
				return null;
			}
				
			try
			{
				ArrayList list = new ArrayList();
				XmlDocument doc = new XmlDocument();
				doc.Load(rssFile);
				// Load throws rather than returning null, so failures reach the catch below.
				if (doc == null) return null;
				XmlNode channel = doc.SelectSingleNode("//rss/channel");
				if (channel == null) return null;

				XmlNodeList nodeList = channel.ChildNodes;
				// Media files live in a folder named after the feed file minus its last four
				// characters, for example "feed.xml" gives folder "feed".
				string mediaFolder = rssFile.Remove(rssFile.Length - 4, 4);
				int durationInt = 0;
				string duration = "";
				XmlElement mediaItem;
				foreach (XmlNode node in nodeList)
				{
					if (node.Name == "item")
					{	// only load media:content
						foreach (XmlNode xn in node.ChildNodes)
						{
							// The cast throws for non-element children such as text or comments,
							// which ends the whole parse and returns null.
							mediaItem = (XmlElement)xn;
							if (mediaItem.Name.Equals("media:content"))
							{
								string src = mediaItem.GetAttribute("url");
								duration = mediaItem.GetAttribute("duration");
								if (src != null && src != "")
								{
									// Only entries already downloaded into the media folder are
									// listed; entries without a local file are skipped.
									string fileName = Path.Combine(mediaFolder, HTTPFileUtil.generateFileName(src));
									if (File.Exists(fileName))
									{
										try
										{
											if (duration == null || duration == "")
											{
												durationInt = 0;
											}
											else
											{
												// Feed durations are seconds, possibly fractional;
												// stored as milliseconds, so "12.5" becomes 12500.
												// Unparsable values become 0.
												durationInt =(int)(double.Parse(duration) * 1000) ;
											}
										}
										catch
										{
											durationInt = 0;
										}
										FileInfoUtil fi = new FileInfoUtil(new FileInfo(fileName));
										fi.fileDuration = durationInt;
										Logger.finest("[MediaRssFeedSlide]video duration: "+src + " "+ durationInt);
										list.Add(fi);
									}
									
								}
							}
						}
					}

				}
				return list;
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]GetRssMedia "+ e.Message);
				return null;
			}
		}

		private void getExistFileList()
		{
			try
			{
				existFileList = GetRssMedia();
			}
			catch
			{
				existFileList = null;
			}
		}

		private void getNextFilePath()
		{
			try
			{
				if (existFileList.Count > 0)
				{
					if (existFileList.Count == 1) { fileIndex = 0; }
					else
					{
						if (playMode.ToLower().Equals("random"))
						{
							Random randomizer = new Random();
							fileIndex = randomizer.Next(existFileList.Count);
							// enhance here, avoid that the current random number = last random number, must do shift.
							if ((fileIndex == lastFileNo) && (existFileList.Count > 3))
							{
								if (fileIndex > existFileList.Count / 2)
								{
									fileIndex = randomizer.Next(0, fileIndex - 1);
								}
								else
								{
									fileIndex = randomizer.Next(fileIndex + 1, existFileList.Count);
								}
							}
							Logger.info("MediaListSlide getNextFilePath(): random index=" + fileIndex);
						}
						else
						{
							// Sequential mode wraps to 0 after the last entry. If the list shrank
							// since the last play, the modulo keeps the index in range.
							fileIndex = (fileIndex + 1) % existFileList.Count;
						}
						lastFileNo = fileIndex;
					}
					FileInfoUtil file = (FileInfoUtil)existFileList[fileIndex];
					filePath = file.fileFullName;
					videoDuration = file.fileDuration;
				}
				else
				{
					filePath = "";
				}
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]getNextFilePath " + e.Message);
				filePath = "";
			}
		}

		private bool isValidFile()
		{
			// An empty path counts as valid here; callers check for it before calling.
			if (filePath == null || filePath.Equals(""))
			{
				return true;
			}
			if (File.Exists(filePath))
			{
				bool found = false;
				// start get type header:
				String typeHeader = FileUtil.getFileTypeHeader(filePath).ToLower();
				if (typeHeader.IndexOf("jpg") >= 0 || typeHeader.IndexOf("gif") >= 0 || typeHeader.IndexOf("png") >= 0 || typeHeader.IndexOf("bmp") >= 0)
				{
					fileExtension = Path.GetExtension(filePath).ToLower();
					fileType = IMAGE_FILE;
					found = true;
				}
				else if ((typeHeader.IndexOf("swf") >= 0 || typeHeader.IndexOf("flv") >= 0))
				{
					fileType = FLASH_SWF_FILE;
					found = true;
				}
				else if (typeHeader.IndexOf("wmv") >= 0 || typeHeader.IndexOf("rm") >= 0 || typeHeader.IndexOf("avi") >= 0 || typeHeader.IndexOf("rmvb") >= 0 || typeHeader.IndexOf("mpg") >= 0 || typeHeader.IndexOf("mov") >= 0)
				{
					fileType = VIDEO_FILE;
					// Probes the actual video length, overriding the duration read from the feed.
					videoDuration = VideoInformation.getVideoDuration(filePath);// check mime type
					found = true;
				}
				if (!found)
				{
					// Extension fallback also accepts mp4 and mpeg, which the header check does
					// not.
					typeHeader = Path.GetExtension(filePath).ToLower();
					if (typeHeader.IndexOf("wmv") >= 0 || typeHeader.IndexOf("rm") >= 0 || typeHeader.IndexOf("avi") >= 0
							|| typeHeader.IndexOf("rmvb") >= 0 || typeHeader.IndexOf("mpg") >= 0 || typeHeader.IndexOf("mov") >= 0
							|| typeHeader.IndexOf("mp4") >= 0 || typeHeader.IndexOf("mpeg") >= 0)
					{
						fileType = VIDEO_FILE;
						videoDuration = VideoInformation.getVideoDuration(filePath);  // file extension
						found = true;
					}
					else
					{
						fileType = -1;
						return false;
					}
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		private void initImage()
		{

		}

		private void playImage()
		{
			try
			{
				ArrayList imageParams = new ArrayList();
				imageParams.Add(filePath);
				imageParams.Add(scale);
				imageParams.Add(isAnimatedGIF.ToString());
				// Positional parameters for the "image" player; the order must match what
				// slideShow.playFile expects.
				imageParams.Add("");
				imageParams.Add("0");
				imageParams.Add("0");
				imageParams.Add("0");
				imageParams.Add(duration);
				slideShow.playFile("image", imageParams);
				Logger.fine("[MediaRssFeedSlide]play image file=" + this.playedFilePath);
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]playImage " + e.Message);
			}
		}

		private void stopImage()
		{
			try
			{
				slideShow.stopFile("image");
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]stopImage " + e.Message);
			}
		}

		private void initFlash()
		{
			if (filePath != null)
			{
				String typeHeader = Path.GetExtension(filePath).ToLower();
				if (typeHeader.EndsWith("flv"))
				{
					// use HTML page to play flv
					Base = this.getResourcePath();
					FlashVars = getFlashVars();
					filePath = Path.Combine(Path.Combine(this.getResourcePath(), "templates"), "template_flv_slide.swf");
				}
			}
		}

		private string getFlashVars()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append("url=" + getResourcePath() + "\\");
			sb.Append("&plkey=" + player.LICENSE);
			sb.Append("&zwidth=" + slideShow.Width);
			sb.Append("&zheight=" + slideShow.Height);
			sb.Append("&file=" + System.Web.HttpUtility.UrlEncode(filePath));

			return sb.ToString();
		}

		private void playFlash()
		{
			try
			{
				ArrayList flashParams = new ArrayList();
				flashParams.Add(filePath);
				flashParams.Add(Base);
				flashParams.Add(FlashVars);
				flashParams.Add(template);
				slideShow.playFile("flash", flashParams);
				Logger.fine("[MediaRssFeedSlide]play flash file=" + this.playedFilePath);
				 
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]playFlash " + e.Message);
			}
		}

		private void stopFlash()
		{
			try
			{
				slideShow.stopFile("flash");			 
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]stopFlash " + e.Message);
			}
		}


		private void initProperties()
		{
		}

		private void playVideo()
		{
			try
			{
				ArrayList videoParams = new ArrayList();
				videoParams.Add(filePath);
				videoParams.Add(scale);
				videoParams.Add(loop.ToString());
				videoParams.Add(sound.ToString());
				videoParams.Add(volume.ToString());
				videoParams.Add(balance.ToString());
				slideShow.playFile("video", videoParams);
				Logger.fine("[MediaRssFeedSlide]play video file=" + this.playedFilePath + " videoDuration=" + this.videoDuration);

				// should add logic: if duration is video length, then do not need to change slide duration.
				if ((videoPlayDuration != null && videoPlayDuration.Equals("video_length") && (videoDuration > 0))
						|| (((videoDuration > 0) && (duration > 0) && (videoDuration < duration))))
				{
					// for wmv video, the playing time is less than the file time, so just set duration as the video duration, so it will not pause
					// and start to play the mext slide
					slideShow.setVideoDurationAsSlideDuration(videoDuration);
				}
				
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]playVideo " + e.Message);
			}
		}

		private void stopVideo()
		{
			try
			{
				slideShow.stopFile("video");
			}
			catch (Exception e)
			{
				Logger.severe("[MediaRssFeedSlide]stopVideo " + e.Message);
			}
		}
	}
}
