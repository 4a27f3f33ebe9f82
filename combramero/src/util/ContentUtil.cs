/*
 * Turns playlist XML content elements into ContentInfor objects, starts an external preview
 * program for one zone's playlist, and walks playlist files to collect the template files and
 * media paths they reference. Template packages are imported from .tzip archives in a fixed order:
 * extract to a fresh folder, read template.xml, check the required files and the key in key.txt,
 * register the template in the my-template config file and then the zone slot config file, and
 * finally copy the files into the my-template directory. Deleting and exporting use the same
 * config files and folder layout. Media references come either from child elements typed "media"
 * or from url-encoded JSON in json_data fields; GetMediaFromJson groups the key/value pairs of
 * each JSON object, and DetectKeys pairs every "_ATTR" key with its sibling key. Each public
 * method wraps its body in a try/catch and signals failure through null, false, an "e0" string or
 * a log entry.
 */
using System;
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Xml;

using System.Web;

using com.bramero.objects;
using com.bramero.logging;

namespace com.bramero.util
{
	/// <summary>
	/// Holds only static methods and no fields. Methods that touch the install folder rebuild their
	/// paths from AppUtil.GetAppPath() and PathUtil values on every call.
	/// </summary>
	public class ContentUtil
	{
		/// <summary>
		/// Returns null for null input and whenever any step throws. For example, a child node that
		/// is not an element, such as an XML comment, fails the XmlElement cast and the whole
		/// result is dropped.
		/// </summary>
		public static ContentInfor GetContentFromXMLNode(XmlElement content_element)
		{
			try
			{
				if (content_element == null)
				{
					return null;
				}

				// GetAttribute returns an empty string for an absent attribute, so every property
				// set below is non-null even when the element lacks that attribute.
				ContentInfor infor = new ContentInfor("","","","","","","","","","","","","","","");
				infor.AppID = content_element.GetAttribute("app_id");
				infor.ZoneName = content_element.GetAttribute("zone_name");
				// Any "maruqee" inside the zone name is rewritten to "marquee", so "maruqee_1"
				// becomes "marquee_1". Code that builds playlist paths from ZoneName then sees the
				// corrected spelling.
				if(infor.ZoneName!=null && infor.ZoneName.Contains("maruqee"))
					infor.ZoneName = infor.ZoneName.Replace("maruqee","marquee");
				infor.ContentID = content_element.GetAttribute("id");
				infor.TemplateName = content_element.GetAttribute("template");
				infor.TemplateType = content_element.GetAttribute("template_type");
				infor.SeqNO = content_element.GetAttribute("seqno");
				infor.Descrition = content_element.GetAttribute("desc");
				infor.Duration = content_element.GetAttribute("duration");
				infor.Status = content_element.GetAttribute("status");
				infor.FullScreen = content_element.GetAttribute("fullscreen");
				infor.StartTime = content_element.GetAttribute("start_time");
				infor.EndTime = content_element.GetAttribute("end_time");
				infor.RecurrenceRule = content_element.GetAttribute("rrule");
				infor.SlaveContentID = content_element.GetAttribute("slave_content_id");
				infor.MyTemplate = content_element.GetAttribute("my_template");

				XmlElement field_element = null;
				string temp = "";
				// Each child element becomes one field. Its name comes from the name attribute,
				// its value from the inner text, and its kind from type, or from content_type when
				// type is empty.
				foreach (XmlNode child_node in content_element.ChildNodes)
				{
					field_element = (XmlElement)child_node;
					temp = field_element.GetAttribute("type");
					if(string.IsNullOrEmpty(temp))
						temp = field_element.GetAttribute("content_type");

					infor.addField(new fieldStruct(field_element.GetAttribute("name"), 
						                            field_element.InnerText,
													temp));
				}
				return infor;
			}
			catch
			{
				return null;
			}

		}


		/// <summary>
		/// Deletes the zone's existing playlist file and then calls PlaylistUtil.AddContent. Only
		/// when AddContent returns an object does it hand off to PreviewContent, which aborts if
		/// the playlist file does not exist.
		/// </summary>
		public static void PreviewNewContent(LayoutZoneInfor zone_info,ContentInfor content_infor)
		{
			try
			{
				if(zone_info==null || content_infor==null)
				{
					Logger.severe("[ContentUtil]]PreviewNewContent error: Not all information are ready.");
					return;
				}

				// The path is built as app path + custom app dir + instance dir + "app_<AppID>\" +
				// playlist dir + "<ZoneName>.xml". For example, AppID "7" and ZoneName "header"
				// give ...app_7\<playlist dir>header.xml. PreviewContent builds the same path, so
				// the two formulas must stay identical.
				string playlist_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + content_infor.AppID + "\\" + PathUtil.PlaylistDirPath + content_infor.ZoneName + ".xml";

				// Both preview methods pass the path through PlaylistUtil.CheckMarquee before
				// using it, so the delete here and the existence check in PreviewContent look at
				// the same file.
				playlist_path = PlaylistUtil.CheckMarquee(playlist_path);

				//delete the old playlist file if existed
				FileUtil.DeleteFile(playlist_path);

				ContentInfor new_content_element = PlaylistUtil.AddContent(content_infor);
				if(new_content_element!=null)
				{
					PreviewContent(zone_info, content_infor);
				}
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]]PreviewNewContent error: " + e.Message);
			}


		}


		/// <summary>
		/// Starts the external preview program for one content item of a zone. It needs both
		/// arguments and an existing playlist file, and it logs instead of throwing.
		/// </summary>
		public static void PreviewContent(LayoutZoneInfor zone_info,ContentInfor content_infor)
		{

			try
			{
				if(zone_info==null || content_infor==null)
				{
					Logger.severe("[ContentUtil]]PreviewContent error: Not all information are ready.");
					return;
				}

				string playlist_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + content_infor.AppID + "\\" + PathUtil.PlaylistDirPath + content_infor.ZoneName + ".xml";
				playlist_path = PlaylistUtil.CheckMarquee(playlist_path);

				// A missing playlist is logged and nothing is stopped or started.
				if(!File.Exists(playlist_path))
				{
					Logger.severe( "[ContentUtil]]PreviewContent error: " + playlist_path + " does not exist.");
					return;
				}

				//kill all existing preview process
				AppUtil.stopApp("BrameroPreview");
				// Waits 100 ms after stopping running preview instances before a new one is
				// launched.
				System.Threading.Thread.Sleep(100);

				// Sends one url-encoded argument made of five '|'-joined parts:
				// "publisher|<playlist path>|<content id>|<zone width>|<zone height>". For
				// example, before encoding it reads "publisher|C:\x\header.xml|12|800|600".
				string parameters = HttpUtility.UrlEncode("publisher|"+
					playlist_path+
					"|"+
					content_infor.ContentID+
					"|"+
					zone_info.ZoneWidth +
					"|"+
					zone_info.ZoneHeight);

				// The viewer is expected at <app path>\preview\BrameroPreview.exe and is started
				// only if that file exists.
				string preview_path = AppUtil.GetAppPath() + "\\preview\\BrameroPreview.exe";
				if (System.IO.File.Exists(preview_path))
					System.Diagnostics.Process.Start(preview_path, parameters);

				Logger.fine("[PlaylistUtil]Preview Content successfully: " + parameters);
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]]PreviewContent error: " + e.Message);
			}

		}

		
		/// <summary>
		/// Parse templates of all playlists and find all template files
		/// </summary>
		public static ArrayList GetContentTemplateFiles(ArrayList playlist_files)
		{
			try
			{
				// Null or empty input returns null rather than an empty list. A result that
				// contains no templates also returns null further down.
				if(playlist_files==null || playlist_files.Count == 0)
				{
					return null;
				}

				ArrayList result = new ArrayList();
				ArrayList templates = new ArrayList();

				// Gathers the template names of every playlist. Names can repeat across content
				// items and files; duplicates are removed later by comparing the resolved file
				// paths.
				for (int i = 0; i < playlist_files.Count; i++)
				{
					string playlist_file_path = playlist_files[i] as string;

					templates.AddRange(GetTemplatesFromPlaylistFile(playlist_file_path));
				}

				if (templates != null && templates.Count > 0)
				{
					foreach (string template in templates)
					{
						// Each name resolves to template_as3_<name>\template_as3_<name>.swf, first
						// under the template dir and then under the resource my-template dir. For
						// example, "news" becomes ...template_as3_news\template_as3_news.swf. A
						// name whose swf exists in neither place is dropped.
						string template_file = AppUtil.GetAppPath() + PathUtil.TemplateDirPath + "template_as3_" + template + "\\template_as3_" + template + ".swf";
						if( !File.Exists(template_file))
							template_file = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + "template_as3_" + template + "\\template_as3_" + template + ".swf";

						if(File.Exists(template_file))
						{
							bool bAdd = true;

							// A linear scan keeps each resolved swf path once in the result, in
							// first-seen order.
							foreach (string file in result)
							{
								if(file == template_file)
								{
									bAdd = false;
									break;
								}
							}

							if(bAdd)
							{
								result.Add(template_file);
							}
						}
					}

					return result;
				}
				else
				{
					return null;
				}
			}
			catch
			{
				return null;
			}

		}


		/// <summary>
		/// Returns the template names used by one playlist. A missing file gives an empty list,
		/// while a load or parse error gives null.
		/// </summary>
		public static ArrayList GetTemplatesFromPlaylistFile(string _playlist_file)
		{
			try
			{
				ArrayList templates_list = new ArrayList();

				if(!File.Exists(_playlist_file))
				{
					return templates_list;
				}

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(_playlist_file);

				if(xmlDoc==null)
				{
					return null;
				}

				// GetElementsByTagName matches content elements at any depth in the document, not
				// only direct children of the root.
				XmlNodeList nodeList = xmlDoc.GetElementsByTagName("content");
				int num = nodeList.Count;
				for(int i = 0; i < num; i++)
				{
					XmlElement element = (XmlElement)nodeList[i];

					string template_type = element.GetAttribute("template_type");

					if(template_type==null)
					{
						continue;
					}

					// Only the types flash, picture_folder and audio_folder contribute templates,
					// compared case-insensitively; every other content type is skipped.
					if(template_type.ToLower() != "flash" 
						&& template_type.ToLower() != "picture_folder" 
						&& template_type.ToLower() != "audio_folder")
					{
						continue;
					}

					string template = element.GetAttribute("template");

					// An absent template attribute reads as an empty string, so it passes this
					// check and an empty name is added.
					if(template!=null && template!="flash_slide")
					{
						templates_list.Add(template);	
					}
					
					//a flash_slide template also needs flv_slide
					if(template=="flash_slide")
					{
						templates_list.Add("flv_slide");	
					}
				}

				return templates_list;
			}
			catch(Exception)
			{
				return null;
			}


		}

		#region Import, Export and Delete Template

		/// <summary>
		/// Result codes: "e0" for a bad path or any exception; null when a validation step fails;
		/// the error string from AddTemplateIntoConfigFile when registration fails; and
		/// "ok|&lt;template&gt;" on success. Every non-exception exit after extraction deletes the
		/// extraction folder.
		/// </summary>
		public static string ImportTemplate(string filePath, UserInfo userInfo)
		{
			try
			{
				// Accepts only an existing file whose name ends in ".tzip", compared
				// case-insensitively.
				if(string.IsNullOrEmpty(filePath) || !File.Exists(filePath) || !filePath.ToLower().EndsWith(".tzip"))
				{
					return "e0";
				}

				//1 unzip
				// Extraction uses a new uniquely named folder, so stale files cannot satisfy the
				// completeness check and no existing folder is touched.
				string target_dir = filePath.Substring(0, filePath.Length - 5) + "_" + Guid.NewGuid().ToString("N") + "\\";

				// The folder name drops the five-character ".tzip" suffix and appends a 32-digit
				// hex GUID. For example, C:\in\a.tzip extracts into C:\in\a_<guid>\, and the
				// trailing separator lets the checks below append file names directly.
				UnZipClass.UnZip(filePath, target_dir);

				//2 read xml
				XmlElement template_element = ReadTemplateXML(target_dir);

				// Stops here when template.xml is missing, cannot be parsed or has no root content
				// element.
				if(template_element==null)
				{
					FileUtil.DeleteFileByDirectory(target_dir);

					return null;
				}

				string template = template_element.GetAttribute("template");
				string templateDescription = template_element.GetAttribute("template_description");
				string template_type = template_element.GetAttribute("template_type");

				string sample = template_element.GetAttribute("sample");
				string defaultDuration = template_element.GetAttribute("defaultDuration");

				// The desc and help children are required. If either is missing, SelectSingleNode
				// returns null, the InnerText access throws, and the catch returns "e0".
				string desc = ((XmlElement)template_element.SelectSingleNode("desc")).InnerText;
				string help = ((XmlElement)template_element.SelectSingleNode("help")).InnerText;

				// Applies defaults: template type "flash" and sample ".swf". The sample value is
				// appended directly to a file name in CheckFileCompleteness, so it must include
				// its leading dot.
				if(string.IsNullOrEmpty(template_type))
				{
					template_type = "flash";
				}

				if(string.IsNullOrEmpty(sample))
				{
					sample = ".swf";
				}

				string my_template_base = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath;
				// Rejects an empty name, and any name whose folder would resolve outside the
				// my-template directory. For example, "a\..\..\b" gives template_as3_a\..\..\b\,
				// which resolves to a folder beside the base and fails IsInsideFolder.
				if(string.IsNullOrEmpty(template) || !IsInsideFolder(my_template_base, my_template_base + "template_as3_" + template + "\\"))
				{
					FileUtil.DeleteFileByDirectory(target_dir);

					return null;
				}

				//3 check if files are all there
				if(!CheckFileCompleteness(target_dir, template, sample))
				{
					FileUtil.DeleteFileByDirectory(target_dir);

					return null;
				}

				//4 check template keys
				if(!CheckKeyFile(target_dir, template, userInfo))
				{
					FileUtil.DeleteFileByDirectory(target_dir);
					return null;
				}

				//5 save template files into /resource/MyResources/Templates/
				string my_template_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath;
				// The my-template folder must exist before the config files inside it are created
				// or saved.
				if(!Directory.Exists(my_template_path))
				{
					Directory.CreateDirectory(my_template_path);
				}

				// Registration in the main template config comes first. If it fails, neither the
				// zone slot file nor the template folder is touched, and its error string is
				// returned.
				string str = AddTemplateIntoConfigFile(template, 
												 templateDescription, 
												 template_type,
												 sample,
												 defaultDuration,
												 desc,
												 help);
				if(str!="ok")
				{
					FileUtil.DeleteFileByDirectory(target_dir);
					return str;
				}

				// The optional zoneType child lists the zones that should offer this template.
				// When it is absent, the cast yields null and AddTemplateIntoZoneSlotConfigFile
				// returns without changes.
				AddTemplateIntoZoneSlotConfigFile(template, (XmlElement)template_element.SelectSingleNode("zoneType"));

				// Copy errors are logged inside CopyTemplateFiles and do not change the "ok"
				// result returned below.
				CopyTemplateFiles(target_dir, template);

				Logger.info( "[ContentUtil]Import Content Template successfully: "+template);

				// Removes the temporary extraction folder only after its files have been copied
				// into the template folder.
				FileUtil.DeleteFileByDirectory(target_dir);

				return "ok|" + template;

			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]Import Template error: "+e.Message);
				return "e0";
			}

		}


		/// <summary>
		/// Expects dirPath to end with a separator, because "template.xml" is appended directly.
		/// Returns the root element only when the document element is named content; otherwise it
		/// returns null.
		/// </summary>
		public static XmlElement ReadTemplateXML(string dirPath)
		{
			try
			{
				string config_file_path = dirPath + "template.xml";

				if(!System.IO.File.Exists(config_file_path))
				{
					return null;
				}

				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver set, loading does not fetch external DTDs or entities
				// referenced by the file.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(config_file_path);

				if(xmlDoc==null)
				{
					return null;
				}

				XmlNode root_node = xmlDoc.SelectSingleNode("content");
				if(root_node == null)
				{
					return null;
				}

				XmlElement root_element = (XmlElement)root_node;

				return root_element;
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]Read Template XML error: "+e.Message);
				return null;
			}

		}

		/// <summary>
		/// Requires seven files directly in dirPath, named from the template t: key.txt,
		/// template_as3_t.swf, template_t.xml, template_as3_t_editor.swf,
		/// template_as3_t_editor.xml, template_t_thumb.png, and template_t followed by the sample
		/// extension (template_t.swf by default). It returns false at the first missing file.
		/// </summary>
		public static bool CheckFileCompleteness(string dirPath, string template, string sample)
		{
			try
			{
				string keyFile = dirPath + "key.txt";

				if(!File.Exists(keyFile))
				{
					return false;
				}


				string as3file = dirPath + "template_as3_" + template + ".swf";

				if(!File.Exists(as3file))
				{
					return false;
				}

				string xmlFile = dirPath + "template_" + template + ".xml";

				if(!File.Exists(xmlFile))
				{
					return false;
				}

				string as3EditorFile = dirPath + "template_as3_" + template + "_editor.swf";

				if(!File.Exists(as3EditorFile))
				{
					return false;
				}

				string xmlEditorFile = dirPath + "template_as3_" + template + "_editor.xml";

				if(!File.Exists(xmlEditorFile))
				{
					return false;
				}

				string pngThumbFile = dirPath + "template_" + template + "_thumb.png";

				if(!File.Exists(pngThumbFile))
				{
					return false;
				}

				string sampleFile = dirPath + "template_" + template + sample;

				if(!File.Exists(sampleFile))
				{
					return false;
				}

				return true;
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]CheckFileCompleteness error: " +e.Message);
				return false;
			}
		}

		/// <summary>
		/// Reads only the first line of key.txt and takes the trimmed text after its first '='. For
		/// example, "key = ABC" gives "ABC". The key is accepted when it equals HashString32 of a
		/// fixed prefix plus the template name, valid for any user, or of a second prefix plus the
		/// user's email plus the template name.
		/// </summary>
		public static bool CheckKeyFile(string dirPath, string template, UserInfo userInfo)
		{

			try
			{
				string keyFile = dirPath + "key.txt";

				if(!File.Exists(keyFile))
				{
					return false;
				}

				string keyStr = "";
				StreamReader r = System.IO.File.OpenText(keyFile);

				if (r != null)
				{
					string line = r.ReadLine();
					r.Close();

					if(line!=null)
					{
						int spos = line.IndexOf("=");

						// spos>0 rejects lines with no '=' and lines that start with '='. Either
						// case leaves keyStr empty, and the method returns false.
						if(spos>0 && line.Length-spos>0)
						{
							keyStr = line.Substring(spos+1).Trim();
						}
					}
				}

				if(string.IsNullOrEmpty(keyStr))
				{
					return false;
				}

				if(LicenseUtil.HashString32("<TEMPLATE_KEY_SALT_ALL>" + template) == keyStr)
				{
					return true;
				}

				// Without a user or an email, only the all-users key can pass.
				if(userInfo==null || string.IsNullOrEmpty(userInfo.email))
				{
					return false;
				}

				if(LicenseUtil.HashString32("<TEMPLATE_KEY_SALT_USER>" + userInfo.email + template) == keyStr)
				{
					return true;
				}

				return false;
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]CheckFileCompleteness error: " +e.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns "ok" or "e0". It writes one content element for the template, with desc and help
		/// stored as CDATA. Any existing entry with the same template attribute is removed first,
		/// so importing again replaces the entry instead of duplicating it.
		/// </summary>
		public static string AddTemplateIntoConfigFile(string template, 
													   string templateDescription, 
													   string template_type,
													   string sample,
													   string defaultDuration,
													   string desc,
													   string help)
		{
			try
			{
				if(string.IsNullOrEmpty(template))
				{
					Logger.severe( "[ContentUtil]AddTemplateIntoConfigFile error: template is null");
					return "e0";
				}

				string my_template_config_file_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + PathUtil.TemplateConfigFile;

				// Creates an empty config when the file is missing, then checks again because
				// creation can fail; CreateMyTemplateConfigFile logs its failure and returns false
				// rather than throwing.
				if(!File.Exists(my_template_config_file_path))
				{
					CreateMyTemplateConfigFile();
				}

				if(!File.Exists(my_template_config_file_path))
				{
					Logger.severe( "[ContentUtil]AddTemplateIntoConfigFile error: Cannot find template config file.");
					return "e0";
				}

				XmlDocument xmlDoc = new XmlDocument();

				xmlDoc.Load(my_template_config_file_path);

				if(xmlDoc==null)
				{
					Logger.severe( "[ContentUtil]AddTemplateIntoConfigFile error: Cannot read template config file.");
					return "e0";
				}


				XmlNode root_node = xmlDoc.SelectSingleNode("list");
				if(root_node == null)
				{
					Logger.severe( "[ContentUtil]AddTemplateIntoConfigFile error: Cannot read template config file.");
					return "e0";
				}


				// Every child of list is cast to XmlElement, so a comment node there throws, and
				// the method returns "e0".
				foreach (XmlNode child_node in root_node.ChildNodes)
				{
					XmlElement child_element = (XmlElement)child_node;
					string temp = child_element.GetAttribute("template");

					// Only the first matching entry is removed. The loop breaks right after
					// RemoveChild, so it never continues over the changed child list.
					if(!string.IsNullOrEmpty(temp) && temp == template)
					{
						root_node.RemoveChild(child_element);
						break;
					}
				}

				XmlElement element = xmlDoc.CreateElement("content");

				element.SetAttribute("template",template);
				element.SetAttribute("desc",templateDescription);
				element.SetAttribute("template_type",template_type);
				element.SetAttribute("sample",sample);
				element.SetAttribute("defaultDuration",defaultDuration);

				XmlElement desc_element = xmlDoc.CreateElement("desc");
				// CDATA keeps any markup in the desc and help text from being parsed as XML when
				// the file is read back.
				XmlCDataSection temp_desc = xmlDoc.CreateCDataSection(desc);
				desc_element.AppendChild(temp_desc);
				element.AppendChild(desc_element);

				XmlElement help_element = xmlDoc.CreateElement("help");
				XmlCDataSection temp_help = xmlDoc.CreateCDataSection(help);
				help_element.AppendChild(temp_help);
				element.AppendChild(help_element);

				root_node.AppendChild(element);

				xmlDoc.Save(my_template_config_file_path);

				return "ok";
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]AddTemplateIntoConfigFile error: "+e.Message);
				return "e0";
			}

		}


		/// <summary>
		/// Writes a fresh config holding only an empty list root named show_template_list. Any
		/// existing file at that path is deleted first, so calling this on an existing config drops
		/// every registered template.
		/// </summary>
		public static bool CreateMyTemplateConfigFile()
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.AppendChild(xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
				XmlElement rootElem = xmlDoc.CreateElement("list");
				rootElem.SetAttribute("name","show_template_list");
				xmlDoc.AppendChild(rootElem);

				string my_template_config_file_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + PathUtil.TemplateConfigFile;

				if(File.Exists(my_template_config_file_path))
				{
					FileUtil.DeleteFile(my_template_config_file_path);
				}

				xmlDoc.Save(my_template_config_file_path);

				Logger.info( "[ApplicationUtil]Create My Template Config File successfully.");

				return true;
			}
			catch(Exception e)
			{
				Logger.severe( "[ApplicationUtil]CreateMyTemplateConfigFile error: "+e.Message);
				return false;
			}
		}

		/// <summary>
		/// The zoneType text is a '|'-separated list of zone names, such as "Header|Footer". For
		/// each zoneType element whose ztype is in that list, it adds a content element with this
		/// template name under the first contentType whose conType is "template", unless that list
		/// already holds the name.
		/// </summary>
		public static void AddTemplateIntoZoneSlotConfigFile(string template, XmlElement zonesElement)
		{

			try
			{
				if(string.IsNullOrEmpty(template) 
					|| zonesElement==null
					|| string.IsNullOrEmpty(zonesElement.InnerText))
				{
					return;
				}

				string zone_str = zonesElement.InnerText;

				string[] zone_array = zone_str.Split('|');

				if(zone_array==null || zone_array.Length==0)
				{
					return;
				}

				string my_template_zone_config_file_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + PathUtil.TemplateZoneConfigFile;

				// A missing zone config is first created with the default zone layout. A second
				// existence check covers a failed creation.
				if(!File.Exists(my_template_zone_config_file_path))
				{
					CreateMyTemplateZoneConfigFile();
				}

				if(!File.Exists(my_template_zone_config_file_path))
				{
					return;
				}

				XmlDocument xmlDoc = new XmlDocument();

				xmlDoc.Load(my_template_zone_config_file_path);

				if(xmlDoc==null)
				{
					return;
				}


				XmlNode root_node = xmlDoc.SelectSingleNode("list");
				if(root_node == null)
				{
					return;
				}


				foreach (XmlNode zoneNode in root_node.ChildNodes)
				{
					XmlElement zoneElement = (XmlElement)zoneNode;
					string zType = zoneElement.GetAttribute("ztype");

					if(string.IsNullOrEmpty(zType))
					{
						continue;
					}

					foreach (string zone in zone_array)
					{
						// Zone names are matched exactly and case-sensitively against ztype, so
						// "header" does not match the default "Header".
						if(zone == zType)
						{
							foreach (XmlNode conNode in zoneNode.ChildNodes)
							{
								XmlElement conElement = (XmlElement)conNode;
								string conType = conElement.GetAttribute("conType");

								if(conType=="template")
								{
									bool bAdd = true;

									foreach (XmlNode templateNode in conNode.ChildNodes)
									{
										XmlElement templateElement = (XmlElement)templateNode;

										if(templateElement.GetAttribute("template") == template)
										{
											bAdd = false;
										}
									}

									// The template is already listed for this zone, so nothing is
									// added.
									if(!bAdd)
									{
										break;
									}

									XmlElement element = xmlDoc.CreateElement("content");

									element.SetAttribute("template",template);

									conElement.AppendChild(element);

									break;
								}
							}

							// Once this zoneType has matched one requested name, the remaining
							// names are not checked against it.
							break;
						}
					}
				}

				// The file is saved even when no zone matched and nothing changed.
				xmlDoc.Save(my_template_zone_config_file_path);
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]AddTemplateIntoZoneSlotConfigFile error: "+e.Message);
			}

		}

		/// <summary>
		/// Overwrites the zone config with eleven zoneType entries, each holding one empty
		/// contentType with conType "template". AddTemplateIntoZoneSlotConfigFile can only place a
		/// template in zones whose ztype matches these names exactly.
		/// </summary>
		public static bool CreateMyTemplateZoneConfigFile()
		{
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.AppendChild(xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));
				XmlElement rootElem = xmlDoc.CreateElement("list");
				rootElem.SetAttribute("name","my_templates");
				xmlDoc.AppendChild(rootElem);

				string[] zones = new string[11]{"Regular","Header","Footer","Logo/Time","Interactive","Alert Online","Alert Remote","Trigger","Master","Slave","Background"};

				foreach (string zone in zones)
				{
					XmlElement zoneElem = xmlDoc.CreateElement("zoneType");
					zoneElem.SetAttribute("ztype",zone);

					XmlElement conElem = xmlDoc.CreateElement("contentType");
					conElem.SetAttribute("conType","template");

					zoneElem.AppendChild(conElem);

					rootElem.AppendChild(zoneElem);
				}

				string my_template_zone_config_file_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + PathUtil.TemplateZoneConfigFile;

				if(File.Exists(my_template_zone_config_file_path))
				{
					FileUtil.DeleteFile(my_template_zone_config_file_path);
				}

				xmlDoc.Save(my_template_zone_config_file_path);

				Logger.info( "[ApplicationUtil]Create My Template Zone Config File successfully.");

				return true;
			}
			catch(Exception e)
			{
				Logger.severe( "[ApplicationUtil]CreateMyTemplateZoneConfigFile error: "+e.Message);
				return false;
			}

		}

		/// <summary>
		/// Copies the whole extraction folder, including template.xml and key.txt, into
		/// template_as3_&lt;template&gt;\ under the my-template directory. The name is checked
		/// again with IsInsideFolder, so this method also guards direct callers.
		/// </summary>
		public static void CopyTemplateFiles(string dirPath, string template)
		{
			try
			{
				string template_dir_path = AppUtil.GetAppPath() + PathUtil.ResourcePath+ PathUtil.MyTemplateDirPath+ "template_as3_" + template + "\\";

				if(!IsInsideFolder(AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath, template_dir_path))
				{
					Logger.severe( "[ContentUtil]CopyTemplateFiles error: invalid template name: " + template);
					return;
				}

				if(!Directory.Exists(template_dir_path))
				{
					Directory.CreateDirectory(template_dir_path);
				}

				FileUtil.DirectoryCopy(dirPath,
									   template_dir_path,
									   true);
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]CopyTemplateFiles error: "+e.Message);
			}

		}



		/// <summary>
		/// Zone slot entries and files are removed only when the main config held an entry. An
		/// unregistered template returns false and its folder is left in place. Failures in the two
		/// later steps are only logged, and the result stays true.
		/// </summary>
		public static bool DeleteTemplate(string template)
		{
			try
			{
				if(string.IsNullOrEmpty(template))
				{
					return false;
				}
				
				if(DeleteTemplateFromConfigFile(template))
				{
					DeleteTemplateFromZoneSlotConfigFile(template);
					DeleteTemplateFiles(template);

					return true;
				}

				return false;
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]Delete Template error: "+e.Message);
				return false;
			}

		}

		/// <summary>
		/// Returns true only when an entry was found, removed and the file saved.
		/// </summary>
		public static bool DeleteTemplateFromConfigFile(string template)
		{
			try
			{
				if(string.IsNullOrEmpty(template))
				{
					return false;
				}

				string my_template_config_file_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + PathUtil.TemplateConfigFile;

				if(!File.Exists(my_template_config_file_path))
				{
					return false;
				}

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(my_template_config_file_path);

				if(xmlDoc==null)
				{
					return false;
				}


				XmlNode root_node = xmlDoc.SelectSingleNode("list");
				if(root_node == null)
				{
					return false;
				}

				foreach (XmlNode child_node in root_node.ChildNodes)
				{
					XmlElement child_element = (XmlElement)child_node;
					string temp = child_element.GetAttribute("template");

					// Only the first matching entry is removed, and the file is saved right away.
					if(!string.IsNullOrEmpty(temp) && temp == template)
					{
						root_node.RemoveChild(child_element);

						xmlDoc.Save(my_template_config_file_path);
						return true;
					}
				}

				return false;
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]DeleteTemplateFromConfigFile error: "+e.Message);
				return false;
			}
		}

		/// <summary>
		/// Removes the template name from every zone's template lists, and the file is saved even
		/// when nothing was found. Zone elements with an empty ztype are skipped.
		/// </summary>
		public static void DeleteTemplateFromZoneSlotConfigFile(string template)
		{
			try
			{
				if(string.IsNullOrEmpty(template))
				{
					return;
				}

				string my_template_zone_config_file_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + PathUtil.TemplateZoneConfigFile;

				if(!File.Exists(my_template_zone_config_file_path))
				{
					return;
				}

				XmlDocument xmlDoc = new XmlDocument();

				xmlDoc.Load(my_template_zone_config_file_path);

				if(xmlDoc==null)
				{
					return;
				}


				XmlNode root_node = xmlDoc.SelectSingleNode("list");
				if(root_node == null)
				{
					return;
				}


				foreach (XmlNode zoneNode in root_node.ChildNodes)
				{
					XmlElement zoneElement = (XmlElement)zoneNode;
					string zType = zoneElement.GetAttribute("ztype");

					if(string.IsNullOrEmpty(zType))
					{
						continue;
					}

					foreach (XmlNode conNode in zoneNode.ChildNodes)
					{
						XmlElement conElement = (XmlElement)conNode;
						string conType = conElement.GetAttribute("conType");

						if(conType=="template")
						{
							foreach (XmlNode templateNode in conNode.ChildNodes)
							{
								XmlElement templateElement = (XmlElement)templateNode;

								if(templateElement.GetAttribute("template") == template)
								{
									conElement.RemoveChild(templateElement);
									// At most one matching entry is removed from each contentType
									// list; the break also ends the loop over the child list it
									// just changed.
									break;
								}
							}
						}

					}
				}

				xmlDoc.Save(my_template_zone_config_file_path);
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]DeleteTemplateFromZoneSlotConfigFile error: "+e.Message);
			}

		}

		/// <summary>
		/// Deletes the whole template_as3_&lt;template&gt; folder. Names that would resolve outside
		/// the my-template directory are refused and logged.
		/// </summary>
		public static void DeleteTemplateFiles(string template)
		{
			try
			{
				string template_dir_path = AppUtil.GetAppPath() + PathUtil.ResourcePath+ PathUtil.MyTemplateDirPath+ "template_as3_" + template + "\\";

				if(!IsInsideFolder(AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath, template_dir_path))
				{
					Logger.severe( "[ContentUtil]DeleteTemplateFiles error: invalid template name: " + template);
					return;
				}

				if(Directory.Exists(template_dir_path))
				{
					FileUtil.DeleteFileByDirectory(template_dir_path);
				}
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]DeleteTemplateFiles error: "+e.Message);
			}

		}

		/// <summary>
		/// Zips the installed template folder into dirPath and returns the zip path, or null on bad
		/// input, a missing folder or an error. The output directory is created when it does not
		/// exist.
		/// </summary>
		public static string ExportTemplate(string dirPath, string template)
		{
			try
			{

				if(string.IsNullOrEmpty(dirPath) || string.IsNullOrEmpty(template))
				{
					return null;
				}

				if(!Directory.Exists(dirPath))
				{
					Directory.CreateDirectory(dirPath);
				}

				string my_template_dir_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath + "template_as3_" + template + "\\";

				if(!IsInsideFolder(AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MyTemplateDirPath, my_template_dir_path))
				{
					return null;
				}

				if(!Directory.Exists(my_template_dir_path))
				{
					return null;
				}

				string zip_file_path = dirPath + "\\template_"+template+".tzip";

				// Existing exports are never overwritten. If template_news.tzip and
				// template_news(1).tzip already exist, the export is written as
				// template_news(2).tzip.
				if(File.Exists(zip_file_path))
				{
					int num = 1;
					while (true)
					{
						zip_file_path = dirPath + "\\template_"+template+"(" + num + ").tzip";
						if(!File.Exists(zip_file_path))
						{
							break;
						}
						num++;
					}
				}

				ZipClass.ZipFileMain(my_template_dir_path, zip_file_path, "");


				Logger.info( "[ContentUtil]Export Template successfully. Template: " + template + ", path: " + zip_file_path);
				
				return zip_file_path;
			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]Export Template error. Template: " + template + ". "+e.Message);

				return null;
			}

		}



		/// <summary>
		/// Both paths are made absolute, so ".." segments are resolved before comparing. The base
		/// gets a trailing '\' so a sibling folder cannot pass as a prefix. For example, with base
		/// C:\r\T and path C:\r\T2\x, "C:\r\T\" is not a prefix and the result is false. The
		/// comparison ignores case. GetFullPath can throw on invalid characters; every caller
		/// catches that.
		/// </summary>
		private static bool IsInsideFolder(string baseDir, string path)
		{
			string fullBase = Path.GetFullPath(baseDir);
			if(!fullBase.EndsWith("\\"))
			{
				fullBase += "\\";
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		#endregion Import, Export and Delete Template

		#region Media

		//media files for promotion, for example
		public static ArrayList GetAllMediaFiles(ArrayList playlist_files)
		{
			// Collects media references from every content element, whatever its status or end
			// time. Values starting with "http" are kept as they are; values starting with '\' are
			// dropped; any other value is kept as given if that file exists, or otherwise resolved
			// under the resource media dir and kept only if that file exists. Duplicates are not
			// removed.
			try
			{
				if(playlist_files==null || playlist_files.Count == 0)
				{
					return null;
				}

				ArrayList medias = new ArrayList();

				foreach (string playlist_file_path in playlist_files)
				{
					// An error in one playlist abandons the rest of that file only; the media
					// already collected stay in the list and the next file is read.
					try
					{
						if(!File.Exists(playlist_file_path))
						{
							continue;
						}

						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.Load(playlist_file_path);

						if(xmlDoc==null)
						{
							return null;
						}

						//parse all content nodes
						XmlNodeList nodeList = xmlDoc.GetElementsByTagName("content");
						int num = nodeList.Count;
						for(int i = 0; i < num; i++)
						{
							//each content element
							XmlElement element = (XmlElement)nodeList[i];

							//find all child nodes which have type="media"
							XmlNode node = null;

							System.Collections.IEnumerator myEnumerator = element.ChildNodes.GetEnumerator();
							while ( myEnumerator.MoveNext() )
							{
								node = (XmlNode) myEnumerator.Current;

								XmlElement child_element = (XmlElement)node;
								string name = child_element.GetAttribute("name");

								// The json_data text is url-decoded and parsed by
								// GetMediaFromJson, which yields pairs keyed by the value of an
								// "_ATTR" key. Only pairs whose key contains "download-yes" are
								// taken, and their value is url-decoded a second time.
								if(name=="json_data")
								{
									string json_data = child_element.InnerText;

									if(!string.IsNullOrEmpty(json_data))
									{
										ArrayList medias_json = ContentUtil.GetMediaFromJson(HttpUtility.UrlDecode(json_data));

										if(medias_json!=null && medias_json.Count  > 0)
										{
											foreach (KeyValuePair pair in medias_json)
											{
												if(pair!=null && !string.IsNullOrEmpty(pair.ConfigKey) && !string.IsNullOrEmpty(pair.ConfigValue))
												{
													if(pair.ConfigKey.Contains("download-yes"))
													{
														string media = HttpUtility.UrlDecode(pair.ConfigValue);

														if(!string.IsNullOrEmpty(media))
														{
															media = media.Trim();

															if(media.StartsWith("http"))
															{
																medias.Add(media);
															}
															else if(!media.StartsWith("\\"))
															{
																if (!File.Exists(media))
																{
																	media = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MediaDirPath + media;
																}

																if(File.Exists(media))
																{
																	medias.Add(media);
																}
															}
														}
													}
												}
											}

										}
									}
								}
								else
								{
									// Any other child counts as media when its type, or failing
									// that its content_type, equals "media" case-insensitively.
									string type = child_element.GetAttribute("type");
									if(string.IsNullOrEmpty(type) || type.ToLower() != "media")
									{
										type = child_element.GetAttribute("content_type");
										if(string.IsNullOrEmpty(type) || type.ToLower() != "media")
										{
											continue;
										}
									}

									string media = child_element.InnerText;

									if(!string.IsNullOrEmpty(media))
									{
										media = media.Trim();

										if(media.StartsWith("http"))
										{
											medias.Add(media);
										}
										else if(!media.StartsWith("\\"))
										{
											if (!File.Exists(media))
											{
												media = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MediaDirPath + media;
											}

											if(File.Exists(media))
											{
												medias.Add(media);
											}
										}
									}
								}

								
							}

						}
					}
					catch
					{
					}

				}

				return medias;

			}
			catch
			{
				return null;
			}

		}

		#region GetMediaFiles

		//media files for play
		public static ArrayList GetMediaFiles(ArrayList playlist_files)
		{   
			// Works like GetAllMediaFiles, with the same rules for "http", '\' and local paths. It
			// skips content whose status is draft or pending, and content whose end time has
			// already passed.
			try
			{ 
				if(playlist_files==null || playlist_files.Count == 0)
				{
					return null;
				}

				ArrayList medias = new ArrayList();

				foreach (string playlist_file_path in playlist_files)
				{
					try
					{
						if(!File.Exists(playlist_file_path))
						{
							continue;
						}

						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.Load(playlist_file_path);

						if(xmlDoc==null)
						{
							return null;
						}

						//if status is draft or pending, the content is not active

						//parse all content nodes
						XmlNodeList nodeList = xmlDoc.GetElementsByTagName("content");
						int num = nodeList.Count;
						for(int i = 0; i < num; i++)
						{
							//each content element
							XmlElement contentElement = (XmlElement)nodeList[i];

							string status = contentElement.GetAttribute("status");
							if(string.IsNullOrEmpty(status) 
								|| (status!="draft" && status!="pending"))
							{
								// end_time is read as yyyyMMddHHmm: characters 0-3 are the year,
								// 4-5 the month, 6-7 the day, 8-9 the hour and 10-11 the minute,
								// with seconds set to zero. A short or malformed value throws into
								// the empty catch, and the content is kept as if it had no end
								// time.
								string timeStrEnd = contentElement.GetAttribute("end_time");

								try
								{
									if(!string.IsNullOrEmpty(timeStrEnd))
									{
										int y = int.Parse(timeStrEnd.Substring(0,4));
										int m = int.Parse(timeStrEnd.Substring(4,2));
										int d = int.Parse(timeStrEnd.Substring(6,2));
										int h = int.Parse(timeStrEnd.Substring(8,2));
										int mi = int.Parse(timeStrEnd.Substring(10,2));

										DateTime date_end =  new DateTime(y,m,d,h,mi,0,0);

										DateTime date_now = DateTime.Now;

										// Content is skipped only when the current time is later
										// than the end time; an end time equal to now keeps it.
										if(date_now.CompareTo(date_end)>0)
										{
											continue;
										}
									}
								}
								catch{}

								//find all child nodes which have type="media"
								XmlNode node = null;

								System.Collections.IEnumerator myEnumerator = contentElement.ChildNodes.GetEnumerator();
								while ( myEnumerator.MoveNext() )
								{
									node = (XmlNode) myEnumerator.Current;

									XmlElement element = (XmlElement)node;
									string name = element.GetAttribute("name");

									if(name=="json_data")
									{
										string json_data = element.InnerText;

										if(!string.IsNullOrEmpty(json_data))
										{
											ArrayList medias_json = ContentUtil.GetMediaFromJson(HttpUtility.UrlDecode(json_data));

											if(medias_json!=null && medias_json.Count  > 0)
											{
												foreach (KeyValuePair pair in medias_json)
												{
													if(pair!=null && !string.IsNullOrEmpty(pair.ConfigKey) && !string.IsNullOrEmpty(pair.ConfigValue))
													{
														if(pair.ConfigKey.Contains("download-yes"))
														{
															string media = HttpUtility.UrlDecode(pair.ConfigValue);

															if(!string.IsNullOrEmpty(media))
															{
																media = media.Trim();
																if(media.StartsWith("http"))
																{
																	medias.Add(media);
																}
																else if(!media.StartsWith("\\"))
																{
																	if (!File.Exists(media))
																	{
																		media = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MediaDirPath + media;
																	}

																	if(File.Exists(media))
																	{
																		medias.Add(media);
																	}
																}
															}
														}
													}
												}

											}
										}
									}
									else
									{
										string type = element.GetAttribute("type");
										if(string.IsNullOrEmpty(type) || type.ToLower() != "media")
										{
											type = element.GetAttribute("content_type");

											if(string.IsNullOrEmpty(type) || type.ToLower() != "media")
											{
												continue;
											}
										}

										string media = element.InnerText;

										if(!string.IsNullOrEmpty(media))
										{
											media = media.Trim();
											if(media.StartsWith("http"))
											{
												medias.Add(media);
											}
											else if(!media.StartsWith("\\"))
											{
												if (!File.Exists(media))
												{
													media = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MediaDirPath + media;
												}

												if(File.Exists(media))
												{
													medias.Add(media);
												}
											}

										}

									}

								}
								
							}

						}
					}
					catch
					{
					}

				}

				return medias;

			}
			catch
			{
				return null;
			}

		}
		

		//cd player is a little bit different:
		//1-we need remove dss_content_node

		public static ArrayList GetMediaFilesOfPlayer(ArrayList playlist_files)
		{   
			// Differs from GetMediaFiles in three ways: status and end time are ignored, only
			// values starting with "UserMedia" are kept (resolved under the player resource path),
			// and every playlist file is rewritten and saved.
			try
			{ 
				if(playlist_files==null || playlist_files.Count == 0)
				{
					return null;
				}

				ArrayList medias = new ArrayList();

				foreach (string playlist_file_path in playlist_files)
				{
					try
					{
						if(!File.Exists(playlist_file_path))
						{
							continue;
						}

						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.Load(playlist_file_path);

						if(xmlDoc==null)
						{
							return null;
						}

						//check if the pl is already set to set (replace the metadata)

						bool need_substitute_metadata = false;

						XmlNode root_node_for_metadata = xmlDoc.SelectSingleNode("playlist");
						XmlElement root_element_for_metadata = null;
						// A file whose top-level element is not playlist gets a new playlist
						// element. Each processed content element is appended to it, and it is
						// added to the document at the end.
						if(root_node_for_metadata == null)
						{
							//the status is draft or pending which means this incomplete playlist file
							//create a playlist structure to store all metadata

							root_element_for_metadata = xmlDoc.CreateElement("playlist");
							need_substitute_metadata = true;
						}

						//parse all content nodes
						XmlNodeList nodeList = xmlDoc.GetElementsByTagName("content");
						int num = nodeList.Count;
						for(int i = 0; i < num; i++)
						{
							//for normal pl with status='pending' or 'draft', 
							//the normal pl has no metadata, so substitute all single content element by the first metadata element
							//the first element have all metadata with "placeholder"

							XmlElement contentElement = null;

							if(need_substitute_metadata)
							{
								contentElement = (XmlElement)nodeList[0];
							}
							else
							{
								//each content element
								contentElement = (XmlElement)nodeList[i];
							}

							//find all child nodes which have type="media"
							XmlNode node = null;

							System.Collections.IEnumerator myEnumerator = contentElement.ChildNodes.GetEnumerator();
							while ( myEnumerator.MoveNext() )
							{
								node = (XmlNode) myEnumerator.Current;

								XmlElement element = (XmlElement)node;
								string name = element.GetAttribute("name");

								if(name=="json_data")
								{
									string json_data = element.InnerText;

									if(!string.IsNullOrEmpty(json_data))
									{
										json_data = HttpUtility.UrlDecode(json_data);

										ArrayList medias_json = ContentUtil.GetMediaFromJson(json_data);

										if(medias_json!=null && medias_json.Count  > 0)
										{
											foreach (KeyValuePair pair in medias_json)
											{
												if(pair!=null && !string.IsNullOrEmpty(pair.ConfigKey) && !string.IsNullOrEmpty(pair.ConfigValue))
												{
													if(pair.ConfigKey.Contains("download-yes"))
													{
														string media = HttpUtility.UrlDecode(pair.ConfigValue);

														if(!string.IsNullOrEmpty(media))
														{
															media = media.Trim();
															// Only "UserMedia" paths count for the player;
															// "http" and other paths from the JSON are ignored.
															if(media.StartsWith("UserMedia"))
															{
																if (!File.Exists(media))
																{
																	media = AppUtil.GetAppPath() + PathUtil.PlayerResourcePath + PathUtil.MediaDirPath + media;
																}

																if(File.Exists(media))
																{
																	medias.Add(media);
																}
															}
														}
													}
												}
											}

										}
									}
								}
								else
								{
									string type = element.GetAttribute("type");
									if(string.IsNullOrEmpty(type) || type.ToLower() != "media")
									{
										type = element.GetAttribute("content_type");

										if(string.IsNullOrEmpty(type) || type.ToLower() != "media")
										{
											continue;
										}
									}

									// In a file without a playlist root, the value attribute, when
									// set, replaces the element's inner text before the media path
									// is read. That substitution is saved into the rewritten file.
									if(need_substitute_metadata)
									{
										string str_value = element.GetAttribute("value");
										
										if(!string.IsNullOrEmpty(str_value))
										{
											element.InnerText = str_value;
										}

									}

									string media = element.InnerText;

									// The prefix is tested on the trimmed text, so leading spaces
									// do not hide a "UserMedia" path.
									if(!string.IsNullOrEmpty(media) && media.Trim().StartsWith("UserMedia"))
									{
										media = media.Trim();
										if (!File.Exists(media))
										{
											media = AppUtil.GetAppPath() + PathUtil.PlayerResourcePath + PathUtil.MediaDirPath + media;
										}

										if(File.Exists(media))
										{
											medias.Add(media);
										}
									}
								}
							}

							if(need_substitute_metadata)
							{
								if(root_element_for_metadata!=null)
								{
									root_element_for_metadata.AppendChild(contentElement);
								}
							}

						}

						//remove dss_content_node
						XmlNode dss_content_node = xmlDoc.SelectSingleNode("dss_content_node");
						// A top-level dss_content_node element is removed before saving.
						if(dss_content_node != null)
						{
							XmlElement dss_content_element = (XmlElement)dss_content_node;

							xmlDoc.RemoveChild(dss_content_element);
						}

						//add playlist node if needed
						if(need_substitute_metadata)
						{
							xmlDoc.AppendChild(root_element_for_metadata);
						}

						// Overwrites the playlist file on disk with the changed document, so this
						// method both reads and rewrites the playlists it is given.
						xmlDoc.Save(playlist_file_path);
					}
					catch(Exception e)
					{
						Logger.severe( "[ContentUtil]GetMediaFilesOfPlayer Error: " + e.Message);
					}

				}

				return medias;

			}
			catch(Exception e)
			{
				Logger.severe( "[ContentUtil]GetMediaFilesOfPlayer Error: " + e.Message);
				return null;
			}

		}

		#endregion GetMediaFiles

		/// <summary>
		/// Returns one entry per input path, in the same order. Each entry is the output of
		/// ImportMediaPath and may be null.
		/// </summary>
		public static ArrayList ImportMediaFiles(ArrayList filePaths)
		{
			try
			{
				if(filePaths==null || filePaths.Count==0)
				{
					return null;
				}

				ArrayList result = new ArrayList();

				foreach (string filePath in filePaths)
				{
					result.Add(ImportMediaPath(filePath));
				}

				return result;
			}
			catch
			{
				return null;
			}

		}

		/// <summary>
		/// Returns a media reference for one path: a path relative to the resource media dir when
		/// possible, or the input itself in the cases below. Any exception returns the untrimmed
		/// input unchanged.
		/// </summary>
		public static string ImportMediaPath(string mediaPath)
		{
			try
			{
				if(string.IsNullOrEmpty(mediaPath))
				{
					return null;
				}

				string new_path = mediaPath.Trim();

				if(string.IsNullOrEmpty(new_path))
				{
					return null;
				}

				// A path that does not exist is url-decoded while '+' is kept literal, because
				// UrlDecode turns '+' into a space. For example, "a%20b+c.jpg" becomes "a
				// b+c.jpg".
				if(!File.Exists(new_path))
				{
					new_path = new_path.Replace("+","thisisdplus");

					new_path = HttpUtility.UrlDecode(new_path);

					new_path = new_path.Replace("thisisdplus","+");
				}

				if(new_path.StartsWith("http"))
				{
					return new_path;
				}


				if(new_path.StartsWith("\\"))
				{
					return new_path;
				}

				// "http" values, '\'-prefixed values and paths that still do not exist are
				// returned without copying.
				if(!File.Exists(new_path))
				{
					return new_path;
				}

				// Converts '/' to '\', then collapses doubled separators once. For example,
				// "C:/r//m/a.jpg" becomes "C:\r\\m\a.jpg" and then "C:\r\m\a.jpg". The prefix test
				// below is case-sensitive.
				string pathNotation = new_path.Replace("/","\\");
				pathNotation = pathNotation.Replace("\\\\","\\");

				string my_path = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MediaDirPath; 
				// A file already inside the media dir is not copied; the dir prefix is stripped to
				// give its relative path.
				if(pathNotation.StartsWith(my_path))
				{
					return pathNotation.Replace(my_path, "");
				}

				string fileType = FileUtil.getFileType(new_path);
				
				// A file type FileUtil does not recognise returns the original, untrimmed input.
				if(string.IsNullOrEmpty(fileType))
				{
					return mediaPath;
				}

				string ext = Path.GetExtension(new_path);
				string fileName = Path.GetFileName(new_path);

				string target_dir = AppUtil.GetAppPath() + PathUtil.ResourcePath + PathUtil.MediaDirPath + "UserMedia\\"+fileType + "\\";

				if(!Directory.Exists(target_dir))
				{
					Directory.CreateDirectory(target_dir);
				}

				string target_file = target_dir + fileName;

				// The copy happens only when FileUtil.checkFile returns true, and then the
				// existing target is replaced. Otherwise the file already there is kept, and the
				// same relative path is still returned. Files with the same name from different
				// folders map to one target.
				if(FileUtil.checkFile(target_file, new_path))
				{
					FileUtil.DeleteFile(target_file);
					File.Copy(new_path, target_file);
				}

				return "UserMedia\\" + fileType + "\\" + fileName;
			}
			catch
			{
				return mediaPath;
			}

		}

		/// <summary>
		/// Reads JSON tokens while keeping a stack of key lists, one for each open object. Scalar
		/// properties go into the innermost list; when an object closes, its list goes to
		/// DetectKeys and is popped. For example, {"img":"a.jpg","img_ATTR":"pic-download-yes"}
		/// yields one pair ("pic-download-yes", "a.jpg"). Empty input or a parse error returns
		/// null.
		/// </summary>
		public static ArrayList GetMediaFromJson(string json)
		{
			try
			{
				if(string.IsNullOrEmpty(json))
				{
					return null;
				}

				// Initialize Cofig Pair Value List
				JsonTextReader reader = new JsonTextReader(new StringReader(json));

				ArrayList result = new ArrayList();
				ArrayList contentLevelList = new ArrayList();

				while (reader.Read()) 
				{
					// Array brackets are ignored, but objects inside arrays still open their own
					// levels.
					if(reader.TokenType == JsonToken.StartArray || reader.TokenType == JsonToken.EndArray)
					{
						continue;
					}

					if(reader.TokenType == JsonToken.StartObject)
					{
						// increase depth
						ArrayList arr = new ArrayList();
						contentLevelList.Add(arr);
					}
					else if(reader.TokenType == JsonToken.EndObject)
					{
						if(contentLevelList!=null && contentLevelList.Count>0)
						{
							ArrayList keys = (ArrayList)contentLevelList[contentLevelList.Count-1];

							ArrayList attr_result = DetectKeys(keys);

							if(attr_result!=null && attr_result.Count>0)
							{
								result.AddRange(attr_result);
							}

							contentLevelList.RemoveAt(contentLevelList.Count-1);
						}

					}
					else if(reader.TokenType == JsonToken.PropertyName)
					{
						string key = reader.Value.ToString();

						if(!string.IsNullOrEmpty(key)) 
						{
							// Advances from the property name to its value. When the value is an
							// object, its StartObject token is consumed here, so the main loop
							// never sees it; a level must be pushed at this point to keep the
							// EndObject pops balanced.
							reader.Read();

							// A nested object opens its own level, so its keys stay apart from this object's.
							if (reader.TokenType == JsonToken.StartObject)
							{
								contentLevelList.Add(new ArrayList());
							}

							// if no value then key is ignored
							if (reader.TokenType != JsonToken.StartArray && reader.Value != null) 
							{
								string value = reader.Value.ToString();	

								if(contentLevelList!=null && contentLevelList.Count>0)
								{
									ArrayList keys = (ArrayList)contentLevelList[contentLevelList.Count-1];

									keys.Add(new KeyValuePair(key, value));
								}
							}
						}
					}

				}

				reader.Close();

				return result;
			}
			catch(Exception e)
			{
				Logger.severe( "[RESOURCE]ReadJson failed: " + e.Message);
				return null;
			}


		}


		/// <summary>
		/// For each key ending in "_ATTR", its value becomes the media type, and the sibling key
		/// with "_ATTR" removed supplies the media. For example, "photo_ATTR" looks up "photo". If
		/// that sibling repeats, the last one wins; if there is none, the media is an empty string.
		/// </summary>
		private static ArrayList DetectKeys(ArrayList keys)
		{
			try
			{
				if(keys==null || keys.Count == 0)
				{
					return null;
				}

				ArrayList result = new ArrayList();

				foreach (KeyValuePair pair in keys)
				{
					if(pair!=null 
						&& !string.IsNullOrEmpty(pair.ConfigKey))
					{
						if(pair.ConfigKey.EndsWith("_ATTR"))
						{
							string media_type = pair.ConfigValue;
							// Replace removes every "_ATTR" in the key, not only the suffix, so
							// "a_ATTRb_ATTR" looks up "ab".
							string media_key = pair.ConfigKey.Replace("_ATTR","");

							string media = "";

							foreach (KeyValuePair p in keys)
							{
								if(p!=null && !string.IsNullOrEmpty(p.ConfigKey))
								{
									if(p.ConfigKey == media_key)
									{
										media =  p.ConfigValue;
									}
								}
							}

							result.Add(new KeyValuePair(media_type, media));
						}
					}
				}


				return result;
			}
			catch(Exception e)
			{
				Logger.severe( "[RESOURCE]DetectKeys failed: " + e.Message);
				return null;
			}
		}


		#endregion Media

	}
}
