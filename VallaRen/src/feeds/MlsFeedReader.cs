/*
 * Turns an MLS feed key into the path of its cached XML file under the feed-mls folder of the feed
 * cache. A key of "off" or any exception gives null.
 */
using System;
using System.Xml;
using com.bramero.logging; 
using com.bramero.util;
namespace com.bramero.feeds
{
	/// <summary>
	/// Summary description for MlsFeedReader.
	/// </summary>
	public class MlsFeedReader :FeedReader
	{
		public MlsFeedReader(XmlNodeList fields)
		{
		}

 
	 
		public override  string process(string key)
		{
			string return_content=null;

			 
			try
			{
				if(key != "off")
				{
					
					string mlsDir = getFeedCacheLocation() + @"\feed-mls";
					
					// Relative keys are prefixed with the reader's path, and ".xml" is added
					// before the file name is generated. For example, "listings" becomes path +
					// "listings.xml" first.
					if(!key.StartsWith("http://")&& !key.StartsWith("https://"))
						key = path + key; 
					 
					
					if(!key.EndsWith(".xml"))
						key +=".xml";
					
					key =  HTTPFileUtil.generateFileName(key);
					
					return_content = mlsDir +@"\"+key;
					
				 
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
