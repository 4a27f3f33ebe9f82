/*
 * Hosts the child control that renders the current content type and swaps it on demand. A caller
 * may first load browser or PowerPoint content, which builds that child behind the visible ones,
 * and then call play with a type string. play creates or reuses the matching child, docks it to
 * fill, adds it to Controls and returns whether its start succeeded. Each stop helper stops,
 * unhosts, disposes and nulls its child. The is_loading flag links a successful load to the next
 * play, and is_playing records the last play result, which also decides the container's
 * visibility.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using com.bramero.logging;

namespace com.bramero.playControls
{
    public class FormControls : UserControl
    {
        /// <summary>
        /// Handed to every child control this class creates except PowerPointControl, whose
        /// constructor takes no arguments.
        /// </summary>
        public Player player;
        /// <summary>
        /// Result of the last play call; every stop clears it and play resets it before
        /// dispatching.
        /// </summary>
        bool is_playing = false; //Finish playing
        /// <summary>
        /// True only between a successful load and the next play or stop; play reads it to decide
        /// whether to stop the current child first.
        /// </summary>
        bool is_loading = false; // Loading browser

        private FlashControl flashControl; //Templates
        private ImageControl imageControl;
        private PowerPointControl powerPointControl;

        //------------- Added for phase 2 ---------------------
        //Add for browser player
        private BrowserControl browserControl;
        private ExternalExeControl externalExeControl;
      
        private System.ComponentModel.IContainer components;

        public bool IsPlaying
        {
            set { is_playing = value; }
            get { return is_playing; }
        }
        public bool IsLoading
        {
            set { is_loading = value; }
            get { return is_loading; }
        }

        public FormControls(Player player)
        {
            InitializeComponent();

            this.player = player;
        }
        //====================================================
        //Load: preparing to play 
        //Play: start playing 

        public bool load(string type, ArrayList args)
        {
            // Stopping first disposes any existing browser or PowerPoint child, so loadBrowser and
            // loadPPT always build a fresh one; for any other type only the flags are cleared.
            this.stop(type);
            // Only browser and ppt can be prepared ahead; any other type leaves is_loading false
            // and load returns false, so the following play stops before starting.
            switch (type)
            {
                case "browser":
                    is_loading = loadBrowser(args);
                    break;
                case "ppt":
                    is_loading = loadPPT(args); 
                    break;
            }
            return is_loading;            
        }

        public bool play(string type, ArrayList args)
        {
            // After a successful load this stop is skipped, so the prepared browser or PowerPoint
            // child survives and playBrowser or playPPT reuses it instead of creating another.
            if (!is_loading)
            {
                this.stop(type);
            }

            // Both flags are cleared before dispatch, so a failed helper leaves is_playing false
            // and the load state is consumed either way; a second play without a load will stop
            // first.
            is_playing = false; //reset
            is_loading = false;
            switch (type)
            {                    
                case "flash":
                    // Only flash makes the container visible before its child exists; the other
                    // types become visible at the end, and only if their helper succeeded.
                    this.Visible = true;
                    is_playing = playFlash(args);
                    break;
                case "image":
                    is_playing = playImage(args);
                    break;
                case "browser":
                    is_playing = playBrowser(args);
                    break;
                case "ppt":
                    is_playing = playPPT(args); 
                    break;
                case "e3d":
                    is_playing = playE3DVideo(args);
                    break;
                case "external_exe":
                    is_playing = playExternalExe(args);
                    break;
            }           
            
            // Visibility follows the result: a failed helper or an unknown type hides the whole
            // container, while success raises it above its siblings.
            this.Visible = is_playing;
            if (is_playing)
            {
                this.BringToFront();
            }
            return is_playing;
        }//Need call freezeForm before calling

        /// <summary>
        /// Tears down only the child matching type and leaves the others in place; the flags are
        /// cleared even when type matches no case.
        /// </summary>
        public void stop(string type)
        {
            is_loading = false;
            is_playing = false;

            switch (type)
            {
                case "flash":
                    this.stopFlash();
                    break;
                case "image":
                    this.stopImage();
                    break;
                case "browser":
                    this.stopBrowser();
                    break;
                case "ppt":
                    this.stopPPT();
                    break;
                case "e3d":
                    this.stopE3DVideo();
                    break;
                case "external_exe": 
                    this.stopExternalExe();
                    break;
            }
        }

        public void stop()
        {            
            // Each helper catches and logs its own exceptions, so a failure in one does not
            // prevent the later ones from running.
            try
            {
                is_loading = false;
                is_playing = false;
                
                this.stopBrowser();
                this.stopExternalExe();
                this.stopFlash();
                this.stopImage();
                this.stopPPT();
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]stop error:" + e.Message);
            }
        }//Free controls 

        private bool playFlash(ArrayList args)
        {
            try
            {                
                // Unlike the other helpers, flash also forces the parent visible; with no parent,
                // the resulting NullReferenceException is caught below and play reports false.
                this.Visible = true;
                this.BringToFront();
                this.Parent.Visible = true;
                
                //Create new object                
                this.flashControl = new FlashControl(this.player);
                // A new FlashControl is built on every call and the field is overwritten, so this
                // relies on the stop(type) that play runs beforehand to have disposed the previous
                // one.
                flashControl.Dock = DockStyle.Fill;
                this.Controls.Add(this.flashControl);
                flashControl.BringToFront();
                flashControl.Visible = true;

                // The child's startToPlay result becomes is_playing in play.
                return flashControl.startToPlay(args);
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]playFlash:" + e.Message);                
                return false;
            }
        }

        private void stopFlash()
        {
            try
            {
                if (flashControl != null)
                {
                    // stopPlaying runs while the child is still hosted, before removal and
                    // disposal; nulling the field afterwards makes FlashAs3Slide and
                    // FlashCallFunction no-ops.
                    flashControl.stopPlaying();
                    this.Controls.Remove(this.flashControl);
                    this.flashControl.Dispose();
                    this.flashControl = null;
                }                
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]stopFlash:" + e.Message);
            }    
        }

        public void FlashAs3Slide(string variables)
        {
            try
            {
                // Forwards the string to the running Flash template and does nothing when no Flash
                // child exists; errors are logged rather than thrown to the caller.
                if (flashControl != null)
                {
                    flashControl.callTemplate(variables);
                }
            }
            catch(Exception e)
            {
                Logger.severe("[FormControl]FlashAs3Slide:" + e.Message);
            }
        }

        public void FlashCallFunction(string variables)
        {
            try
            {
                if (flashControl != null)
                {
                    flashControl.CallFunction(variables);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]FlashCallFunction:" + e.Message);
            }
        }

        private bool playImage(ArrayList args)
        {
            try
            {

                //Create new object                
                this.imageControl = new ImageControl(this.player);
                // The image child is created without touching visibility; play sets Visible from
                // the value startToPlay returns.
                imageControl.Dock = DockStyle.Fill;
                this.Controls.Add(this.imageControl);
                imageControl.BringToFront();

                return imageControl.startToPlay(args);
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]playImage:" + e.Message);
                return false;
            }
        }

        private void stopImage()
        {
            try
            {
                if (this.imageControl != null)
                {
                   this.Controls.Remove(this.imageControl);
                    this.imageControl.Dispose();
                    this.imageControl = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]stopImage:" + e.Message);
            }
        }


        //-------- BROWSER PLAYER CONTROL -----------------
        private bool loadBrowser(ArrayList args)
        {
            try
            {
                // Reached through load after stop(type), so the null branch normally runs. The
                // child is added without BringToFront, and Controls.Add places it at the back of
                // the z-order, so preparation happens behind whatever is showing.
                if (browserControl == null)
                {
                    //Create new object                
                    browserControl = new BrowserControl(this.player);
                    browserControl.Dock = DockStyle.Fill;
                    //add to list control
                    this.Controls.Add(browserControl);
                }

                return browserControl.loadBrowser(args);
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]loadBrowser:" + e.Message);
                return false;
            }
        }

        private bool playBrowser(ArrayList args)
        {
            try
            {
                if (browserControl == null)
                {
                    //Create new object                
                    browserControl = new BrowserControl(this.player);
                    browserControl.Dock = DockStyle.Fill;
                    //add to list control
                    this.Controls.Add(browserControl);
                }
                // Raising the prepared child here is what makes a page loaded earlier appear.
                browserControl.BringToFront();
                return browserControl.playBrowser(args);
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]playBrowser:" + e.Message);
                return false;
            }
        }

        private void stopBrowser()
        {
            try
            {
                if (browserControl != null)
                {
                    // Same order as stopFlash: stop the page, unhost, dispose, then clear the
                    // field so the next load or play creates a new child.
                    browserControl.stopBrowser();
                    //remove from list
                    this.Controls.Remove(browserControl);
                    browserControl.Dispose();
                    browserControl = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]stopBrowser:" + e.Message);
            }
        }


        //-------- POWERPOINT CONTROL -----------------
        private bool loadPPT(ArrayList args)
        {
            try
            {
                // PowerPoint preparation follows the browser pattern: reuse the child if present,
                // otherwise create it docked and added at the back until playPPT raises it.
                if (powerPointControl == null)
                {
                    //Create new object                
                    powerPointControl = new PowerPointControl();
                    powerPointControl.Dock = DockStyle.Fill;
                    //add to list control
                    this.Controls.Add(powerPointControl);
                }

                return powerPointControl.loadPPT(args);
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]loadPPT:" + e.Message);
                return false;
            }
        }

        private bool playPPT(ArrayList args)
        {
            try
            {
                if (powerPointControl == null)
                {
                    //Create new object                
                    powerPointControl = new PowerPointControl();
                    powerPointControl.Dock = DockStyle.Fill;
                    //add to list control
                    this.Controls.Add(powerPointControl);
                }
                powerPointControl.BringToFront();
                return powerPointControl.playPPT(args);
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]playPowerPoint:" + e.Message);
                return false;
            }
        }

        private void stopPPT()
        {
            try
            {
                if (powerPointControl != null)
                {
                    powerPointControl.stopPPT();
                    //remove from list
                    this.Controls.Remove(powerPointControl);
                    powerPointControl.Dispose();
                    powerPointControl = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]stopPowerPoint:" + e.Message);
            }
        }
        
        //-------- Added E3D_VIDEO CONTROL ----------------
        /* Under implement */
        private bool playE3DVideo(ArrayList args)
        {
            return true;
        }

        private void stopE3DVideo()
        {
        }

        //-------- External exe CONTROL ----------------
        private bool playExternalExe(ArrayList args)
        {
            try
            {
                // A new host is created on each play; the previous one is expected to have been
                // removed by stop(type).
                externalExeControl = new ExternalExeControl(this.player);
                externalExeControl.Dock = DockStyle.Fill;
                this.Controls.Add(externalExeControl);  
                return externalExeControl.startToPlay(args);
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]playExternalExe:" + e.Message);
                return false;
            }
        }

        private void stopExternalExe()
        {            
            try
            {
                if (externalExeControl != null)
                {
                    externalExeControl.stopPlaying();
                    //remove from list
                   this.Controls.Remove(externalExeControl);
                    externalExeControl.Dispose();
                    externalExeControl = null;
                }              
            }
            catch (Exception e)
            {
                Logger.severe("[FormControl]stopExternalExe:" + e.Message);
            }
        }

        //=== Clear resource ==================================
        protected override void Dispose(bool disposing)
        {
            // stop() runs before the disposing check, so all children are stopped on both the
            // explicit and the finalizer paths.
            this.stop();
            if (disposing)
            {                
                // Child disposal and Controls.Clear happen only when the designer container
                // exists.
                if (components != null)
                {
                    for (int i = 0; i < this.Controls.Count; i++)
                    {
                        this.Controls[i].Dispose();
                    }
                    this.Controls.Clear();

                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // FormControls
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "FormControls";
            this.Size = new System.Drawing.Size(316, 277);
            this.ResumeLayout(false);

		}
        #endregion
    }//End class
}
