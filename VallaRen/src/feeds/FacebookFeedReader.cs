using System;
using System.Xml;
using com.bramero.logging;
using com.bramero.util;

namespace com.bramero.feeds
{
	/// <summary>
	/// Maps a Facebook feed URL to its cached XML file under feeds\feed-facebook.
	/// </summary>
	public class FacebookFeedReader : FeedReader
	{
		public FacebookFeedReader(XmlNodeList fields)
		{
		}

		public override string process(string key)
		{
			string return_content = null;
			try
			{
				if (key != "off")
				{
					string keyFileName = HTTPFileUtil.generateFileName(key);
					if (!keyFileName.EndsWith(".xml"))
						keyFileName += ".xml";
					return_content = getFeedCacheLocation() + @"\feed-facebook\" + keyFileName;
				}
			}
			catch (Exception ex)
			{
				Logger.throwing(ex);
			}
			return return_content;
		}
	}
}
