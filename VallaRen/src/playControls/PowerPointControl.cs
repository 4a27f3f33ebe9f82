/*
 * Shows a web page filling the control, at a URL taken from the first element of an argument list.
 * Loading or playing creates one embedded browser, which stays hidden until its first navigation
 * completes. Stopping removes and disposes it, so a later load or play builds a fresh one. While a
 * browser exists, further load or play calls return true without navigating to the new URL.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Policy;
using com.bramero.logging;

namespace com.bramero.playControls
{
    public class PowerPointControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Null whenever no page is shown; set by initBrowser and cleared by removeBrowser.
        /// </summary>
        private WebBrowser webBrowser1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PowerPointControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PowerPointControl";
            this.Size = new System.Drawing.Size(498, 356);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Construct PowerPointControl
        /// </summary>
        public PowerPointControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns false only when creating the browser throws, after logging the error; an
        /// existing browser keeps its current page.
        /// </summary>
        private bool initBrowser(String url)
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
                    webBrowser1.Navigated += new WebBrowserNavigatedEventHandler(webBrowser1_Navigated);
                    // Kept hidden so nothing appears before the first page loads;
                    // webBrowser1_Navigated then shows it.
                    webBrowser1.Visible = false;
                    this.Controls.Add(webBrowser1);
                    // The Navigated handler is attached before this call, so the first completed
                    // navigation reveals the browser.
                    webBrowser1.Navigate(url);
                }
                return true;
            }
            catch(Exception e)
            {
                Logger.severe("[PowerPointControl]initBrowser error: " + e.Message);
                return false;
            }
        }
        private void webBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            webBrowser1.Visible = true;
        }
        private void removeBrowser()
        {
            try
            {
                if (webBrowser1 != null)
                {
                    this.Controls.Remove(webBrowser1);
                    webBrowser1.Dispose();
                    // Reset to null so the next initBrowser call creates a new browser rather than
                    // touching a disposed one.
                    webBrowser1 = null;
                }
                
            }
            catch (Exception e)
            {
                Logger.severe("[PowerPointControl]removeBrowser error: " + e.Message);
            }
        }
        /// <summary>
        /// A null list, an empty list or a null first element gives false, since the exception is
        /// caught.
        /// </summary>
        public bool loadPPT(System.Collections.ArrayList args)
        {
            try
            {
                if (args.Count == 0)
                {
                    return false;
                }
                String url = args[0].ToString();
                return initBrowser(url);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Behaves the same as loadPPT.
        /// </summary>
        public bool playPPT(System.Collections.ArrayList args)
        {
            try
            {
                if (args.Count > 0)
                {
                    String url = args[0].ToString();
                    return initBrowser(url);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Errors during removal are logged, not thrown.
        /// </summary>
        public void stopPPT()
        {
            removeBrowser();
        }
    }
}
