using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;



using com.bramero.logging;
using com.bramero.util;
using com.bramero.forms;

namespace com.bramero.threads
{
    /// <summary>
    /// Listens for a control connection and serves only one client at a time.
    /// </summary>
    public class TcpServer
    {

        public sBramero serverForm;

        public IPAddress ip;

        private TcpListener listener;

        private Thread serverThread;

        /// <summary>
        /// Tried in order when the configured port cannot be opened; if none works, port 0 lets the
        /// system choose.
        /// </summary>
        private int[] defaultPorts = { 4040, 6060, 10100, 20200, 40400 };

        public bool gotError = false;

        public PlayerTCPClient playerTCPClient = null;


         public TcpServer(sBramero serverform)
        {
            try
            {
                serverForm = serverform;

            }
            catch (Exception)
            {
                gotError = true;
            }

        }

        /// <summary>
        /// start a listening thread for a player who can connect with server through tcp
        /// </summary>
        public void StartListen()
        {
                       

            try
            {
                serverThread = new Thread(new ThreadStart(this.Run));
                serverThread.Start();
            }
            catch { }

        }

        public void Stoplisten()
        {
 
            try
            {
                if (playerTCPClient != null)
                {
                    playerTCPClient.CloseListen();
                    playerTCPClient = null;
                }

                if (serverThread != null)
                {
                    serverThread.Abort();
                    serverThread = null;
                }

                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }

            }
            catch (Exception e)
            {
                Logger.connect("Stop error: " + e.Message);
                Logger.severe("Stop error: " + e.Message);
            }
        }


        private void Run()
        {
            try
            {
                sBramero.CurrentPlayerInfo.IPAddress = AppUtil.getIPAddress();
                ip = IPAddress.Any;

                String strPort;
                try
                {
                    strPort = XMLSettings.readString("player_port");
                    // Empty, non-positive or unparsable settings all fall back to port 2020.
                    if (String.IsNullOrEmpty(strPort))
                    {
                        sBramero.CurrentPlayerInfo.Port = "2020";
                    }
                    else if (int.Parse(strPort) <= 0)
                    {
                        sBramero.CurrentPlayerInfo.Port = "2020";
                    }
                    else
                    {
                        sBramero.CurrentPlayerInfo.Port = strPort;
                    }

                }
                catch
                {
                    sBramero.CurrentPlayerInfo.Port = "2020";
                }




                bool tryDefault = false;
                try
                {
                    Logger.connect("[Tcp Server]Start Listen ... " + sBramero.CurrentPlayerInfo.IPAddress + ":" + sBramero.CurrentPlayerInfo.Port);

                    listener = new TcpListener(ip, int.Parse(sBramero.CurrentPlayerInfo.Port));
                    Thread.Sleep(1000);
                    listener.Start();

                }
                catch (Exception te)
                {
                    Logger.connect("[Tcp Server]Start Listen error..." + te.Message + ". Will try other ports");
                    Logger.severe("[Tcp Server]Start Listen error..." + te.Message + ". Will try other ports");
                    tryDefault = true;
                }


                int index = 0;
                while (tryDefault && index < defaultPorts.Length)
                {
                    try
                    {

                        // Cleared before each attempt and set again only on failure, so the loop
                        // ends on the first port that starts.
                        tryDefault = false;
                        Thread.Sleep(1000);
                        Logger.connect("[Tcp Server]Start Listen ... " + sBramero.CurrentPlayerInfo.IPAddress + ":" + defaultPorts[index]);

                        listener = new TcpListener(ip, defaultPorts[index]);
                        listener.Start();
                        

                    }
                    catch (Exception te)
                    {
                        Logger.connect("[Tcp Server]Start Listen error..." + defaultPorts[index] + ": " + te.Message);
                        Logger.severe("[Tcp Server]Start Listen error..." + defaultPorts[index] + ": " + te.Message);
                        tryDefault = true;
                        index++;
                    }
                }

                // Reached only when every default port failed; port 0 then binds any free port.
                if (index >= defaultPorts.Length)
                {
                    try
                    {
                        tryDefault = false;
                        Thread.Sleep(1000);
                        Logger.connect("[Tcp Server]Start Listen ... " + sBramero.CurrentPlayerInfo.IPAddress + ":" + 0);

                        listener = new TcpListener(ip, 0);
                        listener.Start();
                     

                    }
                    catch (Exception te)
                    {
                        Logger.connect("[Tcp Server]Start Listen error..." + te.Message);
                        Logger.severe("[Tcp Server]Start Listen error..." + te.Message);
                        tryDefault = true;
                    }
                }

                if (tryDefault)
                {
                    gotError = true;
                    Logger.connect("[Tcp Server]Can not Start Tcp Listener");
                    Logger.severe("[Tcp Server]Can not Start Tcp Listener");
                }
                else
                {
                    System.Net.IPEndPoint ipLocal = listener.LocalEndpoint as System.Net.IPEndPoint;
                    // The port actually bound is recorded so the reported port matches even after
                    // fallback or port 0.
                    sBramero.CurrentPlayerInfo.Port = ipLocal.Port.ToString();

                    Thread.Sleep(2000);

                    while (true)
                    {
                        TcpClient newConnection = listener.AcceptTcpClient();

                        // A further connection is closed while a client is active; a new one is
                        // accepted only once the current client has not started or has been
                        // dropped.
                        if (playerTCPClient == null || !playerTCPClient.hasStarted)
                        {
                            Logger.connect("[Tcp Server]Get new connection.");
                            playerTCPClient = new PlayerTCPClient(this, newConnection);

                            if (!playerTCPClient.StartRead())
                            {
                                // A client that cannot start reading is closed and cleared so the
                                // next connection can take its place.
                                playerTCPClient.CloseListen();
                                playerTCPClient = null;
                            }
                        }
                        else
                        {
                            newConnection.Close();
                            newConnection = null;
                        }

                    }
                }

            }
            catch (Exception)
            {
                gotError = false;
            }
        }

        public void SendAgentMsg(string msg)
        {
            try
            {
                // Nothing is sent when no client is connected.
                if (String.IsNullOrEmpty(msg) || playerTCPClient == null)
                    return;

                playerTCPClient.SendAgentMsg(msg);
            }
            catch
            {
            }
        }
    }
}
