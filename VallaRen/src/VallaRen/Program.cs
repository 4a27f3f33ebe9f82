/*
 * Starts the player application. Both unhandled-exception events are routed to the logger before
 * any form exists, then visual styles are set. A Player form built from the command-line arguments
 * runs only when AppUtil.PrevInstance() returns false. Exceptions escaping the message loop are
 * logged, after which Main returns and the process exits.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using com.bramero.logging;
using com.bramero.util;

namespace VallaRen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //add for log unhandle exceptions  
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // Application.ThreadException only sees exceptions raised on the UI message loop; this
            // handler receives those thrown on any other thread.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Application.EnableVisualStyles();
            // This must run before the first window is created, which is why it sits ahead of
            // Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                //Check previous instance
                if (!AppUtil.PrevInstance()) //non-exist
                {                    
                    Application.Run(new com.bramero.Player(args));
                }
            }
            catch (ExecutionEngineException e)
            {
                Logger.throwing(e);
                //Will Shutdown now
            }
            catch (Exception e)
            {
                Logger.throwing(e);
            }
        }

        static public void Application_ThreadException(Object sender, ThreadExceptionEventArgs e)
        {
            Logger.severe("[PLAYER]ThreadException");
            Logger.throwing(e.Exception);
        }

        static public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs arg)
        {
            Logger.severe("[PLAYER]UnhandledException");
            Logger.throwing((Exception)arg.ExceptionObject);
        }
    }
}
