/*
 * A borderless form hosts a Flash ActiveX control and plays a movie named on a pipe-separated
 * command line. The constructor parses the parent handle, size, template, movie path, base and
 * flash vars into fields, reparents the window when asked, and creates the control. The Load
 * handler then applies the size, and loads the movie only if its file exists.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using AxShockwaveFlashObjects;

namespace com.valrono.bramero {
	public partial class ScrollerForm : Form {
		#region IMPORTS

		[DllImport("user32.dll", EntryPoint = "SetParent")]
		public static extern int SetParent(int child, int parent);

		#endregion


		#region CONSTANTS
		private const int WM_COPYDATA = 74;

		#endregion


		#region VARIABLES

		int width = 1024;
		int height = 70;

		int hand = 0;
		int x = 0;
		int y = 0;

		string template = "";
		string playerKey = "";
		Boolean badFile = true;

		AxShockwaveFlashObjects.AxShockwaveFlash axFlashObj;
		String moviePath;
		String flashBase;
		String flashVars;

		string ReceiveMess = "";

		#endregion

		public ScrollerForm() {
			InitializeComponent();
		}

		public ScrollerForm(String[] agrs) {
			InitializeComponent();

			// Get command line
			string cmdLine = Environment.CommandLine;
			// trim off exe name
			int lastP = cmdLine.LastIndexOf(".exe");
			// Skips the four characters of ".exe" plus one more, such as a closing quote, so the
			// remaining text starts at the first separator.
			string exeLine = cmdLine.Substring(lastP + 5);
			// parse out prameters
			char[] sep = { '|' };
			string[] exeLineParts = exeLine.Split(sep);

			// Index 0 is the text before the first '|', so values sit at 1 to 7, as in "
			// |0|1024|70|t|m.swf|b|v"; with fewer parts the defaults stay and moviePath is null.
			if (exeLineParts.Length >= 8) {
				// set window parent - can be 0 for new window
				hand = int.Parse(exeLineParts[1]);
				if (hand != 0) {
					try {
						SetParent(this.Handle.ToInt32(), hand);
					} catch (TypeLoadException) {
						// Mono has no user32 SetParent: the window stays top-level.
					}
				}

				// set window size and position
				width = int.Parse(exeLineParts[2]);
				height = int.Parse(exeLineParts[3]);
				template = exeLineParts[4];
				moviePath = exeLineParts[5];
				flashBase = exeLineParts[6];
				flashVars = exeLineParts[7];

				// The values run together without separators, for example "m.swf00102470", since x
				// and y stay 0.
				this.Text = moviePath + x + y + width + height;
			}

			initFlash();
		}

		private void initFlash() {
			try {
				axFlashObj = new AxShockwaveFlashObjects.AxShockwaveFlash();
				axFlashObj.BeginInit();
				axFlashObj.Enabled = true;
				axFlashObj.Visible = true;
				axFlashObj.Location = new System.Drawing.Point(0, 0);
				axFlashObj.Name = "axFlashObj";
				axFlashObj.TabIndex = 0;
				Controls.Add(axFlashObj);
				axFlashObj.EndInit();
				// The form has its designer size here; Load resizes the control after setting the
				// parsed bounds.
				axFlashObj.Width = this.Width;
				axFlashObj.Height = this.Height;
				axFlashObj.Base = flashBase;
				axFlashObj.FlashVars = flashVars;
				ResumeLayout();
			} catch {
				this.Dispose();
				throw;
			}
		}

		private void ScrollerForm_Load(object sender, EventArgs e) {
			this.Visible = true;
			axFlashObj.Visible = true;
			this.Bounds = new Rectangle(x, y, width, height);
			axFlashObj.Width = this.Width;
			axFlashObj.Height = this.Height;
			axFlashObj.FlashVars = flashVars;
			if (File.Exists(moviePath)) {
				axFlashObj.Base = flashBase;
				axFlashObj.FlashVars = flashVars;
				axFlashObj.LoadMovie(0, moviePath);
				// IndexOf must be above 0, so a path that begins with "/as3_" does not count.
				if (template.StartsWith("as3_")||moviePath.IndexOf("/as3_")>0) {
					axFlashObj.CallFunction(flashVars);
				}
			}
		}
	}
}
