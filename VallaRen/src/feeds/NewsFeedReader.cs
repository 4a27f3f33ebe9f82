/*
 * Maps a feed key to <cache root>\feeds\news\<key>.xml, using a fixed "news" folder instead of the
 * reader's name.
 */
using System;
using com.bramero.logging;


namespace com.bramero.feeds
{
    public class NewsFeedReader : FeedReader
    {
        public override string process(string key)
        {
            string feedPath = null;
            try
            {
                // The key "off" returns null, and so does any exception while building the path.
                if (key != "off")
                {
                    string newsFeedLocation = getFeedCacheLocation() + @"\" + "news";
                    feedPath = newsFeedLocation + @"\" + key + ".xml";
                }

            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }

            return feedPath;
        }

    }
}
