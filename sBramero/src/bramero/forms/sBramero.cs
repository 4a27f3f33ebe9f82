/*
 * Runs as a hidden tray application that starts and watches an external player process
 * (VallaRen.exe) and hosts the services around it: a TCP server, a broadcast receiver, a resource
 * manager, a player-status checker, a display manager and an RS232 manager. The constructor builds
 * the shared player info and installs a global mouse and keyboard hook. The Load handler then
 * checks the license, applies the language texts and calls StartApp, which starts each service and
 * launches the player. Other processes talk to the form through WM_COPYDATA strings of the form
 * "target|command|data", which DefWndProc routes to the status checker, the TCP server or a reply
 * to the watcher. Menu items and Ctrl hotkeys only set dlgIndex and enable timerDlg, whose tick
 * opens one modal dialog at a time behind the shared hasShowDialog flag. Static fields such as
 * CurrentPlayerInfo, CurrentLicenseInfo and DISPLAY_ON hold state that other classes read, and
 * Dispose stops every service and the hook.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Web;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using com.bramero.forms;
using com.bramero.logging;
using com.bramero.alert;
using com.bramero.player;
using com.bramero.threads;
using com.bramero.objects;
using com.bramero.util;
using System.Security;
using System.IO;
using RS232 = com.bramero.util.RS232;

namespace com.bramero.forms
{
    /// <summary>
    /// Lets ControlStatus queue singleThreadStatus on the UI thread through BeginInvoke when it is
    /// called from worker code.
    /// </summary>
    public delegate void DelegateSingleThreadStatus(string status_type);
    /// <summary>
    /// Lets setDisplayPower marshal singleThreadedSetDisplayPower onto the UI thread when the
    /// caller is on another thread.
    /// </summary>
    public delegate void DelegateSingleThreadedSetDisplayPower(bool on);

    public class sBramero : Form
    {
        /// <summary>
        /// Win32 message id for inter-process data copies; DefWndProc matches it to receive the
        /// text commands sent by the player and watcher windows.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Owns the two timers and the tray icon, so that they are disposed in Dispose.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Fires every 1000 ms while a TCP server exists: StartTcpServer enables it and
        /// StopTcpServer disables it.
        /// </summary>
        private System.Windows.Forms.Timer timerCheck;
        private NotifyIcon notifyIconStart;
        /// <summary>
        /// Passed to LanguageUtil.GetControlTextList in SetLanguage to load the translated texts
        /// for every page.
        /// </summary>
        private string languageFileName = "VallaRenLE_screens.xml";
        /// <summary>
        /// Selects which PageInfor entry from the language file supplies this form's menu captions
        /// and message texts.
        /// </summary>
        private string pageName = "PlayerPage";
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem showSystemToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem startPlayerToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem changeToolStripMenuItem;
        /// <summary>
        /// Last status text that was logged, lowercased and with the fullscreen attribute removed;
        /// DefWndProc compares against it so that repeated identical statuses are logged only once.
        /// </summary>
        private string lastStatusString = "";
        private ToolStripMenuItem productActivationToolStripMenuItem;
        /// <summary>
        /// Raw payload of the most recent WM_COPYDATA message, kept whole because relayed commands
        /// are forwarded unsplit.
        /// </summary>
        private string ReceiveMess = "";
        private ToolStripMenuItem resetPasscodeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem changeDefaultToolStripMenuItem;
        /// <summary>
        /// Set at the end of StartApp, only after every service and the player launch ran without
        /// an exception escaping.
        /// </summary>
        public static DateTime StartTime;
        /// <summary>
        /// One-shot 200 ms timer that defers opening a dialog until after the menu or hook callback
        /// has returned; timerDlg_Tick disables it on its first tick.
        /// </summary>
        private System.Windows.Forms.Timer timerDlg;
        /// <summary>
        /// Receives player status text from DefWndProc; created by StartCheckPlayer and disposed by
        /// StopCheckPlayer.
        /// </summary>
        private CheckPlayerStatus checkPlayerStatus;
        private TcpServer tcpServer;
        public static bool IsPublishing;
        /// <summary>
        /// Filled by SetLanguage with one PageInfor per screen in the language file; static so
        /// other forms can read the same texts.
        /// </summary>
        public static ArrayList languagePages;
        /// <summary>
        /// Static player record shared with the rest of the program; the constructor fills machine
        /// ID, computer name and version, and the Load handler sets the activation state.
        /// </summary>
        public static PlayerInfor CurrentPlayerInfo;
        /// <summary>
        /// Starts as the install-key license and is replaced by the activated license in
        /// ServerForm_Load when activation checks out; GetRegisterInfo reads it.
        /// </summary>
        public static LicenseInfo CurrentLicenseInfo;
        private BroadcastReceiver _receiver;
        private ResourceManager _resource_manager;
        private UpdateManager _update_manager;

        /// <summary>
        /// Built-in English texts; SetLanguage overwrites each one when the language file has an
        /// entry whose control name matches the field name, for example "message3".
        /// </summary>
        private String message3 = "Start application error.";
        private String message4 = "Bramero software is not authorized on this system.";
        private String message5 = "Cannot start to activate.";
        private String message6 = "Can not get IP Address or Port!";
        private String message7 = "Activate application is running. Activate first.";
        private String message9 = "Are you sure that you want to reset passcode?";
        private String message10 = "You have changed the default port. It will be useful if you restart process.";
        private String message12 = "Bramero will restart in 60 seconds, do you want to quit Bramero completely so it will not start again?";
        private String message17 = "Are you sure that you really want to deactivate?";
        private String message18 = "Warning";
        private String message21 = "Deactivate successfully! You need to activate again.";
        private String message22 = "Cannot deactivate. ";


        // Delegates to enable async calls for setting controls properties
        private DelegateSingleThreadStatus delegateSingleThreadStatus;

        /// <summary>
        /// Created in the constructor before any service starts, so setDisplayPower can use it from
        /// the first call.
        /// </summary>
        private DelegateSingleThreadedSetDisplayPower delegateSingleThreadedSetDisplayPower;

        /// <summary>
        /// Not null only while the system dialog is open; ShowSystemDialog sets it back to null
        /// after the modal call returns.
        /// </summary>
        private SystemForm systemForm;
        /// <summary>
        /// Not null only while the port dialog is open, following the same pattern as systemForm.
        /// </summary>
        private PortForm _port_form;
        /// <summary>
        /// Copy of PortForm.IsChanged, taken before the form is disposed so that the restart notice
        /// can still be shown.
        /// </summary>
        private bool _is_changed = false;
        // Declare Overrides

        protected override void Dispose(bool disposing)
        {
            // Services and the global hook are stopped before the components are disposed,
            // whatever the value of disposing, so that no worker or hook callback outlives the
            // form.
            CloseAllThreads();
            stopActHook();
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        // Method to initialize the component

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(sBramero));
            this.timerCheck = new System.Windows.Forms.Timer(this.components);
            this.notifyIconStart = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.startPlayerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.changeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetPasscodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changeDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.showSystemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.productActivationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerDlg = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerCheck
            // 
            this.timerCheck.Interval = 1000;
            this.timerCheck.Tick += new System.EventHandler(this.timerCheck_Tick);
            // 
            // notifyIconStart
            // 
            this.notifyIconStart.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIconStart.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconStart.Icon")));
            this.notifyIconStart.Text = "Bramero Player LE 2";
            this.notifyIconStart.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startPlayerToolStripMenuItem,
            this.toolStripSeparator2,
            this.changeToolStripMenuItem,
            this.resetPasscodeToolStripMenuItem,
            this.changeDefaultToolStripMenuItem,
            this.toolStripSeparator3,
            this.showSystemToolStripMenuItem,
            this.productActivationToolStripMenuItem,
            this.toolStripSeparator1,
            this.closeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(196, 176);
            // 
            // startPlayerToolStripMenuItem
            // 
            this.startPlayerToolStripMenuItem.Name = "startPlayerToolStripMenuItem";
            this.startPlayerToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.startPlayerToolStripMenuItem.Text = "Start VallaRen";
            this.startPlayerToolStripMenuItem.Click += new System.EventHandler(this.startPlayerToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(192, 6);
            // 
            // changeToolStripMenuItem
            // 
            this.changeToolStripMenuItem.Name = "changeToolStripMenuItem";
            this.changeToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.changeToolStripMenuItem.Text = "Change Language";
            // 
            // resetPasscodeToolStripMenuItem
            // 
            this.resetPasscodeToolStripMenuItem.Name = "resetPasscodeToolStripMenuItem";
            this.resetPasscodeToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.resetPasscodeToolStripMenuItem.Text = "Reset Passcode";
            this.resetPasscodeToolStripMenuItem.Click += new System.EventHandler(this.resetPasscodeToolStripMenuItem_Click);
            // 
            // changeDefaultToolStripMenuItem
            // 
            this.changeDefaultToolStripMenuItem.Name = "changeDefaultToolStripMenuItem";
            this.changeDefaultToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.changeDefaultToolStripMenuItem.Text = "Change Default Port";
            this.changeDefaultToolStripMenuItem.Click += new System.EventHandler(this.changeDefaultToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(192, 6);
            // 
            // showSystemToolStripMenuItem
            // 
            this.showSystemToolStripMenuItem.Name = "showSystemToolStripMenuItem";
            this.showSystemToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.showSystemToolStripMenuItem.Text = "Check System";
            this.showSystemToolStripMenuItem.Click += new System.EventHandler(this.showSystemToolStripMenuItem_Click);
            // 
            // productActivationToolStripMenuItem
            // 
            this.productActivationToolStripMenuItem.Name = "productActivationToolStripMenuItem";
            this.productActivationToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.productActivationToolStripMenuItem.Text = "Deactivation";
            this.productActivationToolStripMenuItem.Click += new System.EventHandler(this.productActivationToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(192, 6);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.closeToolStripMenuItem.Text = "Exit";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // timerDlg
            // 
            this.timerDlg.Interval = 200;
            this.timerDlg.Tick += new System.EventHandler(this.timerDlg_Tick);
            // 
            // sBramero
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(776, 382);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "sBramero";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "sBramero";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ServerForm_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region Constructor

        /// <summary>
        /// The command-line args are accepted but not read here.
        /// </summary>
        public sBramero(string[] args)
        {
            InitializeComponent();
            // Minimizing and hiding keep the form off screen, so the tray icon is the only visible
            // part of the application.
            this.WindowState = FormWindowState.Minimized;
            this.Hide();

            // Initialize the delegate objects
            delegateSingleThreadStatus = new DelegateSingleThreadStatus(this.singleThreadStatus);
            // Both delegates are bound before any service exists, because the services may call
            // ControlStatus or setDisplayPower as soon as they start.
            delegateSingleThreadedSetDisplayPower = new DelegateSingleThreadedSetDisplayPower(this.singleThreadedSetDisplayPower);
            // Every field starts as an empty string, so fields that are never filled read as ""
            // rather than null.
            CurrentPlayerInfo = new PlayerInfor("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
            // A machine ID stored with an earlier activation takes priority, so the ID stays the
            // same after activation; the MAC address is used only when no activated record or ID
            // exists.
            var active_player_info = RegisterUtil.GetActivatedPlayerInfor(0);
            if (active_player_info != null && !String.IsNullOrEmpty(active_player_info.MachineID))
            {
                CurrentPlayerInfo.MachineID = active_player_info.MachineID;
            }
            else
            {
                CurrentPlayerInfo.MachineID = AppUtil.getMACAddress();
            }
            CurrentPlayerInfo.ComputerName = AppUtil.getComputerName();
            // The version is taken from the running assembly's metadata and is logged on the next
            // line.
            CurrentPlayerInfo.CurrentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Logger.info("[sBramero]sBramero is running. Current version: " + CurrentPlayerInfo.CurrentVersion);
            Logger.info("[sBramero]Setup cursor and keyboards...");
            // The hook is installed in the constructor, before Load runs, so hotkeys work even
            // while the license check and service startup are still in progress.
            startActHook();
        }

        /// <summary>
        /// Rebuilds the language submenu and re-applies translated captions and messages; it is
        /// called once at startup and again after every language change.
        /// </summary>
        private void SetLanguage()
        {
            try
            {
                // Reloads the page texts on every call, so that a language change made through
                // ClickToolStripMenuItem takes effect on the next lookup.
                languagePages = LanguageUtil.GetControlTextList(languageFileName, 0);
                String language_code = LanguageUtil.GetLanguageCode(0);
                // Clearing first keeps repeated calls from adding duplicate language entries.
                changeToolStripMenuItem.DropDownItems.Clear();
                ArrayList language_list = LanguageUtil.GetLanguageList();
                if (language_list != null && language_list.Count > 0)
                {
                    ToolStripMenuItem tsmi;
                    foreach (LanguageInfor obj in language_list)
                    {
                        if (obj != null)
                        {
                            tsmi = new ToolStripMenuItem();
                            tsmi.Text = obj.LanguageName + "(" + obj.LanguageDesc + ")";
                            tsmi.Tag = obj;
                            // The current language is shown checked and gets no Click handler, so
                            // choosing it again does nothing; every other entry calls
                            // ClickToolStripMenuItem.
                            if (language_code == obj.LanguageCode)
                            {
                                tsmi.Checked = true;
                            }
                            else
                            {
                                tsmi.Checked = false;
                                tsmi.Click += new System.EventHandler(this.ClickToolStripMenuItem);
                            }
                            changeToolStripMenuItem.DropDownItems.Add(tsmi);
                        }
                    }
                }

                // The first page whose PageName equals pageName wins; if none matches, all
                // captions and messages keep their earlier values.
                PageInfor page_infor = null;
                if (languagePages != null && languagePages.Count > 0)
                {
                    foreach (PageInfor obj in languagePages)
                    {
                        if (obj != null && obj.PageName == pageName)
                        {
                            page_infor = obj;
                            break;
                        }
                    }
                }
                if (page_infor != null)
                {
                    if (page_infor.ControlList != null && page_infor.ControlList.Count > 0)
                    {
                        var control_list = page_infor.ControlList;
                        if (control_list != null && control_list.Count > 0)
                        {
                            foreach (ControlTextInfor obj in control_list)
                            {
                                // Entries with an empty name or text are skipped, so a partial
                                // language file leaves the defaults in place for the missing keys.
                                if (obj != null && !String.IsNullOrEmpty(obj.ControlName) && !String.IsNullOrEmpty(obj.ControlText))
                                {
                                    // Unknown control names fall through the chain without effect;
                                    // only the menu items and message fields listed below are
                                    // translated.
                                    if (obj.ControlName == "menu_exit")
                                    {
                                        closeToolStripMenuItem.Text = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "menu_startPlayer")
                                    {
                                        startPlayerToolStripMenuItem.Text = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "menu_activation")
                                    {
                                        productActivationToolStripMenuItem.Text = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "menu_change")
                                    {
                                        changeToolStripMenuItem.Text = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "menu_check")
                                    {
                                        showSystemToolStripMenuItem.Text = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "menu_reset_passcode")
                                    {
                                        resetPasscodeToolStripMenuItem.Text = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "menu_change_port")
                                    {
                                        changeDefaultToolStripMenuItem.Text = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message3")
                                    {
                                        message3 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message4")
                                    {
                                        message4 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message5")
                                    {
                                        message5 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message6")
                                    {
                                        message6 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message7")
                                    {
                                        message7 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message9")
                                    {
                                        message9 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message10")
                                    {
                                        message10 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message12")
                                    {
                                        message12 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message17")
                                    {
                                        message17 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message18")
                                    {
                                        message18 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message21")
                                    {
                                        message21 = obj.ControlText;
                                    }
                                    else if (obj.ControlName == "message22")
                                    {
                                        message22 = obj.ControlText;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The language is carried in the menu item's Tag; this handler persists that language's
        /// code and then calls SetLanguage, which re-marks the checked entry and retranslates
        /// everything.
        /// </summary>
        private void ClickToolStripMenuItem(object sender, EventArgs e)
        {
            try
            {
                ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
                if (tsmi != null && tsmi.Tag != null)
                {
                    LanguageInfor language_infor = tsmi.Tag as LanguageInfor;
                    if (language_infor != null && !String.IsNullOrEmpty(language_infor.LanguageCode))
                    {
                        // Writes the code first, because SetLanguage reads the current language
                        // back through LanguageUtil.GetLanguageCode.
                        LanguageUtil.WriteActivateKeyReg(language_infor.LanguageCode, 0);
                        SetLanguage();
                    }
                }

            }
            catch { }
        }

        /// <summary>
        /// Starts everything in a fixed order: firewall rule, TCP server, broadcast receiver,
        /// resource manager, player checker, display manager and RS232, then the player process.
        /// </summary>
        private void StartApp()
        {
            try
            {
                // AddIntoFireWall and every Start* helper below catch and log their own
                // exceptions, so a single service failing does not stop the others from starting.
                AddIntoFireWall();
                StartTcpServer();
                StartBroadcast();
                StartResourceManager();
                StartCheckPlayer();
                StartDisplayManager();
                StartRS232();
                notifyIconStart.Visible = true;
                startPlayer(false);
                // Records the start moment only when nothing escaped to the catch below.
                StartTime = DateTime.Now;

            }
            catch (Exception e)
            {
                // Any exception that reaches this point is shown with the localized message3
                // prefix and logged, and the application then shuts down.
                MessageBox.Show(message3 + ": " + e.Message);
                Logger.severe("[sBramero]Start application error: " + e.Message);
                this.Close();
                Application.Exit();
            }

        }

        /// <summary>
        /// Registers this executable with the firewall only when the check reports that it is not
        /// already listed; failures are logged and startup continues.
        /// </summary>
        private void AddIntoFireWall()
        {
            try
            {
                if (!FirewallUtil.NetFwCheckApps(AppUtil.GetAppPath() + "sBramero.exe"))
                {
                    FirewallUtil.NetFwAddApps("sBramero", AppUtil.GetAppPath() + "sBramero.exe");
                    Logger.info("[sBramero]Add sBramero into Firewall.");
                }
            }
            catch (Exception e)
            {

                Logger.severe("[sBramero]Add sBramero into Firewall error: " + e.Message);
            }
        }

        /// <summary>
        /// Safe to call from non-UI threads: BeginInvoke queues the work and returns without
        /// waiting, which requires the form's window handle to exist.
        /// </summary>
        public void ControlStatus(String status_type)
        {
            this.BeginInvoke(delegateSingleThreadStatus, new Object[] { status_type });
        }

        /// <summary>
        /// Acts only on the status "exit" while the TCP server has a connected player client; it
        /// then stops the resource manager, and every other status is ignored.
        /// </summary>
        private void singleThreadStatus(string status_type)
        {
            if (tcpServer != null && tcpServer.playerTCPClient != null && !String.IsNullOrEmpty(status_type) && status_type == "exit")
            {
                StopResourceManager();
            }
        }

        #endregion
        #region Form Events

        /// <summary>
        /// Runs the license gate before anything starts: a missing install-key license shows
        /// message4, asks the player to exit and closes the application.
        /// </summary>
        private void ServerForm_Load(object sender, EventArgs e)
        {
            try
            {
                XMLSettings.BackupConfig();
                // Checks the install-key license first; the activation check below is based on its
                // result.
                CurrentLicenseInfo = LicenseUtil.CheckLicenseWithInstallKey(0);
                if (CurrentLicenseInfo != null)
                {
                    LicenseInfo activate_license_infor = LicenseUtil.CheckLicenseWithActivateKey(0, CurrentLicenseInfo);
                    // hasStarted makes the start sequence run once even if Load is raised again.
                    if (!hasStarted)
                    {
                        hasStarted = true;
                        // The stored activation key is copied into the player info whether or not
                        // activation succeeds, so it may be empty.
                        CurrentPlayerInfo.ActivateKey = RegisterUtil.ReadActivatedKeyReg(0);
                        if (activate_license_infor != null)
                        {
                            Logger.info("[sBramero]Activated.");
                            CurrentLicenseInfo = activate_license_infor;
                            productActivationToolStripMenuItem.Visible = true;
                            // Activation is stored as the strings "true" and "false";
                            // timerCheck_Tick and other code compare against these exact strings.
                            CurrentPlayerInfo.Activated = "true";
                        }
                        else
                        {
                            productActivationToolStripMenuItem.Visible = false;
                            CurrentPlayerInfo.Activated = "false";
                        }
                        SetLanguage();
                        // Hides the form again before the services start, because Load can run
                        // while the form is being shown.
                        this.Hide();
                        StartApp();
                    }

                }
                else
                {
                    MessageBox.Show(message4);
                    Logger.severe("[sBramero]Error: " + message4);
                    stopPlayer();
                    this.Close();
                    Application.Exit();
                }

            }
            catch (Exception ex)
            {
                // Any exception during the license check or startup is logged and shuts the
                // application down after asking the player to exit.
                Logger.severe("[sBramero]Error: " + ex.Message);
                stopPlayer();
                this.Close();
                Application.Exit();
            }
        }

        /// <summary>
        /// Runs once per second to keep the Deactivation menu item in step with
        /// CurrentPlayerInfo.Activated and to watch the TCP server.
        /// </summary>
        private void timerCheck_Tick(object sender, EventArgs e)
        {
            try
            {
                // Only the exact string "false" hides the item; any other value, including "",
                // shows it.
                if (CurrentPlayerInfo.Activated == "false")
                {
                    productActivationToolStripMenuItem.Visible = false;
                }
                else
                {
                    productActivationToolStripMenuItem.Visible = true;
                }
                // Recreates a missing server; a server whose gotError flag is set ends the whole
                // application instead.
                if (tcpServer == null)
                {
                    StartTcpServer();
                }
                else if (tcpServer.gotError)
                {
                    Close();
                    Application.Exit();
                }
            }
            catch { }
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ExitAll();
        }

        private void showSystemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Code 4 makes timerDlg_Tick open the system dialog once the menu has closed.
            dlgIndex = 4;
            timerDlg.Enabled = true;
        }

        private void startPlayerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            startPlayer(false);
        }

        /// <summary>
        /// Deactivation flow: confirm, send this machine's registration data plus the stored email
        /// to the server, and clear the local activation only when the reply is exactly "ok".
        /// </summary>
        private void productActivationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // hasShowDialog is shared by every dialog path, so a second dialog request is ignored
            // while one is open.
            if (hasShowDialog)
            {
                return;
            }
            hasShowDialog = true;
            if (MessageBox.Show(message17, message18, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                RegisterInfo register_info = GetRegisterInfo();
                register_info.Email = RegisterUtil.ReadActivatedEmailReg(0);
                String result = RegisterUtil.DeactivatServer(register_info);
                if (result == "ok")
                {
                    // The stored key is removed only after the server has confirmed, so a failed
                    // request leaves the local activation as it was.
                    RegisterUtil.RemoveActivatedKeyReg(0);
                    Logger.info("[Activater]Deactivate successfully.");
                    MessageBox.Show(message21, "Bramero LE2", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    CurrentPlayerInfo.Activated = "false";
                    CurrentPlayerInfo.ActivateKey = "";
                    Logger.connect("[sBramero]Deactivated. Restart show.");
                    // Restarts the player with the restart flag so that it comes up again in the
                    // deactivated state.
                    AppUtil.startPlayer(true, AppUtil.GetAppPath() + "VallaRen.exe");
                    productActivationToolStripMenuItem.Visible = false;
                }
                else
                {
                    // The server's reply text is appended to message22, so the user sees the
                    // reason for the failure.
                    MessageBox.Show(message22 + result, "Bramero LE2", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            hasShowDialog = false;
        }

        /// <summary>
        /// After confirmation, overwrites the stored passcode setting with the fixed literal on the
        /// line below.
        /// </summary>
        private void resetPasscodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (hasShowDialog)
            {
                return;
            }
            hasShowDialog = true;
            if (MessageBox.Show(message9, "Bramero Player", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                XMLSettings.writeString("passcode", "bramero");
            }
            hasShowDialog = false;
        }

        private void changeDefaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Code 6 makes timerDlg_Tick open the port dialog.
            dlgIndex = 6;
            timerDlg.Enabled = true;
        }


        /// <summary>
        /// Handles inter-process commands; every message other than WM_COPYDATA, and every
        /// WM_COPYDATA whose first field is neither "player" nor "watcher", goes to the base
        /// procedure.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_COPYDATA:

                    // Get the COPYDATASTRUCT struct from lParam.
                    AppUtil.COPYDATASTRUCT cds = new AppUtil.COPYDATASTRUCT();
                    // GetLParam marshals the lParam pointer into a COPYDATASTRUCT, whose lpData
                    // field carries the sender's text.
                    Type mytype = cds.GetType();
                    cds = (AppUtil.COPYDATASTRUCT)m.GetLParam(mytype);
                    ReceiveMess = cds.lpData;
                    // An empty payload is dropped without calling the base procedure.
                    if (ReceiveMess != null && ReceiveMess != "")
                    {
                        // Payload layout is target|command|data; for example
                        // "player|check|<status>" splits into three fields, and the relayed
                        // commands below are forwarded whole.
                        String[] mess = ReceiveMess.Split('|');
                        switch (mess[0])
                        {
                            case "player":
                                switch (mess[1])
                                {
                                    case "check":
                                        if (checkPlayerStatus != null)
                                        {
                                            // A "check" message must carry a third field, because
                                            // mess[2] is indexed without a length check.
                                            checkPlayerStatus.receivePlayerText = mess[2];
                                            checkPlayerStatus.getPlayerResponse();
                                        }
                                        String playInfor = mess[2].ToLower();
                                        // Removing the fullscreen attribute means that a status
                                        // differing only in fullscreen true or false counts as
                                        // unchanged and is not logged again.
                                        playInfor = playInfor.Replace("fullscreen=\"false\"", "");
                                        playInfor = playInfor.Replace("fullscreen=\"true\"", "");
                                        // Error statuses are always logged; other statuses are
                                        // logged only when they differ from lastStatusString.
                                        if (playInfor.Contains("error") || lastStatusString != playInfor)
                                        {
                                            lastStatusString = playInfor;
                                            Logger.playStatus("[PlayerStart]" + mess[2]);
                                        }
                                        break;
                                    case "close":
                                        if (checkPlayerStatus != null)
                                        {
                                            checkPlayerStatus.receivePlayerText = "VallaRen has been closed.";
                                            checkPlayerStatus.getPlayerResponse();
                                            Logger.playStatus("[PlayerStart]VallaRen has been closed.");
                                        }
                                        break;
                                    case "exit":
                                        // The player can ask this host to close, which ends the
                                        // application.
                                        this.Close();
                                        Application.Exit();
                                        break;
                                    case "get_active_content":
                                    case "send_trigger_play_stop":
                                    case "exit_trigger":
                                    case "send_text_overlay":
                                    case "exit_text_overlay":
                                    case "get_layout":
                                    case "get_main_zone":
                                    case "get_active_content_remaining_time":
                                    case "get_top_most":
                                    case "get_trigger_layer":
                                    case "aim_trigger":
                                    case "trigger_content":
                                    case "trigger_main_zone":
                                    case "skip":
                                        // These player commands are not handled here; the original
                                        // unsplit message goes to the TCP server's agent
                                        // connection.
                                        SendAgentMsg(ReceiveMess);
                                        break;
                                }
                                break;
                            case "watcher":
                                switch (mess[1])
                                {
                                    case "check":
                                        // Replies to the watcher's liveness probe. The reply is
                                        // addressed by window title, so the watcher's form must be
                                        // titled "Bramero Watcher".
                                        AppUtil.sendFormMessage("Bramero Watcher", "sBramero|check|sBramero is OK.");
                                        break;
                                }
                                break;
                            default:
                                base.DefWndProc(ref m);
                                break;
                        }
                    }
                    break;
                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }



        /// <summary>
        /// Replaces any existing server with a new one built on this form, starts listening only if
        /// construction reported no error, and enables timerCheck either way.
        /// </summary>
        private void StartTcpServer()
        {
            try
            {
                // Stopping first ensures that only one listener exists after repeated calls.
                StopTcpServer();
                tcpServer = new TcpServer(this);
                if (tcpServer != null && !tcpServer.gotError)
                {
                    tcpServer.StartListen();
                }
                // Enabled even when gotError is set, so the next tick, 1000 ms later, sees the
                // error and closes the application.
                timerCheck.Enabled = true;
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StartTcpServer error: " + e.Message);
            }
        }

        /// <summary>
        /// Stops listening, drops the server and disables timerCheck so that the tick cannot
        /// restart it.
        /// </summary>
        private void StopTcpServer()
        {
            try
            {
                if (tcpServer != null)
                {
                    tcpServer.Stoplisten();
                    tcpServer = null;
                }
                timerCheck.Enabled = false;
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StopTcpServer error: " + e.Message);
            }
        }

        /// <summary>
        /// Relays a raw player command through the TCP server; empty messages or a missing server
        /// make it return silently, and send errors are only logged.
        /// </summary>
        private void SendAgentMsg(String msg)
        {
            try
            {
                if (String.IsNullOrEmpty(msg) || tcpServer == null)
                {
                    return;
                }
                tcpServer.SendAgentMsg(msg);
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]SendAgentMsg error: " + e.Message);
            }
        }

        /// <summary>
        /// Each Start method below follows one pattern: call the matching Stop so a repeat call
        /// replaces the instance, then create it and log any error.
        /// </summary>
        private void StartBroadcast()
        {
            try
            {
                StopBroadcast();
                _receiver = new BroadcastReceiver();
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StartBroadcast error: " + e.Message);
            }
        }

        /// <summary>
        /// Each Stop method below disposes the instance and sets the field to null, so calling it
        /// twice is harmless.
        /// </summary>
        private void StopBroadcast()
        {
            try
            {
                if (_receiver != null)
                {
                    _receiver.Dispose();
                    _receiver = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StopBroadcast error: " + e.Message);
            }
        }

        public void StartResourceManager()
        {
            try
            {
                StopResourceManager();
                // The manager gets a reference to this form, and start(false) is called right
                // after construction.
                _resource_manager = new ResourceManager(this);
                _resource_manager.start(false);
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StartResourceManager error: " + e.Message);
            }
        }

        public void StopResourceManager()
        {
            try
            {
                if (_resource_manager != null)
                {
                    _resource_manager.Dispose();
                    _resource_manager = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StopResourceManager error: " + e.Message);
            }
        }

        public void StartUpdate()
        {
            try
            {
                StopUpdate();
                // Creates and starts a fresh update manager after closing any earlier one.
                _update_manager = new UpdateManager();
                _update_manager.Start();
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StartUpdate error: " + e.Message);
            }
        }

        public void StopUpdate()
        {
            try
            {
                if (_update_manager != null)
                {
                    _update_manager.Close();
                    _update_manager = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StopUpdate error: " + e.Message);
            }
        }

        private void StartCheckPlayer()
        {
            try
            {
                StopCheckPlayer();
                checkPlayerStatus = new CheckPlayerStatus(this);
                checkPlayerStatus.startTimer();
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StartCheckPlayer error: " + e.Message);
            }
        }

        private void StopCheckPlayer()
        {
            try
            {
                if (checkPlayerStatus != null)
                {
                    checkPlayerStatus.Dispose();
                    checkPlayerStatus = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StopCheckPlayer error: " + e.Message);
            }
        }

        private void StartDisplayManager()
        {
            try
            {
                StopDisplayManager();
                displayManager = new DisplayManager(this);
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StartDisplayManager error: " + e.Message);
            }
        }

        private void StopDisplayManager()
        {
            try
            {
                if (displayManager != null)
                {
                    displayManager.Dispose();
                    displayManager = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StopDisplayManager error: " + e.Message);
            }
        }

        /// <summary>
        /// Asks the display manager to re-evaluate the display state now; it does nothing before
        /// StartDisplayManager or after StopDisplayManager.
        /// </summary>
        public void StartSchedule()
        {
            try
            {
                if (displayManager != null)
                {
                    displayManager.checkDisplay(null);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]StartSchedule error: " + e.Message);
            }
        }

        /// <summary>
        /// Each Stop method catches its own errors, so one failing service does not keep the later
        /// ones from stopping.
        /// </summary>
        private void CloseAllThreads()
        {
            StopTcpServer();
            StopBroadcast();
            StopResourceManager();
            StopUpdate();
            StopCheckPlayer();
            StopDisplayManager();
        }

        private void timerHot_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hook callback for every global mouse event; isHookBusy drops events that arrive while a
        /// previous one is still being handled.
        /// </summary>
        public void MouseMoved(object sender, MouseEventArgs e)
        {
            if (isHookBusy)
            {
                return;
            }
            isHookBusy = true;
            // A click is passed to the player window as "sBramero|mouse_click". hasShowDialog is
            // set around the send so that a dialog cannot open while it is in progress.
            if (e.Clicks > 0 && !hasShowDialog)
            {
                hasShowDialog = true;
                AppUtil.sendFormMessage("Bramero Player", "sBramero|mouse_click");
                hasShowDialog = false;
            }
            isHookBusy = false;
        }

        /// <summary>
        /// Global hotkeys with Ctrl: 1 exits everything, 2 exits the player, 4 opens the system
        /// dialog, 5 opens the player info dialog and 6 opens the port dialog; the digit row,
        /// numpad and F keys are equivalent, and 3 is ignored.
        /// </summary>
        public void MyKeyDown(object sender, KeyEventArgs e)
        {
            if (isHookBusy)
            {
                return;
            }
            isHookBusy = true;
            try
            {
                // GetAsyncKeyState is non-zero when Ctrl is down now or was pressed since the last
                // query, so either case counts as held.
                bool ctr_key_down = GetAsyncKeyState((int)Keys.ControlKey) != 0;
                switch (e.KeyCode)
                {
                    case Keys.D1:
                    case Keys.NumPad1:
                    case Keys.F1:
                        if (ctr_key_down)
                        {
                            ExitAll();
                        }
                        break;
                    case Keys.D2:
                    case Keys.NumPad2:
                    case Keys.F2:
                        if (ctr_key_down)
                        {
                            ExitPlayer();
                        }
                        break;
                    case Keys.D3:
                        break;
                    case Keys.NumPad3:
                        break;
                    case Keys.F3:
                        break;
                    case Keys.D4:
                    case Keys.NumPad4:
                    case Keys.F4:
                        if (ctr_key_down)
                        {
                            // The dialog keys only set a code and arm timerDlg, so the modal
                            // dialog opens outside the hook callback.
                            dlgIndex = 4;
                            timerDlg.Enabled = true;
                        }
                        break;
                    case Keys.D5:
                    case Keys.NumPad5:
                    case Keys.F5:
                         if (ctr_key_down)
                        {
                            dlgIndex = 5;
                            timerDlg.Enabled = true;
                        }
                        break;
                    case Keys.D6:
                    case Keys.NumPad6:
                    case Keys.F6:
                        if (ctr_key_down)
                        {
                            dlgIndex = 6;
                            timerDlg.Enabled = true;
                        }
                        break;
                }
            }
            catch { }
            // Reset outside the try so that an exception in a handler cannot leave later key
            // events blocked.
            isHookBusy = false;
        }

        /// <summary>
        /// Creates the hook if needed, starts it, subscribes the mouse and key handlers, and then
        /// moves the cursor to the top-right edge of the primary screen.
        /// </summary>
        private void startActHook()
        {
            try
            {
                if (actHook == null)
                {
                    actHook = new UserActivityHook();
                }
                actHook.Start();
                actHook.OnMouseActivity += new MouseEventHandler(this.MouseMoved);
                actHook.KeyDown += new KeyEventHandler(this.MyKeyDown);
                // x equals the screen width, so the pointer is placed at the right edge on the top
                // row.
                Point p = new Point(Screen.PrimaryScreen.Bounds.Width, 0);                
                Cursor.Position = p;
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]startActHook error: " + e.Message);
            }

        }

        /// <summary>
        /// Stops and releases the hook; called from Dispose, so global callbacks end when the form
        /// goes away.
        /// </summary>
        private void stopActHook()
        {
            {
                try
                {
                    if (actHook != null)
                    {
                        actHook.Stop();
                        actHook = null;
                    }
                }
                catch (Exception e)
                {
                    Logger.severe("[sBramero]stopActHook error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Disables itself first, so each request opens at most one dialog; a request that arrives
        /// while hasShowDialog is set is dropped, not queued.
        /// </summary>
        private void timerDlg_Tick(object sender, EventArgs e)
        {
            timerDlg.Enabled = false;
            if (hasShowDialog)
            {
                return;
            }
            // Stays set while the modal dialog is open, which also blocks click forwarding in
            // MouseMoved and the other menu dialogs.
            hasShowDialog = true;
            switch (dlgIndex)
            {

                case 1:
                    ExitAll();
                    break;
                case 2:
                    ExitPlayer();
                    break;
                case 4:
                    ShowSystemDialog();
                    break;
                case 5:
                    displayPlayerInfoDialog();
                    break;
                case 6:
                    ShowPortDialog();
                    break;
            }
            hasShowDialog = false;
        }

        /// <summary>
        /// Asks the window titled "Bramero Player" to exit; this form and its services keep
        /// running.
        /// </summary>
        private void ExitPlayer()
        {
            try
            {
                AppUtil.sendFormMessage("Bramero Player", "sBramero|exit");
            }
            catch (Exception e)
            {
                Logger.fine("[sBramero] ExitPlayer error: " + e.Message);
            }
        }

        /// <summary>
        /// Tells the player and the watcher to exit, then closes this form and ends the message
        /// loop.
        /// </summary>
        private void ExitAll()
        {
            bool sended = true;
            try
            {
                AppUtil.sendFormMessage("Bramero Player", "sBramero|exit");
                AppUtil.sendFormMessage("Bramero Watcher", "sBramero|exit");
                this.Close();
                Application.Exit();
            }
            catch (Exception)
            {
                sended = false;
            }
            // If sending or closing threw, waits 100 ms and tries closing again; Application.Exit
            // alone is the last fallback.
            if (!sended)
            {
                try
                {
                    Thread.Sleep(100);
                    this.Close();
                    Application.Exit();
                }
                catch
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// The field is not null only while the modal dialog is open; the TopMost off-then-on
        /// toggle in the else branch re-applies topmost ordering before BringToFront.
        /// </summary>
        private void displayPlayerInfoDialog()
        {
            try
            {
                if (playerInfoDialog == null)
                {
                    Logger.info("[Player]Show Player Info Dialog");
                    playerInfoDialog = new PlayerInfoDialog();
                    playerInfoDialog.TopMost = true;
                    playerInfoDialog.ShowDialog(this);
                    playerInfoDialog.Dispose();
                    playerInfoDialog = null;
                }
                else
                {
                    playerInfoDialog.TopMost = false;
                    playerInfoDialog.TopMost = true;
                    playerInfoDialog.BringToFront();
                }
            }
            catch { }
        }

        /// <summary>
        /// Fills the system dialog from CurrentPlayerInfo and shows it modally, then disposes it
        /// and clears the field.
        /// </summary>
        private void ShowSystemDialog()
        {
            try
            {
                if (systemForm == null)
                {
                    systemForm = new SystemForm();
                    systemForm.TopMost = true;
                    systemForm.textBoxComputerName.Text = CurrentPlayerInfo.ComputerName;
                    systemForm.textBoxIP.Text = CurrentPlayerInfo.IPAddress;
                    systemForm.textBox_port.Text = CurrentPlayerInfo.Port;
                    systemForm.textBoxMac.Text = CurrentPlayerInfo.MachineID;

                    systemForm.ShowDialog();
                    systemForm.Dispose();
                    systemForm = null;
                }
                else
                {
                    systemForm.TopMost = false;
                    systemForm.TopMost = true;
                    systemForm.BringToFront();
                }
            }
            catch (Exception e)
            {
                Logger.severe("[PlayerStart]Start check system error: " + e.Message);
            }
        }

        /// <summary>
        /// Shows the port dialog modally and, if the port was changed, tells the user with
        /// message10 that a restart is needed for it to take effect.
        /// </summary>
        private void ShowPortDialog()
        {
            try
            {
                if (_port_form == null)
                {
                    _port_form = new PortForm();
                    _port_form.TopMost = true;
                    _port_form.ShowDialog();
                    // IsChanged is read before Dispose, because the form is released on the next
                    // line.
                    _is_changed = _port_form.IsChanged;
                    _port_form.Dispose();
                    _port_form = null;
                    if (_is_changed)
                    {
                        MessageBox.Show(message10, "Bramero Player", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    _port_form.TopMost = false;
                    _port_form.TopMost = true;
                    _port_form.BringToFront();
                }
            }
            catch (Exception e)
            {
                Logger.severe("[PlayerStart]Start check system error: " + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Builds the registration record used for deactivation from the current player info,
        /// hardware and OS details and the stored activation key.
        /// </summary>
        public static RegisterInfo GetRegisterInfo()
        {
            // All 22 fields start empty; an exception part-way through leaves the remaining fields
            // empty, and the record is still returned.
            RegisterInfo ri = new RegisterInfo("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
            try
            {
                ri.MacAddress = CurrentPlayerInfo.MachineID;
                ri.HardDriveID = AppUtil.getDiskSerialNumber();
                ri.LanIP = CurrentPlayerInfo.IPAddress;
                ri.Port1 = CurrentPlayerInfo.Port;
                ri.Language = AppUtil.getSystemLanguage();
                ri.OS = AppUtil.getOSInfo().ToString();
                ri.SystemKey = RegisterUtil.ReadActivatedKeyReg(0);
                var license_infor = CurrentLicenseInfo;
                if (license_infor != null)
                {
                    // Without a license, the record reports "0" players and the standard edition.
                    ri.RemotePlayerNumber = license_infor.PlayerNumber.ToString();
                    ri.EditionVersion = license_infor.EditionVersion;
                }
                else
                {
                    ri.RemotePlayerNumber = "0";
                    ri.EditionVersion = LicenseUtil.STANDARD;
                }

            }
            catch{}
            return ri;
        }

        /// <summary>
        /// need_restart chooses the AppUtil.startPlayer overload that takes the restart flag; both
        /// overloads start VallaRen.exe from the application folder.
        /// </summary>
        public void startPlayer(bool need_restart)
        {
            if (need_restart)
            {
                AppUtil.startPlayer(true, AppUtil.GetAppPath() + "VallaRen.exe");
            }
            else
            {
                AppUtil.startPlayer(AppUtil.GetAppPath() + "VallaRen.exe");
            }
        }

        /// <summary>
        /// Same exit message as ExitPlayer, but without a catch, so any send error reaches the
        /// caller.
        /// </summary>
        public void stopPlayer()
        {
            AppUtil.sendFormMessage("Bramero Player", "sBramero|exit");
        }

        /// <summary>
        /// Public entry point for display power; from another thread it queues the work with
        /// BeginInvoke and returns at once, and exceptions are swallowed.
        /// </summary>
        public void setDisplayPower(bool on)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(delegateSingleThreadedSetDisplayPower, new object[] { on });
                }
                else
                {
                    singleThreadedSetDisplayPower(on);
                }
            }
            catch { }
        }

        /// <summary>
        /// DISPLAY_ON is set before acting, so getStatus reports the requested state even if the
        /// power call below throws.
        /// </summary>
        public void singleThreadedSetDisplayPower(bool on)
        {
            try
            {
                DISPLAY_ON = on;
                if (on)
                {
                    // Power on starts the player before switching the display on; power off stops
                    // the player before switching the display off.
                    startPlayer(false);
                    DisplayControl.powerOn(this);
                }
                else
                {
                    stopPlayer();
                    DisplayControl.powerOff(this);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[sBramero]singleThreadedSetDisplayPower error: " + e.Message);
            }
        }

        /// <summary>
        /// Always leaves a manager in place; when the file "rs232/&lt;rs232Type&gt;.xml" exists
        /// under the application path, for example rs232/abc.xml for type "abc", a fresh manager
        /// reads it and takes its COM port from the rs232Port setting.
        /// </summary>
        public void StartRS232()
        {
            try
            {
                StopRS232();
                rs232manager = new RS232.Manager("");
                String type_name = XMLSettings.readString("rs232Type");
                String config_file_name = AppUtil.GetAppPath() + "rs232/" + type_name + ".xml";
                if (File.Exists(config_file_name))
                {
                    rs232manager = new RS232.Manager("");
                    rs232manager.Read(config_file_name);                    
                    rs232manager.RS232_COM_PORT = XMLSettings.readString("rs232Port");
                }
            }
            catch { }
        }

        public void StopRS232()
        {
            try
            {
                if (rs232manager != null)
                {
                    rs232manager.Dispose();
                    rs232manager = null;
                }
            }
            catch { }
        }
        /// <summary>
        /// Exposes the current RS232 manager to other classes; it is null after StopRS232 or if
        /// StartRS232 failed before creating one.
        /// </summary>
        public RS232.Manager RS232_MANAGER
        {
            get
            {
                return rs232manager;
            }
            set
            {
                rs232manager = value;
            }

        }

        #region Variables for Monitoring
        public string debugMode;
        #endregion

        /// <summary>
        /// Static so that the static getStatus can read it; only singleThreadedSetDisplayPower
        /// writes it in this class.
        /// </summary>
        public static bool DISPLAY_ON = false;
        /// <summary>
        /// Set once in ServerForm_Load so the start sequence cannot run a second time.
        /// </summary>
        private bool hasStarted = false;
        public DisplayManager displayManager;
        private RS232.Manager rs232manager;
        public UserActivityHook actHook;
        /// <summary>
        /// Re-entry guard shared by MouseMoved and MyKeyDown.
        /// </summary>
        private bool isHookBusy = false;
        /// <summary>
        /// Pending dialog code read by timerDlg_Tick: 1 exits everything, 2 exits the player, 4
        /// opens the system dialog, 5 the player info dialog, 6 the port dialog.
        /// </summary>
        private int dlgIndex = 0;
        /// <summary>
        /// Public guard shared by every dialog path; while it is set, new dialog requests and click
        /// forwarding are skipped.
        /// </summary>
        public bool hasShowDialog = false;

        /// <summary>
        /// Win32 call used by MyKeyDown to test whether Ctrl is held during a hooked key press.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false)]
        public static extern int GetAsyncKeyState(int vKey);

        public PlayerInfoDialog playerInfoDialog = null;
        /// <summary>
        /// Combines the power state with the display_power setting: DISPLAY_ON true with the
        /// setting "ON" gives "running/force on", and DISPLAY_ON false with no setting gives
        /// "idle".
        /// </summary>
        public static String getStatus()
        {
            String result = "unknown";
            String power_on_off = XMLSettings.readString("display_power");
            // A missing setting is treated as empty, and the comparison is case-insensitive
            // because the value is lowercased first.
            if (power_on_off != null)
            {
                power_on_off = power_on_off.ToLower();
            }
            else
            {
                power_on_off = "";
            }


            if (power_on_off.Equals("on"))
            {
                power_on_off = "/force on";
            }
            else if (power_on_off.Equals("off"))
            {
                power_on_off = "/force off";
            }
            else
            {
                // Any value other than on or off adds no suffix.
                power_on_off = "";
            }

            if (DISPLAY_ON)
            {
                result = "running" + power_on_off;
            }
            else
            {
                result = "idle" + power_on_off;
            }
            return result;
        }

    }
}
