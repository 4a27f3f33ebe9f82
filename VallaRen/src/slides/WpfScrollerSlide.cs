/*
 * Slide that shows the slide show's scroller player. play starts it with a single empty argument
 * and returns the slide show's own success result, stop closes it, and neither init nor pause does
 * any work.
 */
using System;
using System.Xml;
using System.Collections;

using com.bramero.util;

using com.bramero.logging;

namespace com.bramero.slides
{
    public class WpfScrollerSlide : Slide
    {
        public WpfScrollerSlide(XmlElement config, int w, int h,
             Player player, SlideShow ss)
            : base(config, w, h, player, ss)
        {
        }

        protected override void init()
        {
        }
        protected override bool play()
        {
            try
            {
                ArrayList args = new ArrayList();
                args.Add("");

                // Any exception from the slide show is logged and reported as false, the same as a
                // refused start.
                return this.slideShow.playFile("scroller", args);
            }
            catch (Exception e)
            {
                Logger.throwing(e);
                return false;
            }
        }
        protected override void stop()
        {
            try
            {
                slideShow.stopFile("scroller");
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }
        }

        protected override string pause()
        {
            return null;
        }
    }
}
