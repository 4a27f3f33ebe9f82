using System;
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using com.bramero.logging;
using com.bramero.objects;

namespace com.bramero.util
{
	/// <summary>
	/// Screen texts by language. languages/language_list.xml lists the languages
	/// (&lt;language code name desc/&gt;); languages/&lt;code&gt;/&lt;file&gt; holds a screens file of
	/// &lt;page name&gt; elements whose &lt;control name&gt; elements give the texts. The chosen code
	/// is kept in the registry beside the activation key. Missing files leave the English texts.
	/// </summary>
	public class LanguageUtil
	{
		private static string LanguageDirPath = "languages";

		/// <param name="mode">0:player; 1: publisher</param>
		public static ArrayList GetControlTextList(string fileName, int mode)
		{
			ArrayList pages = new ArrayList();
			XmlDocument doc = Load(Path.Combine(LanguageDirPath, GetLanguageCode(mode), fileName));
			if (doc == null) return pages;
			foreach (XmlElement page_element in doc.GetElementsByTagName("page"))
			{
				PageInfor page = new PageInfor(page_element.GetAttribute("name"));
				foreach (XmlElement control_element in page_element.GetElementsByTagName("control"))
				{
					page.AddControlInfor(new ControlTextInfor(control_element.GetAttribute("name"), control_element.InnerText));
				}
				pages.Add(page);
			}
			return pages;
		}

		public static ArrayList GetLanguageList()
		{
			ArrayList list = new ArrayList();
			XmlDocument doc = Load(Path.Combine(LanguageDirPath, "language_list.xml"));
			if (doc == null) return list;
			foreach (XmlElement e in doc.GetElementsByTagName("language"))
			{
				list.Add(new LanguageInfor(e.GetAttribute("code"), e.GetAttribute("name"), e.GetAttribute("desc")));
			}
			return list;
		}

		/// <summary>
		/// The chosen language code; "en" when none is chosen.
		/// </summary>
		public static string GetLanguageCode(int mode)
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(mode == 0 ? "Software\\VallaRenLE" : "Software\\BrameroPublisherLE"))
				{
					object code = key == null ? null : key.GetValue("language");
					if (code != null && code.ToString().Length > 0) return code.ToString();
				}
			}
			catch (Exception e)
			{
				Logger.fine("[LanguageUtil]GetLanguageCode: " + e.Message);
			}
			return "en";
		}

		/// <summary>
		/// Keeps the chosen language code.
		/// </summary>
		public static void WriteActivateKeyReg(string code, int mode)
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(mode == 0 ? "Software\\VallaRenLE" : "Software\\BrameroPublisherLE"))
				{
					key.SetValue("language", code);
				}
			}
			catch (Exception e)
			{
				Logger.severe("[LanguageUtil]WriteActivateKeyReg: " + e.Message);
			}
		}

		private static XmlDocument Load(string relativePath)
		{
			try
			{
				string path = AppUtil.GetAppPath() + relativePath;
				if (!System.IO.File.Exists(path)) return null;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(path);
				return doc;
			}
			catch (Exception e)
			{
				Logger.severe("[LanguageUtil]" + relativePath + ": " + e.Message);
				return null;
			}
		}
	}
}
