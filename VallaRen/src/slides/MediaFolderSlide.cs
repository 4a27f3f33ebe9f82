/*
 * Plays one file at a time, picked from a media folder under the slide's resource path, and
 * handles images, Flash and video by handing a positional parameter list to the slide show. The
 * constructor reads playback settings from the slide fields. init rescans the folder and picks a
 * playable file in random or sequential order; for video with preloading enabled, it also asks the
 * show to load that file ahead. play plays the picked file and picks again if the file no longer
 * exists, while stop clears the path so the next play picks a fresh file. For video, the detected
 * length can replace the slide's configured duration.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using com.bramero.logging;
using AxShockwaveFlashObjects;
using System.Text;
using System.Web;
using com.bramero.util;

using Microsoft.DirectX.AudioVideoPlayback;

namespace com.bramero.slides
{
	/// <summary>
	/// Summary description for MediaFolderSlide.
	/// </summary>
	public class MediaFolderSlide:Slide
	{
        /// <summary>
        /// Index of the previous pick, used in random mode to avoid showing the same file twice in
        /// a row; in sequential mode it just mirrors fileIndex.
        /// </summary>
        private int lastFileNo = 0;
        private String folderPath;
        private String mediaDir;
        private ArrayList fileList;
        public String filePath;
        public String playedFilePath;
        /// <summary>
        /// Starts at -1 so the first sequential pick is (-1 + 1) % Count = 0, the first file in
        /// sorted order.
        /// </summary>
        private int fileIndex = -1;
        private String playMode = "random";
        private int fileType;
        private bool badFile = false;
        private bool isAnimatedGIF = false;
        private System.Drawing.Size videoSize = new System.Drawing.Size(1, 1);
        private int videoDuration;
        private String scale = "no_scale";
        private bool loop = true;
        private bool sound = true;
        private int volume = 100;
        private int balance = 0;

        /// <summary>
        /// Overwritten by the constructor with the "video_play_duration" field, which may be null;
        /// only the value "video_length" changes behavior, in getDuration and playVideo.
        /// </summary>
        private string videoPlayDuration = "slot_duration";

        private string FlashVars = "";
        private string Base = "";

        public MediaFolderSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
        {
            mediaDir = (String) fields["media_dir"];
            // With no media directory, badFile is set and every other setting keeps its default.
            if(mediaDir == null || mediaDir.Equals(""))
            {
                badFile = true;
                return;
            }
            folderPath = base.getResourcePath() + "/" + mediaDir;
            playMode = (String)fields["play_mode"];
            videoPlayDuration = (String)fields["video_play_duration"];
            if(playMode == null || playMode.Equals(""))
            {
                playMode = "random";
            }
            // loop and sound default to true, and only a "false" value turns them off.
            if((String)fields["loop"] == "false")
            {
                loop = false;
            }
            if((String)fields["sound"] == "false")
            {
                sound = false;
            }
            String strVolume = (String)fields["volume"];
            if(strVolume != null && strVolume.Length >0)
            {
                // int.Parse throws FormatException on a non-numeric value, and nothing here
                // catches it, so the constructor fails.
                volume = int.Parse(strVolume);
            }

            strVolume = (String)fields["balance"];
            if(strVolume != null && strVolume.Length >0)
            {
                // The configured balance is multiplied by 1000 before being passed on, so "-5"
                // becomes -5000 and "10" becomes 10000.
                balance = int.Parse(strVolume) * 1000;
            }
            
            // Only "proportional" and "exactfit" change the scale; a missing or any other value
            // leaves "no_scale".
            if((String)fields["scale"] != "no_scale")
            {
                if((String)fields["scale"] == "proportional")
                {
                    scale = "proportional";
                }
                else if((String)fields["scale"] == "exactfit")
                {
                    scale = "exactfit";
                }
            }
            // Reached only after a media directory was found, so badFile is still false here.
            BadSlide = badFile;
        }

        /// <summary>
        /// Rescans the folder on every call, so files added or removed since the last slide are
        /// seen, and sorts with FileInfoComparer so sequential mode follows a fixed order. It makes
        /// at most fileList.Count picks and returns true on the first pick that exists and that
        /// isValidFile accepts. That check also leaves fileType, and for video videoDuration, set
        /// for the chosen file. Any exception clears filePath and returns false.
        /// </summary>
        private bool isNextValidFilePath()
        {
            try
            {
                if(folderPath == null || folderPath.Equals(""))
                {
                    return false;
                }
                fileList = FileUtil.getMediaFiles(folderPath);
                if(fileList == null || fileList.Count == 0)
                {
                    return false;
                }
                fileList.Sort(new FileInfoComparer());
                for (int i = 0; i < fileList.Count; i++)
                {
                    getNextFilePath();
                    if (filePath != null &&
						!filePath.Equals("") &&
						File.Exists(filePath) &&
						isValidFile())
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
		
        /// <summary>
        /// Sets filePath from fileIndex, which is advanced according to play_mode: "random" in any
        /// letter case draws at random, and any other value steps sequentially. Any failure, such
        /// as a null list, leaves filePath empty.
        /// </summary>
        private void getNextFilePath()
        {
            try
            {
                // With a single file, that file is always chosen and lastFileNo is left as it was.
                if(fileList.Count == 1)
                {
                    fileIndex = 0;
                }
                else
                {
                    
                    if(playMode.ToLower().Equals("random"))
                    {
                        Random r = new Random();
                        fileIndex = r.Next(fileList.Count);
                        // A repeat of the last pick is redrawn only when there are more than 3
                        // files, from the other side of the list. With 6 files and a repeated 4
                        // (above 6/2 = 3), the redraw is r.Next(0, 3), giving 0 to 2; a repeated 2
                        // redraws from r.Next(3, 6), giving 3 to 5.
                        if(fileIndex == lastFileNo && fileList.Count > 3)//dont want the same file
                        {
                            if(fileIndex > fileList.Count/2)
                            {
                                fileIndex = r.Next(0,fileIndex-1);
                            }
                            else
                            {
                                fileIndex = r.Next(fileIndex+1, fileList.Count);
                            }
                        }
                        Logger.info("MediaListSlide getNextFilePath(): random sel=" + fileIndex);
                    }
                    else
                    {
                        // Wraps around, so with 3 files the order from the start is 0, 1, 2, 0, 1
                        // and so on.
                        fileIndex = (fileIndex += 1) % fileList.Count;
                    }
                    lastFileNo = fileIndex;
                }
                filePath = ((FileInfoUtil)fileList[fileIndex]).fileFullName;
            }
            catch
            {
                filePath = "";
            }
        }

        /// <summary>
        /// Returns true for an empty path, which callers rule out beforehand. fileType comes from
        /// FileUtil.GetFileType, and any value above 0 counts as playable; videoDuration is read
        /// only for video files.
        /// </summary>
        private bool isValidFile()
        {
            if(filePath == null || filePath.Equals(""))
            {
                return true;
            }
            if(File.Exists(filePath))
            {
                fileType = FileUtil.GetFileType(filePath);
                if(fileType == FileUtil.VIDEO_FILE)
                {
                    videoDuration = VideoInformation.getVideoDuration(filePath);
                }
                if(fileType > 0)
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

        /// <summary>
        /// For video, returns the detected length when the play duration is "video_length", or when
        /// the video is shorter than a positive configured duration. With duration 30 and video
        /// length 12 the result is 12; with length 45 it is 30, or 45 under "video_length". An
        /// unknown length (0 or less) always falls back to the configured duration.
        /// </summary>
        public override int getDuration()
        {
            if(fileType == FileUtil.VIDEO_FILE)
            {
                if((videoPlayDuration != null && videoPlayDuration == "video_length" && videoDuration > 0) ||
                   (videoDuration > 0 && this.duration >0 && videoDuration < this.duration) )
                {
                    return videoDuration;
                }
                else
                {
                    return this.duration;
                }
            }
            else
            {
                return this.duration;
            }
        }

        protected override void init()
        {
            try
            {
                // Each init picks a new file, and badFile records whether a playable one was
                // found.
                badFile = !isNextValidFilePath();
                // Preloading happens only when it is enabled globally, the show is not flagged as
                // having just one slide, and the pick is a video. The parameter order matches
                // playVideo, and exceptions are swallowed so a failed preload does not stop the
                // slide.
                if(Player.VideoPreload && !this.slideShow.justOneSlide && !badFile 
                        && File.Exists(filePath)
                        && File.Exists(filePath)
                        && (fileType == FileUtil.VIDEO_FILE)
                        )
                {
                    ArrayList param = new ArrayList();
                    param.Add(filePath);
                    param.Add(scale);
                    param.Add(loop.ToString());
                    param.Add(sound.ToString());
                    param.Add(volume.ToString());
                    param.Add(balance.ToString());
                    slideShow.loadNextFile("video", param);
                }
            }
            catch{}
        }

        protected override bool play()
        {
            // stop empties filePath, so a play without a fresh init picks the next file here; a
            // file deleted since init is replaced the same way.
            if (!File.Exists(filePath))
            {
                badFile = !isNextValidFilePath();
            }

            if (!badFile && File.Exists(filePath))
            {
                // Keeps the real media path, because initFlash may replace filePath with the FLV
                // wrapper template and getFlashVars reads this field.
                playedFilePath = filePath;
                badFile = false;
                if(fileType == FileUtil.IMAGE_FILE)
                {
                    playImage();
                }
                else if(fileType == FileUtil.FLASH_FILE)//swf  file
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
            // No playable file was found; false tells the caller the slide did not play.
            badFile = true;
            return false;
        }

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
                // Clearing the path makes the next play pick a new file.
                filePath = "";
            }
            catch{}
        }

        /// <summary>
        /// Pausing returns null on every call.
        /// </summary>
        protected override String pause()
        {
            return null;
        }

        //helper methods ===================

        private void playImage()
        {
            try
            {
           
				// Positional list: path, scale, animated-GIF flag, an empty string, three "0"
				// strings, then the duration as an int rather than a string.
				ArrayList param = new ArrayList();
                param.Add(filePath);
                param.Add(scale);
                param.Add(isAnimatedGIF.ToString());
                param.Add("");
                param.Add("0");
                param.Add("0");
                param.Add("0");
                param.Add(this.duration);
                slideShow.playFile("image", param);			
            }
            catch (Exception ex)
            {
                Logger.throwing(ex);
            }
        }

        private void stopImage()
        {
            try
            {
                slideShow.stopFile("image");
            }
            catch (Exception ex)
            {
                Logger.throwing(ex);
            }
        }

        private void initFlash()
        {
            if(filePath != null)
            {
                // This local string holds the detected header text and hides the fileType field
                // within this method.
                String fileType = com.bramero.util.FileUtil.getFileTypeHeader(filePath).ToLower();
                // An FLV is not played directly: the resource path becomes Base, FlashVars carry
                // the real file, and filePath is swapped for the wrapper template in the resource
                // path's templates folder. Other Flash files leave Base and FlashVars as they
                // were.
                if(fileType.Contains("flv"))
                {
                    Base = base.getResourcePath();
                    FlashVars = getFlashVars();

                    // run the Flash FLV Display Component wrapper
                    filePath = Path.Combine(Path.Combine(base.getResourcePath(), "templates"), "template_flv_slide.swf");
                }                
            }
        }

        /// <summary>
        /// Builds a query string such as url=&lt;resource
        /// path&gt;\&amp;plkey=&lt;license&gt;&amp;zwidth=800&amp;zheight=600&amp;file=&lt;encoded
        /// path&gt;. Only the file value is URL-encoded, and it comes from playedFilePath, which
        /// play sets before initFlash runs.
        /// </summary>
        private String getFlashVars()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("url=" + base.getResourcePath() + "\\");
            sb.Append("&plkey=" + base.player.LICENSE);
            
            sb.Append("&zwidth=" + slideShow.Width);
            sb.Append("&zheight=" + slideShow.Height);

            sb.Append("&file=" + HttpUtility.UrlEncode(playedFilePath));

            return sb.ToString();
        }

        private void playFlash()
        {
            try
            {
                ArrayList param = new ArrayList();
                // filePath is the wrapper template for FLV input and the original file otherwise;
                // template is inherited, not set here.
                param.Add(filePath);
                param.Add(Base);
                param.Add(FlashVars);
                param.Add(template);
                slideShow.playFile("flash", param);
            }
            catch (Exception ex)
            {
                Logger.throwing(ex);
            }            
        }


        private void stopFlash()
        {
            try
            {
                slideShow.stopFile("flash");
            }
            catch (Exception ex)
            {
                Logger.throwing(ex);
            }
        }

        private void playVideo()
        {
            try
            {
                ArrayList param = new ArrayList();
                param.Add(filePath);
                param.Add(scale);
                param.Add(loop.ToString());
                param.Add(sound.ToString());
                param.Add(volume.ToString());
                param.Add(balance.ToString());

                slideShow.playFile("video", param);

                // Same test as getDuration: when the video length is used as the slide duration,
                // the show is also given videoDuration.
                if((videoPlayDuration != null && videoPlayDuration == "video_length" && videoDuration > 0) ||
                   (videoDuration > 0 && this.duration >0 && videoDuration < this.duration) )
                {
                    slideShow.setVideoDurationAsSlideDuration(videoDuration);
                }
            }
            catch (Exception ex)
            {
                Logger.throwing(ex);
            }
        }

        private void stopVideo()
        {
            try
            {
                slideShow.stopFile("video");
            }
            catch (Exception ex)
            {
                Logger.throwing(ex);
            }
        }
    }
}
