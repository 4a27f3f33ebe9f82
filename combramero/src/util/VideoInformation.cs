using System;

using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.AudioVideoPlayback;
using Shell32;
using System.IO;

namespace com.bramero.util
{
    /// <summary>
    /// Probes video files for frame size and duration. Durations are in milliseconds with
    /// MarginDuration (200 ms) added, and 0 means unknown.
    /// </summary>
    public class VideoInformation
    {
        private static int MarginDuration = 200;

        public VideoInformation()
        {
        }

        public static Size getVideoSize(string url)
        {
            Video video = null;
            try
            {
                video = new Video(url, false);
                if (video != null)
                {
                    return video.DefaultSize;
                }
                return new Size(0, 0);
            }
            catch
            {
                return new Size(0, 0);
            }
            finally
            {
                // The DirectX Video object is disposed on every path, including after a successful
                // read.
                if (video != null)
                {
                    video.Dispose();
                    video = null;
                }
            }
        }


        /// <returns>int: return 0 if error, return alway will plus Margin Duration</returns>
        public static int getVideoDuration(string url)
        {
            TimeSpan duration;
			try
			{
				duration = new TimeSpan();
				// Shell metadata is tried first, and a failed or zero result falls back to
				// DirectX. Example: a 1:30 clip gives 90000 + 200 = 90200.
				if (getVideoDurationWithShell(url, out duration)
					&& duration.TotalMilliseconds > 0)
				{
					return (int)(duration.TotalMilliseconds) + MarginDuration;
				}
				else
				{
					return getVideoDurationWithDirectX(url);
				}
			}
			catch (Exception ex)
			{
				com.bramero.logging.Logger.severe("[VideoInformation]getVideoDuration " + url + " " + ex.Message);
				return 0;
			}
        }

        public static int getVideoDurationWithDirectX(string url)
        {
            Video video=null;
			try
			{
				video = new Video(url, false);
				if (video != null)
				{
					return (int)(video.Duration * 1000) + MarginDuration;
				}
				return 0;
			}
			catch (Exception ex)
			{
                // Failures on paths ending in .mov or .MOV are not logged; other paths log at fine
                // level.
                if (!url.EndsWith(".mov") && !url.EndsWith(".MOV"))
                {
                    com.bramero.logging.Logger.fine("[VideoInformation]getVideoDuration " + url + " " + ex.Message);
                }
				return 0;
			}
            finally
            {
                if (video != null)
                {
                    video.Dispose();
                    video = null;
                }
            }
        }

        /// <summary>
        /// set duration value return true getting video duration successfully, TimeSpan out  
        /// return false  
        /// </summary>
        /// <param name="filename">video file path</param>
        /// <param name="duration">out,if false,duration is empty</param>
        /// <returns>
        /// true if getting metadate from shell32.dll successfully
        /// false if error
        /// </returns>
        public static bool getVideoDurationWithShell(string filename, out TimeSpan duration)
        {
            try
            {
                Shell shell = new ShellClass();
                // Shell.NameSpace returns null for a folder it cannot resolve. The exception that
                // follows is caught and reported as false.
                Folder folder = shell.NameSpace(
                    Path.GetDirectoryName(filename));
                FolderItem folderitem = folder.ParseName(Path.GetFileName(filename));
                // Detail column 27 of the file's folder is parsed as a TimeSpan. An empty or
                // non-time value makes TryParse return false and leave duration zero.
                string s = folder.GetDetailsOf(folderitem, 27);
                return TimeSpan.TryParse(s, out duration);
            }
            catch (Exception)
            {
                duration = new TimeSpan();
                return false;
            }
        }
    }
}
