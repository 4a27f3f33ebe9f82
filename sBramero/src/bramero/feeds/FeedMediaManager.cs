/*
 * Downloads the media files referenced by feed XML files and records which cached files may later
 * be removed. All methods are static, and the class holds no state. Each Get*Media method reads
 * filePath + ".xml" and pulls image URLs out of it. It passes each URL to DownloadMedia with
 * filePath as the target directory and collects the local paths it returns. MLS feeds get two
 * extra steps: an encoding rewrite and retry when the first load fails, then a line scanner when
 * XML parsing fails. AddMediaToDelete takes a list of in-use paths and appends every other file in
 * a directory to a text list.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using com.bramero.logging;
using com.bramero.util;

namespace com.bramero.feeds
{
    /// <summary>
    /// The public constructor does nothing, so an instance adds nothing over calling the static
    /// methods directly.
    /// </summary>
    public class FeedMediaManager
    {

        

        public FeedMediaManager()
        {
        }
        
        
        /************************downlaod media file start************************/
        public static string DownloadMedia(string filePath, string url, bool forceDownload)
        {
           // HTTPFileUtil.generateFileName turns the URL into the local file name, and "/" joins
           // it to the directory. The same URL therefore always maps to the same cached path.
           string name = HTTPFileUtil.generateFileName(url);
           string finalName = filePath + "/" + name;

           try
           {
               bool downloaded = false;

               // Both branches download into finalName + ".tmp" first, so the file at finalName is
               // only touched by the replace step below.
               if (forceDownload)
               {
                   downloaded = HTTPFileUtil.downloadFile(finalName + ".tmp", url, finalName, "FEED", "", "");

               }
               else
               {
                   downloaded = HTTPFileUtil.downloadFileIfNewer(finalName + ".tmp", url, finalName, "FEED", "", "");
               }

               // When nothing was downloaded, whatever already sits at finalName stays as it is.
               if (downloaded)
               {
                   Logger.download("[FeedMediaManager]Download media with url: " + url);

                   // A fetched file is moved into place only if it passes the XML-with-extension
                   // check.
                   if (FileUtil.checkXmlFileWithXmlExtension(finalName + ".tmp"))
                   {
                       Logger.finer("[FEED]Feed update is downloaded: " + finalName);
                       FileUtil.replaceFile(finalName + ".tmp", finalName);
                   }
               }
           }
           catch (Exception e)
           {
               // The exception is logged and swallowed, so execution still reaches the return
               // below.
               Logger.severe("[FeedMediaManager]Unable to cache media with url: " + url + " : " + e.Message.ToString());
           }

           // The expected path is returned whether or not the download or the check succeeded.
           // Callers get a path that may not exist on disk.
           return finalName;
        }
        /************************downlaod media file end************************/
        
        
        /************************get media url start************************/
        public static ArrayList GetMlsMedia(string filePath, bool forceDownload)
        {
            // The feed XML lives at filePath + ".xml", while its media go into the directory
            // filePath, as DownloadMedia builds them.
            string mlsFilePath = filePath + ".xml";
         
            // A missing file returns null, which differs from an empty list returned for a feed
            // that has no photos.
            if (!File.Exists(mlsFilePath))
            {
                Logger.info("Mls file does not exist : " + mlsFilePath);
                return null;
            }

            // Despite its name, false here means the first load failed and the file must be
            // rewritten before a second load.
            bool parseError = true;

            ArrayList returnList = new ArrayList();
            
            try
            {
                returnList = new ArrayList();
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                doc.XmlResolver = null;

                try
                {
                    doc.Load(mlsFilePath);
                }
                catch
                {
                    parseError = false;
                }

                //change big 5 encoding to utf-8 encoding
                if (!parseError)
                {
                    parseError = true;

                    // Rewrites the file line by line as UTF-8 with the reader's decoding,
                    // replacing the original on disk; a second load failure jumps to the catch
                    // below.
                    UTF8Encoding utf8 = new UTF8Encoding();

                    // File.OpenText decodes as UTF-8, so the rewritten file holds whatever text
                    // that decoding produced.
                    StreamReader sr = File.OpenText(mlsFilePath);
                    string tmp;
                    Byte[] encodedBytes;

                    // Passing false overwrites any leftover .tmp file. Encoding.UTF8 writes a byte
                    // order mark at the start.
                    StreamWriter sw = new StreamWriter(mlsFilePath + ".tmp", false, System.Text.Encoding.UTF8);
                    while ((tmp = sr.ReadLine()) != null)
                    {
                        encodedBytes = utf8.GetBytes(tmp);
                        tmp = utf8.GetString(encodedBytes);

                        sw.WriteLine(tmp);
                    }
                    encodedBytes = null;
                    sr.Close();
                    sw.Close();

                    // The original is deleted before the move because File.Move fails when the
                    // destination already exists.
                    FileUtil.DeleteFile(mlsFilePath);
                    File.Move(mlsFilePath + ".tmp", mlsFilePath);

                    doc.Load(mlsFilePath);
                }

                //get root
                XmlNode root = doc.SelectSingleNode("ROOT");

                // A missing ROOT returns null directly and does not fall back to the line scanner.
                if (root == null)
                {
                    Logger.info("[FeedMediaManager]Can not find ROOT node in mls file : " + mlsFilePath);
                    return null;
                }

                // Each child of ROOT is one record. Each element inside a record is one field,
                // identified by its "name" attribute.
                XmlNodeList recordNodes = root.ChildNodes;

                //parse all record
                foreach (XmlNode recordNode in recordNodes)
                {
                    //for one record
                    foreach (XmlElement recordElemnet in recordNode.ChildNodes)
                    {
                        //for one field
                        if (recordElemnet.GetAttribute("name").Equals("photo"))
                        {
                            string url = recordElemnet.InnerText;

                            if (url != null && !url.Equals(""))
                            {
                                // Downloads run one at a time in document order. A URL that
                                // appears twice is downloaded and listed twice.
                                returnList.Add(DownloadMedia(filePath, url, forceDownload));
                            }
                        }
                    }
                }

                return returnList;
            }
            catch
            {
                // Any failure while parsing falls back to the line scanner below.
                parseError = true;
            }

            //only for paragon MLS, has some space or cdata on some url.
            if (parseError)
            {
                // Fallback expects each photo URL on the line after a line that is exactly <field
                // name="photo"> and strips CDATA markers from it.
                try
                {
                    // The list is rebuilt from scratch, so photos already handled before the parse
                    // failure are processed again here.
                    returnList = new ArrayList();
                    StreamReader sr = File.OpenText(mlsFilePath);
                    string tmp;
                    bool urlNextLine = false;

                    while ((tmp = sr.ReadLine()) != null)
                    {
                        if (urlNextLine)
                        {
                            // For example, the line "<![CDATA[ a.jpg ]]>" becomes " a.jpg ", and
                            // Trim below yields "a.jpg".
                            tmp = tmp.Replace("<![CDATA[", "");
                            tmp = tmp.Replace("]]>", "");

                            if (tmp != null && !tmp.Equals(""))
                            {
                                returnList.Add(DownloadMedia(filePath, tmp.Trim(), forceDownload));
                            }

                            // Only the single line after the marker is taken, so a URL split over
                            // several lines is cut short.
                            urlNextLine = false;
                        }
                        else
                        {
                            // The match is exact after trimming. A different quote style, an extra
                            // attribute or the URL on the same line as the tag is not recognised.
                            if (tmp.Trim().Equals("<field name=\"photo\">"))
                            {
                                urlNextLine = true;
                            }
                        }
                    }

                    // The reader is not closed if a line read or download throws first.
                    sr.Close();
                    return returnList;
                }
                catch (Exception e)
                {
                    // On this path, failure yields null and not a partial list.
                    Logger.severe("[FeedMediaManager]Unable to get mls media from " + mlsFilePath + " : " + e.Message.ToString());
                    Logger.info("[FeedMediaManager]Unable to get mls media from " + mlsFilePath + " : " + e.Message.ToString());
                    return null;
                }

            }

            return returnList;
        }

        public static ArrayList GetApNewsMedia(string filePath, bool forceDownload)
        {
            // The file layout is the same as for MLS: the XML is at filePath + ".xml" and media go
            // under filePath.
            string apNewsFilePath = filePath + ".xml";

            if (!File.Exists(apNewsFilePath))
            {
                Logger.info("Ap News file does not exist : " + apNewsFilePath);
                return null;
            }
            try
            {
                ArrayList returnList = new ArrayList();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                // Malformed XML throws straight to the catch below and returns null. Unlike the
                // MLS path, there is no encoding retry or line scanner.
                doc.Load(apNewsFilePath);

                if (doc == null)
                {
                    Logger.info("[FeedMediaManager]Can not load Ap News file : " + apNewsFilePath);
                    return null;
                }

                //get root
                XmlNode itemChannel = doc.SelectSingleNode("accuweather_apheadlines");

                // Selecting "accuweather_apheadlines" from the document only matches the root
                // element, so the feed must have that root.
                if (itemChannel == null)
                {
                    Logger.info("[FeedMediaManager]Can not find accuweather_apheadlines node in Ap News file : " + apNewsFilePath);
                    return null;
                }

                XmlNodeList itemNodes = itemChannel.ChildNodes;

                //parse node
                foreach (XmlNode itemNode in itemNodes)
                {
                    // Only "item" children of the root are read, and other siblings are ignored.
                    if (itemNode.Name == "item")
                    {
                        // Casting each child to XmlElement throws on a non-element child. The
                        // whole method then returns null, and the paths already collected are
                        // lost.
                        foreach (XmlElement recordElemnet in itemNode.ChildNodes)
                        {
                            if (recordElemnet.Name.Equals("image"))
                            {
                                // The URL is the text content of the image element.
                                string url = recordElemnet.InnerText;

                                if (url != null && !url.Equals(""))
                                {
                                    returnList.Add(DownloadMedia(filePath, url, forceDownload));
                                }
                            }
                        }
                    }
                }

                return returnList;
            }
            catch (Exception e)
            {
                Logger.info("[FeedMediaManager]Unable to get ApNews media from " + apNewsFilePath + e.Message.ToString());
                Logger.severe("[FeedMediaManager]Unable to get ApNews media from " + apNewsFilePath + e.Message.ToString());
                return null;
            }
        }


        public static ArrayList GetRssMedia(string filePath, bool forceDownload)
        {
            string rssFilePath = filePath + ".xml";

            if (!File.Exists(rssFilePath))
            {
                Logger.info("[FeedMediaManager]Rss file does not exist : " + rssFilePath);
                return null;
            }
            
            try
            {
                ArrayList returnList = new ArrayList();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                // Load failures are caught below and turn into a null result.
                doc.Load(rssFilePath);

                if (doc == null)
                {
                    Logger.info("[FeedMediaManager]Can not load Rss file : " + rssFilePath);
                    return null;
                }

                //get root
                XmlNode itemChannel = doc.SelectSingleNode("//rss/channel");

                if (itemChannel == null)
                {
                    Logger.info("[FeedMediaManager]Can not find rss/channe node in Rss file : " + rssFilePath);
                    return null;
                }

                XmlNodeList itemNodes = itemChannel.ChildNodes;

                //parse node
                foreach (XmlNode itemNode in itemNodes)
                {
                    // Only "item" children of the channel are examined.
                    if (itemNode.Name == "item")
                    {
                        // A non-element child of an item fails the XmlElement cast, and the whole
                        // call returns null.
                        foreach (XmlElement recordElemnet in itemNode.ChildNodes)
                        {
                            // Feeds whose path contains "format_rss_200" take the thumbnail URL
                            // with the two characters before the last ".jpg" removed, e.g.
                            // "a/pic_s.jpg" becomes "a/pic.jpg"; a URL without ".jpg" throws and
                            // the whole list becomes null.
                            if (filePath.IndexOf("format_rss_200") >= 0)
                            {
                                if (recordElemnet.Name.Equals("media:thumbnail"))
                                {
                                    // GetAttribute returns an empty string when the attribute is
                                    // missing, and the check below skips it.
                                    string url = recordElemnet.GetAttribute("url");

                                    if (url != null && !url.Equals(""))
                                    {
                                        url = url.Substring(0, (url.LastIndexOf(".jpg") - 2)) + ".jpg";
                                        returnList.Add(DownloadMedia(filePath, url, forceDownload));
                                    }
                                }
                            }
                            else if (recordElemnet.Name.Equals("media:content"))
                            {
                                // The URL comes from the element's url attribute and is used as
                                // written, with no rewriting.
                                string url = recordElemnet.GetAttribute("url");

                                if (url != null && !url.Equals(""))
                                {
                                    returnList.Add(DownloadMedia(filePath, url, forceDownload));
                                }
                            }
                        }
                    }
                }

                return returnList;
            }
            catch (Exception e)
            {
                Logger.info("[FeedMediaManager]Unable to get RSS media from " + rssFilePath + " : " + e.Message.ToString());
                Logger.severe("[FeedMediaManager]Unable to get RSS media from " + rssFilePath + " : " + e.Message.ToString());
                return null;
            }
        }
        /************************get media url end************************/
        
        /************************add media file to delete file start************************/
        public static bool AddMediaToDelete(ArrayList mediaList, string dirPath, string toBeDeletedFilePath)
        {
            // A missing directory counts as success, since there is nothing to list.
            if (!Directory.Exists(dirPath))
            {
                return true;
            }

            try
            {
                // Only files directly in dirPath are listed, not files in subdirectories.
                string[] subDir = Directory.GetFiles(dirPath);

                ArrayList deleteSubDirList = new ArrayList();

                bool shouldAdd = false;
                
                //a file can not be deleted if this file is the one which is downloaded now
                foreach (string subFilePath in subDir)
                {
                    // The flag is reset for each file, so the outcome for one file does not carry
                    // over to the next.
                    shouldAdd = true;

                    // Every mediaList entry is cast to string. A non-string entry throws, and the
                    // method returns false.
                    foreach (string mediaPath in mediaList)
                    {
                        // Paths are compared as exact strings, so mediaList must hold paths built
                        // the same way as Directory.GetFiles returns them.
                        if (subFilePath.Equals(mediaPath))
                        {
                            shouldAdd = false;
                            break;
                        }
                    }

                    if (shouldAdd)
                    {
                        deleteSubDirList.Add(subFilePath);
                    }
                }

                // When every file is in use, the method returns before creating or reading the
                // list file.
                if (deleteSubDirList == null || deleteSubDirList.Count == 0)
                {
                    return true;
                }

                //if the file does not exist, create one
                if (!File.Exists(toBeDeletedFilePath))
                {
                    // An empty list file is created so the reader below always has something to
                    // open.
                    FileStream fs = File.Create(toBeDeletedFilePath);
                    fs.Close();
                }

                ArrayList tmpArray = new ArrayList();

                // The whole list is read into memory first, skipping blank lines, so each
                // candidate can be checked against it.
                StreamReader sr = new StreamReader(toBeDeletedFilePath);
                string tmp = "";

                //read all file path to temp array
                tmp = sr.ReadLine();
                while (tmp != null)
                {
                    if (tmp != null && !tmp.Equals(""))
                    {
                        tmpArray.Add(tmp);
                    }

                    tmp = sr.ReadLine();
                }
                sr.Close();
                
                //compare the new file path and old file path in the toBeDeleted file,
                //if the new file path is not in the existed array, then add the new
                //file path to toBeDeted file
                foreach (string deleteSubFilePath in deleteSubDirList)
                {
                    shouldAdd = true;

                    foreach (string existedFilePath in tmpArray)
                    {
                        // The exact string comparison keeps the list free of repeats across calls,
                        // as long as paths are always spelled the same way.
                        if (existedFilePath.Equals(deleteSubFilePath))
                        {
                            shouldAdd = false;
                            break;
                        }
                    }

                    if(shouldAdd)
                    {
                        // The list file is reopened and closed for each new path, so paths written
                        // before an error stay recorded.
                        StreamWriter sw = File.AppendText(toBeDeletedFilePath);
                        sw.WriteLine(deleteSubFilePath);
                        sw.Flush();
                        sw.Close();
                    }
                }

                // Returning true means the list file now holds every unused file it found, not
                // that any file was deleted.
                return true;
            }
            catch (Exception e)
            {
                Logger.info("[FeedMediaManager]Unable to add media to delete  : " + e.Message.ToString());
                Logger.severe("[FeedMediaManager]Unable to add media to delete  : " + e.Message.ToString());
                // Any I/O or cast failure gives false. Lines already appended stay in the file.
                return false;
            }
        }
        /************************add media file to delete file end************************/
    }
}
