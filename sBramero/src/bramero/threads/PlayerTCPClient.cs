using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Collections;
using System.Threading;
using System.IO;
using System.Web;
using com.bramero.util;
using com.bramero.reporting;
using com.bramero.logging;
using com.bramero.feeds;
using com.bramero.forms;
using com.bramero.objects;
using System.Reflection;

namespace com.bramero.threads
{
    /// <summary>
    /// One publisher connection: reads requests, runs them and writes replies on the same stream.
    /// Two request families share it: API1 (byte 2 is API_VERSION1, command in byte 3) and the
    /// agent API (byte 3 is API_VERSION, command in byte 2). Agent commands are forwarded to the
    /// player process and answered later through SendAgentMsg.
    /// </summary>
    public class PlayerTCPClient
    {
        /// <summary>
        /// Requests and responses carry the same two header bytes; only the command id tells them
        /// apart.
        /// </summary>
        public const int HEADER_REQUEST1 = 32;  // 0x20
        public const int HEADER_REQUEST2 = 32;  // 0x20
        public const int HEADER_RESPONSE1 = 32; // 0x20
        public const int HEADER_RESPONSE2 = 32; // 0x20
        public const int API_VERSION = 1;
        /// <summary>
        /// Each response id is its request id plus 128, e.g. 2 gives 130. API1 ids sit in byte 3
        /// and agent ids in byte 2, so values such as 4 and 19 appear in both lists.
        /// </summary>
        public const int MSG_ACTIVE_CONTENT_REQUEST = 1;
        public const int MSG_ACTIVE_CONTENT_RESPONSE = 129;
        public const int MSG_STATE_CHANGE_REQUEST = 2;
        public const int MSG_STATE_CHANGE_RESPONSE = 130;


        /// <summary>
        /// Byte 2 of every API1 message. It equals the agent play/stop id 33; see OnRead for which
        /// path wins.
        /// </summary>
        public const int API_VERSION1 = 33;
        public const int MSG_LOGIN_REQUEST = 1;
        public const int MSG_LOGIN_RESPONSE = 129;
        public const int MSG_LOGOUT_REQUEST = 2;
        public const int MSG_CHANGE_PASSCODE_REQUEST = 3;
        public const int MSG_CHANGE_PASSCODE_RESPONSE = 131;
        public const int MSG_REBOOT_SYSTEM_REQUEST = 4;
        public const int MSG_RESTART_PLAYER_REQUEST = 5;
        public const int MSG_RESTART_SHOW_REQUEST = 6;
        public const int MSG_GET_ACTIVATE_INFO_REQUEST = 7;
        public const int MSG_GET_ACTIVATE_INFO_RESPONSE = 135;
        public const int MSG_SAVE_ACTIVATE_INFO_REQUEST = 8;
        public const int MSG_CHECK_FILE_INFO_REQUEST = 9;
        public const int MSG_CHECK_FILE_INFO_RESPONSE = 137;
        /// <summary>
        /// Used in both directions: the publisher sends files to this player, and during
        /// application restore this player sends a file back with the same ids.
        /// </summary>
        public const int MSG_SEND_FILE_REQUEST = 10;
        public const int MSG_SEND_FILE_RESPONSE = 138;
        public const int MSG_PUBLISH_PLAYER_REQUEST = 11;
        public const int MSG_CHECK_VERSION_REQUEST = 12;
        public const int MSG_CHECK_VERSION_RESPONSE = 140;
        public const int MSG_UPDATE_PLAYER_REQUEST = 13;
        public const int MSG_SHOW_HIDDEN_REQUEST = 14;
        public const int MSG_SHOW_HIDDEN_RESPONSE = 142;
        public const int MSG_RS232_COMMAND_REQUEST = 15;
        public const int MSG_RS232_COMMAND_RESPONSE = 143;
        public const int MSG_PLAYER_KEY_REQUEST = 16;
        public const int MSG_PLAYER_KEY_RESPONSE = 144;
        public const int MSG_PLAYER_STATUS_REQUEST = 17;
        public const int MSG_PLAYER_STATUS_RESPONSE = 145;
        public const int MSG_SET_DISPLAY_REQUEST = 18;
        public const int MSG_SET_DISPLAY_RESPONSE = 146;
        public const int MSG_DEACTIVATE_PLAYER_REQUEST = 19;
        public const int MSG_DEACTIVATE_PLAYER_RESPONSE = 147;
        public const int MSG_CHECK_PLAYER_APPLICATION_REQUEST = 20;
        public const int MSG_CHECK_PLAYER_APPLICATION_RESPONSE = 148;
        public const int MSG_RESTORE_PLAYER_APPLICATION_REQUEST = 21;
        public const int MSG_RESTORE_PLAYER_APPLICATION_RESPONSE = 149;

        public const int MSG_RE_SEND_REQUEST = 64;
        /// <summary>
        /// Both the outgoing resend request and the incoming one use this id; on receipt,
        /// _last_request is replayed.
        /// </summary>
        public const int MSG_RE_SEND_RESPONSE = 192;

        /// <summary>
        /// Sent every second while an application export runs; incoming wait messages are accepted
        /// and ignored, even before login.
        /// </summary>
        public const int MSG_WAIT_REQUEST = 65;
        public const int MSG_WAIT_RESPONSE = 193;

        public const int ERROR0 = 0;
        public const int ERROR1 = 1;

        public const int STATE0 = 0;
        public const int STATE1 = 1;

        /// <summary>
        /// File kinds in check-file messages: CheckReceiveFile maps 0 to 6 to target folders, and 7
        /// is the application export this player sends.
        /// </summary>
        public const int FILE0 = 0;
        public const int FILE1 = 1;
        public const int FILE2 = 2;
        public const int FILE3 = 3;
        public const int FILE4 = 4;
        public const int FILE5 = 5;
        public const int FILE6 = 6;
        public const int FILE7 = 7;

        private const string CMD_SHOW_HIDDEN = "show_hidden";

        //Use for Agent
        private const int AGENT_HEADER_REQUEST1 = 160;  // 0xA0
        private const int AGENT_HEADER_REQUEST2 = 243;  // 0xF3
        private const int AGENT_HEADER_RESPONSE1 = 95;  // 0x5F
        private const int AGENT_HEADER_RESPONSE2 = 12;  // 0x0C

        private const int AGENT_API_VERSION = 2;
        /// <summary>
        /// Result byte of an agent reply when the player process gave no answer.
        /// </summary>
        private const int ERROR_NO_RESPONSE = 255;  // 0xFF
        private const int STATE2 = 2;

        private const int MSG_SEND_TRIGGER_EXIT_REQUEST = 19;  // 0x13
        private const int MSG_SEND_TRIGGER_EXIT_RESPONSE = 147;  // 0x93

        private const int MSG_SEND_TRIGGER_PLAY_STOP_REQUEST = 33;  // 0x21
        private const int MSG_SEND_TRIGGER_PLAY_STOP_RESPONSE = 161;  // 0xA1

        private const int MSG_SEND_TEXT_OVERLAY_REQUEST = 34;  // 0x22
        private const int MSG_SEND_TEXT_OVERLAY_RESPONSE = 162;  // 0xA2

        private const int MSG_TEXT_OVERLAY_EXIT_REQUEST = 35;
        private const int MSG_TEXT_OVERLAY_EXIT_RESPONSE = 163;

        private const int MSG_GET_LAYOUT_REQUEST = 36;
        private const int MSG_GET_LAYOUT_RESPONSE = 164;

        private const int MSG_GET_MAIN_ZONE_REQUEST = 37;
        private const int MSG_GET_MAIN_ZONE_RESPONSE = 165;

        private const int MSG_GET_ACTIVE_CONTENT_REMAIN_TIME_REQUEST = 38;
        private const int MSG_GET_ACTIVE_CONTENT_REMAIN_TIME_RESPONSE = 166;

        private const int MSG_GET_TOP_MOST_REQUEST = 39;
        private const int MSG_SET_TOP_MOST_REQUEST = 40;
        private const int MSG_TOP_MOST_RESPONSE = 168;

        private const int MSG_GET_TRIGGER_LAYER_REQUEST = 41;
        private const int MSG_GET_TRIGGER_LAYER_RESPONSE = 169;

        private const int MSG_NEW_SEND_TRIGGER_PLAY_STOP_REQUEST = 42;
        private const int MSG_NEW_SEND_TRIGGER_EXIT_REQUEST = 43;

        public const string CMD_ACTIVE_CONTENT = "get_active_content";
        public const string CMD_SEND_TRIGGER_PLAYER_STOP = "send_trigger_play_stop";
        public const string CMD_EXIT_TRIGGER = "exit_trigger";
        public const string CMD_SEND_TEXT_OVERLAY = "send_text_overlay";
        public const string CMD_EXIT_TEXT_OVERLAY = "exit_text_overlay";
        public const string CMD_GET_LAYOUT = "get_layout";
        public const string CMD_GET_MAIN_ZONE = "get_main_zone";
        public const string CMD_GET_ACTIVE_CONTENT_REMAIN_TIME = "get_active_content_remaining_time";

        public const string CMD_GET_TOP_MOST = "get_top_most";
        public const string CMD_SET_TOP_MOST = "set_top_most";

        public const string CMD_GET_TRIGGER_LAYER = "get_trigger_layer";

        public const string CMD_NEW_SEND_TRIGGER_PLAYER_STOP = "new_send_trigger_play_stop";
        public const string CMD_NEW_EXIT_TRIGGER = "new_exit_trigger";

        private const int MSG_PLAYER_NO_RESPONSE = 17;  // 0x11

        private const int MSG_AIM_TRIGGER_REQUEST = 44;
        private const int MSG_AIM_TRIGGER_RESPONSE = 172;

        private const int MSG_SKIP_REQUEST = 4;
        private const int MSG_SKIP_RESPONSE = 132;

        private const int MSG_TRIGGER_CONTENT_REQUEST = 45;
        private const int MSG_TRIGGER_CONTENT_RESPONSE = 173;

        private const int MSG_TRIGGER_MAIN_ZONE_REQUEST = 46;
        private const int MSG_TRIGGER_MAIN_ZONET_RESPONSE = 174;

        public const string CMD_AIM_TRIGGER = "aim_trigger";
        public const string CMD_TRIGGER_CONTENT = "trigger_content";
        public const string CMD_TRIGGER_MAIN_ZONE = "trigger_main_zone";
        private const string CMD_SKIP = "skip";

        /// <summary>
        /// Also the largest message a single read can take; see OnRead.
        /// </summary>
        private const int BufferSize = 2048;

        private int _current_request = 0;
        /// <summary>
        /// Set by VerifyAgentAPI so a no-response reply can carry the id of the pending answer.
        /// </summary>
        private int _current_response = 0;

        private Timer timerWait = null;

        public TcpClient _client;
        public NetworkStream _stream;
        private byte[] _buffer;
        private TcpServer tcpServer = null;
        protected string passcode;
        public bool hasStarted = false;
        public bool hasLogout = false;
        private string CACHE_TEMP;
        private string CACHE_ROOT;
        private string XML_PATH;
        private int _current_file_type;
        private string _current_file_path;
        private int errorNum = 0;
        private int resendNum = 0;
        /// <summary>
        /// Copy of the last message passed to CopyLastByte, replayed when the publisher asks for a
        /// resend.
        /// </summary>
        private byte[] _last_request = null;
        private Timer talkPlayerThreadTimer = null;
        private Thread playerThread = null;
        /// <summary>
        /// One stream shared by incoming and outgoing transfers; opening a new one closes any
        /// earlier one.
        /// </summary>
        private FileStream _fs = null;
        private string _current_send_file_path;
        private string _talk_player_command = "";
        private int _file_index = 0;
        /// <summary>
        /// Never reset; an instance lives for one connection.
        /// </summary>
        private bool _logged_in = false;
        public TcpClient TCPClient
        {
            get
            {
                return _client;
            }
        }
        public NetworkStream StreamToClient
        {
            get
            {
                return _stream;
            }
        }
        /// <summary>
        /// One instance per accepted TcpClient; the stream is taken here and kept until
        /// CloseListen.
        /// </summary>
        public PlayerTCPClient(TcpServer tcpServer,TcpClient client)
        {
            this.tcpServer = tcpServer;
            _client = client;
            _stream = client.GetStream();
            _buffer = new byte[BufferSize];
            CACHE_ROOT = AppUtil.GetAppPath() + "player_resources/";
            CACHE_TEMP = AppUtil.GetAppPath() + "player_tmp_resources/";
        }
        /// <summary>
        /// Blocks the caller until the first read completes; later reads are chained from OnRead.
        /// Returns false only when BeginRead itself fails.
        /// </summary>
        public bool StartRead()
        {
            try
            {
                hasStarted = true;
                AsyncCallback callback = new AsyncCallback(OnRead);
                IAsyncResult result = _stream.BeginRead(_buffer, 0,
                    BufferSize, callback, null);
                result.AsyncWaitHandle.WaitOne();
                return true;
            }
            catch (Exception error)
            {
                Logger.connect("[Tcp Client]StartRead error: " + error.Message);
                return false;
            }
        }
        /// <summary>
        /// Each resource is released once and its field cleared, so later calls from the read chain
        /// or the resend path do nothing further. Also stops any pending talk-player timer and
        /// thread.
        /// </summary>
        public void CloseListen()
        {
            try
            {
                hasStarted = false;
                if (_stream != null)
                {
                    _stream.Dispose();
                    _stream = null;
                }
                if (_client != null)
                {
                    _client.Close();
                    _client = null;
                }
                if (_fs != null)
                {
                    _fs.Close();
                    _fs.Dispose();
                    _fs = null;
                }
                DisposeTalkPlayerTimer();

            }
            catch (Exception error)
            {
                Logger.connect("[Tcp Client]CloseListen error: " + error.Message);
            }
        }
        /// <summary>
        /// Each completed read is treated as one whole message: a message split across reads, or
        /// longer than BufferSize, reaches VerifyAPI1 in pieces and fails its length check.
        /// </summary>
        private void OnRead(IAsyncResult ar)
        {
            int nBytes = 0;

            try
            {
                lock (_stream)
                {
                    nBytes = _stream.EndRead(ar);
                }

                //The stream has been closed
                if (nBytes == 0)
                {
                    // Zero bytes means the peer closed; after eleven such reads in a row the
                    // connection is closed.
                    errorNum++;
                }
                else
                {
                    errorNum = 0;

                    byte[] message = new byte[nBytes];
                    Array.Copy(_buffer, 0, message, 0, nBytes);
                    // Tested first, so a message whose byte 2 is 33 is handled as API1 even when
                    // byte 3 equals API_VERSION.
                    if (message != null && message.Length >= 3 && message[0] == HEADER_REQUEST1 && message[1] == HEADER_REQUEST2 && message[2] == API_VERSION1)
                    {
                        VerifyAPI1(message);    //API1
                    }
                    else if (message != null && message.Length >= 4 && message[0] == HEADER_REQUEST1 && message[1] == HEADER_REQUEST2 && message[3] == API_VERSION)
                    {
                        VerifyAgentAPI(message);
                    }
                    // Messages matching neither family are dropped without a reply.
                    Array.Clear(message, 0, message.Length);
                    message = null;
                    Array.Clear(_buffer, 0, _buffer.Length);
                    // Checked after the handler so its reply, such as a failed login, is written
                    // before the close.
                    if (hasLogout)
                    {
                        CloseListen();
                        return;
                    }
                }
                if (errorNum > 10)
                {
                    CloseListen();
                }
                else
                {
                    lock (_stream)
                    {
                        AsyncCallback callback = new AsyncCallback(OnRead);
                        StreamToClient.BeginRead(_buffer, 0, BufferSize, callback, null);
                    }
                }

            }
            catch
            {
                // Any failure, including EndRead on a stream already closed, ends the connection.
                CloseListen();
            }
        }
        /// <summary>
        /// Does nothing once CloseListen has cleared the stream; write errors are only logged.
        /// </summary>
        public void SendMsgToClient(byte[] buffer)
        {
            try
            {
                if(_stream != null && buffer != null)
                    _stream.Write(buffer, 0, buffer.Length);
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]SendMessageToClient error: " + error.Message);
            }
        }
        /// <summary>
        /// API1 layout: bytes 0 and 1 header, 2 API_VERSION1, 3 command id, 4 and 5 total length
        /// big-endian including these six bytes, payload from byte 6.
        /// </summary>
        private void VerifyAPI1(byte[] msg_buffer)
        {
            if (msg_buffer != null && msg_buffer.Length >= 6)
            {
                byte command_id = msg_buffer[3];
                int msg_length = GetMsgLengthFromByte(msg_buffer[4], msg_buffer[5]);
                
                // The declared length must equal the bytes received exactly; any mismatch asks for
                // a resend.
                if (msg_buffer.Length == msg_length)
                {
                    // A well-formed message resets the resend counter, even if it is then ignored
                    // below.
                    resendNum = 0;
                    // Before login only the key, login, version, resend and wait messages are
                    // handled; anything else is logged and dropped with no reply.
                    if (!_logged_in && command_id != MSG_PLAYER_KEY_REQUEST && command_id != MSG_LOGIN_REQUEST && command_id != MSG_CHECK_VERSION_REQUEST && command_id != MSG_RE_SEND_RESPONSE && command_id != MSG_WAIT_REQUEST && command_id != MSG_WAIT_RESPONSE)
                    {
                        Logger.connect("[Player Client]Command ignored before login: " + command_id.ToString());
                        return;
                    }
                    switch (command_id)
                    {
                        case MSG_PLAYER_KEY_REQUEST:
                            VerifyGetPlayerKey();
                            break;
                        case MSG_LOGIN_REQUEST:
                            VerifyLoginPlayer(msg_buffer);
                            break;
                        case MSG_CHANGE_PASSCODE_REQUEST:
                            VerifyChangePasscode(msg_buffer);
                            break;
                        case MSG_REBOOT_SYSTEM_REQUEST:
                            VerifyRebootSystem();
                            break;
                        case MSG_RESTART_PLAYER_REQUEST:
                            VerifyRestartPlayer();
                            break;
                        case MSG_RESTART_SHOW_REQUEST:
                            VerifyRestartShow();
                            break;
                        case MSG_GET_ACTIVATE_INFO_REQUEST:
                            VerifyGetActivateInfo();
                            break;
                        case MSG_SAVE_ACTIVATE_INFO_REQUEST:
                            VerifySaveActivateInfo(msg_buffer);
                            break;
                        case MSG_CHECK_FILE_INFO_REQUEST:
                            VerifyCheckReceiveFile(msg_buffer);
                            break;
                        case MSG_CHECK_FILE_INFO_RESPONSE:
                            VerifyCheckSendFile(msg_buffer);
                            break;
                        case MSG_SEND_FILE_REQUEST:
                            VerifySaveReceiveFile(msg_buffer);
                            break;
                        case MSG_SEND_FILE_RESPONSE:
                            VerifySaveSendFile(msg_buffer);
                            break;
                        case MSG_PUBLISH_PLAYER_REQUEST:
                            VerifyPublishPlayer();
                            break;
                        case MSG_CHECK_VERSION_REQUEST:
                            VerifyCheckVersion();
                            break;
                        case MSG_UPDATE_PLAYER_REQUEST:
                            VerifyUpdatePlayer();
                            break;
                        case MSG_SHOW_HIDDEN_REQUEST:
                            VerifyShowHidden(msg_buffer);
                            break;
                        case MSG_RS232_COMMAND_REQUEST:
                            VerifyRS232Command(msg_buffer);
                            break;
                        case MSG_PLAYER_STATUS_REQUEST:
                            VerifyGetPlayerStatus();
                            break;
                        case MSG_SET_DISPLAY_REQUEST:
                            VerifySetDisplay(msg_buffer);
                            break;
                        case MSG_DEACTIVATE_PLAYER_REQUEST:
                            VerifyDeactivatePlayer();
                            break;
                        case MSG_CHECK_PLAYER_APPLICATION_REQUEST:
                            VerifyCheckPlayerApplication();
                            break;
                        case MSG_RESTORE_PLAYER_APPLICATION_REQUEST:
                            VerifyRestorePlayerApplication(msg_buffer);
                            break;
                        case MSG_RE_SEND_RESPONSE:
                            ReSend();
                            break;
                        case MSG_WAIT_REQUEST:
                        case MSG_WAIT_RESPONSE:
                        default:
                            break;
                    }
                }
                else //Lose bytes, ask publhser to send content again
                {
                    // msg_length minus the bytes received; negative when more arrived than
                    // declared.
                    Logger.connect("[Player Client]Lose bytes: " + (msg_length - msg_buffer.Length).ToString() + " bytes, ask publisher to send again.");
                    ReSendRequest();
                }
            }
            else
            {
                Logger.connect("[Player Client]Get invalid command , ask publisher to send again.");
                ReSendRequest();
            }
        }
        /// <summary>
        /// Payload is the passcode in UTF-16LE from byte 6 to the end. An empty stored passcode
        /// falls back to the built-in default. A mismatch replies ERROR1 and the connection closes
        /// after the reply.
        /// </summary>
        private void VerifyLoginPlayer(byte[] msg_buffer)
        {

            int result = ERROR1;
            try
            {
                int passcode_length = msg_buffer.Length - 6;
                string player_passcode = Encoding.Unicode.GetString(msg_buffer, 6, passcode_length);
                string passcode = XMLSettings.readString("passcode");
                if (String.IsNullOrEmpty(passcode))
                {
                    passcode = "bramero";
                }
                if (player_passcode == passcode)
                {
                    Logger.connect("[Player Client]Login successfully!");
                    result = ERROR0;
                    _logged_in = true;
                }
                else
                {
                    Logger.connect("[Player Client]Login pasacode error! Disconnect.");
                    hasLogout = true;
                }
            }
            catch { }
            // A null CurrentPlayerInfo or Activated throws here; the catch closes the connection
            // without a reply.
            try
            {
                byte[] data = null;
                int info_length = 7;
                if (result == ERROR0)
                {
                    //get player info
                    string machineID = "";
                    machineID = forms.sBramero.CurrentPlayerInfo.MachineID;
                    int machineID_length = 0;
                    byte[] machineID_bytes = null;
                    if (!String.IsNullOrEmpty(machineID))
                    {
                        machineID_bytes = Encoding.Unicode.GetBytes(machineID);
                        machineID_length = machineID_bytes.Length;
                    }
                    string computerName = forms.sBramero.CurrentPlayerInfo.ComputerName;
                    int computerName_length = 0;
                    byte[] computerName_bytes = null;
                    if (!String.IsNullOrEmpty(computerName))
                    {
                        computerName_bytes = Encoding.Unicode.GetBytes(computerName);
                        computerName_length = computerName_bytes.Length;
                    }
                    // The '|' delimiters mean this field is never empty.
                    string player_version = '|' + Assembly.GetExecutingAssembly().GetName().Version.ToString() + '|';
                    int player_version_length = 0;
                    byte[] player_version_bytes = null;
                    if (!String.IsNullOrEmpty(player_version))
                    {
                        player_version_bytes = Encoding.Unicode.GetBytes(player_version);
                        player_version_length = player_version_bytes.Length;
                    }
                    string activateKey = "";
                    // The key is sent only when Activated is "true" in any letter case.
                    if (forms.sBramero.CurrentPlayerInfo.Activated.ToLower() == "true")
                    {
                        activateKey = forms.sBramero.CurrentPlayerInfo.ActivateKey;
                    }
                    int activateKey_length = 0;
                    byte[] activateKey_bytes = null;
                    if (!String.IsNullOrEmpty(activateKey))
                    {
                        activateKey_bytes = Encoding.Unicode.GetBytes(activateKey);
                        activateKey_length = activateKey_bytes.Length;
                    }
                    string status = "";
                    status = forms.sBramero.getStatus();
                    int status_length = 0;
                    byte[] status_bytes = null;
                    if (!String.IsNullOrEmpty(status))
                    {
                        status_bytes = Encoding.Unicode.GetBytes(status);
                        status_length = status_bytes.Length;
                    }

                    // Success reply: seven header and result bytes, then five fields each led by a
                    // one-byte length: machine ID, computer name, version, activation key, status.
                    // Example: lengths 4, 4, 18, 0 and 4 give 12 + 30 = 42 bytes, with the length
                    // bytes at 7, 12, 17, 36 and 37.
                    info_length = 12 + machineID_length + computerName_length + player_version_length +activateKey_length + status_length;
                    byte[] length_buffer = GetMsgLengthFromInt(info_length);
                    data = new byte[info_length];
                    data[0] = HEADER_RESPONSE1;
                    data[1] = HEADER_RESPONSE2;
                    data[2] = API_VERSION1;
                    data[3] = MSG_LOGIN_RESPONSE;
                    data[4] = length_buffer[0];
                    data[5] = length_buffer[1];
                    data[6] = (byte)result;
                    // Each prefix is one byte, so a field must stay within 255 bytes (127 UTF-16
                    // characters) for the prefix to match what is copied.
                    data[7] = (byte)machineID_length;
                    if (machineID_length > 0 && machineID_bytes != null)
                    {
                        Array.Copy(machineID_bytes, 0, data, 8, machineID_length);
                        Array.Clear(machineID_bytes, 0, machineID_length);
                        machineID_bytes = null;
                    }
                    data[8 + machineID_length] = (byte)computerName_length;
                    if (computerName_length > 0 && computerName_bytes != null)
                    {
                        Array.Copy(computerName_bytes, 0, data, 9 + machineID_length, computerName_length);
                        Array.Clear(computerName_bytes, 0, computerName_length);
                        computerName_bytes = null;
                    }
                    data[9 + machineID_length + computerName_length] = (byte)player_version_length;
                    if (player_version_length > 0 && player_version_bytes != null)
                    {
                        Array.Copy(player_version_bytes, 0, data, 10 + machineID_length + computerName_length, player_version_length);
                        Array.Clear(player_version_bytes, 0, player_version_length);
                        player_version_bytes = null;
                    }
                    data[10+machineID_length + computerName_length + player_version_length] = (byte)activateKey_length;
                    if (activateKey_length > 0 && activateKey_bytes != null)
                    {
                        Array.Copy(activateKey_bytes, 0, data, 11 + machineID_length + computerName_length + player_version_length, activateKey_length);
                        Array.Clear(activateKey_bytes, 0, activateKey_length);
                        activateKey_bytes = null;
                    }
                    data[11 + machineID_length + computerName_length + player_version_length+activateKey_length] = (byte)status_length;
                    if (status_length > 0 && status_bytes != null)
                    {
                        Array.Copy(status_bytes, 0, data, 12 + machineID_length + computerName_length+player_version_length +activateKey_length, status_length);
                        Array.Clear(status_bytes, 0, status_length);
                        status_bytes = null;
                    }

                    Array.Clear(length_buffer, 0, 2);
                    length_buffer = null;
                }
                else
                {
                    // The failure reply is always 7 bytes, matching info_length's initial value
                    // used below.
                    data = new byte[7];
                    data[0] = HEADER_RESPONSE1;
                    data[1] = HEADER_RESPONSE2;
                    data[2] = API_VERSION1;
                    data[3] = MSG_LOGIN_RESPONSE;
                    data[4] = 0;
                    data[5] = 7;
                    data[6] = (byte)result;
                }

                // Stored so a resend request can replay it.
                CopyLastByte(data, info_length);
                SendMsgToClient(data);
                Array.Clear(data, 0, info_length);
                data = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Login error! Disconnect." + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// Allowed before login. The key text is the activation key, '|', then the assembly
        /// version; if building it fails, result is ERROR1 and the payload is empty, giving a
        /// 7-byte reply.
        /// </summary>
        private void VerifyGetPlayerKey()
        {
            string player_key = "";
            int result = ERROR0;
            int key_length = 0;
            try
            {
                player_key = LicenseUtil.GetActivateKeyFromLicenseInfo(0, forms.sBramero.CurrentLicenseInfo) + '|' + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
                result = ERROR1;
            }
            try
            {
                key_length = 0;
                byte[] key_bytes = null;
                if (!String.IsNullOrEmpty(player_key))
                {
                    key_bytes = Encoding.Unicode.GetBytes(player_key);
                    key_length = key_bytes.Length;
                }
                int msg_length = 7 + key_length;
                byte[] length_buffer = GetMsgLengthFromInt(msg_length);
                byte[] data = new byte[msg_length];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = API_VERSION1;
                data[3] = MSG_PLAYER_KEY_RESPONSE;
                data[4] = length_buffer[0];
                data[5] = length_buffer[1];
                data[6] = (byte)result;
                if (key_length > 0 && key_bytes != null)
                {
                    Array.Copy(key_bytes, 0, data, 7, key_length);
                    Array.Clear(key_bytes, 0, key_length);
                    key_bytes = null;
                }
                CopyLastByte(data, msg_length);
                SendMsgToClient(data);
                Array.Clear(length_buffer, 0, 2);
                length_buffer = null;
                Array.Clear(data, 0, msg_length);
                data = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Get player key error! Disconnect." + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// The new passcode is UTF-16LE from byte 6. On success the connection closes after the
        /// reply, so the publisher has to log in again with it. An empty passcode replies ERROR1
        /// and keeps the session.
        /// </summary>
        private void VerifyChangePasscode(byte[] msg_buffer)
        {

            int result = ERROR1;
            int passcode_length = 0;
            try
            {
                passcode_length = msg_buffer.Length - 6;
                string passcode = Encoding.Unicode.GetString(msg_buffer, 6, passcode_length);
                if (!String.IsNullOrEmpty(passcode))
                {
                    XMLSettings.writeString("passcode", passcode);
                    Logger.connect("[Player Client]Cange passcode successfully!");
                    result = ERROR0;
                    hasLogout = true;
                }
            }
            catch { }
            try
            {
                int info_length = 7;
                byte[] data = new byte[info_length];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = API_VERSION1;
                data[3] = MSG_CHANGE_PASSCODE_RESPONSE;
                data[4] = 0;
                data[5] = 7;
                data[6] = (byte)result;
                CopyLastByte(data, info_length);
                SendMsgToClient(data);
                Array.Clear(data, 0, info_length);
                data = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Change passcode error! Disconnect. " + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// No reply is sent; only an error closes the connection.
        /// </summary>
        private void VerifyRebootSystem()
        {
            try
            {
                Logger.connect("[Player Client]Reboot system.");
                SystemUtil.restart();
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Reboot system error! Disconnect. " + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// The watcher is started before this process exits. No reply is sent.
        /// </summary>
        private void VerifyRestartPlayer()
        {
            try
            {
                Logger.connect("[Player Client]Restart player.");
                AppUtil.startApp(AppUtil.GetAppPath() + "BrameroWatcher.exe");
                AppUtil.sendFormMessage("Bramero Player", "sBramero|exit");
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Restart player error! Disconnect. " + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// No reply is sent.
        /// </summary>
        private void VerifyRestartShow()
        {
            try
            {
                Logger.connect("[Player Client]Restart player");
                AppUtil.startPlayer(true, AppUtil.GetAppPath() + "VallaRen.exe");
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Restart show error! Disconnect. " + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// Reply: byte 6 result, byte 7 key check (1 when the stored activation key does not
        /// validate), then the registration XML in UTF-16LE from byte 8. The machine ID replaces
        /// the MacAddress in that XML.
        /// </summary>
        private void VerifyGetActivateInfo()
        {
            string activate_info = "";
            int result = ERROR0;
            int key_result = 0;
            int key_length = 0;
            try
            {
                LicenseInfo licenseInfo = LicenseUtil.CheckLicenseWithActivateKey(0, forms.sBramero.CurrentLicenseInfo);
                if (licenseInfo == null)
                {
                    key_result = 1;
                }

                RegisterInfo regInfo = forms.sBramero.GetRegisterInfo();
                regInfo.MacAddress = forms.sBramero.CurrentPlayerInfo.MachineID;
                activate_info = regInfo.toXMLString();
            }
            catch
            {
                result = ERROR1;
            }
            try
            {
                key_length = 0;
                byte[] key_bytes = null;
                if (!String.IsNullOrEmpty(activate_info))
                {
                    key_bytes = Encoding.Unicode.GetBytes(activate_info);
                    key_length = key_bytes.Length;
                }
                int msg_length = 8 + key_length;
                byte[] length_buffer = GetMsgLengthFromInt(msg_length);
                byte[] data = new byte[msg_length];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = API_VERSION1;
                data[3] = MSG_GET_ACTIVATE_INFO_RESPONSE;
                data[4] = length_buffer[0];
                data[5] = length_buffer[1];
                data[6] = (byte)result;
                data[7] = (byte)key_result;
                if (key_length > 0 && key_bytes != null)
                {
                    Array.Copy(key_bytes, 0, data, 8, key_length);
                    Array.Clear(key_bytes, 0, key_length);
                    key_bytes = null;
                }
                CopyLastByte(data, msg_length);
                SendMsgToClient(data);
                Array.Clear(length_buffer, 0, 2);
                length_buffer = null;
                Array.Clear(data, 0, msg_length);
                data = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Get Activate info error! Disconnect." + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// Sends no reply and swallows every error. The system key is written before the license is
        /// checked against it, so a rejected key stays stored, and ActivateKey is reread from it in
        /// both branches.
        /// </summary>
        private void VerifySaveActivateInfo(byte[] msg_buffer)
        {

            try
            {
                string regInfoString = Encoding.Unicode.GetString(msg_buffer, 6, msg_buffer.Length - 6);
                if (!String.IsNullOrEmpty(regInfoString))
                {
                    RegisterInfo regInfo = RegisterUtil.GetRigsterInfoFromXMLString(regInfoString);
                    if (regInfo != null)
                    {
                        RegisterUtil.WriteActivateKeyReg(regInfo.SystemKey, 0);
                        LicenseInfo licenseInfo = LicenseUtil.CheckLicenseWithActivateKey(0, forms.sBramero.CurrentLicenseInfo);
                        if (licenseInfo != null)
                        {
                            forms.sBramero.CurrentLicenseInfo = licenseInfo;
                            RegisterUtil.WriteActivatedEmailReg(0, regInfo.Email);
                            forms.sBramero.CurrentPlayerInfo.Activated = "true";
                            forms.sBramero.CurrentPlayerInfo.ActivateKey = RegisterUtil.ReadActivatedKeyReg(0);

                            Logger.connect("[Player Client]Activated by publisher. Restart show.");
                            AppUtil.startPlayer(true, AppUtil.GetAppPath() + "VallaRen.exe");
                        }
                        else
                        {
                            forms.sBramero.CurrentPlayerInfo.Activated = "false";
                            forms.sBramero.CurrentPlayerInfo.ActivateKey = RegisterUtil.ReadActivatedKeyReg(0);
                        }
                    }
                }

            }
            catch { }
        }
        /// <summary>
        /// The reply follows the show restart; a failure anywhere before it reports ERROR1.
        /// </summary>
        private void VerifyDeactivatePlayer()
        {
            int result = ERROR0;
            try
            {
                RegisterUtil.RemoveActivatedKeyReg(0);
                Logger.connect("[Player Client]Deactivate successfully.");
                forms.sBramero.CurrentPlayerInfo.Activated = "false";
                forms.sBramero.CurrentPlayerInfo.ActivateKey = "";

                Logger.connect("[Player Client]Deactivated by publisher. Restart show.");
                AppUtil.startPlayer(true, AppUtil.GetAppPath() + "VallaRen.exe");
            }
            catch
            {
                result = ERROR1;
            }
            try
            {
                int msg_length = 7;
                byte[] length_buffer = GetMsgLengthFromInt(msg_length);
                byte[] data = new byte[msg_length];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = API_VERSION1;
                data[3] = MSG_DEACTIVATE_PLAYER_RESPONSE;
                data[4] = length_buffer[0];
                data[5] = length_buffer[1];
                data[6] = (byte)result;
                CopyLastByte(data, msg_length);
                SendMsgToClient(data);
                Array.Clear(length_buffer, 0, 2);
                length_buffer = null;
                Array.Clear(data, 0, msg_length);
                data = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Deactivate player error! Disconnect." + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// Order matters: show names, media downloads and feeds all read the new files in
        /// CACHE_TEMP, which copyFromTempToCache then moves into CACHE_ROOT before the show
        /// restarts. No reply is sent.
        /// </summary>
        private void VerifyPublishPlayer()
        {

            try
            {
                Logger.connect("[Player Client]Publish player complete!");
                tcpServer.serverForm.StartRS232();
                // Uses XML_PATH set by an earlier site-layout transfer (FILE1) on this connection;
                // without one it is null and the paths fall directly under CACHE_TEMP.
                ArrayList showNames = getSlideShowNames();
                updateMediaFiles(showNames);
                GetFeeds(showNames);
                copyFromTempToCache();
                AppUtil.startPlayer(true, AppUtil.GetAppPath() + "VallaRen.exe");
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Publish player error! " + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// Allowed before login. The reply is 7 bytes plus the version in UTF-16LE.
        /// </summary>
        private void VerifyCheckVersion()
        {
            string player_version = "";
            int result = ERROR0;
            int version_length = 0;
            try
            {
                player_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
                result = ERROR1;
            }
            version_length = 0;
            byte[] version_bytes = null;
            if (!String.IsNullOrEmpty(player_version))
            {
                version_bytes = Encoding.Unicode.GetBytes(player_version);
                version_length = version_bytes.Length;
            }
            int msg_length = 7 + version_length;
            byte[] length_buffer = GetMsgLengthFromInt(msg_length);
            byte[] msg_buffer = new byte[msg_length];
            msg_buffer[0] = HEADER_RESPONSE1;
            msg_buffer[1] = HEADER_RESPONSE2;
            msg_buffer[2] = API_VERSION1;
            msg_buffer[3] = MSG_CHECK_VERSION_RESPONSE;
            msg_buffer[4] = length_buffer[0];
            msg_buffer[5] = length_buffer[1];
            msg_buffer[6] = (byte)result;
            if (version_length > 0 && version_bytes != null)
            {
                Array.Copy(version_bytes, 0, msg_buffer, 7, version_length);
                Array.Clear(version_bytes, 0, version_length);
                version_bytes = null;
            }
            CopyLastByte(msg_buffer, msg_length);
            SendMsgToClient(msg_buffer);
            Array.Clear(length_buffer, 0, 2);
            length_buffer = null;
            Array.Clear(msg_buffer, 0, msg_length);
            msg_buffer = null;
        }
        /// <summary>
        /// No reply is sent in any branch.
        /// </summary>
        private void VerifyUpdatePlayer()
        {

            try
            {
                if (tcpServer != null && tcpServer.serverForm != null)
                {
                    tcpServer.serverForm.StartUpdate();
                    Logger.connect("[Player Client]Start to update player.");
                }
                else
                {
                    Logger.connect("[Player Client]Update player error! Disconnect.");
                }
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Update player error! Disconnect."+error.Message);
            }
        }
        /// <summary>
        /// Byte 6 is the hide flag, byte 7 is skipped, and the command text runs from byte 8. A
        /// message too short to parse still forwards "show_hidden|0|".
        /// </summary>
        private void VerifyShowHidden(byte[] msg_buffer)
        {
            string show_hidden_command = "";
            int hide_flag = 0;
            string command = "";
            try
            {
                hide_flag = msg_buffer[6];
                command = Encoding.Unicode.GetString(msg_buffer, 8, msg_buffer.Length - 8);
                show_hidden_command = CMD_SHOW_HIDDEN + "|" + hide_flag.ToString() + "|" + command;
            }
            catch
            {
                show_hidden_command = "show_hidden|0|";
            }
            StartToTalkPlayerTimer(show_hidden_command);
        }
        /// <summary>
        /// The reply has no result byte: its UTF-16LE text starts at byte 6. A missing RS232
        /// manager or a failed send still answers, with a fallback text.
        /// </summary>
        private void VerifyRS232Command(byte[] msg_buffer)
        {
            try
            {
                string command = "";
                string com_result = "Can't send RS232 Command";
                try
                {
                    command = Encoding.Unicode.GetString(msg_buffer, 6, msg_buffer.Length - 6);
                    Logger.connect("[Player Client]Rss232 Command: get command " + command);
                    if(tcpServer.serverForm.RS232_MANAGER!=null)
                        com_result = tcpServer.serverForm.RS232_MANAGER.sendCommand(command);
                    if (String.IsNullOrEmpty(com_result))
                    {
                        com_result = "Nothing. Maybe failed.";
                    }
                    Logger.connect("[Player Client]Rss232 Command: get response " + com_result);
                }
                catch (Exception error)
                {
                    Logger.connect("[Player Client]VerifyRS232Command error: " + error.Message);
                }
                int result_length = 0;
                byte[] result_buffer = null;
                if (!String.IsNullOrEmpty(com_result))
                {
                    result_buffer = Encoding.Unicode.GetBytes(com_result);
                    result_length = result_buffer.Length;
                }
                int msg_length = 6 + result_length;
                byte[] length_buffer = GetMsgLengthFromInt(msg_length);
                byte[] msg_buffer2 = new byte[msg_length];
                msg_buffer2[0] = HEADER_RESPONSE1;
                msg_buffer2[1] = HEADER_RESPONSE2;
                msg_buffer2[2] = API_VERSION1;
                msg_buffer2[3] = MSG_RS232_COMMAND_RESPONSE;
                msg_buffer2[4] = length_buffer[0];
                msg_buffer2[5] = length_buffer[1];
                if (result_length > 0 && result_buffer != null)
                {
                    Array.Copy(result_buffer, 0, msg_buffer2, 6, result_length);
                    Array.Clear(result_buffer, 0, result_length);
                    result_buffer = null;
                }
                CopyLastByte(msg_buffer2, msg_length);
                SendMsgToClient(msg_buffer2);
                Array.Clear(length_buffer, 0, 2);
                length_buffer = null;
                Array.Clear(msg_buffer2, 0, msg_length);
                msg_buffer2 = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]VerifyRS232Command " + error.Message);
            }
        }
        /// <summary>
        /// The reply is 7 bytes plus the player info text; a failure gives ERROR1 and no text.
        /// </summary>
        private void VerifyGetPlayerStatus()
        {
            string playerInfo = "";
            int result = ERROR0;
            int length = 0;
            try
            {
                playerInfo = AppUtil.getPlayerInfoString();
            }
            catch
            {
                result = ERROR1;
            }
            length = 0;
            byte[] info_bytes = null;
            if (!String.IsNullOrEmpty(playerInfo))
            {
                info_bytes = Encoding.Unicode.GetBytes(playerInfo);
                length = info_bytes.Length;
            }
            int msg_length = 7 + length;
            byte[] length_buffer = GetMsgLengthFromInt(msg_length);
            byte[] msg_buffer = new byte[msg_length];
            msg_buffer[0] = HEADER_RESPONSE1;
            msg_buffer[1] = HEADER_RESPONSE2;
            msg_buffer[2] = API_VERSION1;
            msg_buffer[3] = MSG_PLAYER_STATUS_RESPONSE;
            msg_buffer[4] = length_buffer[0];
            msg_buffer[5] = length_buffer[1];
            msg_buffer[6] = (byte)result;
            if (length > 0 && info_bytes != null)
            {
                Array.Copy(info_bytes, 0, msg_buffer, 7, length);
                Array.Clear(info_bytes, 0, length);
                info_bytes = null;
            }
            CopyLastByte(msg_buffer, msg_length);
            SendMsgToClient(msg_buffer);
            Array.Clear(length_buffer, 0, 2);
            length_buffer = null;
            Array.Clear(msg_buffer, 0, msg_length);
            msg_buffer = null;
        }
        /// <summary>
        /// Byte 6: 2 turns the display off, 1 on, 0 hands it back to the schedule. Any other value
        /// changes nothing and still reports success. The reply is not stored for resend, so a
        /// resend request afterwards replays the previous stored message.
        /// </summary>
        private void VerifySetDisplay(byte[] msg_buffer)
        {
            int result = 0;
            try
            {
                int control_flag = msg_buffer[6];
                switch (control_flag)
                {
                    case 2:
                        this.tcpServer.serverForm.setDisplayPower(false);
                        XMLSettings.writeString("display_power", "off");
                        break;
                    case 1:
                        this.tcpServer.serverForm.setDisplayPower(true);
                        XMLSettings.writeString("display_power", "on");
                        break;
                    case 0:
                        XMLSettings.writeString("display_power", "schedule");
                        this.tcpServer.serverForm.StartSchedule();
                        break;
                }

            }
            catch
            {
                result = ERROR1;
            }
            {
                int msg_length = 7;
                byte[] msg_buffer_1 = new byte[msg_length];


                msg_buffer_1[0] = HEADER_RESPONSE1;
                msg_buffer_1[1] = HEADER_RESPONSE2;
                msg_buffer_1[2] = API_VERSION1;
                msg_buffer_1[3] = MSG_SET_DISPLAY_RESPONSE;
                msg_buffer_1[4] = 0;
                msg_buffer_1[5] = 7;
                msg_buffer_1[6] = (byte)result;
                SendMsgToClient(msg_buffer_1);
                Array.Clear(msg_buffer_1, 0, msg_length);
                msg_buffer_1 = null;
            }
        }
        /// <summary>
        /// Copies first, then deletes the temp tree. Errors are swallowed, and a failed copy leaves
        /// the temp tree in place.
        /// </summary>
        public void copyFromTempToCache()
        {
            try
            {
                if (Directory.Exists(CACHE_TEMP))
                {
                    FileUtil.DirectoryCopy(CACHE_TEMP, CACHE_ROOT, true);
                    FileUtil.DeleteFileByDirectory(CACHE_TEMP);
                }
            }
            catch { }
        }
        /// <summary>
        /// Writes each key=value line of config.txt into settings: the key is kept as is and the
        /// value trimmed. Lines without '=' or starting with '=' are skipped. Example: "location =
        /// lobby" stores key "location " with value "lobby".
        /// </summary>
        private void getRemoteConfiguration()
        {
            try
            {
                string configPath = CACHE_ROOT + "config.txt";
                if (File.Exists(configPath))
                {
                    StreamReader reader = File.OpenText(configPath);
                    if (reader != null)
                    {
                        string line = reader.ReadLine();
                        while (line != null)
                        {
                            int iPos = line.IndexOf("=");
                            if (iPos > 0 && line.Length - iPos > 0)
                            {
                                String key = line.Substring(0, iPos);
                                String value = line.Substring(iPos + 1).Trim();
                                XMLSettings.writeString(key, value);
                            }
                            line = reader.ReadLine();
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception exc)
            {
                Logger.throwing(exc);
            }
        }
        /// <summary>
        /// Reads the "name" attributes of the children of site_layout in the temp folder. Returns
        /// null when the file is missing, has no site_layout root, has no children or cannot be
        /// loaded; a non-element child fails the cast and is skipped.
        /// </summary>
        public ArrayList getSlideShowNames()
        {
            try
            {
                string playlist = CACHE_TEMP + XML_PATH + "site_layout.xml";
                if (!File.Exists(playlist))
                    return null;

                if (File.Exists(playlist))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(playlist);
                    if (doc != null)
                    {
                        XmlNode siteLayoutNode = doc.SelectSingleNode("site_layout");
                        if (siteLayoutNode == null)
                            return null;
                        XmlElement siteLayoutElement = (XmlElement)siteLayoutNode;
                        XmlNodeList nodeList = siteLayoutNode.ChildNodes;
                        ArrayList showNames = null;
                        if (nodeList.Count > 0)
                        {
                            showNames = new ArrayList();
                            foreach (XmlNode node in nodeList)
                            {
                                try
                                {
                                    XmlElement element = (XmlElement)node;
                                    String name = element.GetAttribute("name");
                                    if (String.IsNullOrEmpty(name))
                                        continue;
                                    showNames.Add(name);
                                }
                                catch { }
                            }
                        }
                        return showNames;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Registers feeds for every show playlist in the temp folder. An error in one field is
        /// logged and the rest continue; an error loading a playlist skips only that playlist.
        /// </summary>
        private void GetFeeds(ArrayList showNames)
        {
            if (showNames == null)
                return;
            for (int i = 0; i < showNames.Count; i++)
            {
                string playlist_path = CACHE_TEMP + XML_PATH + (String)showNames[i] + ".xml";
                // Switches between the "maruqee" and "marquee" spellings before the existence
                // check.
                playlist_path = CheckMarquee(playlist_path);
                if (File.Exists(playlist_path))
                {
                    try
                    {
                        XmlDocument doc = XMLUtil.loadDocument(playlist_path);

                        XmlNodeList contentList;
                        contentList = doc.GetElementsByTagName("content");
                        for (int j = 0; j < contentList.Count; j++)
                        {

                            XmlElement contentElement = (XmlElement)contentList[j];

                            XmlNodeList fieldList;
                            fieldList = contentElement.GetElementsByTagName("field");

                            Boolean workaroundForNewsForInternalFeeds = false;
                            String contentTemplate = contentElement.GetAttribute("template");
                            // Set when the template equals "news_picture" or contains it after the
                            // first character; a longer name starting with it gives index 0 and
                            // leaves the flag off.
                            if (contentTemplate.Equals("news_picture") || contentTemplate.IndexOf("news_picture") > 0)
                                workaroundForNewsForInternalFeeds = true;

                            for (int k = 0; k < fieldList.Count; k++)
                            {
                                try
                                {
                                    XmlElement fieldElement = (XmlElement)fieldList[k];

                                    // Add support for file inside an HTML template with format id=file
                                    String fieldName = fieldElement.GetAttribute("name");
                                    // Fields named "file" in url_slide templates are skipped.
                                    if (contentTemplate.StartsWith("url_slide") && fieldName.Equals("file"))
                                        continue;

                                    String fieldType = fieldElement.GetAttribute("content_type");
                                    if (String.IsNullOrEmpty(fieldType))
                                        fieldType = fieldElement.GetAttribute("type");
                                    if (String.IsNullOrEmpty(fieldType))
                                        continue;
                                    // The specific prefixes are tested before the generic "feed-",
                                    // which would also match "feed-external" and "feed-mls".
                                    // "feed_yahooweather" uses an underscore and never reaches the
                                    // generic test.
                                    if (fieldType.StartsWith("feed-external"))
                                    {
                                        String multiValue = fieldElement.InnerText.ToLower();
                                        if (multiValue != null && multiValue.Length > 0)
                                        {
                                            FeedManagerFactory.getExternalFeedManager(multiValue, fieldList, this.tcpServer.serverForm);
                                        }
                                    }
                                    else if (fieldType.StartsWith("feed_yahooweather"))
                                    {
                                        String multiValue = fieldElement.InnerText.ToLower();

                                        String userWoeid_old = "";
                                        String unit_old = "";
                                        String sd_old = "";
                                        // Reads sibling fields of the same content. The loop stops
                                        // at the first "yahoo_weather" field, so woeid and
                                        // degree_uint fields after it are not read.
                                        for (int index3 = 0; index3 < fieldList.Count; index3++)
                                        {
                                        	XmlElement conEle3 = (XmlElement)fieldList.Item(index3);	
                                        	String key3 = conEle3.GetAttribute("name");
                                        	if (key3.Equals("yahoo_weather")){
                                        		userWoeid_old = conEle3.InnerText;
                                        		break;
                                        	}else if (key3.Equals("woeid")){
                                        		sd_old = conEle3.InnerText;
                                        	}else if (key3.Equals("degree_uint")){
                                        		unit_old = conEle3.InnerText;
                                        	}
                                        }
                                        // Example: no yahoo_weather, woeid "12345" and degree_uint
                                        // "c" give "w=12345&u=c".
                                        multiValue = userWoeid_old + "w=" + sd_old + "&u=" + unit_old;

                                        if (multiValue != null && multiValue.Length > 0)
                                        {
                                            FeedManagerFactory.getYahooWeatherFeedManager(multiValue, fieldList, this.tcpServer.serverForm);
                                        }
                                    }
                                    else if (fieldType.StartsWith("feed-mls"))
                                    {
                                        String multiValue = fieldElement.InnerText.ToLower();
                                        if (multiValue != null && multiValue.Length > 0)
                                        {
                                            FeedManagerFactory.getMlsFeedManager(multiValue, fieldList, this.tcpServer.serverForm);
                                        }
                                    }
                                    else if (fieldType.StartsWith("feed-"))
                                    {
                                        FeedManager feedManager = FeedManagerFactory.getFeedManager(fieldType, this.tcpServer.serverForm);
                                        if (feedManager != null)
                                        {
                                            // The key is the lowercased field text plus "|True" or
                                            // "|False" from the news_picture flag.
                                            feedManager.addKey(fieldElement.InnerText.ToLower() + "|" + (workaroundForNewsForInternalFeeds).ToString());
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.warning("[RESOURCE]getMediaFileUrlSortedList: " + ex.Message);
                                }

                            }
                        }
                    }
                    catch (System.Exception exc)
                    {
                        Logger.severe("[RESOURCE]getMediaFileUrlSortedList: " + exc.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Collects media URLs from every show playlist, preferring the temp copy over the cache,
        /// and downloads each URL once. When playlists share a URL, the first playlist's size is
        /// used.
        /// </summary>
        private void updateMediaFiles(ArrayList showNames)
        {
            SortedList sortedLists = new SortedList();

            //system sorted lists
            if (showNames != null && showNames.Count > 0)
            {
                for (int i = 0; i < showNames.Count; i++)
                {
                    string playlist_path = CACHE_TEMP + XML_PATH + (String)showNames[i] + ".xml";
                    if (!System.IO.File.Exists(playlist_path))
                    {
                        playlist_path = CACHE_ROOT + XML_PATH + (String)showNames[i] + ".xml";
                    }
                    SortedList lst = GetMediaFiles(playlist_path);
                    if (lst != null && lst.Count > 0)
                    {
                        for (int index1 = 0; index1 < lst.Keys.Count; index1++)
                        {
                            if (!sortedLists.ContainsKey(lst.GetKey(index1)))
                            {
                                sortedLists.Add(lst.GetKey(index1), lst.GetByIndex(index1));
                            }
                        }
                    }
                }
            }

            String key = "";
            String keyValue = "";
            for (int i = 0; i < sortedLists.Count; i++)
            {
                try
                {
                    key = (String)sortedLists.GetKey(i);
                    keyValue = (String)sortedLists.GetByIndex(i);
                    long file_size = -1;
                    // A missing size becomes -1; a non-numeric size throws, and that URL is
                    // skipped with an error log.
                    if (keyValue == null || keyValue.Equals(""))
                    {
                        Logger.info("[RESOURCE]File size attribute is not present:" + key);
                        file_size = -1;
                    }
                    else
                    {
                        file_size = long.Parse(keyValue);
                    }

                    // Both paths use the same generated name under http_download, in temp and in
                    // cache; backslashes in the key become forward slashes for the URL.
                    HTTPFileUtil.downloadFileIfNewerAndNeeded(CACHE_TEMP + "http_download/" + HTTPFileUtil.generateFileName(key), key.Replace("\\", "/"), CACHE_ROOT + "http_download/" + HTTPFileUtil.generateFileName(key), file_size, "", "", "media", "", "", "");
                }
                catch (Exception)
                {
                    Logger.severe("[RESOURCE]Unable to retrieve: " + key);
                }
            }
        }
        /// <summary>
        /// Maps URL to size for fields of type "media" whose text starts with "http", and for
        /// json_data entries whose key contains "download-yes"; those get size "0". Returns null
        /// when the file is missing, has no content elements or throws. A non-element child of a
        /// content element fails the cast, so the whole playlist yields null.
        /// </summary>
        public SortedList GetMediaFiles(string playlist_file)
        {
            try
            {
                if (!System.IO.File.Exists(playlist_file))
                {
                    return null;
                }
                SortedList sortedLists = new SortedList();
                XmlDocument doc = new XmlDocument();
                doc.Load(playlist_file);
                if (doc != null)
                {
                    XmlNodeList contentList;
                    contentList = doc.GetElementsByTagName("content");
                    if ((contentList != null) && (contentList.Count > 0))
                    {
                        for (int i = 0; i < contentList.Count; i++)
                        {
                            XmlElement contentElement = (XmlElement)contentList[i];
                            foreach (XmlNode node in contentElement.ChildNodes)
                            {
                                XmlElement element = (XmlElement)node;
                                String fieldName = element.GetAttribute("name");
                                if (fieldName == "json_data")//json_data
                                {
                                    String json = element.InnerText;
                                    if (!String.IsNullOrEmpty(json))
                                    {
                                        ArrayList datas = ContentUtil.GetMediaFromJson(HttpUtility.UrlDecode(json));
                                        if (datas != null && datas.Count > 0)
                                        {
                                            foreach (KeyValuePair data in datas)
                                            {
                                                if (data != null && !String.IsNullOrEmpty(data.ConfigKey) && !String.IsNullOrEmpty(data.ConfigValue) && data.ConfigKey.Contains("download-yes"))
                                                {
                                                    // The value is URL-decoded again after the JSON text
                                                    // itself was decoded.
                                                    String temp_path = HttpUtility.UrlDecode(data.ConfigValue);
                                                    if (!String.IsNullOrEmpty(temp_path))
                                                    {
                                                        temp_path = temp_path.Trim();
                                                        if (temp_path.StartsWith("http") && !sortedLists.Contains(temp_path))
                                                        {
                                                            sortedLists.Add(temp_path, "0");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    String fieldType = element.GetAttribute("content_type");
                                    if (String.IsNullOrEmpty(fieldType))
                                        fieldType = element.GetAttribute("type");
                                    if (String.IsNullOrEmpty(fieldType) || fieldType.ToLower() != "media")
                                    {
                                        continue;
                                    }

                                    String local_file_path = element.InnerText;
                                    if (!String.IsNullOrEmpty(local_file_path))
                                    {
                                        if (local_file_path.StartsWith("http"))
                                        {
                                            String file_size = element.GetAttribute("file_size");
                                            if (!sortedLists.Contains(local_file_path) )
                                            {
                                                sortedLists.Add(local_file_path, file_size);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
                return sortedLists;

            }
            catch (Exception e)
            {
                Logger.severe("[ResourceManager]GetMediaFiles error " + playlist_file + " : " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// A path containing "maruqee" is switched to "marquee": the file is copied across when the
        /// target is missing, the old one deleted, and the new path returned. A "marquee" path
        /// first takes over any leftover "maruqee" file. Empty input returns ""; errors return the
        /// input unchanged.
        /// </summary>
        public static String CheckMarquee(String playlistPath)
        {
            try
            {
                if (String.IsNullOrEmpty(playlistPath))
                    return "";
                if (playlistPath.Contains("maruqee"))
                {
                    String newPath = playlistPath.Replace("maruqee", "marquee");
                    if (File.Exists(playlistPath))
                    {
                        if (!File.Exists(newPath))
                            File.Copy(playlistPath, newPath);
                        FileUtil.DeleteFile(playlistPath);
                    }
                    return newPath;
                }
                else if (playlistPath.Contains("marquee"))
                {
                    String maruqeePath = playlistPath.Replace("marquee", "maruqee");
                    if (File.Exists(maruqeePath))
                    {
                        if (!File.Exists(playlistPath))
                            File.Copy(maruqeePath, playlistPath);
                        FileUtil.DeleteFile(maruqeePath);
                    }
                    return playlistPath;
                }
                else
                    return playlistPath;
            }
            catch (Exception exc)
            {
                Logger.severe("[PlaylistUtil]CheckMarquee error: " + exc.Message);
                return playlistPath;
            }
        }

        /// <summary>
        /// Reply byte 7 is 1 when application or location is missing, when both are "system", or
        /// when the layout fails the size check. An exception gives ERROR1 with byte 7 left at 0.
        /// </summary>
        private void VerifyCheckPlayerApplication()
        {
            int result = ERROR0;
            int app_result = 0;
            try
            {
                if (CheckApplicationAndSignInConfig())
                {
                    int layoutResult = CheckLayoutAndPlaylist();
                    if (layoutResult == 1)
                    {
                        result = ERROR1;
                        app_result = 1;
                    }
                    else if (layoutResult == 2)
                    {
                        result = ERROR1;
                        app_result = 2;
                    }
                }
                else
                {
                    result = ERROR1;
                    app_result = 1;
                }

            }
            catch
            {
                result = ERROR1;
            }
            try
            {
                int msg_length = 8;
                byte[] length_buffer = GetMsgLengthFromInt(msg_length);
                byte[] msg_buffer_1 = new byte[msg_length];


                msg_buffer_1[0] = HEADER_RESPONSE1;
                msg_buffer_1[1] = HEADER_RESPONSE2;
                msg_buffer_1[2] = API_VERSION1;
                msg_buffer_1[3] = MSG_CHECK_PLAYER_APPLICATION_RESPONSE;
                msg_buffer_1[4] = length_buffer[0];
                msg_buffer_1[5] = length_buffer[1];
                msg_buffer_1[6] = (byte)result;
                msg_buffer_1[7] = (byte)app_result;
                CopyLastByte(msg_buffer_1, msg_length);
                SendMsgToClient(msg_buffer_1);
                Array.Clear(length_buffer, 0, 2);
                length_buffer = null;
                Array.Clear(msg_buffer_1, 0, msg_length);
                msg_buffer_1 = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]CheckApplication error! Disconnect." + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// Both settings must be set, and not both equal to "system".
        /// </summary>
        private Boolean CheckApplicationAndSignInConfig()
        {
            try
            {
                String application = XMLSettings.readString("application");
                String location = XMLSettings.readString("location");
                if (String.IsNullOrEmpty(application) || String.IsNullOrEmpty(location))
                    return false;
                if (application == "system" && location == "system")
                    return false;
                return true;
            }
            catch (Exception exc)
            {
                Logger.severe("[PlayerTCPClient]CheckApplicationAndSignInConfig error: " + exc.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns 1 when the layout cannot be read or either side is under 10, otherwise 0. The
        /// path is built with backslashes from cache.root, application and location.
        /// </summary>
        private int CheckLayoutAndPlaylist()
        {
            try
            {
                String layoutPath = AppUtil.GetAppPath() + XMLSettings.readString("cache.root") + "\\" + XMLSettings.readString("application") + "\\" + XMLSettings.readString("location") + "\\" + "site_layout.xml";
                LayoutInfor layoutInfor = LayoutUtil.GetLayoutFromFile(layoutPath);
                if (layoutInfor == null || layoutInfor.LayoutWidth < 10 || layoutInfor.LayoutHeight < 10)
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception exc)
            {
                Logger.severe("[PlayerTCPClient]CheckLayoutAndPlaylist error: " + exc.Message);
                return 1;
            }
        }
        /// <summary>
        /// Payload: byte 6 is the name length in bytes, the name starts at byte 7, then come a
        /// description length byte and the description. Here result holds the name length and
        /// appNameLength the description length. Example: a 2-byte name and a 2-byte description
        /// put the second length at byte 9 and the description at bytes 10 and 11.
        /// </summary>
        private void VerifyRestorePlayerApplication(byte[] data)
        {
            int result = 0;
            String appName = "";
            int appNameLength = 0;
            String appDes = "";
            try
            {
                if (data == null || data.Length < 8)
                    return;
                result = data[6];
                if (result > 0)
                {
                    appName = Encoding.Unicode.GetString(data, 7, result);
                }

                appNameLength = data[7 + result];
                if (appNameLength > 0)
                {
                    appDes = Encoding.Unicode.GetString(data, 8 + result, appNameLength);
                }
                SendApplicationZipFile(appName, appDes);
            }
            catch (Exception exc)
            {
                Logger.connect("[PlayerTCPClient]VerifyRestorePlayerApplication error: " + exc.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// The export blocks this thread, so meanwhile the wait timer sends a wait message every
        /// second. A missing export closes the connection; otherwise a FILE7 check-file message
        /// starts the outgoing transfer described at SendFile.
        /// </summary>
        private void SendApplicationZipFile(String appName, String appDescription)
        {
            try
            {
                StartWaitTimer();
                _current_send_file_path = ApplicationUtil.ExportApplicationOfPlayer(appName, appDescription);
                StopWaitTimer();
                if (String.IsNullOrEmpty(_current_send_file_path) || !System.IO.File.Exists(_current_send_file_path))
                {
                    hasLogout = true;
                }
                else
                {
                    _current_file_type = FILE7;
                    FileInfo file_info = new FileInfo(_current_send_file_path);
                    // The size is cast to int and sent in 4 bytes, so an export must stay below
                    // 2^31 bytes.
                    CheckSendFile(FILE7, (int)file_info.Length, file_info.Name);
                }
            }
            catch (Exception exc)
            {
                Logger.severe("[PlayerTCPClient]Send Application Zip error: " + exc.Message);
            }
        }
        /// <summary>
        /// Runs once the outgoing transfer ends: deletes the exported file and confirms with a
        /// fixed 7-byte reply.
        /// </summary>
        private void RestoreApplicationComplete()
        {
            try
            {
                if (File.Exists(_current_send_file_path))
                    File.Delete(_current_send_file_path);
                int msg_length = 7;
                byte[] msg_buffer_1 = new byte[msg_length];


                msg_buffer_1[0] = HEADER_RESPONSE1;
                msg_buffer_1[1] = HEADER_RESPONSE2;
                msg_buffer_1[2] = API_VERSION1;
                msg_buffer_1[3] = MSG_RESTORE_PLAYER_APPLICATION_RESPONSE;
                msg_buffer_1[4] = 0;
                msg_buffer_1[5] = 7;
                msg_buffer_1[6] = ERROR0;
                CopyLastByte(msg_buffer_1, msg_length);
                SendMsgToClient(msg_buffer_1);
                Array.Clear(msg_buffer_1, 0, msg_length);
                msg_buffer_1 = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]RestoreApplication error! Disconnect. " + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// Agent layout as read here: command in byte 2, payload from byte 6. The response id is
        /// recorded before dispatch so a timeout can answer with the right id. Unknown commands get
        /// no reply.
        /// </summary>
        private void VerifyAgentAPI(byte[] msgBuffer)
        {
            if (msgBuffer != null && msgBuffer.Length >= 3)
            {
                this._current_request = msgBuffer[2];
                switch (msgBuffer[2])
                {
                    //Debug and Status
                    case 1:
                        Logger.connect("[API]Get API: Active Content");
                        _current_response = MSG_ACTIVE_CONTENT_RESPONSE;
                        StartToTalkPlayerTimer(PlayerTCPClient.CMD_ACTIVE_CONTENT);
                        break;
                    case MSG_SEND_TRIGGER_EXIT_REQUEST:
                        Logger.connect("[API]Get API: send trigger exit");
                        _current_response = MSG_SEND_TRIGGER_EXIT_RESPONSE;
                        VerifyExitTriggerRequestData(msgBuffer);
                        break;
                    case MSG_SEND_TRIGGER_PLAY_STOP_REQUEST:
                        Logger.connect("[API]Get API: send trigger play/stop");
                        _current_response = MSG_SEND_TRIGGER_PLAY_STOP_RESPONSE;
                        VerifySendTriggerWithPlayStopData(msgBuffer);
                        break;
                    case MSG_SEND_TEXT_OVERLAY_REQUEST:
                        Logger.connect("[API]Get API: send text overlay");
                        _current_response = MSG_SEND_TEXT_OVERLAY_RESPONSE;
                        VerifySendTextOverlayData(msgBuffer);
                        break;
                    case MSG_TEXT_OVERLAY_EXIT_REQUEST:
                        Logger.connect("[API]Get API: text overlay exit");
                        _current_response = MSG_TEXT_OVERLAY_EXIT_RESPONSE;
                        VerifyExitTextOverlayRequestData(msgBuffer);
                        break;
                    case MSG_GET_LAYOUT_REQUEST:
                        Logger.connect("[API]Get API: get layout");
                        _current_response = MSG_GET_LAYOUT_RESPONSE;
                        VerifyGetLayoutRequestData(msgBuffer);
                        break;
                    case MSG_GET_MAIN_ZONE_REQUEST:
                        Logger.connect("[API]Get API: get main zone");
                        _current_response = MSG_GET_MAIN_ZONE_RESPONSE;
                        VerifyGetMainZoneRequestData(msgBuffer);
                        break;
                    case MSG_GET_ACTIVE_CONTENT_REMAIN_TIME_REQUEST:
                        Logger.connect("[API]Get API: get active content remaining time");
                        _current_response = MSG_GET_ACTIVE_CONTENT_REMAIN_TIME_RESPONSE;
                        VerifyGetAvtiveContentRemainingTimeRequestData(msgBuffer);
                        break;
                    case MSG_GET_TOP_MOST_REQUEST:
                        Logger.connect("[API]Get API: get top most");
                        _current_response = MSG_TOP_MOST_RESPONSE;
                        VerifyGetTopMostRequestData(msgBuffer);
                        break;
                    case MSG_SET_TOP_MOST_REQUEST:
                        Logger.connect("[API]Get API: set top most");
                        _current_response = MSG_TOP_MOST_RESPONSE;
                        VerifySetTopMostRequestData(msgBuffer);
                        break;
                    case MSG_GET_TRIGGER_LAYER_REQUEST:
                        Logger.connect("[API]Get API: get trigger layer");
                        _current_response = MSG_GET_TRIGGER_LAYER_RESPONSE;
                        VerifyGetTriggerLayerRequestData(msgBuffer);
                        break;
                    case MSG_NEW_SEND_TRIGGER_EXIT_REQUEST:
                        Logger.connect("[API]Get API: new send trigger exit");
                        _current_response = MSG_SEND_TRIGGER_EXIT_RESPONSE;
                        VerifyNewExitTriggerRequestData(msgBuffer);
                        break;
                    case MSG_NEW_SEND_TRIGGER_PLAY_STOP_REQUEST:
                        Logger.connect("[API]Get API: new send trigger play/stop");
                        _current_response = MSG_SEND_TRIGGER_PLAY_STOP_RESPONSE;
                        VerifyNewSendTriggerWithPlayStopData(msgBuffer);
                        break;
                    case MSG_AIM_TRIGGER_REQUEST:
                        Logger.connect("[API]Get API: AIM trigger");
                        _current_response = MSG_AIM_TRIGGER_RESPONSE;
                        VerifyAIMTriggerData(msgBuffer);
                        break;
                    case MSG_TRIGGER_CONTENT_REQUEST:
                        Logger.connect("[API]Get API: Trigger player by content");
                        _current_response = MSG_TRIGGER_CONTENT_RESPONSE;
                        VerifyTriggerContentData(msgBuffer);
                        break;
                    case MSG_TRIGGER_MAIN_ZONE_REQUEST:
                        Logger.connect("[API]Get API: Trigger main zone");
                        _current_response = MSG_TRIGGER_MAIN_ZONET_RESPONSE;
                        VerifyTriggerMainZoneData(msgBuffer);
                        break;
                    case MSG_SKIP_REQUEST:
                        Logger.connect("[API]Get API: Skip");
                        _current_response = MSG_SKIP_RESPONSE;
                        VerifySkipData(msgBuffer);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                Logger.connect("[Player Client]Get invalid command , ask publisher to send again.");
            }
        }
        /// <summary>
        /// 6-byte agent reply for the pending request: byte 2 is the recorded response id, bytes 3
        /// and 4 the length 6, byte 5 ERROR_NO_RESPONSE.
        /// </summary>
        private void PlayerNoResponseData()
        {
            try
            {
                int result_length = 6;
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = (byte)_current_response;
                result_buffer[3] = 0;
                result_buffer[4] = (byte)result_length;
                result_buffer[5] = ERROR_NO_RESPONSE;
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        /// <summary>
        /// Agent reply layout: bytes 0 and 1 header, 2 response id, 3 and 4 length big-endian, 5
        /// result, payload from 6. Here byte 6 counts the ids, and each id follows as a big-endian
        /// Int32. Example: "12,7" gives 15 bytes, with 00 00 00 0C at byte 7 and 00 00 00 07 at
        /// byte 11. Non-numeric ids are sent as 0; an empty list sends 7 bytes with count 0.
        /// </summary>
        private void VerifyActiveContentResponseData(String data)
        {
            try
            {
                int content_count = 0;
                String[] ids = null;
                int data_length = 7;
                if (!String.IsNullOrEmpty(data))
                {
                    ids = data.Split(",".ToCharArray());
                    content_count = ids.Length;
                }
                data_length = 7 + content_count * 4;
                byte[] data_length_buffer = GetMsgLengthFromInt(data_length);
                if (data_length_buffer == null || data_length_buffer.Length != 2)
                    return;
                //re-create data buffer
                byte[] data_buffer = new byte[data_length];
                data_buffer[0] = HEADER_RESPONSE1;
                data_buffer[1] = HEADER_RESPONSE2;
                data_buffer[2] = MSG_ACTIVE_CONTENT_RESPONSE;
                data_buffer[3] = data_length_buffer[0];
                data_buffer[4] = data_length_buffer[1];
                data_buffer[5] = 0;
                // The count is one byte, so more than 255 ids wrap in this field while every id is
                // still written.
                data_buffer[6] = (byte)content_count;
                for (int i = 0; i < content_count; i++)
                {
                    String content_id = ids[i];
                    int id_int = 0;
                    try
                    {
                        id_int = Int32.Parse(content_id);
                    }
                    catch { }
                    // Swapped to network order so BitConverter's bytes go out big-endian.
                    uint ip_num = (uint)IPAddress.HostToNetworkOrder(id_int);
                    byte[] ip_num_buffer = new byte[4];
                    ip_num_buffer = BitConverter.GetBytes(ip_num);
                    Array.Copy(ip_num_buffer, 0, data_buffer, 7 + 4 * i, 4);
                    Array.Clear(ip_num_buffer, 0, 4);
                }
                SendMsgToClient(data_buffer);
                Array.Clear(data_buffer, 0, data_length);
            }
            catch { }
        }
        /// <summary>
        /// Payload from byte 6: id length and UTF-16LE id, content length and content, template
        /// byte, media-id byte length and media ids, then ten one-byte fields from slideshow_type
        /// to timeUnit. With s as the sum of the id, content and media lengths, those ten sit at
        /// bytes 10+s to 19+s; for example, lengths 4, 6 and 2 put them at bytes 22 to 31 of a
        /// 32-byte message. Any read past the end drops the request without a reply.
        /// </summary>
        private void VerifySendTriggerWithPlayStopData(byte[] data)
        {
            String command = "";
            int id_length = 0;
            String id_str = "";
            int timeUnit = 0;
            int content_length = 0;
            String content_str = "";
            int template_type = 1;
            int media_num = 0;
            String media_ids = "";
            int slideshow_type = STATE2;
            int impression_tracking_num = 0;
            int layout_index = MSG_GET_LAYOUT_REQUEST;
            int dynamic_info_flag = ERROR_NO_RESPONSE;
            int shuffling = ERROR_NO_RESPONSE;
            int backup_content = ERROR_NO_RESPONSE;
            int countdown_flag = 0;
            int image_area = 0;
            int always_play_flag = 0;
            try
            {
                // 20 bytes covers the layout with all lengths zero, where the last field sits at
                // byte 19.
                if (data == null || data.Length < 20)
                    return;
                id_length = data[6];
                if (id_length > 0)
                {
                    id_str = Encoding.Unicode.GetString(data, 7, id_length);
                }
                content_length = data[7 + id_length];
                if (content_length > 0)
                {
                    content_str = Encoding.Unicode.GetString(data, 8 + id_length, content_length);
                }
                template_type = data[8 + id_length + content_length];
                media_num = data[9 + id_length + content_length];
                if (media_num > 0)
                {
                    // The MSG_* constants in these offsets stand only for their values 10, 11, 13,
                    // 14, 15, 16 and 18; changing one moves the field that is read.
                    media_ids = Encoding.Unicode.GetString(data, MSG_SEND_FILE_REQUEST + id_length + content_length, media_num);
                }
                slideshow_type = data[MSG_SEND_FILE_REQUEST + id_length + content_length + media_num];
                impression_tracking_num = data[MSG_PUBLISH_PLAYER_REQUEST + id_length + content_length + media_num];
                layout_index = data[12 + id_length + content_length + media_num];
                dynamic_info_flag = data[MSG_UPDATE_PLAYER_REQUEST + id_length + content_length + media_num];
                shuffling = data[MSG_SHOW_HIDDEN_REQUEST + id_length + content_length + media_num];
                backup_content = data[MSG_RS232_COMMAND_REQUEST + id_length + content_length + media_num];
                countdown_flag = data[MSG_PLAYER_KEY_REQUEST + id_length + content_length + media_num];
                image_area = data[17 + id_length + content_length + media_num];
                always_play_flag = data[MSG_SET_DISPLAY_REQUEST + id_length + content_length + media_num];
                timeUnit = data[19 + id_length + content_length + media_num];
                command = "send_trigger_play_stop|" + id_str + "|" + content_str + "|" + template_type + "|" + media_ids + "|" + slideshow_type + "|" + impression_tracking_num + "|" + layout_index + "|" + dynamic_info_flag + "|" + shuffling + "|" + backup_content + "|" + countdown_flag + "|" + image_area + "|" + always_play_flag + "|" + timeUnit;
                // Logged to the report before being forwarded, whether or not the player then
                // accepts it.
                Reporter.logTrigger(content_str, media_ids, DateTime.Now);
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        /// <summary>
        /// Same as the older play/stop layout, with a name field after the id and a main_zone_flag
        /// after always_play_flag. With all lengths zero the fields end at byte 20, so at least 21
        /// bytes are needed for the command to be forwarded.
        /// </summary>
        private void VerifyNewSendTriggerWithPlayStopData(byte[] data)
        {
            String command = "";
            int id_length = 0;
            String id_str = "";
            int name_length = 0;
            String name_str = "";
            int content_length = 0;
            String content_str = "";
            int template_type = 1;
            int media_num = 0;
            String media_ids = "";
            int slideshow_type = STATE2;
            int impression_tracking_num = 0;
            int layout_index = MSG_GET_LAYOUT_REQUEST;
            int dynamic_info_flag = ERROR_NO_RESPONSE;
            int shuffling = ERROR_NO_RESPONSE;
            int backup_content = ERROR_NO_RESPONSE;
            int countdown_flag = 0;
            int image_area = 0;
            int always_play_flag = 0;
            int main_zone_flag = 0;
            try
            {
                if (data == null || data.Length < 20)
                    return;
                id_length = data[6];
                if (id_length > 0)
                {
                    id_str = Encoding.Unicode.GetString(data, 7, id_length);
                }
                name_length = data[7 + id_length];
                if (name_length > 0)
                {
                    name_str = Encoding.Unicode.GetString(data, 8 + id_length, name_length);
                }
                content_length = data[8 + id_length + name_length];
                if (content_length > 0)
                {
                    content_str = Encoding.Unicode.GetString(data, 9 + id_length + name_length, content_length);
                }
                template_type = data[9 + id_length + name_length + content_length];
                media_num = data[10 + id_length + name_length + content_length];
                if (media_num > 0)
                {
                    media_ids = Encoding.Unicode.GetString(data, 11 + id_length + name_length + content_length, media_num);
                }
                slideshow_type = data[11 + id_length + name_length + content_length + media_num];
                impression_tracking_num = data[12 + id_length + name_length + content_length + media_num];
                layout_index = data[13 + id_length + name_length + content_length + media_num];
                dynamic_info_flag = data[14 + id_length + name_length + content_length + media_num];
                shuffling = data[15 + id_length + name_length + content_length + media_num];
                backup_content = data[16 + id_length + name_length + content_length + media_num];
                countdown_flag = data[17 + id_length + name_length + content_length + media_num];
                image_area = data[18 + id_length + name_length + content_length + media_num];
                always_play_flag = data[19 + id_length + name_length + content_length + media_num];
                main_zone_flag = data[20 + id_length + name_length + content_length + media_num];

                command = "new_send_trigger_play_stop|" + id_str + "|" + name_str + "|" + content_str + "|" + template_type + "|" + media_ids + "|" + slideshow_type + "|" + impression_tracking_num + "|" + layout_index + "|" + dynamic_info_flag + "|" + shuffling + "|" + backup_content + "|" + countdown_flag + "|" + image_area + "|" + always_play_flag + "|" + main_zone_flag;
                Reporter.logTrigger(content_str, media_ids, DateTime.Now);
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        /// <summary>
        /// 18-byte reply: id at byte 6, duration at 10, time at 14, each a big-endian Int32; text
        /// that does not parse is sent as 0. The arguments arrive as duration, id, time, but the id
        /// is written first.
        /// </summary>
        private void VerifyTriggerWithPlayStopResponseData(String duration, String id, String time)
        {
            try
            {
                byte[] data = new byte[18];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = MSG_SEND_TRIGGER_PLAY_STOP_RESPONSE;
                data[3] = 0;
                data[4] = 18;
                data[5] = 0;
                int id_int = 0;
                try
                {
                    id_int = Int32.Parse(id);
                }
                catch { }
                uint id_num = (uint)IPAddress.HostToNetworkOrder(id_int);
                byte[] id_num_buffer = new byte[4];
                id_num_buffer = BitConverter.GetBytes(id_num);
                Array.Copy(id_num_buffer, 0, data, 6, 4);
                Array.Clear(id_num_buffer, 0, 4);
                id_num_buffer = null;

                int duration_int = 0;
                try
                {
                    duration_int = Int32.Parse(duration);
                }
                catch { }
                uint duration_num = (uint)IPAddress.HostToNetworkOrder(duration_int);
                byte[] duration_num_buffer = new byte[4];
                duration_num_buffer = BitConverter.GetBytes(duration_num);
                Array.Copy(duration_num_buffer, 0, data, MSG_SEND_FILE_REQUEST, 4);
                Array.Clear(duration_num_buffer, 0, 4);
                duration_num_buffer = null;

                int time_int = 0;
                try
                {
                    time_int = Int32.Parse(time);
                }
                catch { }
                uint time_num = (uint)IPAddress.HostToNetworkOrder(time_int);
                byte[] time_num_buffer = new byte[4];
                time_num_buffer = BitConverter.GetBytes(time_num);
                Array.Copy(time_num_buffer, 0, data, MSG_SHOW_HIDDEN_REQUEST, 4);
                Array.Clear(time_num_buffer, 0, 4);
                time_num_buffer = null;

                SendMsgToClient(data);
                Array.Clear(data, 0, 18);
            }
            catch { }
        }
        private void VerifyGetTriggerLayerRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 6)
                    return;
                string command = CMD_GET_TRIGGER_LAYER;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        /// <summary>
        /// Reply: 4-byte big-endian text length at byte 6, UTF-16LE text from byte 10.
        /// </summary>
        private void VerifyGetTriggerLayerResponseData(String trigger_layers)
        {
            try
            {
                int trigger_layers_length = 0;
                byte[] trigger_layers_buffer = null;
                if (!String.IsNullOrEmpty(trigger_layers))
                {
                    trigger_layers_buffer = Encoding.Unicode.GetBytes(trigger_layers);
                    trigger_layers_length = trigger_layers_buffer.Length;
                }
                int result_length = 10 + trigger_layers_length;
                byte[] result_buffer = new byte[result_length];
                //change data length to byte array
                byte[] data_length_buffer = GetMsgLengthFromInt(result_length);
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_GET_TRIGGER_LAYER_RESPONSE;
                result_buffer[3] = data_length_buffer[0];
                result_buffer[4] = data_length_buffer[1];
                result_buffer[5] = 0;

                uint trigger_layers_length_num = (uint)IPAddress.HostToNetworkOrder(trigger_layers_length);
                byte[] trigger_layers_length_num_buffer = new byte[4];
                trigger_layers_length_num_buffer = BitConverter.GetBytes(trigger_layers_length_num);
                Array.Copy(trigger_layers_length_num_buffer, 0, result_buffer, 6, 4);
                Array.Clear(trigger_layers_length_num_buffer, 0, 4);
                trigger_layers_length_num_buffer = null;
                if (trigger_layers_length > 0 && trigger_layers_buffer != null)
                {
                    Array.Copy(trigger_layers_buffer, 0, result_buffer, MSG_SEND_FILE_REQUEST, trigger_layers_length);
                    Array.Clear(trigger_layers_buffer, 0, trigger_layers_length);
                }
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        /// <summary>
        /// Byte 6 is forwarded as the immediate-exit flag.
        /// </summary>
        private void VerifyExitTriggerRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 7)
                    return;
                int immediately_exit = data[6];
                string command = CMD_EXIT_TRIGGER + "|" + immediately_exit;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }

        /// <summary>
        /// Id length and id from byte 6, then the immediate-exit flag right after the id.
        /// </summary>
        private void VerifyNewExitTriggerRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 8)
                    return;
                int id_length = 0;
                String id_str = "";
                id_length = data[6];
                if (id_length > 0)
                {
                    id_str = Encoding.Unicode.GetString(data, 7, id_length);
                }
                int immediately_exit = data[7 + id_length];
                String command = CMD_NEW_EXIT_TRIGGER + "|" + id_str + "|" + immediately_exit;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifyExitTriggerResponseData()
        {
            try
            {
                byte[] data = new byte[6];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = MSG_SEND_TRIGGER_EXIT_RESPONSE;
                data[3] = 0;
                data[4] = 6;
                data[5] = 0;
                SendMsgToClient(data);
                Array.Clear(data, 0, 6);
            }
            catch { }
        }
        /// <summary>
        /// Id and content are laid out as in play/stop, then come the template byte, media_num (a
        /// count, not a string), seven one-byte fields and a 4-byte big-endian time. With s as the
        /// sum of the id and content lengths, the time sits at bytes 17+s to 20+s, so the shortest
        /// message is 21 bytes.
        /// </summary>
        private void VerifySendTextOverlayData(byte[] data)
        {
            String command = "";
            int id_length = 0;
            String id_str = "";
            int timeUnit = 0;
            int content_length = 0;
            String content_str = "";
            int template_type = STATE2;
            int media_num = 0;
            int impression_tracking_num = 0;
            int layout_index = MSG_GET_LAYOUT_REQUEST;
            int dynamic_info_flag = ERROR_NO_RESPONSE;
            int backup_content = ERROR_NO_RESPONSE;
            int countdown_flag = 0;
            int image_area = 0;
            int always_play_flag = 0;
            try
            {
                if (data == null || data.Length < 21)
                    return;
                id_length = data[6];
                if (id_length > 0)
                {
                    id_str = Encoding.Unicode.GetString(data, 7, id_length);
                }
                content_length = data[7 + id_length];
                if (content_length > 0)
                {
                    content_str = Encoding.Unicode.GetString(data, 8 + id_length, content_length);
                }
                template_type = data[8 + id_length + content_length];
                media_num = data[9 + id_length + content_length];
                impression_tracking_num = data[MSG_SEND_FILE_REQUEST + id_length + content_length];
                layout_index = data[MSG_PUBLISH_PLAYER_REQUEST + id_length + content_length];
                dynamic_info_flag = data[12 + id_length + content_length];
                backup_content = data[MSG_UPDATE_PLAYER_REQUEST + id_length + content_length];
                countdown_flag = data[MSG_SHOW_HIDDEN_REQUEST + id_length + content_length];
                image_area = data[MSG_RS232_COMMAND_REQUEST + id_length + content_length];
                always_play_flag = data[MSG_PLAYER_KEY_REQUEST + id_length + content_length];
                byte[] time_buffer = new byte[4];
                Array.Copy(data, 17 + id_length + content_length, time_buffer, 0, 4);
                // The time is the only multi-byte field of this request and is read as big-endian.
                timeUnit = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(time_buffer, 0));
                command = CMD_SEND_TEXT_OVERLAY + "|" + id_str + "|" + content_str + "|" + template_type + "|" + media_num + "|" + impression_tracking_num + "|" + layout_index + "|" + dynamic_info_flag + "|" + backup_content + "|" + countdown_flag + "|" + image_area + "|" + always_play_flag + "|" + timeUnit;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifyTextOverlayResponseData()
        {
            try
            {
                byte[] data = new byte[6];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = MSG_SEND_TEXT_OVERLAY_RESPONSE;
                data[3] = 0;
                data[4] = 6;
                data[5] = 0;
                SendMsgToClient(data);
                Array.Clear(data, 0, 6);
            }
            catch { }
        }
        private void VerifyExitTextOverlayRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 6)
                    return;
                string command = CMD_EXIT_TEXT_OVERLAY;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifyExitTextOverlayResponseData()
        {
            try
            {

                byte[] data = new byte[6];
                data[0] = HEADER_RESPONSE1;
                data[1] = HEADER_RESPONSE2;
                data[2] = MSG_TEXT_OVERLAY_EXIT_RESPONSE;
                data[3] = 0;
                data[4] = 6;
                data[5] = 0;
                SendMsgToClient(data);
                Array.Clear(data, 0, 6);
            }
            catch { }
        }
        private void VerifyGetLayoutRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 6)
                    return;
                string command = CMD_GET_LAYOUT;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifyGetLayoutResponseData(String xml_str)
        {
            try
            {
                int xml_str_length = 0;
                byte[] xml_str_buffer = null;
                if (!String.IsNullOrEmpty(xml_str))
                {
                    xml_str_buffer = Encoding.Unicode.GetBytes(xml_str);
                    xml_str_length = xml_str_buffer.Length;
                }
                int result_length = 10 + xml_str_length;
                byte[] result_buffer = new byte[result_length];
                //change data length to byte array
                byte[] data_length_buffer = GetMsgLengthFromInt(result_length);
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_GET_LAYOUT_RESPONSE;
                result_buffer[3] = data_length_buffer[0];
                result_buffer[4] = data_length_buffer[1];
                result_buffer[5] = 0;

                uint xml_str_length_num = (uint)IPAddress.HostToNetworkOrder(xml_str_length);
                byte[] xml_str_length_num_buffer = new byte[4];
                xml_str_length_num_buffer = BitConverter.GetBytes(xml_str_length_num);
                Array.Copy(xml_str_length_num_buffer, 0, result_buffer, 6, 4);
                Array.Clear(xml_str_length_num_buffer, 0, 4);
                xml_str_length_num_buffer = null;
                if (xml_str_length > 0 && xml_str_buffer != null)
                {
                    Array.Copy(xml_str_buffer, 0, result_buffer, MSG_SEND_FILE_REQUEST, xml_str_length);
                    Array.Clear(xml_str_buffer, 0, xml_str_length);
                }
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        private void VerifyGetMainZoneRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 6)
                    return;
                string command = CMD_GET_MAIN_ZONE;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        /// <summary>
        /// The show name length is one byte at 6 and the name starts at 7.
        /// </summary>
        private void VerifyGetMainzoneResponseData(String show_name)
        {
            try
            {
                int show_name_length = 0;
                byte[] show_name_buffer = null;
                if (!String.IsNullOrEmpty(show_name))
                {
                    show_name_buffer = Encoding.Unicode.GetBytes(show_name);
                    show_name_length = show_name_buffer.Length;
                }
                int result_length = 7 + show_name_length;
                //change data length to byte array
                byte[] data_length_buffer = GetMsgLengthFromInt(result_length);
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_GET_MAIN_ZONE_RESPONSE;
                result_buffer[3] = data_length_buffer[0];
                result_buffer[4] = data_length_buffer[1];
                result_buffer[5] = 0;

                result_buffer[6] = (byte)show_name_length;
                if (show_name_length > 0 && show_name_buffer != null)
                {
                    Array.Copy(show_name_buffer, 0, result_buffer, 7, show_name_length);
                    Array.Clear(show_name_buffer, 0, show_name_length);
                }
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        private void VerifyGetAvtiveContentRemainingTimeRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 7)
                    return;
                string command = CMD_GET_ACTIVE_CONTENT_REMAIN_TIME;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        /// <summary>
        /// Fixed 10-byte reply; the duration is a big-endian Int32 at byte 6, 0 when it does not
        /// parse.
        /// </summary>
        private void VerifyGetAvtiveContentRemainingTimeResponseData(String duration)
        {
            try
            {
                int listSize = 10;

                //change data length to byte array
                byte[] dataLengthAry = this.GetMsgLengthFromInt(listSize);

                // re-create response key list header
                byte[] dataAry1 = new byte[listSize];
                dataAry1[0] = HEADER_RESPONSE1;
                dataAry1[1] = HEADER_RESPONSE2;
                dataAry1[2] = MSG_GET_ACTIVE_CONTENT_REMAIN_TIME_RESPONSE;
                dataAry1[3] = dataLengthAry[0];
                dataAry1[4] = dataLengthAry[1];
                dataAry1[5] = 0;

                int duration_int = 0;
                try
                {
                    duration_int = Int32.Parse(duration);
                }
                catch { }
                uint duration_int_unit = (uint)IPAddress.HostToNetworkOrder(duration_int);
                byte[] duration_int_buffer = new byte[4];
                duration_int_buffer = BitConverter.GetBytes(duration_int_unit);
                Array.Copy(duration_int_buffer, 0, dataAry1, 6, 4);
                Array.Clear(duration_int_buffer, 0, 4);
                duration_int_buffer = null;
                SendMsgToClient(dataAry1);
                Array.Clear(dataAry1, 0, listSize);
            }
            catch
            {
                return;
            }
        }
        private void VerifyGetTopMostRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 6)
                    return;
                string command = CMD_GET_TOP_MOST;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifySetTopMostRequestData(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 7)
                    return;
                int top_most = data[6];
                string command = CMD_SET_TOP_MOST + "|" + top_most;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        /// <summary>
        /// Non-numeric text throws and sends no reply; the value is cut to its low byte.
        /// </summary>
        private void VerifyGetTopMostResponseData(String top_most)
        {
            try
            {
                int top_most_int = Int32.Parse(top_most);
                int result_length = 7;
                //change data length to byte array
                byte[] data_length_buffer = GetMsgLengthFromInt(result_length);
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_TOP_MOST_RESPONSE;
                result_buffer[3] = data_length_buffer[0];
                result_buffer[4] = data_length_buffer[1];
                result_buffer[5] = 0;
                result_buffer[6] = (byte)top_most_int;
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }

        private void VerifyAIMTriggerData(byte[] data)
        {
            String command = "";
            int id_length = 0;
            String id_str = "";
            try
            {
                if (data == null || data.Length < 7)
                    return;
                id_length = data[6];
                if (id_length > 0)
                {
                    id_str = Encoding.Unicode.GetString(data, 7, id_length);
                }
                command = "aim_trigger|" + id_str;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifyAIMTriggerResponseData()
        {
            try
            {
                int result_length = 6;
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_AIM_TRIGGER_RESPONSE;
                result_buffer[3] = 0;
                result_buffer[4] = (byte)result_length;
                result_buffer[5] = 0;
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        /// <summary>
        /// Two length-prefixed UTF-16LE strings from byte 6. One leading "?" is removed only when
        /// the string has at least two characters, so a lone "?" is forwarded.
        /// </summary>
        private void VerifyTriggerContentData(byte[] data)
        {
            String command = "";
            int content_length = 0;
            String content_str = "";
            int main_content_length = 0;
            String main_content_str = "";
            try
            {
                if (data == null || data.Length < 8)
                    return;
                content_length = data[6];
                if (content_length > 0)
                {
                    content_str = Encoding.Unicode.GetString(data, 7, content_length);
                    if (content_str.Length >= 2)
                    {
                        if (content_str.StartsWith("?"))
                        {
                            content_str = content_str.Substring(1);
                        }
                    }
                }
                main_content_length = data[7 + content_length];
                if (main_content_length > 0)
                {
                    main_content_str = Encoding.Unicode.GetString(data, 8 + content_length, main_content_length);
                    if (main_content_str.Length >= 2)
                    {
                        if (main_content_str.StartsWith("?"))
                        {
                            main_content_str = main_content_str.Substring(1);
                        }
                    }
                }
                command = "trigger_content|" + content_str + "|" + main_content_str;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifyTriggerContentResponseData()
        {
            try
            {
                int result_length = 6;
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_TRIGGER_CONTENT_RESPONSE;
                result_buffer[3] = 0;
                result_buffer[4] = (byte)result_length;
                result_buffer[5] = 0;
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        private void VerifyTriggerMainZoneData(byte[] data)
        {
            String command = "";
            int content_flag = 0;
            try
            {
                if (data == null || data.Length < 7)
                    return;
                content_flag = data[6];
                command = "trigger_main_zone|" + content_flag;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifyTriggerMainZoneResponseData()
        {
            try
            {
                int result_length = 6;
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_TRIGGER_MAIN_ZONET_RESPONSE;
                result_buffer[3] = 0;
                result_buffer[4] = (byte)result_length;
                result_buffer[5] = 0;
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        /// <summary>
        /// Id length and id from byte 6, then the immediate flag after the id; with an empty id the
        /// flag is byte 7.
        /// </summary>
        private void VerifySkipData(byte[] data)
        {
            String command = "";
            int id_length = 0;
            String id_str = "";
            int immediately_flag = 0;
            try
            {
                if (data == null || data.Length < 7)
                    return;
                id_length = data[6];
                if (id_length > 0)
                {
                    id_str = Encoding.Unicode.GetString(data, 7, id_length);
                }
                immediately_flag = data[7 + id_length];
                command = "skip|" + id_str + "|" + immediately_flag;
                StartToTalkPlayerTimer(command);
            }
            catch { }
        }
        private void VerifySkipResponseData()
        {
            try
            {
                int result_length = 6;
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = MSG_SKIP_RESPONSE;
                result_buffer[3] = 0;
                result_buffer[4] = (byte)result_length;
                result_buffer[5] = 0;
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch { }
        }
        /// <summary>
        /// Only one player request runs at a time: a new command aborts any earlier thread and
        /// timer before starting its own. The 10 s one-shot timer sends a no-response reply if the
        /// hand-off has not finished by then.
        /// </summary>
        private void StartToTalkPlayerTimer(String command)
        {
            if (!String.IsNullOrEmpty(command))
            {
                _talk_player_command = command;
                DisposeTalkPlayerTimer();
                talkPlayerThreadTimer = new Timer(new TimerCallback(CheckThreadCallBack), null, 10000, -1);
                playerThread = new Thread(new ThreadStart(TalkPlayer));
                playerThread.Start();
            }
        }
        /// <summary>
        /// A false return sends the no-response reply at once; otherwise disposing the timer
        /// cancels the 10 s fallback. The player's actual answer arrives separately through
        /// SendAgentMsg.
        /// </summary>
        private void TalkPlayer()
        {
            try
            {
                if (!AppUtil.sendFormMessage("Bramero Player", "sBramero|" + _talk_player_command))
                {
                    PlayerNoResponseData();
                }
                DisposeTalkPlayerTimer();
            }
            catch { }
        }
        /// <summary>
        /// Fires when the hand-off has not finished within 10 s: aborts it and sends the
        /// no-response reply.
        /// </summary>
        private void CheckThreadCallBack(object sender)
        {
            try
            {
                DisposeTalkPlayerTimer();
                PlayerNoResponseData();
            }
            catch (Exception ex)
            {
                Logger.playStatus("[PlayerStatus]CheckThreadCallBack error! " + ex.Message);
            }
        }
        private void DisposeTalkPlayerTimer()
        {
            try
            {
                if (talkPlayerThreadTimer != null)
                {
                    talkPlayerThreadTimer.Dispose();
                    talkPlayerThreadTimer = null;
                }
                if (playerThread != null)
                {
                    playerThread.Abort();
                    playerThread = null;
                }
            }
            catch { }
        }
        /// <summary>
        /// Expects "player|&lt;command&gt;|&lt;args&gt;". Only the listed commands answer the
        /// publisher; other types and commands are ignored, and missing arguments throw into the
        /// catch with no reply. Nothing is sent once the connection is closed.
        /// </summary>
        public void SendAgentMsg(String msg)
        {
            try
            {
                if (String.IsNullOrEmpty(msg) || this._client == null || this._stream == null)
                    return;
                string[] ary1 = msg.Split("|".ToCharArray());
                String commandType = ary1[0];
                switch (commandType)
                {
                    case "player":
                        String returnCommand = ary1[1];
                        switch (returnCommand)
                        {
                            case CMD_ACTIVE_CONTENT:
                                VerifyActiveContentResponseData(ary1[2]);//for API
                                break;
                            case CMD_SEND_TRIGGER_PLAYER_STOP:
                                VerifyTriggerWithPlayStopResponseData(ary1[2], ary1[3], ary1[4]);
                                break;
                            case CMD_EXIT_TRIGGER:
                                VerifyExitTriggerResponseData();
                                break;
                            case CMD_SEND_TEXT_OVERLAY:
                                VerifyTextOverlayResponseData();
                                break;
                            case CMD_EXIT_TEXT_OVERLAY:
                                VerifyExitTextOverlayResponseData();
                                break;
                            case CMD_GET_LAYOUT:
                                VerifyGetLayoutResponseData(ary1[2]);
                                break;
                            case CMD_GET_MAIN_ZONE:
                                VerifyGetMainzoneResponseData(ary1[2]);
                                break;
                            case CMD_GET_ACTIVE_CONTENT_REMAIN_TIME:
                                VerifyGetAvtiveContentRemainingTimeResponseData(ary1[2]);
                                break;
                            case CMD_GET_TOP_MOST:
                                VerifyGetTopMostResponseData(ary1[2]);
                                break;
                            case CMD_GET_TRIGGER_LAYER:
                                VerifyGetTriggerLayerResponseData(ary1[2]);
                                break;
                            case CMD_AIM_TRIGGER:
                                VerifyAIMTriggerResponseData();
                                break;
                            case CMD_TRIGGER_CONTENT:
                                VerifyTriggerContentResponseData();
                                break;
                            case CMD_TRIGGER_MAIN_ZONE:
                                VerifyTriggerMainZoneResponseData();
                                break;
                            case CMD_SKIP:
                                VerifySkipResponseData();
                                break;
                        }
                        break;
                }
            }
            catch { }
        }
        /// <summary>
        /// Keeps a private copy of the first length bytes for ReSend, dropping the previous copy.
        /// Ignored when length is zero or larger than the buffer.
        /// </summary>
        private void CopyLastByte(byte[] request, int length)
        {
            try
            {
                if (request != null && request.Length >= length && length > 0)
                {
                    if (_last_request != null)
                    {
                        Array.Clear(_last_request, 0, _last_request.Length);
                        _last_request = null;
                    }
                    _last_request = new byte[length];
                    Array.Copy(request, 0, _last_request, 0, length);
                }
            }
            catch { }
        }
        /// <summary>
        /// With nothing stored, a resend request closes the connection.
        /// </summary>
        private void ReSend()
        {
            try
            {
                if (_last_request != null)
                {
                    SendMsgToClient(_last_request);
                }
                else
                {
                    CloseListen();
                }
            }
            catch
            {
                CloseListen();
            }
        }
        /// <summary>
        /// Counts resend requests since the last well-formed API1 message; the eleventh closes the
        /// connection instead of asking again. The request is a 6-byte API1 message with no
        /// payload.
        /// </summary>
        private void ReSendRequest()
        {
            try
            {
                resendNum++;
                if (resendNum > 10)
                {
                    Logger.connect("[Player Client]Lose bytes  for more than 10 times.Disconnect from publisher.");
                    CloseListen();
                    return;
                }
                int result_length = 6;
                byte[] result_buffer = new byte[result_length];
                result_buffer[0] = HEADER_RESPONSE1;
                result_buffer[1] = HEADER_RESPONSE2;
                result_buffer[2] = API_VERSION1;
                result_buffer[3] = MSG_RE_SEND_RESPONSE;
                result_buffer[4] = 0;
                result_buffer[5] = (byte)result_length;
                SendMsgToClient(result_buffer);
                Array.Clear(result_buffer, 0, result_length);
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]ReSend error: " + error.Message + " . Try again.");
                ReSendRequest();
            }
        }
        /// <summary>
        /// Big-endian, high byte first. Example: 0x01, 0x2C gives 300.
        /// </summary>
        private int GetMsgLengthFromByte(byte byte_one, byte byte_two)
        {
            return (byte_one * 256) + byte_two;
        }
        /// <summary>
        /// Inverse of GetMsgLengthFromByte: 300 gives {1, 44}. Only 0 to 65535 round-trip, because
        /// the cast keeps the low 8 bits of msg_length / 256; 65536 gives {0, 0}.
        /// </summary>
        private byte[] GetMsgLengthFromInt(int msg_length)
        {
            byte[] length_buffer = new byte[2];
            length_buffer[0] = (byte)(msg_length / 256);
            length_buffer[1] = (byte)(msg_length % 256);
            return length_buffer;
        }
        //File
        public void CheckSendFile(int file_type, int file_size, String file_name)
        {
            int file_name_length = 0;
            byte[] file_name_buffer = null;
            if (!String.IsNullOrEmpty(file_name))
            {
                file_name_buffer = Encoding.Unicode.GetBytes(file_name);
                file_name_length = file_name_buffer.Length;
            }
            // Check-file message: byte 6 file type, bytes 7 to 10 the size in machine byte order
            // (not big-endian like the length field), UTF-16LE name from byte 11.
            int msg_length = 11 + file_name_length;
            byte[] length_buffer = GetMsgLengthFromInt(msg_length);
            byte[] msg_buffer = new byte[msg_length];
            msg_buffer[0] = HEADER_RESPONSE1;
            msg_buffer[1] = HEADER_RESPONSE2;
            msg_buffer[2] = API_VERSION1;
            msg_buffer[3] = MSG_CHECK_FILE_INFO_REQUEST;
            msg_buffer[4] = length_buffer[0];
            msg_buffer[5] = length_buffer[1];
            msg_buffer[6] = (byte)file_type;
            byte[] file_size_buffer = BitConverter.GetBytes(file_size);
            Array.Copy(file_size_buffer, 0, msg_buffer, 7, 4);
            Array.Clear(file_size_buffer, 0, 4);
            file_size_buffer = null;
            if (file_name_length > 0 && file_name_buffer != null)
            {
                Array.Copy(file_name_buffer, 0, msg_buffer, 11, file_name_length);
                Array.Clear(file_name_buffer, 0, file_name_length);
                file_name_buffer = null;
            }
            CopyLastByte(msg_buffer, msg_length);
            SendMsgToClient(msg_buffer);
            Array.Clear(msg_buffer, 0, msg_length);
            msg_buffer = null;
            Logger.fine("[PlayerTCPClient]Check file info ...");
        }
        /// <summary>
        /// Outgoing transfer. The publisher answers the check-file message with
        /// MSG_CHECK_FILE_INFO_RESPONSE, bytes 6 and 7 both 0, which opens the file and sends the
        /// first chunk. Each MSG_SEND_FILE_RESPONSE with byte 6 = 0 and byte 7 = 1 asks for the
        /// next chunk. Chunks carry flag 1 in byte 6 and up to 2041 bytes; at end of file a 7-byte
        /// message with flag 0 is sent and the file closed. The next acknowledgement finds no open
        /// file and falls through to NextFile. Example: a 5000-byte file goes as 2041, 2041 and 918
        /// bytes, then the end marker.
        /// </summary>
        private void SendFile()
        {
            try
            {
                if (_fs != null)
                {
                    byte[] msg_buffer = new byte[BufferSize];
                    msg_buffer[0] = HEADER_RESPONSE1;
                    msg_buffer[1] = HEADER_RESPONSE2;
                    msg_buffer[2] = API_VERSION1;
                    msg_buffer[3] = MSG_SEND_FILE_REQUEST;
                    msg_buffer[4] = 0;
                    msg_buffer[5] = 7;
                    msg_buffer[6] = 1;
                    int nBytes = _fs.Read(msg_buffer, 7, BufferSize - 7);
                    if (nBytes > 0)
                    {
                        byte[] length_buffer = GetMsgLengthFromInt(nBytes + 7);
                        msg_buffer[4] = length_buffer[0];
                        msg_buffer[5] = length_buffer[1];
                        CopyLastByte(msg_buffer, nBytes + 7);
                        // Written directly, so a write error is caught below and ends the transfer
                        // through NextFile.
                        _stream.Write(msg_buffer, 0, nBytes + 7);
                        Array.Clear(length_buffer, 0, 2);
                        length_buffer = null;
                        Array.Clear(msg_buffer, 0, msg_buffer.Length);
                        msg_buffer = null;
                    }
                    else
                    {
                        msg_buffer[6] = 0;
                        CopyLastByte(msg_buffer, 7);
                        _stream.Write(msg_buffer, 0, 7);
                        Array.Clear(msg_buffer, 0, msg_buffer.Length);
                        msg_buffer = null;
                        _fs.Close();
                        _fs.Dispose();
                        _fs = null;
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerTCPClient] SendFile error: " + ex.Message);
            }
            this.NextFile();
        }
        private void VerifyCheckSendFile(byte[] msg_buffer)
        {
            try
            {
                if (msg_buffer[6] == 0 && msg_buffer[7] == 0 && !String.IsNullOrEmpty(_current_send_file_path) && File.Exists(_current_send_file_path))
                {
                    if (_fs != null)
                    {
                        _fs.Close();
                        _fs.Dispose();
                        _fs = null;
                    }
                    // Opened only when the publisher reports bytes 6 and 7 as 0 and the export
                    // still exists; otherwise the transfer ends through NextFile.
                    _fs = new FileStream(_current_send_file_path, FileMode.Open, FileAccess.Read);
                    SendFile();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerTCPClient] VerifyCheckFile error: " + ex.Message);
            }
            this.NextFile();
        }
        private void VerifySaveSendFile(byte[] msg_buffer)
        {
            try
            {
                if (msg_buffer[6] == 0 && msg_buffer[7] == 1)
                {
                    this.SendFile();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerTCPClient] VerifySendFile error: " + ex.Message);
            }
            this.NextFile();
        }
        /// <summary>
        /// Only FILE7 has a follow-up: completing the application restore.
        /// </summary>
        public void NextFile()
        {
            _file_index++;
            Thread.Sleep(50);
            switch (_current_file_type)
            {
                case FILE0:
                    break;
                case FILE1:
                    break;
                case FILE2:
                    break;
                case FILE3:
                    break;
                case FILE4:
                    break;
                case FILE5:
                    break;
                case FILE6:
                    break;
                case FILE7:
                    RestoreApplicationComplete();
                    break;
            }
        }
        /// <summary>
        /// Picks the target for an incoming file and opens a new stream on it; false refuses the
        /// file. FILE1 first applies config.txt and then sets XML_PATH from application and
        /// location, which FILE2 and the later publish steps depend on.
        /// </summary>
        private Boolean CheckReceiveFile(int file_type, int file_size, String file_name)
        {
            try
            {
                _current_file_type = file_type;
                String dirPath = "";
                String xmlPath = "";
                String fileName = "";

                switch (file_type)
                {
                    case FILE0:
                        dirPath = CACHE_ROOT;
                        fileName = "config.txt";
                        break;
                    case FILE1:
                        this.getRemoteConfiguration();

                        XML_PATH = XMLSettings.readString("application") + "/" + XMLSettings.readString("location") + "/";

                        dirPath = CACHE_TEMP + XML_PATH;
                        fileName = "site_layout.xml";
                        xmlPath = CACHE_ROOT + XML_PATH;
                        break;
                    case FILE2:
                        dirPath = CACHE_TEMP + XML_PATH;
                        fileName = file_name;
                        break;
                    case FILE3:
                        dirPath = CACHE_TEMP + "templates/";
                        fileName = file_name;
                        break;
                    case FILE4:
                        dirPath = CACHE_TEMP + "MediaAssets/";
                        xmlPath = CACHE_ROOT + "MediaAssets/";
                        fileName = file_name;
                        //check file first 
                        String oldFile = xmlPath + file_name;
                        // Refused when the cached copy already has the same size.
                        if (!CheckReceiveFileSize(oldFile, file_size))
                        {
                            return false;
                        }
                        break;
                    case FILE5:
                        dirPath = AppUtil.GetAppPath() + "update_zip/";
                        fileName = "update.zip";
                        break;
                    case FILE6:
                        dirPath = AppUtil.GetAppPath() + "rs232/";
                        fileName = file_name;
                        break;
                }
                // The name from the message must resolve below the target folder. Any other type
                // leaves both strings empty; GetFullPath then throws and the catch refuses the
                // file.
                if (!IsInsideFolder(dirPath, dirPath + fileName))
                {
                    Logger.connect("[Player Client]Rejected file name: " + fileName);
                    return false;
                }
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                _current_file_path = dirPath + fileName;
                if (!Directory.Exists(Path.GetDirectoryName(_current_file_path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_current_file_path));
                }
                // Any existing file is deleted first because the stream is opened with CreateNew.
                FileUtil.DeleteFile(_current_file_path);
                if (_fs != null)
                {
                    _fs.Close();
                    _fs.Dispose();
                    _fs = null;
                }
                _fs = new FileStream(_current_file_path, FileMode.CreateNew, FileAccess.Write);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only when path resolves strictly below folder, compared case-insensitively after
        /// ".." segments are resolved. Example: folder "C:\app\rs232\" with name "..\x.exe"
        /// resolves to "C:\app\x.exe" and is rejected; an empty name resolves to the folder itself
        /// and is rejected too.
        /// </summary>
        private static bool IsInsideFolder(String folder, String path)
        {
            String root = Path.GetFullPath(folder);
            String separator = Path.DirectorySeparatorChar.ToString();
            if (!root.EndsWith(separator))
                root += separator;
            String full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
        }

        /// <summary>
        /// True means the file should be received: there is no cached copy, or its size differs.
        /// The same size, or any error, returns false.
        /// </summary>
        public Boolean CheckReceiveFileSize(String oldFile, int newFileSize)
        {
            try
            {
                if (!System.IO.File.Exists(oldFile))
                {
                    return true;
                }

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(oldFile);
                long oldFileSize = fileInfo.Length;
                if (newFileSize != (int)oldFileSize)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Incoming check-file: byte 6 type, bytes 7 to 10 the size in machine byte order, UTF-16LE
        /// name from byte 11. Reply byte 6 is 1 only when parsing threw; byte 7 is 1 when the file
        /// is refused, including an unchanged media file.
        /// </summary>
        private void VerifyCheckReceiveFile(byte[] msg_buffer)
        {
            int result = 0;
            int continue_download = 0;
            try
            {
                int file_type = msg_buffer[6];
                byte[] file_size_buffer = new byte[4];
                Array.Copy(msg_buffer, 7, file_size_buffer, 0, 4);
                int file_size = BitConverter.ToInt32(file_size_buffer, 0);
                Array.Clear(file_size_buffer, 0, 4);
                file_size_buffer = null;
                string name_str = Encoding.Unicode.GetString(msg_buffer, 11, msg_buffer.Length - 11);

                if (!this.CheckReceiveFile(file_type, file_size, name_str))
                {
                    result = 1;
                }
            }
            catch
            {
                continue_download = 1;
            }
            try
            {
                int msg_length = 8;
                byte[] msg_buffer_1 = new byte[msg_length];
                msg_buffer_1[0] = HEADER_RESPONSE1;
                msg_buffer_1[1] = HEADER_RESPONSE2;
                msg_buffer_1[2] = API_VERSION1;
                msg_buffer_1[3] = MSG_CHECK_FILE_INFO_RESPONSE;
                msg_buffer_1[4] = 0;
                msg_buffer_1[5] = 8;
                msg_buffer_1[6] = (byte)continue_download;
                msg_buffer_1[7] = (byte)result;
                CopyLastByte(msg_buffer_1, 8);
                SendMsgToClient(msg_buffer_1);
                Array.Clear(msg_buffer_1, 0, msg_length);
                msg_buffer_1 = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Check file info error: " + error.Message);
            }
        }
        /// <summary>
        /// Incoming chunk: byte 6 = 1 appends bytes 7 onward to the open stream, and any other
        /// value closes it as complete. Reply byte 6 is 1 on failure or when no stream is open;
        /// byte 7 is 1 when a chunk was written. This reply is not stored for resend.
        /// </summary>
        private void VerifySaveReceiveFile(byte[] msg_buffer)
        {
            int result = 0;
            int trans_flag = 0;
            try
            {
                if (msg_buffer[6] == 1)
                {
                    if (_fs != null)
                    {
                        _fs.Write(msg_buffer, 7, msg_buffer.Length - 7);
                        trans_flag = 1;
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else
                {
                    Logger.connect("[Player Client]Save file successfully: " + _current_file_path);
                    if (_fs != null)
                    {
                        _fs.Close();
                        _fs.Dispose();
                        _fs = null;
                    }
                }
            }
            catch
            {
                result = 1;
            }
            try
            {
                int msg_length = 8;
                byte[] msg_buffer_1 = new byte[msg_length];
                msg_buffer_1[0] = HEADER_RESPONSE1;
                msg_buffer_1[1] = HEADER_RESPONSE2;
                msg_buffer_1[2] = API_VERSION1;
                msg_buffer_1[3] = MSG_SEND_FILE_RESPONSE;
                msg_buffer_1[4] = 0;
                msg_buffer_1[5] = 8;
                msg_buffer_1[6] = (byte)result;
                msg_buffer_1[7] = (byte)trans_flag;
                SendMsgToClient(msg_buffer_1);
                Array.Clear(msg_buffer_1, 0, msg_length);
                msg_buffer_1 = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]Save file error: " + error.Message);
            }
        }

        /// <summary>
        /// 6-byte API1 wait message, stored for resend like the other outgoing requests.
        /// </summary>
        private void SendWaitCommand()
        {
            try
            {
                int msg_length = 6;
                byte[] msg_buffer_1 = new byte[msg_length];
                msg_buffer_1[0] = HEADER_RESPONSE1;
                msg_buffer_1[1] = HEADER_RESPONSE2;
                msg_buffer_1[2] = API_VERSION1;
                msg_buffer_1[3] = MSG_WAIT_REQUEST;
                msg_buffer_1[4] = 0;
                msg_buffer_1[5] = 6;
                CopyLastByte(msg_buffer_1, 6);
                SendMsgToClient(msg_buffer_1);
                Array.Clear(msg_buffer_1, 0, msg_length);
                msg_buffer_1 = null;
            }
            catch (Exception error)
            {
                Logger.connect("[Player Client]SendWaitCommand Error:" + error.Message);
                hasLogout = true;
            }
        }
        /// <summary>
        /// First tick after 1 s, then every second until StopWaitTimer.
        /// </summary>
        private void StartWaitTimer()
        {
            try
            {
                StopWaitTimer();
                timerWait = new Timer(new TimerCallback(timerWait_Tick), null, 1000, 1000);
            }
            catch (Exception e)
            {
                Logger.severe("[Publisher Client]StartWaitTimer error:" + e.Message);
            }
        }
        private void StopWaitTimer()
        {
            try
            {
                if (timerWait != null)
                {
                    timerWait.Dispose();
                    timerWait = null;
                }
            }
            catch (Exception e)
            {
                Logger.severe("[Publisher Client]StopWaitTimer error:" + e.Message);
            }
        }
        private void timerWait_Tick(Object sender)
        {
            try
            {
                SendWaitCommand();
            }
            catch (Exception e)
            {
                Logger.severe("[Publisher Client]timerWait_Tick error:" + e.Message);
            }
        }
    }
}
