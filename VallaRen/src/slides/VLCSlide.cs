/*
 * Plays a video file or stream through the slide show's "vlc" player. The constructor does all
 * validation: it resolves local paths, checks that the file exists, reads loop, sound, volume,
 * balance and scale settings, and records failures in badFile and BadSlide. play packs these
 * settings into a string argument list. getDuration returns 0 for a bad slide. An exception in the
 * constructor, play or stop marks the slide bad, so later calls treat it as unplayable.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;

namespace com.bramero.slides
{
    public class VLCSlide : Slide
    {
        string url;
        /// <summary>
        /// Stays "false" unless the scale field is exactly "true" or "exactfit".
        /// </summary>
        string scale = "false";
        bool is_streaming;
        bool loop;
        bool sound;
        int volume;
        int balance;
        bool badFile;

        public VLCSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
            : base(config, w, h, player, ss)
        {
            try
            {
                url = (string)fields["file"];
                if ( url == null || url == "")
                {
                    logging.Logger.fine("VLCSlide: file is null");
                    badFile = true;
                }
                else
                {
                    string str_streaming = (string)fields["streaming"];
                    if (string.IsNullOrEmpty(str_streaming) || str_streaming.ToLower() == "false")
                    {
                        is_streaming = false;
                        // A path is treated as relative unless it has a drive colon at index 1 or
                        // starts with a backslash. "clip.mp4" becomes <resource path>\clip.mp4,
                        // while "C:\v\a.mp4" and "\\server\a.mp4" are kept as they are.
                        if (url.IndexOf(":") != 1 && url.IndexOf("\\") != 0)
                        {
                            url = Path.Combine(getResourcePath(), url);
                        }

                        if (!File.Exists(url))
                        {
                            badFile = true;
                        }
                    }
                    else
                    {
                        is_streaming = true;

                        // For streams the URL is re-read from the raw text of the "file" field
                        // element, not from the fields table. If several such elements exist, the
                        // last one wins.
                        XmlNodeList cfg = config.GetElementsByTagName("field");
                        for (int i = 0; i < cfg.Count; i++)
                        {
                            XmlElement el = (XmlElement)cfg.Item(i);
                            string str = el.GetAttribute("name");
                            if (str == "file")
                            {
                                url = el.InnerText;
                            }
                        }

                        // A stream has no local files to track, so any file info list built by the
                        // base class is discarded.
                        if (fileInfoList != null)
                        {
                            fileInfoList.Clear();
                            fileInfoList = null;
                        }
                    }


                    if ((string)fields["loop"] == "true")
                    {
                        loop = true;
                    }

                    if ((string)fields["sound"] == "true")
                    {
                        sound = true;

                        string valueStr = (string)fields["volume"];
                        if (valueStr != null && valueStr.Length > 0)
                        {
                            // A non-numeric volume or balance throws into the outer catch, which
                            // marks the whole slide bad.
                            volume = int.Parse(valueStr);
                        }

                        valueStr = (string)fields["balance"];
                        if (valueStr != null && valueStr.Length > 0)
                        {
                            balance = int.Parse(valueStr);
                        }
                    }
                    else
                    {
                        // With sound off, volume is forced to 0 and balance keeps its default of
                        // 0.
                        volume = 0;
                    }

                    // A missing scale field passes this test but matches neither branch below, so
                    // scale stays "false".
                    if ((string)fields["scale"] != "false")
                    {
                        if ((string)fields["scale"] == "true")
                        {
                            scale = "true";
                        }
                        else if ((string)fields["scale"] == "exactfit")
                        {
                            scale = "exactfit";
                        }
                    }
                 }
            }
            catch (Exception e)
            {
                logging.Logger.fine("[VLCSlide]: create slide error: " + e.Message);
                badFile = true;
            }
            // Written after the try/catch, so both validation failures and constructor exceptions
            // reach BadSlide.
            this.BadSlide = badFile;
        }

        public override int getDuration()
        {
            if (badFile)
            {
                logging.Logger.fine("[VLCSlide] - bad file getDuration()=0");
                return 0;
            }

            logging.Logger.finest("[VLCSlide] - getDuration()=" + duration);
            return duration;
        }

        protected override void init()
        {
            if (badFile)
            {
                logging.Logger.warning("[VLCSlide]: can't play - " + url);
            }
        }

        protected override bool play()
        {
            try
            {
                // A bad slide never calls the player and returns false through the final
                // expression.
                if (!badFile)
                {
                    try
                    {
                        // The argument order (url, scale, loop, sound, volume, balance) is
                        // positional. The bools and ints are sent as their ToString text, for
                        // example "True" and "50".
                        ArrayList args = new ArrayList();
                        args.Add(url);
                        args.Add(scale);
                        args.Add(loop.ToString());
                        args.Add(sound.ToString());
                        args.Add(volume.ToString());
                        args.Add(balance.ToString());

                        return slideShow.playFile("vlc", args);
                    }
                    catch (Exception e)
                    {
                        logging.Logger.fine("[VLCSlide] play error: " + url + ", " + e.Message);
                        // Setting badFile here also makes getDuration return 0 for later showings
                        // of this slide.
                        badFile = true;
                    }
                }
            }
            catch (Exception e)
            {
                badFile = true;
                logging.Logger.severe("[VLCSlide] play error: " + url + "..." + e.Message);
            }
            return !badFile;
        }

        protected override void stop()
        {
            try
            {
                slideShow.stopFile("vlc");
            }
            catch (Exception e)
            {
                // A failed stop also marks the slide bad, so it reports a duration of 0
                // afterwards.
                badFile = true;
                logging.Logger.severe("[VLCSlide] ERROR-stop: " + url + "..." + e.Message);
            }
        }

        protected override string pause()
        {
            try
            {
                return null;
            }
            catch
            {
                return null; 
            }
        }
    }
}
