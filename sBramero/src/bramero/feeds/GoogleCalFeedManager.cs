using System;
using System.Threading;
using System.Collections;
using System.Xml;
using com.bramero.util;
using com.bramero.logging;
using com.bramero.forms;


namespace com.bramero.feeds
{
    /// <summary>
    /// Caches feeds given as URLs under the shared "feed-external" folder, named by
    /// HTTPFileUtil.generateFileName. A timer started in setName refreshes them.
    /// </summary>
    public class GoogleCalFeedManager : FeedManager
    {
        System.Threading.Timer timer;
        private ArrayList keys;

        #region Constructor
        public GoogleCalFeedManager(XmlNodeList fields)
        {
            keys = new ArrayList();

            long updateIntervalInMin = getUpdateInterval(fields);
            // The interval is held in milliseconds, so the default of 180 minutes gives 180 * 60 *
            // 1000 = 10,800,000 ms.
            this.interval = updateIntervalInMin * 60 * 1000;
        }
        #endregion

        /// <summary>
        /// Uses the first field whose name attribute is "update_interval". A missing field, an
        /// unparsable value or anything below 1 all fall back to 180 minutes.
        /// </summary>
        public long getUpdateInterval(XmlNodeList fields)
        {
            string updateIntervalInMin = "";

            int count = fields.Count;
            for (int i = 0; i < count; i++)
            {
                System.Xml.XmlElement field = (System.Xml.XmlElement)(object)fields.Item(i);
                string type = field.GetAttribute("name");

                //get update interval
                if (type.Equals("update_interval"))
                {
                    updateIntervalInMin = field.InnerText;
                    break;
                }

            }
            long updateIntervalInMinLong = 180;

            try
            {
                updateIntervalInMinLong = Int64.Parse(updateIntervalInMin);
            }
            catch (Exception e)
            {
                updateIntervalInMinLong = 180;
                Logger.info("[ExternalFeedManager]ERROR: " + e.Message);
            }

            if (updateIntervalInMinLong < 1)
            {
                updateIntervalInMinLong = 180;
            }

            return updateIntervalInMinLong;
        }//getUpdateInterval()


        //call back fun
        public void setFeedUpdateCallBack(long newUpdateIntervalSec)
        {
            try
            {
                // The value is compared in the same unit as interval (ms). Values under 60000 (one
                // minute), or equal to the current interval, leave the timer as it is.
                if (newUpdateIntervalSec != this.interval && newUpdateIntervalSec >= 60000)
                {
                    this.interval = newUpdateIntervalSec;

                    TimerCallback timerDelegate = new TimerCallback(callCache);
                    // The new timer fires first after 60 s, then every interval. The field now
                    // refers to it in place of the earlier one.
                    timer = new System.Threading.Timer(timerDelegate, null, 60000, this.interval);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[GoogleFeed]setFeedUpdateCallBack: " + e.Message);
            }

        }//setFeedUpdateCallBack

        public override void setName(string name)
        {
            this.name = name;
            try
            {
                TimerCallback timerDelegate = new TimerCallback(callCache);
                // interval must already be set, which the constructor does; otherwise the period
                // would be whatever interval held.
                timer = new System.Threading.Timer(timerDelegate, null, 60000, this.interval);
            }
            catch (Exception e)
            {
                Logger.severe("[GoogleFeed]setName: " + e.Message);
            }

        }


        public override void addKey(string val)
        {
            try
            {
                if (null != val)
                {
                    if (!val.StartsWith("http://") && !val.StartsWith("https://"))
                        val = "http://" + val;

                    if (!keys.Contains(val))
                    {
                        keys.Add(val);
                        // A new key is cached at once, without forcing a download.
                        cache(new string[] { val }, false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.warning(" ExternalFeedManager addKey=" + val + "..." + e.Message);
            }
        }


        private void callCache(System.Object state)
        {
            // Runs on a timer thread and caches every key added so far.
            cache((string[])keys.ToArray(typeof(string)), false);
        }

        public override void cache(string[] keys, bool forceDownload)
        {


            // The folder does not depend on name, so all instances share one cache folder.
            string local = getFeedCacheLocation() + "/" + "feed-external";
            if (!System.IO.Directory.Exists(local)) System.IO.Directory.CreateDirectory(local);

            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    if (keys[i] != null && keys[i].Trim() != "" && keys[i] != "off")
                    {
                        string current = keys[i].Trim();
                        // The file name comes from the whole trimmed key. With a '|', it is
                        // rebuilt below from the first part only.
                        string key = HTTPFileUtil.generateFileName(current);
                        string file = local + "/" + key + ".xml";
                        string[] sMediaSettings = keys[i].Split(new char[] { '|' });


                        if (sMediaSettings.Length >= 1)
                        {
                            if (sMediaSettings.Length >= 2)
                            {
                                current = sMediaSettings[0];
                                file = local + "/" + HTTPFileUtil.generateFileName(sMediaSettings[0]) + ".xml";
                            }

                            Logger.finer("[FEED]Checking feed update: " + current);
                            bool downloaded = false;
                            if (forceDownload)
                            {
                                downloaded = HTTPFileUtil.downloadFile(file + ".tmp",
                                        current, file, "FEED", "", "");
                            }
                            else
                            {
                                downloaded = HTTPFileUtil.downloadFileIfNewer(
                                        file + ".tmp", current, file, "FEED", "", "");
                            }
                            if (downloaded && FileUtil.checkXmlFileWithXmlExtension(file + ".tmp"))
                            {
                                Logger.finer("[FEED]Feed update is downloaded: " + file);
                                FileUtil.replaceFile(file + ".tmp", file);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.info("Unable to cache news feed with key: " + keys[i]);
                    Logger.severe("[GoogleFeed]Unable to cache news feed with key: "
                            + keys[i] + " " + e.Message);
                }

            }
        }


        public override string process(string key)
        {
            string file = null;
            try
            {
                if (key != "off")
                {
                    string local = getFeedCacheLocation() + "/" +
                                                                  "feed-external";

                    // The key must already be in the form addKey stores (scheme included, no '|'
                    // part) to map to the same file that cache writes.
                    string f = HTTPFileUtil.generateFileName(key);
                    file = local + "/" + f + ".xml";
                }
            }
            catch (Exception e)
            {

                Logger.severe("[GoogleFeed]process: " + e.Message);
            }
            return file;
        }

    }//class
}
