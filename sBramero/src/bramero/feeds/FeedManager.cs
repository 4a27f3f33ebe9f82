using System;
using System.Collections;
using System.IO;
using com.bramero.util;
using com.bramero.logging;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Xml;
using System.Web;
using com.bramero.forms;

namespace com.bramero.feeds
{
/// <summary>
/// Subclasses cache content for each key. The timer calls cache for all keys every interval, and
/// settings are read as "&lt;name&gt;.updateInterval" and "&lt;name&gt;.path".
/// </summary>
public abstract class FeedManager {

	protected String name;
    protected long interval;
    protected String path;
    protected System.Threading.Timer timer;

    protected ArrayList keys;
    protected bool is_busy;

	protected sBramero sbramero = null; 

	public FeedManager(){
		keys = new ArrayList();
	}

	public void setPlayer(sBramero sbramero){
		this.sbramero=sbramero;
	}
	
	/// <summary>
	/// feed-yahoonews is stored as feed-news, so its settings are read under that name. The first
	/// timer tick comes after 60 seconds.
	/// </summary>
	public virtual void setName(String name) {

		is_busy = false;

		if (name != null && name.Equals("feed-yahoonews")) {
			name = "feed-news";
		}

		this.name = name;

        try
        {
            
			try {
				interval = XMLSettings.readLong(this.name + ".updateInterval");
				// The setting is in seconds, and 0 or less means 30 minutes. For example, 600
				// becomes 600000 ms.
				if (interval <= 0) { interval = 30 * 60; }
				interval *= 1000;
			}
			catch (Exception ex) {
                Logger.severe("[FeedManager]ERROR: "+ex.Message);
				// -1 equals Timeout.Infinite, so the timer fires once after a minute and only
				// repeats after checkInterval changes it.
				interval = -1;
			}

			path = XMLSettings.readString(this.name + ".path");

			// The default path turns dashes into folders. For example, feed-news gives
			// ".../content/feed/news/".
			if (string.IsNullOrEmpty(path)) {
				String feedPath = this.name.Replace("-", "/");
				path = "http://www.signage-host.example/content/" + feedPath + "/";
			}

                TimerCallback timerDelegate = new TimerCallback(callCache);
                timer = new System.Threading.Timer(timerDelegate, null, 60000, interval);
        }
		catch (Exception err) {
            Logger.severe("[FeedManager]setName: " + err.Message);
		}
        Logger.fine("[FeedManager]setName - set feed name: " + this.name + ", interval: " + interval + ", path:" + path);
	}

    /// <summary>
    /// Rereads the interval on each tick, so a changed setting takes effect without a restart. The
    /// timer is only changed when the value differs.
    /// </summary>
    private void checkInterval()
    {
		long newInterval = XMLSettings.readLong(name + ".updateInterval");
		if (newInterval <= 0) { newInterval = 30 * 60; }
		newInterval *= 1000;

        if (interval != newInterval)
        {
			interval = newInterval;
			if (timer != null) {
				timer.Change(interval, interval);
			}
			
        }
    }

	/// <summary>
	/// An empty setting keeps the current path instead of going back to the default.
	/// </summary>
	private void checkURL()
	{
		String newPath = XMLSettings.readString(name + ".path");
		if (!string.IsNullOrEmpty(newPath)) { path = newPath; }
	}

    private void callCache(object state)
    {
		checkInterval();
		checkURL();
		cache((string[])keys.ToArray(typeof(string)), false);
    }

    /// <summary>
    /// A duplicate key is ignored, and the match is case-sensitive. A new key is cached at once
    /// instead of waiting for the timer.
    /// </summary>
    public virtual void addKey(String val){
		if (!keys.Contains(val))
		{
			keys.Add(val);
            cache(new String[]{val}, false);
		}
	}
	
	protected String getSetting(String key){
		return XMLSettings.readString(name+"."+key);
	}
	
	public String getFeedCacheLocation(){
		String rootPath = AppUtil.GetAppPath();
		String sCachePath = rootPath+XMLSettings.readString("cache.root")+"/feeds";
		return sCachePath;
	}

	public abstract void cache(String[] keys, Boolean forceDownload);

	public abstract String process(String key);

    public virtual void update(bool forceDownload)
    {
		checkInterval();
		checkURL();
		cache((string[])keys.ToArray(typeof(string)), forceDownload);
    }

}

/// <summary>
/// Builds one URL from the yahoo_weather, woeid and degree_uint fields. cache and process use that
/// URL, not the keys.
/// </summary>
public class YahooWeatherFeedManager : FeedManager {

	private string yahoo_weather = "";
	private string woeid = "";
	private string degree_uint = "";
	private string url = "";

	public YahooWeatherFeedManager(XmlNodeList fields){
		
		keys =new ArrayList();
		for(int i= 0; i< fields.Count; i++){
			XmlElement element = (XmlElement) fields.Item(i);
			string attrName = element.GetAttribute("name");
			if(attrName.Equals("yahoo_weather")){
				yahoo_weather = element.InnerText;
			}else if (attrName.Equals("woeid")){
				woeid = element.InnerText;
			}else if (attrName.Equals("degree_uint")){
				degree_uint = element.InnerText;
			}
		}
		
		// For example, "base?", "123" and "c" give "base?w=123&u=c", so the prefix must already
		// end with ? or &.
		url = yahoo_weather + "w=" + woeid+"&u="+degree_uint;
		
		long sec = getUpdateInterval(fields);
		
		// 30 minutes gives 30 × 60 × 1000 = 1800000 ms.
		interval = sec * 60* 1000;
        is_busy = false; 
	}


	/// <summary>
	/// Always 30, read as minutes by the constructor. The fields are not read.
	/// </summary>
	public long getUpdateInterval(XmlNodeList fields)
        {
			return 30;
        }

	/// <summary>
	/// The argument is in milliseconds. A value equal to the current interval, or under one minute,
	/// is ignored.
	/// </summary>
	public void setFeedUpdateCallBack(long newUpdateIntervalSec)
        {
			try
			{			
                if (newUpdateIntervalSec != interval && newUpdateIntervalSec >= 1 * 60 * 1000)
                {
                    interval = newUpdateIntervalSec;
                    TimerCallback timerDelegate = new TimerCallback(callCache);
                    timer = new System.Threading.Timer(timerDelegate, null, 60000, interval);
                }
                	
			}
            catch (Exception err)
			{
                Logger.severe("[YahooWeatherFeedManager]setFeedUpdateCallBack: " + err.Message);
			}
        }

	/// <summary>
	/// No name mapping and no settings are read. The interval from the constructor is kept, and the
	/// first tick comes after 60 seconds.
	/// </summary>
	public override void setName(string name) {

		this.name = name;

		try
		{
                TimerCallback timerDelegate = new TimerCallback(callCache);
                timer = new System.Threading.Timer(timerDelegate, null, 60000, interval);
			
		}
		catch (Exception err)
		{
            Logger.severe("[YahooWeatherFeedManager]setName: " + err.Message);
		}
        Logger.fine("[YahooWeatherFeedManager]setName - set feed name: " + this.name + ", interval: " + interval + ", path:" + path);
	}

    public override void addKey(String val)
    {
        try
        {

            if (val != null)
            {
                if (!val.StartsWith("http://") && !val.StartsWith("https://"))
                {
                    val = "http://" + val;
                }
              

                if (!keys.Contains(val))
                {
                    keys.Add(val);
                    cache(new String[] { val }, false);
                }
            }
        }
        catch (Exception err)
        {
            Logger.warning("[YahooWeatherFeedManager] addKey=" + val + "..."+err.Message);
        }
    }

    /// <summary>
    /// Timers created in this class bind to this method, so the interval and path settings are not
    /// reread.
    /// </summary>
    private void callCache(object state)
    {
        cache((string[])keys.ToArray(typeof(string)), false);
    }

    public override void update(bool forceDownload)
    {	
        cache((string[])keys.ToArray(typeof(string)), forceDownload);
    }

    /// <summary>
    /// is_busy skips a call while another one runs, so overlapping ticks do not download at the
    /// same time.
    /// </summary>
    public override void cache(String[] keys, Boolean forceDownload)
    {

        if (is_busy)
        {
            return;
        }
        is_busy = true;

		// This folder name must match the one in process.
		String cachePath = getFeedCacheLocation() +"/feed-yahoowaether";
		if(!Directory.Exists(cachePath)){
			Directory.CreateDirectory(cachePath);
		}
		
		try{
			string outFileName = HTTPFileUtil.generateFileName(url);
			if(!outFileName.EndsWith(".xml")){
				outFileName = outFileName + ".xml";
			}

            string oldXmlFileName = cachePath + "/" + outFileName;
			// The download goes to a .tmp file, and the cached file is replaced only if the
			// download succeeds and is XML. Otherwise the previous copy stays.
			string downloadFile = oldXmlFileName + ".tmp";

			Logger.finer("[FEED]Checking feed update: "+url);
			bool downloadIfNewer_ok = false;
			if(forceDownload) {
				downloadIfNewer_ok = HTTPFileUtil.downloadFile(downloadFile, url, oldXmlFileName, "FEED", "", "");
			}else{
				downloadIfNewer_ok = HTTPFileUtil.downloadFileIfNewer(downloadFile, url, oldXmlFileName, "FEED", "", "");	
			}
			
			if (downloadIfNewer_ok && FileUtil.checkXmlFileWithXmlExtension(downloadFile)) //should be a xml file
			{
				Logger.finer("[FEED]Feed update is downloaded: " + oldXmlFileName);

                FileUtil.replaceFile(downloadFile, oldXmlFileName);
			}

		} catch(Exception ex){
			Logger.severe("[YahooWeatherFeedManager]Unable to cache news feed with key: "+ url +" "+ ex.Message);
		}

        is_busy = false;

    }
	
	/// <summary>
	/// Returns the cached path for the URL whatever the key is. The file may not exist yet. The
	/// result is null when the URL is "off" or on error.
	/// </summary>
	public override String process(String key){
		
		String oldXmlFilePath = null;
		try
		{
			if (url != "off") {
				String cachePath = getFeedCacheLocation() +"/feed-yahoowaether";
				string outFileName = HTTPFileUtil.generateFileName(url);
				if(!outFileName.EndsWith(".xml")){
					outFileName = outFileName + ".xml";
				}
				oldXmlFilePath = cachePath + "/" + outFileName;
			}
			
		} catch(Exception ex){
			Logger.severe("[YahooWeatherFeedManager]process: " + ex.Message);
		}
		

		return oldXmlFilePath;
	}
}

public class FeedManagerFactory {
	
	/// <summary>
	/// Holds one manager per key, shared by all callers.
	/// </summary>
	public static Hashtable FEEDS = new Hashtable();


	public static FeedManager getYahooWeatherFeedManager(string url, XmlNodeList fields, sBramero sbramero)
	{
            if (url != null)
            {

                if (url.Length > 0)
                {
					// The key comes from the URL, so the same URL reuses its manager and only gets
					// its interval refreshed.
					string feedKey = "feed-yahooweather_" + HTTPFileUtil.generateFileName(url);

                    FeedManager feed = (com.bramero.feeds.FeedManager)FEEDS[feedKey];
                    if (feed == null)
                    {
						feed = new com.bramero.feeds.YahooWeatherFeedManager(fields);


                        if (feed != null)
                        {
							feed.setPlayer(sbramero);
                            feed.addKey(url);							
                            // Called after addKey, so the URL is cached at once, and then the
                            // timer starts.
                            feed.setName(feedKey);

                            if (FEEDS.ContainsKey(feedKey))
                            {
                                FEEDS.Remove(feedKey);
                            }
                            FEEDS.Add(feedKey, feed);
                        }
                    }
                    else
                    {
	                    com.bramero.feeds.YahooWeatherFeedManager weatherFeedManager = (com.bramero.feeds.YahooWeatherFeedManager)feed;
						weatherFeedManager.setPlayer(sbramero);
                        long newUpdateInterval = weatherFeedManager.getUpdateInterval(fields);

                        long newUpdateIntervalMiliSec = newUpdateInterval * 60 * 1000;
                        weatherFeedManager.setFeedUpdateCallBack(newUpdateIntervalMiliSec);
                    }

                    return feed;
                }

            }

            return null;
	}

		public static FeedManager getExternalFeedManager(string url, XmlNodeList fields, sBramero sbramero)
		{
			if (url != null)
			{
	
				if (url.Length > 0)
				{
					string feedKey = "feed-external_" + HTTPFileUtil.generateFileName(url);
	
					FeedManager feed = (com.bramero.feeds.FeedManager)FEEDS[feedKey];
					if (feed == null)
					{
						feed = new com.bramero.feeds.ExternalFeedManager(fields);
	
	
						if (feed != null)
						{
							feed.setPlayer(sbramero);
							feed.addKey(url);							
							feed.setName(feedKey);
	
							if (FEEDS.ContainsKey(feedKey))
							{
								FEEDS.Remove(feedKey);
							}
							FEEDS.Add(feedKey, feed);
						}
					}
					else
					{
						com.bramero.feeds.ExternalFeedManager externalFeedManager = (com.bramero.feeds.ExternalFeedManager)feed;
						externalFeedManager.setPlayer(sbramero);
						long newUpdateInterval = externalFeedManager.getUpdateInterval(fields);
	
						long newUpdateIntervalMiliSec = newUpdateInterval * 60 * 1000;
						externalFeedManager.setFeedUpdateCallBack(newUpdateIntervalMiliSec);
					}
	
					return feed;
				}
	
			}
	
			return null;
		}

		public static FeedManager getMlsFeedManager(string url, XmlNodeList fields, sBramero sbramero)
		{
			if (url != null)
			{

				if (url.Length > 0)
				{
					string feedKey = "feed-mls_" + HTTPFileUtil.generateFileName(url);

					FeedManager feed = (com.bramero.feeds.FeedManager)FEEDS[feedKey];
					if (feed == null)
					{
						feed = new com.bramero.feeds.MlsFeedManager(fields);


						if (feed != null)
						{
							feed.setPlayer(sbramero);
							feed.addKey(url);							
							// The name is fixed while the map key includes the URL, so every MLS
							// manager reads the same settings names.
							feed.setName("feed-mls");

							if (FEEDS.ContainsKey(feedKey))
							{
								FEEDS.Remove(feedKey);
							}
							FEEDS.Add(feedKey, feed);
						}
					}
					else
					{
						com.bramero.feeds.MlsFeedManager mlsFeedManager = (com.bramero.feeds.MlsFeedManager)feed;
						mlsFeedManager.setPlayer(sbramero);
						long newUpdateInterval = mlsFeedManager.getUpdateInterval(fields);

						// Multiplied only by 1000, so the interval is taken as seconds here. For
						// example, 300 becomes 300000 ms.
						long newUpdateIntervalMiliSec = newUpdateInterval * 1000;
						mlsFeedManager.setFeedUpdateCallBack(newUpdateIntervalMiliSec);
					}

					return feed;
				}

			}

			return null;
		}

	public FeedManagerFactory(){}

	/// <summary>
	/// A name that is not listed and does not start with "feed-" returns null and is not stored.
	/// The map key stays the name given, even where setName maps it.
	/// </summary>
	public static FeedManager getFeedManager(String feedName, sBramero sbramero){

		FeedManager feed = (com.bramero.feeds.FeedManager) FEEDS[feedName];
		if(feed == null){
			
			switch(feedName){
				case "feed-yahoonews":
					feed = new com.bramero.feeds.NewsFeedManager();
					feed.setPlayer(sbramero);
					break;
				case "feed-rssweather":
					feed = new com.bramero.feeds.WeatherFeedManager();
					feed.setPlayer(sbramero);
					break;
				case "beam":
					feed = new com.bramero.feeds.BeamFeedManager();
					feed.setPlayer(sbramero);
					break;
				default:
					if(feedName.StartsWith("feed-")){
						feed = new com.bramero.feeds.GenericFeedManager();
						feed.setPlayer(sbramero);
					}
					else{
						Logger.warning("Unrecognized feed type: "+feedName);
					}
					break;
			}
			if(feed!=null){
				feed.setName(feedName);
				FEEDS.Add(feedName, feed);
			}
		}
        return feed;
	}

    /// <summary>
    /// Runs every manager's update on the caller's thread. Force downloads without the newer-file
    /// check.
    /// </summary>
    public static void updateFeeds(bool force, sBramero sbramero)
    {
        if (force)
        {
            Logger.info("[FEEDS]Force to download feeds");
        }

        IDictionaryEnumerator enumerator = FEEDS.GetEnumerator();
        while (enumerator.MoveNext())
        {
            ((FeedManager)enumerator.Value).update(force);
        }
    }

}

/// <summary>
/// Does no caching, and process returns the key. setName does nothing, so no timer starts.
/// </summary>
public class BeamFeedManager : FeedManager{

	public override void cache(String[] keys, Boolean forceDownload){	
	}
	
	public override String process(String key){
        return key;
	}
	
	public override void setName(String name){
	}
	
}

}
