/*
 * Runs the main signage window. It chooses a full-screen or preview mode, builds a LayoutManager
 * from the cached site layout, and takes commands from other processes through WM_COPYDATA. Each
 * copied string is stored in ReceiveMess and handled on the next timerWinProc tick, where
 * timerWinProc_Tick splits it on '|' and dispatches to the start, trigger, overlay, query and
 * top-most helpers, many of which answer with sendFormMessage. Layout work is marshalled onto the
 * UI thread through three single-threaded delegates, so initStatus must create them before
 * startPlayer, stopPlayer or updateSlideShow run. In full-screen mode a splash movie plays first
 * and a one-second timer defers initStatus; singleThreadedStart then swaps the splash for the
 * layout and shows a license notice when no activate key checks out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Drawing;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using com.bramero.util;
using com.bramero.logging;
using com.bramero.util.RS232;
using com.bramero.objects;

namespace com.bramero {
/*
 * The main Form of the Player Application.
 * 
 * */
	public partial class Player : Form
	{
        /// <summary>
        /// Windows message number for WM_COPYDATA; DefWndProc intercepts it to receive command
        /// strings from other processes.
        /// </summary>
        private const int WM_COPYDATA = 74;
        private AxShockwaveFlashObjects.AxShockwaveFlash flashLoader;
        /// <summary>
        /// Holds the last payload copied in by DefWndProc until timerWinProc_Tick parses it; it is
        /// not cleared after handling.
        /// </summary>
        private string ReceiveMess = "";

        /// <summary>
        /// Static, so it is shared by the whole process; singleThreadedStart refreshes it from the
        /// video_preload setting on each start.
        /// </summary>
        public static bool VideoPreload = false;
        public Manager RS232_MANAGER
        {
            get { return rs232manager; }
            set { rs232manager = value; }
        }
        private Manager rs232manager = new Manager(""); 
        /// <summary>
        /// Backing store for setPlayerState and getPlayerState: setting a key overwrites its value,
        /// and a key that was never set reads back as null.
        /// </summary>
        protected Hashtable playerStates = new Hashtable();

        public bool SERVER_CONNECTION_OK
        {
            get { return serverConnectionOK; }
            set { serverConnectionOK = value; }
        }
        private bool serverConnectionOK = true;
		private string appPath;
		private string hardwareId = "";
        public string HARDWARE_ID
        {
            get { return hardwareId; }
            set { hardwareId = value; }
        }
        private string license = "";
        public string LICENSE
        {
            get { return license; }
            set { license = value; }
        }
        public bool READY_TO_PLAY
        {
            get { return readyToPlay; }
            set { readyToPlay = value; }
        }

        public bool SELF_SYNC_DONE
        {
            get { return selfSyncDone; }
            set { selfSyncDone = value; }
        }
		private bool readyToPlay=false;
        private bool selfSyncDone = false;
        public bool EXTERNALSCROLLER
        {
            get { return externalscroller; }
            set { externalscroller = value; }
        }
        private bool externalscroller = false;
        //
        // Check Connection Class
        //
        private bool TimerBusy;
		/// <summary>
		/// Created in initStatus; Dispose disposes it and sets the field back to null.
		/// </summary>
		private CheckConnection checkConnection;

		//BroadcastReceiver
		private BroadcastReceiver broadcastReceiver;
        /// <summary>
        /// Read from the local_player_remote_control setting in initStatus.
        /// </summary>
        bool localPlayerRemoteControl = false;
        bool multipleScreenFlag;

		public LayoutManager layoutManager;
        
        /// <summary>
        /// Created at most once: singleThreadedStart only builds it while this is null, so later
        /// restarts keep the first instance.
        /// </summary>
        private System.Windows.Forms.Control videoHog; // video hog control for screen capture

		//Player status
        private bool playerStopped = false;

        bool invalidLicense;
        DelegateSingleThreadedStart delegateSingleThreadedStart;
		DelegateSingleThreadedStop delegateSingleThreadedStop;
        DelegateSingleThreadedUpdate delegateSingleThreadedUpdate;

        bool displayOn = true;
        public bool DISPLAY_ON
        {
            get { return displayOn; }
            set { displayOn = value; }
        }
        /// <summary>
        /// Read from mouse_click_event_layer on each start; MouseMoved only opens the event layer
        /// when this is true.
        /// </summary>
        public bool mouseClickEventLayerMode = false;
        /// <summary>
        /// Milliseconds. The 120-second value holds until singleThreadedStart or
        /// StartEventTimeOutTimer reads event_layer_timeout_interval, which is given in seconds and
        /// multiplied by 1000.
        /// </summary>
        int eventLayerTimeoutInterval = 120 * 1000;
        public string menuLayerName = "";
        public string eventLayerName = "";
        public string alertFullScreenLayerName = "";
        public string alertFooterLayerName = "";
        public string alertRemoteLayerName = "";
        public string alertRemoteFooterLayerName = "";
        public string slaveLayerName = "";
        public string hiddenLayerName = "";
        /// <summary>
        /// Set by stopEventLayer and cleared one second later by timerStopEvent_Tick.
        /// </summary>
        bool exitByButton = false;

        public static String AIMLayerName = "";

        // check if this Player is running as standalone player
        // Player only or Player + Scroller
        public bool standAlone = false;
        String activateStr = "";

		/// <summary>
		/// Whether sBramero.exe sits next to this executable decides the mode. Present means a
		/// borderless maximized signage window; absent means a windowed preview dialog.
		/// </summary>
		public Player(String[] args)
		{                                        
			// InitializeComponent must run first, because the rest of the constructor and later
			// handlers use the timers and labelActivation that it creates.
			InitializeComponent();
            try
            {
                // Loaded before anything else so the license texts that singleThreadedStart shows
                // later are already localized.
                SetLanguage();
                string tmpPath = AppUtil.GetAppPath() + "sBramero.exe";
                if (File.Exists(tmpPath))
                {
                    standAlone = true;
                }
                else
                {
                    standAlone = false;
                }
                if (standAlone)
                {
                    this.FormBorderStyle = FormBorderStyle.None;
                    this.WindowState = FormWindowState.Maximized;
                    this.Text = "Bramero Player";
                }
                else
                {
                    this.FormBorderStyle = FormBorderStyle.FixedDialog;
                    this.WindowState = FormWindowState.Normal;
                    this.Text = "Playback Preview";
                }
            }
            catch (System.Exception e)
            {
                // A failure here is logged and the form closes before it is ever shown.
                Logger.severe("[Player]Start player error: " + e.Message);
                this.Close();
            }
		}

        /// <summary>
        /// Static, so every Player instance sees the list loaded most recently by SetLanguage.
        /// </summary>
        static public ArrayList languagePages;
        string languageFileName = "VallaRenLE_screens.xml";
        string pageName = "PlayerPage";

        /// <summary>
        /// Defaults for the user-facing texts; SetLanguage replaces any of message3, 4, 5, 7, 8 and
        /// 11 that the language file supplies.
        /// </summary>
        String message3 = "Start application error.";
        String message4 = "Bramero software is not authorized on this system.";
        String message5 = "Cannot start to activate.";
        String message7 = "Activate application is running. Activate first.";
        String message8 = "Your Bramero software has not been activated, please activate.";
        String message11 = "Your hardware has changed, please contact Bramero to reset your Player Key: ";

        /// <summary>
        /// Not among the names SetLanguage matches, so this text is never replaced from the
        /// language file.
        /// </summary>
        string error0 = "Your trial has expired";

        /// <summary>
        /// Finds the first page named PlayerPage in the language list and copies each matching
        /// control text into the field of the same name. Entries with an empty name or empty text
        /// are skipped, unknown names are ignored, and any exception leaves the remaining defaults
        /// in place.
        /// </summary>
        private void SetLanguage()
        {
            try
            {
                languagePages = LanguageUtil.GetControlTextList(languageFileName, 0);
                PageInfor pageInfor = null;
                if (languagePages != null && languagePages.Count > 0)
                {
                    foreach (PageInfor page in languagePages)
                    {
                        if (page != null && page.PageName == pageName)
                        {
                            pageInfor = page;
                            break;
                        }
                    }
                }
                if (pageInfor != null && pageInfor.ControlList != null && pageInfor.ControlList.Count > 0)
                {
                    ArrayList controlList = pageInfor.ControlList;
                    if (controlList != null && controlList.Count > 0)
                    {
                        foreach (ControlTextInfor controlInfor in controlList)
                        {
                            if (controlInfor != null && !String.IsNullOrEmpty(controlInfor.ControlName) && !String.IsNullOrEmpty(controlInfor.ControlText))
                            {
                                if (controlInfor.ControlName == "message3")
                                {
                                    message3 = controlInfor.ControlText;
                                }
                                else if (controlInfor.ControlName == "message4")
                                {
                                    message4 = controlInfor.ControlText;
                                }
                                else if (controlInfor.ControlName == "message5")
                                {
                                    message5 = controlInfor.ControlText;
                                }
                                else if (controlInfor.ControlName == "message7")
                                {
                                    message7 = controlInfor.ControlText;
                                }
                                else if (controlInfor.ControlName == "message8")
                                {
                                    message8 = controlInfor.ControlText;
                                }
                                else if (controlInfor.ControlName == "message11")
                                {
                                    message11 = controlInfor.ControlText;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        #region Form event handling

        /// <summary>
        /// Show and DoEvents paint the window before the slow start-up runs. In full-screen mode
        /// the splash movie appears first and timerSplash runs initStatus a second later; the
        /// preview window starts at once.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.Show();
            Application.DoEvents();
            if (standAlone)
            {
                displaySplashScreen();
                timerSplash.Enabled = true;
                return;
            }
            initStatus();	
        }

        /// <summary>
        /// Start-up sequence, run once per launch from either OnLoad or timerSplash_Tick. If any
        /// step throws, it logs, skips the remaining steps including StartApp, and returns false.
        /// </summary>
        private Boolean initStatus()
        {
            try
            {
                appPath = AppUtil.GetAppPath();
                Logger.info("===>PLAYER STARTING: " + appPath);
                // Stops any running BrameroScroller process before the player starts.
                KillAllScroller();

                // The delegates must exist before StartApp runs, because startPlayer, stopPlayer
                // and updateSlideShow hand them to BeginInvoke when called from another thread.
                delegateSingleThreadedStart = new DelegateSingleThreadedStart(singleThreadedStart);
                delegateSingleThreadedStop = new DelegateSingleThreadedStop(singleThreadedStop);
                delegateSingleThreadedUpdate = new DelegateSingleThreadedUpdate(singleThreadedUpdate);

                localPlayerRemoteControl = XMLSettings.readBool("local_player_remote_control");

                checkConnection = new CheckConnection(this);

                // The broadcast receiver is only created when sync_players is true; otherwise the
                // field stays null.
                Boolean syncFlag = XMLSettings.readBool("sync_players");
                if (syncFlag == true)
                {
                    broadcastReceiver = new BroadcastReceiver(this);
                }

                StartApp();
                return true;
            }
            catch (Exception e)
            {
                Logger.info("[PLAYER]Exception: " + e.Message);
                return false;
            }
        }
        private void StartApp()
        {
            try
            {
                appPath = AppUtil.GetAppPath();
                // Pins the window to the top-left corner of the screen before the layout is built.
                this.Location = new Point(0, 0);
                // The companion sBramero is launched only after the player has started and only
                // when it is not already running. Without that check, each restart would spawn
                // another copy.
                startPlayer();
                if (standAlone && !AppUtil.isAppRunning("sBramero"))
                {
                    string tmpPath = AppUtil.GetAppPath() + "sBramero.exe";
                    AppUtil.startApp(tmpPath);
                }
            }
            catch { }
        }
        /// <summary>
        /// Decides how a mouse or click event affects the event layer. Nothing happens until the
        /// layout has finished initializing and an event layer exists. With no menu layer showing,
        /// click mode must be on and no full-screen alert playing; the event layer is then opened
        /// if it is not already interactive, and the timeout restarts either way. With a menu layer
        /// showing, click mode restarts the timeout and any other mode stops it.
        /// </summary>
        public void MouseMoved()
        {
            if (layoutManager != null && layoutManager.initCompleted)
            {
                if (layoutManager.eventLayerShow == null)
                    return;
                if (layoutManager.menuLayerShow == null)
                {
                    if (mouseClickEventLayerMode == false || layoutManager.AlertFullscreenLayerIsPlaying())
                        return;
                    if (!layoutManager.eventLayerShow.isPlayingInteractive)
                    {
                        startEventLayer();
                        StartEventTimeOutTimer();
                    }
                    else
                    {
                        StartEventTimeOutTimer();
                    }
                }
                else
                {
                    if (mouseClickEventLayerMode == true)
                    {
                        StartEventTimeOutTimer();
                        return;
                    }
                    StopEventTimeOutTimer();
                }
            }
        }
        /// <summary>
        /// Opens the event layer only when one exists and no menu layer is showing, so it never
        /// covers an open menu.
        /// </summary>
        public void startEventLayer()
        {
            try
            {
                if (layoutManager != null && layoutManager.eventLayerShow != null && layoutManager.menuLayerShow == null)
                {
                    layoutManager.ShowEventLayer();
                }
            }
            catch (Exception e)
            {
                Logger.severe("[Player]startEventLayer error: " + e.Message);
            }
        }
        /// <summary>
        /// The timeout is stopped first so timerEvent cannot fire again for a layer that is already
        /// closing. The flag passed in stays set for about one second, until timerStopEvent_Tick
        /// clears it.
        /// </summary>
        public void stopEventLayer(bool _exitByButton)
        {
            try
            {
                exitByButton = _exitByButton;
                StopEventTimeOutTimer();

                if (layoutManager != null && layoutManager.eventLayerShow != null)
                {
                    layoutManager.StopEventLayer();
                }
                timerStopEvent.Enabled = true;
            }
            catch (Exception e)
            {
                Logger.severe("[Player]stopEventLayer error: " + e.Message);
            }
        }
        /// <summary>
        /// One-shot: it disables itself on the first tick, so exitByButton resets about 1000 ms
        /// after stopEventLayer enabled this timer.
        /// </summary>
        private void timerStopEvent_Tick(object sender, EventArgs e)
        {
            timerStopEvent.Enabled = false;
            exitByButton = false;
        }
        /// <summary>
        /// Fires when the event layer has been idle for the configured timeout and closes it as a
        /// non-button exit; stopEventLayer disables timerEvent, so this fires once per countdown.
        /// </summary>
        private void timerEvent_Tick(object sender, EventArgs e)
        {
            stopEventLayer(false);
        }
        /// <summary>
        /// Restarts the idle countdown from zero by disabling and then re-enabling timerEvent,
        /// recreating the timer if it is missing. The interval is read fresh each time from
        /// event_layer_timeout_interval in seconds and kept at 5000 ms or more: a setting of 3
        /// gives 3000, which is raised to 5000, and a setting of 60 gives 60000 ms.
        /// </summary>
        public void StartEventTimeOutTimer()
        {
            try
            {
                if (timerEvent == null)
                {
                    timerEvent = new System.Windows.Forms.Timer(this.components);
                    timerEvent.Interval = 20000;
                    timerEvent.Tick += new System.EventHandler(timerEvent_Tick);
                }
                timerEvent.Enabled = false;
                timerEvent.Stop();
                eventLayerTimeoutInterval = XMLSettings.readInt("event_layer_timeout_interval") * 1000;
                // An unset or zero setting also lands here and gets the 5-second floor.
                if (eventLayerTimeoutInterval <= 5000)
                {
                    eventLayerTimeoutInterval = 5000;
                }

                timerEvent.Interval = eventLayerTimeoutInterval;
                timerEvent.Enabled = true;
            }
            catch (Exception e)
            {
                Logger.severe("[Player]StartEventTimeOutTimer error: " + e.Message);
            }
        }
        public void StopEventTimeOutTimer()
        {
            try
            {
                if (timerEvent != null)
                {
                    timerEvent.Enabled = false;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[Player]StopEventTimeOutTimer error: " + e.Message);
            }
        }
        /// <summary>
        /// Entry point for rebuilding the layout from any thread. Off the UI thread the work is
        /// queued with BeginInvoke and this returns at once; on the UI thread singleThreadedStart
        /// runs directly. The restart, layout_update and control-panel restart commands all come
        /// here.
        /// </summary>
        public void startPlayer()
        {            
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(delegateSingleThreadedStart);
                }
                else
                {
                    singleThreadedStart();
                }
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }
        }

        /// <summary>
        /// Rebuilds the whole layout on the UI thread: it checks for the layout file, disposes the
        /// old layout, applies settings and background colour, builds and starts a new
        /// LayoutManager, then replaces the splash and applies the license notice and top-most
        /// state.
        /// </summary>
        private void singleThreadedStart()
        {
            //add try catch to avoid crashing Player when XML is generated halfway
            try
            {
                // The path is the app folder plus cache.root, followed by application, location
                // and site_layout.xml. When the file is absent the method returns before
                // singleThreadedStop, so a layout already on screen keeps playing.
                string _path = Path.Combine(AppUtil.GetAppPath() + XMLSettings.readString("cache.root"), XMLSettings.readString("application"), XMLSettings.readString("location"), "site_layout.xml");
                if (!File.Exists(_path))
                {
                    Logger.info("[PLAYER]layout file is not ready yet");
                    return;
                }

                mouseClickEventLayerMode = XMLSettings.readBool("mouse_click_event_layer");
                if (mouseClickEventLayerMode)
                {
                    eventLayerTimeoutInterval = XMLSettings.readInt("event_layer_timeout_interval") * 1000;
                }


                externalscroller = XMLSettings.readBool("external_scroller");
                Logger.info("[PLAYER]externalscroller is " + externalscroller.ToString());

                // Only logged here; the result changes nothing else in this method.
                if (AppUtil.getOSInfo() < 6)
                {
                    Logger.info("[PLAYER]System OS is XP. Video mode is directx.");
                }
                else
                {
                    Logger.info("[PLAYER]System OS is Win7 or later. Video mode is WPF.");
                }
                Logger.info("[PLAYER]***Starting player, invoke player start thread ...");
                // The old layout manager is disposed before the new one is built, so two layouts
                // never run together.
                singleThreadedStop();
                Logger.fine("[PLAYER]Starting Player Thread ...");
                Logger.info("[PLAYER]===>layoutShows starting ...");
                VideoPreload = XMLSettings.readBool("video_preload");

                // Accepts black, white or red in any letter case and with surrounding spaces, and
                // an empty value also means black. Any other value gets a leading '#' if it lacks
                // one and goes through ColorTranslator.FromHtml, so "00FF00" becomes "#00FF00"; a
                // value that fails to parse leaves the current BackColor unchanged.
                String sbgcolor = XMLSettings.readString("player_bgcolor");
                if (String.IsNullOrEmpty(sbgcolor) || sbgcolor.Trim().ToLower() == "black")
                {
                    this.BackColor = Color.Black;
                }
                else if (sbgcolor.Trim().ToLower() == "white")
                {
                    this.BackColor = Color.White;
                }
                else if (sbgcolor.Trim().ToLower() == "red")
                {
                    this.BackColor = Color.Red;
                }
                else
                {
                    try
                    {
                        if (!sbgcolor.StartsWith("#"))
                        {
                            sbgcolor = "#" + sbgcolor;
                        }
                        this.BackColor = ColorTranslator.FromHtml(sbgcolor);
                    }
                    catch{}
                }

                // Built hidden so the splash movie stays visible while layoutShows loads content;
                // it is made visible only after hideSplashScreen.
                layoutManager = new LayoutManager(this);
                layoutManager.Visible = false;

                this.Controls.Add(layoutManager);

                // Keeps the splash in front of the layout control that was just added.
                if (flashLoader != null)
                {
                    flashLoader.BringToFront();
                }

                layoutManager.Width = this.Width;
                layoutManager.Height = this.Height;

                layoutManager.layoutShows();

                // Only when video.hog is true and video_mode is directx: hog.dat from the app
                // folder plays in a 1x1 control at (1,1) for screen capture.
                if (videoHog == null)
                {           
                    if(XMLSettings.readBool("video.hog"))
                    {
                        string video_mode = XMLSettings.readString("video_mode");
                        if (!String.IsNullOrEmpty(video_mode) && video_mode.ToLower().Equals("directx"))
                        {
                            Logger.info("[PLAYER]Set up video.hog for screen capture");

                            string appPath = AppUtil.GetAppPath();
                            videoHog = new System.Windows.Forms.Control();
                            Microsoft.DirectX.AudioVideoPlayback.Video monitorVideoHog = Microsoft.DirectX.AudioVideoPlayback.Video.FromFile(appPath + "\\hog.dat", false);
                            monitorVideoHog.Owner = videoHog;
                            this.Controls.Add(videoHog);
                            videoHog.Width = 1;
                            videoHog.Height = 1;
                            videoHog.Location = new Point(1, 1);
                            monitorVideoHog.Play();
                        }
                    }
                }
                hideSplashScreen();

                layoutManager.Visible = true;
                
                // The preview window never shows the license notice.
                if (!standAlone)
                {
                    labelActivation.Visible = false;
                }
                else
                {
                    // The activate key is only checked when the install-key check returns a
                    // result; a null at either step counts as not activated.
                    LicenseInfo xWinInstallKeyInfo = LicenseUtil.CheckLicenseWithInstallKey(0);
                    LicenseInfo xWinActivateKeyInfo = null;

                    if (xWinInstallKeyInfo != null) 
                        xWinActivateKeyInfo = LicenseUtil.CheckLicenseWithActivateKey(0, xWinInstallKeyInfo);

                    if (xWinActivateKeyInfo == null)
                    {
                        // For a positive CheckStartDate result, the notice reports either the
                        // missing activation or the hardware change with the stored key, in a
                        // small top-left label that timerActivate hides after 30 seconds.
                        // Otherwise the error0 text is shown large and centred, and no timer hides
                        // it.
                        int days = RegisterUtil.CheckStartDate(0);
                        if (days > 0)
                        {
                            string actikey = RegisterUtil.GetFormatActivateKey(RegisterUtil.ReadActivatedKeyReg(0));
                            if (String.IsNullOrEmpty(actikey))
                            {
                                labelActivation.Text = message8;
                            }
                            else
                            {
                                labelActivation.Text = message11 + actikey;
                            }
                            timerActivate.Enabled = true;
                            SetTextLabelPosition(false);
                        }
                        else
                        {
                            labelActivation.Text = error0;
                            SetTextLabelPosition(true);
                        }
                        labelActivation.Visible = true;
                        labelActivation.BringToFront();
                    }
                    else
                    {
                        labelActivation.Visible = false;
                    }
                }
                
                // An empty argument is not "false", so top-most follows the top_most setting and
                // timerTopMost is enabled.
                setTopMost("");
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }
        }

        /// <summary>
        /// Sizes labelActivation to the full form width and to as many lines as its text needs. end
        /// selects the 40-point centred style used for error0; otherwise the label uses 20-point
        /// text at the top left.
        /// </summary>
        public void SetTextLabelPosition(bool end)
        {
            if (end)
            {
                this.labelActivation.Font = new System.Drawing.Font("Verdana", 40F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            }
            else
            {
                this.labelActivation.Font = new System.Drawing.Font("Verdana", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            }
            Size size = TextRenderer.MeasureText(this.labelActivation.Text, this.labelActivation.Font);
            // The line count is text width divided by form width, plus one. For example, 2500 px
            // of text on a 1920 px form gives 2500/1920+1 = 2 lines; with a 30 px text height each
            // line takes 40 px, so the label is 80 px high, capped at the form height.
            int oneLine = size.Width / this.Width + 1;
            int lineHeight = size.Height + 10;
            int lHeight = lineHeight * oneLine;
            if (lHeight > this.Height)
            {
                lHeight = this.Height;
            }
            this.labelActivation.Height = lHeight;
            this.labelActivation.Width = this.Width;
            if (end)
            {
                this.labelActivation.Location = new Point(0, (this.Height - this.labelActivation.Height) / 2);
                this.labelActivation.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            }
            else
            {

                this.labelActivation.Location = new Point(0, 0);
                this.labelActivation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            }
            this.labelActivation.BringToFront();
        }


        /// <summary>
        /// Off the UI thread the stop is queued and this returns immediately; on the UI thread it
        /// runs directly.
        /// </summary>
        public void stopPlayer()
        {
            if (InvokeRequired)
            {
                BeginInvoke(delegateSingleThreadedStop);
                return;
            }
            singleThreadedStop();
        }
		/// <summary>
		/// Disposes the current layout manager, if there is one; errors are logged instead of being
		/// thrown.
		/// </summary>
		private void singleThreadedStop()
		{
			try
			{
                Logger.info("[PLAYER]Stop player, invoke player stopping thread");
                if (layoutManager != null)
                {
                    layoutManager.Dispose();
                }
				Logger.finer("[PLAYER]Player Stopped");
			}
			catch(Exception e)
			{
				Logger.throwing(e);
			}
		}

		/// <summary>
		/// Fields 0 and 1 are the sender and the command, so show names start at index 2:
		/// "x|show_update|A|B" updates A and then B. A message with two or fewer fields does
		/// nothing, and off the UI thread each name is queued as its own call.
		/// </summary>
		public void updateSlideShow(String[] showNames)
		{
            if(showNames.Length>2)
			{                
				for(int i=2;i<showNames.Length;i++)
                {
                    if (InvokeRequired)
                    {
                        this.BeginInvoke(delegateSingleThreadedUpdate, new Object[] { showNames[i] });
                    }
                    else
                    {
                        singleThreadedUpdate(showNames[i]);
                    }
				}
			}
		}
        /// <summary>
        /// Ignored until a layout manager exists.
        /// </summary>
        private void singleThreadedUpdate(String showName)
        {
            if (layoutManager != null)
            {
                layoutManager.updateSlideShow(showName);
            }
        }
        /// <summary>
        /// "next" skips forward and "prev" skips back in the named show; any other mode does
        /// nothing.
        /// </summary>
        private void singleThreadedControlPlay(String mode, String showName)
        {
            if (mode == "next")
            {
                //skip to next slot
                if (layoutManager != null)
                {
                    layoutManager.controlPlaySlideShow(showName, true);
                }
            }
            else if (mode == "prev")
            {
                //skip to previous slot
                if (layoutManager != null)
                {
                    layoutManager.controlPlaySlideShow(showName, false);
                }
            }
        }        
        /// <summary>
        /// The string "false" turns top-most off and stops timerTopMost. Any other value, including
        /// empty, enables the timer and applies the top_most setting at once.
        /// </summary>
        private void setTopMost(String forceTopMost)
		{
            if (forceTopMost == "false")
            {
                Logger.info("[PLAYER]Set TopMost false");
                this.TopMost = false;
                timerTopMost.Enabled = false;
            }
            else
            {
                timerTopMost.Enabled = true;
                Boolean topMost = XMLSettings.readBool("top_most");
                if (topMost == true)
                {

                    Logger.info("[PLAYER]TopMost is true");
                    this.TopMost = true;
                }
                else
                {
                    Logger.info("[PLAYER]TopMost is false");
                    this.TopMost = false;
                }
            }
		}
        /// <summary>
        /// Runs every 60 seconds while enabled and can only turn top-most back on; when the setting
        /// is false the tick leaves TopMost unchanged.
        /// </summary>
        private void timerTopMost_Tick(object sender, EventArgs e)
        {
            Boolean topMost = XMLSettings.readBool("top_most");
            if (topMost == true)
            {
                Logger.info("[PLAYER]TopMost is true");
                this.TopMost = true;               
            }
        }
		
		/// <summary>
		/// Used by showTaskBar to locate the taskbar window.
		/// </summary>
		[DllImport("user32.dll", SetLastError=true, CharSet=CharSet.Auto)] 
		static extern IntPtr FindWindow(string name, string title);

		/// <summary>
		/// WM_COPYDATA is handled here and not passed to the base procedure; every other message
		/// is. The payload string goes into ReceiveMess and the 10 ms timerWinProc is enabled, so
		/// parsing and layout work run later on a timer tick and not inside the window procedure.
		/// </summary>
		protected override void DefWndProc(ref Message m)
		{
			switch (m.Msg) 
			{
				case WM_COPYDATA:          
					try
					{
						// get the message struct from the message 
						// and display its context
						AppUtil.COPYDATASTRUCT cds = new AppUtil.COPYDATASTRUCT();
						System.Type t = cds.GetType();
						// Unmarshals the COPYDATASTRUCT that LParam points to; its lpData field
						// arrives as the command string.
						cds = (AppUtil.COPYDATASTRUCT) m.GetLParam(t);   
						ReceiveMess = cds.lpData;                          
                        // An empty payload is dropped without starting the timer.
                        if (!String.IsNullOrEmpty(ReceiveMess))
                        {
                            timerWinProc.Enabled = true;
                        }
					}
					catch(Exception e)
					{
						Logger.throwing(e);
					}
					break;
				default:
					base.DefWndProc(ref m);
					break;
			}
		}

		
		#endregion

		/// <summary>
		/// The command format is sender|command|arguments. A message whose first field is not
		/// "restart", "sBramero" or "externalmessage" is ignored. Commands that read argument
		/// fields without a length check throw IndexOutOfRange on short messages; the empty catch
		/// below absorbs that, and TimerBusy is still reset.
		/// </summary>
		private void timerWinProc_Tick(object sender, EventArgs e)
		{
            // Disabled first so each received message is handled by a single tick.
            timerWinProc.Enabled = false;
            Logger.info("[PLAYER]Player timerWinProc_Tick: this.TimerBusy=" + this.TimerBusy);
            if (String.IsNullOrEmpty(ReceiveMess) && TimerBusy)
            {
                return;
            }
            else
            {
                TimerBusy = true;
            }

            try
            {
                // For example, "sender|show_update|A" splits into three fields; any fields beyond
                // those a command reads are ignored.
                string[] s = ReceiveMess.Split(new char[] { '|' });
                if (s != null && s.Length >= 2)
                {
                    Logger.info("[PLAYER]Player timerWinProc_Tick: " + s[0] + "..." + s[1]);
                }

                switch (s[0])
                {
                    // Restart, layout_update and the control-panel restart all rebuild the layout
                    // through startPlayer.
                    case "restart":
                        startPlayer();
                        break;
                    // Commands from the companion process; replies go back to it in the form
                    // "player|<command>|<payload>".
                    case "sBramero":
                        if (s[1] == "start")
                        {
                            AppUtil.sendFormMessage("sBramero", "player|start");
                        }
                        else if (s[1] == "mouse_click")
                        {
                            MouseMoved();
                        }
                        else if (s[1] == "restart")
                        {
                            startPlayer();
                        }
                        else if (s[1] == "topmost")
                        {
                            setTopMost(s[2]);
                        }
                        else if (s[1] == "layout_update")
                        {
                            startPlayer();
                        }
                        else if (s[1] == "show_update")
                        {
                            Logger.info("[PLAYER]Player timerWinProc_Tick: case show_update - updateSlideshow");
                            updateSlideShow(s);
                        }
                        else if (s[1] == "set_volume")
                        {
                            AudioMixerUtil.SetWaveVolume(int.Parse(s[2]));
                        }
                        else if (s[1] == "control_panel_dialog")
                        {
                            // Control-panel sub-commands: restart rebuilds the layout, while next
                            // and prev take the show name from field 3.
                            switch (s[2])
                            {
                                case "restart":
                                    startPlayer();
                                    break;
                                case "next":
                                case "prev":
                                    singleThreadedControlPlay(s[2], s[3]);
                                    break;
                            }
                        }
                        else if (s[1] == "exit" || s[1] == "close")
                        {
                            Close();
                        }
                        else if (s[1] == "check")
                        {
                            // The reply wraps the slideshow states in <pstate> tags; see
                            // GetAllStates.
                            AppUtil.sendFormMessage("sBramero", "player|check|" + GetAllStates());
                        }
                        else if (s[1] == "trigger_input")
                        {
                            if (s.Length < 3) break;
                            this.layoutManager.triggerInput(s[2]);
                        }
                        else if (s[1] == "get_active_content")
                        {
                            AppUtil.sendFormMessage("sBramero", "player|get_active_content|" + GetContentStates());
                        }
                        else if (s[1] == "send_trigger_play_stop")
                        {
                            // The older format carries 14 arguments after the command, so shorter
                            // messages are ignored.
                            if (s.Length < 16) break;
                            SendTriggerWithPlayStop(s[2], s[3], s[4],s[5],s[6],s[7],s[8],s[9],s[10],s[11],s[12],s[13],s[14],s[15]);
                            break;
                        }
                        else if (s[1] == "exit_trigger")
                        {
                            ExitTrigger(s[2]);
                            break;
                        }
                        else if (s[1] == "send_text_overlay")
                        {
                            if (s.Length < 14) break;
                            SendTextOverlay(s[2],s[3],s[4],s[5],s[6],s[7],s[8],s[9],s[10],s[11],s[12],s[13]);
                            break;
                        }
                        else if (s[1] == "exit_text_overlay")
                        {
                            ExitTextOverlay();
                            break;
                        }
                        else if (s[1] == "get_layout")
                        {
                            GetLayout();
                            break;
                        }
                        else if (s[1] == "get_main_zone")
                        {
                            GetMainZone();
                            break;
                        }
                        else if (s[1] == "get_active_content_remaining_time")
                        {
                            GetAvtiveContentRemainingTime();
                            break;
                        }
                        else if (s[1] == "get_top_most")
                        {
                            GetTopMost();
                            break;
                        }
                        else if (s[1] == "set_top_most")
                        {
                            SetTopMost(s[2]);
                            break;
                        }
                        else if (s[1] == "get_trigger_layer")
                        {
                            GetTriggerLayer();
                            break;
                        }
                        else if (s[1] == "new_send_trigger_play_stop")
                        {
                            // The newer format adds a stop-layer name, making 15 arguments after
                            // the command.
                            if (s.Length < 17) break;
                            SendTriggerWithPlayStop(s[2], s[3], s[4], s[5],s[6],s[7],s[8],s[9],s[10],s[11],s[12],s[13],s[14],s[15],s[16]);
                            break;
                        }
                        else if (s[1] == "new_exit_trigger")
                        {
                            ExitTrigger(s[2], s[3]);
                            break;
                        }
                        else if (s[1] == "aim_trigger")
                        {
                            SendTriggerWithPlayStop(s[2]);
                            AppUtil.sendFormMessage("sBramero", "player|aim_trigger");
                            break;
                        }
                        else if (s[1] == "trigger_content")
                        {
                            TriggerPlayerByContent(s[2], s[3]);
                            AppUtil.sendFormMessage("sBramero", "player|trigger_content");
                            break;
                        }
                        else if (s[1] == "trigger_main_zone")
                        {
                            TriggerMainZone(s[2]);
                            AppUtil.sendFormMessage("sBramero", "player|trigger_main_zone");
                            break;
                        }
                        else if (s[1] == "skip")
                        {
                            SkipSlot(s[2], s[3]);
                        }
                        break;
                    // Passes the second and third fields to the layout manager; a message with
                    // fewer than three fields does nothing.
                    case "externalmessage":
                        if (s.Length >= 3)
                        {
                            layoutManager.externalShows(s[1], s[2]);
                        }
                        break;
                }
            }
            catch
            {
            }

            this.TimerBusy = false;            
		}
        /// <summary>
        /// Builds a status line whose parts are separated by colons. display_power is lower-cased
        /// and kept only if it is on or off; anything else, including an unset value, is reported
        /// as schedule. Without a layout manager the result is
        /// "initializing:&lt;version&gt;:&lt;group&gt;||&lt;site&gt;"; with one it is
        /// "running:&lt;version&gt;:&lt;power&gt;:&lt;group&gt;||&lt;site&gt;||" followed by the
        /// layout manager's own status.
        /// </summary>
        public String getStatus()
        {
            String ret = "unknown";
            string siteName = XMLSettings.readString("site");
            string siteGroupName = XMLSettings.readString("siteGroup");            
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string _display_power = XMLSettings.readString("display_power");
            if (_display_power != null)
            {
                _display_power = _display_power.ToLower();
            }
            else
            {
                _display_power = "";
            }
            if (!_display_power.Equals("on") && !_display_power.Equals("off"))
            {
                _display_power = "schedule";
            }
           
            if (this.layoutManager == null)
            {
                if (this.layoutManager == null)
                    ret = "initializing:" + ver + ":" + siteGroupName + "||" + siteName;
                else
                    ret = "idle:" + ver + ":" + _display_power;
            }
            else
            {
                ret = "running:" + ver + ":" + _display_power + ":" + siteGroupName + "||" + siteName + "||" +  this.layoutManager.getStatus();
            }            
            return ret;
        }
        
        /// <summary>
        /// Returns "&lt;pstate&gt;&lt;/pstate&gt;" when no layout exists, and an empty string if
        /// reading the states throws.
        /// </summary>
        private string GetAllStates()
        {
            try
            {
                string _pa = "";
                if (this.layoutManager != null)
                {
                    _pa = layoutManager.getSlideShowStates();
                }
                string ret = "<pstate>" + _pa + "</pstate>";
                return ret;
            }
            catch { return ""; }
        }
        /// <summary>
        /// Empty when there is no layout or the call throws.
        /// </summary>
        private string GetContentStates()
        {
            try
            {
                string _pa = "";
                if (this.layoutManager != null)
                {
                    _pa = layoutManager.getSlideShowCurrentSlotID();
                }
                return _pa;
            }
            catch { return ""; }
        }
        /// <summary>
        /// Shows a trigger layer with text styling parsed from strings. Defaults are vertical align
        /// 2, horizontal align 0, loop 1, font 36, white text on black and override 0. All parses
        /// share one try block, so the first bad value keeps its default and so does every field
        /// after it: with loop set to "x", both alignments are parsed but loop, font, colours and
        /// override stay at their defaults.
        /// </summary>
        private void SendTriggerWithPlayStop(string layer_name, string tag, string loop, string text, string vertical_alignment, string alignment, string font, String font_color_r, String font_color_g, String font_color_b, string background_color_r, string background_color_g, string background_color_b, string trigger_override)
        {

            if (this.layoutManager != null)
            {
                int _v_align = 2;
                int _loop = 1;
                int _h_align = 0;
                int _font = 36;
                int _font_color_r = 255;
                int _font_color_g = 255;
                int _font_color_b = 255;
                int _background_color_r = 0;
                int _background_color_g = 0;
                int _background_color_b = 0;
                int _trigger_override = 0;
                try
                {
                    _v_align = int.Parse(vertical_alignment);
                    _h_align = int.Parse(alignment);
                    _loop = int.Parse(loop);
                    _font = int.Parse(font);
                    _font_color_r = int.Parse(font_color_r);
                    _font_color_g = int.Parse(font_color_g);
                    _font_color_b = int.Parse(font_color_b);
                    _background_color_r = int.Parse(background_color_r);
                    _background_color_g = int.Parse(background_color_g);
                    _background_color_b = int.Parse(background_color_b);
                    _trigger_override = int.Parse(trigger_override);
                }
                catch { }

                // Alpha is always 255. Color.FromArgb throws for a component outside 0 to 255, and
                // that exception leaves this method.
                layoutManager.ShowTriggerLayer(layer_name, tag, _loop, text,_v_align,_h_align,_font, Color.FromArgb(255, _font_color_r, _font_color_g, _font_color_b),Color.FromArgb(255, _background_color_r, _background_color_g, _background_color_b),_trigger_override);

            }
        }
        /// <summary>
        /// Same parsing order and defaults as the 14-argument overload, with separate trigger-layer
        /// and stop-layer names passed through.
        /// </summary>
        private void SendTriggerWithPlayStop(string trigger_layer_name, string stop_layer_name, string tag, string loop, string text, string vertical_alignment, string alignment, string font, String font_color_r, String font_color_g, String font_color_b, string background_color_r, string background_color_g, string background_color_b, string trigger_override)
        {

            if (this.layoutManager != null)
            {
                int _v_align = 2;
                int _loop = 1;
                int _h_align = 0;
                int _font = 36;
                int _font_color_r = 255;
                int _font_color_g = 255;
                int _font_color_b = 255;
                int _background_color_r = 0;
                int _background_color_g = 0;
                int _background_color_b = 0;
                int _trigger_override = 0;
                try
                {
                    _v_align = int.Parse(vertical_alignment);
                    _h_align = int.Parse(alignment);
                    _loop = int.Parse(loop);
                    _font = int.Parse(font);
                    _font_color_r = int.Parse(font_color_r);
                    _font_color_g = int.Parse(font_color_g);
                    _font_color_b = int.Parse(font_color_b);
                    _background_color_r = int.Parse(background_color_r);
                    _background_color_g = int.Parse(background_color_g);
                    _background_color_b = int.Parse(background_color_b);
                    _trigger_override = int.Parse(trigger_override);
                }
                catch { }

                layoutManager.ShowTriggerLayer(trigger_layer_name,stop_layer_name, tag, _loop, text, _v_align, _h_align, _font, Color.FromArgb(255, _font_color_r, _font_color_g, _font_color_b), Color.FromArgb(255, _background_color_r, _background_color_g, _background_color_b), _trigger_override);

            }
        }
        /// <summary>
        /// Tag-only form used by aim_trigger: empty layer names and text, with all styling at the
        /// defaults used by the other overloads.
        /// </summary>
        private void SendTriggerWithPlayStop(string tag)
        {

            if (this.layoutManager != null)
            {
                int _v_align = 2;
                int _loop = 1;
                int _h_align = 0;
                int _font = 36;
                int _font_color_r = 255;
                int _font_color_g = 255;
                int _font_color_b = 255;
                int _background_color_r = 0;
                int _background_color_g = 0;
                int _background_color_b = 0;
                int _trigger_override = 0;

                layoutManager.ShowTriggerLayer("","", tag, _loop, "", _v_align, _h_align, _font, Color.FromArgb(255, _font_color_r, _font_color_g, _font_color_b), Color.FromArgb(255, _background_color_r, _background_color_g, _background_color_b), _trigger_override);

            }
        }
        /// <summary>
        /// Strips one leading "?" from each argument when something follows it, so "?12" becomes
        /// "12" while a lone "?" is passed on as is. Empty arguments or a missing layout make this
        /// do nothing.
        /// </summary>
        private void TriggerPlayerByContent(string showName, string contentID)
        {
            if (layoutManager != null && !String.IsNullOrEmpty(showName) && !String.IsNullOrEmpty(contentID))
            {
                string _showName = showName;
                if (_showName.Length >= 2 && _showName.StartsWith("?"))
                {
                    _showName = _showName.Substring(1);
                }
                string _contentID = contentID;
                if (_contentID.Length >= 2 && _contentID.StartsWith("?"))
                {
                    _contentID = _contentID.Substring(1);
                }
                layoutManager.TriggerPlayerByContent(_showName, _contentID);
            }
        }
        /// <summary>
        /// action must parse as an integer; otherwise nothing happens.
        /// </summary>
        private void TriggerMainZone(string action)
        {
            try
            {
                if (layoutManager != null)
                {
                    layoutManager.TriggerMainZone(int.Parse(action));
                }
            }
            catch { }
        }
        /// <summary>
        /// Stops the layout manager's hidden layer show, with option falling back to 0 when it is
        /// not numeric. The reply is sent whenever a layout exists.
        /// </summary>
        private void ExitTrigger(string option)
        {
            if (this.layoutManager != null)
            {
                int _option = 0;
                try
                {
                    _option = int.Parse(option);
                }
                catch { }

                this.layoutManager.StopTriggerLayer(this.layoutManager.hiddenLayerShow,_option);
                AppUtil.sendFormMessage("sBramero", "player|exit_trigger");
            }
        }
        /// <summary>
        /// "all", in any letter case, stops every trigger layer; any other name stops only the
        /// first layer with exactly that name. The reply is sent whether or not a layer matched.
        /// </summary>
        private void ExitTrigger(string trigger_layer, string option)
        {
            if (this.layoutManager != null)
            {
                int _option = 0;
                try
                {
                    _option = int.Parse(option);
                }
                catch { }

                if (this.layoutManager.TriggerLayers != null)
                {
                    foreach(SlideShow layer in this.layoutManager.TriggerLayers)
                    {
                        if (trigger_layer.ToLower() == "all")
                        {
                             this.layoutManager.StopTriggerLayer(layer, _option);
                        }
                        else if(trigger_layer == layer.Name)
                        {                           
                            this.layoutManager.StopTriggerLayer(layer, _option);
                            break;
                        }
                    }
                }
                AppUtil.sendFormMessage("sBramero", "player|exit_trigger");
            }
        }
        /// <summary>
        /// Same single-try parsing as SendTriggerWithPlayStop. duration defaults to 0 and is parsed
        /// last, so it stays 0 whenever any earlier field fails.
        /// </summary>
        private void SendTextOverlay(string layer_name, string text, string vertical_alignment, string alignment, string font, String font_color_r, String font_color_g, String font_color_b, string background_color_r, string background_color_g, string background_color_b, string duration)
        {

            if (this.layoutManager != null)
            {
                int _v_align = 2;
                int _h_align = 0;
                int _font = 36;
                int _font_color_r = 255;
                int _font_color_g = 255;
                int _font_color_b = 255;
                int _background_color_r = 0;
                int _background_color_g = 0;
                int _background_color_b = 0;
                int _duration = 0;
                try
                {
                    _v_align = int.Parse(vertical_alignment);
                    _h_align = int.Parse(alignment);
                    _font = int.Parse(font);
                    _font_color_r = int.Parse(font_color_r);
                    _font_color_g = int.Parse(font_color_g);
                    _font_color_b = int.Parse(font_color_b);
                    _background_color_r = int.Parse(background_color_r);
                    _background_color_g = int.Parse(background_color_g);
                    _background_color_b = int.Parse(background_color_b);
                    _duration = int.Parse(duration);
                }
                catch { }

                layoutManager.ShowTextOverlay(layer_name, text, _v_align, _h_align, _font, Color.FromArgb(255, _font_color_r, _font_color_g, _font_color_b), Color.FromArgb(255, _background_color_r, _background_color_g, _background_color_b), _duration);
                AppUtil.sendFormMessage("sBramero", "player|send_text_overlay");
            }
        }
        private void ExitTextOverlay()
        {
            if (this.layoutManager != null)
            {
                layoutManager.HideTextOverlay();
                AppUtil.sendFormMessage("sBramero", "player|exit_text_overlay");
            }
        }
        private void GetLayout()
        {
            try
            {
                if (this.layoutManager != null)
                {
                    AppUtil.sendFormMessage("sBramero", "player|get_layout|" + this.layoutManager.getLayout());
                }
            }
            catch { }
        }
        private void GetMainZone()
        {
            try
            {
                if (this.layoutManager != null)
                {
                    AppUtil.sendFormMessage("sBramero", "player|get_main_zone|" + this.layoutManager.getMainZone());
                }
            }
            catch { }
        }
        private void GetAvtiveContentRemainingTime()
        {
            try
            {
                if (this.layoutManager != null)
                {
                    AppUtil.sendFormMessage("sBramero", "player|get_active_content_remaining_time|" + this.layoutManager.getAvtiveContentRemainingTime());
                }
            }
            catch { }
        }
        /// <summary>
        /// Reports 0 when the window is top-most and 1 when it is not; SetTopMost reads the same
        /// code.
        /// </summary>
        private void GetTopMost()
        {
            try
            {
                int t_m = 0;
                if (TopMost == false)
                {
                    t_m = 1;
                }
                AppUtil.sendFormMessage("sBramero", "player|get_top_most|" + t_m);

            }
            catch { }
        }
        /// <summary>
        /// 0 makes the window top-most and any other number clears it, and the new state is then
        /// reported back. A non-numeric argument changes nothing and sends no reply.
        /// </summary>
        private void SetTopMost(string top_most)
        {
            try
            {
                int t_m = int.Parse(top_most);
                if (t_m == 0)
                {
                    TopMost = true;
                }
                else
                {
                    TopMost = false;
                }
                GetTopMost();

            }
            catch { }
        }
        private void GetTriggerLayer()
        {
            try
            {
                if (this.layoutManager != null)
                {
                    AppUtil.sendFormMessage("sBramero", "player|get_trigger_layer|" + this.layoutManager.GetTriggerLayers());
                }
            }
            catch { }
        }

        /// <summary>
        /// Option "0" moves to the next slot; any other value, including empty, moves back.
        /// </summary>
        private void SkipSlot(String layer_name, String option)
        {
            try
            {
                if (this.layoutManager != null)
                {
                    if (option == "0")
                    {
                        singleThreadedControlPlay("next", layer_name);
                    }
                    else
                    {
                        singleThreadedControlPlay("prev", layer_name);
                    }
                    AppUtil.sendFormMessage("sBramero", "player|skip");
                }
            }
            catch { }
        }

		public void setPlayerState(String key, String val)
		{
			playerStates[key] = val;
		}

		public String getPlayerState(String key)
		{
			return (String)playerStates[key];
		}
			
		#region Splash Screen
		/// <summary>
		/// Removes any earlier splash first, so only one exists. mylogo.swf in the flash folder
		/// takes priority over splash.swf, and when neither exists the control is shown without a
		/// movie. The control fills the form at the size it has when this is called.
		/// </summary>
		public void displaySplashScreen()
		{
			Logger.finest("[sBramero]displaySplashScreen...");
			hideSplashScreen();
            flashLoader = new AxShockwaveFlashObjects.AxShockwaveFlash();
			flashLoader.Visible = false;
			flashLoader.BeginInit();
			flashLoader.Enabled = true;        
			flashLoader.Location = new Point(0,0);
			flashLoader.Width = this.Width;
			flashLoader.Height = this.Height;
			flashLoader.Name="flashLoader";
			this.Controls.Add(flashLoader);
			flashLoader.EndInit();
			this.ResumeLayout(false);

			String path="";
			path = AppUtil.GetAppPath() + "\\flash\\mylogo.swf";
			if(!File.Exists(path)){
                path = AppUtil.GetAppPath() + "\\flash\\splash.swf";
			}
			if(File.Exists(path)){
				flashLoader.Movie = path;
			}
			flashLoader.Visible = true;
			flashLoader.SetVariable("status.text","Starting to play...");
		}

		/// <summary>
		/// Once the control has been disposed and the field cleared, further calls do nothing.
		/// </summary>
		private void hideSplashScreen()
		{
			Logger.finer("[sBramero]hideSplashScreen...");
			if(flashLoader!=null){
				this.Controls.Remove(flashLoader);
				flashLoader.Dispose();
				flashLoader=null;
			}
		}

		/// <summary>
		/// One-shot: it disables itself so initStatus runs once, a second after OnLoad shows the
		/// splash.
		/// </summary>
		private void timerSplash_Tick(object sender, EventArgs e)
		{
            timerSplash.Enabled = false;            
            initStatus();
		}
		#endregion

		#region Utility Function
        private void KillAllScroller()
        {
            AppUtil.stopBramero("BrameroScroller");
        }
        
        //show or hide task bar
        public void showTaskBar(bool show)
        {
            try
            {
                // Shell_TrayWnd is the window class of the Windows taskbar; a zero handle means
                // none was found, and nothing happens.
                IntPtr hTB = FindWindow("Shell_TrayWnd", "");
                if (hTB.ToString() != "0")
                {
                    if (!show)
                    {
                        // An nCmdShow of 0 hides the window and 5 shows it.
                        ShowWindow(hTB.ToInt32(), 0);
                    }
                    else
                    {
                        ShowWindow(hTB.ToInt32(), 5);
                    }
                }
            }
            catch (Exception e)
            {
                // No Windows taskbar (Mono): nothing to show or hide.
                Logger.fine("[PLAYER]showTaskBar: " + e.Message);
            }
        }
        [DllImport("User32", SetLastError = true, CharSet = CharSet.Auto)]
        static extern int ShowWindow(int hwnd, int nCmdShow);
        /// <summary>
        /// The value comes from "ie_version" and defaults to 10000 when unset or non-positive. The
        /// registry entry for VallaRen.exe is written only when it is missing or lower, so a higher
        /// existing value is kept.
        /// </summary>
        private void SetIEVersion()
        {
            try
            {
                int ieVersion = XMLSettings.readInt("ie_version");
                if (ieVersion <= 0)
                {
                    ieVersion = 10000;
                }
                string _version = AppUtil.ReadAppUserAgentRegFromLocalMachine("VallaRen.exe");
                if (_version == null || int.Parse(_version) < ieVersion)
                    AppUtil.WriteAppUserAgentRegIntoLocalMachine("VallaRen.exe", ieVersion);
            }
            catch { }
        }
		#endregion

        /// <summary>
        /// Runs 30 seconds after being enabled, hides the notice and stops itself.
        /// </summary>
        private void timerActivate_Tick(object sender, EventArgs e)
        {
            timerActivate.Enabled = false;
            labelActivation.Visible = false;
        }

		/// <summary>
		/// Teardown runs in this order: restore the taskbar in full-screen mode, dispose the
		/// connection checker, stop the layout, reset the screen resolution, then release the
		/// designer components and the base form. If any step throws, the remaining steps are
		/// skipped and the application is told to exit.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            try
            {
                if (standAlone)
                {
                    showTaskBar(true);
                }

                if (checkConnection != null)
                {
                    checkConnection.Dispose();
                    checkConnection = null;
                }
                Logger.info("[PLAYER]Exit Player, start disposing...");
                stopPlayer();
                Logger.info("[PLAYER]RemoveKeyboardListener ...");
                Logger.finer("[PLAYER]ResetScreenResolution ...");
                DisplayUtil.resetScreenResolution();
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (Exception e)
            {
                Logger.severe("===>Player has exited. " + e.Message);
                Application.Exit();
            }
        }
    }
}
