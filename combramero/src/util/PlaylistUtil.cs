/*
 * Keeps per-zone playlist XML files for an application instance and derives published playlists
 * from them. AddContent, EditContent, DeleteContent and SaveDurationAndSeq each load a zone file
 * under the app_<id> playlist directory, change its <content> elements under the <playlist> root
 * and save it back; ControlContent picks one of the first three by a control string.
 * GetApplicationPlaylist and GetLocationPlaylist read a zone file into a PlaylistInfor with one
 * entry per sequence number. CreatePublishPlaylistFile writes such a PlaylistInfor to a location's
 * publish folder, and GetPlaylistFiles does this for every zone of a layout. A second group of
 * methods keeps, per content, a small <locations> file of location ids; most methods catch their
 * own exceptions, log them and return null, false or a fallback value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web;
using System.Windows.Forms;
using System.Xml;

using com.bramero.logging;
using com.bramero.objects;

namespace com.bramero.util
{
	/// <summary>
	/// Static helpers only; no state is held between calls, so each method rereads and rewrites the
	/// file it works on.
	/// </summary>
	public class PlaylistUtil
	{
		/// <summary>
		/// Normalises a comma-separated list of sequence numbers into ascending, duplicate-free
		/// positive integers joined by commas. Null or empty input gives "1", and "s" in any case
		/// comes back as lower-case "s". Example: "3,1,x,3,0,2" keeps 3, inserts 1 before it, skips
		/// "x" (parse fails), the repeated 3 and the 0, then inserts 2 between 1 and 3, giving
		/// "1,2,3".
		/// </summary>
		public static string CheckSeqNOs(string seq_no_str)
		{
			try
			{
				if (string.IsNullOrEmpty(seq_no_str)) return "1";
				if (seq_no_str.ToLower().Equals("s")) return "s";
				string[] seq_no_list = seq_no_str.Split(',');
				ArrayList new_seq_list = new ArrayList();
				foreach (string seq_no in seq_no_list)
				{
					try
					{
						// int.Parse throws on non-numeric or out-of-range pieces; the inner catch
						// drops just that piece, so one bad entry does not reset the whole list.
						int cur_seq_no = int.Parse(seq_no);
						if (cur_seq_no > 0)
						{
							bool isOrder = true;
							// Insertion sort: the list stays ascending, so the first element not
							// smaller than the new value decides the case; equal means duplicate,
							// larger means insert here, and falling off the end appends.
							for (int i = 0; i < new_seq_list.Count; ++i)
							{
								int next_seq_no = (int)new_seq_list[i];
								
								if (next_seq_no == cur_seq_no)
								{
									isOrder = false;
									break;
								}
								else if (next_seq_no > cur_seq_no)
								{
									new_seq_list.Insert(i, cur_seq_no);
									isOrder = false;
									break;
								}
							}
							if (isOrder)
							{
								new_seq_list.Add(cur_seq_no);
							}
						}
					}
					catch { }
				}
				
				// If every piece was rejected, for example "0,-2,a", the default "1" is returned
				// instead of an empty string.
				if (new_seq_list.Count == 0) return "1";
				
				string new_seq_str = "";
				foreach (int seq_no in new_seq_list)
				{
					new_seq_str += seq_no + ",";
				}
				if (new_seq_str.EndsWith(",")) new_seq_str = new_seq_str.Substring(0, new_seq_str.Length - 1);
				return new_seq_str;
			}
			catch
			{
				// Any unexpected failure also falls back to "1", so callers always get a non-empty
				// seqno.
				return "1";
			}
		}
		
		/// <summary>
		/// Send content control: new_content, edit_content, delete_content.
		/// </summary>
		/// <param name="control_type">Control type</param>
		/// <param name="content_infor">Content infor</param>
		/// <returns></returns>
		public static ContentInfor ControlContent(string control_type, ContentInfor content_infor)
		{
			// Unknown control types and exceptions both give null, the same result the three
			// target methods use for their own failures, so callers cannot tell these cases apart.
			try
			{
				switch (control_type)
				{
					case "new_content":
						return AddContent(content_infor);
					case "edit_content":
						return EditContent(content_infor);
					case "delete_content":
						return DeleteContent(content_infor);
					default:
						return null;
				}
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// Moves a zone file from the "maruqee" spelling to "marquee" and returns the path to use.
		/// Replace acts on the whole path string, so a directory with that spelling is changed too.
		/// Paths containing neither spelling are returned unchanged.
		/// </summary>
		public static string CheckMarquee(string playlistPath)
		{
			try
			{
				if (string.IsNullOrEmpty(playlistPath)) return "";
				if (playlistPath.Contains("maruqee"))
				{
					string marqueePath = playlistPath.Replace("maruqee", "marquee");
					// Given the old spelling: if that file exists it is copied to the new name
					// unless a file is already there, then the old one is deleted; with both
					// present the new file is kept and the old content discarded.
					if (File.Exists(playlistPath))
					{
						if (!File.Exists(marqueePath)) File.Copy(playlistPath, marqueePath);
						FileUtil.DeleteFile(playlistPath);
					}
					return marqueePath;
				}
				else if (playlistPath.Contains("marquee"))
				{
					// Given the new spelling, the same move is done from the old-spelled sibling,
					// so callers that already use "marquee" still pick up a file saved under the
					// old name.
					string oldmarqueePath = playlistPath.Replace("marquee", "maruqee");
					if (File.Exists(oldmarqueePath))
					{
						if (!File.Exists(playlistPath)) File.Copy(oldmarqueePath, playlistPath);
						FileUtil.DeleteFile(oldmarqueePath);
					}
					return playlistPath;
				}
				return playlistPath;
			}
			catch (Exception e)
			{
				// On an I/O error the input path is returned, so callers carry on with the unmoved
				// name.
				Logger.severe("[PlaylistUtil]CheckMarquee error: " + e.Message);
				return playlistPath;				
			}
		}
		
		/// <summary>
		/// Appends a new &lt;content&gt; element to the zone file, creating the directory and an
		/// empty playlist file first if needed. Returns the same ContentInfor with ContentID set to
		/// the generated id, or null if AppID or ZoneName is empty or any step throws.
		/// </summary>
		public static ContentInfor AddContent(ContentInfor content_infor)
		{
			try
			{
				Logger.info("[PlaylistUtil]Add Content");
				if (content_infor == null || string.IsNullOrEmpty(content_infor.AppID) || string.IsNullOrEmpty(content_infor.ZoneName))
				{
					Logger.severe("[PlaylistUtil]Add Content error: Content Infor is null.");
					return null;
				}
				
				// The playlist directory and file name are joined with an explicit backslash;
				// EditContent, SaveDurationAndSeq and DeleteContent build the same path, so all
				// four work on the same file.
				string app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + content_infor.AppID + "\\" + PathUtil.PlaylistDirPath;
				if (!Directory.Exists(app_path)) Directory.CreateDirectory(app_path);
				string playlist_file_path = app_path + "\\" + content_infor.ZoneName + ".xml";
				
				// Must run before the existence check, so a file saved under the old spelling is
				// moved instead of a fresh empty file being created beside it.
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					if (!CreatePlaylistFile(playlist_file_path)) return null;
				}
				
				// The id is generated before loading and is written both to the new element and,
				// after the save, back into content_infor.
				string ranCode = AppUtil.getRandomCode(4);
				XmlDocument xDoc = new XmlDocument();
				// A null resolver stops Load from fetching external DTDs or entities that the file
				// refers to.
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					Logger.severe("[PlaylistUtil]Add Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				XmlElement xRoot;
				// A file without a <playlist> root gets one added in memory; it reaches disk
				// through the Save below.
				if (oRoot == null)
				{
					xRoot = xDoc.CreateElement("playlist");
					xDoc.AppendChild(xRoot);
				}
				else
				{
					xRoot = (XmlElement)oRoot;
				}
				
				XmlElement xContent = xDoc.CreateElement("content");
				
				// The id "preview" is kept unchanged; any other caller-supplied ContentID is
				// replaced by the new random id.
				if (content_infor.ContentID == "preview")
				{
					xContent.SetAttribute("id", "preview");
				}
				else
				{
					xContent.SetAttribute("id", ranCode);	
				}
				
				xContent.SetAttribute("template", content_infor.TemplateName);
				xContent.SetAttribute("template_type", content_infor.TemplateType);
				// seqno goes through CheckSeqNOs, so the file holds a sorted list, "s" or the
				// default "1".
				xContent.SetAttribute("seqno", CheckSeqNOs(content_infor.SeqNO));
				xContent.SetAttribute("desc", content_infor.Descrition);
				xContent.SetAttribute("duration", content_infor.Duration);
				xContent.SetAttribute("status", content_infor.Status);
				xContent.SetAttribute("fullscreen", content_infor.FullScreen);
				xContent.SetAttribute("start_time", content_infor.StartTime);
				xContent.SetAttribute("end_time", content_infor.EndTime);
				xContent.SetAttribute("rrule", content_infor.RecurrenceRule);
				xContent.SetAttribute("slave_content_id", content_infor.SlaveContentID);
				xContent.SetAttribute("my_template", content_infor.MyTemplate);
				
				if (content_infor.FieldList != null && content_infor.FieldList.Count > 0)
				{
					foreach (fieldStruct field in content_infor.FieldList)
					{
						XmlElement xField = xDoc.CreateElement("field");
						xField.SetAttribute("name", field.name);
						
						// json_data fields carry URL-encoded JSON that may list media files; local
						// files flagged for download are imported and their paths rewritten inside
						// the JSON before it is stored.
						if (field.name == "json_data") {
							string json_data = field.value;
							if (!string.IsNullOrEmpty(field.type))
							{xField.SetAttribute("type", field.type);}
							
							
							// Decoded once and parsed; if GetMediaFromJson returns null the text
							// is decoded a second time and parsed again, which covers values that
							// arrive URL-encoded twice.
							json_data = HttpUtility.UrlDecode(json_data);
							ArrayList mediaList = ContentUtil.GetMediaFromJson(json_data);
							if (mediaList == null)
							{
								json_data = HttpUtility.UrlDecode(json_data);
								mediaList = ContentUtil.GetMediaFromJson(json_data);
							}
							
							if (mediaList != null && mediaList.Count > 0) {
								foreach (KeyValuePair media in mediaList) {
									// Only entries whose key contains "download-yes" and whose
									// decoded value names an existing file are imported.
									if (media != null && !string.IsNullOrEmpty(media.ConfigKey) && !string.IsNullOrEmpty(media.ConfigValue) && media.ConfigKey.Contains("download-yes")) {
										string url = HttpUtility.UrlDecode(media.ConfigValue);
										if (File.Exists(url)) {
											string newMediaPath = ContentUtil.ImportMediaPath(url);
											
											// The JSON text may hold the path verbatim or with
											// every backslash escaped, so both forms are replaced;
											// for example C:\a\b.jpg is also searched as
											// C:\\a\\b.jpg. The imported path uses forward
											// slashes, which need no escaping in JSON.
											string urlTemp = media.ConfigValue.Replace("\\", "\\\\");
											newMediaPath = newMediaPath.Replace("\\", "/");
											json_data = json_data.Replace(media.ConfigValue, newMediaPath);
											json_data = json_data.Replace(urlTemp, newMediaPath);
											
										}
									}
								}
							}
							
							// UrlEncode writes spaces as "+" and literal plus signs as %2B, so
							// this replacement only turns the spaces into "%20".
							json_data = HttpUtility.UrlEncode(json_data);
							json_data = json_data.Replace("+", "%20");
							XmlCDataSection json_data_cd = xDoc.CreateCDataSection(json_data);
							xField.AppendChild(json_data_cd);
						} else {
							
							string value = field.value;
							if (!string.IsNullOrEmpty(field.type))
							{
								xField.SetAttribute("type", field.type);
								// Fields typed media (any case) store the path returned by
								// ContentUtil.ImportMediaPath instead of the supplied value;
								// untyped fields get no type attribute and keep their value.
								if (field.type.ToLower() == "media")
								{
									value = ContentUtil.ImportMediaPath(field.value);	
								}
							}
							
							// CDATA keeps markup characters in the value from being parsed as XML.
							XmlCDataSection xFieldValue = xDoc.CreateCDataSection(value);
							xField.AppendChild(xFieldValue);
						}
						
						xContent.AppendChild(xField);
					}
				}
				
				xRoot.AppendChild(xContent);
				
				xDoc.Save(playlist_file_path);
				Logger.info("[PlaylistUtil]Add Content successfully.");

				// The caller's object is changed only after a successful save, so when an
				// exception occurs its ContentID is left as it was.
				if (content_infor.ContentID != "preview")
				{
					content_infor.ContentID = ranCode;	
				}
				
				return content_infor;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]Add Content error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Same flow and results as AddContent, with three differences: no my_template attribute is
		/// written, json_data gets no special handling, and media-typed values go through
		/// StringUtil.GetDecodeStringFromFlash instead of being imported.
		/// </summary>
		public static ContentInfor AddContentNew(ContentInfor content_infor)
		{
			try
			{
				Logger.info("[PlaylistUtil]Add Content");
				if (content_infor == null || string.IsNullOrEmpty(content_infor.AppID) || string.IsNullOrEmpty(content_infor.ZoneName))
				{
					Logger.severe("[PlaylistUtil]Add Content error: Content Infor is null.");
					return null;
				}
				
				string app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + content_infor.AppID + "\\" + PathUtil.PlaylistDirPath;
				if (!Directory.Exists(app_path)) Directory.CreateDirectory(app_path);
				string playlist_file_path = app_path + "\\" + content_infor.ZoneName + ".xml";
				
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					if (!CreatePlaylistFile(playlist_file_path)) return null;
				}
				
				string ranCode = AppUtil.getRandomCode(4);
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					Logger.severe("[PlaylistUtil]Add Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				XmlElement xRoot;
				if (oRoot == null)
				{
					xRoot = xDoc.CreateElement("playlist");
					xDoc.AppendChild(xRoot);
				}
				else
				{
					xRoot = (XmlElement)oRoot;
				}
				
				XmlElement xContent = xDoc.CreateElement("content");
				
				if (content_infor.ContentID == "preview")
				{
					xContent.SetAttribute("id", "preview");
				}
				else
				{
					xContent.SetAttribute("id", ranCode);	
				}
				
				xContent.SetAttribute("template", content_infor.TemplateName);
				xContent.SetAttribute("template_type", content_infor.TemplateType);
				xContent.SetAttribute("seqno", CheckSeqNOs(content_infor.SeqNO));
				xContent.SetAttribute("desc", content_infor.Descrition);
				xContent.SetAttribute("duration", content_infor.Duration);
				xContent.SetAttribute("status", content_infor.Status);
				xContent.SetAttribute("fullscreen", content_infor.FullScreen);
				xContent.SetAttribute("start_time", content_infor.StartTime);
				xContent.SetAttribute("end_time", content_infor.EndTime);
				xContent.SetAttribute("rrule", content_infor.RecurrenceRule);
				xContent.SetAttribute("slave_content_id", content_infor.SlaveContentID);
				
				if (content_infor.FieldList != null && content_infor.FieldList.Count > 0)
				{
					foreach (fieldStruct field in content_infor.FieldList)
					{
						XmlElement xField = xDoc.CreateElement("field");
						xField.SetAttribute("name", field.name);
						
						string value = field.value;
						if (!string.IsNullOrEmpty(field.type))
						{
							xField.SetAttribute("type", field.type);
							if (field.type.ToLower() == "media")
							{
								value = StringUtil.GetDecodeStringFromFlash(value);
							}
						}
						
						XmlCDataSection xFieldValue = xDoc.CreateCDataSection(value);
						xField.AppendChild(xFieldValue);
						
						xContent.AppendChild(xField);
					}
				}
				
				xRoot.AppendChild(xContent);
				
				xDoc.Save(playlist_file_path);
				Logger.info("[PlaylistUtil]Add Content successfully.");

				if (content_infor.ContentID != "preview")
				{
					content_infor.ContentID = ranCode;	
				}
				
				return content_infor;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]Add Content error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Overwrites playlist_file_path with a document holding only an XML declaration and an
		/// empty &lt;playlist&gt; root. Any existing file is deleted first; the callers here call
		/// it only when File.Exists is false. Returns false, after logging, if deleting or saving
		/// throws.
		/// </summary>
		public static bool CreatePlaylistFile(string playlist_file_path)
		{
			try
			{
				FileUtil.DeleteFile(playlist_file_path);
				
				XmlDocument xDoc = new XmlDocument();
				// CreateNode with XmlDeclaration yields a version 1.0 declaration; the name and
				// namespace arguments are ignored for this node type.
				XmlNode node = xDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
				xDoc.AppendChild(node);
				XmlElement xRoot = xDoc.CreateElement("playlist");
				xDoc.AppendChild(xRoot);
				xDoc.Save(playlist_file_path);
				Logger.info("[PlaylistUtil]Create playlist file successfully: " + playlist_file_path);
				return true;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]]Create playlist file error: " + playlist_file_path + ". " + e.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Rewrites the &lt;content&gt; element whose id equals ContentID with the data in
		/// content_infor. Returns content_infor after saving, or null if the file is missing, has
		/// no &lt;playlist&gt; root, has no matching id, or any step throws. Unlike AddContent it
		/// never creates the file.
		/// </summary>
		public static ContentInfor EditContent(ContentInfor content_infor)
		{
			try
			{
				Logger.info("[PlaylistUtil]Edit Content");
				if (content_infor == null || string.IsNullOrEmpty(content_infor.AppID) || string.IsNullOrEmpty(content_infor.ZoneName))
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Content Infor is null.");
					return null;
				}
				
				string playlist_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + content_infor.AppID + "\\" + PathUtil.PlaylistDirPath + "\\" + content_infor.ZoneName + ".xml";
				
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Playlist file does not exist: " + playlist_file_path);
					return null;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				if (oRoot == null)
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlElement xRoot = (XmlElement)oRoot;
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xPlaylist = (XmlElement)xNode;
					if (xPlaylist != null && xPlaylist.GetAttribute("id") == content_infor.ContentID)
					{	
						// RemoveAll clears both the attributes and the child fields, so the id
						// must be written back and every field not in FieldList is dropped; this
						// is a full replace, not a merge.
						xPlaylist.RemoveAll();
						
						xPlaylist.SetAttribute("id", content_infor.ContentID);
						xPlaylist.SetAttribute("template", content_infor.TemplateName);
						xPlaylist.SetAttribute("template_type", content_infor.TemplateType);
						xPlaylist.SetAttribute("seqno", CheckSeqNOs(content_infor.SeqNO));
						xPlaylist.SetAttribute("desc", content_infor.Descrition);
						xPlaylist.SetAttribute("duration", content_infor.Duration);
						xPlaylist.SetAttribute("status", content_infor.Status);
						xPlaylist.SetAttribute("fullscreen", content_infor.FullScreen);
						xPlaylist.SetAttribute("start_time", content_infor.StartTime);
						xPlaylist.SetAttribute("end_time", content_infor.EndTime);
						xPlaylist.SetAttribute("rrule", content_infor.RecurrenceRule);
						xPlaylist.SetAttribute("slave_content_id", content_infor.SlaveContentID);
						xPlaylist.SetAttribute("my_template", content_infor.MyTemplate);
						
						if (content_infor.FieldList != null && content_infor.FieldList.Count > 0)
						{
							foreach (fieldStruct field in content_infor.FieldList)
							{
								XmlElement xField = xDoc.CreateElement("field");
								xField.SetAttribute("name", field.name);
								
								// json_data handling matches AddContent, except that paths
								// beginning with a backslash or "http" are left as they are even
								// when File.Exists finds them.
								if (field.name == "json_data")
								{
									if (!string.IsNullOrEmpty(field.type))
									{xField.SetAttribute("type", field.type);}
									string json_data = field.value;
									json_data = HttpUtility.UrlDecode(json_data);
									ArrayList mediaList = ContentUtil.GetMediaFromJson(json_data);
									if (mediaList == null)
									{
										json_data = HttpUtility.UrlDecode(json_data);
										mediaList = ContentUtil.GetMediaFromJson(json_data);
									}
									
									if (mediaList != null && mediaList.Count > 0) {
										foreach (KeyValuePair media in mediaList) {
											if (media != null && !string.IsNullOrEmpty(media.ConfigKey) && !string.IsNullOrEmpty(media.ConfigValue) && media.ConfigKey.Contains("download-yes")) {
												string url = HttpUtility.UrlDecode(media.ConfigValue);
												if (File.Exists(url) && !url.StartsWith("\\") && !url.StartsWith("http")) {
													
													string newMediaPath = ContentUtil.ImportMediaPath(url);
													
													string urlTemp = media.ConfigValue.Replace("\\", "\\\\");
													newMediaPath = newMediaPath.Replace("\\", "/");
													json_data = json_data.Replace(media.ConfigValue, newMediaPath);
													json_data = json_data.Replace(urlTemp, newMediaPath);
												}
											}
										}
									}
									
									json_data = HttpUtility.UrlEncode(json_data);
									json_data = json_data.Replace("+", "%20");
									XmlCDataSection json_data_cd = xDoc.CreateCDataSection(json_data);
									xField.AppendChild(json_data_cd);
								}
								else
								{
									string value = field.value;
									if (!string.IsNullOrEmpty(field.type))
									{
										xField.SetAttribute("type", field.type);
										if (field.type.ToLower() == "media")
										{
											value = ContentUtil.ImportMediaPath(field.value);	
										}
									}
									
									XmlCDataSection xFieldValue = xDoc.CreateCDataSection(value);
									xField.AppendChild(xFieldValue);
								}
								
								xPlaylist.AppendChild(xField);
							}
						}
						
						// Only the first element with a matching id is rewritten; saving and
						// returning inside the loop ends the enumeration right after the change.
						xDoc.Save(playlist_file_path);
						Logger.info("[PlaylistUtil]Edit Content successfully.");
						
						return content_infor;
					}
				}
				
				// No element has that id: nothing is saved and null is returned.
				return null;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]Edit Content error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Same lookup and replace as EditContent, but, like AddContentNew, with no my_template
		/// attribute, no json_data processing, and media values passed through
		/// StringUtil.GetDecodeStringFromFlash.
		/// </summary>
		public static ContentInfor EditContentNew(ContentInfor content_infor)
		{
			try
			{
				Logger.info("[PlaylistUtil]Edit Content");
				if (content_infor == null || string.IsNullOrEmpty(content_infor.AppID) || string.IsNullOrEmpty(content_infor.ZoneName))
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Content Infor is null.");
					return null;
				}
				
				string playlist_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + content_infor.AppID + "\\" + PathUtil.PlaylistDirPath + "\\" + content_infor.ZoneName + ".xml";	
				
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Playlist file does not exist: " + playlist_file_path);
					return null;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				if (oRoot == null)
				{
					Logger.severe("[PlaylistUtil]Edit Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlElement xRoot = (XmlElement)oRoot;
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xPlaylist = (XmlElement)xNode;
					if (xPlaylist != null && xPlaylist.GetAttribute("id") == content_infor.ContentID)
					{	
						// As in EditContent, RemoveAll drops every existing attribute and field;
						// here that includes any my_template attribute, because it is not written
						// back.
						xPlaylist.RemoveAll();
						
						xPlaylist.SetAttribute("id", content_infor.ContentID);
						xPlaylist.SetAttribute("template", content_infor.TemplateName);
						xPlaylist.SetAttribute("template_type", content_infor.TemplateType);
						xPlaylist.SetAttribute("seqno", CheckSeqNOs(content_infor.SeqNO));
						xPlaylist.SetAttribute("desc", content_infor.Descrition);
						xPlaylist.SetAttribute("duration", content_infor.Duration);
						xPlaylist.SetAttribute("status", content_infor.Status);
						xPlaylist.SetAttribute("fullscreen", content_infor.FullScreen);
						xPlaylist.SetAttribute("start_time", content_infor.StartTime);
						xPlaylist.SetAttribute("end_time", content_infor.EndTime);
						xPlaylist.SetAttribute("rrule", content_infor.RecurrenceRule);
						xPlaylist.SetAttribute("slave_content_id", content_infor.SlaveContentID);
						
						if (content_infor.FieldList != null && content_infor.FieldList.Count > 0)
						{
							foreach (fieldStruct field in content_infor.FieldList)
							{
								XmlElement xField = xDoc.CreateElement("field");
								xField.SetAttribute("name", field.name);
								
								string value = field.value;
								if (!string.IsNullOrEmpty(field.type))
								{
									xField.SetAttribute("type", field.type);
									if (field.type.ToLower() == "media")
									{
										value = StringUtil.GetDecodeStringFromFlash(value);
									}
								}
								
								XmlCDataSection xFieldValue = xDoc.CreateCDataSection(value);
								xField.AppendChild(xFieldValue);
								
								xPlaylist.AppendChild(xField);
							}
						}
						
						xDoc.Save(playlist_file_path);
						Logger.info("[PlaylistUtil]Edit Content successfully.");
						
						return content_infor;
					}
				}
				
				return null;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]Edit Content error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Updates only seqno and duration of existing &lt;content&gt; elements, matching each
		/// element's id against ContentID in content_list; other attributes and fields stay intact.
		/// Empty arguments return silently and errors are only logged, so callers get no result.
		/// </summary>
		public static void SaveDurationAndSeq(string app_id, string zone_name, ArrayList content_list)
		{
			try
			{
				Logger.info("[PlaylistUtil]Save content Duration and Seq");
				if (string.IsNullOrEmpty(app_id) || string.IsNullOrEmpty(zone_name) || content_list == null || content_list.Count == 0)
				{
					return;
				}
				
				string playlist_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.PlaylistDirPath + "\\" + zone_name + ".xml";
				
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					Logger.severe("[PlaylistUtil]SaveDurationAndSeq error: Playlist file does not exist: " + playlist_file_path);
					return;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					Logger.severe("[PlaylistUtil]SaveDurationAndSeq error: Can not load playlist file: " + playlist_file_path);
					return;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				if (oRoot == null)
				{
					Logger.severe("[PlaylistUtil]SaveDurationAndSeq error: Can not load playlist file: " + playlist_file_path);
					return;
				}
				
				XmlElement xRoot = (XmlElement)oRoot;
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xPlaylist = (XmlElement)xNode;
					if (xPlaylist != null)
					{	
						// For each element the first list entry with the same id wins; list
						// entries with no matching element are ignored.
						foreach (ContentInfor tmp_content in content_list)
						{
							if (tmp_content != null && tmp_content.ContentID == xPlaylist.GetAttribute("id"))
							{
								xPlaylist.SetAttribute("seqno", CheckSeqNOs(tmp_content.SeqNO));
								xPlaylist.SetAttribute("duration", tmp_content.Duration);
								break;
							}
						}
					}
				}
				
				// The file is saved even when no element matched, rewriting it unchanged.
				xDoc.Save(playlist_file_path);
				Logger.info("[PlaylistUtil]SaveDurationAndSeq successfully.");
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]SaveDurationAndSeq error: " + e.Message);
			}
		}
		
		/// <summary>
		/// Removes the &lt;content&gt; element whose id equals ContentID and saves. Returns
		/// content_infor on success, or null if nothing matched or a step failed.
		/// </summary>
		public static ContentInfor DeleteContent(ContentInfor content_infor)
		{
			try
			{
				Logger.info("[PlaylistUtil]Delete Content");
				if (content_infor == null || string.IsNullOrEmpty(content_infor.AppID) || string.IsNullOrEmpty(content_infor.ZoneName))
				{
					Logger.severe("[PlaylistUtil]Delete Content error: Content Infor is null.");
					return null;
				}
				
				string playlist_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + content_infor.AppID + "\\" + PathUtil.PlaylistDirPath + "\\" + content_infor.ZoneName + ".xml";
				
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					Logger.severe("[PlaylistUtil]Delete Content error: Playlist file does not exist: " + playlist_file_path);
					return null;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					Logger.severe("[PlaylistUtil]Delete Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				if (oRoot == null)
				{
					Logger.severe("[PlaylistUtil]Delete Content error: Can not load playlist file: " + playlist_file_path);
					return null;
				}
				
				XmlElement xRoot = (XmlElement)oRoot;
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xPlaylist = (XmlElement)xNode;
					if (xPlaylist != null && xPlaylist.GetAttribute("id") == content_infor.ContentID)
					{
						// Removal inside the foreach is followed at once by the save and return,
						// so the enumeration never advances over the changed child list.
						xRoot.RemoveChild(xPlaylist);
						
						xDoc.Save(playlist_file_path);
						Logger.info("[PlaylistUtil]Delete Content successfully.");
						return content_infor;
					}
				}
				
				return null;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]Delete Content error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Reads a zone file into a PlaylistInfor created with zone_name, keeping content that is
		/// approved, not expired and has a non-empty seqno. A missing file or missing root gives an
		/// empty playlist rather than null; null only comes from an exception.
		/// </summary>
		public static PlaylistInfor GetApplicationPlaylist(string app_id, string zone_name)
		{
			try
			{
				PlaylistInfor playlist_infor = new PlaylistInfor("", zone_name, "", "");
				
				string playlist_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.PlaylistDirPath + "" + zone_name + ".xml";	
				
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					return playlist_infor;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					return playlist_infor;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				if (oRoot == null)
				{
					return playlist_infor;
				}
				
				XmlElement xRoot = (XmlElement)oRoot;
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xPlaylist = (XmlElement)xNode;
					if (xPlaylist != null)
					{	
						ContentInfor content_infor = ContentUtil.GetContentFromXMLNode(xPlaylist);
						// Status is compared case-insensitively to "approved", and expiry is
						// decided by ContentInfor.IsExpired.
						if (content_infor != null && !string.IsNullOrEmpty(content_infor.SeqNO) && content_infor.Status.ToLower().Equals("approved") && !content_infor.IsExpired())
						{
							// Each content is expanded into one copy per listed sequence number.
							// Example: seqno "1,3" adds two copies carrying "1" and "3"; a piece
							// such as "s" fails int.Parse and is skipped, a negative one is
							// skipped, and 0 is kept.
							string[] seqs = content_infor.SeqNO.Split(',');
							if (seqs != null && seqs.Length > 0)
							{
								foreach (string seq in seqs)
								{
									try
									{
										int se = int.Parse(seq);
										if (se < 0) continue;
										
										ContentInfor tempContent = new ContentInfor(content_infor.AppID, content_infor.ZoneName, content_infor.ContentID, content_infor.Descrition, content_infor.TemplateName, content_infor.TemplateType, seq, content_infor.Duration, content_infor.StartTime, content_infor.EndTime, content_infor.RecurrenceRule, content_infor.Status, content_infor.FullScreen, content_infor.SlaveContentID, content_infor.MyTemplate);
										// The constructor takes no field list, so the original's
										// FieldList is assigned to the copy afterwards.
										tempContent.FieldList = content_infor.FieldList;
										playlist_infor.AddContent(tempContent, true);
									}
									catch {}
								}								
							}
						}
					}
				}
				
				Logger.info("[PlaylistUtil]GetPlaylist successful.");
				return playlist_infor;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]GetPlaylist error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Works like GetApplicationPlaylist, but leaves out content whose id is among those
		/// LocationUtil.GetContentFromLocation returns for this location and zone. A null id list
		/// leaves every eligible content in.
		/// </summary>
		public static PlaylistInfor GetLocationPlaylist(string app_id, string location_id, string zone_name)
		{
			try
			{
				PlaylistInfor playlist_infor = new PlaylistInfor("", zone_name, "", "");
				
				ArrayList thisLocCtIDs = LocationUtil.GetContentFromLocation(app_id, location_id, zone_name);
				
				string playlist_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.PlaylistDirPath + "" + zone_name + ".xml";	
				
				playlist_file_path = PlaylistUtil.CheckMarquee(playlist_file_path);
					
				if (!File.Exists(playlist_file_path))
				{
					return playlist_infor;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(playlist_file_path);
				if (xDoc == null)
				{
					return playlist_infor;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("playlist");
				if (oRoot == null)
				{
					return playlist_infor;
				}
				
				XmlElement xRoot = (XmlElement)oRoot;
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xPlaylist = (XmlElement)xNode;
					if (xPlaylist != null)
					{	
						ContentInfor content_infor = ContentUtil.GetContentFromXMLNode(xPlaylist);
						if (content_infor != null && !string.IsNullOrEmpty(content_infor.SeqNO) && content_infor.Status.ToLower().Equals("approved") && !content_infor.IsExpired())
						{
							bool isExist = false;
							
							if (thisLocCtIDs != null) {
								foreach (string id in thisLocCtIDs) {
									if (id == content_infor.ContentID) {
										isExist = true;
										break;
									}
								}
							}
							
							if (!isExist) {
								// Unlike GetApplicationPlaylist, the seqno pieces are not parsed,
								// so "s", negative or non-numeric values are copied as they are.
								string[] seqs = content_infor.SeqNO.Split(',');
								if (seqs != null && seqs.Length > 0)
								{
									foreach (string seq in seqs)
									{
										try
										{
											ContentInfor tempContent = new ContentInfor(content_infor.AppID, content_infor.ZoneName, content_infor.ContentID, content_infor.Descrition, content_infor.TemplateName, content_infor.TemplateType, seq, content_infor.Duration, content_infor.StartTime, content_infor.EndTime, content_infor.RecurrenceRule, content_infor.Status, content_infor.FullScreen, content_infor.SlaveContentID, content_infor.MyTemplate);
											tempContent.FieldList = content_infor.FieldList;
											playlist_infor.AddContent(tempContent, true);
										}
										catch {}
									}	
								}
							}
						}
					}
				}
				
				Logger.info("[PlaylistUtil]GetPlaylist successful.");
				return playlist_infor;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]GetPlaylist error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Builds and writes a publish file for every named zone in the layout, using
		/// GetLocationPlaylist with an empty location id and the folder name "preview". Returns the
		/// written paths; zones whose file could not be written are left out, and a missing app_id
		/// or layout gives null.
		/// </summary>
		public static ArrayList GetPlaylistFiles(string app_id, LayoutInfor layout_info)
		{
			if (string.IsNullOrEmpty(app_id) || layout_info == null) return null; 
			
			ArrayList returnList = new ArrayList();
			
			foreach (LayoutZoneInfor zoneInfor in layout_info.ZoneList) {
				if (zoneInfor != null && !string.IsNullOrEmpty(zoneInfor.ZoneName)) {
					string playlist = CreatePublishPlaylistFile(PlaylistUtil.GetLocationPlaylist(app_id, "", zoneInfor.ZoneName), app_id, "preview", zoneInfor.ZoneName);
					if (!string.IsNullOrEmpty(playlist)) {
						returnList.Add(playlist);
					}
				}
			}
			return returnList;
		}
		
		/// <summary>
		/// Same as the preview overload, but filters by and writes under the given location_id,
		/// which must be non-empty.
		/// </summary>
		public static ArrayList GetPlaylistFiles(string app_id, string location_id, LayoutInfor layout_info)
		{
			if (string.IsNullOrEmpty(app_id) || string.IsNullOrEmpty(location_id) || layout_info == null) return null; 
			
			ArrayList returnList = new ArrayList();
			
			foreach (LayoutZoneInfor zoneInfor in layout_info.ZoneList) {
				if (zoneInfor != null && !string.IsNullOrEmpty(zoneInfor.ZoneName)) {
					string playlist = CreatePublishPlaylistFile(PlaylistUtil.GetLocationPlaylist(app_id, location_id, zoneInfor.ZoneName), app_id, location_id, zoneInfor.ZoneName);
					if (!string.IsNullOrEmpty(playlist)) {
						returnList.Add(playlist);
					}
				}
			}
			return returnList;
		}
		
		/// <summary>
		/// Serialises an in-memory playlist to
		/// &lt;LocationDirPath&gt;&lt;location_id&gt;\&lt;PublishDirPath&gt;&lt;zone_name&gt;.xml,
		/// replacing any existing file, and returns that path or null. A null playlist or an empty
		/// PlaylistName returns null before anything is written.
		/// </summary>
		public static string CreatePublishPlaylistFile(PlaylistInfor playlist_info, string app_id, string location_id, string zone_name)
		{
			try
			{
				if (playlist_info == null || string.IsNullOrEmpty(playlist_info.PlaylistName))
				{
					return null;
				}
				
				XmlDocument xDoc = new XmlDocument();
				XmlNode node = xDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
				xDoc.AppendChild(node);
				XmlElement xRoot = xDoc.CreateElement("playlist");
				xDoc.AppendChild(xRoot);

				if (playlist_info.ContentList != null)
				{
					foreach (ContentInfor content_infor in playlist_info.ContentList)
					{
						// Content whose template name contains "weather" is left out of the
						// published file.
						if (content_infor != null && !content_infor.TemplateName.Contains("weather"))
						{
							XmlElement xContent = xDoc.CreateElement("content");
							xContent.SetAttribute("id", content_infor.ContentID);
							xContent.SetAttribute("template", content_infor.TemplateName);
							xContent.SetAttribute("template_type", content_infor.TemplateType);
							xContent.SetAttribute("duration", content_infor.Duration);
							// seqno is written without CheckSeqNOs; the Get*Playlist methods
							// already give each entry a single value.
							xContent.SetAttribute("seqno", content_infor.SeqNO);
							xContent.SetAttribute("status", content_infor.Status);
							xContent.SetAttribute("desc", content_infor.Descrition);
							xContent.SetAttribute("fullscreen", content_infor.FullScreen);
							xContent.SetAttribute("start_time", content_infor.StartTime);
							xContent.SetAttribute("end_time", content_infor.EndTime);
							xContent.SetAttribute("rrule", content_infor.RecurrenceRule);
							xContent.SetAttribute("slave_content_id", content_infor.SlaveContentID);
							xContent.SetAttribute("my_template", content_infor.MyTemplate);

						
							if (content_infor.FieldList != null && content_infor.FieldList.Count > 0)
							{
								foreach (fieldStruct field in content_infor.FieldList)
								{
									XmlElement xField = xDoc.CreateElement("field");
									xField.SetAttribute("name", field.name);
									if (!string.IsNullOrEmpty(field.type))
									{xField.SetAttribute("type", field.type);}
									// Null values become "" before being wrapped in CDATA.
									if (string.IsNullOrEmpty(field.value)) {
										field.value = "";
									}
									if (field.type.ToLower() == "media")
									{
								
										XmlCDataSection xFieldValue1 = xDoc.CreateCDataSection(field.value);
										xField.AppendChild(xFieldValue1);
										
									}else{
										
										XmlCDataSection xFieldValue = xDoc.CreateCDataSection(field.value);
										xField.AppendChild(xFieldValue);
									}


									
									xContent.AppendChild(xField);
								}
							}
							
							xRoot.AppendChild(xContent);
						}
					}
				}
				
				string app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.LocationDirPath + location_id + "\\" + PathUtil.PublishDirPath;
				if (!Directory.Exists(app_path)) Directory.CreateDirectory(app_path);
				
				string playlist_file_path = app_path + zone_name + ".xml";
				
				// The publish name also goes through CheckMarquee, so an old-spelled publish file
				// is moved before being deleted and replaced.
				playlist_file_path = CheckMarquee(playlist_file_path);
					
				FileUtil.DeleteFile(playlist_file_path);
				
				xDoc.Save(playlist_file_path);
				Logger.info("[PlaylistUtil]CreatePublishPlaylistFile successfully: " + playlist_file_path);
				return playlist_file_path;
			}
			catch (Exception e)
			{
				Logger.severe("[PlaylistUtil]CreatePublishPlaylistFile error: " + e.Message);
				return null;
			}
		}
		
		/// <summary>
		/// Dispatches on control_type: "select_content" removes location_id from the content's
		/// location file and "disselect_content" adds it; any other value returns false.
		/// </summary>
		public static bool ControlLocationInContent(string control_type, string app_id, string location_id, string zone_name, string content_id)
		{
			switch (control_type)
			{
				case "select_content":
					return RemoveLocationOutofContent(app_id, location_id, zone_name, content_id);
				case "disselect_content":
					return AddLocationIntoContent(app_id, location_id, zone_name, content_id);
				default:
					return false;
			}
		}
		
		/// <summary>
		/// Reads the per-content file
		/// &lt;PlaylistDirPath&gt;&lt;zone_name&gt;\&lt;content_id&gt;.xml and returns the id of
		/// each child of its &lt;locations&gt; root, in document order. A missing file is first
		/// created empty through CreateContentFile, so a new content yields an empty list; null
		/// means creating or loading failed.
		/// </summary>
		public static ArrayList GetLocationsFromContent(string app_id, string zone_name, string content_id)
		{
			try
			{
				string content_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.PlaylistDirPath + zone_name + "\\" + content_id + ".xml";
				if (!File.Exists(content_file_path))
				{
					if (!CreateContentFile(app_id, content_id, zone_name)) return null;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(content_file_path);
				if (xDoc == null)
				{
					return null;
				}
				
				XmlNode root = xDoc.SelectSingleNode("locations");
				XmlElement xRoot1;
				if (root == null)
				{
					// A missing root is added only in memory and never saved, because this method
					// does not write the file.
					xRoot1 = xDoc.CreateElement("locations");
					xDoc.AppendChild(xRoot1);
				}
				else
				{
					xRoot1 = (XmlElement)root;
				}
				
				ArrayList returnList = new ArrayList();
				
				foreach (XmlNode xNode in xRoot1.ChildNodes)
				{
					XmlElement xLocation = (XmlElement)xNode;
					// GetAttribute returns an empty string, not null, for a missing attribute, so
					// an element without an id adds "" to the list.
					if (xLocation != null && xLocation.GetAttribute("id") != null)
					{
						returnList.Add(xLocation.GetAttribute("id"));
					}
				}
				
				return returnList;
			}
			catch (Exception e)
			{
				Logger.severe("[LocationUtil]GetLocationsFromContent error: " + e.Message);
				return null;
			}
		}
		/// <summary>
		/// Adds a &lt;location id="..."/&gt; entry to the content's location file unless one with
		/// that id already exists. Returns true in both cases; false means the file could not be
		/// created, loaded or saved.
		/// </summary>
		public static bool AddLocationIntoContent(string app_id, string location_id, string zone_name, string content_id)
		{
			try
			{
				string content_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.PlaylistDirPath + zone_name + "\\" + content_id + ".xml";
				if (!File.Exists(content_file_path))
				{
					if (!CreateContentFile(app_id, content_id, zone_name)) return false;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(content_file_path);
				if (xDoc == null)
				{
					Logger.severe("[LocationUtil]AddLocationIntoContent error: Can not load content file: " + content_file_path);
					return false;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("locations");
				XmlElement xRoot;
				if (oRoot == null)
				{
					xRoot = xDoc.CreateElement("locations");
					xDoc.AppendChild(xRoot);
				}
				else
				{
					xRoot = (XmlElement)oRoot;
				}
				
				bool greenLight = true;
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xLocation = (XmlElement)xNode;
					if (xLocation != null && xLocation.GetAttribute("id") == location_id)
					{
						greenLight = false;
						break;
					}
				}
				// The file is written only when an entry was added, so repeating the call leaves
				// the file untouched.
				if (greenLight)
				{
					XmlElement xLocation = xDoc.CreateElement("location");
					xLocation.SetAttribute("id", location_id);
					xRoot.AppendChild(xLocation);
					
					xDoc.Save(content_file_path);
				}
				
				return true;
			}
			catch (Exception e)
			{
				Logger.severe("[LocationUtil]AddContentIntoLocation error: " + e.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Writes an empty &lt;locations&gt; document for one content, creating the zone subfolder
		/// under the playlist directory if needed. Any existing file is deleted first and its
		/// location list is lost; the callers here call it only when the file is missing.
		/// </summary>
		public static bool CreateContentFile(string app_id, string content_id, string zone_name)
		{
			try
			{
				string playlist_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.PlaylistDirPath + "" + zone_name + "\\";
				if (!Directory.Exists(playlist_file_path))
				{
					Directory.CreateDirectory(playlist_file_path);
				}
				
				string file_path = playlist_file_path + content_id + ".xml";
				
				FileUtil.DeleteFile(file_path);
				
				XmlDocument xDoc = new XmlDocument();
				XmlNode node = xDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
				xDoc.AppendChild(node);
				XmlElement xRoot = xDoc.CreateElement("locations");
				xDoc.AppendChild(xRoot);
				xDoc.Save(file_path);
				Logger.info("[LocationUtil]Create Content file successfully: " + file_path);
				return true;
			}
			catch (Exception e)
			{
				Logger.severe("[LocationUtil]]Create Content zone file error: " + app_id + " " + content_id + " " + zone_name + ". " + e.Message);
				return false;
			}
		}
		
		/// <summary>
		/// Removes the first &lt;location&gt; whose id equals location_id and saves. Returns true
		/// even when no entry matched; false means the file could not be created, loaded or saved.
		/// </summary>
		public static bool RemoveLocationOutofContent(string app_id, string location_id, string zone_name, string content_id)
		{
			try
			{
				string content_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + "\\" + PathUtil.PlaylistDirPath + zone_name + "\\" + content_id + ".xml";
				if (!File.Exists(content_file_path))
				{
					if (!CreateContentFile(app_id, content_id, zone_name)) return false;
				}
				
				XmlDocument xDoc = new XmlDocument();
				xDoc.XmlResolver = null;
				xDoc.Load(content_file_path);
				if (xDoc == null)
				{
					Logger.severe("[LocationUtil]RemoveLocationOutofContent error: Can not load content file: " + content_file_path);
					return false;
				}
				
				XmlNode oRoot = xDoc.SelectSingleNode("locations");
				XmlElement xRoot;
				if (oRoot == null)
				{
					xRoot = xDoc.CreateElement("locations");
					xDoc.AppendChild(xRoot);
				}
				else
				{
					xRoot = (XmlElement)oRoot;
				}
				
				foreach (XmlNode xNode in xRoot.ChildNodes)
				{
					XmlElement xLocation = (XmlElement)xNode;
					if (xLocation != null && xLocation.GetAttribute("id") == location_id)
					{
						xRoot.RemoveChild(xLocation);
						// Breaking right after RemoveChild stops the foreach before it advances
						// over the changed child list; matching entries after the first stay.
						break;
					}
				}

				// Saved in every case, so a root added in memory above is written out even when
				// nothing was removed.
				xDoc.Save(content_file_path);
				
				return true;
			}
			catch (Exception e)
			{
				Logger.severe("[LocationUtil]RemoveLocationOutofContent error: " + e.Message);
				return false;
			}
		}
	}
}
