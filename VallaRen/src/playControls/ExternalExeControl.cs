/*
 * Hosts an external helper program inside a Windows Forms control. startToPlay launches an
 * executable from the application folder and passes it this control's window handle, and
 * stopPlaying ends it. The executable name chosen at start decides both the argument format and
 * how the program is stopped, so start must come before stop. Dispose calls stopPlaying first, so
 * the helper is ended along with the control.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Collections;

using com.bramero.logging;
using com.bramero.util;

/// <summary>
///ex) 
///<slide id="9" duration="2" transition="vs0">
///  <coordinates />
///  <trackfile logged="true" filesize="3454398" position="13">
///  	<location>file://C:/MediaPack/MediaPack1.zip</location>
///  </trackfile>
///  <bramero_exe_path>BrameroTVTuner.exe</bramero_exe_path>
///  <args>
///  	<arg0>TVTuner</arg0>
///  </args>
///</slide>
/// </summary>


namespace com.bramero.playControls
{
    public class ExternalExeControl : UserControl
    {

        private System.ComponentModel.IContainer components;

        private string brameroExeName;
        private Process brameroExeProc;
        private Player player;

        /// <summary>
        /// Process id of the started helper. It is 0 until a start and is set to -1 after a kill,
        /// so a second stop does not look the process up again.
        /// </summary>
        private int brameroExeID;

        protected override void Dispose(bool disposing)
        {
            stopPlaying();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ExternalExeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ExternalExeControl";
            this.Size = new System.Drawing.Size(428, 342);
            this.ResumeLayout(false);
        }

        public ExternalExeControl(Player player)
        {
            this.player = player;
            InitializeComponent();
        }

        /// <summary>
        /// args[0] is the executable name and args[1] is extra argument text. With fewer than two
        /// entries nothing starts and false is returned; a failed launch is logged and also returns
        /// false.
        /// </summary>
        public bool startToPlay(ArrayList args)
        {
            try
            {
                if (args.Count > 1)
                {
                    brameroExeName = args[0].ToString();
                    playExternalExe(args[1].ToString());
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.severe("[ExternalExeControl]startToPlay:" + e.Message);
                return false;
            }
        }

        private void playExternalExe(string args1)
        {
            string args = "";

            /*
             * E3D and QuickTime can have this arguments, 
             * but other external exes can't have these arguments
             */
            if ((brameroExeName == "BrameroScroller")
                || (brameroExeName == "BrameroQuickTime")
                || (brameroExeName == "BrameroE3D")
                )
            {
                // These three helpers get a pipe-separated string with handle, width and height.
                // args1 is appended as is, so it must carry its own leading separator. Example:
                // handle 1234, size 428x342 and args1 "|x" give "bramero|1234|428|342|x".
                args =
                        "bramero|" +
                        this.Handle.ToInt32().ToString() + "|" +
                        this.Width + "|" +
                        this.Height + args1;
            }
            else
            {
                // Other helpers get space-separated text with only the handle, e.g. "bramero 1234
                // abc".
                args =
                        "bramero " +
                        this.Handle.ToInt32().ToString() + " " +
                        args1;
            }
            Logger.fine("[ExternalExeControl]playExternalExe args=" + args);

            string appPath = AppUtil.GetAppPath();
            string exePath = appPath + brameroExeName;
            // Programs are named without ".exe", which only Windows adds by itself.
            if (!File.Exists(exePath) && File.Exists(exePath + ".exe"))
            {
                exePath += ".exe";
            }
            // Rejects a name that resolves outside the application folder, such as one containing
            // "..\". The exception is caught in startToPlay, which then returns false.
            if (!isInsideFolder(appPath, exePath))
            {
                throw new ArgumentException("Executable is outside the application folder: " + brameroExeName);
            }
            
            brameroExeProc =
                System.Diagnostics.Process.Start(
                    exePath,
                    args);
            brameroExeID = brameroExeProc.Id;
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires the file path to start with the base
        /// path, ignoring case, and to be strictly longer, so the folder itself does not count. An
        /// empty base resolves to the current directory.
        /// </summary>
        private static bool isInsideFolder(string basePath, string filePath)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string fullFile = Path.GetFullPath(filePath);
            return fullFile.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase)
                && fullFile.Length > fullBase.Length;
        }

        public void stopPlaying()
        {
            try
            {
                //Because of process holding, let kill explicitly.
                if ((brameroExeName == "BrameroScroller")
                    || brameroExeName.Equals("BrameroTVTuner")
                    || (brameroExeName == "BrameroQuickTime")
                    || (brameroExeName == "BrameroE3D")
                    )
                {
                    // Skipped when no process was started or it was already killed. Waiting after
                    // the kill makes sure the process has exited before the id is cleared.
                    if (brameroExeID > 0)
                    {
                        Process brameroExeProc2 = Process.GetProcessById(brameroExeID);
                        if (brameroExeProc2 != null)
                        {
                            brameroExeProc2.Kill();
                            brameroExeProc2.WaitForExit();
                            brameroExeID = -1;
                        }
                    }
                }
                else
                {
                    // Other helpers are asked to close themselves by a message to their form,
                    // named by the executable name; no process is killed here.
                    AppUtil.sendFormMessage(brameroExeName, "close");
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ExternalExeControl]3 stopPlaying: " + brameroExeName + " " +  e.Message);
            }
        }
    }
}
