/*
 * Builds the arguments for showing one image slide. The constructor reads the slide's fields: it
 * resolves the file path, maps the scale setting, checks a GIF for multiple frames and, for other
 * formats, reads zoom type, percent and point. It sets badFile on a missing file or any error.
 * play re-checks the file and passes everything as strings in a fixed positional list to the slide
 * show's "image" player, and getDuration reports 0 for a bad or vanished file.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using com.bramero.util;
using com.bramero.logging;
using com.bramero.playControls; 

namespace com.bramero.slides
{
	public class ImageSlide : Slide
	{
		//Fields
        string imagePath;
        string imageScale = "proportional";
        string zoomType = "off";
        float zoomPercent = 0.2f;
        /// <summary>
        /// Left at (0,0) for GIFs, since their branch skips the zoom settings; other formats start
        /// at (-1,-1) and take each configured axis separately.
        /// </summary>
        PointF zoomPoint;
		private bool badFile = false;
		private bool isAnimatedGIF;
			
		// Constructors.   
		public ImageSlide(XmlElement config, int w, int h, Player player, SlideShow ss) : base(config, w, h, player, ss)
		{
			try
			{				
				//------------------------
                imagePath = (string)fields["file"];
				if(imagePath == null || imagePath == "")
				{
					badFile = true;
				}
				else
				{
					// A path with a drive colon at index 1 ("C:\...") or a leading backslash is
					// kept as is; anything else, e.g. "pics\a.jpg", is joined to the resource
					// path.
					if (imagePath!=null && imagePath.IndexOf(":")!=1 && imagePath.IndexOf(@"\")!=0)
					{
						imagePath=Path.Combine(getResourcePath(), (string)fields["file"]);
					}
												
					if (! File.Exists(imagePath))
					{
						badFile = true;
					}
					else
					{						
						//aScale
                        if ((string)fields["scale"] == "exactfit" || (string)fields["scale"] == "true" )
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

                        // Only an all-lower or all-upper extension counts; ".Gif" goes through the
                        // zoom branch instead.
                        if (imagePath.EndsWith(".gif") || imagePath.EndsWith(".GIF"))
                        {
                            try
                            {
                                int i = imagePath.LastIndexOf(".");
                                // For "a.gif" the copy becomes "a_" plus a six-character random
                                // code plus "_copy.gif". Image.FromFile keeps its file locked
                                // until Dispose, so the lock falls on the copy rather than the
                                // original.
                                string tempImage = "_" + AppUtil.getRandomCode(6) + "_copy";
                                tempImage = imagePath.Insert(i, tempImage);
                                // File.Copy without overwrite throws when the target exists, so a
                                // leftover file of that name is deleted first.
                                FileUtil.DeleteFile(tempImage);
                                File.Copy(imagePath, tempImage);

                                Image anImage = Image.FromFile(tempImage);
                                FrameDimension f = new FrameDimension(anImage.FrameDimensionsList[0]);
                                int numFrame = anImage.GetFrameCount(f);
                                // More than one frame in the first dimension marks the GIF
                                // animated; any error here is swallowed, leaving isAnimatedGIF
                                // false while the slide stays playable.
                                if (numFrame > 1)
                                {
                                    isAnimatedGIF = true;
                                }
                                anImage.Dispose();
                                FileUtil.DeleteFile(tempImage);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            isAnimatedGIF = false;

                            //ZOOM
                            zoomType = (string)fields["zoomType"];
                            if (string.IsNullOrEmpty(zoomType))
                            {
                                zoomType = "off";
                            }

                            string temp = (string)fields["zoomPercent"];                        
                            if(temp != null && temp.Length > 0)
                            {
                                // The field is a percentage: "35" becomes 0.35; a value
                                // float.Parse rejects reaches the outer catch and marks the file
                                // bad.
                                zoomPercent = float.Parse(temp)/100;
                            }
                            zoomPoint = new PointF(-1, -1);
                            temp = (string)fields["zoomX"];
                            if(temp != null && temp.Length > 0)
                            {
                                zoomPoint.X = float.Parse(temp);
                            }
                            temp = (string)fields["zoomY"];
                            if(temp != null && temp.Length > 0)
                            {
                                zoomPoint.Y = float.Parse(temp);
                            }
                        }
					}					
				}

			}
			catch(Exception e)
			{
				Logger.severe("[ImageSlide]Create ImageSlide error:" + e.Message);
				badFile = true;
			}
		}//End contructor

        #region Override methods

        /// <summary>
		/// Special init except addSlide to Layer
		/// </summary>
		protected override void init()
		{
		}//End init
        
        protected override bool play()
		{
			try
			{
				if(File.Exists(imagePath))
				{																							
                    // The order is positional: path, scale, animated flag as "True" or "False",
                    // zoom type, zoom fraction, X, Y, then the duration.
                    ArrayList args = new ArrayList();
                    args.Add(imagePath);
                    args.Add(imageScale);
                    args.Add(isAnimatedGIF.ToString());
                    args.Add(zoomType);
                    args.Add(zoomPercent.ToString());
                    args.Add(zoomPoint.X.ToString());
                    args.Add(zoomPoint.Y.ToString());
                    args.Add(duration);
                    return slideShow.playFile("image", args);
				}
			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
			return false;
		}	
			
		protected override void stop()
		{						
			try
			{
                slideShow.stopFile("image");
			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
		}
        #endregion

		public override int getDuration()
		{
			// A zero duration is how a bad or deleted image is reported to the caller.
			if(badFile || ! File.Exists(imagePath))
			{
				return 0;
			}
			return duration;
		}

        protected override string pause()
        {
            return null;
        }        
	}//End class
}
