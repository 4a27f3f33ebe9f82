/*
 * Maps one slide's XML element to a Slide subclass. The upper-cased template_type attribute picks
 * the content family, FLASH when it is empty. Inside several families the template attribute picks
 * the concrete class, by exact name or, for the Flash family, by substring. Unknown types,
 * unmatched TV and OTHER templates, and any constructor exception all yield null, so callers must
 * check the result.
 */
using System;
using System.Xml;
using com.bramero.logging;

namespace com.bramero.slides
{
	public class SlideFactory
	{
		/// <summary>
		/// width, height, player and ss are passed unchanged to whichever constructor is chosen;
		/// the TV family adds one string argument per template.
		/// </summary>
		public static Slide createSlide(XmlElement config, int width, int height, Player player, SlideShow ss)
		{	
			try
			{				
				//Fields values
				//----------------------------------
				string type = "FLASH"; // default
				// XmlElement.GetAttribute returns an empty string for a missing attribute, so
				// template is "" rather than null when absent, and the Contains calls below
				// receive "" as well.
				string		      template = config.GetAttribute("template");
                string template_type = config.GetAttribute("template_type");
				if(template_type != null && template_type.Length>0)
				{
                    // Upper-casing makes the type match regardless of case, e.g. "image" and
                    // "Image" both reach IMAGE.
                    type = template_type.ToUpper();
				}				
				//-----------------------------------                
                Slide slide = null;
                switch (type)
                {
                    case "IMAGE":                        
                        // Only the exact name "image_random" selects the random variant; every
                        // other IMAGE template becomes an ImageSlide.
                        if (template != null && template == "image_random")
                        {
                            slide = new ImageRandomSlide(config, width, height, player, ss);                      
                        }
                        else
                        {
                            slide = new ImageSlide(config, width, height, player, ss);
                        }                       
                        break;
                    case "URL":
                        slide = new BrowserSlide(config, width, height, player, ss);                      
                        break;
                    case "DHTML":
                        slide = new DynHtmlSlide(config, width, height, player, ss);                  
                        break;
                    // The two folder types share the Flash family's template tests and fall back
                    // to FlashSlide.
                    case "PICTURE_FOLDER":                    
                    case "AUDIO_FOLDER":
                    case "FLASH":
                        // Tests run in order on substrings, so a template containing both
                        // "youtube" and "trigger_player" becomes a YoutubeSlide.
                        if (template.Contains("youtube"))
                        {
                            slide = new YoutubeSlide(config, width, height, player, ss);
                        }                       
                        else if (template.Contains("trigger_player"))
                        {
                            slide = new TriggerPlayerSlide(config, width, height, player, ss);                                                   
                        }
                        else if (player.EXTERNALSCROLLER && template.IndexOf("scroller") > 0)
                        {
                            // Chosen only when player.EXTERNALSCROLLER is set and "scroller"
                            // occurs after the first character: "news_scroller" matches, but
                            // "scroller_news" (index 0) does not.
                            slide = new FlashScrollerSlide(config, width, height, player, ss);                          
                        }
                        else
                        {
                            slide = new FlashSlide(config, width, height, player, ss);
                        }
                        break;
                    case "HTML":
                        slide = new HtmlSlide(config, width, height, player, ss);
                        break;               
                    case "VLC": //Add for VLC
                        slide = new VLCSlide(config, width, height, player, ss);
                        break;
                    case "POWERPOINT":
                        slide = new PowerPointSlide(config, width, height, player, ss);                       
                        break;                    
                    case "VIDEO":
                        slide = new VideoSlide(config, width, height, player, ss);
                        break;
                    case "VIDEO_FOLDER":
                        slide = new VideoFolderSlide(config, width, height, player, ss);
                        break;
                    case "WINDOWS_MEDIA": 
                        if(template == null)
                            break;
                        if (template == "windows_media_random")
                        {
                            slide = new VideoRandomSlide(config, width, height, player, ss);
                        }
                        else if (template == "video_random_pick" || template == "video_list" || 
                                     template == "media_random_pick" || template == "media_list")
                        {
                            // Four list-style template names share MediaListSlide.
                            slide = new MediaListSlide(config, width, height, player, ss);
                        }
                        else if (template == "media_folder")
                        {
                            slide = new MediaFolderSlide(config, width, height, player, ss);
                        }
                        else if (template == "local_media_folder")
                        {
                            slide = new LocalMediaFolderSlide(config, width, height, player, ss);
                        }
                        else if (template == "media_pack")
                        {
                            slide = new MediaPackSlide(config, width, height, player, ss);
                        }
                        else if (template == "media_folder_list")
                        {
                            slide = new MediaFolderListSlide(config, width, height, player, ss);
                        }
                        else if (template == "media_slide")
                        {
                            slide = new MediaSlide(config, width, height, player, ss);
                        }
                        else if (template == "screenfeed_rss_video")
                        {
                            slide = new MediaRssFeedSlide(config, width, height, player, ss);
                        }
                        else if (template == "vlc_slide")
                        {
                            // vlc_slide under WINDOWS_MEDIA builds the same class as the VLC type.
                            slide = new VLCSlide(config, width, height, player, ss);
                        }
                        else
                        {
                            // Any other name, including an empty one, falls back to VideoSlide.
                            slide = new VideoSlide(config, width, height, player, ss);
                        }
                        break;
                    case "QUICKTIME":
                        slide = new QuicktimeSlide(config, width, height, player, ss);
                        break;
                    case "TV":
                        if (template != null && template == "tv_schedule2")//add for tv ampcap slide
                        {
                            // The three TV templates share one class and differ only in the final
                            // string passed to it; any other TV template leaves slide null.
                            slide = new TVTunerAmpcapSlide(config, width, height, player, ss, "BrameroTVTuner");
                        }
                        else if (template != null && template == "tv_hdpvr")
                        {
                            slide = new TVTunerAmpcapSlide(config, width, height, player, ss, "BrameroTVTunerHD");
                        }
                        else if (template != null && template == "tv_hvr")
                        {
                            slide = new TVTunerAmpcapSlide(config, width, height, player, ss, "BrameroTVTunerHVR");
                        }
                        break;
                    case "OTHER":
                        if (template != null && template == "e3d_slide")
                        {
                            // OTHER recognises only e3d_slide; anything else returns null without
                            // a warning.
                            slide = new E3DSlide(config, width, height, player, ss);
                        }
                        break;
                    default:
                        // Unknown types are logged as warnings and return null.
                        Logger.warning("Unrecognized content type: " + type);
                        break;
                }
                //-------------------------------
                if (slide != null)
                {
					// Creation is logged only for a non-null slide, with its id, type and
					// template.
					Logger.finer("Creating Slide: " + slide.getID() + ", type=" + type + ", template=" + template);                                       
				}//End if
                return slide;
            }
            catch(Exception e)
            {
                // A constructor exception is logged and turned into a null result instead of
                // propagating.
                Logger.severe("[SlideFactory]Create Slide error:" + e.Message);
            }
            return null;
		}//End createSlide
	}//End class
}
