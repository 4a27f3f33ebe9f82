using System;

using System.Collections;
using System.Net;


using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

using com.bramero.logging;
using com.bramero.forms;

namespace com.bramero.util
{
    /// <summary>
    /// Screen power, screen capture, thumbnails and screenshot upload for the player window.
    /// </summary>
    public class DisplayControl
    {
        private static int SC_MONITORPOWER = 0xF170;
        private static int MONITOR_ON = -1;
        private static int MONITOR_OFF = 2;

        private static int WM_SYSCOMMAND = 0x0112;

        /* from winuser.h */
        private const int MOUSEEVENTF_MOVE = 0x0001; /* mouse move */

        [DllImport("user32.dll", EntryPoint="mouse_event")]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, UIntPtr dwExtraInfo);


        [DllImport("user32.dll")]
        public static extern int SendMessageA(IntPtr hWnd, int wMsg, int wParam, int lParam);
   

        public static void Wake()
        {
            /* simulate a mouse event */
            mouse_event(MOUSEEVENTF_MOVE, 0, 1, 0, UIntPtr.Zero);

            /* take it back */
            mouse_event(MOUSEEVENTF_MOVE, 0, -1, 0, UIntPtr.Zero);
        }

        // power off monitor from software
        public static void powerOff(sBramero sbramero)
        {

            /* send a windows event meant to power off the screen */
            SendMessageA(sbramero.Handle, WM_SYSCOMMAND, SC_MONITORPOWER, MONITOR_OFF);
            // The power-off message is sent twice with a one-second pause between the two sends.
            System.Threading.Thread.Sleep(1000);
            SendMessageA(sbramero.Handle, WM_SYSCOMMAND, SC_MONITORPOWER, MONITOR_OFF);
     
            // Besides the Windows message, the display is also told over RS232 to power off.
            sbramero.RS232_MANAGER.sendCommand("power_off");

        }

        /// <summary>
        /// power on monitor from software
        /// </summary>
        public static void powerOn(sBramero sbramero)
        {
            // A one-pixel mouse move down and back wakes the screen before the power-on message.
            Wake();
            
            SendMessageA(sbramero.Handle, WM_SYSCOMMAND, SC_MONITORPOWER, MONITOR_ON);
            sbramero.RS232_MANAGER.sendCommand("power_on");
        }

        /// <summary>
        ///  capture screen image
        /// </summary>
        /// <param name="imageScale">the screen image need to be scaled, imageScale is denominator, if imageScale is 1, no scale </param>
        /// <returns></returns>
        public static bool screenCapture(sBramero sbramero, int imageScale)
        {
            bool b = false;
            try
            {
                ScreenCapture sc = new ScreenCapture();
                string approot = AppUtil.GetAppPath();
                // This path has no separator between the app path and "cache.root", while the
                // thumbnail path below adds one.
                string imagePath = approot + XMLSettings.readString("cache.root") + "\\screenCapture.jpg";
                if (sbramero != null)
                {
                    sc.CaptureWindowToFile(sbramero.Handle, imagePath, ImageFormat.Jpeg);
                }
                else
                {
                    sc.CaptureScreenToFile(imagePath, ImageFormat.Jpeg);
                }
                // Set as soon as the capture is written, so the method reports true even when the
                // upload fails.
                b = true;
                Logger.finer("Screen image saved to file: " + imagePath);
                // imageScale is a divisor: 2 turns a 1920x1080 capture into 960x540, and values of
                // 1 or less skip scaling.
                if (imageScale > 1)
                {
                    string imagePath1 = approot + "\\" + XMLSettings.readString("cache.root") + "\\screenCaptureSm.jpg";
                    DisplayControl.generateThumbNail(imagePath, imagePath1, ImageFormat.Jpeg, imageScale);
                    Logger.finer("Screen image thumbnail saved to file: " + imagePath1);
                    // The scaled image, not the full capture, is what gets uploaded.
                    imagePath = imagePath1;
                }

                Hashtable url_params = new Hashtable();
                url_params.Add("Player_Key", XMLSettings.readString("license"));

                HttpWebResponse wr = HTTPFilePoster.send(XMLSettings.readString("screenshot.upload"), url_params, "XML_FILE", imagePath);
                if (wr.StatusCode == HttpStatusCode.Accepted || wr.StatusCode == HttpStatusCode.OK)
                {
                    Stream rs = wr.GetResponseStream();
                    StreamReader sr = new StreamReader(rs);
                    string readStr = sr.ReadLine();
                    if (readStr != null && readStr.Length > 0)
                    {
                        // The server replies with the byte count it received; a match with the
                        // local file size is logged as success.
                        long fileLong = long.Parse(readStr);
                        FileInfo f = new FileInfo(imagePath);
                        if (f.Length == fileLong)
                        {
                            b = true;
                            Logger.info("Screenshot sent successfully.");
                        }
                    }
                    wr.Close();
                    sr.Close();

                }

            }
            catch (Exception e)
            {
                Logger.severe("[DisplayControl]screenCapture ERROR: " + e.Message);
            }

            return b;
        }


        /// <summary>
        ///  capture screen image
        /// </summary>
        /// <returns></returns>
        public static string screenCapture(sBramero sbramero, string fileName, int width, int height)
        {

            try
            {
                ScreenCapture sc1 = new ScreenCapture();

                // Captures go under "screen_shot" in the cache root; the full-size "o_" file is
                // deleted once the thumbnail is made.
                string parentDir = AppUtil.GetAppPath() + XMLSettings.readString("cache.root") + "\\screen_shot\\";
                if (!Directory.Exists(parentDir))
                {
                    Directory.CreateDirectory(parentDir);
                }

                string originalImage = parentDir + "o_" + fileName + ".jpg";
                if (sbramero != null)
                {

                    sc1.CaptureWindowToFile(sbramero.Handle, originalImage, ImageFormat.Jpeg);

                }
                else
                {
                    sc1.CaptureScreenToFile(originalImage, ImageFormat.Jpeg);
                }
                

                string thumbnailImage = parentDir + fileName + ".jpg";
                DisplayControl.generateThumbNail(originalImage, thumbnailImage, ImageFormat.Jpeg, width, height);



                Logger.finer("Screen image thumbnail saved to file: " + thumbnailImage);
                FileUtil.DeleteFile(originalImage);
                originalImage = thumbnailImage;
                Logger.finer("Screen image saved to file: " + originalImage);

                // Returns the thumbnail path, or null if any step throws.
                return originalImage;
            }
            catch (Exception e)
            {
                Logger.severe("[DisplayControl]screenCapture ERROR: " + e.Message);
            }

            return null;
        }

        public static void generateThumbNail(String sOrgFileName, String sThumbNailFileName, ImageFormat oFormat,  int scale)
        {
            try
            {
                using (Image oOrgImage = Image.FromFile(sOrgFileName))
                {
                Size oOrgSize = oOrgImage.Size;
                int iOrgWidth = oOrgSize.Width;
                int iOrgHeight = oOrgSize.Height;

                // size of the thhumbnail (new image)
                int iNewWidth = iOrgWidth / scale;
                // Integer division: a 1366-pixel width with scale 4 gives 341.
                int iNewHeight = iOrgHeight / scale;

                // create the bitmap object
                using (Image oNewBmp = new Bitmap(iNewWidth, iNewHeight, oOrgImage.PixelFormat))

                // from Graphics object (make thumbnail image)
                using (Graphics oNewBmpGraph = Graphics.FromImage(oNewBmp))
                {

                // set properties for image rendering
                oNewBmpGraph.CompositingQuality = CompositingQuality.HighQuality;
                oNewBmpGraph.SmoothingMode = SmoothingMode.HighQuality;
                oNewBmpGraph.InterpolationMode = InterpolationMode.HighQualityBicubic;

                Rectangle oRect = new Rectangle(0, 0, iNewWidth, iNewHeight);

                // draws a image with a different size
                oNewBmpGraph.DrawImage(oOrgImage, oRect);

                oNewBmp.Save(sThumbNailFileName, oFormat);
                }

                // release resources
                oOrgImage.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[DisplayControl]generateThumbNail ERROR: " + ex.Message);
            }
        }


        /// <summary>
        /// Fits the image inside width x height while keeping its aspect ratio; images already
        /// small enough are not enlarged.
        /// </summary>
        public static bool generateThumbNail(String sOrgFileName, String sThumbNailFileName, ImageFormat oFormat, int width, int height)
        {

            try
            {
                using (Image oOrgImage = Image.FromFile(sOrgFileName))
                {
                Size oOrgSize = oOrgImage.Size;
                int iOrgWidth = oOrgSize.Width;
                int iOrgHeight = oOrgSize.Height;

                float scale = 1;

                if(iOrgWidth <= width && iOrgHeight <= height)
                {
                    scale = 1;
                }
                else
                {
                    
                    float widthScale = iOrgWidth / (float)width;
                    float heightScale = iOrgHeight / (float)height;

                    if (widthScale > heightScale)
                    {
                        // The larger ratio rules so that both sides fit: 1920x1080 into 640x480
                        // gives ratios 3 and 2.25, so 640x360.
                        scale = widthScale;
                    }
                    else
                    {
                        scale = heightScale;
                    }
                }

                // size of the thhumbnail (new image)
                int iNewWidth = (int)(iOrgWidth / scale);
                int iNewHeight = (int)(iOrgHeight / scale);

                // create the bitmap object
                using (Image oNewBmp = new Bitmap(iNewWidth, iNewHeight, oOrgImage.PixelFormat))

                // from Graphics object (make thumbnail image)
                using (Graphics oNewBmpGraph = Graphics.FromImage(oNewBmp))
                {

                // set properties for image rendering
                oNewBmpGraph.CompositingQuality = CompositingQuality.HighQuality;
                oNewBmpGraph.SmoothingMode = SmoothingMode.HighQuality;
                oNewBmpGraph.InterpolationMode = InterpolationMode.HighQualityBicubic;

                Rectangle oRect = new Rectangle(0, 0, iNewWidth, iNewHeight);

                // draws a image with a different size
                oNewBmpGraph.DrawImage(oOrgImage, oRect);

                oNewBmp.Save(sThumbNailFileName, oFormat);
                }

                // release resources
                oOrgImage.Dispose();

                return true;
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[DisplayControl]generateThumbNail ERROR: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uploads an existing file; returns true on an OK or Accepted response even if the echoed
        /// size does not match.
        /// </summary>
        public static bool uploadScreenShot(String sOrgFileName)
        {

            try
            {
                if (!File.Exists(sOrgFileName))
                    return false;
                Hashtable url_params = new Hashtable();
                url_params.Add("Player_Key", XMLSettings.readString("license"));

                HttpWebResponse wr = HTTPFilePoster.send(XMLSettings.readString("screenshot.upload"),url_params, "XML_FILE", sOrgFileName);
                if (wr.StatusCode == HttpStatusCode.Accepted || wr.StatusCode == HttpStatusCode.OK)
                {
                    Stream rs = wr.GetResponseStream();
                    StreamReader sr = new StreamReader(rs);
                    string readStr = sr.ReadLine();
                    if (readStr != null && readStr.Length > 0)
                    {
                        long fileLong = long.Parse(readStr);
                        FileInfo f = new FileInfo(sOrgFileName);
                        if (f.Length == fileLong)
                        {
                            Logger.info("Screenshot sent successfully.");
                        }
                    }
                    sr.Close();
                    return true;
                }

                wr.Close();
                
            }
            catch  {
            }
            return false;
            
        }
    }
}
