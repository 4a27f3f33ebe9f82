using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using com.bramero.util.brdg;
using System.ComponentModel;
using com.bramero.logging;

namespace com.bramero.playControls
{
	public class BrowserControl : UserControl
	{
		private System.ComponentModel.IContainer components;
        private Player player;
        private WebBrowser webBrowser1;
        private bool playDefaultImage;
        private string htmlStr;
        private System.Drawing.Bitmap imageBuffer = null;
        private System.Drawing.SizeF imageCurrentSize;
        private System.Drawing.PointF imageCurrentPoint;
        private string defaultImage;

        /// <summary>
        /// stopBrowser runs whether or not disposing is true, so the browser and bitmap are
        /// released before the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            stopBrowser();

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // BrowserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "BrowserControl";
            this.Size = new System.Drawing.Size(555, 372);
            this.ResumeLayout(false);

        }

		public BrowserControl(Player p)
		{
			InitializeComponent();

            player = p;
		}

        /// <summary>
        /// Checks the player's server connection, not the URL; true means show the fallback image.
        /// </summary>
        private bool isBadURL()
        {
            playDefaultImage = false;

            playDefaultImage = !player.SERVER_CONNECTION_OK;
            return playDefaultImage;
        }

        /// <summary>
        /// Builds the browser only once: while one exists, new url, html and scrollbar values are
        /// ignored until stopBrowser removes it.
        /// </summary>
        private void initBrowser(string url, bool scrollbar, string htmlStr)
        {
            try
            {
                if (webBrowser1 == null)
                {
                    webBrowser1 = new WebBrowser();
                    webBrowser1.Dock = DockStyle.Fill;
                    webBrowser1.Name = "webBrowser1";
                    webBrowser1.ScriptErrorsSuppressed = true;
                    webBrowser1.IsWebBrowserContextMenuEnabled = false;
                    webBrowser1.WebBrowserShortcutsEnabled = false;

                    // Inline HTML is written only after about:blank has loaded, because
                    // DocumentText cannot be set on a browser with no document.
                    if (!string.IsNullOrEmpty(htmlStr))
                    {
                        this.htmlStr = htmlStr;
                        webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
                        webBrowser1.Navigate("about:blank");
                    }
                    else
                    {
                        webBrowser1.Navigate(url);
                    }

                    this.Controls.Add(webBrowser1);

                    if (scrollbar)
                    {
                        webBrowser1.ScrollBarsEnabled = true;
                    }
                    else
                    {
                        webBrowser1.ScrollBarsEnabled = false;
                    }

                }
            }
            catch (Exception e)
            {
                Logger.severe("[BrowserControl]initBrowser error: " + e.Message);
            }
        }

        /// <summary>
        /// Setting DocumentText raises DocumentCompleted again; the inequality check stops that
        /// from reassigning the text on every completion.
        /// </summary>
        public void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                if (webBrowser1.DocumentText != htmlStr)
                {
                    webBrowser1.DocumentText = htmlStr;
                }
            }
            catch (Exception ex) 
            {
                Logger.severe("[BrowserControl]DocumentCompleted:" + ex.Message);
            }
        }

        private void removeBrowser()
        {
            try
            {
                if (webBrowser1 != null)
                {
                    // Taken out of Controls before Dispose so the form never holds a disposed
                    // child.
                    this.Controls.Remove(webBrowser1);
                    webBrowser1.Dispose();
                    webBrowser1 = null;

                }
            }
            catch (Exception e)
            {
                Logger.severe("[BrowserControl]removeBrowser error: " + e.Message);
            }
        }


        /// <summary>
        /// The buffer is stretched to the current control size, so a resize after loading distorts
        /// rather than crops the image.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                if (imageBuffer != null)
                {
                    Graphics graphics = this.CreateGraphics();
                    RectangleF rectSrc = new RectangleF(0.0F, 0.0F, imageBuffer.Width, imageBuffer.Height);

                    imageCurrentSize = new SizeF(this.Width, this.Height);
                    imageCurrentPoint = new PointF(0, 0);
                    RectangleF rectDest = new RectangleF(imageCurrentPoint, imageCurrentSize);

                    graphics.DrawImage(imageBuffer, rectDest, rectSrc, GraphicsUnit.Pixel);
                    graphics.Dispose();
                }
                else
                {
                    e.Graphics.FillRectangle(new SolidBrush(this.BackColor), 0, 0, this.Width, this.Height);
                }
            }
            catch
            {
            }
        }

        private void initImageBuffer()
        {
            try
            {
                if (File.Exists(defaultImage))
                {
                    FileInfo fi = new FileInfo(defaultImage);
                    long size = fi.Length;
                    // A file of 20 bytes or less is treated as still being written: wait one
                    // second, check once more, then give up and leave imageBuffer null.
                    if (size <= 20)
                    {
                        System.Threading.Thread.Sleep(1000);
                        fi = new FileInfo(defaultImage);
                        size = fi.Length;
                        if (size <= 20)
                        {
                            return;
                        }
                    }

                    // The bitmap is fixed to the control size at this moment; the source image is
                    // scaled into it without keeping its aspect ratio.
                    imageBuffer = new Bitmap(this.Width, this.Height);
                    Image img = Image.FromFile(defaultImage);
                    if (img != null)
                    {

                        Graphics g = Graphics.FromImage(imageBuffer);

                        this.BackColor = Color.Transparent;
                        g.FillRectangle(new SolidBrush(this.BackColor), 0, 0, this.Width, this.Height);

                        Rectangle src = new Rectangle(0, 0, img.Width, img.Height);
                        Rectangle dest = new Rectangle(0, 0, this.Width, this.Height);

                        g.DrawImage(img, dest, src, GraphicsUnit.Pixel);

                        // Image.FromFile keeps the file open until the image is disposed.
                        img.Dispose();
                    }
                }
            }
            catch (OutOfMemoryException ex)
            {
                Logger.severe("[ImageSlide]ERROR: " + ex.Message);
            }
            catch (FileNotFoundException ex)
            {
                Logger.severe("[ImageSlide]ERROR: " + ex.Message);
            }
            catch (Exception ex)
            {
                Logger.severe("[ImageSlide]ERROR: " + ex.Message);
            }
        }

        private void removeImageBuffer()
        {
            try
            {
                if (imageBuffer != null)
                {
                    imageBuffer.Dispose();
                    imageBuffer = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[BrowserControl]removeImageBuffer error: " + e.Message);
            }
        }

        /// <summary>
        /// args: [0] url, [1] scrollbar flag, [2] skip connection check, [3] image path or "no",
        /// [4] optional inline HTML. Fewer than four entries or an unparsable flag returns false.
        /// </summary>
        public bool loadBrowser(ArrayList args)
        {
            try 
            {
                if (args.Count <= 2)
                {
                    return false;
                }

                string webUrl = args[0].ToString();
                bool scrollbar = bool.Parse(args[1].ToString());
                bool playWithNoCheck = bool.Parse(args[2].ToString());
                string imagePath = args[3].ToString();
                bool playImage = false;
                string str = "";
                if (args.Count > 4)
                {
                    str = args[4].ToString();
                }

                // The fallback image is used only when a path is given, the check is not skipped
                // and the server connection is down.
                if (imagePath != "no" && !playWithNoCheck)
                {
                    playImage = isBadURL();
                }

                if (playImage)
                {
                    // An existing buffer is kept, so a repeat call returns true without reloading
                    // the image.
                    if (imageBuffer == null)
                    {
                        defaultImage = imagePath;
                        initImageBuffer();
                        Invalidate();
                    }
                }
                else
                {
                    initBrowser(webUrl, scrollbar, str);
                }

                return true;
            }
            catch 
            {
                return false;
            }
        }

        public bool playBrowser(ArrayList args)
        {
            return loadBrowser(args);
        }

        /// <summary>
        /// Can be called repeatedly: each step checks for null before releasing.
        /// </summary>
        public void stopBrowser()
        {
            try
            {

                removeBrowser();

                removeImageBuffer();

            }
            catch (Exception e)
            {
                Logger.severe("[BrowserControl]Stop error: " + e.Message);
            }
        }
	}
}
