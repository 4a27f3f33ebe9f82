namespace com.bramero.feeds
{
using System;
using System.Collections;                  
using System.Threading;
using System.Xml;
using System.IO;
using com.bramero.util;
using com.bramero.logging;
using com.bramero.forms;


    /// <summary>
    /// Caches MLS feeds under "feed-mls". Keys are normalised to full URLs ending in ".xml" before
    /// use.
    /// </summary>
    public class MlsFeedManager : FeedManager
    {
	private ArrayList d;
	private System.Threading.Timer c;
	public MlsFeedManager(XmlNodeList fields)
        {
		d = new ArrayList();
		long updateIntervalInMin = getUpdateInterval(fields);
                // The setting is taken as seconds: the default 3*60*60 = 10800 gives 10,800,000
                // ms, three hours.
                this.interval = updateIntervalInMin * 1000;
                is_busy = false;
	}

	public override void cache(string[] keys , bool forceDownload)
        {
		if (is_busy)        return;
                is_busy = true;

		string local = getFeedCacheLocation() + "/feed-mls";
		if (!Directory.Exists(local)) Directory.CreateDirectory(local);

		for (int i = 0; i < keys.Length; i++) 
                {
			try 
                        {
				if (keys[i] != null && keys[i].Trim() != "" && keys[i] != "off") 
                                {
					string current = keys[i].Trim();
					string key     = HTTPFileUtil.generateFileName(current);
					// The local name is generateFileName of the full URL, with no ".xml" appended
					// here, unlike the other managers.
					string file    = local + "/" + key;

					Logger.finer("[FEED]Checking feed update: " + current);
					bool downloaded = false;

					if (forceDownload) 
                                        {
						downloaded = HTTPFileUtil.downloadFile(file + ".tmp",
								current , file, "FEED", "", "");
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

					// Media are collected whenever a cached file exists, even if nothing new was
					// downloaded this pass.
					if ( File.Exists(file) ) 
                                        {
						// GetMlsMedia is given the path without its ".xml" ending.
						if (key.EndsWith(".xml"))
							key = key.Remove(key.Length - 4,4);

						ArrayList asToBeDeleted = 
							FeedMediaManager.GetMlsMedia(local + "/" + key, forceDownload);
						if (asToBeDeleted != null && asToBeDeleted.Count > 0)
                                                {
							// save to file
							FeedMediaManager.AddMediaToDelete(asToBeDeleted, 
									local + "/" + key, 
									getFeedCacheLocation() + "/" + 
									"FeedMediaToBeDeleted.txt" );
						}
					 }
                                }        
			}
                        catch (Exception e)
                        {
				Logger.severe("[MlsFeed]Unable to cache news feed with key: "
						+ keys[i] + " " + e.Message);
			}
		}//for
		is_busy = false;
	}//cache()

	public override string process(string key)
        {
		string file = null;
		try 
                {
			if (key != "off") 
                        {
				string local = getFeedCacheLocation() + "/" + 
                                                                 "feed-mls";
                                 
				// This repeats the normalisation in addKey, so a bare "listing" becomes path +
				// "listing.xml" and hashes to the same file name.
				if (!key.StartsWith("http://") && !key.StartsWith("https://"))
					key = path + key;
				if (!key.EndsWith(".xml"))
					key = key + ".xml";
				key = HTTPFileUtil.generateFileName(key);
				file = local + "/" + key;
			}
		}
		catch (Exception e)
                {
			Logger.severe("[MlsFeed]process: " + e.Message);
		}
		return file;
	}//process()

      /// <summary>
      /// fields is not read. The interval comes from the feed-mls.updateInterval setting, and any
      /// failure or value below 1 gives 10800.
      /// </summary>
      public long getUpdateInterval(XmlNodeList fields)
      {
            long updateIntervalInMin = 3*60*60;

            try
            {
                updateIntervalInMin = XMLSettings.readLong("feed-mls.updateInterval");
            }
            catch (Exception e)
            {
                updateIntervalInMin = 3 * 60 * 60;
                Logger.severe("[MlsFeedManager]ERROR: " + e.Message);
            }

            if (updateIntervalInMin < 1)
            {
                updateIntervalInMin = 3 * 60 * 60;
            }

            return updateIntervalInMin;
        }

           //call back fun
        public void setFeedUpdateCallBack(long newUpdateIntervalSec)
        {
            try
            {
                if (newUpdateIntervalSec != this.interval && newUpdateIntervalSec >= 60000)
                {
                    this.interval = newUpdateIntervalSec;


                    TimerCallback timerDelegate = new TimerCallback(callCache);
                    c = new System.Threading.Timer(timerDelegate, null, 60000, this.interval);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[MlsFeed]setFeedUpdateCallBack: " + e.Message);
            }
         
        }//setFeedUpdateCallBack

      public override void setName(string name)
      {
            this.name = name;

            try
            {
                TimerCallback timerDelegate = new TimerCallback(callCache);
                c = new System.Threading.Timer(timerDelegate, null, 60000, this.interval);

                // path is read after the timer is created. The first tick comes 60 s later, so
                // path is normally set by then. If the read throws, path keeps its previous value.
                this.path = XMLSettings.readString(this.name + ".path");
            }
            catch (Exception e)
            {
                Logger.severe("[MlsFeed]setName: " + e.Message);
            }

            Logger.fine("[FeedManager]setName - set feed name: " + this.name + ", interval: " + this.interval + ", path:" + this.path);
            return;
      }

	public override void addKey(string val) 
        {
		try 
                {
			if (val != null) 
                        {

				// A relative key is joined to path, so keys added before setName use whatever path
				// held at that time.
				if (!val.StartsWith("http://") && !val.StartsWith("https://"))
					val = path  +val;
				//If feed url is not ended by ".xml", we'll add ".xml"
				if (!val.EndsWith(".xml"))
					val = val + ".xml";

				// Duplicates are checked after normalisation, so the same feed written two ways is
				// added once.
				if(!d.Contains(val)) 
                                {
					d.Add(val);
					cache(new string[]{val}, false);
				}
			}
		} 
                catch (Exception e) 
                {
			Logger.warning( " ExternalFeedManager addKey=" + val + "..." +  e.Message);
		}
	}
  private void callCache(Object state)
   {
     cache((string[])d.ToArray(typeof(string)), false);
   }
    }//class end
}//namespace end
