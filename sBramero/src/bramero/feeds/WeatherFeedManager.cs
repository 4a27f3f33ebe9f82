namespace com.bramero.feeds
{
using System;
using com.bramero.util;
using System.IO;
using com.bramero.logging;
using com.bramero.forms;


/// <summary>
/// Caches weather feeds under "weather", keyed by a name joined to path.
/// </summary>
public class WeatherFeedManager:FeedManager
 {
     public override void cache(string[] keys, bool forceDownload)
        {
            if (is_busy) return;
            is_busy = true;

            string local = getFeedCacheLocation() + "/" + "weather";
            if (!Directory.Exists(local)) Directory.CreateDirectory(local);

            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    if (keys[i] != null && keys[i].Trim() != "" && keys[i] != "off")
                    {
                        // Trims in place, so the caller's array holds the trimmed keys afterwards.
                        keys[i] = keys[i].Trim();

                        string current = path + keys[i] + ".xml";
                        string file = local + "/" + keys[i] + ".xml";
                        string[] sMediaSettings = keys[i].Split(new char[] { '|' });

                        if (sMediaSettings.Length >= 1)
                        {
                            // For "name|x", only "name" picks the remote and local files.
                            if (sMediaSettings.Length  >= 2)
                            {
                                current = path + sMediaSettings[0] + ".xml";
                                file = local + "/" + sMediaSettings[0] + ".xml";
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
                            // The cached file is replaced only by a downloaded ".tmp" file that
                            // passes the XML check.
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
                    Logger.info("Unable to cache weather feed with key: " + keys[i]);
                    Logger.severe("[WeatherFeed]Unable to cache news feed with key: "
                            + keys[i] + " " + e.Message);
                }
            }//for
            is_busy = false;
        }//cache()

        /// <summary>
        /// There is no "off" check here: "off" maps to weather/off.xml. A null key throws, is
        /// logged, and returns null.
        /// </summary>
        public override string process(string key)
        {
            string file = null;
            try
            {
                string local = getFeedCacheLocation() + "/" + "weather";
                key = key.Trim();

                file = local + "/" + key + ".xml";

            }
            catch (Exception e)
            {
                Logger.severe("[WeatherFeed]process: " + e.Message);
            }
            return file;
        }//process()

        
    } //end of class
}//end of namespae
