// Stand-in for the Flash Player ActiveX control (AxShockwaveFlashObjects.AxShockwaveFlash), a
// renderer that these machines lack and that is not rebuilt. It is an empty control that shows
// nothing: it takes the calls of 002 Player and 003 ScrollerForm and keeps what it is handed.
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control, ISupportInitialize
    {
        private Hashtable variables = new Hashtable();

        public string Movie { get; set; }

        public string Base { get; set; }

        public string FlashVars { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        // Layer 0 holds the main movie.
        public void LoadMovie(int layer, string url)
        {
            if (layer == 0)
            {
                Movie = url;
            }
        }

        public void SetVariable(string name, string value)
        {
            variables[name] = value;
        }

        // No movie runs here to answer an ExternalInterface call.
        public string CallFunction(string request)
        {
            return null;
        }
    }
}
