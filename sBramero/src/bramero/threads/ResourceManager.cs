using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Web;
using System.Collections;

using com.bramero.util;
using com.bramero.logging;
using com.bramero.forms;
using com.bramero.feeds;

namespace com.bramero.threads
{
    /// <summary>
    /// Periodically downloads the layout, playlists, media and templates into a temp folder, then
    /// merges them into the cache folder.
    /// </summary>
    public class ResourceManager
    {
        private sBramero _start_form;
        /// <summary>
        /// These static fields are shared by all instances, and every initVariables call overwrites
        /// them.
        /// </summary>
        private static int UPDATE_INTERVAL; // in miliseconds

        private string CACHE_ROOT;
        private string CACHE_TEMP;
        private long CACHE_SIZE;
        private string APPLICATION;
        private string LOCATION;
        private string XML_PATH;
        private string CONTENT_URL;
        private string TEMPLATE_URL;
        private static long MIN_DISKSPACE;
        private static long SYNC_SERVER_TIME_INTERVAL = 18000; // 5 hours
        private bool hasPlayerStarted = false;
        private static int SYNC_SERVER_TIME_COUNT = 50;
        private static int syncServerTimeCounter = SYNC_SERVER_TIME_COUNT;
        private bool canConnectManager = false;

        private System.Threading.Timer updateTimer;
        private bool busy = false;

        public ResourceManager(sBramero start_form)
        {
            _start_form = start_form;
            initVariables();
        }

        public void initVariables()
        {            
            try
            {
                UPDATE_INTERVAL = XMLSettings.readInt("cache.updateInterval") * 1000;
                // The setting is in seconds. For example, 60 becomes 60000 ms. A value of 0 or 1,
                // or a missing or unreadable one, falls back to 300000 ms (5 minutes).
                if (UPDATE_INTERVAL <= 1000) UPDATE_INTERVAL = 300000;
            }
            catch
            {
                UPDATE_INTERVAL = 300000;
            }

            string appPath = AppUtil.GetAppPath();
            CACHE_ROOT = appPath + XMLSettings.readString("cache.root");
            CACHE_TEMP = appPath + XMLSettings.readString("cache.temp");
            // The setting is in MB: 500 becomes 524288000 bytes.
            CACHE_SIZE = XMLSettings.readLong("cache.size") * 1024 * 1024;

            try
            {
                CONTENT_URL = XMLSettings.readString("resource_url");

                if (String.IsNullOrEmpty(CONTENT_URL))
                {
                    CONTENT_URL = "";
                }
                // Normalizes to a trailing slash so the paths appended later join cleanly. For
                // example, "cdn/root" becomes "cdn/root/". An empty or missing value becomes just
                // "/".
                if (CONTENT_URL != null && !CONTENT_URL.EndsWith("/"))
                {
                    CONTENT_URL += "/";
                }
            }
            catch
            {
                CONTENT_URL = "";
            }
            TEMPLATE_URL = CONTENT_URL + "templates/";

            APPLICATION = XMLSettings.readString("application");
            LOCATION = XMLSettings.readString("location");

            try
            {
                long l_MIN_DISKSPACE = XMLSettings.readLong("min_free_diskspace");
                // Zero counts as unset and defaults to 200 MB. The value is in MB: 200 becomes 200
                // * 1024 * 1024 = 209715200 bytes.
                if (l_MIN_DISKSPACE == 0)
                {
                    l_MIN_DISKSPACE = 200;//200M
                }

                MIN_DISKSPACE = l_MIN_DISKSPACE * 1024 * 1024;//M -> bytes
            }
            catch
            {
                MIN_DISKSPACE = 200 * 1024 * 1024;
            }

            // With application "app" and location "lobby" this gives "/app/lobby". If both are
            // empty it becomes "//".
            XML_PATH = "/" + APPLICATION + "/" + LOCATION;
        }

        public void start(bool shouldDelay)
        {
            // check UPDATE_INTERVAL, to get new cached content
            TimerCallback tcb = this.cacheResources;
            long delayTime = 500;
            long intervalTime = UPDATE_INTERVAL;
            // The first check runs after 500 ms, then repeats every UPDATE_INTERVAL on a
            // thread-pool thread.
            updateTimer = new System.Threading.Timer(tcb, null, delayTime, intervalTime);
            long intervalSec = intervalTime / 1000;
            Logger.info("[RESOURCE]Starting ResourceMgr - check new content every " + intervalSec + " s");

            // check SYNC_SERVER_TIME_COUNT, to get server time
            SYNC_SERVER_TIME_COUNT = (int)(SYNC_SERVER_TIME_INTERVAL / intervalSec);
            // An interval longer than 18000 s divides to 0, so the count is clamped to one tick.
            if (SYNC_SERVER_TIME_COUNT <= 1)
            {
                SYNC_SERVER_TIME_COUNT = 1;
            }
            syncServerTimeCounter = SYNC_SERVER_TIME_COUNT;
            Logger.info("[RESOURCE]Reset content update timer - check new content every " + intervalSec + " s");
            Logger.info("[RESOURCE]SYNC_SERVER_TIME_COUNT=" + SYNC_SERVER_TIME_COUNT);
        }

        private void SetFormStatus(string status_type)
        {
            try
            {
                // A missing form is ignored, and errors from the form are logged rather than
                // thrown back to the caller.
                if (_start_form != null)
                {
                    _start_form.ControlStatus(status_type);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ResourceManager]SetFormStatus error: " + e.Message);
            }
        }

        private void cacheResources(object stateInfo)
        {
            bool checkUpdate = false;
            
            // do not do forced publishing!
            checkUpdate = true;

            if (!checkUpdate) return;

            //cached is checking ...
            if (busy) return;

            busy = true;
            
            try
            {
                // Settings are re-read on every tick, so edits to the settings file take effect
                // without a restart.
                initVariables();

                ArrayList layoutList = new ArrayList();

                Logger.info("[RESOURCE]START CHECKING UPDATES from server...");
                createDirectory(CACHE_ROOT);

                //1a. read local / cached playlist file
                createDirectory(CACHE_TEMP);

                ArrayList showNames = getSlideShowNames();

                //1. update all medias from playlist in TEMP directory
                updateMediaFiles(showNames);

                //2. update all feeds
                GetFeeds(showNames);

                // This runs last and only if every earlier step finished without throwing.
                // Downloads from a failed run stay in temp until the next successful run or
                // Dispose.
                copyFromTempToCache();
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }
            finally
            {
                busy = false;
            }
        }

        public void copyFromTempToCache()
        {
            //4. after playlist update, copy all downloaded content from TEMP into cached directory
            if (Directory.Exists(CACHE_TEMP))
            {
                // The temp folder is deleted right after the copy, so it must differ from both the
                // cache root and the application folder. If they were the same folder, the copy
                // would land on itself and then the delete would wipe the cache or the application
                // files.
                if (CACHE_TEMP != CACHE_ROOT && CACHE_TEMP != AppUtil.GetAppPath())
                {
                    FileUtil.DirectoryCopy(CACHE_TEMP, CACHE_ROOT, true);
                    FileUtil.DeleteFileByDirectory(CACHE_TEMP);
                }
            }
        }

        private void createDirectory(string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Fetches "players/&lt;machine id&gt;.txt" of key=value lines and writes each pair into
        /// the settings.
        /// </summary>
        private void getRemoteConfiguration()
        {
            string machine_id = com.bramero.forms.sBramero.CurrentPlayerInfo.MachineID;

            string remote_url = "";
            string cache_file_url = "";
            remote_url = CONTENT_URL + "players/" + machine_id + ".txt";
            cache_file_url = CACHE_ROOT + "\\" + machine_id + ".txt";

            try
            {
                bool bContentUpdate = true;
                // Without an application or location there is no cached copy to compare against,
                // so the config file is downloaded unconditionally.
                if (String.IsNullOrEmpty(APPLICATION) || String.IsNullOrEmpty(LOCATION))
                {
                    bContentUpdate = HTTPFileUtil.downloadFile(cache_file_url, remote_url, cache_file_url, "Config", "", "");
                }
                else
                {
                    bContentUpdate = HTTPFileUtil.downloadFileIfNewer(cache_file_url, remote_url, cache_file_url, "Config", "", "");
                }

                if (bContentUpdate)
                {
                    Logger.info("[RESOURCE]New player config file detected: " + remote_url);

                    bool bWrite = false;

                    if (File.Exists(cache_file_url))
                    {
                        StreamReader sr = File.OpenText(cache_file_url);
                        if (sr != null)
                        {
                            String input = sr.ReadLine();
                            while (input != null)
                            {
                                int nIndex = input.IndexOf("=");
                                // Lines without "=", or with an empty key, are skipped. The value
                                // is trimmed but the key is not.
                                if (nIndex > 0 && input.Length - nIndex > 0)
                                {
                                    string key = input.Substring(0, nIndex);
                                    string value = input.Substring(nIndex + 1).Trim();

                                    bWrite = XMLSettings.writeString(key, value);
                                }
                                input = sr.ReadLine();
                            }
                        }
                        sr.Close();
                    }

                    if (bWrite)
                    {
                        // Reloads the fields so the newly written settings apply.
                        initVariables();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }
        }

        //download layout file for tick media template
        private bool updateSiteLayoutXML()
        {
            try
            {
                Logger.finer("[RESOURCE]Check Layout update...");
                string license = XMLSettings.readString("license");
                string remote_file = "";
                string local_file = CACHE_ROOT + XML_PATH + "\\site_layout.xml";
                string temp_file = CACHE_TEMP + XML_PATH + "\\site_layout.xml";
                string temp_file1 = temp_file + ".tmp";
                createDirectory(CACHE_TEMP + XML_PATH);

                bool bContentUpdate = false;

                remote_file = CONTENT_URL + "layout_files/" + APPLICATION + "/" + LOCATION + "/site_layout.xml";

                // Downloads to a ".tmp" file, checked against the cached copy. The real temp file
                // is replaced only when a newer file actually arrived.
                bContentUpdate = HTTPFileUtil.downloadFileIfNewer(temp_file1, remote_file, local_file, "layout", "", "");
                    
                if (bContentUpdate)
                {
                    // File.Move throws when the target exists, so the old temp copy is removed
                    // first.
                    FileUtil.DeleteFile(temp_file);
                    File.Move(temp_file1, temp_file);
                    Logger.finer("[RESOURCE]Layout update is downloaded: " + temp_file);

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.severe("[RESOURCE]Download layout file error:" + e.Message);
                return false;
            }           
        }

        public ArrayList getSlideShowNames()
        {
            try
            {
                string local_temp_file = CACHE_TEMP + XML_PATH + "/site_layout.xml";
                // Falls back to the cached layout when nothing was downloaded into temp.
                if (!File.Exists(local_temp_file)) // revert to cache if download failed
                {
                    local_temp_file = CACHE_ROOT + XML_PATH + "/site_layout.xml";
                }
                if (!File.Exists(local_temp_file)) return null;
                if (File.Exists(local_temp_file))
                {
                    XmlDocument dom = new XmlDocument();
                    dom.XmlResolver = null;
                    dom.Load(local_temp_file);

                    if (dom != null)
                    {
                        XmlNode element = dom.SelectSingleNode("site_layout");
                        if (element == null)
                        {
                            return null; //can't proceed, we need the root element
                        }

                        XmlElement rootElem = (XmlElement)element;

                        XmlNodeList childNodes = element.ChildNodes;
                        ArrayList nameList = null;
                        
                        if (childNodes.Count > 0)
                        {
                            nameList = new ArrayList();
                            foreach (XmlNode node in childNodes)
                            {
                                try
                                {                                    
                                    // Non-element children such as comments or text make this cast
                                    // throw, and the empty catch skips them.
                                    XmlElement _node = (XmlElement)node;
                                    string _name = _node.GetAttribute("name");
                                    if (String.IsNullOrEmpty(_name))
                                        continue;
                                    // Keeps only names whose "<name>.xml" still resolves inside
                                    // the temp layout folder. A name such as "..\x" is rejected.
                                    // This does not check that the file exists.
                                    if (!isFileInFolder(CACHE_TEMP + XML_PATH, _name + ".xml"))
                                        continue;

                                    nameList.Add(_name);                                    
                                }
                                catch { }
                            }
                        }

                        // Returns null when the root has no children, and an empty list when
                        // children exist but none qualify.
                        return nameList;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        private bool isFileInFolder(string folder, string fileName)
        {
            // The trailing separator stops a sibling such as "cache\ab" from passing as inside
            // "cache\a". The comparison ignores case, to match Windows paths.
            string baseDir = Path.GetFullPath(folder).TrimEnd('\\', '/') + "\\";
            string fullPath = Path.GetFullPath(folder + "\\" + fileName);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private ArrayList updateSlideShows(ArrayList showNames)
        {
            ArrayList retList = new ArrayList();
            if (showNames != null && showNames.Count > 0)
            {
                for (int i = 0; i < showNames.Count; i++)
                {
                    // Collects only the shows whose playlist actually changed.
                    if (updateSlideShow((string)showNames[i]))
                    {
                        retList.Add(showNames[i]);
                    }
                }
            }
            return retList;
        }

        private bool updateSlideShow(string showName)
        {
            try
            {
                string license = XMLSettings.readString("license");
                string remote_file = "";
                string local_file = CACHE_ROOT + XML_PATH + "\\" + showName + ".xml";
                string temp_file = CACHE_TEMP + XML_PATH + "\\" + showName + ".xml";
                string temp_file1 = temp_file + ".tmp";
                bool bContentUpdate = false;

                remote_file = CONTENT_URL + "layout_files/" + APPLICATION + "/" + LOCATION + "/" + showName + ".xml";

                // A timestamp check alone is not trusted here, which is why the length comparison
                // follows.
                bContentUpdate = HTTPFileUtil.downloadFileIfNewer(temp_file1, remote_file, local_file, "playlist", "", "");

                if (bContentUpdate)
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(temp_file1);

                    if (System.IO.File.Exists(local_file))
                    {
                        System.IO.FileInfo fi_local = new System.IO.FileInfo(local_file);

                        // A playlist with the same byte length as the cached copy is treated as
                        // unchanged. Its ".tmp" download is then discarded.
                        if (fi_local.Length == fi.Length) { bContentUpdate = false; }
                    }
                }

                if (bContentUpdate)
                {
                    FileUtil.DeleteFile(temp_file);
                    File.Move(temp_file1, temp_file);
                    Logger.finer("[RESOURCE]Play list update is downloaded: " + temp_file);
                    return true;

                }

                Logger.finer("[RESOURCE]No play list update is detected: " + temp_file);
                FileUtil.DeleteFile(temp_file1);
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }
            return false;
        }

        private void updateTemplates(ArrayList showNames)
        {
            ArrayList sl_TEMPLATES = new ArrayList();
            if (showNames != null && showNames.Count > 0)
            {
                for (int i = 0; i < showNames.Count; i++)
                {
                    string playlist_file = CACHE_TEMP + XML_PATH + "\\" + (string)showNames[i] + ".xml";
                    if (!File.Exists(playlist_file))
                    {
                        playlist_file = CACHE_ROOT + XML_PATH + "\\" + (string)showNames[i] + ".xml";
                    }
                    if (File.Exists(playlist_file))
                    {
                        sl_TEMPLATES.AddRange(GetTemplatesFromPlaylistFile(playlist_file));
                    }
                }
            }
            createDirectory(CACHE_TEMP + "\\templates\\");

            ArrayList downloaded_templates = new ArrayList();
            for (int i = 0; i < sl_TEMPLATES.Count; i++)
            {
                try
                {
                    string template = (string)sl_TEMPLATES[i];
                    // Templates shared by several playlists are downloaded only once per run.
                    if (!downloaded_templates.Contains(template))
                    {
                        // Each template is fetched from TEMPLATE_URL + name and stored as
                        // "template_as3_<name>.swf".
                        HTTPFileUtil.downloadFileIfNewer(CACHE_TEMP + "\\templates\\template_as3_" + template + ".swf",
                            TEMPLATE_URL + template, CACHE_ROOT + "\\templates\\template_as3_" + template + ".swf", "template", "", "");
                        downloaded_templates.Add(template);
                    }                    
                }
                catch (Exception e)
                {
                    Logger.info("[RESOURCE]Unable to download template: " + (string)sl_TEMPLATES[i]);
                    Logger.throwing(e);
                }
            }
        }

        public ArrayList GetTemplatesFromPlaylistFile(string _playlist_file)
        {
            try
            {
                ArrayList rl = new ArrayList();

                // A missing file yields an empty list, while a parse error yields null.
                if (!File.Exists(_playlist_file)) return rl;

                XmlDocument dom = new XmlDocument();
                dom.XmlResolver = null;
                dom.Load(_playlist_file);

                if (dom == null) return null;

                XmlNodeList nl;

                nl = dom.GetElementsByTagName("content");

                for (int i = 0; i < nl.Count; i++)
                {
                    XmlElement e = (XmlElement)nl[i];
                    string template_type = e.GetAttribute("template_type");

                    if (template_type != null && template_type.ToLower().Equals("flash"))
                    {
                        string template_name = e.GetAttribute("template");
                        // "flash_slide" is fetched under the name "flv_slide". Every other flash
                        // template is fetched under its own name.
                        if (template_name != null && template_name != "flash_slide")
                        {
                            rl.Add(template_name);
                        }
                        if (template_name == "flash_slide")
                        {
                            rl.Add("flv_slide");
                        }
                    }
                }
                return rl;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void updateMediaFiles(ArrayList showNames)
        {
            SortedList sl_MEDIA = new SortedList();
            
            if (showNames != null && showNames.Count > 0)
            {
                for (int i = 0; i < showNames.Count; i++)
                {
                    string playlist_file = CACHE_TEMP + XML_PATH + "/" + (string)showNames[i] + ".xml";
                    if (!File.Exists(playlist_file))
                    {
                        playlist_file = CACHE_ROOT + XML_PATH + "/" + (string)showNames[i] + ".xml";
                    }

                    SortedList sl = GetMediaFiles(playlist_file);
                    if (sl != null && sl.Count > 0)
                    {
                        for (int j = 0; j < sl.Keys.Count; j++)
                        {
                            // The list is keyed by URL, so a file referenced by several playlists
                            // is downloaded once. The size from the first playlist that lists it
                            // is the one kept.
                            if (!sl_MEDIA.ContainsKey(sl.GetKey(j)))
                            {
                                sl_MEDIA.Add(sl.GetKey(j), sl.GetByIndex(j));
                            }
                        }
                    }
                }
            }

            string remote_media_url = "";
            string media_file_size = "";
            for (int i = 0; i < sl_MEDIA.Count; i++)
            {
                try
                {
                    remote_media_url = (string)sl_MEDIA.GetKey(i);
                    media_file_size = (string)sl_MEDIA.GetByIndex(i);
                    if (media_file_size == null || media_file_size.Equals(""))
                    {
                        Logger.info("[RESOURCE]File size attribute is not present:" + remote_media_url);
                    }
                    else
                    {
                        long l_media_file_size = Int64.Parse(media_file_size);
                    }

                    // The same generated file name is used for the temp target and the cached
                    // copy, so the two are compared. Backslashes in the URL are turned into "/".
                    HTTPFileUtil.downloadFileIfNewer(CACHE_TEMP + "/http_download/" + HTTPFileUtil.generateFileName(remote_media_url),
                        remote_media_url.Replace("\\", "/"),
                        CACHE_ROOT + "/http_download/" + HTTPFileUtil.generateFileName(remote_media_url), "media", "", "");
                }
                catch (Exception)
                {
                    Logger.severe("[RESOURCE]Unable to retrieve: " + remote_media_url);
                }
            }
        }

        public SortedList GetMediaFiles(string playlist_file)
        {
            try
            {
                if (!File.Exists(playlist_file)) return null;

                SortedList sl_MEDIA = new SortedList();
                XmlDocument dom = new XmlDocument();
                dom.XmlResolver = null;
                dom.Load(playlist_file);

                if (dom == null) return null;

                XmlNodeList nl;
                
                nl = dom.GetElementsByTagName("content");
                // Returns null, not an empty list, when the playlist has no content elements.
                if (nl == null || nl.Count == 0) return null;

                for (int i = 0; i < nl.Count; i++)
                {
                    XmlElement e = (XmlElement)nl[i];

                    foreach (XmlNode _node in e.ChildNodes)
                    {
                        // Any exception, including from this cast, makes the whole file yield null
                        // through the outer catch.
                        XmlElement el = (XmlElement)_node;
                        string field_name = el.GetAttribute("name");

                        if (field_name == "json_data")
                        {
                            string json_data = el.InnerText;
                            if (!String.IsNullOrEmpty(json_data))
                            {
                                // The json_data field is URL-decoded before parsing, and each
                                // value is decoded once more below.
                                ArrayList kv_list = ContentUtil.GetMediaFromJson(HttpUtility.UrlDecode(json_data));
                                if (kv_list != null && kv_list.Count > 0)
                                {
                                    foreach (KeyValuePair kv in kv_list)
                                    {
                                        // Only entries whose key contains "download-yes" are
                                        // taken. Their size is recorded as "0" because the JSON
                                        // carries none.
                                        if (kv != null && !String.IsNullOrEmpty(kv.ConfigKey) && !String.IsNullOrEmpty(kv.ConfigValue)
                                            && kv.ConfigKey.Contains("download-yes"))
                                        {
                                            // to be safe, we decode the info first time
                                            string remote_media_url = HttpUtility.UrlDecode(kv.ConfigValue);
                                            if (!String.IsNullOrEmpty(remote_media_url))
                                            {
                                                remote_media_url = remote_media_url.Trim();
                                                if (remote_media_url.StartsWith("http") && !sl_MEDIA.Contains(remote_media_url))
                                                {
                                                    sl_MEDIA.Add(remote_media_url, "0");
                                                }

                                            }

                                        }
                                    }
                                }
                            }


                        }
                        else
                        {

                            string content_type = el.GetAttribute("content_type");
                            if (String.IsNullOrEmpty(content_type))
                            {
                                content_type = el.GetAttribute("type");
                            }
                            if (String.IsNullOrEmpty(content_type)) continue;
                            if (content_type.ToLower() != "media") continue;


                            string remote_media_url = el.InnerText;

                            if (String.IsNullOrEmpty(remote_media_url)) continue;

                            // Only absolute http or https URLs are collected. Relative paths are
                            // ignored.
                            if (!remote_media_url.StartsWith("http")) continue;

                            string media_file_size = el.GetAttribute("file_size");
                            if (!sl_MEDIA.Contains(remote_media_url))
                            {
                                sl_MEDIA.Add(remote_media_url, media_file_size);
                            }
                        }

                    }

                }

                return sl_MEDIA;
            }
            catch (Exception exc)
            {
                Logger.severe("[ResourceManager]GetMediaFiles error " + playlist_file + " : " + exc.Message);
                return null;
            }
        }

        private void GetFeeds(ArrayList showNames)
        {
            if (showNames == null)
                return;
            for (int iCnt = 0; iCnt < showNames.Count; iCnt++)
            {
                string playlist_file = CACHE_TEMP + XML_PATH + "/" + (string)showNames[iCnt] + ".xml";
                // A playlist saved under the "maruqee" spelling is moved to the "marquee" name
                // before it is read.
                playlist_file = CheckMarquee(playlist_file);
                if (!File.Exists(playlist_file))
                {
                    playlist_file = CACHE_ROOT + XML_PATH + "/" + (string)showNames[iCnt] + ".xml";
                    playlist_file = CheckMarquee(playlist_file);
                }

                if (File.Exists(playlist_file))
                {
                    try
                    {
                        XmlDocument dom = XMLUtil.loadDocument(playlist_file);
                        XmlNodeList nl;

                        nl = dom.GetElementsByTagName("content");
                        for (int i = 0; i < nl.Count; i++)
                        {
                            XmlElement e = (XmlElement)nl[i];
                            XmlNodeList custom_nodes = e.GetElementsByTagName("field");

                            bool imageMarquee = false;
                            string template = e.GetAttribute("template");
                            if (template.Equals("news_picture") || template.IndexOf("news_picture") > 0)
                            {
                                imageMarquee = true;
                            }

                            for (int j = 0; j < custom_nodes.Count; j++)
                            {
                                try
                                {
                                    XmlElement custom_e = (XmlElement)custom_nodes[j];

                                    string field_name = custom_e.GetAttribute("name");

                                    // The "file" field of a url_slide template is not a feed and
                                    // is skipped.
                                    if (template.StartsWith("url_slide") && field_name.Equals("file")) continue;

                                    string content_type = custom_e.GetAttribute("content_type");
                                    if (String.IsNullOrEmpty(content_type))
                                    {
                                        content_type = custom_e.GetAttribute("type");
                                    }
                                    if (String.IsNullOrEmpty(content_type)) continue;

                                    // The specific prefixes "feed-external" and "feed-mls" must be
                                    // tested before the generic "feed-" branch. Otherwise those
                                    // fields would be routed to the internal feed manager.
                                    if (content_type.StartsWith("feed-external"))
                                    {
                                        // external feed
                                        string feedURL = custom_e.InnerText;
                                        if (feedURL != null && feedURL.Length > 0)
                                        {
                                            FeedManagerFactory.getExternalFeedManager(feedURL, custom_nodes, _start_form);
                                        }
                                        
                                    }
                                    else if (content_type.StartsWith("feed_yahooweather"))
                                    {
                                        // yahoo weather feed
                                        string feedURL = custom_e.InnerText;
                                        string weatherURL = "";
                                        string w = "";
                                        string u = "";
                                        for (int k = 0; k < custom_nodes.Count; k++)
                                        {
                                            XmlElement custom_k = (XmlElement)custom_nodes.Item(k);
                                            string _field_name = custom_k.GetAttribute("name");
                                            if (_field_name.Equals("yahoo_weather"))
                                            {
                                                weatherURL = custom_k.InnerText;
                                            }
                                            else if (_field_name.Equals("woeid"))
                                            {
                                                w = custom_k.InnerText;
                                            }
                                            else if (_field_name.Equals("degree_uint"))
                                            {
                                                u = custom_k.InnerText;
                                            }
                                        }
                                        // Built from sibling fields. For example, weatherURL
                                        // "base?", woeid "123" and unit "c" give "base?w=123&u=c".
                                        feedURL = weatherURL + "w=" + w + "&u=" + u;
                                        if (feedURL != null && feedURL.Length > 0)
                                        {
                                            FeedManagerFactory.getYahooWeatherFeedManager(feedURL, custom_nodes, _start_form);
                                        }
                                    }
                                    else if (content_type.StartsWith("feed-mls"))
                                    {
                                        // mls feed
                                        string feedURL = custom_e.InnerText;
                                        if (feedURL != null && feedURL.Length > 0)
                                        {
                                            FeedManagerFactory.getMlsFeedManager(feedURL, custom_nodes, _start_form);
                                        }

                                    }
                                    else if (content_type.StartsWith("feed-"))
                                    {
                                        // internal feed
                                        FeedManager fm = FeedManagerFactory.getFeedManager(content_type, _start_form);
                                        if (fm != null)
                                        {
                                            // The key is the lowercased field text plus "|True" or
                                            // "|False", depending on whether the template is a
                                            // picture marquee.
                                            fm.addKey(custom_e.InnerText.ToLower() + "|" + imageMarquee.ToString());
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Logger.warning("[RESOURCE]getMediaFileUrlSortedList: " + exc.Message);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.severe("[RESOURCE]getMediaFileUrlSortedList: " + exc.Message);
                    }
                }
            }
        }


        public static string CheckMarquee(String playlistPath)
        {
            try
            {
                // A null or empty path returns an empty string. On any I/O error the input path is
                // returned unchanged.
                if (String.IsNullOrEmpty(playlistPath))
                {
                    return "";
                }

                string dest;

                // Moves the file to the "marquee" spelling. It copies only if the target is
                // missing, then deletes the source, and returns the new path.
                if (playlistPath.Contains("maruqee"))
                {
                    dest = playlistPath.Replace("maruqee", "marquee");
                    if (File.Exists(playlistPath))
                    {
                        if (!File.Exists(dest))
                        {
                            File.Copy(playlistPath, dest);
                        }
                        FileUtil.DeleteFile(playlistPath);
                    }
                    return dest;
                }
                else if (playlistPath.Contains("marquee"))
                {
                    string originalPath = playlistPath.Replace("marquee", "maruqee");
                    if (File.Exists(originalPath))
                    {
                        if (!File.Exists(playlistPath))
                        {
                            File.Copy(originalPath, playlistPath);
                        }
                        FileUtil.DeleteFile(originalPath);
                    }

                    return playlistPath;
                }
                else
                {
                    return playlistPath;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[PlaylistUtil]CheckMarquee error: " + e.Message);
                return playlistPath;
            }
        }

        public void cleanupCache()
        {
            // Cleanup is skipped while publishing is in progress.
            if (sBramero.IsPublishing) return;

            //0. check directory size, if above the limit...
            long dir_size = FileUtil.directorySize(CACHE_ROOT);
            string root_path = AppUtil.GetAppPath();
            if (root_path.Length > 1)
            {
                // Reduces the application path to its drive letter, for example "C:\app\" becomes
                // "C".
                root_path = root_path[0].ToString();
            }
            long disk_free_space = AppUtil.getDiskFreeSpace(root_path);
            // A negative free-space value is treated as unknown and does not trigger cleanup on
            // its own.
            if (dir_size >= CACHE_SIZE || (disk_free_space < MIN_DISKSPACE && disk_free_space >= 0))
            {
                Logger.info("[RESOURCE]Max cache size reached, cleaning up files.");
                clearLog();

                ArrayList showNames = getSlideShowNames();
                // With no readable layout, nothing is deleted, because every cached file could
                // still be needed.
                if (showNames == null) return;
                ArrayList currentMediaList = new ArrayList();
                for (int i = 0; i < showNames.Count; i++)
                {
                    // Reads the cached playlists, not the temp ones, so the kept files match what
                    // is currently published.
                    SortedList mediaFiles = GetMediaFiles(
                        CACHE_ROOT + XML_PATH + "\\" + (string)showNames[i] + ".xml");
                    if (mediaFiles != null)
                    {
                        currentMediaList.AddRange(mediaFiles.Keys);
                    }
                }

                //1. get all files from cache directory
                ArrayList cachedMediaFiles = new ArrayList();

                cachedMediaFiles.AddRange(FileUtil.getFileList(CACHE_ROOT + "\\MediaAssets\\", true));

                for (int i = 0; i < cachedMediaFiles.Count; i++)
                {
                    //2. see whether the file is still needed

                    bool deleteFlag = true;
                    // Strips the cache root and one separator to get a relative path like
                    // "MediaAssets\a\b.jpg". A file is kept when that path, or its "/" form
                    // "MediaAssets/a/b.jpg", occurs anywhere inside a current media URL.
                    string mediaFile = (((string)cachedMediaFiles[i]).Substring((CACHE_ROOT).Length + 1));
                    foreach (string media in currentMediaList)
                    {
                        if (media.Contains(mediaFile))
                        {
                            deleteFlag = false;
                            break;
                        }

                        string mediaFileWinPath = mediaFile.Replace("\\", "/");
                        if (media.Contains(mediaFileWinPath))
                        {
                            deleteFlag = false;
                            break;
                        }
                    }

                    if (deleteFlag)
                    {
                        //3. if not needed, delete
                        Logger.info("[RESOURCE]File no longer needed: " + (string)cachedMediaFiles[i]);
                        try
                        {
                            FileUtil.DeleteFile((string)cachedMediaFiles[i]);
                        }
                        catch (Exception e)
                        {
                            Logger.warning("[RESOURCE]cleanupCache: " + e.Message);
                        }
                    }
                    else
                    {
                        Logger.info("[RESOURCE]File still needed: " + (string)cachedMediaFiles[i]);
                    }
                }
            }
        }

        public void clearLog()
        {
            try
            {
                string log_path = "logs";
                // The relative "logs" path resolves against the process working directory.
                FileUtil.removeLogFiles(log_path, 14);
            }
            catch (Exception e)
            {
                Logger.info("[RESOURCE]clearLog " + e.Message);
            }
        }

        public void Dispose()
        {
            try
            {
                if (updateTimer != null)
                {
                    updateTimer = null;
                }

                // On shutdown, whatever is already downloaded into temp is flushed into the cache.
                copyFromTempToCache();
            }
            catch (Exception e)
            {
                Logger.info("[RESOURCE]Dispose CACHE_TEMP: " + CACHE_TEMP + " " + e.Message);
            }
        }

        
    }
}
