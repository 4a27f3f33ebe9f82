/*
 * Maps a feed key to the cached XML file <cache root>\feeds\<name>\<key>.xml, using this reader's
 * name as the folder.
 */
using System;
using com.bramero.logging;

namespace com.bramero.feeds
{
    public class GenericFeedReader : FeedReader
    {
        public override string process(string key)
        {

            string feedPath = null;
            try
            {
                // The key "off" yields null, meaning no feed file; callers must handle that.
                if (key != "off")
                {
                    string feedLocation = getFeedCacheLocation() + @"\" + name;
                    feedPath = feedLocation + @"\" + key + ".xml";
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
