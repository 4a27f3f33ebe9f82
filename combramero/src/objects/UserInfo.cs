namespace com.bramero.objects
{
	/// <summary>
	/// The publisher's user and the result of a login check.
	/// </summary>
	public class UserInfo
	{
		public string user_id;
		public string user_name;
		public string password;
		public string first_name;
		public string last_name;
		public string email;
		public string phone;
		public string timeout;
		public string _organization;
		public string _country;
		public string _state;
		public string _city;
		public string _address;
		public string _zip;

		/// <summary>
		/// The password is not a constructor argument. Callers set it afterwards, and it holds the
		/// same 16-character hash form that GetMd5Str returns.
		/// </summary>
		public UserInfo(string user_id, string user_name, string first_name, string last_name, string email, string phone, string timeout,
			string organization, string country, string state, string city, string address, string zip)
		{
			this.user_id = user_id;
			this.user_name = user_name;
			this.first_name = first_name;
			this.last_name = last_name;
			this.email = email;
			this.phone = phone;
			this.timeout = timeout;
			this._organization = organization;
			this._country = country;
			this._state = state;
			this._city = city;
			this._address = address;
			this._zip = zip;
		}

		/// <summary>
		/// Set by the login check. ErrorIndex 1 means an empty name or password, 3 a wrong
		/// password, and 4 an unknown user name.
		/// </summary>
		public bool LoginSuccess { get; set; }
		public int ErrorIndex { get; set; }
		public string LoginMessage { get; set; }
	}
}
