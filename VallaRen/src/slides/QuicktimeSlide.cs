/*
 * Slide that plays a file from the resource folder through an external program. play asks the
 * slide show to run the "external_exe" kind with the name BrameroQuickTime and a pipe-separated
 * argument string; stop asks it to stop that kind. Scale, loop and sound are true only when their
 * field is exactly "true".
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;

using com.bramero.util;
using com.bramero.logging;

 

namespace com.bramero.slides
{
	/// <summary>
	/// Summary description for QuicktimeSlide.
	/// </summary>
	public class QuicktimeSlide: Slide
	{
		private const string brameroQuicktimeName = "BrameroQuickTime";
		
		private string url;
		private bool scale = false;
		private bool loop = false;
		private bool sound = false;
		 
		
		 
		private bool badFile;

		
		public QuicktimeSlide(XmlElement config, int w, int h, Player player, SlideShow ss): base(config, w , h , player, ss)
		{

			Logger.info("[QuicktimeSlide] construct");
			 
			url = getResourcePath() + @"\" + (string)fields["file"];

			if((string)fields["scale"] == "true") scale = true;
			if((string)fields["loop"] == "true") loop = true;
			if((string)fields["sound"] == "true") sound = true;
 
			if(url == null || url=="")
			{
				badFile = true;
			}

			 
			BadSlide = badFile; 
		}
	
		#region control quick time
 
		protected override void init()
		{ 
			
		}
		 
		protected override string pause()
		{
			return null;
		}

		protected override void stop()
		{ 
			removeQuicktime();
			stopQuicktime();
		}
   
		protected override bool play()
		{
				 
			try 
			{
				if(!badFile)
				{
					//start quick time     
					start();
				}
					 
				// Returns true whenever no exception escapes, including when badFile skips the
				// launch.
				return true; 
			}
			catch(Exception e)
			{ 
				Logger.severe("[QuicktimeSlide]play error: " + e.Message); 
				return false; 
			}
		}
		 
		private void start()
		{
			  
			ArrayList pars = new ArrayList();
			 
			pars.Add(brameroQuicktimeName);

			// Example: url "res\movie.mov" with scale true and the others false gives
			// "|res\movie.mov|True|False|False", because bool.ToString yields True and False.
			string arg = "|"+url+"|"+scale.ToString()+"|"+loop.ToString()+"|"+sound.ToString();
             Logger.fine("[QuicktimeSlide]start BrameroQuicktime args=" +arg);
			pars.Add(arg);
			
			slideShow.playFile("external_exe", pars); 
		}
	  
		private void removeQuicktime()
		{ 
			 
		}
	
		public void stopQuicktime()
		{
			try
			{
				slideShow.stopFile("external_exe");
			}
			catch(Exception e)
			{
				Logger.severe("[QuicktimeSlide]stop error: " + e.Message); 
			}
		}
		#endregion
	}
}
