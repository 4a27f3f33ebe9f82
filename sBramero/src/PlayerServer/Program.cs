using System;
using System.Windows.Forms;
using System.Diagnostics;

using com.bramero.forms;
using com.bramero.util;

namespace PlayerServer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // Another running copy with the same process name makes this one exit at once.
                if (AppUtil.PrevInstance())
                {
                    return;
                }
                else
                {
                    // Any exception leaving Run is swallowed, so the program ends without a
                    // message.
                    Application.Run(new sBramero(args));
                }
            }
            catch (ExecutionEngineException) { }
            catch (Exception) { }
        }

        /// <summary>
        /// The list includes this process, so a count above one means another copy is running.
        /// </summary>
        public static bool PrevInstance()
        { 
            System.Diagnostics.Process[] procs = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (procs != null && procs.Length > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
