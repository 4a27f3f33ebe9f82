/*
 * Carries one registration record: contact details, machine and licence identifiers, OS and
 * network details, and a postal address. These are 22 string fields set by the constructor and
 * exposed through matching properties. The record is sent out in one of three text forms.
 * toXMLString writes every field as an attribute of a single field element. ToPostString joins
 * every field as key=value pairs plus a sid derived from the email. ToShortPostString sends only
 * the email, machine and licence fields with the same sid. No member validates or trims values.
 */
using System.Web;
using com.bramero.util;

namespace com.bramero.objects
{
	public class RegisterInfo
	{
		/// <summary>
		/// Personal contact fields, the only ones toXMLString URL-encodes.
		/// </summary>
		private string _first_name;
		private string _last_name;
		private string _phone;
		private string _email;
		/// <summary>
		/// Machine and licence identifiers; with the email, these make up ToShortPostString.
		/// </summary>
		private string _mac_address;
		private string _harddrive_id;
		private string _num_rplayer;
		private string _edition;
		private string _system_key;
		private string _pub_key;

		/// <summary>
		/// Host OS and network details, included only in the full XML and post forms.
		/// </summary>
		private string _os;
	    private string _language;
	    private string _lan_ip;
	    private string _wan_ip;
	    private string _port1;
	    private string _port2;

		/// <summary>
		/// Postal address fields, also included only in the full forms.
		/// </summary>
		private string _organization;
		private string _country;
		private string _state;
		private string _city;
		private string _address;
		private string _zip;
		
		/// <summary>
		/// All parameters are strings taken by position, so callers must keep this exact order;
		/// mac_address comes before harddrive_id here.
		/// </summary>
		public RegisterInfo(
			string first_name, 
			string last_name, 
			string phone, 
			string email,
			string mac_address, 
			string harddrive_id, 
			string num_rplayer,
			string edition, 
			string system_key,
			string pub_key,
			string os,
		    string language,
		    string lan_ip,
		    string wan_ip,
		    string port1,
		    string port2,
		    string organization,
		    string country,
			string state, 
			string city, 
			string address,
			string zip)
		{
			this._first_name = first_name;
			this._last_name = last_name;
			this._phone = phone;
			this._email = email;
			this._harddrive_id = harddrive_id;
			this._mac_address = mac_address;
			this._num_rplayer = num_rplayer;
			this._edition = edition;
			this._system_key = system_key;
			this._pub_key = pub_key;

			this._os = os;
			this._language = language;
			this._lan_ip = lan_ip;
			this._wan_ip = wan_ip;
			this._port1 = port1;
			this._port2 = port2;

			this._organization = organization;
			this._country = country;
			this._state = state;
			this._city = city;
			this._address = address;
			this._zip = zip;
		}

		public string FirstName
		{
			set{ _first_name = value; }
			get{ return _first_name; }
		}

		public string LastName
		{
			set{ _last_name = value; }
			get{ return _last_name; }
		}

		public string Phone
		{
			set{ _phone = value; }
			get{ return _phone; }
		}

		public string Email
		{
			set{ _email = value; }
			get{ return _email; }
		}
		
		public string MacAddress
		{
			set{ _mac_address = value; }
			get{ return _mac_address; }
		}
			
		public string HardDriveID
		{
			set{ _harddrive_id = value; }
			get{ return _harddrive_id; }
		}
		
		public string RemotePlayerNumber
		{
			set{ _num_rplayer = value; }
			get{ return _num_rplayer; }
		}
		
		public string EditionVersion
		{
			set{ _edition = value; }
			get{ return _edition; }
		}
		
		public string SystemKey
		{
			set{ _system_key = value; }
			get{ return _system_key; }
		}
		
		public string PublisherKey
		{
			set{ _pub_key = value; }
			get{ return _pub_key; }
		}
		
		public string OS
		{
			set{ _os = value; }
			get{ return _os; }
		}
		
		public string Language
		{
			set{this._language = value; }
			get{ return _language; }
		}
		
		public string LanIP
		{
			set{this._lan_ip = value;}
			get{ return _lan_ip; }
		}
		
		public string WanIP
		{
			set{ this._wan_ip = value; }
			get{ return _wan_ip; }
		}
		
		public string Port1
		{
			set{ _port1 = value; }
			get{ return _port1; }
		}
		
		public string Port2
		{
			set{ _port2 = value; }
			get{ return _port2; }
		}
		
		
		public string Organization {
			set { _organization = value; }
			get { return _organization; }
		}
		
		public string Country
		{
			set { _country = value; }
			get { return _country; }
		}
		
		public string State
		{
			set{ _state = value; }
			get{ return _state; }
		}
		
		public string Address
		{
			set{ _address = value; }
			get{ return _address; }
		}
		
		public string Zip
		{
			set{ _zip = value; }
			get{ return _zip; }
		}
		public string City
		{
			set {  this._city = value; }
			get {  return _city; }
		}

		/// <summary>
		/// Only first name, last name, phone and email pass through HttpUtility.UrlEncode, so a
		/// space becomes '+'; every other value is inserted as it stands. Attribute names follow
		/// the wire format, not the property names: email becomes useremail and RemotePlayerNumber
		/// becomes num_rplayers. A null field produces an empty attribute value, because string
		/// concatenation treats null as empty.
		/// </summary>
		public string toXMLString()
		{
			return "<field"
		    + " firstname=\""   + HttpUtility.UrlEncode(this._first_name)
		    + "\" lastname=\""  + HttpUtility.UrlEncode(this._last_name)
		    + "\" phone=\"" + HttpUtility.UrlEncode(this._phone)
		    + "\" useremail=\""   + HttpUtility.UrlEncode(this._email)
		    + "\" mac=\""   + this._mac_address
		    + "\" harddrive=\"" + this._harddrive_id
		    + "\" num_rplayers=\"" + this._num_rplayer
		    + "\" edition=\"" + this._edition
		    + "\" system_key=\"" + this._system_key
		    + "\" pub_key=\"" + this._pub_key
		    + "\" os=\"" + this._os
		    + "\" language=\"" + this._language
		    + "\" lan_ip=\"" + this._lan_ip
		    + "\" wan_ip=\"" + this._wan_ip
		    + "\" port1=\"" + this._port1
		    + "\" port2=\"" + this._port2
		    + "\" organization=\"" + this._organization
		    + "\" country=\"" + this._country
		    + "\" state=\"" + this._state
		    + "\" city=\"" + _city
		    + "\" address=\"" + this._address
		    + "\" zip=\"" + this._zip
		    + "\"/>";
		}

		/// <summary>
		/// Pairs follow the same order as toXMLString, with sid inserted after pub_key; no value is
		/// encoded here. The sid is LicenseUtil.HashString32 of the email followed by a fixed
		/// suffix. For example, first name "Ann" and last name "Lee" give a string starting
		/// "firstname=Ann&amp;lastname=Lee&amp;phone=".
		/// </summary>
		public string ToPostString()
		{
			return
			    "firstname=" + this._first_name
			    + "&lastname=" + this._last_name
			    + "&phone=" + this._phone
			    + "&useremail=" + this._email
			    + "&mac=" + this._mac_address
			    + "&harddrive=" + this._harddrive_id
			    + "&num_rplayers=" + this._num_rplayer
			    + "&edition=" + this._edition
			    + "&system_key=" + this._system_key
			    + "&pub_key=" + this._pub_key
			    + "&sid=" + LicenseUtil.HashString32(_email + "SID_SALT_PLACEHOLDER")

			    + "&os=" + this._os
			    + "&language=" + this._language
			    + "&lan_ip=" + this._lan_ip
			    + "&wan_ip=" + this._wan_ip
			    + "&port1=" + this._port1
			    + "&port2=" + this._port2

			    + "&organization=" + this._organization
			    + "&country=" + this._country
			    + "&state=" + this._state
			    + "&city=" + _city
			    + "&address=" + this._address
			    + "&zip=" + this._zip;
		}

		public string ToShortPostString()
		{
			return
			    "useremail=" + this._email
			    + "&mac=" + this._mac_address
			    + "&harddrive=" + this._harddrive_id
			    + "&num_rplayers=" + this._num_rplayer
			    + "&edition=" + this._edition
			    + "&system_key=" + this._system_key
			    + "&pub_key=" + this._pub_key
			    + "&sid=" + LicenseUtil.HashString32(_email + "SID_SALT_PLACEHOLDER");
		}
		
	}
}
