/*
 * Plays a single configured file as a slide, classifying it as image, Flash or video and handing a
 * positional parameter list to the slide show to play or stop it. The constructor resolves the
 * "file" field against the resource path and classifies the file. init reclassifies it and, for
 * video with preloading enabled, asks the show to load it ahead. stop keeps the path, so each play
 * reuses the same file. FLV files are played through a wrapper template, with the slide fields
 * passed as Flash variables.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using AxShockwaveFlashObjects;
using System.Drawing.Imaging;
using com.bramero.logging;
using System.Text;
using com.bramero.util;
using System.Web;

using Microsoft.DirectX.AudioVideoPlayback;


namespace com.bramero.slides
{
	/// <summary>
	/// MediaSlide.
	/// </summary>
	public class MediaSlide:Slide
	{
        public const String DELIM = "|||";
        public const String SUCCESS = "1";
        public const String ERROR   = "0";
 
        public String filePath;
        private String playedFilePath;
        private String fileExtension;
        private int fileType;
        /// <summary>
        /// Type codes compared against fileType; because an int field defaults to 0, fileType reads
        /// as IMAGE_FILE until isValidFile assigns it.
        /// </summary>
        private static int IMAGE_FILE = 0;
        private static int FLASH_SWF_FILE = 1;
        private static int VIDEO_FILE = 3;
        private bool badFile = false;
        private String imagePath;
        private bool isAnimatedGIF = false;
        private String videoPath;
        private bool loop = false;
        private bool sound = false;
        private int volume = 0;
        private int balance = 0;
        private System.Drawing.Size videoSize = new System.Drawing.Size(1, 1);
        private String scale = "false";

        private string FlashVars = "";
        private string Base = "";

		public MediaSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
            filePath = (String) fields["file"];
            if(filePath == null || filePath.Equals(""))
            {
                badFile = true;
                return;
            }
            // A path counts as absolute when it has a drive colon at index 1, as in
            // "C:\media\a.jpg", or when it starts with a backslash. Anything else, such as
            // "media/a.jpg", is combined with the resource path.
            if(filePath != null && filePath.IndexOf(":") != 1 && filePath.IndexOf("\\")!=0)
            {
                filePath = Path.Combine(base.getResourcePath(), filePath);
            }
            // A missing file skips classification here, leaving fileType at 0.
            if(!File.Exists(filePath))
            {
                badFile = true;
                return;
            }
            // The result is not kept; init calls isValidFile again and sets badFile from it.
            isValidFile();
		}

        /// <summary>
        /// Returns true for an empty path, since there is nothing to check. Classification uses
        /// lowercase substring tests on the header text from FileUtil.getFileTypeHeader, checking
        /// image names first, then swf/flv, then video names. Because the tests match anywhere, a
        /// header containing "rm" that matched no earlier test is taken as video.
        /// </summary>
        private bool isValidFile()
        {
            if(filePath == null || filePath.Equals(""))
            {
                return true;
            }
            
             
            if(File.Exists(filePath))
            {
                bool find = false;
                String fileHeader = FileUtil.getFileTypeHeader(filePath).ToLower();
                if(fileHeader.IndexOf("jpg") >=0 ||
                   fileHeader.IndexOf("gif") >=0 ||
                   fileHeader.IndexOf("png") >=0 ||
                   fileHeader.IndexOf("bmp") >=0
                   )
                    {
                        fileExtension = Path.GetExtension(filePath).ToLower();
                        fileType = IMAGE_FILE;
                        find = true;
                    }
                else if(fileHeader.IndexOf("swf") >=0 || fileHeader.IndexOf("flv") >=0)
                {
					fileType = FLASH_SWF_FILE;
                    find = true;
                }
                else if(fileHeader.IndexOf("wmv") >=0 ||
                    fileHeader.IndexOf("rm") >=0 ||
                    fileHeader.IndexOf("avi") >=0 ||
                    fileHeader.IndexOf("rmvb") >=0 ||
                    fileHeader.IndexOf("mpg") >=0 ||
                    fileHeader.IndexOf("mov") >=0
                )
                {
					fileType = VIDEO_FILE;
                    find = true;
                }

                // When the header matched nothing, the file extension is tested against the video
                // names plus "mp4" and "mpeg", so "clip.mp4" becomes video. Anything else sets
                // fileType to -1 and returns false; only images record fileExtension.
                if(!find)
                {
                    fileHeader = Path.GetExtension(filePath).ToLower();
                    if(fileHeader.IndexOf("wmv") >=0 ||
                        fileHeader.IndexOf("rm") >=0 ||
                        fileHeader.IndexOf("avi") >=0  ||
                        fileHeader.IndexOf("rmvb") >=0  ||
                        fileHeader.IndexOf("mpg") >=0  ||
                        fileHeader.IndexOf("mov") >=0  ||
                        fileHeader.IndexOf("mp4") >=0  ||
                        fileHeader.IndexOf("mpeg") >=0                        
						)
                    {
                        fileType = VIDEO_FILE;
                        find = true;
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

		protected override void init()
		{
            try
            {
                // badFile is recomputed on each init, so a file that was missing at construction
                // but exists now can still play.
                badFile = !isValidFile();
                // Same preload conditions as the folder slide: enabled globally, the show not
                // flagged as having just one slide, and a valid video; exceptions are swallowed.
                if(Player.VideoPreload && !this.slideShow.justOneSlide && !badFile 
                        && File.Exists(filePath)
                        && File.Exists(filePath)
                        && (fileType == VIDEO_FILE)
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
            // A missing file always ends in false below: isValidFile rejects a non-empty path, and
            // for an empty path the second File.Exists check fails.
            if (!File.Exists(filePath))
            {
                badFile = !isValidFile();
            }

            if (!badFile && File.Exists(filePath))
            {
                // Recorded before initFlash can swap filePath for the FLV wrapper.
                playedFilePath = filePath;
                if(fileType == IMAGE_FILE)
                {
                    imagePath = playedFilePath;

                    initImage();
                }
                else
                {
                    if(fileType == FLASH_SWF_FILE)//swf file
                    {
                        // The first FLV play swaps filePath to the wrapper. On later plays
                        // filePath already ends in ".swf", so it is left alone and the Base and
                        // FlashVars from the first play are reused.
                        initFlash();
                    }
                    else if(fileType == VIDEO_FILE)
                    {
                        videoPath = playedFilePath;
                    }
                }

                badFile = false;
                if(fileType == IMAGE_FILE)
                {
                    playImage();
                }
                else
                {
                    if(fileType == FLASH_SWF_FILE)
                    {
                        playFlash();
                    }
                         else if(fileType == VIDEO_FILE)
                    {
                        playVideo();
                    }
                }
                return true;
            }
            badFile = true;
            return false;
		}

		/// <summary>
		/// filePath is not cleared here, so the next play uses the same file.
		/// </summary>
		protected override void stop()
		{
            try
            {
                if(fileType == IMAGE_FILE)
                {
                    stopImage();
                }
                else
                {
                    if(fileType == FLASH_SWF_FILE)
                    {
                        stopFlash();
                    }
                    else if(fileType == VIDEO_FILE)
                    {
                        stopVideo();
                    }
                } 
            }
            catch(Exception ex)
            {
                Logger.throwing(ex);
            }		
		}

		/// <summary>
		/// Pausing returns null on every call.
		/// </summary>
		protected override String pause()
		{
			return null;
		}

        //helper functions
        private void initImage()
        {
        }

        private void playImage()
        {
            try
            {
                // Same positional order as the folder slide: path, scale, animated flag, an empty
                // string, three "0" strings and the inherited duration.
                ArrayList param = new ArrayList();
                param.Add(filePath);
                param.Add(scale);
                param.Add(isAnimatedGIF.ToString());
                param.Add("");
                param.Add("0");
                param.Add("0");
                param.Add("0");
                param.Add(duration);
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
                // Decides by extension, unlike the header test in isValidFile, so a file
                // classified as Flash by its header but lacking an .flv extension is played
                // directly.
                String type = Path.GetExtension(filePath).ToLower();
                if(type.EndsWith("flv"))
                {
                    Base = base.getResourcePath();
                    FlashVars = getFlashVars();
                    // run the Flash FLV Display Component
                    filePath = Path.Combine(Path.Combine(base.getResourcePath(), "templates"), "template_flv_slide.swf");
                }                
            }
        }

        /// <summary>
        /// Starts with url and plkey, then walks every slide field and unescapes each value. It
        /// must run before filePath is replaced, because the file value is matched against the
        /// original path. Field order follows Hashtable enumeration, which is unspecified.
        /// </summary>
        private String getFlashVars()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("url=" + base.getResourcePath() + "\\");
            sb.Append("&plkey=" + base.player.LICENSE);

            IDictionaryEnumerator iterator = fields.GetEnumerator();
            while(iterator.MoveNext())
            {
                String eValue = unescape((String)iterator.Value);
                if(eValue != null && !eValue.Equals(""))
                {
                    // A value that the media path ends with is sent as "file", so "movie.flv"
                    // matches ".../media/movie.flv".
                    if(filePath != null && filePath.EndsWith(eValue))
                    {
                        sb.Append("&" + HttpUtility.UrlEncode("file") + "=" + HttpUtility.UrlEncode(eValue));
                    }
                    else
                    {
                        // Other values are sent under their own key only when they contain no dot
                        // after the first character: title=Hello is kept, while "v1.2" or
                        // "logo.png" is dropped. Both keys and values are URL-encoded.
                        if(eValue.IndexOf(".") <=0)//is alpha field
                        {
                            sb.Append("&" + HttpUtility.UrlEncode((String)iterator.Key) + "=" + HttpUtility.UrlEncode(eValue));
                        }
                    }
                }                
            }
            return sb.ToString();
        }

        private void playFlash()
        {
            try
            {
                ArrayList param = new ArrayList();
                // filePath is the wrapper for FLV input and the SWF itself otherwise; template is
                // inherited.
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
                // scale, loop, sound, volume and balance hold this class's field defaults
                // ("false", false, false, 0, 0), since nothing here changes them.
                param.Add(filePath);
                param.Add(scale);
                param.Add(loop.ToString());
                param.Add(sound.ToString());
                param.Add(volume.ToString());
                param.Add(balance.ToString());

                slideShow.playFile("video", param);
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
