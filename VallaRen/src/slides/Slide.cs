using System;
using System.Collections;
using System.IO;
using System.Xml;
using com.bramero.objects;
using com.bramero.util;
using com.bramero.logging;

namespace com.bramero.slides
{
	/// <summary>
	/// One content of a zone's playlist, in the shape ContentUtil.GetContentFromXMLNode reads:
	/// a content element whose attributes give id, template, template_type, duration (seconds),
	/// fullscreen, start_time/end_time (yyyyMMddHHmm) and rrule, and whose field children give
	/// name/value pairs; a media field's http address becomes the file that sBramero downloaded
	/// for it, and fileInfoList holds each media file's full path. Subclasses show their file
	/// through slideShow.playFile and stopFile; the slide show calls them through initSlide,
	/// playSlide, stopSlide and pauseSlide.
	/// </summary>
	public abstract class Slide
	{
		protected XmlElement config;
		protected Hashtable fields = new Hashtable();
		protected ArrayList fieldOrderList = new ArrayList();
		protected ArrayList fileInfoList = new ArrayList();
		protected int duration;
		protected string template;
		protected string templateType;
		protected int width;
		protected int height;
		public Player player;
		protected SlideShow slideShow;
		protected bool badSlide = false;

		private string id;
		private string rrule;
		private DateTime startTime = DateTime.MinValue;
		private DateTime endTime = DateTime.MaxValue;
		private DateTime playStartedAt;
		private int playDuration;

		public string Name;
		public bool FullscreenFlag;

		public Slide(XmlElement config, int w, int h, Player player, SlideShow ss)
		{
			this.config = config;
			this.width = w;
			this.height = h;
			this.player = player;
			this.slideShow = ss;

			id = config.GetAttribute("id");
			template = config.GetAttribute("template");
			templateType = config.GetAttribute("template_type");
			Name = config.GetAttribute("desc");
			rrule = config.GetAttribute("rrule");
			FullscreenFlag = config.GetAttribute("fullscreen").ToLower() == "true";
			try
			{
				duration = (int)(double.Parse(config.GetAttribute("duration"), System.Globalization.CultureInfo.InvariantCulture) * 1000);
			}
			catch
			{
				duration = 0;
			}
			startTime = ContentInfor.ParseTime(config.GetAttribute("start_time"), DateTime.MinValue);
			endTime = ContentInfor.ParseTime(config.GetAttribute("end_time"), DateTime.MaxValue);

			string resourcePath = null;
			foreach (XmlNode node in config.ChildNodes)
			{
				XmlElement field = node as XmlElement;
				if (field == null || field.Name != "field")
					continue;
				string name = field.GetAttribute("name");
				string value = field.InnerText;
				string type = field.GetAttribute("type");
				if (string.IsNullOrEmpty(type))
					type = field.GetAttribute("content_type");
				bool media = type.ToLower() == "media" && value.Length > 0;
				// sBramero stores an http media file in http_download, named from its address.
				if (media && value.StartsWith("http"))
					value = Path.Combine("http_download", HTTPFileUtil.generateFileName(value));
				fields[name] = value;
				fieldOrderList.Add(name);

				if (media)
				{
					if (resourcePath == null)
						resourcePath = getResourcePath();
					BrameroFileInfo info = new BrameroFileInfo();
					info.FileName = name;
					info.FilePath = Path.Combine(resourcePath, value);
					if (field.GetAttribute("file_size").Length > 0)
						info.setFileSize(field.GetAttribute("file_size"));
					fileInfoList.Add(info);
				}
			}
		}

		public bool BadSlide
		{
			get { return badSlide; }
			set { badSlide = value; }
		}

		protected abstract void init();
		protected abstract bool play();
		protected abstract void stop();
		protected abstract string pause();

		/// <summary>
		/// Milliseconds the slide plays for; 0 means it cannot play and the show skips it.
		/// </summary>
		public virtual int getDuration()
		{
			return badSlide ? 0 : duration;
		}

		public void initSlide()
		{
			init();
		}

		/// <summary>
		/// Plays the slide for playDuration milliseconds, the time getRemainingTime counts down.
		/// </summary>
		public bool playSlide(int playDuration)
		{
			this.playDuration = playDuration;
			playStartedAt = DateTime.Now;
			return play();
		}

		public void stopSlide()
		{
			stop();
		}

		public string pauseSlide()
		{
			return pause();
		}

		/// <summary>
		/// The slide show moves the end of the slot, as setVideoDurationAsSlideDuration asks.
		/// </summary>
		public void setPlayDuration(int playDuration)
		{
			this.playDuration = playDuration;
			playStartedAt = DateTime.Now;
		}

		public int getRemainingTime()
		{
			int remaining = playDuration - (int)(DateTime.Now - playStartedAt).TotalMilliseconds;
			return remaining > 0 ? remaining : 0;
		}

		/// <summary>
		/// The folder that the playlists' relative file names and the templates folder stand
		/// in: the cache root beside the program.
		/// </summary>
		public string getResourcePath()
		{
			return Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root"));
		}

		/// <summary>
		/// Decodes the %XX escapes that field values may carry.
		/// </summary>
		public string unescape(string text)
		{
			if (text == null)
				return null;
			return Uri.UnescapeDataString(text);
		}

		public string getID()
		{
			return id;
		}

		public string getRrule()
		{
			return rrule;
		}

		public DateTime getStartTime()
		{
			return startTime;
		}

		public DateTime getEndTime()
		{
			return endTime;
		}
	}
}
