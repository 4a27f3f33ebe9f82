using System;
using System.Windows.Forms;

namespace com.bramero.forms
{
    /// <summary>
    /// "Check System": shows the computer name, IP address, port and machine ID that sBramero
    /// fills in before showing it.
    /// </summary>
    public class SystemForm : Form
    {
        public TextBox textBoxComputerName;
        public TextBox textBoxIP;
        public TextBox textBox_port;
        public TextBox textBoxMac;
        private Button buttonOK;

        public SystemForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.textBoxComputerName = new TextBox();
            this.textBoxIP = new TextBox();
            this.textBox_port = new TextBox();
            this.textBoxMac = new TextBox();
            this.buttonOK = new Button();
            this.SuspendLayout();
            AddRow("Computer Name:", this.textBoxComputerName, 0);
            AddRow("IP Address:", this.textBoxIP, 1);
            AddRow("Port:", this.textBox_port, 2);
            AddRow("Machine ID:", this.textBoxMac, 3);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(284, 150);
            this.buttonOK.Size = new System.Drawing.Size(80, 26);
            this.buttonOK.Text = "OK";
            // 
            // SystemForm
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(380, 190);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Check System";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Rows are 32 px apart, each box 3 px above its label: row 3 puts the label at y=114 and
        /// the box at y=111, above the OK button at y=150.
        /// </summary>
        private void AddRow(string caption, TextBox box, int row)
        {
            Label label = new Label();
            label.Text = caption;
            label.Location = new System.Drawing.Point(12, 18 + row * 32);
            label.Size = new System.Drawing.Size(110, 20);
            box.ReadOnly = true;
            box.Location = new System.Drawing.Point(124, 15 + row * 32);
            box.Size = new System.Drawing.Size(240, 22);
            this.Controls.Add(label);
            this.Controls.Add(box);
        }
    }
}
