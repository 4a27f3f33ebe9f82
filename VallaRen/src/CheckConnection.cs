using System;
using System.Threading;
using com.bramero.util;
using com.bramero.logging;

namespace com.bramero
{
    /// <summary>
    /// Checks the server connection once a minute and keeps the result in
    /// player.SERVER_CONNECTION_OK, which browser slides read to show their offline image. The
    /// server is the "bramero_server_url" setting, as HTTPFileUtil reads it.
    /// </summary>
    public class CheckConnection
    {
        private Player player;
        private Timer checkTimer;
        private int busy = 0;

        public CheckConnection(Player p)
        {
            player = p;
            checkTimer = new Timer(new TimerCallback(check), null, 0, 60 * 1000);
        }

        private void check(Object stateInfo)
        {
            // A slow check is not run twice at once.
            if (Interlocked.Exchange(ref busy, 1) == 1)
                return;
            try
            {
                bool ok = HTTPFileUtil.checkBrameroServerConnectionByHttpRequest();
                if (ok != player.SERVER_CONNECTION_OK)
                {
                    Logger.info("[CheckConnection]Server connection " + (ok ? "is back" : "lost"));
                }
                player.SERVER_CONNECTION_OK = ok;
            }
            catch (Exception e)
            {
                Logger.fine("[CheckConnection]check error: " + e.Message);
            }
            finally
            {
                busy = 0;
            }
        }

        public void Dispose()
        {
            if (checkTimer != null)
            {
                checkTimer.Dispose();
                checkTimer = null;
            }
        }
    }
}
