/*
 * Plays video files from a folder as a slide. The constructor resolves the folder and reads
 * playback options from the slide's fields. init and getDuration load and sort the file list, and
 * play starts the first file. getNextFilePath picks each file in order or at random, isValidFile
 * checks it, and playVideo and stopVideo pass it to the slide show. In "multiple" modes a Windows
 * Forms timer moves to the next file after each video's length, and SetDuration reports the
 * lengths back to the slide show. Each choice fills the next-file fields first, which are then
 * copied into the current-file fields.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using com.bramero.util;
using com.bramero.logging;
using System.Drawing;
using System.Threading;
using System.Web;

namespace com.bramero.slides
{
    public class VideoFolderSlide : Slide
    {
        /// <summary>
        /// Both indexes start at -1 so the first sequential step in getNextFilePath lands on index
        /// 0.
        /// </summary>
        private int fileIndex = -1;
        private int nextFileIndex = -1;
        /// <summary>
        /// Index of the previous pick. The random branch rerolls when it draws this index again. It
        /// defaults to 0, so with more than three files a first random draw of 0 is rerolled too.
        /// </summary>
        private int lastFileNo;
        private String folderPath;
        private String mediaDir;
        private ArrayList fileList;
        private String filePath;
        private String nextFilePath;
        private String playedFilePath;
        private int fileType;
        private int nextFileType;

        //internal variables
        private int playDuration;
        /// <summary>
        /// Running total of the lengths of the videos played since play was last called.
        /// SetDuration compares it against the slot duration in "multiple" modes.
        /// </summary>
        private int playTotalDuration;

        private System.Windows.Forms.Timer nextFileTimer;
        private String playMode = "random";
        private FieldOption fieldOption;
        private OrderOption orderOption;
        /// <summary>
        /// Held for the slide show's video size. Every value passed to the player is built in
        /// playVideo.
        /// </summary>
        private System.Drawing.Size videoSize = new System.Drawing.Size(1, 1);
        /// <summary>
        /// Stays "no_scale" unless scale_mode is "true" (proportional) or "exactfit". A value of
        /// "false" also keeps "no_scale".
        /// </summary>
        private string scale = "no_scale";
        private bool loop = true;
        private bool sound = true;
        private int volume = 100;
        private int videoDuration;
        private int balance = 0;
        /// <summary>
        /// Either the default "slot_duration" or "video_length". Only "video_length" changes
        /// durations, in getDuration and SetDuration. A missing field leaves it null, which simply
        /// matches neither value.
        /// </summary>
        private string videoPlayDuration = "slot_duration";
        private bool badFile;

        public VideoFolderSlide(System.Xml.XmlElement config, int w, int h, Player player, SlideShow ss)
            : base(config, w, h, player, ss)
        {
            mediaDir = (String)fields["video_folder"];
            // With no folder configured, construction stops here and every later option keeps its
            // default.
            if (mediaDir == null || mediaDir == "")
            {
                this.badFile = true;
                return;
            }

            // The folder is tried in this order: the raw value, its URL-decoded form, the raw
            // value under the resource path, then the decoded value under the resource path. The
            // first that exists wins.
            if (Directory.Exists(mediaDir))
            {
                folderPath = mediaDir;
            }
            else
            {
                folderPath = HttpUtility.UrlDecode(mediaDir);
            }

            if (!Directory.Exists(folderPath))
            {
                folderPath = this.getResourcePath() + "/" + mediaDir;
            }

            if (!Directory.Exists(folderPath))
            {
                folderPath = this.getResourcePath() + "/" + HttpUtility.UrlDecode(mediaDir);
            }

            if (!Directory.Exists(folderPath))
            {
                this.badFile = true;
                return;
            }

            // An empty option becomes "single_random". Random modes fall to the default case, so
            // fieldOption and orderOption keep their initial values for them.
            playMode = (String)fields["video_play_option"];
            if (playMode == null || playMode == "")
            {
                playMode = "single_random";
            }
            switch (playMode)
            {
                case "single_alphabetical":
                case "multiple_alphabetical":
                    fieldOption = FieldOption.FileName;
                    orderOption = OrderOption.Ascending;
                    break;
                case "single_alphabetical_descend":
                case "multiple_alphabetical_descend":
                    fieldOption = FieldOption.FileName;
                    orderOption = OrderOption.Descending;
                    break;
                case "single_last_modified":
                case "multiple_last_modified":
                    fieldOption = FieldOption.LastModifiedTime;
                    orderOption = OrderOption.Ascending;
                    break;
                case "single_last_modified_descend":
                case "multiple_last_modified_descend":
                    fieldOption = FieldOption.LastModifiedTime;
                    orderOption = OrderOption.Descending;
                    break;
                default:
                    break;
            }
            videoPlayDuration = (String)fields["video_play_duration"];

            // loop and sound change only on the exact strings "true" or "false". Any other value
            // keeps the default of true.
            if ((string)fields["loop"] == "true")
            {
                loop = true;
            }
            else if ((string)fields["loop"] == "false")
            {
                loop = false;
            }
            if ((string)fields["sound"] == "true")
            {
                sound = true;
            }
            else if ((string)fields["sound"] == "false")
            {
                sound = false;
            }
            string volumeStr = (String)fields["audio_volume"];
            if (volumeStr != null && volumeStr.Length > 0)
            {
                // Int32.Parse throws on non-numeric text, and nothing here catches it, so the
                // exception leaves the constructor.
                volume = Int32.Parse(volumeStr);
            }
            volumeStr = (String)fields["balance"];
            if (volumeStr != null && volumeStr.Length > 0)
            {
                // The configured balance is multiplied by 1000 before it goes to the player, so
                // "2" becomes 2000.
                balance = Int32.Parse(volumeStr) * 1000;
            }
            String sm = (String)fields["scale_mode"];
            if (sm != "false")
            {
                if (sm == "true")
                {
                    scale = "proportional";
                }
                else if (sm == "exactfit")
                {
                    scale = "exactfit";
                }

            }
            this.BadSlide = this.badFile;
        }
        /// <summary>
        /// Rebuilds fileList from the folder each time it is called, using the sort field and order
        /// chosen in the constructor, then sorts it again with FileInfoComparer. Any exception
        /// leaves fileList null, and callers treat that as an empty folder.
        /// </summary>
        private void getVideoList()
        {
            try
            {
                if (fileList != null)
                {
                    fileList.Clear();
                    fileList = null;
                }
                if (this.folderPath != null && this.folderPath != "" && Directory.Exists(this.folderPath))
                {
                    fileList = FileUtil.getVideoFiles(this.folderPath, this.fieldOption, this.orderOption);
                    if (fileList != null)
                    {
                        fileList.Sort(new FileInfoComparer());
                    }
                }
            }
            catch (Exception e)
            {
                fileList = null;
            }
        }

        /// <summary>
        /// Makes at most fileList.Count attempts, each asking getNextFilePath for a candidate. It
        /// returns true on the first candidate that exists and passes isValidFile. In random mode
        /// the attempts can repeat files, so some may never be tried.
        /// </summary>
        private bool getNextValidFilePath()
        {
            try
            {
                if (fileList == null || fileList.Count == 0)
                {
                    return false;
                }
                for (int i = 0; i < fileList.Count; i++)
                {
                    this.getNextFilePath();
                    if (this.nextFilePath != null && this.nextFilePath != "" && File.Exists(this.nextFilePath) && isValidFile())
                    {
                        return true;
                    }
                }

            }
            catch (Exception e)
            {
                nextFilePath = "";
            }
            return false;
        }
        private void getNextFilePath()
        {
            try
            {
                if (fileList == null || fileList.Count == 0)
                {
                    nextFilePath = "";
                    return;
                }
                // With a single file it is always index 0, and lastFileNo is not updated.
                if (fileList.Count == 1)
                {
                    this.nextFileIndex = 0;
                }
                else
                {
                    if (playMode.ToLower().Contains("random"))
                    {
                        Random rnd = new Random();
                        this.nextFileIndex = rnd.Next(fileList.Count);
                        // On a repeat with more than three files, the code redraws from the other
                        // side of the list. Example with 10 files: a repeat of 7 (above 10/2)
                        // redraws from Next(0, 6), giving 0 to 5. A repeat of 3 redraws from
                        // Next(4, 10), giving 4 to 9. With three or fewer files a repeat is kept.
                        if (this.nextFileIndex == this.lastFileNo)
                        {
                            if (this.fileList.Count > 3)
                            {
                                if (this.nextFileIndex > this.fileList.Count / 2)
                                {
                                    this.nextFileIndex = rnd.Next(0, this.nextFileIndex - 1);
                                }
                                else
                                {
                                    this.nextFileIndex = rnd.Next(this.nextFileIndex + 1, this.fileList.Count);
                                }
                            }
                        }
                        Logger.info("[VideoFolder] getNextFilePath(): random sel=" + this.nextFileIndex);
                    }
                    else
                    {
                        // Sequential step that wraps around: with 4 files the indexes run 0, 1, 2,
                        // 3, 0.
                        this.nextFileIndex = ++this.nextFileIndex % fileList.Count;
                    }
                    this.lastFileNo = this.nextFileIndex;
                }
                nextFilePath = ((FileInfoUtil)this.fileList[this.nextFileIndex]).fileFullName;
            }
            catch (Exception e)
            {
                this.filePath = "";
            }
        }

        /// <summary>
        /// Besides checking the file, this sets nextFileType and, for video files, videoDuration.
        /// Later steps in playNextFile and SetDuration read those values. A file counts as valid
        /// when its type is greater than zero.
        /// </summary>
        private bool isValidFile()
        {
            if (nextFilePath == null || nextFilePath == "")
            {
                return true;
            }
            if (File.Exists(nextFilePath))
            {
                this.nextFileType = FileUtil.GetFileType(nextFilePath);
                if (this.nextFileType == FileUtil.VIDEO_FILE)
                {
                    this.videoDuration = VideoInformation.getVideoDuration(nextFilePath);
                }
                if (this.nextFileType > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reloads the folder, so an empty or missing folder gives a duration of 0. videoDuration
        /// here is whatever the last isValidFile call left, and it is 0 before any file has been
        /// checked.
        /// </summary>
        public override int getDuration()
        {
            getVideoList();
            if (this.fileList == null || this.fileList.Count == 0)
            {
                return 0;
            }
            if (this.videoPlayDuration == "video_length")
            {
                if (playMode.ToLower().Contains("multiple"))
                {
                    return duration;
                }
                else if (videoDuration > 0 || (videoDuration > 0 && duration > 0 && videoDuration < duration))
                {
                    return videoDuration;
                }
            }

            return duration;
        }
        protected override void init()
        {
            getVideoList();
        }

        /// <summary>
        /// Both modes return true whether or not a file could be played. Only "multiple" modes
        /// create the timer that moves between files.
        /// </summary>
        protected override bool play()
        {
            this.playTotalDuration = 0;
            if (this.playMode.ToLower().Contains("multiple"))
            {
                InitTimer();
                this.playNextFile();
                return true;
            }
            this.playNextFile();
            return true;
        }

        protected override void stop()
        {
            try
            {
                DisposeTimer();
                this.stopVideo();
            }
            catch (Exception)
            {

            }
        }

        protected override string pause()
        {
            return null;
        }

        private void InitTimer()
        {
            DisposeTimer();
            nextFileTimer = new System.Windows.Forms.Timer();
            // Sets the first interval to 5 seconds past the next full hour. At 10:20:30 that is 1h
            // − 20m − 25s = 2375 s, firing at 11:00:05. playNextFile replaces this interval with
            // the video length whenever that length is positive.
            TimeSpan ts = new TimeSpan(1, -DateTime.Now.Minute, 5 - DateTime.Now.Second);
            nextFileTimer.Interval = (int)ts.TotalMilliseconds;
            nextFileTimer.Tick += new System.EventHandler(nextFileTimer_Tick);
            nextFileTimer.Enabled = true;
        }
        /// <summary>
        /// Does nothing when there is no timer, so stop can call it in any mode.
        /// </summary>
        private void DisposeTimer()
        {
            if (nextFileTimer != null)
            {
                nextFileTimer.Enabled = false;
                nextFileTimer.Dispose();
                nextFileTimer = null;
            }
        }

        private void nextFileTimer_Tick(object sender, EventArgs e)
        {
            // Disabled first so it cannot fire again while the next file starts. playNextFile
            // re-arms it.
            nextFileTimer.Enabled = false;
            this.playNextFile();
        }


         /// <summary>
         /// The order of steps is fixed. Pause the timer, choose and check the next file, start it,
         /// call stopFile if a previous file existed, and promote the next-file fields to current.
         /// Then report the duration and re-arm the timer with videoDuration, used directly as
         /// milliseconds. All exceptions are swallowed.
         /// </summary>
         private void playNextFile (){
            try {
                if (this.nextFileTimer != null) {
                    this.nextFileTimer.Enabled = false;
                }

                this.badFile = !this.getNextValidFilePath();

                //play the next video.
                if (!String.IsNullOrEmpty(this.nextFilePath) && File.Exists(this.nextFilePath))
                {
                    this.playVideo();
                }

                //stop last videos.
                if (!String.IsNullOrEmpty(this.filePath) && File.Exists(this.filePath) )
                {
                    this.stopVideo();
                }

                this.fileIndex = this.nextFileIndex;
                this.filePath = this.nextFilePath;
                this.fileType = this.nextFileType;

                this.SetDuration();

                if (this.nextFileTimer != null && this.videoDuration > 0) {
                    this.nextFileTimer.Interval = this.videoDuration;
                    this.nextFileTimer.Enabled = true;
                }
            } catch (Exception e) {
            }
        }

         /// <summary>
         /// Arguments are positional: path, scale, loop, sound, volume, balance, all as strings.
         /// bool.ToString gives "True" or "False". The result is playFile's, or false after a
         /// logged exception.
         /// </summary>
         private bool playVideo() {
            try {
                ArrayList args = new ArrayList();
                args.Add(nextFilePath);
                args.Add(scale);
                args.Add(loop.ToString());
                args.Add(sound.ToString());
                args.Add(volume.ToString());
                args.Add(balance.ToString());
                return slideShow.playFile("video", args);
            } catch (Exception e) {
                Logger.severe("[VideoFolderSlide]playVideo error: " + e.Message);
            }
            return false;
        }

         private void stopVideo() {
            try {
                 slideShow.stopFile("video");
            }
            catch (Exception e)
            {
                  Logger.severe("[LocalMediaFolderSlide]stopVideo error: " + e.Message);
            }
        }

         /// <summary>
         /// Only acts in "video_length" mode. In "multiple" modes, once the summed lengths reach
         /// the slot duration, the slide duration is set to the current video's length minus 100.
         /// Example: slot 60000 with videos of 25000 gives totals of 25000, 50000, then 75000, and
         /// reports 24900. A video with unknown length reports the remaining slot time instead.
         /// </summary>
         private void SetDuration() {
            try {
                if (this.videoPlayDuration == "video_length") {
                    if (this.playMode.ToLower().Contains("multiple")){
                        if (this.videoDuration > 0) {
                            this.playTotalDuration += this.videoDuration;
                            if (this.playTotalDuration >= this.duration) {
                                slideShow.setVideoDurationAsSlideDuration(this.videoDuration - 100);
                            }
                        }else{
                            slideShow.setVideoDurationAsSlideDuration(this.duration - this.playTotalDuration);
                        }
                        
                    }else if (videoDuration > 0 || (videoDuration > 0 && duration > 0 && videoDuration < duration))
                    {
                        slideShow.setVideoDurationAsSlideDuration(this.videoDuration);
                    }
                }
            } catch (Exception e) {
                Logger.severe("[LocalMediaFolderSlide]playVideo error: " + e.Message);
            }
        }
    }
}
