using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace com.bramero
{
	/// <summary>
	/// Listens for one UDP datagram on port 9050 per timer firing, starts the player when a fresh
	/// sync command arrives, then re-arms its own one-shot timer.
	/// </summary>
	public class BroadcastReceiver
	{
        private Player player;
        private Timer listenerTimer;
        private string lastSyncCmd = "none";

		public BroadcastReceiver(Player p)
		{
			player=p;

            TimerCallback myDelegate = new TimerCallback(this.init);
            long myInitialTime = 500; //500 milliseconds
            // A period of -1 fires once; every branch of init re-arms the timer with Change, so
            // listening never stops.
            long myRecurringInterval = -1;//milliseconds, -1= fire once                       
            listenerTimer = new Timer(myDelegate, null, myInitialTime, myRecurringInterval);  
		}

        public void init(Object stateInfo)
        {
            Socket newsock = null;
            try
            {
                newsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 9050);
                newsock.Bind(ipep);
                
                EndPoint Remote = ipep;

                logging.Logger.sync("Ready to receive sync...");
                byte[] data = new byte[1024];
                // Blocks the timer thread until a datagram arrives; anything past 1024 bytes is
                // not read.
                int recv = newsock.ReceiveFrom(data, ref Remote);                
                string stringData = System.Text.Encoding.ASCII.GetString(data, 0, recv);
                string ipAddress = Remote.ToString();

                // The message is "command@ticks". Without "@" the ticks stay MinValue and the
                // delay stays 0, so the age check passes. A non-numeric tick part throws, and the
                // catch re-listens after 10 ms.
                string[] cmdSegs = stringData.Split("@".ToCharArray());
                string cmd = cmdSegs[0];
                string stringTime = null;
                long ticks = DateTime.MinValue.Ticks;
                if (cmdSegs.Length > 1)
                {
                    stringTime = cmdSegs[1];
                    if (stringTime != null)
                    {
                        ticks = Int64.Parse(stringTime);
                    }
                }

                long currentTicks = DateTime.Now.Ticks;
                long delayInSecs = 0L;
                long timeBuffer = 10L;

                if (DateTime.MinValue.Ticks != ticks)
                {
                    // Example: sent 30 s ago gives 30, which is over the 10 s buffer, so it is
                    // ignored. Ticks later than the local clock give a negative delay, which
                    // passes.
                    delayInSecs = (currentTicks - ticks) / TimeSpan.TicksPerSecond;
                }

                DateTime sentTime = new DateTime(ticks);
                string displayStringSentTime = sentTime.ToString("yyyyMMdd") + " " + sentTime.ToString("HH:mm:ss.fffffffK");

                string syncCommand = util.XMLSettings.readString("sync_command");

                logging.Logger.fine("[BroadcastReceiver]received cmd=" + stringData + ", sync cmd=" + syncCommand);
                // A message identical to the last accepted one is ignored, so a repeated broadcast
                // with the same ticks syncs only once.
                if (syncCommand != null && stringData != null && stringData.StartsWith(syncCommand) && !stringData.Equals(lastSyncCmd) && delayInSecs <= timeBuffer)
                {
                    player.SELF_SYNC_DONE = true;
                    logging.Logger.sync("[RECV SYNC]" + stringData + " sent@" + displayStringSentTime + "...do sync");
                    lastSyncCmd = stringData;
                    player.startPlayer();

                    newsock.Close();
                    // After a sync, waits 19 s before binding the port again.
                    listenerTimer.Change(19000, -1);
                }
                else
                {
                    newsock.Close();
                    listenerTimer.Change(10, -1);
                    logging.Logger.sync("[BroadcastReceiver]ignore sync: " + stringData + " sent@" + displayStringSentTime+" last sync cmd="+ lastSyncCmd);
                }
            }
            catch (Exception ex)
            {
                if (newsock != null)
                {
                    newsock.Close();
                }
                listenerTimer.Change(10, -1);
                logging.Logger.info("[BroadcastReceiver]" + ex.Message);
            }
        }		
	}
}
