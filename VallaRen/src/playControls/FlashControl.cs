using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using com.bramero.logging;

namespace com.bramero.playControls
{
    /// <summary>
    /// The Flash player of FormControls: hosts a Flash control and plays the movie the slides
    /// hand it as (movie path, base folder, FlashVars, template).
    /// </summary>
    public class FlashControl : UserControl
    {
        private Player player;
        private AxShockwaveFlashObjects.AxShockwaveFlash flash;

        public FlashControl(Player player)
        {
            this.player = player;
            this.BackColor = Color.Transparent;
        }

        public bool startToPlay(ArrayList args)
        {
            try
            {
                // args[0] must be the movie path. A missing file returns false before any control
                // is created.
                string moviePath = args[0].ToString();
                if (!File.Exists(moviePath))
                {
                    Logger.warning("[FlashControl]movie not found: " + moviePath);
                    return false;
                }
                flash = new AxShockwaveFlashObjects.AxShockwaveFlash();
                // The control is added to Controls between BeginInit and EndInit, before any Flash
                // property is set.
                flash.BeginInit();
                flash.Enabled = true;
                flash.Location = new Point(0, 0);
                flash.Dock = DockStyle.Fill;
                flash.Name = "flash";
                this.Controls.Add(flash);
                flash.EndInit();
                if (args.Count > 1 && args[1] != null)
                    flash.Base = args[1].ToString();
                if (args.Count > 2 && args[2] != null)
                    flash.FlashVars = args[2].ToString();
                // Movie is assigned last so Base and FlashVars are already set when it loads.
                flash.Movie = moviePath;
                flash.Visible = true;
                Logger.fine("[FlashControl]play movie " + moviePath);
                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[FlashControl]startToPlay:" + e.Message);
                return false;
            }
        }

        public void stopPlaying()
        {
            if (flash != null)
            {
                // Safe to call repeatedly; does nothing once flash is null.
                this.Controls.Remove(flash);
                flash.Dispose();
                flash = null;
            }
        }

        /// <summary>
        /// Hands the template's variables to its callTemplate function.
        /// </summary>
        public void callTemplate(string variables)
        {
            // Escape keeps <, > and & in the variables from breaking the invoke XML.
            CallFunction("<invoke name=\"callTemplate\" returntype=\"xml\"><arguments><string>" + System.Security.SecurityElement.Escape(variables) + "</string></arguments></invoke>");
        }

        public string CallFunction(string request)
        {
            // Returns null when no movie has been started or after stopPlaying.
            if (flash == null)
                return null;
            return flash.CallFunction(request);
        }
    }
}
