/*
 * Loads a description of serial devices and their named byte commands from XML, sends those
 * commands over RS232, and can write the description back out. Manager reads the hardwares root
 * and builds one Hardware per hardware element. Each Hardware reads its port settings and then its
 * commands, and every Command stays bound to that Hardware for its port settings. Each send
 * converts space-separated hex text to bytes, opens the port, writes, waits 500 ms, reads whatever
 * has arrived and closes the port. Commands can also carry comma-separated action tags, so one
 * action sends several commands with a configurable pause between them. When Manager's
 * RS232_COM_PORT is set, it overrides the port name of the hardware in use before each lookup or
 * send.
 */
using com.bramero.logging;
using com.bramero.util;
using System;
using com.bramero.util.RS232;

namespace com.bramero.util.RS232
{

    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    ///  RS232 command execution unit.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Port settings used the first time Send or SendHex builds the serial port; only the
        /// one-argument constructor sets this.
        /// </summary>
        private Hardware m_hardware;
        /// <summary>
        /// Created lazily on the first send and reused by later sends, so a port name changed on
        /// the hardware afterwards does not reach this command.
        /// </summary>
        private OpenNETCF.IO.Ports.SerialPort m_serialPort;
        /// <summary>
        /// Action tags this command answers to; isActionCommand matches against them and
        /// Hardware.getActionCommands uses that to group commands by action.
        /// </summary>
        private System.Collections.ArrayList m_actionList;
        /// <summary>
        /// Space-separated hex byte text such as "02 41 03", converted to bytes by
        /// CommandStringToByteArray only at send time.
        /// </summary>
        private string m_sCommand = "";

        private string m_sName = "";
        private string m_sDescription = "";

        public Command(Hardware hardware)
        {
            m_hardware = hardware;
            m_actionList = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Splits the comma list into tags and drops empty pieces, so "on,,off" gives two tags.
        /// Pieces are not trimmed, so "on, off" keeps the tag " off" with its leading space.
        /// </summary>
        public Command(string sName, string sCommand, string sDesc, string actionlist)
        {
            m_sName = sName;
            m_sCommand = sCommand;
            m_sDescription = sDesc;
            m_actionList = new System.Collections.ArrayList();
            string[] subs = actionlist.Split(','); 
            if (subs != null && subs.Length > 0)
            {
                foreach (string cv in subs)
                {
                    if (cv != null && cv != "")
                    {
                        m_actionList.Add(cv);
                    }
                }
            }
        }

        public string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public string Description
        {
            get { return m_sDescription; }
            set { m_sDescription = value; }
        }

        public string ToExecute
        {
            get { return m_sCommand; }
            set { m_sCommand = value; }
        }
        
        public System.Collections.ArrayList ActionList
        {
            get { return m_actionList; }
            set { m_actionList = value; }
        }

        /// <summary>
        /// Case-sensitive exact comparison with each tag; a null or empty tag list always gives
        /// false.
        /// </summary>
        public bool isActionCommand(string actionstr)
        {
            if (m_actionList != null && m_actionList.Count > 0)
            {
                foreach (string act in m_actionList)
                {
                    if (actionstr.Equals(act))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the port, writes the converted bytes, waits a fixed 500 ms, takes whatever bytes
        /// have arrived as the reply, and closes the port. Any exception, including a bad hex
        /// token, is logged as a warning and returned as null. An empty string means the device
        /// sent nothing within the wait.
        /// </summary>
        public string Send()
        {
            try
            {
                if (m_serialPort == null)
                {
                    m_serialPort = new OpenNETCF.IO.Ports.SerialPort(m_hardware.PortName, m_hardware.BaudRate,
                        m_hardware.Parity_, m_hardware.DataBits, m_hardware.StopBits_);
                }

                // The conversion runs before Open, so a malformed command string fails before the
                // port is touched.
                byte[] command = CommandStringToByteArray(m_sCommand);

                m_serialPort.Open();
                m_serialPort.Write(command, 0, command.Length);
                // This fixed pause is the only wait for the device; ReadExisting returns just what
                // is buffered at that moment.
                System.Threading.Thread.Sleep(500);
                string ack = m_serialPort.ReadExisting();
                m_serialPort.Close();

                Logger.info("[RS232Manager]RS232 command=" + m_sCommand + " " + m_sName + " ack=" + ack);
                return ack;
            }
            catch (Exception e)
            {
                Logger.warning("[RS232Manager]RS232 command=" + m_sCommand + " " + m_sName + " error:" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs the same open, write, wait, read and close sequence as Send, but on hex text passed
        /// in by the caller. It ignores this command's own string and name and shares the cached
        /// port with Send.
        /// </summary>
        public string SendHex(string commandHex)
        {
            try
            {
                if (m_serialPort == null)
                {
                    m_serialPort = new OpenNETCF.IO.Ports.SerialPort(m_hardware.PortName, m_hardware.BaudRate,
                        m_hardware.Parity_, m_hardware.DataBits, m_hardware.StopBits_);
                }

                byte[] command = CommandStringToByteArray(commandHex);

                m_serialPort.Open();
                m_serialPort.Write(command, 0, command.Length);
                System.Threading.Thread.Sleep(500);
                string ack = m_serialPort.ReadExisting();
                m_serialPort.Close();

                Logger.info("[RS232Manager]RS232 hex command=" + commandHex + " ack=" + ack);
                return ack;
            }
            catch (Exception e)
            {
                Logger.warning("[RS232Manager]RS232 command=" + commandHex + " error:" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Fills this command from a command element. The name attribute and the exec child are
        /// required, and RS232_CommanderException is raised when either is absent. The action
        /// attribute and desc child are optional, and a missing one leaves the current value
        /// unchanged. The name is read first so that the exec error message can include it.
        /// </summary>
        public void ReadInfo(System.Xml.XmlNode xNode)
        {
            System.Xml.XmlNode temp_node = xNode.Attributes["name"];
            if (temp_node != null)
            {
                m_sName = temp_node.Value;
            }
            else
            {
                throw new RS232_CommanderException("Command has no name.");
            }

            temp_node = xNode.Attributes["action"];
            if (temp_node != null)
            {
                // A present action attribute replaces the whole tag list rather than adding to it.
                m_actionList = new System.Collections.ArrayList();
                string actionvalue = temp_node.Value;
                string[] subs = actionvalue.Split(','); 
                if (subs != null && subs.Length > 0)
                {
                    foreach (string cv in subs)
                    {
                        if (cv != null && cv != "")
                        {
                            m_actionList.Add(cv);
                        }
                    }
                }
            }

            temp_node = xNode["desc"];
            if (temp_node != null)
            {
                m_sDescription = temp_node.InnerText;
            }

            temp_node = xNode["exec"];
            if (temp_node != null)
            {
                // InnerText includes the text of a CDATA section, which is how GetXml writes exec,
                // so reading and writing round-trip.
                m_sCommand = temp_node.InnerText;
            }
            else
            {
                throw new RS232_CommanderException("Command " + m_sName + " has nothing to execute.");
            }
        }

        /// <summary>
        /// Trims the outer whitespace, splits on single spaces and parses each token in base 16:
        /// "01 A0 FF" gives the bytes 0x01, 0xA0 and 0xFF. Two spaces in a row produce an empty
        /// token, and that or any non-hex token makes the conversion throw. The send methods catch
        /// that exception.
        /// </summary>
        public static byte[] CommandStringToByteArray(string sIn)
        {
            // Split string by ' '
            string st = sIn.Trim();
            string[] temp_char = st.Split(' ');
            // There is one output byte per token, so the array length equals the token count.
            byte[] bOut = new byte[temp_char.Length];
            for (int i = 0; i < temp_char.Length; i++)
            {
                bOut[i] = (byte)System.Convert.ToInt32(temp_char[i], 16);
            }
            return bOut;
        }

        /// <summary>
        /// Builds the element shape ReadInfo expects: name and action attributes, a desc child and
        /// an exec child. Tags are joined with commas and the trailing comma is removed, so
        /// ["on","off"] becomes "on,off". The action attribute is written even when it is empty.
        /// </summary>
        public System.Xml.XmlElement GetXml(System.Xml.XmlDocument xDoc)
        {
            // Create Command Node
            System.Xml.XmlElement command_node = xDoc.CreateElement("command");

            System.Xml.XmlAttribute name_attr = xDoc.CreateAttribute("name");
            name_attr.Value = m_sName;
            command_node.Attributes.Append(name_attr);

            System.Xml.XmlAttribute action_attr = xDoc.CreateAttribute("action");
            string actioncom = "";
            if(m_actionList != null && m_actionList.Count > 0)
            {
                foreach(string cv in m_actionList)
                {
                    if (cv != null && cv != "")
                    {
                        actioncom = actioncom + cv + ",";
                    }
                }
                if (actioncom.EndsWith(","))
                {
                    actioncom = actioncom.Remove(actioncom.Length - 1, 1);
                }
            }
            action_attr.Value = actioncom;
            command_node.Attributes.Append(action_attr);

            // Create attributes
            System.Xml.XmlElement temp_node = xDoc.CreateElement("desc");
            temp_node.InnerText = m_sDescription;
            command_node.AppendChild(temp_node);

            temp_node = xDoc.CreateElement("exec");
            // exec is written as CDATA so the command text keeps its exact characters inside the
            // element.
            temp_node.AppendChild(xDoc.CreateCDataSection(m_sCommand));
            command_node.AppendChild(temp_node);

            return command_node;
        }

        /// <summary>
        /// Packs the command and its port settings into the pipe-separated form SendCommand parses:
        /// command|port|baud|parity|databits|stopbits. Parity and stop bits appear as enum names,
        /// for example "01 02|COM1|9600|None|8|One".
        /// </summary>
        public string ToLongString()
        {
            return m_sCommand + "|" + m_hardware.PortName + "|" + m_hardware.BaudRate + "|" + m_hardware.Parity_
                + "|" + m_hardware.DataBits + "|" + m_hardware.StopBits_;
        }

        /// <summary>
        /// Static one-shot send from a string like the one ToLongString produces. It builds a
        /// temporary Hardware and serial port, then opens, writes, waits 500 ms, reads and closes
        /// as Send does. A null or empty input, or one with fewer than six fields, returns null,
        /// and fields past the sixth are ignored. On an exception it returns text starting with
        /// "RS232 command error: " instead of null and logs nothing.
        /// </summary>
        public static string SendCommand(string command)
        {
            try
            {
                if (!String.IsNullOrEmpty(command))
                {
                    string[] subs = command.Split('|');
                    if (subs != null && subs.Length >= 6)
                    {
                        var comm_str = subs[0];
                        var port_str = subs[1];
                        var baudrate_str = subs[2];
                        var parity_str = subs[3];
                        var databits_str = subs[4];
                        var stopbits_str = subs[5];

                        com.bramero.util.RS232.Hardware port_hardware = new com.bramero.util.RS232.Hardware();
                        port_hardware.PortName = port_str;
                        // int.Parse throws on non-numeric baud or data-bit text, which lands in
                        // the catch below.
                        port_hardware.BaudRate = int.Parse(baudrate_str);
                        // Parity accepts either the numeric code 0 to 4 or the enum name; anything
                        // else falls back to None.
                        port_hardware.Parity_ = OpenNETCF.IO.Ports.Parity.None;
                        switch (parity_str)
                        {
                            case "0":
                            case "None":
                                port_hardware.Parity_ = OpenNETCF.IO.Ports.Parity.None;
                                break;
                            case "1":
                            case "Odd":
                                port_hardware.Parity_ = OpenNETCF.IO.Ports.Parity.Odd;
                                break;
                            case "2":
                            case "Even":
                                port_hardware.Parity_ = OpenNETCF.IO.Ports.Parity.Even;
                                break;
                            case "3":
                            case "Mark":
                                port_hardware.Parity_ = OpenNETCF.IO.Ports.Parity.Mark;
                                break;
                            case "4":
                            case "Space":
                                port_hardware.Parity_ = OpenNETCF.IO.Ports.Parity.Space;
                                break;
                            default:
                                port_hardware.Parity_ = OpenNETCF.IO.Ports.Parity.None;
                                break;
                        }
                        port_hardware.DataBits = int.Parse(databits_str);
                        // Stop bits map "1" to One, "2" to OnePointFive and "4" to Two, or the
                        // enum names. These numbers differ from the 0/1/2 codes Hardware.ReadInfo
                        // uses, and unknown text gives One.
                        port_hardware.StopBits_ = OpenNETCF.IO.Ports.StopBits.One;
                        switch(stopbits_str)
                        {
                            case "1":
                            case "One":
                                port_hardware.StopBits_ = OpenNETCF.IO.Ports.StopBits.One;
                                break;
                            case "2":
                            case "OnePointFive":
                                port_hardware.StopBits_ = OpenNETCF.IO.Ports.StopBits.OnePointFive;
                                break;
                            case "4":
                            case "Two":
                                port_hardware.StopBits_ = OpenNETCF.IO.Ports.StopBits.Two;
                                break;
                            default:
                                port_hardware.StopBits_ = OpenNETCF.IO.Ports.StopBits.One;
                                break;
                        }

                        // A new port object is created on every call and not kept.
                        OpenNETCF.IO.Ports.SerialPort serialPort = new OpenNETCF.IO.Ports.SerialPort(port_hardware.PortName, port_hardware.BaudRate,
                            port_hardware.Parity_, port_hardware.DataBits, port_hardware.StopBits_);

                        byte[] commandbytes = CommandStringToByteArray(comm_str);

                        serialPort.Open();
                        serialPort.Write(commandbytes, 0, commandbytes.Length);
                        System.Threading.Thread.Sleep(500);
                        string ack = serialPort.ReadExisting();
                        serialPort.Close();

                        Logger.info("[RS232Manager]RS232 command=" + comm_str + " ack=" + ack);
                        return ack;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                return "RS232 command error: " + e.Message;
            }
        }

    }


    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    ///  RS232 exception class
    /// </summary>
    public class RS232_CommanderException : Exception
    {
        /// <summary>
        /// Carries only a message. It is raised for a command missing its name or exec, an index
        /// past the end, and a file without a hardwares root.
        /// </summary>
        public RS232_CommanderException(String sMessage)
            : base(sMessage)
        {
        }
    }


    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    ///  Encapsulates hardware and its command list & attributes
    /// </summary>
    public class Hardware
    {
        /// <summary>
        /// All five port settings are set by every constructor and replaced by ReadInfo. The
        /// defaults are COM1, 9600 baud, no parity, 8 data bits and one stop bit.
        /// </summary>
        private string m_sPortName;
        private int m_iBaudRate;
        private OpenNETCF.IO.Ports.Parity m_Parity;
        private int m_iDataBits;
        private OpenNETCF.IO.Ports.StopBits m_StopBits;

        // Creates a hardware with default comm port & attributes.
        public Hardware()
            : this("COM1", 9600, OpenNETCF.IO.Ports.Parity.None, 8, OpenNETCF.IO.Ports.StopBits.One)
        {
        }

        public string PortName
        {
            get
            {
                return m_sPortName;
            }
            set
            {
                m_sPortName = value;
            }
        }

        public int BaudRate
        {
            get
            {
                return m_iBaudRate;
            }
            set
            {
                m_iBaudRate = value;
            }
        }

        public OpenNETCF.IO.Ports.Parity Parity_
        {
            get
            {
                return m_Parity;
            }
            set
            {
                m_Parity = value;
            }
        }

        public int DataBits
        {
            get
            {
                return m_iDataBits;
            }
            set
            {
                m_iDataBits = value;
            }
        }

        public OpenNETCF.IO.Ports.StopBits StopBits_
        {
            get
            {
                return m_StopBits;
            }
            set
            {
                m_StopBits = value;
            }
        }

        /// <summary>
        /// Manager's name indexer matches on this name; Manager.Read fills it from the hardware
        /// element's name attribute.
        /// </summary>
        public string Name
        {
            get
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }

        public string Description
        {
            get
            {
                return m_sDesc;
            }
            set
            {
                m_sDesc = value;
            }
        }

        // Creates a hardware with specified name.
        // with default comm port & attributes.
        public Hardware(string sName, string sDesc)
            : this("COM1", 9600, OpenNETCF.IO.Ports.Parity.None, 8, OpenNETCF.IO.Ports.StopBits.One)
        {
            m_sName = sName;
            m_sDesc = sDesc;
        }

        private string m_sName = "";
        private string m_sDesc = "";

        /// <summary>
        /// Commands in file order; the name indexer and getActionCommands scan this list.
        /// </summary>
        private System.Collections.ArrayList m_commands = new System.Collections.ArrayList();

        // Create a hardware with given comm port & attributes.
        public Hardware(
            string portName
            ,int baudRate
            ,OpenNETCF.IO.Ports.Parity parity
            ,int dataBits
            ,OpenNETCF.IO.Ports.StopBits stopBits)
        {
            m_sPortName = portName;
            m_iBaudRate = baudRate;
            m_Parity = parity;
            m_iDataBits = dataBits;
            m_StopBits = stopBits;
        }

        /// <summary>
        /// Reads the port settings from child elements of the given node, which Manager.Read passes
        /// as the properties element. A missing element resets its setting to the default instead
        /// of keeping the old value. Baud rate and data bits go through Int32.Parse, so non-numeric
        /// text throws. Commands come from a commands element beside this node under the same
        /// parent.
        /// </summary>
        public void ReadInfo(System.Xml.XmlNode xNode)
        {
            // Get comm port & attributes
            System.Xml.XmlNode temp_node = xNode["portname"];
            if (temp_node != null)
            {
                m_sPortName = temp_node.InnerText;
            }
            else
            {
                m_sPortName = "COM1";
            }

            temp_node = xNode["baudrate"];
            if (temp_node != null)
            {
                m_iBaudRate = Int32.Parse(temp_node.InnerText);
            }
            else
            {
                m_iBaudRate = 9600;
            }

            temp_node = xNode["parity"];
            if (temp_node != null)
            {
                // Parity codes 0 to 4 map to None, Odd, Even, Mark and Space; any other text
                // becomes None.
                switch (temp_node.InnerText)
                {
                    case "0":
                        m_Parity = OpenNETCF.IO.Ports.Parity.None;
                        break;
                    case "1":
                        m_Parity = OpenNETCF.IO.Ports.Parity.Odd;
                        break;
                    case "2":
                        m_Parity = OpenNETCF.IO.Ports.Parity.Even;
                        break;
                    case "3":
                        m_Parity = OpenNETCF.IO.Ports.Parity.Mark;
                        break;
                    case "4":
                        m_Parity = OpenNETCF.IO.Ports.Parity.Space;
                        break;
                    default:
                        m_Parity = OpenNETCF.IO.Ports.Parity.None;
                        break;

                }
            }
            else
            {
                m_Parity = OpenNETCF.IO.Ports.Parity.None;
            }

            temp_node = xNode["databits"];
            if (temp_node != null)
            {
                m_iDataBits = Int32.Parse(temp_node.InnerText);
            }
            else
            {
                m_iDataBits = 8;
            }
            temp_node = xNode["stopbits"];
            if (temp_node != null)
            {
                // Here the stop-bit codes 0, 1 and 2 mean one, one and a half, and two stop bits;
                // other text gives one.
                switch (temp_node.InnerText)
                {
                    case "0":
                        m_StopBits = OpenNETCF.IO.Ports.StopBits.One;
                        break;
                    case "1":
                        m_StopBits = OpenNETCF.IO.Ports.StopBits.OnePointFive;
                        break;
                    case "2":
                        m_StopBits = OpenNETCF.IO.Ports.StopBits.Two;
                        break;
                    default:
                        m_StopBits = OpenNETCF.IO.Ports.StopBits.One;
                        break;

                }
            }
            else
            {
                m_StopBits = OpenNETCF.IO.Ports.StopBits.One;
            }

            // Clearing first makes a repeated ReadInfo replace the command list instead of
            // appending to it.
            m_commands.Clear();

            // Populate the commands data structure.
            System.Xml.XmlNode comms_node = xNode.ParentNode["commands"];
            // The commands element sits beside properties under the hardware element, hence the
            // lookup through ParentNode. When it is absent, the hardware simply has no commands.
            if (comms_node != null)
            {
                // Every child of commands goes through Command.ReadInfo and is bound to this
                // hardware, so its sends use these port settings. A child lacking a name or exec
                // throws and stops the rest of the read.
                foreach (System.Xml.XmlNode node in comms_node)
                {
                    Command c = new Command(this);
                    c.ReadInfo(node);
                    m_commands.Add(c);
                }
            }
        }

        /// <summary>
        /// Writes the layout ReadInfo and Manager.Read expect: a hardware element with a name
        /// attribute, a desc child, a properties child with the port settings, and a commands child
        /// with each command in list order.
        /// </summary>
        public System.Xml.XmlElement GetXml(System.Xml.XmlDocument xDoc)
        {
            // Create Hardware Node
            System.Xml.XmlElement hardware_node = xDoc.CreateElement("hardware");

            System.Xml.XmlAttribute name_attr = xDoc.CreateAttribute("name");
            name_attr.Value = m_sName;
            hardware_node.Attributes.Append(name_attr);

            System.Xml.XmlElement temp_node = xDoc.CreateElement("desc");
            temp_node.InnerText = m_sDesc;
            hardware_node.AppendChild(temp_node);

            // Create Properties Node
            System.Xml.XmlElement properties_element = xDoc.CreateElement("properties");
            hardware_node.AppendChild(properties_element);
            {
                temp_node = xDoc.CreateElement("portname");
                temp_node.InnerText = m_sPortName;
                properties_element.AppendChild(temp_node);

                temp_node = xDoc.CreateElement("baudrate");
                temp_node.InnerText = m_iBaudRate.ToString();
                properties_element.AppendChild(temp_node);

                // XML comments placed before parity and stop bits list their numeric codes for
                // people editing the file by hand.
                properties_element.AppendChild(xDoc.CreateComment(
@"
		PARITY
			0 - none
			1 - odd
			2 - even
			3 - mark
			4 - space
			"));
                temp_node = xDoc.CreateElement("parity");
                // Parity is stored as the enum's integer value, which ReadInfo reads back through
                // its numeric switch.
                temp_node.InnerText = ((int)m_Parity).ToString();
                properties_element.AppendChild(temp_node);

                temp_node = xDoc.CreateElement("databits");
                temp_node.InnerText = m_iDataBits.ToString();
                properties_element.AppendChild(temp_node);

                properties_element.AppendChild(xDoc.CreateComment(
@"            
				STOP BITS
	0 - 1
	1 - 1.5
	2 - 2
		"));
                temp_node = xDoc.CreateElement("stopbits");
                // Stop bits are mapped explicitly to the 0/1/2 codes ReadInfo reads; every value
                // other than OnePointFive or Two is written as 0.
                switch (m_StopBits)
                {
                    case OpenNETCF.IO.Ports.StopBits.OnePointFive:
                        temp_node.InnerText = "1";
                        break;
                    case OpenNETCF.IO.Ports.StopBits.Two:
                        temp_node.InnerText = "2";
                        break;
                    default:
                        temp_node.InnerText = "0";
                        break;
                }
                properties_element.AppendChild(temp_node);
            }

            // Create Commands Node
            System.Xml.XmlElement commands_node = xDoc.CreateElement("commands");
            hardware_node.AppendChild(commands_node);
            {
                // Iterate through every command and put it into the commands node.
                foreach (Command c in m_commands)
                {
                    commands_node.AppendChild(c.GetXml(xDoc));
                }
            }

            return hardware_node;
        }

        public int Length
        {
            get
            {
                return m_commands.Count;
            }
        }

        /// <summary>
        /// Finds the index with the string indexer and returns null, not an exception, when no
        /// command has that name.
        /// </summary>
        public Command getCommand(string sCommandName)
        {
            int index = this[sCommandName];

            if (index != -1)
                return this[index];

            return null;
        }

        /// <summary>
        /// Collects, in list order, every command whose tags contain actionStr. It returns an empty
        /// list when nothing matches but null when the hardware has no commands, so callers check
        /// for both.
        /// </summary>
        public System.Collections.ArrayList getActionCommands(string actionStr)
        {
            if(m_commands != null && m_commands.Count > 0)
            {
                System.Collections.ArrayList actionList = new System.Collections.ArrayList();
                foreach(Command c in m_commands)
                {
                    if(c.isActionCommand(actionStr))
                    {
                        actionList.Add(c);
                    }
                }
                return actionList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only an index at or past Length raises RS232_CommanderException; a negative index
        /// reaches ArrayList, which throws its own exception.
        /// </summary>
        public Command this[int iIndex]
        {
            get
            {
                if (iIndex >= Length)
                {
                    throw new RS232_CommanderException("Index out of range.");
                }
                return (Command)m_commands[iIndex];
            }
        }

        /// <summary>
        /// Checks index i and then Length-1-i at each step, moving inward until the two meet. With
        /// Length 4 the order is 0, 3, 1, 2; with Length 0 the loop never runs and -1 is returned.
        /// With a shared name the match nearer its end wins: names at 1 and 3 of four return 3.
        /// </summary>
        public int this[string sCommandName]
        {
            get
            {
                // This presumes that a command name won't be reused in another hardware command list.
                for (int i = 0, j = Length - 1, k = Length / 2; i <= k && j >= k; i++, j--)
                {
                    Command c = this[i];
                    if (c.Name == sCommandName) return i;
                    c = this[j];
                    if (c.Name == sCommandName) return j;
                }
                return -1;
            }
        }

        public void AddCommand(Command c)
        {
            m_commands.Add(c);
        }

        /// <summary>
        /// Removes only the entry the name indexer finds, so one of two same-named commands
        /// remains; an unknown name changes nothing.
        /// </summary>
        public void DeleteCommand(string sCommandName)
        {
            int nIndex = this[sCommandName];

            if (nIndex == -1)
            {
                return;
            }
            m_commands.RemoveAt(nIndex);
        }


    }


    //////////////////////////////////////////////////////////////////////////////
    /// <summary>
    ///  Class that manages all hardware commanders communication.
    ///  This class encapsulates hardware XML parsing and their command lists 
    //		and also provides an interface to send commands.
    /// </summary>
    public class Manager : IDisposable
    {
        /// <summary>
        /// First hardware from the last successful Read. The single-command methods use only this
        /// one, and it is null before Read or after a failed Read.
        /// </summary>
        private Hardware m_defaultHardware;
        /// <summary>
        /// When not null, this name is copied into the PortName of whichever hardware a method
        /// uses, just before its lookup. A Command that has already built its serial port keeps the
        /// earlier name.
        /// </summary>
        public string RS232_COM_PORT
        {
            get { return rs232ComPort; }
            set { rs232ComPort = value; }
        }
        private System.Collections.ArrayList m_hardwareList = new System.Collections.ArrayList();
        private string m_sFileName = "";
        private string rs232ComPort = null;

        public Manager(string sFileName)
        {
            m_sFileName = sFileName;
        }

        /// <summary>
        /// Nothing to release here, because ports are opened and closed inside each send.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Loads the file, clears the hardware list, rebuilds it from each hardware child of the
        /// hardwares root, and makes index 0 the default. Children with other names, such as XML
        /// comments, are skipped. Any failure goes to Logger.throwing and leaves the default null;
        /// hardware added before the failure stays in the list. A missing root and a root with no
        /// hardware elements both count as failures, since this[0] throws on an empty list.
        /// </summary>
        public void Read(string sFileName)
        {
            try
            {
                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                xmldoc.Load(sFileName);

                System.Xml.XmlNode hardwares_node = xmldoc["hardwares"];

                m_hardwareList.Clear();

                if (hardwares_node != null)
                {
                    // Go through each hardware node and add it to our internal data structure
                    foreach (System.Xml.XmlNode node in hardwares_node.ChildNodes)
                    {
                        // Skip all non hardware element
                        if (node.Name != "hardware") continue;

                        // A missing name attribute or desc child makes this line throw a
                        // NullReferenceException, which the catch below handles.
                        Hardware h = new Hardware(node.Attributes["name"].Value, node["desc"].InnerText);
                        // Hardware.ReadInfo receives the properties element and finds the sibling
                        // commands element through its parent.
                        h.ReadInfo(node["properties"]);
                        m_hardwareList.Add(h);
                    }
                    m_defaultHardware = this[0];
                }
                else
                {
                    m_defaultHardware = null;
                    throw new RS232_CommanderException("Got an invalid XML file");
                }
            }
            catch (Exception e)
            {
                Logger.throwing(e);
                m_defaultHardware = null;
            }
        }

        /// <summary>
        /// Writes every hardware under a new hardwares root and saves over sFileName; exceptions
        /// from Save are not caught here.
        /// </summary>
        public void Write(string sFileName)
        {
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();

            System.Xml.XmlElement hardwares_node = xDoc.CreateElement("hardwares");
            xDoc.AppendChild(hardwares_node);

            foreach (Hardware h in m_hardwareList)
            {
                hardwares_node.AppendChild(h.GetXml(xDoc));
            }

            xDoc.Save(sFileName);
        }

        public int Length
        {
            get
            {
                return m_hardwareList.Count;
            }
        }

        public Hardware this[int iIndex]
        {
            get
            {
                if (iIndex >= Length)
                {
                    throw new RS232_CommanderException("Index out of range.");
                }
                return (Hardware)m_hardwareList[iIndex];
            }
        }

        // Searches from both ends toward the middle.
        public int this[string sHardwareName]
        {
            get
            {
                // Uses the same inward scan as Hardware's command indexer: for three entries it
                // checks 0, 2, 1, 1, and it returns -1 when nothing matches.
                for (int i = 0, j = Length - 1, k = Length / 2; i <= k && j >= k; ++i, --j)
                {
                    Hardware h = (Hardware)m_hardwareList[i];
                    if (h.Name == sHardwareName) return i;
                    h = (Hardware)m_hardwareList[j];
                    if (h.Name == sHardwareName) return j;
                }
                return -1;
            }
        }

        public void AddHardware(Hardware h)
        {
            m_hardwareList.Add(h);
        }

        public void DeleteHardware(string sName)
        {
            int nIndex = this[sName];

            if (nIndex == -1)
            {
                return;
            }
            m_hardwareList.RemoveAt(nIndex);
        }

        /// <summary>
        /// Static, so it needs no loaded file; it asks the serial port library for the available
        /// port names.
        /// </summary>
        public static string[] EnumeratePorts()
        {
            return OpenNETCF.IO.Ports.SerialPort.GetPortNames();
        }

        /// <summary>
        /// Looks the name up on the default hardware only and sends it. Null means there is no
        /// default hardware, no such command, or the send failed.
        /// </summary>
        public string sendCommand(string sCommand)
        {
            Command c = getCommand(sCommand);

            if (c != null)
                return c.Send();
            else
                return null;
        }

        /// <summary>
        /// Applies the RS232_COM_PORT override to the default hardware as a side effect, even
        /// though nothing is sent here.
        /// </summary>
        public Command getCommand(string sCommand)
        {
            if (m_defaultHardware != null)
            {
                if (RS232_COM_PORT != null)
                {
                    m_defaultHardware.PortName = RS232_COM_PORT;
                }

                Command cmd = m_defaultHardware.getCommand(sCommand);
                return cmd;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the named command, in list order, on each hardware that defines it. The result is
        /// true when at least one hardware had the command, whatever Send returned. It is false for
        /// a null or empty name or an empty list. The port override is applied to every hardware,
        /// including those without the command.
        /// </summary>
        public bool sendCommandToAllHardware(string sCommand)
        {
            bool blnsend = false;
            if (m_hardwareList != null && m_hardwareList.Count > 0 && sCommand != null && sCommand != "")
            {
                foreach (Hardware h in m_hardwareList)
                {
                    if (RS232_COM_PORT != null)
                    {
                        h.PortName = RS232_COM_PORT;
                    }

                    Command cmd = h.getCommand(sCommand);
                    if (cmd != null)
                    {
                        cmd.Send();
                        blnsend = true;
                    }
                }
            }

            return blnsend;
        }

        /// <summary>
        /// Sends each of h's commands tagged with actionStr, in list order. After each one, the
        /// last included, it sleeps for rs232_command_delay milliseconds. A delay of zero or less
        /// means no pause, and the setting is read only when some command matches.
        /// </summary>
        public void sendActionCommand(Hardware h, string actionStr)
        {
            if (h != null && actionStr != null && actionStr != "")
            {
                if (RS232_COM_PORT != null)
                {
                    h.PortName = RS232_COM_PORT;
                }

                System.Collections.ArrayList comList = h.getActionCommands(actionStr);
                if (comList != null && comList.Count > 0)
                {
                    int rs232_interval = XMLSettings.readInt("rs232_command_delay");
                    foreach (Command cm in comList)
                    {
                        cm.Send();
                        if (rs232_interval > 0)
                        {
                            System.Threading.Thread.Sleep(rs232_interval);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like sendActionCommand across all hardware. The delay is read once up front, and
        /// commands go out hardware by hardware in list order. True means at least one command was
        /// sent, regardless of its reply.
        /// </summary>
        public bool sendActionCommandToAllHardware(string actionStr)
        {
            bool blnsend = false;
            if (m_hardwareList != null && m_hardwareList.Count > 0 && actionStr != null && actionStr != "")
            {
                int rs232_interval = XMLSettings.readInt("rs232_command_delay");
                foreach (Hardware h in m_hardwareList)
                {
                    if (RS232_COM_PORT != null)
                    {
                        h.PortName = RS232_COM_PORT;
                    }

                    System.Collections.ArrayList comList = h.getActionCommands(actionStr);
                    if (comList != null && comList.Count > 0)
                    {
                        foreach (Command cm in comList)
                        {
                            if (cm != null)
                            {
                                cm.Send();
                                blnsend = true;

                                if (rs232_interval > 0)
                                {
                                    System.Threading.Thread.Sleep(rs232_interval);
                                }
                            }
                        }
                    }
                }
            }
            return blnsend;
        }

        /// <summary>
        /// Sends caller-supplied hex through a fresh Command bound to the default hardware. A new
        /// serial port is built on every call, so the current port name is always used. The result
        /// is null when no default hardware is loaded or the send fails.
        /// </summary>
        public string SendCommandHex(string commandHex)
        {
            if (m_defaultHardware != null)
            {
                if (RS232_COM_PORT != null)
                {
                    m_defaultHardware.PortName = RS232_COM_PORT;
                }

                Command cmd = new Command(m_defaultHardware);
                if (cmd != null)
                {
                    return cmd.SendHex(commandHex);
                }
            }

            return null;
        }

        /// <summary>
        /// Performs the same lookup and send as sendCommand, applying the port override first.
        /// </summary>
        public string getStatus(string sCommand)
        {
            if (m_defaultHardware != null)
            {
                if (RS232_COM_PORT != null)
                {
                    m_defaultHardware.PortName = RS232_COM_PORT;
                }

                Command cmd = m_defaultHardware.getCommand(sCommand);
                if (cmd != null)
                {
                    return cmd.Send();
                }

                // Returns null when the command is unknown. Otherwise the device reply from Send
                // is returned, and that is null when Send fails.
                return null;

            }
            else
            {
                return null;
            }
        }
    }
}
