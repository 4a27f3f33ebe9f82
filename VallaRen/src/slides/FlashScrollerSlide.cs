using System;
using System.Collections;
using System.Xml;
using com.bramero.logging;

namespace com.bramero.slides
{
	/// <summary>
	/// A scroller template played by the external scroller program, BrameroScroller, inside the
	/// zone (setting external_scroller): the program is handed
	/// |template|movie|base|FlashVars after the zone's handle and size.
	/// </summary>
	public class FlashScrollerSlide : FlashSlide
	{
		private const string brameroScrollerName = "BrameroScroller";

		public FlashScrollerSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
		}

		protected override bool play()
		{
			try
			{
				ArrayList args = new ArrayList();
				args.Add(brameroScrollerName);
				args.Add("|" + template + "|" + moviePath + "|" + Base + "|" + FlashVars);
				return slideShow.playFile("external_exe", args);
			}
			catch (Exception e)
			{
				Logger.severe("[FlashScrollerSlide]play error: " + e.Message);
				return false;
			}
		}

		protected override void stop()
		{
			try
			{
				slideShow.stopFile("external_exe");
			}
			catch (Exception e)
			{
				Logger.severe("[FlashScrollerSlide]stop error: " + e.Message);
			}
		}
	}
}
