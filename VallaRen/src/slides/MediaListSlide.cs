using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Drawing;
using com.bramero.logging;
using com.bramero.util;
using System.Web;

namespace com.bramero.slides
{
	/// <summary>
	/// Plays one file per round from the slide's file list (image, Flash or video), chosen at
	/// random or in sequence. Entries named "logo" become the logo instead of content.
	/// </summary>
	public class MediaListSlide : Slide
	{
		private ArrayList existFileList;
		private int fileIndex=-1;
		public string filePath;
        public string playedFilePath;
		private string playMode="random";

		private int lastFileNo;

        private int fileType;
		private bool badFile;
		private bool isAnimatedGIF; 

		private Size videoSize = new Size(1, 1);
		private int videoDuration;
		private string scale = "no_scale";
		private bool loop=true;
		private bool sound;
		private int volume=100;
		private int balance;
		private string videoPlayDuration="slot_duration";

		private string logoPath;
		private string logoPosition;
		private int timerIndex=0;

		private string FlashVars="";
		private string Base="";

		public MediaListSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
            try
            {
                // An empty list returns before any field is read.
                if(fileInfoList == null || fileInfoList.Count == 0)
                {
                    badFile = true;
                    return;
                }

                playMode = (string)fields["play_mode"];
                videoPlayDuration = (string)fields["video_play_duration"];
                string _loop = (string)fields["loop"];
                if (_loop != null && _loop.Length > 0)
                {
                    loop = _loop == "true";
                }
                if ((string)fields["sound"] == "true")
                {
                    sound = true;
                }
                string _volume = (string)fields["volume"];
                if (_volume != null && _volume.Length > 0)
                {
                    // A non-numeric value throws; the empty catch leaves this and all later fields
                    // at their defaults.
                    volume = int.Parse(_volume);
                }
                _volume = (string)fields["balance"];
                if (_volume != null && _volume.Length > 0)
                {
                    // The input is expected as -1..1. Example: "1" gives 1000 and "-1" gives
                    // -1000.
                    balance = int.Parse(_volume) * 1000;//balance int: -1000 ==> 1000
                }
                // Any value other than "proportional" or "exactfit" keeps "no_scale".
                if ((string)fields["scale"] != "no_scale")
                {
                    if ((string)fields["scale"] == "proportional")
                    {
                        scale = "proportional";
                    }
                    else if ((string)fields["scale"] == "exactfit")
                    {
                        scale = "exactfit";
                    }
                }

                //logo_position
                logoPosition = (string)fields["logo_position"];
                if (logoPosition == null || logoPosition == "")
                {
                    logoPosition = "bottom_right";
                }

                BadSlide = badFile;
            }
            catch 
            {  }
		}

		/// <summary>
		/// Example with a 30 s slot: a 12 s video gives 12. A 40 s video gives 30 unless
		/// video_play_duration is "video_length", which gives 40.
		/// </summary>
		public override int getDuration()
		{
			if(fileType == FileUtil.VIDEO_FILE)
			{
				if((videoPlayDuration != null && videoPlayDuration == "video_length"
					&& videoDuration > 0) || (videoDuration > 0 && duration > 0 && videoDuration < duration))
				{
					return videoDuration;
				}
				else
				{
					return duration;
				}
			}
			else
			{
				return duration;
			}
		}

		/// <summary>
		/// Makes at most Count picks. In random mode picks can repeat, so a valid file may be
		/// missed and false returned.
		/// </summary>
		private bool isNextValidFilePath() 
		{
            try
            {
                if (fileInfoList == null || fileInfoList.Count == 0)
                {
                    return false;
                }

                getExistFileList();
                if (existFileList == null || existFileList.Count == 0)
                {
                    return false;
                }

                for (int i = 0; i < existFileList.Count; i++)
                {
                    getNextFilePath();
                    if (filePath != null && filePath != "" && File.Exists(filePath) && this.isValidFile())
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                filePath = "";
                return false;
            }
		}

		private void getExistFileList()
		{
			try
			{
				existFileList = new ArrayList();
				logoPath="";

				foreach(BrameroFileInfo info in fileInfoList)
				{
                    if (info != null && info.FileName != null && info.FileName.ToLower() == "logo")
                    {
                        string fPath = info.FilePath;
                        if (File.Exists(fPath))
                        {
                            // An empty hash skips the check; a file whose hash differs is left
                            // out.
                            if (info.HashValue == null || info.HashValue == "" || info.HashValue == DssHashFile.getFileHashValue(fPath))
                            {
                                logoPath = fPath;
                            }
                        }
                    }
                    else if(info !=null)
					{
						string fPath = info.FilePath;
						if (File.Exists(fPath) && (info.HashValue == null || info.HashValue == "" || info.HashValue == DssHashFile.getFileHashValue(fPath)))
						{
							existFileList.Add(info);
						}
					}
				}
			}
			catch
			{
				existFileList=null;
			}
		}

		private void getNextFilePath()
		{
			try
			{
				// A null existFileList throws here, and the catch clears filePath.
				if(existFileList.Count > 0)
				{
					if(existFileList.Count == 1)
					{
						fileIndex = 0;
					}
					else 
					{
						if(playMode.ToLower().Equals("random"))
						{
							Random rd = new Random();
							fileIndex = rd.Next(existFileList.Count);
                            // A repeat of the last index is only rerolled with more than 3 files.
                            // Example with 6 files: last index 4 rerolls with Next(0,3), giving
                            // 0..2; last index 2 gives Next(3,6), giving 3..5.
                            if (fileIndex == lastFileNo && existFileList.Count>3)
							{
                                if (fileIndex > existFileList.Count / 2)
                                {
                                    fileIndex = rd.Next(0, fileIndex - 1);
                                }
                                else
                                {
                                    fileIndex = rd.Next(fileIndex + 1, existFileList.Count);
                                }
							}

                            Logger.info("MediaListSlide getNextFilePath(): random index=" + fileIndex);
						}
						else
						{
							// Example with 3 files: the first call goes from -1 to 0, and after
							// index 2 it wraps to 0.
							fileIndex = (++fileIndex)%(existFileList.Count);
						}
						lastFileNo = fileIndex;
					}

					filePath = ((BrameroFileInfo)existFileList[fileIndex]).FilePath;
				}
				else
				{
					filePath = "";
				}
			}
			catch
			{
				filePath = "";
			}
		}

		private bool isValidFile()
		{
            if (filePath == null || filePath == "")
            {
                return true;
            }
			if(File.Exists(filePath))
			{
                // Sets fileType and videoDuration as a side effect; play, stop and getDuration
                // rely on them.
                fileType = FileUtil.GetFileType(filePath);
                if (fileType==FileUtil.VIDEO_FILE)
                {
                    videoDuration = VideoInformation.getVideoDuration(filePath);
                }

				if(fileType > 0 )
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		protected override void init()
		{
			try
			{
				// Picks the file for this round. With preload on and more than one slide, a video
				// is handed to the slide show ahead of play.
				badFile=!isNextValidFilePath();
                if (Player.VideoPreload && !slideShow.justOneSlide && !badFile && File.Exists(filePath))
                {
                    if (File.Exists(filePath))
                    {
                        if (fileType == FileUtil.VIDEO_FILE)
                        {
                            ArrayList args = new ArrayList();
                            args.Add(filePath);
                            args.Add(scale);
                            args.Add(loop.ToString());
                            args.Add(sound.ToString());
                            args.Add(volume.ToString());
                            args.Add(balance.ToString());

                            slideShow.loadNextFile("video", args);
                        }
                    }
                }
			}
			catch
			{

			}
		}

		protected override bool play()
		{
            // If the file picked in init has gone, another one is picked.
            if (!File.Exists(filePath))
            {
                badFile = !this.isNextValidFilePath();
            }

            if (!badFile && File.Exists(filePath))
            {
                this.playedFilePath=filePath;
                badFile = false;
                if (fileType == FileUtil.IMAGE_FILE)
                {
                    this.playImage();
                }
                else if (fileType == FileUtil.FLASH_FILE)
                {
					// initFlash may replace filePath with the FLV template swf, so it must run
					// before playFlash.
					this.initFlash();
                    this.playFlash();
                }
                else if (fileType == FileUtil.VIDEO_FILE)
                {
                    this.playVideo();
                }
                return true;
            }
			else
			{
				badFile=true;
                return false;
			}
		}

		protected override void stop()
		{
			try
			{
                if (fileType == FileUtil.IMAGE_FILE)
				{
					this.stopImage();
				}
                else if (fileType == FileUtil.FLASH_FILE)
				{
					this.stopFlash();
				}
                else if (fileType == FileUtil.VIDEO_FILE)
				{
					this.stopVideo();
				}

				// Clearing the path makes the next play pick a new file, because the empty path
				// fails File.Exists.
				filePath = "";

			}
			catch
			{
			}
		}

		protected override string pause()
		{
			return null;
		}

		private void playImage()
		{
			try
			{
				ArrayList args=new ArrayList();
				args.Add(filePath);
				args.Add(scale);
				args.Add(isAnimatedGIF.ToString());
				args.Add("");//custom message
				args.Add("0");//movie y
				args.Add("0");//x
				args.Add("0");// y
				args.Add(this.duration);
				
				slideShow.playFile("image", args);

			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
		}

		private void stopImage()
		{
			try
			{
                slideShow.stopFile("image");
			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
		}

		private void initFlash()
		{
			if(filePath != null)
			{
				string type = FileUtil.getFileTypeHeader(filePath).ToLower();

				// FLV files play through the template swf, and the real file reaches it through
				// FlashVars.
				if(type.Contains("flv"))
				{
					Base= getResourcePath();
					FlashVars=getFlashVars();
					filePath = Path.Combine(Path.Combine(getResourcePath(), "templates"), "template_flv_slide.swf");
				}
			}
		}

		private string getFlashVars()
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder();

			sb.Append("url="+getResourcePath()+"\\");
			sb.Append("&plkey="+player.LICENSE);
			sb.Append("&zwidth="+slideShow.Width);
			sb.Append("&zheight="+slideShow.Height);
			// UrlEncode keeps & and = in the path from splitting the FlashVars pairs.
			sb.Append("&file="+HttpUtility.UrlEncode(filePath));

			return sb.ToString();
		}

		private void playFlash()
		{
			try
			{
				ArrayList args=new ArrayList();
				args.Add(filePath);
				args.Add(Base);
				args.Add(FlashVars);
                args.Add(template);

                slideShow.playFile("flash", args);
			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
		}

		private void stopFlash()
		{
			try
			{
                slideShow.stopFile("flash");
			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
		}

		private void playVideo()
		{
			try
			{
				ArrayList args=new ArrayList();
				args.Add(filePath);
				args.Add(scale);
				args.Add(loop.ToString());
				args.Add(sound.ToString());
				args.Add(volume.ToString());
				args.Add(balance.ToString());

                slideShow.playFile("video", args);

				// Same rule as getDuration; when it holds, the slide's time is set to the video's
				// length.
				if((videoPlayDuration != null && videoPlayDuration == "video_length"
					&& videoDuration > 0) || (videoDuration > 0 && duration > 0 && videoDuration < duration))
				{
					slideShow.setVideoDurationAsSlideDuration(videoDuration);
				}
			}
            catch (Exception e)
            {
                Logger.throwing(e);
            }
		}

		private void stopVideo()
		{
			try
			{
                slideShow.stopFile("video");
			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
		}

		private void logoTimer_Tick(object sender, EventArgs e)
		{
			if(timerIndex < 3) 
			{
				timerIndex++;
			}
			else
			{
				timerIndex = 0;
			}
		}
	}
}
