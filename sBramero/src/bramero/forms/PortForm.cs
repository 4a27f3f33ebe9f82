using System;
using System.Windows.Forms;
using com.bramero.util;

namespace com.bramero.forms
{
    /// <summary>
    /// "Change Default Port": edits the player_port setting that TcpServer listens on. IsChanged
    /// tells the caller that a new port was saved; it is used after the next start.
    /// </summary>
    public class PortForm : Form
    {
        private Label labelPort;
        private TextBox textBoxPort;
        private Button buttonOK;
        private Button buttonCancel;
        private bool _is_changed = false;

        public bool IsChanged
        {
            get
            {
                return _is_changed;
            }
        }

        public PortForm()
        {
            InitializeComponent();
            textBoxPort.Text = XMLSettings.readString("player_port");
        }

        private void InitializeComponent()
        {
            this.labelPort = new Label();
            this.textBoxPort = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelPort
            // 
            this.labelPort.Location = new System.Drawing.Point(12, 18);
            this.labelPort.Size = new System.Drawing.Size(90, 20);
            this.labelPort.Text = "Default Port:";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new System.Drawing.Point(104, 15);
            this.textBoxPort.Size = new System.Drawing.Size(150, 22);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(88, 56);
            this.buttonOK.Size = new System.Drawing.Size(80, 26);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(174, 56);
            this.buttonCancel.Size = new System.Drawing.Size(80, 26);
            this.buttonCancel.Text = "Cancel";
            // 
            // PortForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(270, 96);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Change Default Port";
            this.ResumeLayout(false);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            int port;
            String text = textBoxPort.Text.Trim();
            // TryParse rejects non-numbers. The range check keeps the port within 1 to 65535.
            if (!int.TryParse(text, out port) || port <= 0 || port > 65535)
            {
                MessageBox.Show("Please enter a port from 1 to 65535.", "Bramero Player", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only a text that differs is written. IsChanged takes the write's result, so it stays
            // false if saving fails. "080" differs from "80" and is saved.
            if (text != XMLSettings.readString("player_port"))
            {
                _is_changed = XMLSettings.writeString("player_port", text);
            }
            // OK closes the form even when nothing changed; the caller checks IsChanged.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
