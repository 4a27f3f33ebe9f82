using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;

using com.bramero.logging;

namespace com.bramero.reporting
{
	/// <summary>
	/// Summary description for Reporter.
	/// </summary>
	public class Reporter
	{
		
		
		public Reporter() { }
		
		// initialize vars lazily
		private static void init() {
			// Settings are read again on every log call, so changes take effect without a restart.
			UPLOAD = com.bramero.util.XMLSettings.readString("reporting.upload");		
			DIR = com.bramero.util.XMLSettings.readString("reporting.directory");
			LICENSE = com.bramero.util.XMLSettings.readString("license");
			SITE = com.bramero.util.XMLSettings.readString("site");
			SITE_GROUP = com.bramero.util.XMLSettings.readString("siteGroup");
			
			// if uploadFrequency setting has been changed, then restart
			if (UPLOAD_FREQ == -1 || UPLOAD_FREQ != com.bramero.util.XMLSettings.readLong("reporting.uploadFrequency")) {
				UPLOAD_FREQ = com.bramero.util.XMLSettings.readLong("reporting.uploadFrequency");
				initTimer();
			}
		}
		/// <summary>
		/// init the upload timer
		/// </summary>
		private static void initTimer() {
			// if uploadFrequency is less than an hour then don't initialize upload timer
			if (UPLOAD_FREQ < 3600) {
				Logger.info("[Reporter] UPLOAD_FREQ less than 1hr, won't start upload timer" + UPLOAD_FREQ);
				return;
			}
			
			// Create the delegate that invokes methods for the timer.
			// UPLOAD_FREQ is in seconds so convert milliseconds.
			if (!INITED) {
				INITED = true;
				if (TIMER != null) {
					// Seconds to milliseconds, for example 3600 becomes 3600000 ms as both the
					// first delay and the period.
					long l = UPLOAD_FREQ * 1000;
					TIMER.Change(l, l);
				} else {
					TimerCallback tcb = new TimerCallback(uploadCheck);
					long l = UPLOAD_FREQ * 1000;
					TIMER = new System.Threading.Timer(tcb, null, l, l);
				}
			}
		}
		
		/// <summary>
		/// log a CSV report
		/// </summary>
		/// <param name="id"> - file id</param>
		/// <param name="archived"> - flag denting if its archival or not, 0 or 1</param>
		/// <param name="type"> - form type (f=frame,c=cue,b=budget,p=player,u=update)</param>
		/// <param name="startTime"> - date object of form today,yyyy-mm-dd hh:mm:ss</param>
		/// <param name="duration"> - length of display in seconds</param>
		public static void logCSV(string id, string archived,
		                          string type, DateTime startTime, long duration)
		{
			init();		// lazy init
			// A negative frequency turns reporting off, and no report line is written.
			if (UPLOAD_FREQ < 0) {
				return;
			}
			// Time is written with "yyy", which gives at least three year digits and prints four
			// for years after 999, followed by the UTC offset hours from "zz".
			string report = "'" + LICENSE + "','" + SITE_GROUP + "','"
				+ SITE +"'," + id + "," + archived + ",'" + type + "'," + startTime.ToString("yyyMMddHHmmss") +
					"," + startTime.ToString("zz") + "," + duration;
	        // During an upload, lines are queued and written after the upload ends, so files that
	        // are being moved or appended are not written to.
	        if (UPLOADING){
	        	// The line is queued with its file extension, separated by '|'. A '|' inside the
	        	// report would split it in the wrong place.
	        	UPLOAD_QUEUE.Enqueue(report+"|.csv");	// | is used to split report from extension
	        }else {
	        	logNow(report,".csv");
	        }
		}

		/// <summary>
		/// log interaction point
		/// </summary>
		/// <param name="id"> - file id</param>
		/// <param name="template"> - name of template file</param>
		/// <param name="trackingcode"> - report tracking code</param>
		public static void logInteractive(string id, string template,
		                           string trackingcode, DateTime ClickTime)
		{
			init();  // lazy init
			if (UPLOAD_FREQ < 0) {
				return;
			}
			string report = "'" + LICENSE + "','" + SITE_GROUP + "','"
				+ SITE +"'," + id + ",'" + template + "','" + trackingcode
					+ "'," + ClickTime.ToString("yyyMMddHHmmss") +
					"," + ClickTime.ToString("zz");
	        if (UPLOADING){
	        	UPLOAD_QUEUE.Enqueue(report+"|.int");	// | is used to split report from extension
	        }else {
	        	logNow(report,".int");
	        }
		}
		
		/// <summary>
		/// log a trigger reponse, Added on 07/16/2009
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="text"></param>
		/// <param name="ClickTime"></param>
		public static void logTrigger(string tag, string text, DateTime ClickTime){
			init();  // lazy init
			if (UPLOAD_FREQ < 0) {
				return;
			}
			string report = "'" + LICENSE + "','" + SITE_GROUP + "','"
				+ SITE +"'," + "'" + tag + "','" + text + "',"
					+ ClickTime.ToString("yyyMMddHHmmss") + "," + ClickTime.ToString("zz");
			// Trigger lines are never queued and are written even while an upload is running.
			logNow(report, ".trg");
		}
		
		
		/// write the report to file
		private static void logNow(string report, string extension) {
			init();		// lazy init
			DateTime now = DateTime.Now;
			// One file per local calendar day and extension, for example DIR\20240131.csv.
			String fn = DIR+"\\"+now.ToString("yyyyMMdd")+extension;
			if (!File.Exists(fn)) {			// if file doesn't exist then create the file directories
				if(!Directory.Exists(DIR))
					Directory.CreateDirectory(DIR);
				FileStream fs = File.Create(fn);
				fs.Close();
			}
			
				try {
					StreamWriter sw = File.AppendText(fn);
					sw.WriteLine(report);
					sw.Flush();
					sw.Close();
				}catch(Exception e){
					Logger.throwing(e);
				}
		}
		//
		// timed upload
		//
		
		// if in the process of uploading then report log will be stored in a queue
		private static bool UPLOADING = false;
		/// <summary>
		/// Null until the first upload, so a log call made while UPLOADING is true before any
		/// upload has run would have no queue.
		/// </summary>
		private static Queue UPLOAD_QUEUE;
		
		/// <summary>
		/// -1 means settings have not been read yet; a negative value read from settings also turns
		/// logging off.
		/// </summary>
		private static long UPLOAD_FREQ = -1; 	// initial value -1 means uninitialized, and -1 will only happen if this has't been initialized
		private static bool INITED = false;	
		private static string LICENSE;		// license which represents tenant
		private static string DIR;			// base directory
		private static string UPLOAD;
		private static string SITE;			// site
		private static string SITE_GROUP;	// site group
		private static System.Threading.Timer TIMER;

		/// <summary>
		/// check if time to upload
		/// </summary>
		/// <param name="stateInfo"></param>
		public static void uploadCheck(object stateInfo) {
			upload();
		}
		
		/// <summary>
		/// upload any report files to server
		/// </summary>
		public static void upload() {
			lock(typeof(Reporter)){
				// A new queue is made before uploading starts, so lines logged during the upload
				// are held in it.
				UPLOAD_QUEUE = new Queue();
				synchUpload();
				// After the upload, queued lines are written to that day's files in the order they
				// came in.
				while (UPLOAD_QUEUE.Count > 0) {
					try {
						string[] info = UPLOAD_QUEUE.Dequeue().ToString().Split('|');
						if(info.Length >= 2)
							logNow(info[0], info[1]);
					}catch(Exception e){
						//
						// what to do: if error when storing new entries then
						//	just lose it, bad but not much can be don
						//  since the server was unavailable anyway.
						//
						Logger.throwing(e);
					}
				}
				// Reset so that queued lines are not written twice.
				UPLOAD_QUEUE = new Queue();
			}
		}
		
		/// <summary>
		/// does the actual upload of report file to content folder of building manager
		/// </summary>
		private static void synchUpload() {
			init();	// lazy init
			
			// Set before the directory scan, so new lines are queued instead of written while
			// files are uploaded.
			UPLOADING = true;	// signify new reports to be upload
			// Lets the next init restart the timer period through Change.
			INITED = false;		// need to re-initialize timer
			try {
				//
				// if an error occurs during upload just log it, the
				// because the report is deleted after upload it will
				// not be uploaded a second time.
				//
				string ARCHIVE = DIR + "\\archive";
				if (!Directory.Exists(ARCHIVE)) {
					Directory.CreateDirectory(ARCHIVE);
				}
				DirectoryInfo dir = new DirectoryInfo(DIR);	// directory all log files are kept in
				// Only top-level files are listed, so the archive subfolder itself is not
				// uploaded.
				FileInfo[] reports = dir.GetFiles();			// all log files to upload
				
				// upload all the file in timed intervals
				Hashtable post = new Hashtable();				// additional info,ex: license
				post.Add("Player_Key", com.bramero.util.XMLSettings.readString("license"));		// key - used to identify splayer
				post.Add("File_Type", "report");
				bool retry=false;
				for (int i = 0; i < reports.Length; i++) {
					try {
							string file_upload = DIR + "\\" + reports[i].Name;
							string file_archive = ARCHIVE + "\\" + reports[i].Name;
							// Ticks prefix makes each upload name different even when the same
							// daily file is sent twice.
							string fileID = DateTime.Now.Ticks + "-" + reports[i].Name;
							
							HttpWebResponse response = com.bramero.util.HTTPFilePoster.send(UPLOAD, post,
									   "XML_FILE", fileID, file_upload);
							if (response.StatusCode == HttpStatusCode.Accepted
							    || response.StatusCode == HttpStatusCode.OK) {	// got proper response so delete if file size is right
								
								//
								// response is integer value of byte size to check file size against
								// and also has filename for checking
								//
								Stream streamResponse = response.GetResponseStream();
								StreamReader sr = new StreamReader(streamResponse);
								string str = sr.ReadLine();
								response.Close();
								sr.Close();
			
								// if got a proper response of file size then check and delete report file
								if(str != null && str.Length > 0) {
									// A first line that is not a number throws here, and the error
									// for that file is logged.
									long reportSize = long.Parse(str);
									if (reports[i].Length == reportSize) {
										//
										// if file with same name already exists do a concat then delete
										// because can't overwrite it if it already exists in Windows
										//
										if (File.Exists(file_archive)) {
											// On the first failure, wait 100 ms and try once more;
											// a second failure is only logged and the file stays.
											try {
												com.bramero.util.FileUtil.appendFile(file_upload, file_archive);  
												com.bramero.util.FileUtil.DeleteFile(file_upload);	// uploaded and archived(appended) so can delete report
												retry = false;
											} catch {
												System.Threading.Thread.Sleep(100);
												retry = true;
											}
											if(retry == true){
												try{
													com.bramero.util.FileUtil.appendFile(file_upload, file_archive);  
													com.bramero.util.FileUtil.DeleteFile(file_upload);	// uploaded and archived(appended) so can delete report
												}catch(Exception ex){
													Logger.throwing(ex);
												}
											}
										} else {
											// MoveTo fails if the target exists, so the
											// existing-file case above appends instead.
											reports[i].MoveTo(file_archive);
										}
										Logger.info("[Report]Report uploaded: " + reports[i].Name);
									}
								}
							}
					}
					catch (Exception e) {
						// log the event in the log file then go to the next interaction log
						Logger.info("[Report]Report upload error: " + e.Message);
					}
				}
			}
			catch (Exception e) {
				Logger.info("[Report]Report upload error: " + e.Message);
			}
			finally {
				// Always cleared, so logging goes back to direct writes even after an error.
				UPLOADING = false;
			}
		}
	}
}
