/*
 * Downloads remote files over HTTP, deciding from local size, hash and modification time whether a
 * transfer is needed, and probes servers and the network connection. Each of the four download
 * methods first passes two static gates, checkAvailableWorkerThreads and checkDownloadErrorCount.
 * It then builds an HttpWebRequest with the configured user agent, optional Basic credentials and
 * the default proxy when one exists, and copies the response body to disk in small chunks. The
 * static HTTP_DOWNLOAD_ERROR_COUNT is shared by all of them: failures raise it and successes lower
 * it, so a run of failures makes later calls refuse before touching the network.
 * downloadFileIfNewerAndNeeded can resume a partial file with a byte range and verifies the result
 * against a caller-supplied hash or against server file information parsed by checkSizeAndHash.
 * The URL probes map failures to status strings such as "500", "503" or "-1", and the connection
 * checks reduce those results to booleans.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Web;
using System.Xml;
using System.Management;
using System.Net.Sockets;
using com.bramero.logging;

namespace com.bramero.util {
    /// <summary>
    /// Stateless apart from the shared error counter, so every member is static and callers use it
    /// without an instance.
    /// </summary>
    public class HTTPFileUtil {

        #region Variables

        /// <summary>
        /// Threshold at which checkDownloadErrorCount starts refusing downloads; compared with
        /// &gt;=, so the twentieth counted failure already blocks the next call.
        /// </summary>
        private const int MAX_HTTP_DOWNLOAD_ERROR_COUNT = 20;
        /// <summary>
        /// Timeout in milliseconds, applied only by getResponseText, getResponseText2 and checkURL;
        /// the download methods keep the HttpWebRequest default timeout.
        /// </summary>
        private const int HTTP_TIMEOUT = 15000;

        // Description of Winnet Connection (Internet) State
        private const long INTERNET_CONNECTION_MODEM = 0x1;
        private const long INTERNET_CONNECTION_LAN = 0x2;
        private const long INTERNET_CONNECTION_PROXY = 0x4;
        private const long INTERNET_CONNECTION_MODEM_BUSY = 0x8;
        private const long INTERNET_CONNECTION_CONFIGURED = 0x40;
        private const long INTERNET_CONNECTION_OFFLINE = 0x20;
        private const long INTERNET_RAS_INSTALLED = 0x10;

        /// <summary>
        /// Shared by all download methods and not reset anywhere in this class: incremented on
        /// failed downloads, decremented on successful ones (never below zero there) and
        /// decremented by checkDownloadErrorCount each time it refuses.
        /// </summary>
        private static int HTTP_DOWNLOAD_ERROR_COUNT = 0;

        #endregion // Variables

        /// <summary>
        /// Native wininet call used by getInternetConnectedState; it fills Description with
        /// connection flag bits and returns false when no connection is reported. The code always
        /// passes 0 as the second argument.
        /// </summary>
        [DllImport("wininet.dll")]
        public extern static bool InternetGetConnectedState(out long Description, long ReservedValue);

        #region File Download Related Functions

        /// <summary>
        /// Gate used by every download and probe method: returns true only when at least two
        /// thread-pool worker threads are free. Completion-port threads are read but ignored, and
        /// any exception counts as "not available".
        /// </summary>
        public static bool checkAvailableWorkerThreads() {
            try {
                int workerThreadNum;
                int portThreadNum;
                System.Threading.ThreadPool.GetAvailableThreads(out workerThreadNum, out portThreadNum);
                if (workerThreadNum >= 2) {
                    return true;
                }
                else {
                    return false;
                }
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Once the count reaches 20, each refused call lowers it by one, so a later call may try
        /// again. Successful downloads also lower it, one each.
        /// </summary>
        public static bool checkDownloadErrorCount() {
            try {
                if (HTTP_DOWNLOAD_ERROR_COUNT >= MAX_HTTP_DOWNLOAD_ERROR_COUNT) {
                    // Worked example: one more failure takes the count from 20 to 21; the next
                    // call drops it to 20 and is refused, the one after drops it to 19 and is also
                    // refused, and only the third call is allowed through.
                    HTTP_DOWNLOAD_ERROR_COUNT--;
                    Logger.download("[RESOURCE]Stop repeated download error count: " + HTTP_DOWNLOAD_ERROR_COUNT);
                    return false;
                }
                else {
                    return true;
                }
            }
            catch {
                return false;
            }
        } 

        /// <summary>
        /// Rewrites the URL only when it contains a fixed host fragment and the
        /// content_download_method setting is exactly "https". Null, empty and all other URLs come
        /// back unchanged, and a settings error is logged and the original URL returned.
        /// </summary>
        public static string checkHttps(string remoteUrl) {
            try {
                if (!String.IsNullOrEmpty(remoteUrl)) {
                    if (remoteUrl.Contains(".signage-host.")) {
                        String useHttps = XMLSettings.readString("content_download_method");
                        // if download url is https, then turn http to https
                        if (useHttps == "https") {
                            remoteUrl = remoteUrl.Replace("http://", "https://");
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.info("[RESOURCE]HTTPFileUtil checkHttps error: " + ex.Message);
            }
            return remoteUrl;
        }

        /// <summary>
        /// Returns the user_agent setting, or a fixed default string when the setting is empty or
        /// reading it throws.
        /// </summary>
        public static string getUserAgent() {
            try {
                string userAgent = XMLSettings.readString("user_agent");
                if (String.IsNullOrEmpty(userAgent)) {
                    userAgent = "MSIE 8.0";
                }
                return userAgent;
            }
            catch {
                return "MSIE 8.0";
            }
        }

        /// <summary>
        /// Applies the proxy configured in settings to the request, only when use_proxy_server is
        /// true. Returns the same request object; any failure such as a malformed proxy address is
        /// logged and the request is returned without a proxy set.
        /// </summary>
        private static HttpWebRequest UseProxyServer(HttpWebRequest myWebRequest) {
            try {
                bool proxyServerUsage = XMLSettings.readBool("use_proxy_server");
                if (proxyServerUsage && myWebRequest != null) {
                    WebProxy myProxy = new WebProxy();
                    string proxyip = XMLSettings.readString("proxy_server_ip");
                    if (!proxyip.StartsWith("http://")) {
                        proxyip = "http://" + proxyip;
                    }
                    string proxy = proxyip + ":" + XMLSettings.readString("proxy_server_port");
                    if (proxy.Length > 0) {
                        Uri newUri = new Uri(proxy);
                        myProxy.Address = newUri;
                        myWebRequest.Proxy = myProxy;
                    }
                }
            }
            catch (Exception e) {
                Logger.throwing(e);
            }
            return myWebRequest;
        }

        /// <summary>
        /// Moves localFilePath to a recovery location derived from oldFilePath, overwriting any
        /// earlier recovery copy; any failure is only logged, so the caller cannot tell whether the
        /// move happened.
        /// </summary>
        public static void saveRecoveryFile(string localFilePath, string oldFilePath) {
            try {
                // Example: "C:\\p\\resources\\a.mp4" becomes "C:\\p\\recovery_resources\\a.mp4"; a
                // path without "\\resources\\" maps to itself, so the copy would target
                // oldFilePath directly.
                string recoveryFilePath = oldFilePath.Replace("\\resources\\", "\\recovery_resources\\");
                // Called only to make the recovery directory exist; the old file is then deleted
                // so File.Copy starts from a clean target.
                HTTPFileUtil.createFile(recoveryFilePath);
                FileUtil.DeleteFile(recoveryFilePath);
                File.Copy(localFilePath, recoveryFilePath, true);
                FileUtil.DeleteFile(localFilePath);
            }
            catch (Exception ex) {
                Logger.info("saveRecoveryFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Conditionally downloads remoteUrl into tmpFilePath, never into localLiveFilePath; the
        /// live file is only read for comparison, or moved to tmpFilePath when a range resume is
        /// chosen. Returns true whenever a response was obtained and handled, even if no download
        /// was needed or the downloaded data failed verification, and false when a gate refuses or
        /// an exception occurs (including 304 Not Modified). actualFileSize of -1 means the server
        /// size is unknown; empty hashCode or hash1024 disables the matching comparison.
        /// </summary>
        public static bool downloadFileIfNewerAndNeeded(string tmpFilePath, string remoteUrl, string localLiveFilePath, 
            long actualFileSize, string hashCode, string hash1024, string type, string username, string password, string postFilePath) {

            // Both gates run before any request is created, so a refused call leaves the error
            // counter lowered but touches no files.
            if (!HTTPFileUtil.checkAvailableWorkerThreads()) {
                return false;
            }
            if (!HTTPFileUtil.checkDownloadErrorCount()) {
                return false;
            }

            HttpWebRequest myWebRequest = null;
            HttpWebResponse response = null;
            BinaryWriter bw = null;
            BinaryReader br = null;
            long localFileLength = 0;
            long recoveryFileLength = 0;
            bool useHttpRange = false;
            string localFileHash = "";
            string localFileHash1024 = "";
            try {
                remoteUrl = HTTPFileUtil.checkHttps(remoteUrl);
                // Request setup is repeated in every download method: https rewrite, user agent,
                // optional credentials, then the default proxy.
                myWebRequest = (HttpWebRequest)HttpWebRequest.Create(remoteUrl);
                myWebRequest.UserAgent = HTTPFileUtil.getUserAgent();
                if (!String.IsNullOrEmpty(username)) {
                    String userNameAndPass = username + ":" + password;
                    CredentialCache myCache = new CredentialCache();
                    myCache.Add(new Uri(remoteUrl), "Basic", new NetworkCredential(username, password));
                    myWebRequest.Credentials = myCache;
                    // The Authorization header is added explicitly as well as through the
                    // credential cache, so Basic credentials are sent on the first request instead
                    // of only after a challenge.
                    myWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(userNameAndPass)));
                }
                // When a default proxy exists, Credentials is replaced by the default credentials,
                // discarding the CredentialCache set above; the explicit Authorization header
                // stays on the request.
                if (WebRequest.DefaultWebProxy != null) {
                    myWebRequest.Proxy = WebRequest.DefaultWebProxy;
                    myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                    myWebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                if (System.IO.File.Exists(localLiveFilePath)) {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(localLiveFilePath);
                    localFileLength = fileInfo.Length;
                    bool probablyPPTFileDownloadingProblem = false;
                    if (localLiveFilePath.EndsWith(".ppt") || localLiveFilePath.EndsWith(".PPT") ||
                        localLiveFilePath.EndsWith(".pps") || localLiveFilePath.EndsWith(".PPS") ||
                        localLiveFilePath.EndsWith(".pptx") || localLiveFilePath.EndsWith(".PPTX") ||
                        localLiveFilePath.EndsWith(".ppsx") || localLiveFilePath.EndsWith(".PPSX")) {
                        // if the PPT file size matched criteria, assume it equals and don't download it
                        long sizeMinus = localFileLength - actualFileSize;
                        // Sizes that differ by a nonzero amount inside (-10240, 10240] are treated
                        // as a probable match for presentation files. Example: local 500000 bytes
                        // against server 505000 gives -5000, so the flag is set; a difference of
                        // exactly 0 or of 20000 leaves it false.
                        if (sizeMinus <= 10 * 1024 && sizeMinus > -10 * 1024 && sizeMinus != 0) {
                            Logger.download("[RESOURCE]PPT file size unmatched(<10k&&>-10K) " + localLiveFilePath
                                + " server file size=" + actualFileSize + " local size=" + localFileLength);
                            probablyPPTFileDownloadingProblem = true;
                        }
                    }
                    // Both hashes of the current live file are taken before any request so they
                    // can be compared now and after the download; they stay empty when the live
                    // file does not exist.
                    localFileHash = DssHashFile.getFileHashValue(localLiveFilePath);
                    localFileHash1024 = DssHashFile.getFileHashValue1024(localLiveFilePath);

                    long partialFileSize = 2097152; // 2MB, if file less or equal than 2MB, then it is either wrong or it is a good recovery point, no need to p.hash
                    // Case one: sizes agree, server size is unknown, or the presentation-file flag
                    // is set. If the hash also agrees (or none was given), an If-Modified-Since
                    // header makes the server answer 304 when unchanged, which surfaces as a
                    // WebException caught below; otherwise no conditional header is sent so a full
                    // copy comes back.
                    if (localFileLength == actualFileSize || actualFileSize == -1 || probablyPPTFileDownloadingProblem) {
                        if ((localFileHash == hashCode || hashCode == null || hashCode == "") || probablyPPTFileDownloadingProblem) { // or setting to not hash check
                            myWebRequest.IfModifiedSince = System.IO.File.GetLastWriteTime(localLiveFilePath);
                        }
                        else {
                            if (localFileHash != hashCode) {
                                Logger.download("[RESOURCE]file size matched, hash not matched, will download again: " + localLiveFilePath);
                            }
                        }
                    }
                    else if (localFileLength < actualFileSize && localFileLength > partialFileSize && hash1024 == localFileHash1024 && hash1024 != "") {
                        // Case two, resume: the local file is shorter than the server's, larger
                        // than 2097152 bytes (2 x 1024 x 1024) and its 1024 hash equals hash1024.
                        // The request asks for bytes from localFileLength onward and the partial
                        // file is moved to tmpFilePath so the rest can be appended there.
                        useHttpRange = true;
                        recoveryFileLength = localFileLength;
                        // The length is cast to int for AddRange; for example a 3000000-byte
                        // partial file requests "bytes=3000000-".
                        myWebRequest.AddRange((int)recoveryFileLength);
                        if (!System.IO.File.Exists(tmpFilePath)) {
                            // make sure directory exists
                            HTTPFileUtil.createFile(tmpFilePath);
                        }
                        // tmpFilePath is cleared before the copy so it starts as an exact
                        // duplicate of the partial live file. After this step the partial data
                        // lives only at tmpFilePath, also when the request later fails.
                        FileUtil.DeleteFile(tmpFilePath);
                        if (System.IO.File.Exists(localLiveFilePath)) {
                            File.Copy(localLiveFilePath, tmpFilePath, true);
                            FileUtil.DeleteFile(localLiveFilePath);
                        }
                        Logger.download("[RESOURCE]File Download Recovery: " + localLiveFilePath + " Local File Size: " + localFileLength + " Actual File Size: " + actualFileSize);
                    }
                    else {
                        // Case three: sizes differ and no resume is possible, so the request has
                        // no conditional header and the whole file is fetched.
                        Logger.download("[RESOURCE]File Download Recovery(file mismatch): " + localLiveFilePath + " Local File Size: " + localFileLength + " Actual File Size: " + actualFileSize);
                    }
                }
                FileStream fs = null;

                // Throws WebException for a 304 or any error status; those paths skip all writing
                // below and are handled by the catch blocks.
                response = (HttpWebResponse)myWebRequest.GetResponse();
                bool needToDownload = false;
                // not exists or remote file newer than local file
                if (!System.IO.File.Exists(localLiveFilePath)
                    || response.LastModified > System.IO.File.GetLastWriteTime(localLiveFilePath)) {
                    // True when there is no live file, which includes the resume case because the
                    // live file was just moved away, or when the server copy is newer than the
                    // live file.
                    needToDownload = true;
                }
                // size or hash unmatched
                else if ((localFileLength != actualFileSize && actualFileSize != -1)
                    || (localFileHash != hashCode && localFileHash != "" && !String.IsNullOrEmpty(hashCode))) {
                    // When size or hash disagree with the caller's values, the info file saved
                    // beside the live file gets the final say: if it confirms the live file's
                    // actual size and hash, nothing is downloaded.
                    string localFileInfoPath = localLiveFilePath + "_info.xml";
                    if (!checkSizeAndHash(localFileInfoPath, localFileLength, localFileHash, localFileHash1024)) {
                        needToDownload = true;
                    }
                }
                if (needToDownload) {
                    // Resume appends: OpenWrite keeps the existing bytes and the seek to
                    // recoveryFileLength places new data right after the partial content. The full
                    // download instead truncates or creates the file.
                    if (useHttpRange) {
                        fs = System.IO.File.OpenWrite(tmpFilePath);
                        fs.Seek(recoveryFileLength, SeekOrigin.Begin);
                    }
                    else {
                        HTTPFileUtil.createFile(tmpFilePath);
                        fs = new System.IO.FileStream(tmpFilePath, System.IO.FileMode.Create);
                    }
                    bw = new BinaryWriter(fs);
                    br = new BinaryReader(response.GetResponseStream());
                    long totalbytes = response.ContentLength;

                    // Copies the body in 1024-byte chunks until Read returns 0 at end of stream.
                    byte[] buffer = new byte[1024];
                    int readbytes = br.Read(buffer, 0, 1024);
                    while (readbytes > 0) {
                        bw.Write(buffer, 0, readbytes);
                        readbytes = br.Read(buffer, 0, 1024);
                    }
                    // Closing the stream here flushes it so the hashes below read the complete
                    // file; the writer is closed again in finally.
                    if (fs != null) {
                        fs.Close();
                    }
                    bool downloadgood = true;
                    // Verification runs only when both localLiveFilePath and type are non-null;
                    // otherwise the downloaded file is accepted without checks.
                    if (localLiveFilePath != null && type != null) {
                        string tmpFileHashCode = DssHashFile.getFileHashValue(tmpFilePath);
                        string tmpFileHash1024 = DssHashFile.getFileHashValue1024(tmpFilePath);
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(tmpFilePath);
                        long tmpFileSize = fileInfo.Length;
                            // The download is suspect when its full hash differs from a non-empty
                            // hashCode, or when its 1024 hash differs from the non-empty 1024 hash
                            // taken from the live file before the request.
                            if ((tmpFileHashCode != hashCode && hashCode != null && hashCode != "")
                                || (tmpFileHash1024 != localFileHash1024 && localFileHash1024 != null && localFileHash1024 != "")) {
                                downloadgood = false;
                            }
                        if (!downloadgood) { // check against the file info from the server
                            try {
                                // Second opinion from the server: posts "fname=" + postFilePath to
                                // the file_download_url setting (or a fixed default), saves the
                                // reply as tmpFilePath + "_info.xml" and accepts the file only if
                                // that reply matches the downloaded size and hash.
                                string postFileUrl = XMLSettings.readString("file_download_url");
                                if (String.IsNullOrEmpty(postFileUrl)) {
                                    postFileUrl = "http://player.signage-host.example/websites/get_file_info.php";
                                }
                                string postStr = "fname=" + postFilePath;
                                string localInfoFilePath = tmpFilePath + "_info.xml";
                                string postInfoUrl = postFileUrl + "?" + postStr;
                                bool getFileInfoOK = PostData(postFileUrl, postStr, localInfoFilePath);
                                if (getFileInfoOK) {
                                    bool serverFileInfoGood = checkSizeAndHash(localInfoFilePath, tmpFileSize, tmpFileHashCode, tmpFileHash1024);
                                    if (!serverFileInfoGood) {
                                        Logger.info("[RESOURCE]download media file, HASH UNMATCHED. Remote file info.xml.");
                                        // Only a mismatching info file is deleted; a matching one
                                        // is left beside tmpFilePath.
                                        FileUtil.DeleteFile(localInfoFilePath);
                                        downloadgood = false;
                                    }
                                    else {
                                        downloadgood = true;
                                    }
                                }
                                else {
                                    downloadgood = false;
                                    Logger.info("[RESOURCE]download media file, can't get file size or hash: " + postInfoUrl);
                                }
                            }
                            catch {
                                downloadgood = false;
                            }
                        }
                        // A rejected download is deleted from tmpFilePath but the method still
                        // returns true below, because the request itself succeeded.
                        if (!downloadgood) {
                            Logger.download("[RESOURCE]DOWNLOAD ERROR " + type + "| HASH UNMATCHED " + getShortResourcePath(localLiveFilePath));
                            Logger.severe("[RESOURCE]DOWNLOAD ERROR " + type + "| HASH UNMATCHED " + getShortResourcePath(localLiveFilePath));
                            FileUtil.DeleteFile(tmpFilePath);
                            Logger.info("[RESOURCE]DELETE BAD FILE: " + tmpFilePath);
                        }
                        else {
                            Logger.download("DOWNLOADED " + type + "|" + getShortResourcePath(localLiveFilePath));
                        }
                    }
                }
                else {
                    Logger.fine("File is not newer, but didn't return 304: " + type + "|" + getShortResourcePath(localLiveFilePath));
                }
                // The response is closed and both references nulled here so the finally block does
                // not close or abort them a second time.
                if (response != null) {
                    response.Close();
                }
                response = null;
                myWebRequest = null;
                // A completed request, whether or not data was written, lowers the shared counter
                // by one, never below zero.
                if (HTTP_DOWNLOAD_ERROR_COUNT > 0) {
                    HTTP_DOWNLOAD_ERROR_COUNT--;
                }
                return true;
            }
            catch (System.ArgumentException ae) {
                // These exception types each count one failure against the gate and return false;
                // the caught files may be left partly written at tmpFilePath.
                HTTP_DOWNLOAD_ERROR_COUNT++;
                Logger.severe("[RESOURCE]DownloadFileIfNewerAndNeeded ArgumentException " +
                    getShortResourcePath(localLiveFilePath) + " " + ae.Message);
                return false;
            }
            catch (System.ObjectDisposedException ode) {
                HTTP_DOWNLOAD_ERROR_COUNT++;
                Logger.severe("[RESOURCE]DownloadFileIfNewerAndNeeded ObjectDisposedException " +
                    getShortResourcePath(localLiveFilePath) + " " + ode.Message);
                return false;
            }
            catch (System.IO.IOException ioe) {
                HTTP_DOWNLOAD_ERROR_COUNT++;
                Logger.severe("[RESOURCE]DownloadFileIfNewerAndNeeded IOException " +
                    getShortResourcePath(localLiveFilePath) + " " + ioe.Message);
                return false;
            }
            catch (System.Net.WebException we) {
                // A 304 Not Modified is recognised only by "304" appearing in the exception
                // message; it is logged at fine level and not counted as a failure, though the
                // method still returns false.
                if (we.Message.IndexOf("304") == -1) {
                    HTTP_DOWNLOAD_ERROR_COUNT++;
                    Logger.severe("[RESOURCE]DownloadFileIfNewerAndNeeded WebException: " + we.Message + "-" + remoteUrl);
                }
                else {
                    Logger.fine("[RESOURCE]DownloadFileIfNewerAndNeeded, " + remoteUrl + "... not modified, no need to download " + we.Message);
                }
                return false;
            }
            catch (System.Exception e) {
                // Counts the failure and falls through to the final return false after finally
                // runs.
                HTTP_DOWNLOAD_ERROR_COUNT++;
                Logger.severe("[RESOURCE]Exception " + getShortResourcePath(localLiveFilePath) + " " + e.Message);
            }
            finally {
                // Releases writer, reader, request and response on every path; each is checked for
                // null because an exception can occur before any of them is created.
                if (bw != null) {
                    bw.Close();
                }
                if (br != null) {
                    br.Close();
                }
                if (myWebRequest != null) {
                    myWebRequest.Abort();
                    myWebRequest = null;
                }
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the XML at localFilePath holds a non-empty size and hash that
        /// equal actualFileSize and hashCode. A missing file, missing node, non-numeric size or any
        /// other exception yields false; hash1024 takes no part in the comparison.
        /// </summary>
        public static bool checkSizeAndHash(string localFilePath, long actualFileSize, string hashCode, string hash1024) {
            try {
                if (!System.IO.File.Exists(localFilePath)) {
                    return false;
                }
                XmlDocument fileXML = new XmlDocument();
                fileXML.Load(localFilePath);
                // Expects a root element named file_info whose children each contain size and hash
                // elements.
                XmlNodeList childNodeList = fileXML.SelectSingleNode("file_info").ChildNodes;
                string realFileSizeStr = "";
                string realFileHashStr = "";
                // Every child overwrites the two strings, so with several children only the last
                // one's size and hash are compared; a non-element child makes the cast throw and
                // the method return false.
                foreach (XmlNode childNode in childNodeList) {
                    XmlElement childNodeXe = (XmlElement)childNode;
                    realFileSizeStr = childNodeXe.SelectSingleNode("size").InnerText;
                    realFileHashStr = childNodeXe.SelectSingleNode("hash").InnerText;
                }
                if (!String.IsNullOrEmpty(realFileSizeStr) && !String.IsNullOrEmpty(realFileHashStr)) {
                    long realFileSize = Convert.ToInt64(realFileSizeStr);
                    if (System.IO.File.Exists(localFilePath)) {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(localFilePath);
                        // Example: size text "1048576" with actualFileSize 1048576 and identical
                        // hash strings passes; any difference in either value returns false.
                        if (realFileSize != actualFileSize || hashCode != realFileHashStr) {
                            Logger.info("[RESOURCE]downloaded media file size or hash does not matched: " + localFilePath);
                            return false;
                        }
                    }
                }
                else {
                    Logger.info("[RESOURCE]download media file, can't find <size> or <hash> in xml: " + localFilePath);
                    return false;
                }
            }
            catch {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Downloads remoteUrl to localFilePath only when oldFilePath is missing or the server copy
        /// is newer than it. Returns true only when a file was written; "not modified", including a
        /// 304 reported as WebException, and errors both return false.
        /// </summary>
        public static bool downloadFileIfNewer(string localFilePath, string remoteUrl, string oldFilePath, string type,
            string username, string password) {
            if (!HTTPFileUtil.checkAvailableWorkerThreads()) {
                return false;
            }
            if (!HTTPFileUtil.checkDownloadErrorCount()) {
                return false;
            }

            HttpWebRequest myWebRequest = null;
            HttpWebResponse response = null;
            BinaryWriter bw = null; 
            BinaryReader br = null;
            try { 
                remoteUrl = HTTPFileUtil.checkHttps(remoteUrl);
                Logger.fine("[RESOURCE]downloadFileIfNewer, remoteUrl: " + remoteUrl);
                myWebRequest = (HttpWebRequest)HttpWebRequest.Create(remoteUrl);
                myWebRequest.UserAgent = HTTPFileUtil.getUserAgent();
                if (!String.IsNullOrEmpty(username)) {
                    String userNameAndPass = username + ":" + password;
                    CredentialCache myCache = new CredentialCache();
                    myCache.Add(new Uri(remoteUrl), "Basic", new NetworkCredential(username, password));
                    myWebRequest.Credentials = myCache;
                    myWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(userNameAndPass)));
                }
                if (WebRequest.DefaultWebProxy != null) {
                    myWebRequest.Proxy = WebRequest.DefaultWebProxy;
                    myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                    myWebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                Logger.fine("[RESOURCE]downloadFileIfNewer, localFilePath: " + localFilePath);
                // oldFilePath, not localFilePath, provides the If-Modified-Since date, so the
                // comparison is against the file currently in use while the new copy goes to a
                // separate path.
                if (System.IO.File.Exists(oldFilePath)) {
                    myWebRequest.IfModifiedSince = System.IO.File.GetLastWriteTime(oldFilePath);
                    Logger.fine("[RESOURCE]downloadFileIfNewer, LastWriteTime: " + myWebRequest.IfModifiedSince);
                }
                response = (HttpWebResponse)myWebRequest.GetResponse();
                Logger.fine("[RESOURCE]downloadFileIfNewer, response.LastModified: " + response.LastModified);
                // Repeats the date check because a server may ignore If-Modified-Since and send
                // 200 with an older Last-Modified.
                if (!System.IO.File.Exists(oldFilePath) || response.LastModified > System.IO.File.GetLastWriteTime(oldFilePath)) {
                    HTTPFileUtil.createFile(localFilePath);
                    // FileMode.Create truncates any earlier content at localFilePath; createFile
                    // only ensured its directory exists.
                    System.IO.FileStream fw = new System.IO.FileStream(localFilePath, System.IO.FileMode.Create);
                    bw = new BinaryWriter(fw);
                    br = new BinaryReader(response.GetResponseStream());
                    Byte[] buffer = new Byte[256];
                    Int32 count = br.Read(buffer, 0, 256);

                    while (count != 0) {
                        bw.Write(buffer, 0, count);
                        count = br.Read(buffer, 0, 256);
                    }
                    bw.Close(); 
                    br.Close();
                    response.Close();
                    // The success log names the short path of oldFilePath, not of the file just
                    // written.
                    if (oldFilePath != null && type != null) {
                        Logger.download("DOWNLOADED " + type + "|" + getShortResourcePath(oldFilePath));
                    }
                    if (HTTP_DOWNLOAD_ERROR_COUNT > 0) {
                        HTTP_DOWNLOAD_ERROR_COUNT--;
                    }
                    return true;
                }
                else {
                    Logger.fine("[RESOURCE]downloadFileIfNewer, not modified: " + remoteUrl);
                }
                return false;
            }
            catch (System.Net.WebException we) {
                // As in the other methods, a message containing "304" means not modified: logged
                // at finest level and not counted.
                if (we.Message.IndexOf("304") == -1) {
                    HTTP_DOWNLOAD_ERROR_COUNT++;
                    Logger.severe("[RESOURCE]downloadFileIfNewer WebException: " + we.Message + "-" + remoteUrl);
                }
                else {
                    Logger.finest("[RESOURCE]downloadFileIfNewer, WebException remoteUrl: " + remoteUrl + " " + we.Message);
                }
                return false;
            }
            catch (System.Exception e) {
                HTTP_DOWNLOAD_ERROR_COUNT++;
                Logger.severe("[RESOURCE]downloadFileIfNewer Exception: " + e.Message + "-" + remoteUrl);
                return false;
            }
            finally {
                if (bw != null) {
                    bw.Close();
                }
                if (br != null) {
                    br.Close();
                }
                if (myWebRequest != null) {
                    myWebRequest.Abort();
                    myWebRequest = null;
                }
                if (response != null) {
                    response.Close();
                }
            }
        }
        
        /// <summary>
        /// Same flow as the six-argument overload; the only difference is hideError.
        /// </summary>
        public static bool downloadFileIfNewer(string localFilePath, string remoteUrl, string oldFilePath, string type, bool hideError,
            string username, string password) {
            if (!HTTPFileUtil.checkAvailableWorkerThreads()) {
                return false;
            }
            if (!HTTPFileUtil.checkDownloadErrorCount()) {
                return false;
            }

            HttpWebRequest myWebRequest = null;
            HttpWebResponse response = null;
            BinaryWriter bw = null;
            BinaryReader br = null;
            try { 
                remoteUrl = HTTPFileUtil.checkHttps(remoteUrl);
                Logger.fine("[RESOURCE]downloadFileIfNewer, remoteUrl: " + remoteUrl);
                myWebRequest = (HttpWebRequest)HttpWebRequest.Create(remoteUrl); 
                myWebRequest.UserAgent = HTTPFileUtil.getUserAgent();
                if (!String.IsNullOrEmpty(username)) {
                    String userNameAndPass = username + ":" + password;
                    CredentialCache myCache = new CredentialCache();
                    myCache.Add(new Uri(remoteUrl), "Basic", new NetworkCredential(username, password));
                    myWebRequest.Credentials = myCache;
                    myWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(userNameAndPass)));
                }
                if (WebRequest.DefaultWebProxy != null) {
                    myWebRequest.Proxy = WebRequest.DefaultWebProxy;
                    myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                    myWebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                Logger.fine("[RESOURCE]downloadFileIfNewer, localFilePath: " + localFilePath);
                if (System.IO.File.Exists(oldFilePath)) {
                    myWebRequest.IfModifiedSince = System.IO.File.GetLastWriteTime(oldFilePath);
                    Logger.fine("[RESOURCE]downloadFileIfNewer, LastWriteTime: " + myWebRequest.IfModifiedSince);
                }
                response = (HttpWebResponse)myWebRequest.GetResponse();
                Logger.fine("[RESOURCE]downloadFileIfNewer, response.LastModified: " + response.LastModified);
                if (!System.IO.File.Exists(oldFilePath) || response.LastModified > System.IO.File.GetLastWriteTime(oldFilePath)) {
                    HTTPFileUtil.createFile(localFilePath);
                    System.IO.FileStream fw = new System.IO.FileStream(localFilePath, System.IO.FileMode.Create);
                    bw = new BinaryWriter(fw);
                    br = new BinaryReader(response.GetResponseStream());
                    Byte[] buffer = new Byte[256];
                    Int32 count = br.Read(buffer, 0, 256);

                    while (count != 0) {
                        bw.Write(buffer, 0, count);
                        count = br.Read(buffer, 0, 256);
                    }
                    bw.Close();
                    br.Close();
                    response.Close();
                    if (oldFilePath != null && type != null) {
                        Logger.download("DOWNLOADED " + type + "|" + getShortResourcePath(oldFilePath));
                    }
                    if (HTTP_DOWNLOAD_ERROR_COUNT > 0) {
                        HTTP_DOWNLOAD_ERROR_COUNT--;
                    }
                    return true;
                }
                else {
                    Logger.fine("[RESOURCE]downloadFileIfNewer, not modified: " + remoteUrl);
                }
                return false;
            }
            catch (System.Net.WebException we) {
                // With hideError set, a WebException is neither logged nor counted against the
                // gate, whatever its status.
                if (!hideError) {
                    if (we.Message.IndexOf("304") == -1) {
                        HTTP_DOWNLOAD_ERROR_COUNT++;
                        Logger.severe("[RESOURCE]downloadFileIfNewer WebException: " + we.Message + "-" + remoteUrl);
                    }
                    else {
                        Logger.finest("[RESOURCE]downloadFileIfNewer, WebException remoteUrl: " + remoteUrl + " " + we.Message);
                    }
                }
                return false;
            }
            catch (System.Exception e) {
                // Other exceptions are always counted; hideError only suppresses the log line.
                HTTP_DOWNLOAD_ERROR_COUNT++;
                if (!hideError) {
                    Logger.severe("[RESOURCE]downloadFileIfNewer Exception: " + e.Message + "-" + remoteUrl);
                }
                return false;
            }
            finally {
                if (bw != null) {
                    bw.Close();
                }
                if (br != null) {
                    br.Close();
                }
                if (myWebRequest != null) {
                    myWebRequest.Abort();
                    myWebRequest = null;
                }
                if (response != null) {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Downloads remoteUrl to localFilePath unconditionally, with no date or size check, and
        /// returns true only when the full body was written. Any exception, including HTTP error
        /// statuses, counts as one failure.
        /// </summary>
        public static bool downloadFile(string localFilePath, string remoteUrl, string oldFilePath, string type,
            string username, string password) {

            if (!HTTPFileUtil.checkAvailableWorkerThreads()) {
                return false;
            }
            if (!HTTPFileUtil.checkDownloadErrorCount()) {
                return false;
            }

            HttpWebRequest myWebRequest = null;
            HttpWebResponse response = null;
            BinaryWriter bw = null;
            BinaryReader br = null;
            try {
                remoteUrl = HTTPFileUtil.checkHttps(remoteUrl);
                myWebRequest = (HttpWebRequest)HttpWebRequest.Create(remoteUrl);
                myWebRequest.UserAgent = HTTPFileUtil.getUserAgent();
                if (!String.IsNullOrEmpty(username)) {
                    String userNameAndPass = username + ":" + password;
                    CredentialCache myCache = new CredentialCache();
                    myCache.Add(new Uri(remoteUrl), "Basic", new NetworkCredential(username, password));
                    myWebRequest.Credentials = myCache;
                    myWebRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(userNameAndPass)));
                }
                if (WebRequest.DefaultWebProxy != null) {
                    myWebRequest.Proxy = WebRequest.DefaultWebProxy;
                    myWebRequest.Credentials = CredentialCache.DefaultCredentials;
                    myWebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                // The response is obtained before the file is opened, so a failed request leaves
                // an existing localFilePath untouched.
                response = (HttpWebResponse)myWebRequest.GetResponse();
                HTTPFileUtil.createFile(localFilePath);
                System.IO.FileStream fw = new System.IO.FileStream(localFilePath, System.IO.FileMode.Create);
                bw = new BinaryWriter(fw);
                br = new BinaryReader(response.GetResponseStream());
                Byte[] buffer = new Byte[256];
                Int32 count = br.Read(buffer, 0, 256);

                while (count != 0) {
                    bw.Write(buffer, 0, count);
                    count = br.Read(buffer, 0, 256);
                }
                bw.Close(); 
                br.Close();
                response.Close();
                // PLAYLIST and LAYOUT downloads succeed silently; other types get a DOWNLOADED
                // entry using oldFilePath's short path.
                if (oldFilePath != null && type != null && !type.Equals("PLAYLIST") && !type.Equals("LAYOUT")) {
                    Logger.download("DOWNLOADED " + type + "|" + getShortResourcePath(oldFilePath));
                }
                if (HTTP_DOWNLOAD_ERROR_COUNT > 0) {
                    HTTP_DOWNLOAD_ERROR_COUNT--;
                }
                return true;
            }                        
            catch (System.Exception e) {
                HTTP_DOWNLOAD_ERROR_COUNT++;
                Logger.severe("[RESOURCE]downloadFile Exception: " + e.Message + "-" + remoteUrl);
                return false;
            }
            finally {
                if (bw != null) {
                    bw.Close();
                    bw = null;
                }
                if (br != null) {
                    br.Close();
                    br = null;
                }
                if (myWebRequest != null) {
                    myWebRequest.Abort();
                    myWebRequest = null;
                }
                if (response != null) {
                    response.Close();
                    response = null;
                }
            }
        }
        
        /// <summary>
        /// Sends postStr as a form-urlencoded POST and returns the trimmed response body read as
        /// UTF-8. On any failure the exception message is returned instead, so callers receive
        /// errors and replies as plain strings alike.
        /// </summary>
        public static String PostData(string postUrl, string postStr) {
            try {
                // The body is encoded with Encoding.Default, the system's ANSI code page, while
                // the response is decoded as UTF-8.
                Byte[] encodepost = System.Text.Encoding.Default.GetBytes(postStr);
                HttpWebRequest myPostWebRequest = (HttpWebRequest)HttpWebRequest.Create(postUrl);
                myPostWebRequest.Method = "Post";
                myPostWebRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is set from the encoded byte count before the request stream is
                // opened, which HttpWebRequest requires for a body of known size.
                myPostWebRequest.ContentLength = encodepost.Length;
                System.IO.Stream mySendStream = myPostWebRequest.GetRequestStream();
                mySendStream.Write(encodepost, 0, encodepost.Length);
                mySendStream.Close();
                String responseRet = String.Empty;
                using (HttpWebResponse resp = (HttpWebResponse)myPostWebRequest.GetResponse()) {
                    using (System.IO.Stream stream = resp.GetResponseStream()) {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, Encoding.UTF8)) {
                            responseRet = sr.ReadToEnd();
                        }
                    }
                }
                return responseRet.Trim();
            }
            catch (Exception e) {
                return e.Message;
            }
        }

        /*
         * postUrl
         * post string
         * localFilePath: file path to save
         */
        public static bool PostData(string postUrl, string postStr, string localFilePath) {
            // Same POST as the two-argument overload, but the raw response is saved to
            // localFilePath; returns true once the whole body is written and false on any
            // exception.
            BinaryWriter bw = null;
            BinaryReader br = null;
            try {
                Byte[] encodepost = System.Text.Encoding.Default.GetBytes(postStr);
                HttpWebRequest myPostWebRequest = (HttpWebRequest)HttpWebRequest.Create(postUrl);
                myPostWebRequest.Method = "Post";
                myPostWebRequest.ContentType = "application/x-www-form-urlencoded";
                myPostWebRequest.ContentLength = encodepost.Length;
                System.IO.Stream mySendStream = myPostWebRequest.GetRequestStream();
                mySendStream.Write(encodepost, 0, encodepost.Length); 
                mySendStream.Close(); 
                HTTPFileUtil.createFile(localFilePath);
                // The directory is ensured before the request, but the file is opened only after a
                // response arrives, so an HTTP error does not create or truncate localFilePath.
                HttpWebResponse response = (HttpWebResponse)myPostWebRequest.GetResponse();
                System.IO.FileStream fw = new System.IO.FileStream(localFilePath, System.IO.FileMode.Create);
                bw = new BinaryWriter(fw);
                br = new BinaryReader(response.GetResponseStream());
                Byte[] buffer = new Byte[256];
                Int32 count = br.Read(buffer, 0, 256);
                while (count != 0) {
                    bw.Write(buffer, 0, count);
                    count = br.Read(buffer, 0, 256);
                }
                bw.Close();
                br.Close();
                response.Close();
                // The writer, reader and response are closed only on success; the catch path
                // returns false without closing them.
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Trims a full path to the part starting at "resources\\" for shorter log lines; expects a
        /// non-null path.
        /// </summary>
        public static String getShortResourcePath(string fullPath) {
            String shortPath = fullPath;
            // Example: "C:\\app\\resources\\img\\a.png" finds the backslash before "resources",
            // the increment skips it, and the result is "resources\\img\\a.png". Paths without
            // that segment are returned whole.
            int startIndex = fullPath.IndexOf("\\resources\\", 0);
            if (startIndex >= 0) {
                startIndex++;
                shortPath = fullPath.Substring(startIndex, fullPath.Length - startIndex);
            }
            return shortPath;
        }

        /// <summary>
        /// Despite its name it creates no file: when filePath does not exist yet, it only makes
        /// sure the parent directory exists.
        /// </summary>
        public static void createFile(string filePath) {
            if (!System.IO.File.Exists(filePath)) {
                // The later of the last "\\" and the last "/" marks the end of the directory part,
                // so both separator styles work. Example: "C:\\d\\x.bin" yields "C:\\d".
                int indexFile = filePath.LastIndexOf("\\");

                int indexFile2 = filePath.LastIndexOf("/");
                if (indexFile2 > indexFile) {
                    indexFile = indexFile2;
                }
                // A bare file name with no separator has no directory to create and is left alone.
                if (indexFile != -1) {
                    string resDir = filePath.Substring(0, indexFile);
                    if (!System.IO.Directory.Exists(resDir)) {
                        System.IO.Directory.CreateDirectory(filePath.Substring(0, indexFile));
                    }
                }
            }
        }

        #endregion // File Download Related Functions

        #region 
        /// <summary>
        /// Fetches a URL and reduces the body to "yes", "no" or "error". Returns "503" or "500"
        /// when that code appears in an exception message, "-1" for other failures or when too few
        /// pool threads are free.
        /// </summary>
        private static String getResponseText(string remoteUrl) {
            if (!HTTPFileUtil.checkAvailableWorkerThreads()) {
                return "-1";
            }
            HttpWebRequest myWebRequest = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            try {
                myWebRequest = (HttpWebRequest)HttpWebRequest.Create(remoteUrl);
                myWebRequest = UseProxyServer(myWebRequest);
                // Uses the configured proxy from UseProxyServer and the 15-second HTTP_TIMEOUT,
                // unlike the download methods.
                myWebRequest.Timeout = HTTP_TIMEOUT;
                response = (HttpWebResponse)myWebRequest.GetResponse();
                string statusCode = response.StatusCode.ToString();
                // StatusCode.ToString() gives the enum name, so success shows up as "OK", not as
                // "200".
                if (statusCode == "OK") {
                    string responseText = String.Empty;
                    System.IO.Stream responseStream = response.GetResponseStream();
                    reader = new StreamReader(responseStream, Encoding.UTF8);
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    response.Close();
                    responseText = responseText.Replace("\r\n", "");
                    responseText = responseText.Replace("\n", "");
                    Logger.finest("response result=|" + responseText + "|");
                    // Line breaks are removed first; then any body containing "yes" anywhere
                    // counts as yes, while "no" must be the entire body.
                    if (responseText.IndexOf("yes") >= 0) {
                        return "yes";
                    }
                    else if (responseText == "no") {
                        return "no";
                    }
                    else {
                        return "error";
                    }
                }
                reader.Close();
                response.Close();
                return statusCode;
            }
            catch (System.Exception e) {
                // HttpWebRequest reports error statuses as WebException, so the code is found by
                // searching the message; "503" is checked before "500".
                if (e.Message.IndexOf("503") >= 0) {
                    return "503";
                }
                else if (e.Message.IndexOf("500") >= 0) {
                    return "500";
                }
                else {
                    return "-1";
                }
            }
            finally {
                if (response != null) {
                    response.Close();
                }
                if (reader != null) {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Same request and error mapping as getResponseText, but returns the whole body with line
        /// breaks removed instead of a yes/no verdict.
        /// </summary>
        public static string getResponseText2(string remoteUrl) {
            if (!HTTPFileUtil.checkAvailableWorkerThreads()) {
                return "-1";
            }
            HttpWebRequest myWebRequest = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            try {
                myWebRequest = (HttpWebRequest)HttpWebRequest.Create(remoteUrl);
                myWebRequest = UseProxyServer(myWebRequest);
                myWebRequest.Timeout = HTTP_TIMEOUT;
                response = (HttpWebResponse)myWebRequest.GetResponse();
                string statusCode = response.StatusCode.ToString();
                if (statusCode == "OK") {
                    string responseText = String.Empty;
                    System.IO.Stream responseStream = response.GetResponseStream();
                    reader = new StreamReader(responseStream, Encoding.UTF8);
                    responseText = reader.ReadToEnd();
                    reader.Close();
                    response.Close();
                    responseText = responseText.Replace("\r\n", "");
                    responseText = responseText.Replace("\n", "");
                    return responseText;
                }
                reader.Close();
                response.Close();
                return statusCode;
            }
            catch (System.Exception e) {
                if (e.Message.IndexOf("503") >= 0) {
                    return "503";
                }
                else if (e.Message.IndexOf("500") >= 0) {
                    return "500";
                }
                else {
                    return "-1";
                }
            }
            finally {
                if (response != null) {
                    response.Close();
                }
                if (reader != null) {
                    reader.Close();
                }
            }
        }


        /// <summary>
        /// Asks the content server whether this license and hardware id pair is accepted, returning
        /// getResponseText's "yes", "no", "error" or status string.
        /// </summary>
        public static String checkPlayerKey(String license, String hardwareId) {
            String player_server_URL = XMLSettings.readString("content_url");
            // The random reload value makes every query URL distinct. Values are appended to the
            // query string as given.
            String _checkStr = player_server_URL + "check_player_key.jsp?player=" + license + "&hid=" + hardwareId + "&reload=" + new Random().Next();
            string _responseStr = getResponseText(_checkStr);
            return _responseStr;
        }

        /// <summary>
        /// Queries check_server2.jsp for the license from settings and returns the raw body or an
        /// error code string from getResponseText2.
        /// </summary>
        public static String checkServer() {
            String license = XMLSettings.readString("license");
            String player_server_URL = XMLSettings.readString("content_url");
            String _checkStr = player_server_URL + "check_server2.jsp?player=" + license + "&reload=" + new Random().Next();
            string _responseStr = getResponseText2(_checkStr);
            return _responseStr;
        }

        /// <summary>
        /// Returns the body of which_server.jsp under the content_url setting, or an error code
        /// string.
        /// </summary>
        public static String checkWhichServer() {
            String license = XMLSettings.readString("license");
            String player_server_URL = XMLSettings.readString("content_url");
            String _checkStr = player_server_URL + "which_server.jsp";
            string _responseStr = getResponseText2(_checkStr);
            return _responseStr;
        }

        /*
         * replace unsafe characters such as ':' '\' '/' '?' '=' with '_'
         * if the result is longer than 120, cut it to 100 and append an md5 encoding string.
         */
        public static string generateFileName(string url) {
            // Null input yields an empty string.
            string result = "";
            if (url != null) {
                string tmpUrl = url.Replace("http://", "");
                tmpUrl = tmpUrl.Replace("/", "_");
                tmpUrl = tmpUrl.Replace("?", "_");
                tmpUrl = tmpUrl.Replace("=", "_");
                tmpUrl = tmpUrl.Replace(":", "_");
                tmpUrl = tmpUrl.Replace("[", "_");
                tmpUrl = tmpUrl.Replace("]", "_");
                tmpUrl = tmpUrl.Replace("\\", "_");
                tmpUrl = tmpUrl.Replace("+", "_");
                tmpUrl = tmpUrl.Replace("<", "_");
                tmpUrl = tmpUrl.Replace(">", "_");
                tmpUrl = tmpUrl.Replace("*", "_");
                tmpUrl = tmpUrl.Replace("|", "_");
                tmpUrl = tmpUrl.Replace("^", "_");
                tmpUrl = tmpUrl.Replace("%", "_");
                result = tmpUrl;
                // windows file object max is 127 include a '.' and 3 chars extension
                if (result.Length > 120) {
                    string md5EncodeStr = encodeString(result);
                    // The 32-character MD5 hex of the whole sanitized name keeps long names
                    // distinct after truncation: 100 + 1 + 32 gives 133 characters.
                    result = result.Substring(0, 100) + "_" + md5EncodeStr;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns "OK" when the URL answers with status OK, otherwise the status name, "500",
        /// "503" or "-1", using the configured proxy and the 15-second timeout; the body is never
        /// read.
        /// </summary>
        public static String checkURL(string remoteUrl) {
            if (!HTTPFileUtil.checkAvailableWorkerThreads()) {
                return "-1";
            }
            HttpWebRequest myWebRequest = null;
            HttpWebResponse response = null;
            try {
                myWebRequest = (HttpWebRequest)HttpWebRequest.Create(remoteUrl);
                myWebRequest = UseProxyServer(myWebRequest);
                myWebRequest.Timeout = HTTP_TIMEOUT;
                response = (HttpWebResponse)myWebRequest.GetResponse();
                string statusCode = response.StatusCode.ToString();
                if (statusCode == "OK") {
                    return "OK";
                }
                else {
                    return statusCode;
                }
            }
            catch (System.Exception e) {
                if (e.Message.IndexOf("503") >= 0) {
                    return "503";
                }
                else if (e.Message.IndexOf("500") >= 0) {
                    return "500";
                }
                else {
                    return "-1";
                }
            }
            finally {
                if (response != null) {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Hashes the string's Encoding.Default bytes with MD5 and returns the 16-byte digest as 32
        /// uppercase hex characters.
        /// </summary>
        public static string encodeString(string originalStr) {
            System.Security.Cryptography.MD5 md5CryptoService = new System.Security.Cryptography.MD5CryptoServiceProvider();
            Byte[] originalBytes = System.Text.Encoding.Default.GetBytes(originalStr);
            Byte[] encodedBytes = md5CryptoService.ComputeHash(originalBytes);
            // BitConverter gives pairs joined by dashes such as "AB-01-..."; removing them leaves
            // "AB01...".
            string md5EncodedStr = BitConverter.ToString(encodedBytes);
            md5EncodedStr = md5EncodedStr.Replace("-", "");
            return md5EncodedStr;
        }
        
        // network access check
        public static int getInternetConnectedState() {
            // Passes 0, so every state message goes to fine-level logging.
            int logInfo = 0;
            return getInternetConnectedState(logInfo);
        }

        /// <summary>
        /// Returns 0 when Windows reports no connection or the offline flag, otherwise 1. logInfo
        /// equal to 1 logs at info level; any other value logs at fine level.
        /// </summary>
        public static int getInternetConnectedState(int logInfo) {
            long stat;
            // The call's own false result is checked first; the flag bits in stat are only
            // examined when it returns true.
            if (!InternetGetConnectedState(out stat, 0)) {
                if (logInfo == 1) {
                    Logger.info("[RESOURCE]InternetGetConnectedState: no Internet connection");
                }
                else {
                    Logger.fine("[RESOURCE]InternetGetConnectedState: no Internet connection");
                }
                return 0;
            }
            // Offline overrides any other bit: even with LAN set, the offline flag makes the
            // result 0.
            if ((stat & INTERNET_CONNECTION_OFFLINE) > 0) {
                if (logInfo == 1) {
                    Logger.info("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_OFFLINE");
                }
                else {
                    Logger.fine("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_OFFLINE");
                }
                return 0;
            }
            // The remaining checks only log each set bit and never change the result. Example:
            // stat 0x42 logs LAN and CONFIGURED and returns 1.
            if ((stat & INTERNET_CONNECTION_LAN) > 0) {
                if (logInfo == 1) {
                    Logger.info("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_LAN");
                }
                else {
                    Logger.fine("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_LAN");
                }
            }
            if ((stat & INTERNET_CONNECTION_PROXY) > 0) {
                if (logInfo == 1) {
                    Logger.info("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_PROXY");
                }
                else {
                    Logger.fine("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_PROXY");
                }
            }
            if ((stat & INTERNET_CONNECTION_MODEM) > 0) {
                if (logInfo == 1) {
                    Logger.info("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_MODEM");
                }
                else {
                    Logger.fine("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_MODEM");
                }
            }
            if ((stat & INTERNET_CONNECTION_MODEM_BUSY) > 0) {
                if (logInfo == 1) {
                    Logger.info("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_MODEM_BUSY");
                }
                else {
                    Logger.fine("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_MODEM_BUSY");
                }
            }
            if ((stat & INTERNET_CONNECTION_CONFIGURED) > 0) {
                if (logInfo == 1) {
                    Logger.info("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_CONFIGURED");
                }
                else {
                    Logger.fine("[RESOURCE]InternetGetConnectedState: INTERNET_CONNECTION_CONFIGURED");
                }
            }
            Logger.fine("[RESOURCE]InternetGetConnectedState: a modem or LAN Internet connection found, need to verify");
            return 1;
        }

        /// <summary>
        /// Checks general internet reachability via the internet_url setting, falling back to a
        /// fixed public site when it is empty.
        /// </summary>
        public static bool checkInternetConnectionByHttpRequest() {
            try {
                string url = XMLSettings.readString("internet_url");
                if (url == null || url.Length == 0) {
                    url = "http://www.google.com";
                }
                return checkInternetConnectionByHttpRequest(url);
            }
            catch(Exception e) {
                Logger.throwing(e);
                return false;
            }
        }

        /// <summary>
        /// Same check as above, against the bramero_server_url setting with its own fixed default
        /// host.
        /// </summary>
        public static bool checkBrameroServerConnectionByHttpRequest() {
            try {
                string url = XMLSettings.readString("bramero_server_url");
                if (url == null || url.Length == 0) {
                    url = "http://www.signage-host.example";
                }
                return checkInternetConnectionByHttpRequest(url);
            }
            catch (Exception e) {
                Logger.throwing(e);
                return false;
            }
        }


        /// <summary>
        /// True only when checkURL returns exactly "OK"; a busy thread pool also yields false,
        /// because checkURL then returns "-1" without a request.
        /// </summary>
        public static bool checkInternetConnectionByHttpRequest(string hostUrl) {
            try {
                string hostStatus = checkURL(hostUrl);
                if (hostStatus.Equals("OK")) {
                    return true;
                }
                else {
                    return false;
                }
            }
            catch (Exception e) {
                Logger.throwing(e);
                return false;
            }
        }

        /// <summary>
        /// Tests reachability by opening a TCP connection to port 80 on the host taken from the
        /// content_url setting; any connection or lookup failure returns false.
        /// </summary>
        public static bool checkInternetConnectionBySocket() {
            try {
                string url = XMLSettings.readString("content_url");
                string hostname = getBrameroHostNamefromUrl(url);
                TcpClient trace = new TcpClient();
                trace.Connect(hostname, 80); 
                return true;
            }
            catch(Exception e) {
                Logger.throwing(e);
                return false;
            }
        }

        /// <summary>
        /// Only resolves the content server's host name through DNS; success proves name
        /// resolution, not that the server answers.
        /// </summary>
        public static bool checkInternetConnectionByHost() {
            try {
                string url = XMLSettings.readString("content_url");
                string hostname = HTTPFileUtil.getBrameroHostNamefromUrl(url);
                Dns.GetHostByName(hostname);
                return true;
            }
            catch {
                return false;
            }
        }
        // returns the host name part of the url, or the default host name
        public static string getBrameroHostNamefromUrl(string url) {
            string hostName = "www.signage-host.example";
            string shortUrl = "";
            if (url == null) {
                return hostName;
            }
            shortUrl = url.ToLower();
            // A URL without "//", or one that starts with it, keeps the default host name.
            int startIndex = url.IndexOf("//");
            if (startIndex > 0) {
                shortUrl = shortUrl.Substring(startIndex + 2);
                int endIndex = shortUrl.IndexOf("/");
                // Without a path after the host, everything after "//" is taken as the host name.
                if (endIndex > 0) {
                    hostName = shortUrl.Substring(0, endIndex);
                }
                else {
                    hostName = shortUrl;
                }
            }
            return hostName;
        }
        #endregion
    }
}
