/*
 * Plays a pack of image, Flash and video files one after another within a single slide, each for
 * its own number of seconds. The constructor keeps the files that exist and, where a hash is
 * given, match it. init narrows them to those with a known type and a positive duration and
 * selects the first, and play starts a timer whose ticks call playNextFile. Each step starts the
 * chosen file, stops the previous one, rearms the timer for the new file's duration, then selects
 * and optionally preloads the following file, so nextFilePath holds the file after the one
 * playing.
 */
using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Web;

using com.bramero.playControls;
using com.bramero.util;
using com.bramero.logging;
 

namespace com.bramero.slides
{
    public class MediaPackSlide : Slide
    {
        public const string DELIM      = "|||";
        public const string SUCCESS = "1";
        public const string ERROR   = "0";

        private string playMode = "random";
        private int playTotalDuration = 1;
        private string scale = "no_scale";
	/// <summary>
	/// Indexes into existFileList of the file playing and of the one selected next. -1 means none
	/// yet, so the first sequential step lands on 0.
	/// </summary>
	private int fileIndex = -1;
	private int nextFileIndex = -1;
        private ArrayList fileList;
        private ArrayList existFileList;
        private string filePath;    //current loaded filepath from list
        private string nextFilePath;  //next file path from the list
        private string playedFilePath; //this is different from filePath b/c flv is played from flv_player.swf
        /// <summary>
        /// Index that a random pick is compared with in getNextFile; the sequential branch keeps it
        /// equal to the newly selected index.
        /// </summary>
        private int lastFileNo = 0;
        /// <summary>
        /// File type codes from FileUtil for the playing file and the next file; stopFile uses
        /// fileType to choose which player to stop.
        /// </summary>
        private int fileType;
        private int nextFileType;
        private bool isAnimatedGIF = false;

        private bool badFile      = false;
        /// <summary>
        /// Seconds for the most recently selected file; playNextFile turns this into the timer
        /// interval.
        /// </summary>
        private int playDuration = 0;
        private Timer nextFileTimer;
        private bool is_playing = false;
        private string imagePath ;
        private string videoPath ;

        //mediapack video props
        private bool loop         = true;
        private bool sound        = true;
        private int     volume       = 100;
        private int     balance      = 0; //0 is middle, 
        private string videoPlayDuration = "slot_duration";

        //flash ui
        private string FlashVars  = "";
        private string Base = "";

        public MediaPackSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
            : base(config, w, h, player, ss)
        {
            try
            {
                //check file exists, if not return with bad slide
                if (fileInfoList == null || fileInfoList.Count == 0)
                {
                    // A pack without file entries is marked bad and the rest of the setup is
                    // skipped, so fileList stays null.
                    badFile = true;
                    return;
                }

                playMode = (string)fields["play_mode"];
                videoPlayDuration = (string)fields["video_play_duration"];

                string strVal = (string)fields["loop"];
                if (strVal == "false")
                    loop = false;

                strVal = (string)fields["sound"];
                if (strVal == "false")
                    sound = false;

                strVal = (string)fields["volume"];
                if (strVal != null && strVal.Length > 0)
                    volume = int.Parse(strVal);

                // Balance is stored multiplied by 1000, so a configured -5 reaches the video
                // player as -5000. A non-numeric volume or balance throws, and the outer catch
                // ends the setup there, leaving fileList null.
                strVal = (string)fields["balance"];
                if (strVal != null && strVal.Length > 0)
                    balance = int.Parse(strVal) * 1000;

                // Only the exact values "proportional" and "exactfit" change the scale; anything
                // else, including a missing field, leaves "no_scale".
                if ((string)fields["scale"] != "no_scale")
                {
                    if ((string)fields["scale"] == "proportional")
                        scale = "proportional";
                    else if ((string)fields["scale"] == "exactfit")
                        scale = "exactfit";
                }

                fileList = new ArrayList();
                int nPlayDuration  = 0;
                string strPlayDuration = "";
                playTotalDuration = 0;
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    try
                    {
                        BrameroFileInfo fileInfo = (BrameroFileInfo)fileInfoList[i];
                        if (fileInfo != null)
                        {
                            // Entry paths are relative to the slide's resource folder.
                            string validFilePath = Path.Combine(getResourcePath(), fileInfo.FilePath);
                            if (File.Exists(validFilePath))
                            {
                                //The code compares the two hash values
                                //Played file is not corresponded with hashvalue
                                //The code doesn't play the file
                                if (fileInfo.HashValue == null || fileInfo.HashValue == "" ||
                                    fileInfo.HashValue == DssHashFile.getFileHashValue(validFilePath))
                                {
                                    try
                                    {
                                        // Durations are looked up by position in the original
                                        // entry list, so file3_duration belongs to the third entry
                                        // even when an earlier entry was skipped. Missing, empty
                                        // or non-numeric values default to 43200 seconds.
                                        strPlayDuration = (string)fields["file" + (i + 1) + "_duration"];
                                        if (strPlayDuration == null || strPlayDuration == "")
                                        {
                                            nPlayDuration = 43200;
                                        }
                                        else
                                            nPlayDuration = int.Parse(strPlayDuration);
                                    }
                                    catch
                                    {
                                        nPlayDuration = 43200;
                                    }

                                    // The constructor's total counts every file accepted here;
                                    // init recomputes it from the files that also pass the type
                                    // and duration checks.
                                    FileInfoUtil info = new FileInfoUtil(new FileInfo(validFilePath));
                                    info.fileDuration = nPlayDuration;
                                    playTotalDuration += nPlayDuration;
                                    fileList.Add(info);
                                }
                            }
                        }
                    }
                    catch (Exception te)
                    {
                        Logger.severe("[MEDIAPACKSLIDE]Get file: " + te.Message);
                    }
                }

                BadSlide = badFile;
            }
            catch { }
        }

        private void getExistFileList()
        {
            try
            {
                // Keeps entries whose file still exists and that have a positive duration and a
                // positive type code. If fileList was never built, the loop throws and
                // existFileList becomes null, which init treats as nothing to play.
                this.existFileList = new ArrayList();

                foreach (FileInfoUtil fileInfo in fileList)
                {
                    if (fileInfo != null)
                    {
                        if (File.Exists(fileInfo.fileFullName)
                            && fileInfo.fileDuration > 0
                            && fileInfo.fileType > 0
                            )
                        { 
                            this.existFileList.Add(fileInfo); 
                        }
                    }
                }
            }
            catch 
            {
                this.existFileList = null;
            }
        }

        //gets the next file from the existing file list
        //When there is no file, the next file path is empty
        private void getNextFile()
        {
            try
            {
                if (existFileList.Count > 0)
                {
                    #region updated index for next file
                    // With one file the index is fixed at 0, whatever the play mode.
                    if (existFileList.Count == 1)
                    {
                        nextFileIndex = 0;
                    }
                    else
                    {
                        // Random mode draws an index. When the draw equals lastFileNo and more
                        // than three files exist, it draws again from one side of it. Example with
                        // 6 files: a draw of 4 (above 6/2) is replaced by a draw from 0 to 2, and
                        // a draw of 1 by one from 2 to 5.
                        if (playMode.ToLower().Equals("random"))
                        {
                            Random random = new Random();
                            nextFileIndex = random.Next(existFileList.Count);
                            //ensure that last file is not played again
                            if (nextFileIndex == lastFileNo && existFileList.Count > 3)
                            {
                                if (nextFileIndex > existFileList.Count / 2)
                                    nextFileIndex = random.Next(0, nextFileIndex - 1);
                                else
                                    nextFileIndex = random.Next(nextFileIndex + 1, existFileList.Count);
                            }

                            Logger.info("MediaPackSlide getNextFilePath(): random index="+nextFileIndex);
                        }
                        else
                        {
                            // Sequential mode cycles through the list; with three files it goes 0,
                            // 1, 2, 0 from the initial -1.
                            nextFileIndex = (nextFileIndex + 1) % existFileList.Count;
                            lastFileNo = nextFileIndex; //b/c next is called from playNextFile
                        }
                    }
                    #endregion updated index for next file

                    FileInfoUtil fileInfo = (FileInfoUtil)existFileList[nextFileIndex];
                    nextFilePath = fileInfo.fileFullName;
                    // The duration is taken at selection time. playNextFile reads it for the timer
                    // before selecting the following file, which overwrites it.
                    playDuration = fileInfo.fileDuration;

                    getValidFile(fileInfo);
                }
                else
                    nextFilePath = "";//invalid file to indicate no file
            }
            catch 
            { 
                nextFilePath = ""; //invalid file to indicate no file
            }
        }

        private void getValidFile(FileInfoUtil fileInfo)
        {
            nextFileType = fileInfo.fileType;
        }

        /// <summary>
        /// Returns the shorter of the pack's total and the slide's own duration, in milliseconds;
        /// file durations are in seconds, hence the factor 1000. Example: files of 10 and 20
        /// seconds give 30000, and a slot of 20000 returns 20000.
        /// </summary>
        public override int getDuration()
        {
            if (playTotalDuration * 1000 > duration)
            {
                return duration;
            }

            return playTotalDuration * 1000;
        }

        protected override void init()
        {
            try
            {
                // The total is recounted from the files that pass getExistFileList, so files that
                // vanished since construction no longer count. With none left it stays 0, and play
                // will refuse to start.
                playTotalDuration = 0;
                getExistFileList();
                if (existFileList == null || existFileList.Count == 0)
                {
                    return;
                }

                foreach (FileInfoUtil fileInfo in existFileList)
                {
                    playTotalDuration += fileInfo.fileDuration;
                }

                // Resetting the indices makes each showing of the slide restart the sequential
                // order from the first file.
                fileIndex = -1;
                nextFileIndex = -1;
                filePath = "";
                nextFilePath = "";
                playDuration = 0;
                getNextFile();

                //Dont load video for one slide set - but important otherwise black video shows
                if (Player.VideoPreload &&
                     !slideShow.justOneSlide &&
                     File.Exists(nextFilePath) &&
                     nextFileType == FileUtil.VIDEO_FILE)
                {
                    // Same six arguments, in the same order, as playVideo passes; the slide show's
                    // video player reads them by position.
                    ArrayList args = new ArrayList();
                    args.Add(nextFilePath);
                    args.Add(scale);
                    args.Add(loop.ToString());
                    args.Add(sound.ToString());
                    args.Add(volume.ToString());
                    args.Add(balance.ToString());

                    this.slideShow.loadNextFile("video", args);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[MEDIAPACKSLIDE]init: " + e.Message);
            }

        }

	/// <summary>
	/// Refuses to start when init found no playable file or the total is 0. Otherwise the first
	/// file plays at once and the timer handles the rest.
	/// </summary>
	protected override bool play()
	{
            //for empty mediapack
            if (existFileList != null && existFileList.Count > 0 && playTotalDuration > 0)
            {
                nextFileTimer = new Timer();
                nextFileTimer.Tick += new EventHandler(nextFileTimer_Tick);
                playNextFile();
                return true;
            }
            return false;
	}
	
	protected override void stop()
	{
            // The timer is disabled and discarded before the current file is stopped, so no late
            // tick can start another file afterwards.
            if (nextFileTimer != null)
            {
                nextFileTimer.Enabled = false;
                nextFileTimer.Dispose();
                nextFileTimer = null;
            }
            stopFile();
            is_playing = false;
	}
	
	protected override string pause()
	{
            return null;
	}

	private void nextFileTimer_Tick(Object sender, EventArgs e)
	{
            playNextFile();
	}

        //play nextFile and get the next file to play. Can have an invalid file to close previous one
        private void playNextFile()
        {
            try
            {
                //disable timer
                if (nextFileTimer != null)
                    nextFileTimer.Enabled = false;

                // The timer was disabled above, so no tick runs during the switch. nextFilePath
                // can be empty after a failed selection or can name a file deleted since, and in
                // that case a fresh selection is made first.
                if (!File.Exists(nextFilePath))
                    getNextFile();

                if (File.Exists(nextFilePath))
                {
                    // The new file starts before the previous one is stopped. stopFile still sees
                    // the previous file's path and type because they are shifted only afterwards.
                    playFile();
                }
                
                if(File.Exists(filePath))
                {
                    stopFile();
                }  
                
                // The selected file becomes the current one; from here on, filePath and fileType
                // describe what is playing.
                fileIndex = nextFileIndex;
                filePath = nextFilePath;
                fileType = nextFileType;

                if (nextFileTimer == null)
                    nextFileTimer = new Timer();
                if (nextFileTimer != null)
                {
                    // playDuration still belongs to the file just started, since the next
                    // selection happens below; 15 seconds gives an interval of 15000 ms.
                    nextFileTimer.Interval = playDuration * 1000;
                    nextFileTimer.Enabled = true; //gets a new file path
                }


                //get the next file - preload if next file is a video
                getNextFile();
                // The following file is chosen now so the next tick can play it straight away, and
                // it is preloaded when it is a video, under the same conditions as in init.
                if (Player.VideoPreload &&
                    !slideShow.justOneSlide &&
                     File.Exists(nextFilePath) &&
                     nextFileType == FileUtil.VIDEO_FILE)
                {
                    ArrayList args = new ArrayList();
                    args.Add(nextFilePath);
                    args.Add(scale);
                    args.Add(loop.ToString());
                    args.Add(sound.ToString());
                    args.Add(volume.ToString());
                    args.Add(balance.ToString());

                    this.slideShow.loadNextFile("video", args);
                }
            }
            catch { }
        }

	private void playFile()
	{
            // Plays only while the slide is not marked bad and the file exists. A missing file
            // sets badFile, after which every later call skips playback.
            if (badFile == false && System.IO.File.Exists(nextFilePath))
            {
                // The real media path is recorded before initFlash may replace nextFilePath with
                // the FLV template; getFlashVars reads it from here.
                playedFilePath = nextFilePath; //empty for images

                badFile = false; //Image Size Zero
                if (nextFileType == FileUtil.IMAGE_FILE)
                {
                    playImage();
                }
                else if (nextFileType == FileUtil.FLASH_FILE)
                {
                    //FLV player flashvars only works without object tag
                    initFlash();
                    playFlash();
                }
                else if (nextFileType == FileUtil.VIDEO_FILE)
                {
                    playVideo();
                }

                this.is_playing = true;
            }
            else
                badFile = true;
	}
	
	private void stopFile()
	{
            try
            {
                if (fileType == FileUtil.IMAGE_FILE)
                {
                    stopImage();
                }
                else if (fileType == FileUtil.FLASH_FILE)
                {
                    stopFlash();
                }
                else if (fileType == FileUtil.VIDEO_FILE)
                {
                    stopVideo();
                }
            }
            catch { }
        }

	private void playImage()
	{
            try
            {
                // Positional arguments for the slide show's image player; the last one is the
                // whole slide's duration, not the file's own.
                ArrayList args = new ArrayList();
                args.Add(nextFilePath);
                args.Add(scale);
                args.Add(isAnimatedGIF.ToString());
                args.Add("");
                args.Add("0");
                args.Add("0");
                args.Add("0");
                args.Add(duration);

                this.slideShow.playFile("image", args);
            }
            catch (Exception e)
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
            catch (Exception e)
            {
                Logger.throwing(e);
            }
	}

	/// <summary>
	/// Content whose header identifies it as FLV is played through a template player from the
	/// resource folder: the base folder and FlashVars are set, and nextFilePath is switched to the
	/// template. As a result, filePath later names the template rather than the media file.
	/// </summary>
	private void initFlash()
	{
            if (nextFilePath != null)
            {
                string fileType = FileUtil.getFileTypeHeader(nextFilePath).ToLower();

                if (fileType.Contains("flv"))
                {
                    Base = getResourcePath();
                    FlashVars = getFlashVars();

                    nextFilePath = Path.Combine(Path.Combine(getResourcePath(), "templates"), "template_flv_slide.swf");
                }
            }
	}

        private string getFlashVars()
        {
            System.Text.StringBuilder sFlashVars = new System.Text.StringBuilder();
            // Builds a query string such as url=<resource
            // folder>\&plkey=<license>&zwidth=800&zheight=600&file=<encoded path>, with only the
            // media path URL-encoded.
            sFlashVars.Append("url=" + getResourcePath() + "\\");
            sFlashVars.Append("&plkey=" + player.LICENSE);
            sFlashVars.Append("&zwidth=" + slideShow.Width);
            sFlashVars.Append("&zheight=" + slideShow.Height);
            sFlashVars.Append("&file=" + HttpUtility.UrlEncode(playedFilePath));

            return sFlashVars.ToString(); 
        }

	private void playFlash()
	{
            try
            {
                // Path (the template for FLV), base folder, FlashVars and the slide's template
                // value, read by the Flash player in this order.
                ArrayList args = new ArrayList();
                args.Add(nextFilePath);
                args.Add(Base);
                args.Add(FlashVars);
                args.Add(template);

                this.slideShow.playFile("flash", args);
            }
            catch (Exception e)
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
            catch (Exception e)
            {
                Logger.throwing(e);
            }
	}


	private void playVideo()
	{
            try
            {
                // Keep these six arguments identical to the preload lists in init and
                // playNextFile, so a preloaded video matches the one played.
                ArrayList args = new ArrayList();
                args.Add(nextFilePath);
                args.Add(scale);
                args.Add(loop.ToString());
                args.Add(sound.ToString());
                args.Add(volume.ToString());
                args.Add(balance.ToString());
                
                this.slideShow.playFile("video", args);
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
            catch (Exception e)
            {
                Logger.throwing(e);
            }
	}


    }
}
