/*
 * Renders an HTML slide from a ".dyn" template stored under the resource folder's "templates"
 * directory, filling its placeholders with the slide's field values. The constructor copies field
 * values into a cache. getHtmlString then reads the template's leading PHP-style assignment block
 * into that same cache and collects the HTML after it. Finally, it substitutes each "<?php echo
 * $name?>" placeholder from the cache. play rebuilds the HTML on every showing, hands it to the
 * slide show's "browser" player, and loads a blank page so the DocumentCompleted handler can write
 * the HTML into the body. stop disposes the browser, so the next play creates a fresh one.
 */
using System;
using System.Xml;
using System.IO;
using System.Web;
using System.Collections;
using System.Windows.Forms;

namespace com.bramero.slides
{
    public class DynHtmlSlide : Slide
    {
        /// <summary>
        /// Created lazily by initBrowser and disposed and nulled by stop, so at most one instance
        /// exists between a play and its stop.
        /// </summary>
        WebBrowser webBrowser1;

        /// <summary>
        /// The assembled HTML. Each play overwrites it, and both the "browser" player arguments and
        /// the DocumentCompleted handler read it.
        /// </summary>
        string htmlStr;
        string templatePath;
        bool preload = false;
        /// <summary>
        /// Maps placeholder names to replacement text. It starts from the slide's fields and is
        /// then overwritten by the template's assignments, which persist across plays.
        /// </summary>
        Hashtable cache;
        bool badFile;

        public DynHtmlSlide(XmlElement config, int w, int h, Player player, SlideShow ss)
            : base(config, w, h, player, ss)
        {
            // For example, a template value of "news" resolves to <resource
            // path>/templates/template_news.dyn.
            templatePath = Path.Combine(Path.Combine(getResourcePath(), "templates"), "template_" + template + ".dyn");

            // Only the exact string "true" turns preloading on. A missing field or "TRUE" leaves
            // it off.
            if ((string)fields["preload"] == "true")
            {
                preload = true;
            }

            cache = new Hashtable();
            // Walks fieldOrderList rather than the hashtable so entries are added in configured
            // order. Hashtable.Add throws if a name appears twice, and a field listed there but
            // absent from fields would fail on ToString.
            for (int i = 0; i < fieldOrderList.Count; i++)
            {
                string name = (string)fieldOrderList[i];
                // The "preload" flag is a control setting, not template data, so it is not offered
                // as a placeholder.
                if (name != "preload")
                {
                    string val = unescape(fields[name].ToString());
                    cache.Add(name, val);
                }
            }
        }

        protected override void init()
        {
            try
            {
                // The browser is created early only for a preloading slide that will actually be
                // shown. Otherwise play creates it on demand.
                if (getDuration() > 0 && preload)
                {
                    initBrowser();
                }
            }
            catch (Exception e)
            {
                logging.Logger.severe("[DynHtmlSlide]init:" + e.Message);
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
                // No effect if init already preloaded the browser.
                initBrowser();

                getHtmlString();
                // Navigating to a blank page raises DocumentCompleted, which injects htmlStr. The
                // HTML must therefore be built before this call.
                webBrowser1.Navigate("about:blank");

                ArrayList args = new ArrayList();
                args.Add("");
                args.Add(false);
                args.Add(true);
                args.Add("no");
                args.Add(htmlStr);

                return slideShow.playFile("browser", args);
            }
            catch (Exception e)
            {
                logging.Logger.severe("[DynHtmlSlide]play:" + e.Message);
            }
            return false;
        }

        protected override void stop()
        {
            try
            {
                if (webBrowser1 != null)
                {
                    webBrowser1.Dispose();
                    webBrowser1 = null;
                }

                slideShow.stopFile("browser");
            }
            catch (Exception e)
            {
                logging.Logger.severe("[DynHtmlSlide]stop:" + e.Message);
            }
        }

        public override int getDuration()
        {
            if (badFile)
            {
                return 0;
            }

            return duration;
        }

        private void initBrowser()
        {
            try
            {
                if (webBrowser1 == null)
                {
                    webBrowser1 = new WebBrowser();
                    webBrowser1.Dock = DockStyle.Fill;
                    webBrowser1.Name = "webBrowser1";
                    webBrowser1.ScrollBarsEnabled = false;
                    webBrowser1.ScriptErrorsSuppressed = true;
                    webBrowser1.IsWebBrowserContextMenuEnabled = false;
                    webBrowser1.WebBrowserShortcutsEnabled = false;
                    webBrowser1.ScrollBarsEnabled = false;
                    webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
                }
            }
            catch (Exception e)
            {
                logging.Logger.severe("[DynHtmlSlide]initBrowser:" + e.Message);
            }
        }

        public void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // Replaces the whole body with the assembled template HTML. Any failure here is
                // only logged.
                webBrowser1.Document.Body.InnerHtml = htmlStr;
            }
            catch (Exception re)
            {
                logging.Logger.severe("[DynHtmlSlide]DocumentCompleted:" + re.Message);
            }
        }

        protected void getHtmlString()
        {
            try
            {
                if (File.Exists(templatePath))
                {
                    StreamReader myFile = File.OpenText(templatePath);
                    htmlStr = "";
                    string line;
                    bool hasHtml = false;

                    // Before the "?>" line, each line is an assignment. For example, $title =
                    // "Hello"; becomes title = Hello, which splits into "title " and " Hello" and
                    // stores cache["title"] = "Hello". A line whose value contains '=' splits into
                    // more than two parts and is skipped.
                    while ((line = myFile.ReadLine()) != null)
                    {
                        // A "<?php" line is skipped wherever it appears, even after the HTML
                        // section has begun.
                        if (line.Trim() == "<?php")
                        {
                            continue;
                        }
                        else if (line.Trim() == "?>")
                        {
                            hasHtml = true;
                        }
                        else
                        {
                            if (!hasHtml)
                            {
                                line = line.Replace("$", "");
                                line = line.Replace("\"", "");
                                line = line.Replace(";", "");
                                string[] split = line.Split('=');
                                if (split.Length == 2)
                                {
                                    if (cache.ContainsKey(split[0].Trim()))
                                    {
                                        cache[split[0].Trim()] = split[1].Trim();
                                    }
                                    else
                                    {
                                        cache.Add(split[0].Trim(), split[1].Trim());
                                    }
                                }
                            }
                            else
                            {
                                // HTML lines are concatenated without newlines, so content that
                                // depends on line breaks is joined together.
                                htmlStr += line;
                            }
                        }
                    }
                    myFile.Close();
                    myFile = null;

                    // If the template file is missing, none of this runs and htmlStr keeps its
                    // previous value, which is null on the first play.
                    if (!string.IsNullOrEmpty(htmlStr))
                    {
                        foreach (string key in cache.Keys)
                        {
                            // Only the exact form without spaces matches. For key "title", "<?php
                            // echo $title?>" is replaced, but "<?php echo $title ?>" stays as
                            // written.
                            if (htmlStr.Contains("<?php echo $" + key + "?>"))
                            {
                                htmlStr = htmlStr.Replace("<?php echo $" + key + "?>", cache[key].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logging.Logger.severe("[DynHtmlSlide]getHtmlString:" + e.Message);
            }
        }
    }
}
