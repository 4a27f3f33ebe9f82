using System;
using System.Windows.Forms;

namespace BrameroScroller {
	static class Program {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// The constructor parses Environment.CommandLine itself, so args only selects this
			// overload.
			Application.Run(new com.valrono.bramero.ScrollerForm(args));
		}
	}
}
