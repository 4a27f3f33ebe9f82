/*
 * Builds the path of a video downloaded earlier from three configuration fields and sorts it into
 * Flash or video, first by content header and then by extension. It then hands the file to the
 * slide show's Flash or video player. The constructor sets badFile and BadSlide once, and init
 * re-checks the file and may preload it. play uses the type set by init unless the file has since
 * gone, and stop dispatches on the same fileType. filePath, fileType, badFile and playedFilePath
 * are shared across these calls. initFlash can swap filePath for the FLV template, so it must run
 * after playedFilePath is stored.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using System.IO;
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
        /// <summary>
        /// Plays a video downloaded earlier to the http_download folder, named from the URL,
        /// resolution and type; the slide is bad if that file is not there at construction.
        /// </summary>
        public class YoutubeSlide : Slide
        {
            /// <summary>
            /// These codes are local to this class and are compared only with this class's
            /// fileType.
            /// </summary>
            private static int IMAGE_FILE = 0;
            /// <summary>
            /// FLASH_SWF_FILE covers both swf and flv content, and initFlash later tells the two
            /// apart by the header.
            /// </summary>
            private static int FLASH_SWF_FILE = 1;
            private static int VIDEO_FILE = 3;

            public const string DELIM = "|||";
            public const string SUCCESS = "1";
            public const string ERROR = "0";

            /// <summary>
            /// The three as3var fields are copied from the configuration and used only to build the
            /// download file name.
            /// </summary>
            private string as3var_youtube_url = "";
            private string as3var_video_type = "";
            private string as3var_video_resolution = "";
            public string filePath;
            private string playedFilePath;
            private string fileExtension;
            private int fileType;
            private bool badFile = false;
            private string videoPath = null;
            private Size videoSize = new Size(1, 1);
            /// <summary>
            /// scale, loop, sound, volume and balance are never read from the configuration here,
            /// so every video is sent with scale "false", loop and sound "False", volume 0 and
            /// balance 0.
            /// </summary>
            private String scale = "false";
            private bool loop = false;
            private bool sound = false;
            private int volume = 0;
            private int balance = 0;
            private string FlashVars = "";
            private string Base = "";

            public YoutubeSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
                : base(config, w, h, player, ss)
            {
                // Any exception while reading fields, building the path or checking the file marks
                // the slide bad instead of failing construction.
                try
                {
                    as3var_youtube_url = (string)fields["as3var_youtube_url"];
                    as3var_video_type = (string)fields["as3var_video_type"];
                    as3var_video_resolution = (string)fields["as3var_video_resolution"];

                    // The name must match the one used at download time; any change to this format
                    // means existing downloads are no longer found.
                    filePath = Path.Combine(Path.Combine(getResourcePath(), "http_download"), HTTPFileUtil.generateFileName(as3var_youtube_url)
                        + as3var_video_resolution + "." + as3var_video_type);

                    // The expected name ends with the resolution, a dot and the type. For example,
                    // resolution "720" and type "mp4" give a name ending in "720.mp4".
                    if (!File.Exists(filePath))
                    {
                        badFile = true;
                    }
                    else
                    {
                        // The result is ignored here and serves only to set fileType. A file of
                        // unknown type leaves badFile false until init re-checks it.
                        isValidFile();
                    }
                }
                catch
                {
                    badFile = true;
                }
                // BadSlide reflects only the file-existence check and any exception above.
                this.BadSlide = badFile;
            }

            private bool isValidFile()
            {
                // An empty path counts as valid. Callers that need a real file also test
                // File.Exists themselves.
                if (filePath == null || filePath == "")
                    return true;

                if (File.Exists(filePath))
                {
                    bool found = false;
                    // The header is lowercased so that the substring tests below match regardless
                    // of case.
                    string contentHeader = FileUtil.getFileTypeHeader(filePath).ToLower();

                    // The content header is checked first. These are substring tests, so "rm" also
                    // matches any header containing those letters.
                    if (contentHeader.IndexOf("swf") >= 0 || contentHeader.IndexOf("flv") >= 0)
                    {
                        fileType = FLASH_SWF_FILE;
                        found = true;
                    }
                    else if (contentHeader.IndexOf("wmv") >= 0 ||
                        contentHeader.IndexOf("rm") >= 0 ||
                        contentHeader.IndexOf("avi") >= 0 ||
                        contentHeader.IndexOf("rmvb") >= 0 ||
                        contentHeader.IndexOf("mpg") >= 0 ||
                        contentHeader.IndexOf("mov") >= 0)
                    {
                        fileType = VIDEO_FILE;
                        found = true;
                    }
                    // If the header gives no known type, the file extension is checked instead,
                    // which also accepts mp4 and mpeg.
                    if (!found)
                    {
                        // Path.GetExtension keeps the leading dot, e.g. ".mp4", which still passes
                        // these substring tests.
                        string ext = Path.GetExtension(filePath).ToLower();
                        if (ext.IndexOf("wmv") >= 0 ||
                        ext.IndexOf("rm") >= 0 ||
                        ext.IndexOf("avi") >= 0 ||
                        ext.IndexOf("rmvb") >= 0 ||
                        ext.IndexOf("mpg") >= 0 ||
                        ext.IndexOf("mov") >= 0 ||
                        ext.IndexOf("mp4") >= 0 ||
                            ext.IndexOf("mpeg") >= 0)
                        {
                            fileType = VIDEO_FILE;
                            found = true;
                        }
                        else
                        {
                            // A fileType of -1 matches neither code, so play and stop then send
                            // nothing to the slide show.
                            fileType = -1;
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }

            override public int getDuration()
            {
                // A missing or bad file reports zero duration so the slide show can skip this
                // slot.
                if (badFile || !File.Exists(filePath))
                {
                    Logger.fine("YoutubeSlide - bad file getDuration()=0");
                    return 0;
                }
                Logger.finest("YoutubeSlide - getDuration()=" + duration);
                // duration is the slot length inherited from the base slide. Unlike the bad-file
                // branch, it is not adjusted to the video's length.
                return duration;
            }

            override protected void init()
            {
                try
                {
                    // Re-checking here resets badFile. A file that exists but has no known type
                    // becomes bad at this point even though the constructor accepted it.
                    badFile = !isValidFile();
                    // With preloading on, the next video is loaded in advance, except when the
                    // show has only one slide.
                    if (Player.VideoPreload)
                    {
                        if (!slideShow.justOneSlide && !badFile &&
                            File.Exists(filePath) && File.Exists(filePath) && fileType == VIDEO_FILE)
                        {
                            // The buffer has the same six entries in the same order as playVideo,
                            // so the preloaded video uses the settings that play later sends.
                            ArrayList buf = new ArrayList();
                            buf.Add(filePath);
                            buf.Add(scale);
                            buf.Add(loop.ToString());
                            buf.Add(sound.ToString());
                            buf.Add(volume.ToString());
                            buf.Add(balance.ToString());
                            slideShow.loadNextFile("video", buf);
                        }
                    }
                }
                catch
                {
                }
            }

            override protected bool play()
            {
                // The file type is checked again only if the file has gone away; otherwise the
                // result from init is used.
                if (!File.Exists(filePath))
                {
                    // isValidFile returns false for a missing file, so this marks the slide bad
                    // and the check below fails.
                    badFile = !isValidFile();
                }

                // For a Flash slide whose filePath was swapped to the template on an earlier play,
                // this tests the template file, not the downloaded one.
                if (!badFile && File.Exists(filePath))
                {
                    playedFilePath = filePath;
                    if (fileType == FLASH_SWF_FILE)
                    {
                        // This may replace filePath with the FLV template path, so playedFilePath
                        // is stored beforehand.
                        initFlash();
                    }
                    else if (fileType == VIDEO_FILE)
                    {
                        videoPath = playedFilePath;
                    }

                    badFile = false;
                    if (fileType == FLASH_SWF_FILE)
                    {
                        playFlash();
                    }
                    else if (fileType == VIDEO_FILE)
                    {
                        playVideo();
                    }
                    return true;
                }
                else
                {
                    badFile = true;
                    return false;
                }
            }

            /// <summary>
            /// A fileType of -1 stops nothing. Any exception is logged and not rethrown, so stop
            /// never fails the slide show.
            /// </summary>
            override protected void stop()
            {
                try
                {
                    if (fileType == FLASH_SWF_FILE)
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
                    Logger.throwing(e);
                }
            }

            override protected string pause()
            {
                return null;
            }

            /// <summary>
            /// The swap happens only when the current file's header says flv. Once swapped,
            /// filePath keeps the template path for later plays, and Base and FlashVars keep the
            /// values built here.
            /// </summary>
            private void initFlash()
            {
                if (filePath != null)
                {
                    string header = FileUtil.getFileTypeHeader(filePath).ToLower();
                    if (header.Contains("flv"))
                    {
                        Base = getResourcePath();
                        // getFlashVars reads playedFilePath, which play sets before calling this,
                        // so the real FLV path is sent even though filePath changes on the next
                        // line.
                        FlashVars = getFlashVars();
                        filePath = Path.Combine(Path.Combine(getResourcePath(), "templates"), "template_flv_slide.swf");
                    }
                }
            }

            private void playFlash()
            {
                try
                {
                    ArrayList buf = new ArrayList();
                    // For a plain SWF, Base and FlashVars stay empty unless an earlier FLV play
                    // set them. The slide show reads the four entries by position.
                    buf.Add(filePath);          //url of swftype=T_FLASH, url of flvtype=template_flv_slide
                    buf.Add(Base);          //getResourcePath()
                    buf.Add(FlashVars);
                    buf.Add(template);

                    slideShow.playFile("flash", buf);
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

            /// <summary>
            /// The result looks like "url=&lt;resource
            /// path&gt;\&amp;plkey=&lt;key&gt;&amp;zwidth=W&amp;zheight=H&amp;file=&lt;encoded
            /// path&gt;". Only the file value is URL-encoded, so spaces there become "+" and
            /// backslashes become "%5c".
            /// </summary>
            private String getFlashVars()
            {
                StringBuilder strVars = new StringBuilder();
                strVars.Append("url=" + getResourcePath() + "\\");
                strVars.Append("&plkey=" + player.LICENSE);
                strVars.Append("&zwidth=" + slideShow.Width);
                strVars.Append("&zheight=" + slideShow.Height);
                strVars.Append("&file=" + HttpUtility.UrlEncode(playedFilePath));
                return strVars.ToString();
            }
            private void playVideo()
            {
                try
                {
                    ArrayList buf = new ArrayList();
                    // The slide show reads these six entries by position: path, scale, loop,
                    // sound, volume, balance. No video-length adjustment is made after playback
                    // starts, so the slot lasts the configured duration.
                    buf.Add(filePath);
                    buf.Add(scale);
                    buf.Add(loop.ToString());
                    buf.Add(sound.ToString());
                    buf.Add(volume.ToString());
                    buf.Add(balance.ToString());
                    slideShow.playFile("video", buf);
                }
                catch (Exception e)
                {
                    Logger.throwing(e);
                }
            }
            /// <summary>
            /// Errors from the slide show are logged with Logger.throwing rather than passed on, so
            /// a failed stop does not interrupt the show.
            /// </summary>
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
}
