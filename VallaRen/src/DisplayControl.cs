/*
 * Captures the player window to a JPEG in the configured cache folder, shrinks it, uploads the
 * result over HTTP with the license key, and provides the shrinking helper. screenCapture writes
 * the full capture and reduces it by imageScale when that is above 1. It then makes a further
 * half-size copy, and two renames give that smallest copy the name of the image it came from while
 * keeping that image as screenCaptureO.jpg. The uploaded file's byte count is then compared with
 * the number the server sends back on its first response line.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using com.bramero.logging;
using com.bramero.playControls;

using com.bramero.util;

namespace com.bramero
{
    public class DisplayControl
    {
        public static bool screenCapture(Player player, int imageScale)
        {
            bool isSuccess = false;
            try
            {
                ScreenCapture screenCapture = new ScreenCapture();
                string appPath = AppUtil.GetAppPath();
                string captureFile = 
                    appPath + "\\" +
                    XMLSettings.readString("cache.root") + "\\" +
                    "screenCapture.jpg";
                screenCapture.CaptureWindowToFile(player.Handle,
                  captureFile, System.Drawing.Imaging.ImageFormat.Jpeg);
                isSuccess = true;
                Logger.finer("Screen image saved to file: " + captureFile);

                // Only a scale above 1 makes an extra reduced copy, and from here on captureFile
                // names that copy, so the half-size step below works on it. Example: 1920x1080
                // with imageScale 3 gives 640x360, then 320x180 after halving.
                if (imageScale > 1)
                {
                    string thumbFile = appPath  + "\\" 
                        + XMLSettings.readString("cache.root") + "\\" 
                        + "screenCaptureSm.jpg";
                    generateThumbNail(captureFile, thumbFile, System.Drawing.Imaging.ImageFormat.Jpeg, imageScale);
                    Logger.finer("Screen image thumbnail saved to file: " + thumbFile);
                    captureFile = thumbFile;
                }

                string thumbFile2 = appPath + "\\"
                       + XMLSettings.readString("cache.root") + "\\"
                       + "screenCapture2.jpg";
                generateThumbNail(captureFile, thumbFile2, System.Drawing.Imaging.ImageFormat.Jpeg, 2);

                string bakFile = appPath + "\\"
                        + XMLSettings.readString("cache.root") + "\\"
                        + "screenCaptureO.jpg";
                // File.Move fails if the target already exists, so the previous backup is removed
                // first.
                FileUtil.DeleteFile(bakFile);

                // The two moves swap names: the image the half-size copy came from becomes the
                // backup, and the half-size copy takes its name, which is the file uploaded below.
                File.Move(captureFile, bakFile);
                File.Move(thumbFile2, captureFile);


                //send screenshot
                Hashtable fields = new Hashtable();
                fields.Add("Player_Key", XMLSettings.readString("license"));
                HttpWebResponse res = HTTPFilePoster.send(XMLSettings.readString("screenshot.upload"), fields, "XML_FILE",
                   captureFile);

                // Only a 200 or 202 status leads to the size check; any other status skips it
                // without reading the body.
                if (res.StatusCode == HttpStatusCode.Accepted || res.StatusCode == HttpStatusCode.OK)
                {
                    Stream objResponse = res.GetResponseStream();
                    StreamReader objReader = new StreamReader(objResponse);
                    string xmlLine = objReader.ReadLine();
                    if (xmlLine != null && xmlLine.Length > 0)
                    {
                        // The first response line must be a decimal byte count; a non-numeric line
                        // throws and is logged by the catch below.
                        long serverFileSize = long.Parse(xmlLine);
                        FileInfo fileInfo = new System.IO.FileInfo(captureFile);
                        if (fileInfo.Length == serverFileSize)
                        {
                            isSuccess = true;
                            Logger.info("Screenshot sent successfully.");
                        }
                    }

                    res.Close();
                    objReader.Close();

                }
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }

            return isSuccess;
        }

        /// <summary>
        /// Writes a copy of the source image shrunk by the same integer factor on both sides, using
        /// high-quality bicubic resampling and the source pixel format. Any error, including an
        /// unreadable file, is swallowed silently. Sizes use integer division, so 1001x601 with
        /// scale 2 gives 500x300.
        /// </summary>
        public static void generateThumbNail(string sOrgFileName, string sThumbNailFileName,
            System.Drawing.Imaging.ImageFormat oFormat, int scale)
        { 
            try 
            {
                // The using block releases the source file when it ends, which lets the caller
                // move or delete that file right after.
                using (System.Drawing.Image imgSource = System.Drawing.Image.FromFile(sOrgFileName))
                {
                System.Drawing.Size imgSourceSize = imgSource.Size;
                int nWidth = 0, nHeight = 0;
                int nOrgWidth = 0, nOrgHeight = 0;

                nOrgWidth = imgSource.Size.Width;
                nOrgHeight = imgSource.Size.Height;

                nWidth = nOrgWidth / scale;
                nHeight = nOrgHeight / scale;

                System.Drawing.Image imgTarget;

                imgTarget = new System.Drawing.Bitmap(nWidth, nHeight, imgSource.PixelFormat);
                using (imgTarget)
                using (System.Drawing.Graphics objGraphic = System.Drawing.Graphics.FromImage(imgTarget))
                {

                // Image quality up.
                objGraphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                objGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                objGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                System.Drawing.Rectangle oRectTarget = new System.Drawing.Rectangle(0, 0, nWidth, nHeight);
                objGraphic.DrawImage(imgSource, oRectTarget);

                imgTarget.Save(sThumbNailFileName, oFormat);
                }
                // release the lock on the source file
                imgSource.Dispose();
                }
            }

            catch (Exception) 
            { 
            }
        }


    }
}
