using System;
using System.Xml;
using com.bramero.logging;
using System.Web;
using com.bramero.util;

namespace com.bramero.feeds
{
	public class GoogleCalFeedReader :  FeedReader
	{
		public GoogleCalFeedReader(XmlNodeList fields)
		{
		}

		/// <summary>
		/// Returns null for key "off" or on failure; the built path is never checked to exist.
		/// </summary>
		public override string process(string key)
		{
			string feedFile=null;
			try
			{
				if(key!="off")
				{
					string googleCalFeedExternalDir=getFeedCacheLocation()+"\\feed-external";
					string hashedKey=HTTPFileUtil.generateFileName(key);
					feedFile=googleCalFeedExternalDir+"\\"+hashedKey+".xml";
				}
			}
			catch(Exception ex)
			{
				Logger.throwing(ex);
			}

			return feedFile;
		}
	}
}
