/*
 * Holds one player's identity, network, activation, assignment and status data as strings, plus an
 * optional settings record, and renders the string fields as one field element. The constructor
 * fills every string field, but the attached PlayerConfigInfor is set only through ConfigInfor and
 * stays null until then. Properties read and write the same fields that toXMLString reads, so
 * edits made after construction appear in the next rendering.
 */
using System;

namespace com.bramero.objects
{
    public class PlayerInfor
    {
        private String _id;
        private String _machine_id;
        private String _activated;
        private String _activate_key;
        private String _name;
        private String _description;
        private String _computer_name;
        private String _ip;
        private String _port;
        private String _passcode;

        private String _application_id;
        private String _location_id;
        private String _application_name;
        private String _location_name;
        private String _last_broadcast_time;

        private String _last_publish_time;

        private String _version;
        private String _local;

        private String _display_status;

        /// <summary>
        /// Not part of the constructor or of toXMLString; callers attach it separately and must
        /// expect null when reading it back.
        /// </summary>
        private PlayerConfigInfor _player_config_info;


        /// <summary>
        /// Arguments run in a different order from the fields: application_name comes before
        /// location_id, and last_publish_time before last_broadcast_time. Positional callers must
        /// match this signature exactly.
        /// </summary>
        public PlayerInfor(String id, String machine_id, String activated, String activate_key, String name, String description, String computer_name, String ip, String port, String passcode, String application_id, String application_name, String location_id,String location_name, String last_publish_time, String last_broadcast_time, String version, String local, String display_status)
        {
            _id = id;
            _machine_id = machine_id;
            _activated = activated;
            _activate_key = activate_key;
            _name = name;
            _description = description;
            _computer_name = computer_name;
            _ip = ip;
            _port = port;
            _passcode = passcode;
            _application_id = application_id;
            _location_id = location_id;
            _application_name = application_name;
            _location_name = location_name;
            _last_publish_time = last_publish_time;
            _last_broadcast_time = last_broadcast_time;
            _version = version;
            _local = local;
            _display_status = display_status;
        }

        public String LastPublishTime
        {
            set { _last_publish_time= value; }
            get { return _last_publish_time; }
        }

        public String LastBroadCastTime
        {
            set { _last_broadcast_time = value; }
            get { return _last_broadcast_time; }
        }


        public String PlayerID
        {
            set { _id = value; }
            get { return _id; }
        }

        public String MachineID
        {
            set { _machine_id = value; }
            get { return _machine_id; }
        }

        /// <summary>
        /// Activated is a string, not a flag; whatever text the source used passes through
        /// unchanged to the activated attribute.
        /// </summary>
        public String Activated
        {
            set { _activated = value; }
            get { return _activated; }
        }

        public String ActivateKey
        {
            set { _activate_key = value; }
            get { return _activate_key; }
        }

        public String PlayerName
        {
            set { _name = value; }
            get { return _name; }
        }

     
        public String Description
        {
            set { _description = value; }
            get { return _description; }
        }

        public String ComputerName
        {
            set { _computer_name = value; }
            get { return _computer_name; }
        }

        public String IPAddress
        {
            set { _ip = value; }
            get { return _ip; }
        }

        /// <summary>
        /// Stored as text, so the port number is never range-checked here.
        /// </summary>
        public String Port
        {
            set { _port = value; }
            get { return _port; }
        }

        public String Passcode
        {
            set { _passcode = value; }
            get { return _passcode; }
        }

        public String ApplicationID
        {
            set { _application_id = value; }
            get { return _application_id; }
        }

        public String LocationID
        {
            set { _location_id = value; }
            get { return _location_id; }
        }

        public String ApplicationName
        {
            set { _application_name = value; }
            get { return _application_name; }
        }

        public String LocationName
        {
            set { _location_name = value; }
            get { return _location_name; }
        }

        public String CurrentVersion
        {
            set { _version = value; }
            get { return _version; }
        }

        public String LocalPlayer
        {
            set { _local = value; }
            get { return _local; }
        }

        public String DisplayStatus
        {
            set { _display_status = value; }
            get { return _display_status; }
        }

        /// <summary>
        /// Gives a short label of the form id(name), for example "7(Lobby)" for id 7 and name
        /// Lobby. It is a separate lowercase method, so it does not replace ToString, and string
        /// formatting of the object will not use it.
        /// </summary>
        public String toString()
        {
            return PlayerID + "(" + PlayerName + ")";
        }
            
        public PlayerConfigInfor ConfigInfor
        {
            set { _player_config_info = value; }
            get { return _player_config_info; }
        }
        
        /// <summary>
        /// Writes each string field as an attribute, including the passcode and activation key, so
        /// the output carries them in plain text. Description becomes desc, IPAddress becomes ip
        /// and CurrentVersion becomes version. The attached settings record is not included, and
        /// null fields become empty attribute values.
        /// </summary>
        public String toXMLString()
        {
       
            return "<field id=\"" + PlayerID + "\" machine_id=\"" + MachineID + "\" activated=\"" + Activated + "\" activate_key=\"" + ActivateKey + "\" name=\"" + PlayerName + "\" desc=\"" + Description + "\" computer_name=\"" + ComputerName + "\" ip=\"" + IPAddress + "\" port=\"" + Port + "\" passcode=\"" + Passcode + "\" last_publish_time=\"" + LastPublishTime + "\" last_broadcast_time=\"" + LastBroadCastTime + "\" application_id=\"" + ApplicationID + "\" location_id=\"" + LocationID + "\" application_name=\"" + ApplicationName + "\" location_name=\"" + LocationName + "\" version=\"" + _version + "\" local=\"" + _local + "\" display_status=\"" + _display_status + "\"/>";
        }

    
    }


}
