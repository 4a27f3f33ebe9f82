namespace com.bramero.objects
{
	/// <summary>
	/// One location (sign) of an application, as location_config.xml stores it.
	/// </summary>
	public class LocationInfor
	{
		/// <summary>
		/// Argument order is id, app_id, name, phone, city, address, province, zip, icon. City
		/// comes before address, and province after it.
		/// </summary>
		public LocationInfor(string id, string app_id, string name, string phone, string city, string address, string province, string zip, string icon)
		{
			this.LocationID = id;
			this.AppID = app_id;
			this.LocationName = name;
			this.LocationPhone = phone;
			this.LocationCity = city;
			this.LocationAddress = address;
			this.LocationProvince = province;
			this.LocationZip = zip;
			this.LocationIcon = icon;
		}

		public string LocationID { get; set; }
		public string AppID { get; set; }
		public string LocationName { get; set; }
		public string LocationPhone { get; set; }
		public string LocationCity { get; set; }
		public string LocationAddress { get; set; }
		public string LocationProvince { get; set; }
		public string LocationZip { get; set; }
		public string LocationIcon { get; set; }
	}
}
