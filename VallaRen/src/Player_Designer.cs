/*
 * Designer half of the Player form: creates six timers and a hidden red activation label, wires
 * each timer's Tick handler, and makes the form borderless, maximized and centred. Only
 * timerTopMost starts enabled, ticking every 60 seconds.
 */
namespace com.bramero
{
    partial class Player
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timerWinProc;
        private System.Windows.Forms.Timer timerSplash;
        private System.Windows.Forms.Timer timerEvent;
        private System.Windows.Forms.Timer timerTopMost;
        private System.Windows.Forms.Label labelActivation;
        private System.Windows.Forms.Timer timerStopEvent;
        private System.Windows.Forms.Timer timerActivate;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Player));
            this.timerWinProc = new System.Windows.Forms.Timer(this.components);
            this.timerSplash = new System.Windows.Forms.Timer(this.components);
            this.timerEvent = new System.Windows.Forms.Timer(this.components);
            this.timerTopMost = new System.Windows.Forms.Timer(this.components);
            this.labelActivation = new System.Windows.Forms.Label();
            this.timerStopEvent = new System.Windows.Forms.Timer(this.components);
            this.timerActivate = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerWinProc
            // 
            this.timerWinProc.Interval = 10;
            this.timerWinProc.Tick += new System.EventHandler(this.timerWinProc_Tick);
            // 
            // timerSplash
            // 
            this.timerSplash.Interval = 1000;
            this.timerSplash.Tick += new System.EventHandler(this.timerSplash_Tick);
            // 
            // timerEvent
            // 
            this.timerEvent.Interval = 20000;
            this.timerEvent.Tick += new System.EventHandler(this.timerEvent_Tick);
            // 
            // timerTopMost
            // 
            this.timerTopMost.Enabled = true;
            this.timerTopMost.Interval = 60000;
            this.timerTopMost.Tick += new System.EventHandler(this.timerTopMost_Tick);
            // 
            // labelActivation
            // 
            this.labelActivation.BackColor = System.Drawing.Color.Transparent;
            this.labelActivation.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelActivation.ForeColor = System.Drawing.Color.Red;
            this.labelActivation.Location = new System.Drawing.Point(12, 9);
            this.labelActivation.Name = "labelActivation";
            this.labelActivation.Size = new System.Drawing.Size(461, 20);
            this.labelActivation.TabIndex = 1;
            this.labelActivation.Text = "Your Bramero software has not been activated, please activate.";
            this.labelActivation.Visible = false;
            // 
            // timerStopEvent
            // 
            this.timerStopEvent.Interval = 1000;
            this.timerStopEvent.Tick += new System.EventHandler(this.timerStopEvent_Tick);
            // 
            // timerActivate
            // 
            this.timerActivate.Interval = 30000;
            this.timerActivate.Tick += new System.EventHandler(this.timerActivate_Tick);
            // 
            // Player
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(487, 356);
            this.Controls.Add(this.labelActivation);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Player";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Player";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);

        }
    }
}
