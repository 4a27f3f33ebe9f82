/*
 * Builds a weather feed's cache path as the trimmed key plus ".xml" in the weather folder. There
 * is no "off" check, and a null key ends in a logged exception and a null result.
 */
using System;
 
using com.bramero.logging;
namespace com.bramero.feeds
{
	 
	/// <summary>
	/// Summary description for WeatherFeedReader.
	/// </summary>
	public class WeatherFeedReader : FeedReader 
	{
		
		 
		
		public override string process(string key)
		{
			string return_content = null;

			try
			{
				string weatherDir = getFeedCacheLocation() + @"\weather";
					key = key.Trim();
					return_content = weatherDir +@"\"+key+".xml";
			}
			catch(Exception ex)
			{
				Logger.throwing(ex); 
			}
			
			return return_content;
		}
		
	}
}
