using System;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using com.bramero.logging;
using System.IO;

namespace com.bramero.slides
{
	/// <summary>
	/// BrowserSlide extends Slide
	/// </summary>
	public class BrowserSlide : Slide
	{
		private string url;
		private bool preload = false; // false
		private bool forcePlay = false;
		private bool scrollbar = false;// false
		private string defaultImage;
		private bool badFile = false;
		private bool playDefaultImage = false;

		/// <summary>
		/// Construct a BrowserSlide, seting initial properties.
		/// </summary>
		/// <param name="config">The config info from the playlist xml file</param>
		/// <param name="w">The window width</param>
		/// <param name="h">The window height</param>
		public BrowserSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
			: base(config, w, h, player, ss)
		{
			defaultImage = (String)fields["default_media"];
			// Relative names (no drive letter at index 1, no leading backslash) are resolved
			// against the resource folder.
			if (defaultImage != null && defaultImage != "" && defaultImage.IndexOf(":") != 1 && defaultImage.IndexOf("\\") != 0)
			{
				defaultImage = Path.Combine(getResourcePath(), defaultImage);
			}
			if (defaultImage == null)
			{
				defaultImage = "";
			}
			url = (String)fields["file"];
			// These casts throw on a missing config key, since Equals is called on null.
			if (((String)fields["preload"]).Equals("true"))
			{
				preload = true;
			}
			if (((String)fields["scrollbar"]).Equals("true"))
			{
				scrollbar = true;
			}
			if (((String)fields["force_play_without_internet"]).Equals("true"))
			{
				forcePlay = true;
			}
		}

		/// <summary>
		/// Init before the slide is played: preloads the page if required.
		/// </summary>
		protected override void init()
		{
			try
			{
				// preload
				if (getDuration() > 0 && preload)
				{
					ArrayList list = new ArrayList();
					list.Add(url);
					list.Add(scrollbar.ToString());
					list.Add(forcePlay.ToString());
					list.Add(defaultImage);
					slideShow.loadNextFile("browser", list);
				}

			}
			catch (Exception e)
			{
				Logger.severe("[BrowserSlide]init:" + e.Message);
			}
		}

		protected override String pause()
		{
			return null;
		}

		/// <summary>
		/// Play the slide in the browser
		/// </summary>
		protected override bool play()
		{
			try
			{
				ArrayList browserParams = new ArrayList();
				browserParams.Add(url);
				browserParams.Add(scrollbar.ToString());
				browserParams.Add(forcePlay.ToString());
				browserParams.Add(defaultImage);				
				return slideShow.playFile("browser", browserParams);
			}
			catch (Exception e)
			{
				Logger.severe("[BrowserSlide]play error: " + e.Message);
				return false;
			}
		}

		private bool isBadURL()
		{
			playDefaultImage = false;
			// Offline is taken from the player's server connection flag, not from testing the URL
			// itself.
			playDefaultImage = !player.SERVER_CONNECTION_OK;
			return playDefaultImage;
		}

		protected override void stop()
		{
			try
			{
				slideShow.stopFile("browser");
			}
			catch (Exception e)
			{
				Logger.severe("[BrowserSlide]stop error: " + e.Message);
			}
		}

		/*
		 * Browser/Play/Floorplan, etc,because 
		 *  it cannot identify the file duration automatially, so the user have to define 
		 *  it in the slide's config properties
		 *  
		 * Add: if it is bad url(missing internet connection), no default media exists
		 * and playing is not forced, return 0
		 */
		public override int getDuration()
		{
			// Zero duration is returned only when offline, no fallback image exists and play is
			// not forced, which lets the slide be skipped.
			if (isBadURL()
				&& (!File.Exists(defaultImage))
				&& !forcePlay)
			{
				return 0;
			}
			return duration;
		}
	}
}
