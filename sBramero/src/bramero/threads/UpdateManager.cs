using System;
using System.Threading;
using com.bramero.logging;
using System.IO;
using com.bramero.util;
using System.Windows.Forms;
namespace com.bramero.threads
{
    public class UpdateManager
    {
        private Thread updateThread;
        private Version newestVersion;
        private Version requiredVersion;
        private string zipUrl;
        private string updateDir;
        private string appDir;

        public UpdateManager()
        {
            appDir = AppUtil.GetAppPath();
            updateDir = appDir + "update_zip/";
        }

        /// <summary>
        /// Starts the UpdateManager thread.
        /// </summary>
        public void Start()
        {
            updateThread = new Thread(new ThreadStart(Run));
            updateThread.Start();
        }

        /// <summary>
        /// Closes the UpdateManager.  This will terminate 
        /// the thread if it has not already completed.
        /// </summary>
        public void Close()
        {
            if (updateThread != null)
            {
                updateThread.Abort();
                updateThread = null;
            }
        }

        /// <summary>
        /// Method used by the thread.  Should not be called explicitly.
        /// </summary>
        public void Run()
        {
            try
            {
                string srcName = updateDir + "update.zip";
                string dstName = updateDir + "update/";
                UnZipClass.UnZip(srcName, dstName);
                Logger.info("***NEW VERSION UPDATE: unzip done " + srcName);
                Thread.Sleep(500);

                FileUtil.DeleteFile(srcName);
                Logger.info("***NEW VERSION UPDATE: zip delete done " + srcName);
            
                string exePath = dstName + "VallaRenUpdater.exe";
                if (File.Exists(exePath))
                {
                    Logger.info("***NEW VERSION UPDATE: exePath found " + exePath);
                    AppUtil.startApp(exePath);
                    Logger.info("***NEW VERSION UPDATE: start process done " + exePath);
                    Application.Exit();
                }

            }
            catch (Exception e)
            {
                Logger.info("***NEW VERSION UPDATE ERROR***");
                Logger.severe("[UpdateManager]runUpdate ERROR: " + e.Message);
            }
        }

    }
}
