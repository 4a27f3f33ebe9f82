/*
 * Slide that shows an HTML string from its configuration in the slide show's browser player. A
 * missing or empty html field marks the slide bad, which makes its duration 0. Otherwise the
 * configured duration is used, and stop closes the browser player.
 */
using System;
using System.Collections;
using System.Xml;

using com.bramero.playControls;
using com.bramero.util;
using com.bramero.logging;

namespace com.bramero.slides
{
    public class HtmlSlide : Slide
    {
        private string htmlStr;
        private bool badFile = false;
        
        public HtmlSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
            : base(config, w, h, player, ss)
        {
            htmlStr = (string)fields["html"];

            if (string.IsNullOrEmpty(htmlStr))
            {
                badFile = true;
                return;
            }
        }

        protected override void init() 
        {
            try
            {
                getDuration();
            }
            catch (Exception e)
            {
                Logger.severe("[HtmlSlide]init:" + e.Message);
            }
        }

        protected override string pause()
        {
            return null;
        }

        protected override bool play()
        {
            try
            {
                ArrayList args = new ArrayList();
                // The browser player reads these arguments by position, with the HTML text last,
                // so their order must match what it expects.
                args.Add("");
                args.Add(false);
                args.Add(true);
                args.Add("no");
                args.Add(htmlStr);
                slideShow.playFile("browser", args);
                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[HtmlSlide]play:" + e.Message);
                return false;
            }
        }

        protected override void stop()
        {
            try
            {
                slideShow.stopFile("browser");
            }
            catch (Exception e)
            {
                Logger.severe("[HtmlSlide]stop:" + e.Message);
            }
        }

        /// <summary>
        /// A slide with no HTML reports 0; otherwise it reports the duration held by the base
        /// class.
        /// </summary>
        public override int getDuration()
        {
            if (badFile)
                return 0;

            return duration;
        }
    }
}
