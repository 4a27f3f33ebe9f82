namespace com.bramero.feeds
{
using System;
using System.Collections;
using com.bramero.util;
using System.IO;
using com.bramero.logging;
using com.bramero.forms;


public class GenericFeedManager:FeedManager
 {
     public override void cache(string[] keys, bool forceDownload)
        {
            // A call made while a pass is running returns at once; its keys are not queued and are
            // not cached by this call.
            if (is_busy) return;
            is_busy = true;

            string local = getFeedCacheLocation() + "/" + this.name;
            if (!Directory.Exists(local)) Directory.CreateDirectory(local);

            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    // Null, blank, "off" and "off|..." keys are skipped. Only the exact untrimmed
                    // "off" is caught here; a padded " off " is caught after trimming.
                    if (keys[i] != null && keys[i].Trim() != "" && keys[i] != "off" && !keys[i].StartsWith("off|"))
                    {
                        string current = path + keys[i].Trim() + ".xml";
                        string file = local + "/" + keys[i].Trim() + ".xml";
                        string[] sMediaSettings = keys[i].Trim().Split(new char[] { '|' });

                        if(sMediaSettings[0] != "off")
                        {

                            // A key such as "news|true" uses only the first part for both files:
                            // path + "news.xml" remotely and local/news.xml in the cache.
                            if (sMediaSettings.Length  >= 2)
                            {
                                current = path + sMediaSettings[0] + ".xml";
                                file = local + "/" + sMediaSettings[0] + ".xml";
                            }
                           
                            Logger.finer("[FEED]Checking feed update: " + current);
                            bool downloaded = false;
                            if (forceDownload)
                            {
                                // The download goes to a ".tmp" file, and the cached file is
                                // replaced only if that file passes the XML check. A failed or
                                // invalid download leaves the previous copy in use.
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


                                bool bDelMultiMsgFilesAtStart = false;
                                // The second part is the flag. If the key has no '|', the index
                                // throws and the flag is false, as it is for any text that
                                // bool.Parse rejects.
                                try
                                { bDelMultiMsgFilesAtStart = bool.Parse(sMediaSettings[1]); }
                                catch { bDelMultiMsgFilesAtStart = false; }

                                // Media are queued for deletion only after a new file has replaced
                                // the cache. They are appended to the list shared by all feeds in
                                // the cache root.
                                if (bDelMultiMsgFilesAtStart)
                                {
                                    // get media that should be deleted...
                                    ArrayList asToBeDeleted =
                                        FeedMediaManager.GetApNewsMedia(local + "/" + sMediaSettings[0], forceDownload);
                                    if (asToBeDeleted != null && asToBeDeleted.Count > 0)
                                    {
                                        // save to file
                                        FeedMediaManager.AddMediaToDelete(asToBeDeleted,
                                                local + "/" + sMediaSettings[0],
                                                getFeedCacheLocation() + "/" +
                                                "FeedMediaToBeDeleted.txt");
                                    }
                                }
                                
                            }
                        }

                        

                        
                    }
                }
                catch (Exception e)
                {
                    // A failure is logged per key, and the loop goes on with the next key.
                    Logger.info("[GenericFeed]Unable to cache news feed with key: " + keys[i]);
                    Logger.severe("[GenericFeed]Unable to cache news feed with key: "
                            + keys[i] + " " + e.Message);
                }
            }//for
            is_busy = false;
        }//cache()

        /// <summary>
        /// Returns the expected cache path even if the file is not there yet. Returns null for
        /// "off" or on failure. The key is used as given, with no trim or '|' split.
        /// </summary>
        public override string process(string key)
        {
            string file = null;
            try
            {
                if (key != "off")
                {
                    string local = getFeedCacheLocation() + "/" + this.name;

                    file = local + "/" + key + ".xml";
                } 
            }
            catch (Exception e)
            {
                Logger.severe("[GenericFeed]process: " + e.Message);
            }
            return file;
        }//process()

        
    } //end of class
}//end of namespae
