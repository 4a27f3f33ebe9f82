using System;
using System.IO;
using System.Collections;
using System.Xml;

using System.Threading;


using com.bramero.util;
using com.bramero.logging;

namespace com.bramero.feeds
{

    /// <summary>
    /// Keeps a disk cache of external XML feeds under "feed-external", refreshed on a timer, and
    /// maps each feed URL to its cached file path.
    /// </summary>
    public class ExternalFeedManager : FeedManager
    {
        private ArrayList keyList;

        public ExternalFeedManager(XmlNodeList fields)
            : base()
        {

            keyList = new ArrayList();

            long defalutInterval = getUpdateInterval(fields);

            // The configured value is in minutes and the timer needs milliseconds: 180 minutes
            // becomes 10,800,000 ms.
            this.interval = defalutInterval * 60 * 1000;

            is_busy = false;
        }

        /// <summary>
        /// Returns the "update_interval" field in minutes, or 180 when it is absent, unparsable or
        /// below 1.
        /// </summary>
        public long getUpdateInterval(XmlNodeList fields)
        {
            String full_update_interval = "";
            for (int i = 0; i < fields.Count; i++)
            {
                XmlElement f = (XmlElement)fields.Item(i);
                String aline = f.GetAttribute("name");

                if (aline.Equals("update_interval"))
                {
                    full_update_interval = f.InnerText;
                    break;
                }

            }

            long dl = 180;
            try
            {
                // An absent field leaves an empty string, so Parse throws and the catch supplies
                // the default.
                dl = long.Parse(full_update_interval);

            }
            catch (Exception t)
            {
                dl = 180;
                Logger.info("[ExternalFeedManager]ERROR: " + t.Message);
            }

            if (dl < 1)
            {

                dl = 180;
            }

            return dl;
        }

        /// <summary>
        /// The argument is compared with and stored as the millisecond interval, so values under
        /// 60000 (one minute) are ignored.
        /// </summary>
        public void setFeedUpdateCallBack(long newUpdateIntervalSec)
        {
            try
            {
                if (newUpdateIntervalSec != interval && newUpdateIntervalSec >= 60000)
                {
                    interval = newUpdateIntervalSec;
                    TimerCallback tcb = new TimerCallback(this.callCache);
                    // A new timer replaces the reference to the previous one, which is not
                    // disposed here.
                    timer = new Timer(tcb, null, 60000, this.interval);
                }
            }
            catch (Exception t)
            {
                Logger.severe("[ExtenalFeed]setFeedUpdateCallBack: " + t.Message);
            }
        }

        public override void setName(String name)
        {
            this.name = name;
            try
            {
                TimerCallback tcb = new TimerCallback(this.callCache);
                // The first refresh comes one minute after naming, then repeats every interval.
                timer = new Timer(tcb, null, 60000, this.interval);
            }
            catch (Exception t)
            {
                Logger.severe("[ExtenalFeed]setName: " + t.Message);
            }
            Logger.fine("[FeedManager]setName - set feed name: " + this.name + ", interval: " + interval + ", path:" + path);
        }

        public override void addKey(string val)
        {
            try
            {
                if (val != null)
                {
                    if(!val.StartsWith("http://") && !val.StartsWith("https://"))
                    {
                        //This is direct link to original feed xml file
                        val = "http://" + val;
                    }

                    if (!keyList.Contains(val))
                    {
                        keyList.Add(val);

                        // A new key is cached at once rather than waiting for the next timer tick.
                        this.cache(new string[] { val }, false);
                    }
                }
            }
            catch (Exception t)
            {
                Logger.warning(" ExternalFeedManager addKey=" + val + "..." + t.Message);
            }
        }

        private void callCache(Object state)
        {
            this.cache((string[])keyList.ToArray(typeof(string)), false);
        }

        public override void update(bool forceDownload)
        {
            this.cache((string[])keyList.ToArray(typeof(string)), forceDownload);
        }

        public override void cache(string[] keys, bool forceDownload)
        {

            // Timer ticks, update and addKey can overlap; a call that finds a run in progress
            // returns without caching its keys.
            if (is_busy)
                return;
            is_busy = true;


            string fld_cacheFeedLocation = getFeedCacheLocation() + "/feed-external";

            if (!Directory.Exists(fld_cacheFeedLocation))
                Directory.CreateDirectory(fld_cacheFeedLocation);

            for (int i = 0; i < keys.Length; i++)
            {
                try
               { if (keys[i] != null && keys[i].Trim() != "" && keys[i] != "off")
                    {
                        String url = keys[i].Trim();
                        
                        String fileToDownload = HTTPFileUtil.generateFileName(url);

                        if (!fileToDownload.EndsWith(".xml"))
                        {
                            fileToDownload += ".xml";
                        }

                        String urlToDownload = fld_cacheFeedLocation + "/" + fileToDownload;

                        Logger.finer("[FEED]Checking feed update: " + url);


                        bool isUpdated = false;

                        if (forceDownload)
                        {
                            // Downloads go to a ".tmp" file first so a failed or invalid download
                            // never overwrites the last good copy.
                            isUpdated = HTTPFileUtil.downloadFile(urlToDownload + ".tmp", url, urlToDownload, "FEED", "", "");

                        }
                        else
                        {
                            isUpdated = HTTPFileUtil.downloadFileIfNewer(urlToDownload + ".tmp", url, urlToDownload, "FEED", "", "");

                        }

                        if (isUpdated)
                        {
                            // Only a file that checks as XML replaces the cached copy; otherwise
                            // the previous version stays in use.
                            if (FileUtil.checkXmlFileWithXmlExtension(urlToDownload + ".tmp"))
                            {
                                Logger.finer("[FEED]Feed update is downloaded: " + urlToDownload);
                                FileUtil.replaceFile(urlToDownload + ".tmp", urlToDownload);
                                
                            }


                        }

                        if (File.Exists(urlToDownload))
                        {
                            if (fileToDownload.EndsWith(".xml"))
                            {

                                // The ".xml" suffix is removed before the media lookup, which gets
                                // the path without the extension.
                                fileToDownload = fileToDownload.Remove(fileToDownload.Length - 4, 4);
                            }

                            ArrayList downloadedmedia = FeedMediaManager.GetRssMedia(fld_cacheFeedLocation + "/" + fileToDownload, forceDownload);

                            if (downloadedmedia != null && downloadedmedia.Count != 0)
                            {
                                FeedMediaManager.AddMediaToDelete(downloadedmedia, fld_cacheFeedLocation + "/" + fileToDownload, getFeedCacheLocation() + "/FeedMediaToBeDeleted.txt");
                            }

                        }

                    }

                }
                catch (Exception t)
                {
                    Logger.severe("[ExtenalFeed]Unable to cache news feed with key: " + keys[i] + " " + t.Message);
                }
            }

            is_busy = false;
        }
        /// <summary>
        /// Returns the cached file path built the same way as in cache, whether or not the file
        /// exists yet; "off" yields null.
        /// </summary>
        public override string process(string key)
        {
            string rt = null;
            try
            {
                if (key != "off")
                {

                    String fld_cacheFeedLocation = getFeedCacheLocation() + "/feed-external";


                    String fileToDownload = HTTPFileUtil.generateFileName(key);

                    if (!fileToDownload.EndsWith(".xml"))
                    {
                        fileToDownload += ".xml";
                    }


                    String urlToDownload = fld_cacheFeedLocation + "/" + fileToDownload;

                    return urlToDownload;

                }
            }
            catch (Exception t)
            {
                Logger.severe("[ExtenalFeed]process: " + t.Message);
            }

            return rt;
        }
    }
}
