/*
 * Plays one media file from a configured folder each time the slide is shown, choosing a new file
 * on every showing. The constructor reads the folder, play mode, scaling and audio settings from
 * the slide's fields. play() rescans the folder, picks a file in order or at random, and checks
 * its type. It then hands a positional argument list to the slide show for the image, flash or
 * video player. The file type and video length found during the scan are kept in fields, and
 * getDuration() and stop() read them, so those two methods always reflect the file chosen by the
 * most recent play().
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using System.IO;
using System.Timers;
using com.bramero.util;
using com.bramero.check.util;
using com.bramero.logging;
using com.bramero.xmlparser;
using System.Xml;
using System.Web;

namespace com.bramero
{
    namespace slides
    {
        public class LocalMediaFolderSlide : Slide
        {
            /// <summary>
            /// Index chosen on the previous pick. It starts at 0, so in random mode with more than
            /// three files a first draw of 0 is treated as a repeat and drawn again.
            /// </summary>
            private int lastFileNo;
            /// <summary>
            /// Starts at -1 so that the first sequential step lands on index 0.
            /// </summary>
            private int fileIndex = -1;
            private string folderPath;
            private string mediaDir;
            private String playMode = "random";
            private ArrayList fileList;
            public string filePath;
            public string playedFilePath;
            /// <summary>
            /// Set by isValidFile during each scan. play, stop and getDuration compare it with
            /// FileUtil's type constants.
            /// </summary>
            private int fileType;
            private bool badFile = false;
            private bool isAnimatedGIF = false;
            private Size videoSize = new Size(1, 1);
            /// <summary>
            /// Length reported for the current video file. While it is 0, the configured slot
            /// duration stays in force.
            /// </summary>
            private int videoDuration = 0;
            private String scale = "no_scale";
            private bool loop = true;
            private bool sound = true;
            private int volume = 100;
            private int balance = 0;
            private String videoPlayDuration = "slot_duration";
            /// <summary>
            /// Filled only for flv content by initFlash, then passed to the flash player together
            /// with the template path.
            /// </summary>
            private string FlashVars = "";
            private string Base = "";

            public LocalMediaFolderSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
                : base(config, w, h, player, ss)
            {
                mediaDir = (string)fields["media_dir"];

                // An absent or empty media_dir marks the slide bad and returns before any other
                // setting is read.
                if (mediaDir == null || mediaDir == "")
                {
                    badFile = true;
                    return;
                }

                // A value that already exists as a directory is used as given. Anything else is
                // taken as relative to the resource path, so "promo" becomes resourcePath/promo.
                if (Directory.Exists(mediaDir))
                {
                    folderPath = mediaDir;
                }
                else
                {
                    folderPath = getResourcePath() + "/" + mediaDir;
                }

                // play_mode may come back null, and the check below restores the random default.
                // Any other value that is not "random" in some letter case gives sequential order.
                playMode = (string)fields["play_mode"];
                videoPlayDuration = (string)fields["video_play_duration"];

                if (playMode == null || playMode == "")
                {
                    playMode = "random";
                }

                // loop and sound default to true and are turned off only by an explicit false.
                if ((string)fields["loop"] == "false")
                {
                    loop = false;
                }

                if ((string)fields["sound"] == "false")
                {
                    sound = false;
                }

                String temp = (string)fields["volume"];
                if (temp != null && temp.Length > 0)
                {
                    volume = int.Parse(temp);
                }

                temp = (string)fields["balance"];
                if (temp != null && temp.Length > 0)
                {
                    // Balance is scaled by 1000, so a configured -5 reaches the video player as
                    // -5000.
                    balance = int.Parse(temp) * 1000;
                }

                // Only proportional and exactfit change the scale. Every other value, including a
                // missing one, leaves no_scale.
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

                this.BadSlide = badFile;
            }

            /// <summary>
            /// Rescans the folder on every call, so files added or removed show up at the next
            /// showing. It makes at most as many picks as there are files. Sequential mode
            /// therefore visits each file once, while random mode may draw the same file twice and
            /// give up before trying others. On success, filePath, fileType and videoDuration all
            /// describe the chosen file.
            /// </summary>
            private bool isNextValidFilePath()
            {
                // get a list of files from the filePath
                int i = 0;

                try
                {
                    if (folderPath == null || folderPath == "" || !Directory.Exists(folderPath))
                    {
                        return false;
                    }

                    fileList = FileUtil.getMediaFiles(folderPath);

                    if (fileList == null || fileList.Count == 0)
                    {
                        return false;
                    }

                    // Sorting fixes the order that sequential mode steps through, because the
                    // index carries over from one scan to the next.
                    fileList.Sort(new FileInfoComparer());

                    for (i = 0; i < fileList.Count; i++)
                    {
                        getNextFilePath();
                        if (filePath != null && filePath != "" && File.Exists(filePath) && isValidFile())
                        {
                            return true;
                        }
                    }

                    return false;
                }
                catch
                {
                    // Any failure while listing or picking leaves an empty path, so play treats
                    // the slide as bad.
                    filePath = "";
                }
                return false;
            }

            private void getNextFilePath()
            {
                try
                {
                    // With a single file there is nothing to alternate, and lastFileNo is left as
                    // it was.
                    if (fileList.Count == 1)
                    {
                        fileIndex = 0;
                    }
                    else
                    {
                        if (playMode.ToLower().Equals("random"))
                        {
                            Random random = new Random();
                            fileIndex = random.Next(fileList.Count);
                            // A repeat of the previous pick is redrawn only when more than three
                            // files exist. Example with 10 files and a last pick of 7: a fresh
                            // draw of 7 is above 10/2, so Next(0, 6) yields 0 to 5. A last pick of
                            // 3 drawn again gives Next(4, 10), yielding 4 to 9.
                            if (fileIndex == lastFileNo && fileList.Count > 3)
                            {
                                if (fileIndex > fileList.Count / 2)
                                {
                                    fileIndex = random.Next(0, fileIndex - 1);
                                }
                                else
                                {
                                    fileIndex = random.Next(fileIndex + 1, fileList.Count);
                                }
                            }
                            Logger.info("MediaListSlide getNextFilePath(): random sel=" + fileIndex);
                        }
                        else
                        {
                            // Sequential order wraps with modulo. With 4 files the picks run 0, 1,
                            // 2, 3, 0, and if the list has shrunk the result is still in range.
                            fileIndex = 1 + fileIndex;
                            fileIndex = fileIndex % fileList.Count;
                        }
                        lastFileNo = fileIndex;
                    }

                    // The list holds FileInfoUtil entries from FileUtil.getMediaFiles. A failed
                    // cast or lookup lands in the catch and clears the path.
                    filePath = ((FileInfoUtil)fileList[fileIndex]).fileFullName;
                }
                catch
                {
                    filePath = "";
                }
            }

            /// <summary>
            /// Besides answering whether the file is playable, this stores fileType and, for
            /// videos, videoDuration, which play and getDuration depend on. Only a positive type
            /// code counts as playable.
            /// </summary>
            private bool isValidFile()
            {
                // An empty path answers true here, but the only caller has already rejected empty
                // paths.
                if (filePath == null || filePath == "")
                    return true;

                if (File.Exists(filePath))
                {
                    
                    fileType = FileUtil.GetFileType(filePath);
                    if (fileType == FileUtil.VIDEO_FILE)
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
                return false;
            }

            /// <summary>
            /// For a video, the slide lasts as long as the video in two cases: video_play_duration
            /// is video_length and a length is known, or the video is shorter than the configured
            /// duration. Example: slot 30 and video 12 gives 12; slot 30 and video 45 with
            /// slot_duration gives 30. playVideo applies the same test, so the two must stay alike.
            /// </summary>
            public override int getDuration()
            {
                if (fileType == FileUtil.VIDEO_FILE)
                {
                    if ((videoPlayDuration != null && videoPlayDuration == "video_length" && videoDuration > 0) ||
                        (videoDuration > 0 && duration > 0 && videoDuration < duration))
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

            protected override void init()
            {

            }

            protected override bool play()
            {
                // badFile is worked out again from a fresh scan on every showing.
                badFile = !isNextValidFilePath();

                if (!badFile && File.Exists(filePath))
                {
                    // playedFilePath is recorded before initFlash, which may replace filePath with
                    // the template path and needs the real media path for its flash variables.
                    playedFilePath = filePath;
                    badFile = false;
                    if (fileType == FileUtil.IMAGE_FILE)
                    {
                        playImage();
                    }
                    else if (fileType == FileUtil.FLASH_FILE)
                    {
                        initFlash();
                        playFlash();
                    }
                    else if (fileType == FileUtil.VIDEO_FILE)
                    {
                        playVideo();
                    }
                    // Returns true for any type code the scan accepted, even one that none of the
                    // branches above plays.
                    return true;
                }
                else
                {
                    badFile = true;
                    return false;
                }
            }

            /// <summary>
            /// Picks which player to stop from the type found by the most recent scan. Any
            /// exception is swallowed, so stopping never throws.
            /// </summary>
            protected override void stop()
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
                    // Entries are read by position: path, scale mode, animated-GIF flag, then an
                    // empty string, three "0" strings, and the slot duration as an int.
                    ArrayList buf = new ArrayList();
                    buf.Add(filePath);
                    buf.Add(scale);
                    buf.Add(isAnimatedGIF.ToString());
                    buf.Add("");
                    buf.Add("0");
                    buf.Add("0");
                    buf.Add("0");
                    buf.Add(duration);
                    slideShow.playFile("image", buf);
                }
                catch (Exception e)
                {
                    Logger.severe("[LocalMediaFolderSlide]playImage error: " + e.Message);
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
                    Logger.severe("[LocalMediaFolderSlide]StopImage error: " + e.Message);
                }
            }

            /// <summary>
            /// When the file header mentions flv, the media is not played directly. filePath
            /// becomes the templates/template_flv_slide.swf player and the real file travels inside
            /// FlashVars. Other flash files keep their own path.
            /// </summary>
            private void initFlash()
            {
                if (filePath != null)
                {
                    string header = FileUtil.getFileTypeHeader(filePath).ToLower();
                    if (header.Contains("flv"))
                    {
                        Base = getResourcePath();
                        FlashVars = getFlashVars();
                        filePath = Path.Combine(Path.Combine(getResourcePath(), "templates"), "template_flv_slide.swf");
                    }
                }
            }

            private String getFlashVars()
            {
                // Builds a query-string style list in which only the file path is URL-encoded. For
                // an 800 by 600 show it holds &zwidth=800&zheight=600 ahead of the encoded file.
                StringBuilder strVars = new StringBuilder();
                strVars.Append("url=" + getResourcePath() + "\\");
                strVars.Append("&plkey=" + player.LICENSE);
                strVars.Append("&zwidth=" + slideShow.Width);
                strVars.Append("&zheight=" + slideShow.Height);
                strVars.Append("&file=" + HttpUtility.UrlEncode(playedFilePath));
                return strVars.ToString();
            }

            private void playFlash()
            {
                try
                {
                    ArrayList buf = new ArrayList();
                    buf.Add(filePath);          //url of swftype=T_FLASH, url of flvtype=template_flv_slide
                    buf.Add(Base);          //getResourcePath()
                    buf.Add(FlashVars);
                    // template comes from the base slide and is passed last.
                    buf.Add(template);

                    slideShow.playFile("flash", buf);
                }
                catch (Exception e)
                {
                    Logger.severe("[LocalMediaFolderSlide]playFlash error: " + e.Message);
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
                    Logger.severe("[LocalMediaFolderSlide]stopFlash error: " + e.Message);
                }
            }

            private void playVideo()
            {
                try
                {
                    ArrayList buf = new ArrayList();
                    buf.Add(filePath);
                    buf.Add(scale);
                    buf.Add(loop.ToString());
                    buf.Add(sound.ToString());
                    buf.Add(volume.ToString());
                    buf.Add(balance.ToString());
                    slideShow.playFile("video", buf);

                    // When the duration test used by getDuration passes, the slide show is told to
                    // run this slot for the video's length instead of its configured duration.
                    if ((videoPlayDuration != null && videoPlayDuration == "video_length" && videoDuration > 0) ||
                        (videoDuration > 0 && duration > 0 && videoDuration < duration))
                    {
                        slideShow.setVideoDurationAsSlideDuration(videoDuration);
                    }
                }
                catch (Exception e)
                {
                    Logger.severe("[LocalMediaFolderSlide]playVideo error: " + e.Message);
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
                    Logger.severe("[LocalMediaFolderSlide]stopVideo error: " + e.Message);
                }
            }
        }
    }
}
