/*
 * Shows one image chosen at random from a folder, optionally searched recursively, and passes
 * scaling and zoom settings to the slide show's "image" player. The constructor reads the file
 * list and the display settings once. init picks a new random file before each showing, and play
 * sends it only if it still exists on disk. An empty or missing folder makes getDuration return 0.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace com.bramero.slides
{
    public class ImageRandomSlide : Slide
    {
        string imagePath;
        string imageScale = "true";
        string zoomType = "off";
        bool badFile;
        bool isAnimatedGIF;

        ArrayList fileList;

        Random random = new Random();
        /// <summary>
        /// A fraction, not a percent. The default of 0.2 is used when no zoomPercent field is
        /// given.
        /// </summary>
        float zoomPercent = 0.2f;
        /// <summary>
        /// A value of -1 on either axis means that coordinate was not configured.
        /// </summary>
        PointF zoomPoint;

        public ImageRandomSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
            : base(config, w, h, player, ss)
        {
            string folderPath = (string)fields["file"];
            string recursive = (string)fields["recursive"];

            // Only the exact string "true" enables recursion. A missing field counts as false.
            bool isRecursive = true;
            if ((string)fields["recursive"] != "true")
            {
                isRecursive = false;
            }

            fileList = com.bramero.util.FileUtil.getImageFileList(folderPath, isRecursive);

            // "true"/"exactfit" map to exactfit and "false"/"no_scale" map to no_scale. Anything
            // else, including a missing field, gives proportional.
            if ((string)fields["scale"] == "exactfit" || (string)fields["scale"] == "true")
            {
                imageScale = "exactfit";
            }
            else if ((string)fields["scale"] == "no_scale" || (string)fields["scale"] == "false")
            {
                imageScale = "no_scale";
            }
            else
            {
                imageScale = "proportional";
            }

            zoomType = (string)fields["zoomType"];
            string valueStr = (string)fields["zoomPercent"];
            if (valueStr != null && valueStr.Length > 0)
            {
                // For example, "35" becomes 0.35. A non-numeric value makes float.Parse throw out
                // of the constructor, since nothing here catches it.
                zoomPercent = float.Parse(valueStr) / 100;
            }

            zoomPoint = new PointF(-1, -1);
            valueStr = (string)fields["zoomX"];
            if (valueStr != null && valueStr.Length > 0)
            {
                zoomPoint.X = float.Parse(valueStr);
            }

            valueStr = (string)fields["zoomY"];
            if (valueStr != null && valueStr.Length > 0)
            {
                zoomPoint.Y = float.Parse(valueStr);
            }
        }

        protected bool getRandomImage()
        {
            if(fileList != null && fileList.Count > 0)
            {
                if (random == null)
                {
                    random = new Random();
                }

                // Next(Count) returns 0 to Count-1, so with 5 files the index is 0–4. The same
                // file can repeat on consecutive showings.
                int idx = random.Next(fileList.Count);
                imagePath = (string)fileList[idx];
                return true;
            }
            // Clearing the path makes the File.Exists check in play fail, so a slide with no
            // images never reaches the player.
            imagePath = "";
            return false;
        }

        public override int getDuration()
        {
            if (badFile)
            {
                return 0;
            }

            return this.duration;
        }

        protected override void init()
        {
            // A fresh pick on every init is what varies the image between showings. An empty list
            // marks the slide bad until a later init succeeds.
            badFile = !getRandomImage();
        }

        protected override bool play()
        {
            try
            {
                if (File.Exists(imagePath))
                {
                    ArrayList args = new ArrayList();
                    args.Add(imagePath);
                    args.Add(imageScale);
                    args.Add(isAnimatedGIF.ToString());
                    args.Add(zoomType);
                    args.Add(zoomPercent.ToString());
                    args.Add(zoomPoint.X.ToString());
                    args.Add(zoomPoint.Y.ToString());
                    // Unlike the other arguments, the duration is passed as an int rather than a
                    // string.
                    args.Add(this.duration);

                    return slideShow.playFile("image", args);
                }
            }
            catch (Exception e)
            {
                logging.Logger.throwing(e);
            }
            return false;
        }

        protected override void stop()
        {
            try
            {
                slideShow.stopFile("image");
            }
            catch (Exception e)
            {
                logging.Logger.throwing(e);
            }
        }

        protected override string pause()
        {
            return null;
        }
    }
}
