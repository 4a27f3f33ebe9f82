/*
 * Abstract base for feed readers: it stores the feed name, reads settings prefixed by that name
 * and builds the feeds folder under the configured cache root. Subclasses turn a key into a file
 * path.
 */
using System;
using com.bramero.logging;

namespace com.bramero.feeds
{
    public abstract class FeedReader
    {
        protected string name;
        protected string path;

        public FeedReader()
        {
        }

        public virtual void setName(string name)
        {
            // convert old style config feed-yahoonews.key to feed-news.key
            if (name != null && name.Equals("feed-yahoonews"))
            {
                name = "feed-news";
            }

            this.name = name;
        }

        protected string getSetting(string key)
        {
            // For the name "feed-news" and the key "url", the setting read is "feed-news.url".
            return com.bramero.util.XMLSettings.readString(name + "." + key);
        }


        public abstract string process(string key);

        public string getFeedCacheLocation()
        {
            string appPath = com.bramero.util.AppUtil.GetAppPath() + @"\";
            return appPath + com.bramero.util.XMLSettings.readString("cache.root") + @"\feeds";
        }
    }
}
