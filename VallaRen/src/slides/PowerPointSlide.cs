/*
 * Plays a presentation named by the "file" config field, resolving local names under the resource
 * path and keeping http or https addresses as given. init marks the slide bad when there is no URL
 * or a local file is missing; play then passes the URL to the slideshow as a "ppt" request.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using com.bramero.logging; 
using com.bramero.util;
 
namespace com.bramero.slides
{
	public class PowerPointSlide : Slide
	{  
		private string url=null;
		public PowerPointSlide( XmlElement config, int w, int h, Player player, SlideShow ss) : base( config, w , h , player, ss )
		{ 
			string file = (string)fields["file"];
			if(file!=null && file != "")
			{
				if(!file.StartsWith("https:") && !file.StartsWith("http:"))
				    url = Path.Combine(getResourcePath(), (string)fields["file"]);
				else
					url = (string)fields["file"];
			}
			else
				badSlide = true;
		}

		protected override void init()
		{  
			//check file;
			if(string.IsNullOrEmpty(url) || (!url.StartsWith("https:") && !url.StartsWith("http:") && !File.Exists(url)))
			{
				// Remote addresses skip the existence check, so only local files can fail here.
				badSlide = true; 
			}
			else
			{
				// Reset on every init, so a local file added later clears an earlier bad mark.
				badSlide = false;
				ArrayList pars = new ArrayList();

				pars.Add(url);
			}
		}
		
		#region core player implementation

		protected override  bool play()
		{
			try
			{
				ArrayList pars = new ArrayList();
				
				pars.Add(url);

				// The slide's result is the slideshow's result for the "ppt" request.
				return slideShow.playFile("ppt", pars);

			}
			catch(Exception ex)
			{
				// A thrown error is logged and reported as a failed play.
				Logger.throwing(ex);
				return false;
			}
		}
		
		
		protected override void stop()
		{
			try
			{
				slideShow.stopFile("ppt");
			}
			catch(Exception ex)
			{
				Logger.throwing(ex);
			}
			
		}
		
		
		#endregion

		
		protected override string pause()
		{
			return null;
		}
	 
	}
}
