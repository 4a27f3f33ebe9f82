/*
 * A hidden tray window that hosts the sBramero watchdog and the power-off scheduler, shows their
 * status lines, and receives WM_COPYDATA messages from other processes. Timer threads post text
 * through AddMessage, which hands it to the UI thread with BeginInvoke. Messages from sBramero
 * arrive in DefWndProc and are passed on to CheckSBrameroStatus. Messages are '|'-separated:
 * "sBramero|check|text" records a probe reply, "sBramero|close" records a close notice, and
 * "sBramero|exit" or "player|exit" closes the watcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Threading;

using com.bramero.logging;
using com.bramero.util;

namespace com.bramero.watcher
{
	public class WatcherForm : Form
	{
		/// <summary>
		/// The Win32 message by which another process passes a COPYDATASTRUCT to this window.
		/// </summary>
		private const int WM_COPYDATA = 0x4A;
		string receivedMessage = "";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox richTextBoxMessage;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.Timer timerReboot;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;

        private CheckSBrameroStatus checkSBramero;
        private PowerOff powerOff;

        /// <summary>
        /// The last reply text that was logged. A reply is logged only when it differs from this,
        /// so a status that does not change is not written to the log on every tick.
        /// </summary>
        private string lastStatusString = "";


		/// <summary>
		/// Stops the watchdog's timers and probe thread before the designer components are
		/// disposed. This runs whether or not disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			disposeCheckStatus();       
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WatcherForm));
            this.richTextBoxMessage = new System.Windows.Forms.RichTextBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerReboot = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // richTextBoxMessage
            // 
            this.richTextBoxMessage.BackColor = System.Drawing.Color.White;
            this.richTextBoxMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxMessage.Location = new System.Drawing.Point(0, 0);
            this.richTextBoxMessage.Name = "richTextBoxMessage";
            this.richTextBoxMessage.ReadOnly = true;
            this.richTextBoxMessage.Size = new System.Drawing.Size(595, 150);
            this.richTextBoxMessage.TabIndex = 0;
            this.richTextBoxMessage.Text = "";
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "AlnoNor";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(97, 26);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(96, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // WatcherForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(595, 150);
            this.Controls.Add(this.richTextBoxMessage);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WatcherForm";
            // sBramero replies to its probe and sends its exit by this window title.
            this.Text = "Bramero Watcher";
            this.Load += new System.EventHandler(this.WatcherForm_Load);
            this.Resize += new System.EventHandler(this.WatcherForm_Resize);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion


		public WatcherForm()
		{
			InitializeComponent();
            // The delegate must exist before any AddMessage call; those calls start only once the
            // timers begin in WatcherForm_Load.
            delegateSingleThreadedMessage = new DelegateSingleThreadedMessage( addMessage );

            this.WindowState = FormWindowState.Minimized;
            this.Hide();

            initWatcher();   
		}


		#region WatcherForm functions
        /// <summary>
        /// Creates both workers but starts neither; their timers start in WatcherForm_Load. This
        /// runs on the UI thread, so errors go to addMessage directly.
        /// </summary>
        private void initWatcher()
        {
			Logger.watcher ("++++++++++++++++++++++++++++++++++++");
            Logger.watcher ("[Watcher]WATCHER STARTING ... ");

            try
            {               
                checkSBramero = new CheckSBrameroStatus(this);

                powerOff = new PowerOff();
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]initWatcher error: " + ex.Message);                
                addMessage ("[Watcher]initWatcher error: " + ex.Message);
            }
        }

        private void disposeCheckStatus()
        {
            try
            {
                if (checkSBramero != null)
                {
                    checkSBramero.Dispose();
                    checkSBramero = null; 
                }   
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]disposeCheckStatus error: " + ex.Message);
                addMessage ("[Watcher]disposeCheckStatus error: " + ex.Message);
            }
        }

        DelegateSingleThreadedMessage delegateSingleThreadedMessage;

        /// <summary>
        /// Called from timer and probe threads. BeginInvoke queues addMessage onto the UI thread
        /// and returns without waiting, and it needs the window handle to exist.
        /// </summary>
        public void AddMessage(string mess)
        {
            this.BeginInvoke(delegateSingleThreadedMessage, new object[] { mess });
        }


        /// <summary>
        /// Ignores null or empty text and clears the box for "empty". Any other text gets a
        /// trailing newline and is appended after the local long-time string, so "sBramero is
        /// killed" shows as one timestamped line.
        /// </summary>
        private void addMessage(string mess)
        {
            if (mess != null && mess != "")
            {
                if (mess.Equals("empty"))
                {
                    this.richTextBoxMessage.Text = "";
                    return;
                }

                if (!mess.EndsWith("\n"))
                {
                    mess = mess + '\n';
                }

                richTextBoxMessage.Text = richTextBoxMessage.Text + DateTime.Now.ToLongTimeString() + " " + mess;
            }
        }        

        #endregion


		#region XP tray icon suport 
		/// <summary>
		/// Minimizing hides the window, so it is reached only through the tray icon.
		/// </summary>
		private void WatcherForm_Resize(object sender, System.EventArgs e)
		{
			if (this.WindowState == FormWindowState.Minimized)
			{
                this.Hide();
			}
		}

		/// <summary>
		/// The timers start here rather than in the constructor, so their first callbacks come
		/// after the window handle exists. If initWatcher failed, checkSBramero is null and the
		/// exception is logged here. powerOff is then never started either, because it comes
		/// second.
		/// </summary>
		private void WatcherForm_Load(object sender, EventArgs e)
		{
	        WindowState = FormWindowState.Minimized;
            this.Hide();

            try
            {
                checkSBramero.startTimer();

                powerOff.startTimer();
            }
            catch (Exception ex)
            {
                Logger.watcher("[Watcher]WatcherForm_Load error:" + ex.Message);
            }
		}

        /// <summary>
        /// Double-clicking the tray icon shows the window again and restores it from minimized.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, System.EventArgs e)
        {
            this.Show();
            WindowState = FormWindowState.Normal;
        }

        private void MinimizeInTray()
        {
            WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Logger.watcher("[Watcher]WATCHER exiting.");
            Logger.watcher("++++++++++++++++++++++++++++++++++++");
     
            base.OnClosing(e);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();             
            Application.Exit();
        }

		#endregion


        /// <summary>
        /// Handles WM_COPYDATA here and passes every other message to the base. GetLParam copies
        /// the sender's COPYDATASTRUCT out of lParam, and its lpData string is then split on '|'.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {         
            switch (m.Msg)
            {
                case WM_COPYDATA:
                    AppUtil.COPYDATASTRUCT dataStruct = new AppUtil.COPYDATASTRUCT();
                    Type dataType = dataStruct.GetType();
                    dataStruct = (AppUtil.COPYDATASTRUCT)m.GetLParam(dataType);
                    receivedMessage = dataStruct.lpData;
                    if (receivedMessage != null && receivedMessage != "")
                    {
                        // Messages from sBramero or player need at least a second part, and
                        // "check" needs a third part carrying the reply text.
                        string[] paras = receivedMessage.Split('|');
                        switch (paras[0])
                        {
                            case "sBramero":
                                switch (paras[1])
                                {
                                    case "check":
                                        // The reply text must be stored before getSBrameroResponse
                                        // is called. That call cancels the pending timeout and
                                        // resets both failure counters.
                                        checkSBramero.receiveSBrameroText = paras[2];
                                        checkSBramero.getSBrameroResponse();

                                        if (lastStatusString != paras[2])
                                        {
                                            lastStatusString = paras[2];
                                            Logger.watcher ("[sBramero]" + paras[2]);
                                        }                                        

                                        // The box is cleared so that only the latest reply is
                                        // shown.
                                        richTextBoxMessage.Text = "";
                                        addMessage(paras[2]);
                                        break;
                                    case "close":
                                        // A close notice counts as a reply: the pending timeout is
                                        // cancelled and both failure counters are cleared.
                                        checkSBramero.receiveSBrameroText = "sBramero has been closed.";
                                        checkSBramero.getSBrameroResponse();

                                        lastStatusString = "sBramero has been closed.";
                                        Logger.watcher ("[Watcher]" + lastStatusString);

                                        addMessage (lastStatusString);
                                        break;
                                    case "exit":
                                        this.Close();
                                        
                                        Application.Exit();
                                        break;

                                }
                                break;

                            case "player":
                                switch (paras[1])
                                {
                                    case "exit":
                                        this.Close();
                                        
                                        Application.Exit();
                                        break;
                                }
                                break;

                            // WM_COPYDATA messages with any other sender go to the base; an
                            // unknown command under a known sender is dropped.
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
    }
}
