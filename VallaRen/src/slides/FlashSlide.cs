using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using com.bramero.logging;

namespace com.bramero.slides
{
	/// <summary>
	/// Plays a Flash template: the movie named by field "file" when it is a .swf, otherwise the
	/// template's own movie, templates\template_as3_TEMPLATE.swf in the resource folder (where
	/// sBramero's ResourceManager downloads it). The fields go to the movie as FlashVars.
	/// </summary>
	public class FlashSlide : Slide
	{
		protected string moviePath;
		protected string Base = "";
		protected string FlashVars = "";

		public FlashSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
			string file = (string)fields["file"];
			if (file != null && file.ToLower().EndsWith(".swf"))
			{
				moviePath = (file.IndexOf(":") != 1 && file.IndexOf("\\") != 0) ? Path.Combine(getResourcePath(), file) : file;
			}
			else
			{
				moviePath = Path.Combine(Path.Combine(getResourcePath(), "templates"), "template_as3_" + template + ".swf");
			}
			if (!File.Exists(moviePath))
			{
				Logger.warning("[FlashSlide]movie not found: " + moviePath);
				BadSlide = true;
			}
		}

		protected override void init()
		{
			Base = getResourcePath();
			FlashVars = getFlashVars();
		}

		/// <summary>
		/// url (the resource folder, Base), plkey (the player's licence), the zone size, then each
		/// field as name=value.
		/// </summary>
		protected string getFlashVars()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("url=" + HttpUtility.UrlEncode(Base + Path.DirectorySeparatorChar));
			sb.Append("&plkey=" + HttpUtility.UrlEncode(player.LICENSE));
			sb.Append("&zwidth=" + slideShow.Width);
			sb.Append("&zheight=" + slideShow.Height);
			foreach (string name in fieldOrderList)
			{
				sb.Append("&" + HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(unescape((string)fields[name])));
			}
			return sb.ToString();
		}

		protected override bool play()
		{
			try
			{
				ArrayList args = new ArrayList();
				args.Add(moviePath);
				args.Add(Base);
				args.Add(FlashVars);
				args.Add(template);
				return slideShow.playFile("flash", args);
			}
			catch (Exception e)
			{
				Logger.severe("[FlashSlide]play error: " + e.Message);
				return false;
			}
		}

		protected override void stop()
		{
			try
			{
				slideShow.stopFile("flash");
			}
			catch (Exception e)
			{
				Logger.severe("[FlashSlide]stop error: " + e.Message);
			}
		}

		protected override string pause()
		{
			return null;
		}
	}
}
