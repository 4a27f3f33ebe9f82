/*
 * Slide that plays one media file at a time, chosen from up to 30 configured folders. The
 * constructor reads media_dir1 to media_dir30, each with its own play mode, plus shared playback
 * settings. Selection first picks a folder by folderPlayMode, then a file in it by that folder's
 * playMode. It repeats until a file exists and FileUtil reports a playable type, keeping the
 * result in filePath and fileType. play routes the file by type to the slide show as image, flash
 * or video; stop tells the slide show to stop that kind and clears filePath.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Media;
using System.Xml;
using System.Web;
using System.IO;
using com.bramero.util;

namespace com.bramero.slides
{
	/// <summary>
	/// Summary description for MediaFolderListSlide.
	/// </summary> 
	public class MediaFolderListSlide : Slide
	{
		private int lastFileNo;
		/// <summary>
		/// Starting at -1 makes the first sequential pick ++(-1) % count = 0, the first configured
		/// folder.
		/// </summary>
		private int lastFolderNo = - 1;  
		private static int MAX_FOLDER=30;//Folder index start from 1~30
		private string folderPath;
		private string folderPlayMode = "random";
		private string playMode = "random";
		/// <summary>
		/// Also starts at -1, so the first sequential file pick is index 0. The index is carried
		/// over when the folder changes.
		/// </summary>
		private int fileIndex = -1;
		private ArrayList mediaDirs;
		
		private ArrayList fileList;//the arraylist of files
		public string filePath;//the display file path
		public string playedFilePath;
		private int fileType;
		private Size videoSize = new Size(1,1);
		private bool badFile = false;
		private bool isAnimatedGIF=false;
	 
		//image & video,flash ,swf
		private string scale ="no_scale";
		private bool loop = true;
		private bool sound = true;
		private int volume = 100;  
		/// <summary>
		/// Filled by isValidFile for video files and compared with the slide duration in
		/// getDuration and playVideo.
		/// </summary>
		private int videoDuration=0;
		private int balance = 0;
		private string videoPlayDuration ="slot_duration";// value: slot_duration or video_length
		private string FlashVars="" ;
		private string Base="" ; 
 
		
		public MediaFolderListSlide(XmlElement config, int w, int h, Player player, SlideShow ss): base(config, w , h , player, ss)
		{

			 

			try
			{ 
				 
				mediaDirs = new ArrayList();
				for(int i = 1;i <= MAX_FOLDER; i ++) 
				{
					// Numbered keys may have gaps: if media_dir2 is missing and media_dir3 is set,
					// the missing one is simply skipped. Each folder is stored with its own
					// numbered play_mode, defaulting to random.
					string dir = (string)fields["media_dir"+i];
					if(dir!=null && dir!="")
					{
						string playMode = (string)fields["play_mode" +i];
						if(playMode ==null || playMode =="")
							playMode = "random";
						mediaDirs.Add(new FolderInfo(getResourcePath() +"/"+dir,playMode));
					} 
				}
				
				if (mediaDirs == null || mediaDirs.Count == 0)
				{
					badFile = true;
				}
				else
				{
					folderPlayMode = (string)fields["play_mode"];
					if(folderPlayMode==null || folderPlayMode =="")
						folderPlayMode = "random";
					
					videoPlayDuration = (string)fields["video_play_duration"];
					//loop
					string loopstr = (string)fields["loop"];
					if(loopstr =="true")
						loop = true;
					else if(loopstr =="false")
						loop = false;
 
					//sound
					string soundstr = (string)fields["sound"];
					if(soundstr =="true")
						sound = true;
					else if(soundstr =="false")
						sound = false;
					
					//volume
					//2.0.0.4, volume could be empty
					string volumestr = (string)fields["volume"] ;
					// int.Parse throws on non-numeric text, and the catch below then marks the
					// file bad.
					if(volumestr!=null && volumestr.Length > 0)
						volume = int.Parse(volumestr);

					//balance
					string balancestr = (string)fields["balance"] ;
					if(balancestr!=null && balancestr.Length > 0)
						balance = int.Parse(balancestr)*1000;
			 
					//scale
					string scalestr = (string)fields["scale"];
					// Any value other than "proportional" or "exactfit", including null, leaves
					// the default "no_scale".
					if(scalestr!="no_scale") 
					{
						if(scalestr == "proportional")
							scale = "proportional";
						else if(scalestr == "exactfit")
							scale = "exactfit";
					}  

					BadSlide = badFile; 
				}
			}
			catch  
			{
				badFile = true;
			}  

		}
 
		/// <summary>
		/// 1. get next folderPath, if none , return false
		/// 2. get the filelist, 
		/// 3. get Next FilePath, if none, goto .1 if more folders,return false;
		/// 4. check the filePath by fileUtil, if bad type, goto .3
		/// 5. get file content string , set filePath content.
		/// </summary>
		/// <returns></returns>
		private bool isNextValidFilePath()
		{ 
			try
			{
				if(mediaDirs == null || mediaDirs.Count == 0)
					return false;
				
				// The outer loop makes as many folder picks as there are folders, and the inner
				// loop as many file picks as the folder has files. In random mode a pick can
				// repeat, so not every folder or file is sure to be tried before false is
				// returned.
				for(int i = 0;i < mediaDirs.Count; i++)//for each folder
				{
					getNextFolderPath();
					if(folderPath != null && folderPath !="")
					{
						
						fileList =FileUtil.getMediaFiles(folderPath); 
						if(fileList==null || fileList.Count == 0)
							continue;
						
						// Sorting with FileInfoComparer fixes the order that sequential mode
						// walks.
						fileList.Sort(new FileInfoComparer());
						for(int j = 0;j < fileList.Count; j++)//for each file
						{
							getNextFilePath();//get next file
							if(filePath != null && filePath !=""  && File.Exists(filePath) && isValidFile())
							{
								return true;
							}
						}
					}
				}//for i
			 
				return false;

			}
			catch   
			{ 
				filePath = ""; 
				return false;
			} 
		}

		private void getNextFolderPath()
		{
			//get Next folder path
			try
			{
				// A single folder always gives index 0, without touching the random or sequential
				// state.
				if(mediaDirs.Count ==1)
				{
					lastFolderNo = 0;
				}
				else if(folderPlayMode.ToLower().Equals("random"))
				{
					//generate random play list
					Random r = new Random();
					int sel = r.Next(mediaDirs.Count);
					 

					// With more than three folders a repeat is redrawn. Example: with 6 folders
					// and sel equal to the last pick 4, 4 > 3, so r.Next(0, 3) gives 0 to 2; with
					// sel 1 the new pick comes from 2 to 5.
					if(sel == lastFolderNo && mediaDirs.Count > 3)//different folder from last
					{ 
						if(sel> mediaDirs.Count /2)
							sel = r.Next(0,sel-1);
						else
							sel = r.Next(sel+1, mediaDirs.Count);
						 
					}
					
					com.bramero.logging.Logger.info("MediaFolderListSlide getNextFolderPath(): random sel="+sel);
					
					lastFolderNo = sel;
				}
				else // sequential 
					lastFolderNo = ++lastFolderNo%mediaDirs.Count;

				
				// The folder's own play mode is taken with its path, so getNextFilePath uses the
				// mode of the folder just chosen.
				folderPath = ( (FolderInfo)mediaDirs[lastFolderNo]).FolderPath ;
				playMode = ( (FolderInfo)mediaDirs[lastFolderNo]).PlayMode ;
			}
			catch
			{ 
				folderPath ="";
			} 
		}

		
		private void getNextFilePath()
		{ 
			try
			{
				if(folderPath != null && folderPath !="")
				{ 
					// A single file always gives index 0 and leaves lastFileNo unchanged.
					if(fileList.Count==1)
					{
						fileIndex = 0;  
						
					}
					else
					{
						if(playMode.ToLower().Equals("random"))
						{
							//generate random play list
							Random r = new Random();
							fileIndex= r.Next(fileList.Count); 
							// Same repeat-avoiding rule as the folder pick, checked against
							// lastFileNo and applied only with more than three files.
							if(fileIndex == lastFileNo && fileList.Count > 3)//different file from last
							{ 
								if(fileIndex > fileList.Count /2)
									fileIndex = r.Next(0, fileIndex-1);
								else
									fileIndex = r.Next(fileIndex+1, fileList.Count);
							}
		 
					com.bramero.logging.Logger.info("MediaFolderListSlide getNextFilePath(): random sel="+fileIndex);
						}
						else // sequence
							fileIndex = ++fileIndex % fileList.Count;
						
				       lastFileNo = fileIndex;
					}
					filePath = ( (FileInfoUtil)fileList[fileIndex]).fileFullName ; 
				}
			}
			catch
			{ 
				filePath = "";
			} 
		}
		

		 

		/// <summary>
		/// Check 
		/// 1. is file type supported
		/// 2. the file bad content correct format to be played(quicktime,video, swf,fls , picture)
		/// 
		/// </summary>
		private bool isValidFile()
		{ 
			if(filePath == null || filePath =="") 
				return true;
			
			//checck file exist 
			if(File.Exists(filePath)) 
			{ 
				fileType = FileUtil.GetFileType(filePath);
				 
				//real media type
				if(fileType == FileUtil.VIDEO_FILE)
				{
					// The length is read here so getDuration and playVideo can compare it with the
					// slide duration.
					videoDuration = VideoInformation.getVideoDuration(filePath);
				}
				
				// Any type code above zero counts as playable.
				if(fileType > 0) //real media type
					return true;
			}
			  
			return false;
		}
		 
		/// <summary>
		/// for a video, the video length if it is to be used or is shorter than the slide duration,
		/// otherwise the slide duration
		/// </summary>
		/// <returns></returns>
		public override int getDuration()
		{
		   // Example with duration 30: a video of length 12 returns 12, and one of length 45
		   // returns 30 unless video_play_duration is "video_length", which returns 45. A video
		   // length of 0 falls back to 30.
		   if(fileType == FileUtil.VIDEO_FILE)
		   {
				//duration
				if(
					( (videoPlayDuration!=null && videoPlayDuration == "video_length") && videoDuration >0) 
					||
					(videoDuration >0 && duration > 0 && videoDuration < duration)
					)
					return videoDuration;
			   else
				   return duration;
				
		   }
			
		  return duration; 
		}
 
		/// <summary>
		/// Initialize slide, play next data if necessary
		/// </summary>
		protected override void init()
		{ 
			try
			{
				// Picks the file that play will show. When VideoPreload is on, the show is not
				// justOneSlide and a video was chosen, it is handed to loadNextFile ahead of play
				// with the same six arguments playVideo sends.
				badFile = !isNextValidFilePath();
				if (Player.VideoPreload)
				{
					if (!slideShow.justOneSlide && !badFile)
					{
						if (File.Exists(filePath) && File.Exists(filePath) && fileType == FileUtil.VIDEO_FILE)
						{
							ArrayList videoArgs = new ArrayList();

							videoArgs.Add(filePath);
							videoArgs.Add(scale);
							videoArgs.Add(loop.ToString());
							videoArgs.Add(sound.ToString());
							videoArgs.Add(volume.ToString());
							videoArgs.Add(balance.ToString());

							slideShow.loadNextFile("video", videoArgs);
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
			// stop clears filePath to empty, for which File.Exists is false, so a play without a
			// fresh init selects a new file here.
			if(!File.Exists(filePath))
				badFile =!isNextValidFilePath();
			
			if(!badFile && File.Exists(filePath))
			{  
				// Set before initFlash, because getFlashVars reads it after filePath may have been
				// swapped for the template.
				playedFilePath = filePath;
				badFile =false;
				
				//to play
				if(fileType == FileUtil.IMAGE_FILE) 
				{
					playImage();
				}
				else if(fileType == FileUtil.FLASH_FILE)
				{  
					initFlash();
					playFlash();
				} 
				else if(fileType == FileUtil.VIDEO_FILE)
				{
					playVideo(); 
				} 
			 
		        return true; 
			}
			else
			{ 
				badFile =true;
				return false;
			} 
		}
  
		/// <summary>
		/// stop current media 
		/// </summary>
		protected override void stop()
		{
			try
			{ 
				if(fileType == FileUtil.IMAGE_FILE) 
				{
					stopImage();
				}
				else if(fileType == FileUtil.FLASH_FILE)
				{ 
					stopFlash();
				} 
				else if(fileType == FileUtil.VIDEO_FILE)
				{
					stopVideo();
				} 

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
		
		#region play/stop image/flash/video
		
		private void playImage()
		{
			try
			{ 
				ArrayList pars = new ArrayList();
				pars.Add(filePath);
 
				pars.Add(scale);
				pars.Add(isAnimatedGIF.ToString());
				pars.Add("");
				pars.Add("0");
				pars.Add("0");
				pars.Add("0");

				// duration is added as an int, unlike the string arguments before it.
				pars.Add(duration); 
				
				slideShow.playFile("image", pars);
			}
			catch(Exception e)
			{
				com.bramero.logging.Logger.throwing(e); 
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
				com.bramero.logging.Logger.throwing(e); 
			}
		}
		
		private void initFlash()
		{  
			if(filePath!=null)
			{
				
				string contentType = FileUtil.getFileTypeHeader(filePath).ToLower();
				// FLV content is played through templates\template_flv_slide.swf, with the real
				// file passed in FlashVars and the resource folder as Base. Other flash files keep
				// their own path and whatever Base and FlashVars were last set.
				if(contentType.Contains("flv"))
				{
					Base =getResourcePath();
					FlashVars =getFlashVars();
                    filePath = Path.Combine(Path.Combine(getResourcePath(), "templates"), "template_flv_slide.swf");
				}
			}
		}
		 
		private string getFlashVars()
		{
			System.Text.StringBuilder sb =new System.Text.StringBuilder();

			sb.Append(@"url=" +getResourcePath()+@"\");
			sb.Append(@"&plkey="+player.LICENSE);
			sb.Append(@"&zwidth="+slideShow.Width);
			sb.Append(@"&zheight="+slideShow.Height);

			// Only the file path is URL-encoded; the resource path and sizes are appended as they
			// are.
			sb.Append(@"&file="+HttpUtility.UrlEncode(playedFilePath));//flv must url encode
		
			return sb.ToString(); 
		}
		
		private void playFlash()
		{
			try
			{ 
				ArrayList pars = new ArrayList();
				pars.Add(filePath);
				pars.Add(Base);
				pars.Add(FlashVars);
				pars.Add(template);
				slideShow.playFile("flash", pars);
			}
			catch(Exception e)
			{
				com.bramero.logging.Logger.throwing(e); 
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
				com.bramero.logging.Logger.throwing(e); 
			}
		}
		
		private void playVideo()
		{
			try
			{ 
				ArrayList pars = new ArrayList();
				pars.Add(filePath);
				pars.Add(scale);
				pars.Add(loop.ToString());
				pars.Add(sound.ToString());
				pars.Add(volume.ToString());
				pars.Add(balance.ToString());
				
				slideShow.playFile("video", pars);

				//set video duration as slide duration
				if(
					( (videoPlayDuration!=null&&  videoPlayDuration == "video_length") && videoDuration >0) 
					||
					(videoDuration >0 && duration > 0 && videoDuration < duration)
					)
				{
					 
				    slideShow.setVideoDurationAsSlideDuration(videoDuration);
				}

				
			}
			catch(Exception e)
			{
				com.bramero.logging.Logger.throwing(e); 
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
				com.bramero.logging.Logger.throwing(e); 
			}
		}
		
		#endregion
			
	}
}
