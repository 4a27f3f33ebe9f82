/*
 * Writes leveled log messages to daily files under a "logs" folder, with the verbosity threshold
 * read from XML settings. Every public entry point that reads or uses the level first calls init,
 * which rebuilds the threshold from the "logging.level" setting each time. The per-level helpers
 * and throwing all pass through log, which queues the message while UPLOADING is set and otherwise
 * hands it to logNow. logNow writes each message that passes the threshold to the day's main .log
 * file, and writes some levels a second time to a per-category file in the same folder.
 */
namespace com.bramero.logging
{
	using System;
        using System.Collections;
        using System.Collections.Generic;
	using System.IO;
	using com.bramero.util;
	
	public class Logger
	{
		/// <summary>
		/// Levels are ordered by number, and a message is written when LEVEL is at least the
		/// message's level, so a higher LEVEL lets more messages through.
		/// </summary>
		public const int OFF = 0;
		public const int SEVERE = 1;
		public const int WARNING = 2;
		public const int PLAYBACK = 3;
		public const int DOWNLOAD = 4;
		public const int MONITOR = 5;
		public const int PLAYERSTATUS = 6;
		public const int WATCHER = 7;
		public const int CONNECT = 8;
		/// <summary>
		/// No constant has the value 9, so getLevelString reports a LEVEL of 9 as "OFF".
		/// </summary>
		public const int INFO = 10;
		public const int SYNC = 11;
		public const int CONFIG = 12;
		public const int FINE = 13;
		public const int FINER = 14;
		public const int FINEST = 15;


		/// <summary>
		/// Starts at -1, but every method that reads LEVEL calls init first, so the settings value
		/// replaces it before use.
		/// </summary>
		private static int LEVEL = - 1;
		/// <summary>
		/// While true, log stores messages in the two queues instead of writing them.
		/// </summary>
		private static bool UPLOADING = false;
		/// <summary>
		/// Root folder for all log files, built in init from the application path.
		/// </summary>
		private static string DIR;
		/// <summary>
		/// This queue and LOG_LEVEL_QUEUE are filled in step by log, so the nth message matches the
		/// nth level.
		/// </summary>
		private static Queue LOG_MESG_QUEUE;
		private static Queue LOG_LEVEL_QUEUE;
		private static string UPLOAD;
		private static string LICENSE;

                /// <summary>
                /// Runs on every getLevel, getLevelString, log and logNow call, so a change to the
                /// setting takes effect on the next message. It also resets UPLOAD, LICENSE and DIR
                /// each time.
                /// </summary>
                private static void init()
                {
			UPLOAD = "";
			LICENSE = "";
			// Appends "logs" directly to the application path with no separator added here.
			DIR = AppUtil.GetAppPath() + "logs";
                // INFO is the fallback when the setting is missing or empty.
                LEVEL = INFO;
                string str = XMLSettings.readString("logging.level");
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }
                else
                {
                    // Upper-casing makes the match case-insensitive, so "fine" selects FINE.
                    str = str.ToUpper();
                    switch (str)
                    {
                        case "FINEST":
                            LEVEL = FINEST;
                            break;
                        case "FINER":
                            LEVEL = FINER;
                            break;
                        case "FINE":
                            LEVEL = FINE;
                            break;
                        case "CONFIG":
                            LEVEL = CONFIG;
                            break;
                        case "CONNECT":
                            LEVEL = CONNECT;
                            break;
                        case "INFO":
                            LEVEL = INFO;
                            break;
                        case "WARNING":
                            LEVEL = WARNING;
                            break;
                        case "SEVERE":
                            LEVEL = SEVERE;
                            break;
                        case "SYNC":
                            LEVEL = SYNC;
                            break;
                        case "DOWNLOAD":
                            LEVEL = DOWNLOAD;
                            break;
                        case "PLAYBACK":
                            LEVEL = PLAYBACK;
                            break;
                        case "PLAYERSTATUS":
                            LEVEL = PLAYERSTATUS;
                            break;
                        case "WATCHER":
                            LEVEL = WATCHER;
                            break;
                        case "MONITOR":
                            LEVEL = MONITOR;
                            break;
                        // Any unrecognized text, including "OFF", sets level 0. Every named helper
                        // logs at level 1 or higher, so none of their messages pass.
                        default:
                            LEVEL = OFF;
                            break;
                    }
                }

		}

		public Logger()
		{
		}

		/// <summary>
		/// The value lasts only until the next call that runs init, which reassigns LEVEL from the
		/// settings.
		/// </summary>
		public static void  setLevel(int level)
		{
			LEVEL = level;
		}

		public static int getLevel()
		{
                        // Re-reads the setting, so the result reflects the configuration rather
                        // than any earlier setLevel call.
                        init();
			return LEVEL;
		}

		public static System.String getLevelString()
		{
                        init();
			// Maps the freshly initialized number back to its name.
			switch (LEVEL)
			{
				
                            case FINEST: 
					return "FINEST";
				
				
                            case FINER: 
					return "FINER";
				
				
				case FINE: 
					return "FINE";
				
				
				case CONFIG: 
					return "CONFIG";
				
				
				case CONNECT: 
					return "CONNECT";
				
				
				case INFO: 
					return "INFO";
				
				
				case WARNING: 
					return "WARNING";
				
				
				case SEVERE: 
					return "SEVERE";
				
				
				case SYNC: 
					return "SYNC";
				
				
				case DOWNLOAD: 
					return "DOWNLOAD";
				
				
				case PLAYBACK: 
					return "PLAYBACK";
				
				
				case MONITOR: 
					return "MONITOR";
				
				
				case PLAYERSTATUS: 
					return "PLAYERSTATUS";
				
				
				case WATCHER: 
					return "WATCHER";
				
				
				// Covers OFF, 9 and any other number without a named constant.
				default: 
					return "OFF";
				
			}
		}

		public static void  finest(System.String message)
		{
			log(FINEST, message);
		}

		public static void  finer(System.String message)
		{
			log(FINER, message);
		}

		public static void  fine(System.String message)
		{
			log(FINE, message);
		}

		public static void  config(System.String message)
		{
			log(CONFIG, message);
		}

		public static void  connect(System.String message)
		{
			log(CONNECT, message);
		}

		public static void  info(System.String message)
		{
			log(INFO, message);
		}

		public static void  warning(System.String message)
		{
			log(WARNING, message);
		}

		public static void  severe(System.String message)
		{
			log(SEVERE, message);
		}

		public static void  sync(System.String message)
		{
			log(SYNC, message);
		}

		public static void  download(System.String message)
		{
			log(DOWNLOAD, message);
		}

		public static void  playback(System.String message)
		{
			log(PLAYBACK, message);
		}

		public static void  playStatus(System.String message)
		{
			log(PLAYERSTATUS, message);
		}

		public static void  watcher(System.String message)
		{
			log(WATCHER, message);
		}

		public static void  monitor(System.String message)
		{
			log(MONITOR, message);
		}

		/// <summary>
		/// Exception.ToString includes the exception type, message and stack trace, so the whole
		/// trace goes to the main log and the .err file.
		/// </summary>
		public static void  throwing(System.Exception e)
		{
			log(SEVERE, e.ToString());
		}

                /// <summary>
                /// Builds the day's folder and file names from one DateTime.Now reading, makes sure
                /// the needed files exist, appends to the main log, and then appends to one
                /// category file for the levels that have one.
                /// </summary>
                public static void logNow(int level, string message)
                {
                     init();
                    // Example: with LEVEL at INFO (10), a CONNECT message (8) is written and a
                    // SYNC message (11) is dropped.
                    if (LEVEL >= level)
                    {
                        try
                        {
                            System.DateTime now = System.DateTime.Now;
                            // The folder has the form DIR\yyyyMM\dd\, so each month has a folder
                            // with one subfolder per day, created on first use.
                            System.String dir = Logger.DIR + "\\" + now.ToString("yyyyMM") + "\\" + now.ToString("dd") + "\\";
                            if (!System.IO.Directory.Exists(dir))
                                System.IO.Directory.CreateDirectory(dir);
                            // All files for the day share the yyyyMMdd base name and differ only
                            // in extension.
                            System.String file = dir + now.ToString("yyyyMMdd") + ".log";
                            System.String error = dir + now.ToString("yyyyMMdd") + ".err";
                            System.String sync = dir + now.ToString("yyyyMMdd") + ".sync";
                            System.String download = dir + now.ToString("yyyyMMdd") + ".download";
                            System.String play = dir + now.ToString("yyyyMMdd") + ".play";
                            System.String mon = dir + now.ToString("yyyyMMdd") + ".mon";
                            System.String ps = dir + now.ToString("yyyyMMdd") + ".ps";
                            System.String watcher = dir + now.ToString("yyyyMMdd") + ".wat";
                            System.String net = dir + now.ToString("yyyyMMdd") + ".net";
                            // The main log is created for any passing message. Category files are
                            // created only when a message of their level arrives.
                            if (!System.IO.File.Exists(file))
                            {
                                System.IO.FileStream w = System.IO.File.Create(file);
                                w.Close();
                            }
                            if(!System.IO.File.Exists(error) && level == Logger.SEVERE)
                            {
                                System.IO.FileStream w = System.IO.File.Create(error);
                                w.Close();
                            }
                            if(!System.IO.File.Exists(net) && level == Logger.CONNECT)
                            {
                                System.IO.FileStream w = System.IO.File.Create(net);
                                w.Close();
                            }
                            if(!System.IO.File.Exists(sync) && level == Logger.SYNC)
                            {
                                System.IO.FileStream w = System.IO.File.Create(sync);
                                w.Close();
                            }
                            if(!System.IO.File.Exists(download) && level == Logger.DOWNLOAD)
                            {
                                System.IO.FileStream w = System.IO.File.Create(download);
                                w.Close();
                            }
                            if(!System.IO.File.Exists(play) && level == Logger.PLAYBACK)
                            {
                                System.IO.FileStream w = System.IO.File.Create(play);
                                w.Close();
                            }
                            if (!System.IO.File.Exists(ps) && level == Logger.PLAYERSTATUS)
                            {
                                System.IO.FileStream w = System.IO.File.Create(ps);
                                w.Close();
                            }
                            if (!System.IO.File.Exists(watcher) && level == Logger.WATCHER)
                            {
                                System.IO.FileStream w = System.IO.File.Create(watcher);
                                w.Close();
                            }
                            if(!System.IO.File.Exists(mon) && level == Logger.MONITOR)
                            {
                                System.IO.FileStream w = System.IO.File.Create(mon);
                                w.Close();
                            }
                            
                            // Every passing message, whatever its level, goes to the main log with
                            // a seven-digit fractional-second and time-zone timestamp, and the
                            // line ends in "<br>".
                            System.IO.StreamWriter outputw = System.IO.File.AppendText(file);
				
				outputw.WriteLine(now.ToString("HH:mm:ss.fffffffK")+"|"+message+"<br>");
				outputw.Flush();
                            	outputw.Close();
                            // Only SEVERE, SYNC, DOWNLOAD, PLAYBACK, PLAYERSTATUS, WATCHER,
                            // MONITOR and CONNECT get a second copy. INFO, CONFIG, FINE, FINER and
                            // FINEST go to the main log only.
                            if (level == Logger.SEVERE)
                            {
                                System.IO.StreamWriter outputerr = System.IO.File.AppendText(error);

                                // The error file uses whole seconds and omits the date, which is
                                // already in the file name.
                                outputerr.WriteLine(now.ToString("HH:mm:ss") + "|" + message + "<br>");
                                outputerr.Flush();
                                outputerr.Close();
                            }
                            else if (level == Logger.SYNC)
                            {
                                System.IO.StreamWriter outputsync = System.IO.File.AppendText(sync);

                                outputsync.WriteLine(now.ToString("HH:mm:ss.fffffffK") + "|" + message + "<br>");
                                outputsync.Flush();
                                outputsync.Close();
                            }
                            else if (level == Logger.DOWNLOAD)
                            {
                                System.IO.StreamWriter outputdown = System.IO.File.AppendText(download);

                                // Download, monitor and connect lines add the date and use whole
                                // seconds. Playback, player-status and watcher lines add the date
                                // and keep the precise timestamp.
                                outputdown.WriteLine(now.ToString("yyyyMMdd") + " " + now.ToString("HH:mm:ss") + "|" + message + "<br>");
                                outputdown.Flush();
                                outputdown.Close();
                            }
                            else if (level == Logger.PLAYBACK)
                            {
                                System.IO.StreamWriter outputdown = System.IO.File.AppendText(play);

                                outputdown.WriteLine(now.ToString("yyyyMMdd") + " " + now.ToString("HH:mm:ss.fffffffK") + "|" + message + "<br>");
                                outputdown.Flush();
                                outputdown.Close();
                            }
                            else if (level == Logger.PLAYERSTATUS)
                            {
                                System.IO.StreamWriter outputdown = System.IO.File.AppendText(ps);

                                outputdown.WriteLine(now.ToString("yyyyMMdd") + " " + now.ToString("HH:mm:ss.fffffffK") + "|" + message + "<br>");
                                outputdown.Flush();
                                outputdown.Close();
                            }
                            else if (level == Logger.WATCHER)
                            {
                                System.IO.StreamWriter outputdown = System.IO.File.AppendText(watcher);

                                outputdown.WriteLine(now.ToString("yyyyMMdd") + " " + now.ToString("HH:mm:ss.fffffffK") + "|" + message + "<br>");
                                outputdown.Flush();
                                outputdown.Close();
                            }
                            else if (level == Logger.MONITOR)
                            {
                                System.IO.StreamWriter outputdown = System.IO.File.AppendText(mon);

                                outputdown.WriteLine(now.ToString("yyyyMMdd") + " " + now.ToString("HH:mm:ss") + "|" + message + "<br>");
                                outputdown.Flush();
                                outputdown.Close();
                            }
                            else if (level == Logger.CONNECT)
                            {
                                System.IO.StreamWriter outputdown = System.IO.File.AppendText(net);

                                outputdown.WriteLine(now.ToString("yyyyMMdd") + " " + now.ToString("HH:mm:ss") + "|" + message + "<br>");
                                outputdown.Flush();
                                outputdown.Close();
                            }
                        }
                        catch (System.Exception e)
                        {
					
                            System.Console.WriteLine(e.Message.ToString());
                        }
                    }
                }


		/// <summary>
		/// Shared path for all the per-level helpers and throwing. The threshold check happens
		/// later in logNow, so queued messages are stored without filtering.
		/// </summary>
		public static void  log(int level, System.String message)
		{
                    init();
			// The message and its level are stored in matching order so they can be paired later.
			if (UPLOADING)
			{
				LOG_MESG_QUEUE.Enqueue(message);
				LOG_LEVEL_QUEUE.Enqueue(level);
				return ;
			}
			
			// Not queued, so the message is written, or dropped by the threshold, right away.
			logNow(level, message);
		}
	}
}
