/*
 * Maps an external feed key to the path of its cached XML file under the feed-external folder of
 * the feed cache. A key of "off" or any exception yields null.
 */
using System;
 
using System.Xml;
using com.bramero.logging;
using com.bramero.util;

namespace com.bramero.feeds
{
	public class ExternalFeedReader : FeedReader 
	{


		public ExternalFeedReader(XmlNodeList fields)
		{
		}
		
		
		
		public override string process(string key)
		{
			string return_content = null;

			try
			{
				if(key != "off")
				{
					string externalDir = getFeedCacheLocation() + @"\feed-external";
					string keyFileName =  HTTPFileUtil.generateFileName(key);
					// The ".xml" extension is added only when the generated name lacks it.
					if(!keyFileName.EndsWith(".xml"))
						keyFileName +=".xml";
					
					return_content = externalDir +@"\"+keyFileName;
				}
			}
			catch(Exception ex)
			{
				Logger.throwing(ex); 
			}
			
			return return_content;
		}
	}
}
