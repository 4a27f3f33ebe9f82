namespace com.bramero.objects
{
	/// <summary>
	/// One language of the language list: its code, name and description.
	/// </summary>
	public class LanguageInfor
	{
		public LanguageInfor(string code, string name, string desc)
		{
			this.LanguageCode = code;
			this.LanguageName = name;
			this.LanguageDesc = desc;
		}

		public string LanguageCode { get; set; }
		public string LanguageName { get; set; }
		public string LanguageDesc { get; set; }
	}
}
