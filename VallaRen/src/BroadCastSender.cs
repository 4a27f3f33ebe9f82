/*
 * Sends a single UDP broadcast datagram carrying a short text command to a fixed port on the local
 * subnet. The command text and the target address are fields with public get/set properties, so
 * callers can change them before calling sendSync. Each call opens, uses and closes its own
 * socket.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

using com.bramero.logging;

namespace com.bramero
{
    /// <summary>
    /// This program is used to send broadcast massage on the local network subnet.
    /// </summary>
    public class BroadcastSender
    {
        #region Local Variables

        

        /// <summary>
        /// Command text sent as the datagram payload; it is encoded as ASCII, so any non-ASCII
        /// character would go out as '?'.
        /// </summary>
        private string syncCommmad   = "SYNC1";
        private string broadcastAddress = "192.168.0.255";  

        #endregion

        #region Constructor
        public BroadcastSender()
        {       
        }
        #endregion

        #region Properties

        public string SYNC_COMMAND
        {
            get { return syncCommmad; }
            set { syncCommmad = value; }
        }

        public string BROADCAST_ADDRESS
        {
            get { return broadcastAddress; }
            set { broadcastAddress = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Send SYNCRONIZE command in the UDP datagram message.
        /// </summary>
        /// <returns></returns>
        public bool sendSync()
        {
            try
            {
                //Creating a new sender end point
                Socket newsock = new Socket(AddressFamily.InterNetwork, 
                    SocketType.Dgram, ProtocolType.Udp);

                //The endpoint is the broadcast address
                IPEndPoint ipep = new 
                    IPEndPoint(IPAddress.Parse(broadcastAddress), 9050);
                    
                String data = Dns.GetHostName();

                Byte[] buffer = Encoding.ASCII.GetBytes(syncCommmad);

                // A datagram socket refuses to send to a broadcast address unless this option is
                // enabled first, so it must come before SendTo.
                newsock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                Logger.sync("[SEND SYNC]" + syncCommmad);
                newsock.SendTo(buffer, ipep);
                newsock.Close();

                return true;
            }
            catch (Exception e)
            {
                // Any failure, including an address in BROADCAST_ADDRESS that cannot be parsed,
                // ends here and reaches the caller only as false.
                Logger.info("[SEND SYNC]Error " + e.Message);
                return false;
            }
        }
        #endregion
    }
}
