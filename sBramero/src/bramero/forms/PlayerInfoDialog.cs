using System;
using System.Windows.Forms;

namespace com.bramero.forms
{
    /// <summary>
    /// Player information (Ctrl+5): what this player tells the publisher about itself.
    /// </summary>
    public class PlayerInfoDialog : Form
    {
        private TextBox textBoxInfo;
        private Button buttonOK;

        /// <summary>
        /// The text is built once, so the dialog must be reopened to show a newer status or
        /// address.
        /// </summary>
        public PlayerInfoDialog()
        {
            InitializeComponent();
            textBoxInfo.Text = "Machine ID: " + sBramero.CurrentPlayerInfo.MachineID + Environment.NewLine
                + "Computer Name: " + sBramero.CurrentPlayerInfo.ComputerName + Environment.NewLine
                + "IP Address: " + sBramero.CurrentPlayerInfo.IPAddress + Environment.NewLine
                + "Port: " + sBramero.CurrentPlayerInfo.Port + Environment.NewLine
                + "Version: " + sBramero.CurrentPlayerInfo.CurrentVersion + Environment.NewLine
                + "Activated: " + sBramero.CurrentPlayerInfo.Activated + Environment.NewLine
                + "Status: " + sBramero.getStatus();
        }

        private void InitializeComponent()
        {
            this.textBoxInfo = new TextBox();
            this.buttonOK = new Button();
            this.SuspendLayout();
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Location = new System.Drawing.Point(12, 12);
            this.textBoxInfo.Multiline = true;
            this.textBoxInfo.ReadOnly = true;
            this.textBoxInfo.Size = new System.Drawing.Size(356, 130);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(288, 152);
            this.buttonOK.Size = new System.Drawing.Size(80, 26);
            this.buttonOK.Text = "OK";
            // 
            // PlayerInfoDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(380, 190);
            this.Controls.Add(this.textBoxInfo);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PlayerInfoDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Player Information";
            this.ResumeLayout(false);
        }
    }
}
