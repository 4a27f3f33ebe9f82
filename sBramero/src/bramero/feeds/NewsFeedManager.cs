/*
 * Downloads news feed XML files into a news folder under the feed cache location, and maps a feed
 * key to the path of its cached file. cache walks the given keys and fetches each usable one from
 * this.path into a temporary file. It swaps that file into place only after it passes an XML
 * check. process later turns a key into the path where that file is expected.
 */
using System;
using System.IO;
using com.bramero.logging;
using com.bramero.util;

namespace com.bramero.feeds
{
    public class NewsFeedManager : FeedManager
    {
        /// <summary>
        /// cache the news feed of every key that is set and not off
        /// </summary>
        public override void cache(String[] keys, bool forceDownload)
        {
            // A call made while an earlier one is still running returns at once and downloads
            // nothing. The flag is cleared only after the loop over all keys.
            if (this.is_busy)
            {
                return;
            }

            //change bool
            this.is_busy = true;

            //make sure we  have directories created
            string cacheLocation = this.getFeedCacheLocation() + "/" + "news";
            if (!Directory.Exists(cacheLocation))
            {
                Directory.CreateDirectory(cacheLocation);
            }

            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    // Skips null or blank keys, the plain word off, and any key whose first field
                    // is off, such as off|x.
                    if (keys[i] != null && keys[i].Trim() != "" && keys[i] != "off" && !keys[i].StartsWith("off" + "|"))
                    {
                        string key = (this.path + keys[i].Trim() + ".xml");
                        string downloadLoc = cacheLocation + "/" + keys[i].Trim() + ".xml";

                        string keyStr = keys[i];

                        // Only keys holding at least one '|' are fetched. The text before the
                        // first '|' names both the remote and the local file, so key abc|x
                        // downloads this.path + abc.xml into news/abc.xml.
                        String[] stateCityStr = keyStr.Split(new Char[] { '|' });
                        if (stateCityStr.Length >= 2)
                        {
                            if (stateCityStr.Length >= 2)
                            {
                                key = (this.path + stateCityStr[0] + ".xml");
                                downloadLoc = cacheLocation + "/" + stateCityStr[0] + ".xml";
                            }

                            Logger.finer("[FEED]Checking feed update: " + key);
                            bool downloaded = false;

                            if (forceDownload)
                            {
                                downloaded = HTTPFileUtil.downloadFile(downloadLoc + ".tmp", key, downloadLoc, "FEED", "", "");
                            }
                            else
                            {
                                downloaded = HTTPFileUtil.downloadFileIfNewer(downloadLoc + ".tmp", key, downloadLoc, "FEED", "", "");
                            }

                            // The download lands in a .tmp file and replaces the cached file only
                            // if it was fetched and passes the XML check, so a failed or malformed
                            // download leaves the previous copy untouched.
                            if (downloaded && FileUtil.checkXmlFileWithXmlExtension(downloadLoc + ".tmp"))
                            {
                                Logger.finer("[FEED]Feed update is downloaded: " + downloadLoc);
                                FileUtil.replaceFile(downloadLoc + ".tmp", downloadLoc);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one key is logged, and the loop goes on to the next key.
                    Logger.info("Unable to cache news feed with key: " + keys[i]);
                    Logger.severe("[NewsFeed]Unable to cache news feed with key: " + keys[i] + " " + e.Message);
                }
            }


            //set bool back
            this.is_busy = false;
        }


        /// <summary>
        /// Builds news/key.xml under the feed cache location from the key as given, without
        /// checking that the file exists. The key off yields null.
        /// </summary>
        public override String process(String key)
        {
            String cachedLocation = null;

            try
            {
                //off string
                if (key != "off")
                {
                    string cacheLocation = this.getFeedCacheLocation() + "/" + "news";

                    //now try to find it in the cached location
                    cachedLocation = cacheLocation + "/" + key + ".xml";
                }
            }
            catch (Exception e)
            {
                Logger.severe("[NewsFeed]process: " + e.Message);
            }

            return cachedLocation;
        }       
    }
}
