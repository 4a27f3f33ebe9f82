using System;
using System.Collections;

namespace com.bramero.objects
{
	/// <summary>
	/// One field of a content: its name, value and type ("media" for a file).
	/// </summary>
	public class fieldStruct
	{
		public string name;
		public string value;
		public string type;

		public fieldStruct(string name, string value, string type)
		{
			this.name = name;
			this.value = value;
			this.type = type;
		}
	}

	/// <summary>
	/// One content of a zone playlist, as its content element stores it.
	/// </summary>
	public class ContentInfor
	{
		public ContentInfor(string app_id, string zone_name, string content_id, string desc, string template_name, string template_type,
			string seqno, string duration, string start_time, string end_time, string rrule, string status, string fullscreen,
			string slave_content_id, string my_template)
		{
			this.AppID = app_id;
			this.ZoneName = zone_name;
			this.ContentID = content_id;
			this.Descrition = desc;
			this.TemplateName = template_name;
			this.TemplateType = template_type;
			this.SeqNO = seqno;
			this.Duration = duration;
			this.StartTime = start_time;
			this.EndTime = end_time;
			this.RecurrenceRule = rrule;
			this.Status = status;
			this.FullScreen = fullscreen;
			this.SlaveContentID = slave_content_id;
			this.MyTemplate = my_template;
			this.FieldList = new ArrayList();
		}

		public string AppID { get; set; }
		public string ZoneName { get; set; }
		public string ContentID { get; set; }
		public string Descrition { get; set; }
		public string TemplateName { get; set; }
		public string TemplateType { get; set; }
		public string SeqNO { get; set; }
		public string Duration { get; set; }
		public string StartTime { get; set; }
		public string EndTime { get; set; }
		public string RecurrenceRule { get; set; }
		public string Status { get; set; }
		public string FullScreen { get; set; }
		public string SlaveContentID { get; set; }
		public string MyTemplate { get; set; }

		/// <summary>
		/// The content's fields (fieldStruct).
		/// </summary>
		public ArrayList FieldList { get; set; }

		public void addField(fieldStruct field)
		{
			this.FieldList.Add(field);
		}

		/// <summary>
		/// True only strictly after the end minute. EndTime is yyyyMMddHHmm; an empty or
		/// unreadable one never expires, as ContentUtil reads it.
		/// </summary>
		public bool IsExpired()
		{
			return DateTime.Now.CompareTo(ParseTime(this.EndTime, DateTime.MaxValue)) > 0;
		}

		/// <summary>
		/// yyyyMMddHHmm, as the playlists write start_time and end_time; empty or unreadable
		/// text gives the fallback.
		/// </summary>
		public static DateTime ParseTime(string text, DateTime fallback)
		{
			try
			{
				if (string.IsNullOrEmpty(text))
					return fallback;
				return new DateTime(int.Parse(text.Substring(0, 4)), int.Parse(text.Substring(4, 2)), int.Parse(text.Substring(6, 2)),
					int.Parse(text.Substring(8, 2)), int.Parse(text.Substring(10, 2)), 0);
			}
			catch
			{
				return fallback;
			}
		}
	}
}
