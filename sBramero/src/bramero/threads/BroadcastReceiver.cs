using System;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;
using com.bramero.logging;
using com.bramero.util;
using com.bramero.forms;

namespace com.bramero.threads
{
	/// <summary>
	/// Answers "LE2" UDP discovery datagrams with this player's details, handling one datagram per
	/// timer callback.
	/// </summary>
	public class BroadcastReceiver //Listener for autodiscovery to cs broadcast packet
	{
		private Timer listenerTimer = null;
		
        private UdpClient client = new UdpClient();
		
        string lastSyncCmd = "none";
		
		int broadcastReceivePort = 9051;
		
        int broadcastSendPort    = 9050;
		
        #region BroadcastReceiver()
		public BroadcastReceiver()
		{
			TimerCallback listenerDelegate = new TimerCallback(init);
			long dueTime = 500;
			// Period -1 makes the timer one-shot. init re-arms it after each datagram, so a
			// blocking receive never overlaps another callback.
			long interval = -1;
			listenerTimer = new Timer(listenerDelegate, null, dueTime, interval);
			
			//GET BROADCAST RECEIVE PORT
			this.broadcastReceivePort = XMLSettings.readInt("broadcast_receive_port");
			// Setting values of zero or below fall back to the defaults, here and for the send
			// port.
			if (this.broadcastReceivePort <= 0)
			{
				this.broadcastReceivePort = 9051;
			}
			
			//GET BROADCAST SEND PORT
			this.broadcastSendPort = XMLSettings.readInt("broadcast_send_port");
			if (this.broadcastSendPort <= 0)
			{
				this.broadcastSendPort = 9050;
			}
		}
		#endregion
		
		#region init()
		public void init(object stateInfo)
		{
			try 
			{
				//GENERAL UDP SOCKET
				System.Net.Sockets.Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				
				try
				{
                //LISTENING ENDPOINT
				IPEndPoint ipLocal = new IPEndPoint(IPAddress.Any, this.broadcastSendPort);
				
                //BIND TO LISTENING ENDPOINT
				listener.Bind(ipLocal);
				
                //CONVERT IP FROM IPEndPoint TO ENDPOINT
				EndPoint ipRemote = ipLocal;
				
                byte[] data = new byte[1024];
				
                //RECEIVE BROADCAST REQ FROM CMS
				int iRx = listener.ReceiveFrom (data, ref ipRemote);
				
				
                //DECODE DATA IN ASCII FORMAT
				string cmd = Encoding.ASCII.GetString(data, 0, iRx);
				
                string sendData = null;
                IPEndPoint RemoteEndPointNew = null;

                // Only "LE2" gets a reply, and only once both IP address and port are known.
                if (cmd == "LE2" && sBramero.CurrentPlayerInfo != null)
                {
                    if (!string.IsNullOrEmpty(sBramero.CurrentPlayerInfo.IPAddress) && !string.IsNullOrEmpty(sBramero.CurrentPlayerInfo.Port))
                    {
                        RemoteEndPointNew = new IPEndPoint(((System.Net.IPEndPoint)ipRemote).Address, broadcastReceivePort);
                        // Reply:
                        // LE2|MachineID|ComputerName|Port|CurrentVersion|Activated|ActivateKey|status,
                        // encoded as UTF-8 while the request is decoded as ASCII.
                        sendData = cmd + "|" +
                            sBramero.CurrentPlayerInfo.MachineID + "|" +
                            sBramero.CurrentPlayerInfo.ComputerName + "|" +
                            sBramero.CurrentPlayerInfo.Port + "|" +
                            sBramero.CurrentPlayerInfo.CurrentVersion + "|" +
                            sBramero.CurrentPlayerInfo.Activated + "|" +
                            sBramero.CurrentPlayerInfo.ActivateKey + "|" +
                            sBramero.getStatus();
                    }
                }

				if (sendData != null)
                {
					Logger.fine("Start to broadcast. " + sendData);
					byte[] Text = Encoding.UTF8.GetBytes(sendData);
					client.Send(Text, Text.Length, RemoteEndPointNew);
				}
				}
				finally
				{
				// Closed on every pass so the port can be bound again on the next callback.
				listener.Close();
				}
				
				listenerTimer.Change(5000, -1);
			}
			catch (Exception e) 
			{
				if (listenerTimer != null)
				{
					Logger.severe("[BroadcastReceiver] error: " + e.Message);
					// Errors retry after 10 ms. After Dispose the null field stops this re-arm,
					// including when the success-path Change throws into this catch.
					listenerTimer.Change(10, -1);
				}
			}
		}
		#endregion
			
		#region Dispose()
		public void Dispose()
		{
			if (listenerTimer != null)
			{
				listenerTimer.Dispose();
				listenerTimer = null;
			}
		}
		#endregion
	}
}
