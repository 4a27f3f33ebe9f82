/*
 * Creates feed readers on demand and caches them in one static table, so repeated requests for the
 * same key return the same reader instance. External, MLS and Facebook readers are keyed by a kind
 * prefix plus a file name generated from the URL, and they receive the configured field list.
 * Other readers are keyed by the feed name itself and chosen by a switch, with a generic reader as
 * the fallback for names starting "feed-". A null or empty URL yields null, and unrecognized names
 * are logged and yield null without being cached.
 */
using System;
using com.bramero.logging;
using System.Collections;
using System.Xml;
using com.bramero.util;

namespace com.bramero.feeds
{
	/// <summary>
	/// Summary description for FeedManagerFactory.
	/// </summary>
	public class FeedReaderFactory
	{
		public FeedReaderFactory()
		{
		}

        /// <summary>
        /// Public and shared by every factory method; maps a cache key to its reader.
        /// </summary>
        public static Hashtable FEEDS = new Hashtable();

        public static FeedReader getExternalFeedManager(String url, XmlNodeList fields)
        {
            if (url != null && url.Length > 0)
            {
                String feedName = "feed-external_" + HTTPFileUtil.generateFileName(url);
                // The Hashtable indexer returns null both for a missing key and for a key stored
                // with a null value, so both cases build a new reader.
                FeedReader manager = (FeedReader)FEEDS[feedName];
                if (manager == null)
                {
                    manager = new ExternalFeedReader(fields);
                    if (manager != null)
                    {
                        manager.setName(feedName);
                        // Reached only when the key is absent or holds null; removing it first
                        // keeps Add from throwing ArgumentException on an existing key.
                        if (FEEDS.ContainsKey(feedName))
                        {
                            FEEDS.Remove(feedName);
                        }
                        FEEDS.Add(feedName, manager);
                    }
                }
                else
                {
                    try
                    {
                        // A cached object under this key that is not an ExternalFeedReader fails
                        // the cast; the exception is logged and the cached object is still
                        // returned unchanged.
                        manager = (ExternalFeedReader)manager;
                    }
                    catch (Exception exc)
                    {
                        Logger.throwing(exc);
                    }
                }
                return manager;
            }
            else
            {
                return null;
            }
        }

        public static FeedReader getMlsFeedManager(String url, XmlNodeList fields, Player player)
        {
            if (url != null && url.Length > 0)
            {
                String feedName = "feed-mls_" + HTTPFileUtil.generateFileName(url);
                FeedReader manager = (FeedReader)FEEDS[feedName];
                if (manager == null)
                {
                    manager = new MlsFeedReader(fields);
                    if (manager != null)
                    {
                        // Unlike the external reader, the name set here is the fixed "feed-mls"
                        // rather than the URL-specific cache key, so every MLS reader reports the
                        // same name.
                        manager.setName("feed-mls");
                        if (FEEDS.ContainsKey(feedName))
                        {
                            FEEDS.Remove(feedName);
                        }
                        FEEDS.Add(feedName, manager);
                    }
                }
                else
                {
                    try
                    {
                        manager = (MlsFeedReader)manager;
                    }
                    catch (Exception exc)
                    {
                        Logger.throwing(exc);
                    }
                }
                return manager;
            }
            else
            {
                return null;
            }
        }

        public static FeedReader getFacebookFeedManager(String url, XmlNodeList fields, Player player)
        {
            if (url != null && url.Length > 0)
            {
                String feedName = "feed-facebook_" + HTTPFileUtil.generateFileName(url);
                FeedReader manager = (FeedReader)FEEDS[feedName];
                if (manager == null)
                {
                    manager = new FacebookFeedReader(fields);
                    if (manager != null)
                    {
                        // As with MLS, every Facebook reader gets the same name even though each
                        // URL has its own cache entry.
                        manager.setName("feed-facebook");
                        if (FEEDS.ContainsKey(feedName))
                        {
                            FEEDS.Remove(feedName);
                        }
                        FEEDS.Add(feedName, manager);
                    }
                }
                else
                {
                    try
                    {
                        manager = (FacebookFeedReader)manager;
                    }
                    catch (Exception exc)
                    {
                        Logger.throwing(exc);
                    }
                }
                return manager;
            }
            else
            {
                return null;
            }
        }

		public static FeedReader  getFeedManager(String feedName, Player player)
		{
			// feedName must not be null, since a Hashtable lookup with a null key throws
			// ArgumentNullException.
			FeedReader manager = (FeedReader)FEEDS[feedName];
			if(manager == null)
			{			
				switch(feedName)
				{
					case "feed-yahoonews" :
						manager = new NewsFeedReader();
						break;
                    case "feed-rssweather" :
                        manager = new WeatherFeedReader();
                        break;                        
					// "beam" has no "feed-" prefix, so this case is the only way to get a
					// BeamFeedReader.
					case "beam":
                        manager = new BeamFeedReader();
						break;
					default:
						break;
				}
			
				if(manager == null)
				{
					// Any other "feed-" name, such as "feed-custom", gets a GenericFeedReader. A
					// name without the prefix is only warned about and is not cached, so every
					// later call warns again.
					if(feedName.StartsWith("feed-") )
					{
						manager = new GenericFeedReader();
					}
					else
					{
						Logger.warning("Unrecognized feed type: "+feedName);
					}
				}
			
				if(manager != null)
				{
					manager.setName(feedName);
					// Add is used here without first removing the key, so a key already stored
					// with a null value would make Add throw.
					FEEDS.Add(feedName, manager);
				}
			}
			return manager;
		}

	}
}
