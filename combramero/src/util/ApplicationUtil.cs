/*
 * Keeps a catalogue of application packages in XML files on disk and creates, edits, copies,
 * deletes, imports and exports those packages. Ids starting with "system" are looked up in an
 * example catalogue, and all other ids in a custom catalogue. Most operations follow the same
 * pattern: load the whole catalogue, find or create the "applications" root, walk its child
 * elements, change them in memory, then save the file. Create, copy and import get a free id from
 * CreateApplicationID, put files under an "app_<id>" folder and add a catalogue entry. Export
 * collects app.xml, the layout, the package folder and its media into a temporary folder and zips
 * it into an ".azip" archive, which import unzips and reads back in the reverse order. No state is
 * held in memory between calls, so the files on disk are the only shared state and overlapping
 * writes can overwrite each other.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Drawing.Imaging;
using System.Web;
using com.bramero.objects;
using com.bramero.logging;
using System.Net.NetworkInformation;

using ICSharpCode.SharpZipLib.Core; 
using ICSharpCode.SharpZipLib.Zip;

namespace com.bramero.util
{
	/// <summary>
	/// Every member is static and there are no fields. Each call reloads the catalogue from disk
	/// and caches nothing, so a change saved by one method is seen by the next call.
	/// </summary>
	public class ApplicationUtil
	{

        #region -----Read Application-----

        /// <summary>
        /// Reads only the custom catalogue, so packages held in the example catalogue never appear
        /// in this list. A missing file or any exception gives null, while a root with no entries
        /// gives an empty list. Entries for which GetApplicationFromXMLNode returns null are left
        /// out, and the rest keep their document order.
        /// </summary>
        public static ArrayList GetApplicationList()
        {
            try
            {
                // The path is built by plain string concatenation, so the separators must already
                // be part of the AppUtil and PathUtil values. The same expression is repeated
                // throughout the class, so moving the catalogue means changing every copy of it.
                String app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;
                if (!File.Exists(app_path))
                {
                    Logger.severe("[ApplicationUtil]GetApplicationList - error: Application config file does not exist.");
                    return null;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                // XmlDocument.Load throws on failure rather than leaving the document null, so
                // this branch is not reached; load errors end in the catch.
                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]GetApplicationList - error: Can not load application config file.");
                    return null;
                }

                // SelectSingleNode on the document with a bare name only matches a document
                // element of that name, so a file whose root element has another name is treated
                // as having no list.
                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    // A catalogue with no "applications" root gets one in memory so the loop below
                    // runs over an empty list; it is not saved here.
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                // An untyped ArrayList of ApplicationInfor objects, so callers cast each item when
                // they read it.
                ArrayList list = new ArrayList();
                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    // A non-element child such as a comment makes this cast throw, which drops the
                    // whole list into the catch and returns null.
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        ApplicationInfor infor = GetApplicationFromXMLNode(applicationElement);
                        if (infor != null)
                        {
                            list.Add(infor);
                        }
                    }
                }
                return list;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]GetApplicationList - error: "+e.Message);
                return null;
            }
        }

        /// <summary>
        /// The ids are checked only against the custom catalogue. Gaps left by deleted packages are
        /// reused: with "00000001", "00000002" and "00000004" present, i=1 and i=2 are taken, i=3
        /// is free, and "00000003" is returned.
        /// </summary>
        public static String CreateApplicationID()
        {
            try
            {
                ArrayList appList = GetApplicationList();
                bool check = true;

                // Scans ids from 1 upwards and returns the first unused one, formatted to eight
                // digits (7 becomes "00000007"). Cost grows with the number of packages because
                // every candidate walks the whole list.
                for (int i = 1; i < 1000000; i++)
                {
                    check = true;

                    // The ids are compared as strings. An entry stored as "3" without padding
                    // therefore does not block "00000003".
                    String id = i.ToString("D8");

                    // A null list (missing or unreadable catalogue) makes every id free, so
                    // "00000001" is returned.
                    if (appList != null)
                    {
                        foreach (ApplicationInfor app in appList)
                        {
                            // The inner loop keeps going after a match. The result is the same and
                            // only the scan takes longer.
                            if (app != null && app.AppID == id)
                            {
                                check = false;
                            }
                        }
                    }

                    if (check)
                    {
                        return id;
                    }
                }

                // Reached only when 999999 ids are all taken.
                return null;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CreateApplicationID - error: "+e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the first entry whose id attribute equals app_id, in the catalogue chosen by the
        /// "system" prefix. It gives null for a null id, a missing file, no match or any error, and
        /// the error case is logged.
        /// </summary>
        public static ApplicationInfor GetApplication(String app_id)
        {
            try
            {
                if (app_id == null)
                {
                    return null;
                }

                String app_path = "";
                // Ids starting with "system" live in the example catalogue; every other id is
                // looked up in the custom catalogue.
                if (app_id.StartsWith("system"))
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationExampleConfigFile;
                }
                else
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;
                }

                if (!File.Exists(app_path))
                {
                    Logger.severe("[ApplicationUtil]GetApplication - error: Application config file does not exist.");
                    return null;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]GetApplication - error: Can not load application config file.");
                    return null;
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        // The comparison is exact and case-sensitive, and the first matching
                        // element wins. Later duplicates of the same id are never read.
                        if (applicationElement.GetAttribute("id") == app_id)
                        {
                            return GetApplicationFromXMLNode(applicationElement);
                        }
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]GetApplication - error: "+e.Message);
                return null;
            }
        }

        /// <summary>
        /// Parses a package from an XML string through the root node returned by
        /// XMLUtil.readRootNodeCommand. Every failure, including an exception, returns null without
        /// logging.
        /// </summary>
        public static ApplicationInfor GetApplicationFromXMLString(String xml_string)
        {
            try
            {
                if (xml_string == null)
                {
                    return null;
                }

                XmlNode applicationRootNode = XMLUtil.readRootNodeCommand(xml_string);
                if (applicationRootNode == null)
                {
                    return null;
                }

                XmlElement applicationRootElement = (XmlElement)applicationRootNode;
                XmlNodeList applicationNodeList = applicationRootNode.ChildNodes;

                // Only the first child of the root is read; any further applications in the string
                // are ignored.
                if (applicationNodeList.Count > 0)
                {
                    XmlNode applicationNode = applicationNodeList[0];
                    // If the first child of the root is not an element, for example text or a
                    // comment, this cast throws and the catch returns null.
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    return GetApplicationFromXMLNode(applicationElement);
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
        /// Copies the attributes of one application element into a new ApplicationInfor. A null
        /// element gives null.
        /// </summary>
        public static ApplicationInfor GetApplicationFromXMLNode(XmlElement app_element)
        {
            try
            {
                if (app_element == null)
                {
                    return null;
                }

                // GetAttribute returns an empty string for a missing attribute, so every field is
                // non-null even for sparse elements.
                String type = app_element.GetAttribute("type");
                String app_id = app_element.GetAttribute("id");
                String name = app_element.GetAttribute("name");
                String desc = app_element.GetAttribute("desc");
                String template_type = app_element.GetAttribute("template_type");
                String template = app_element.GetAttribute("template");
                String last_modify_time = app_element.GetAttribute("last_modify_time");

                String layout_type = app_element.GetAttribute("layout_type");
                String layout_id = app_element.GetAttribute("layout_id");
                String width = app_element.GetAttribute("width");
                String height = app_element.GetAttribute("height");
                String multipleSign = app_element.GetAttribute("multiple_sign");

                // The constructor takes template before template_type and layout_id before
                // layout_type, which is the reverse of the reads above. Keep this argument order
                // in step with the ApplicationInfor constructor when adding a field.
                return new ApplicationInfor(type, app_id, name, desc, template, template_type, last_modify_time, layout_id, layout_type, width, height, multipleSign);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region -----Check-----

        /// <summary>
        /// Null or empty ids return false before any file is read.
        /// </summary>
        public static bool CheckApplicationAndSign(String app_id, String sign_id)
        {
            // A package and sign match only when the package exists in its catalogue and the sign
            // is found for that package.
            if (String.IsNullOrEmpty(app_id) || String.IsNullOrEmpty(sign_id))
            {
                return false;
            }

            // check application exist
            ApplicationInfor app_infor = GetApplication(app_id);
            if (app_infor == null)
            {
                return false;
            }

            // check location
            LocationInfor location_infor = LocationUtil.GetLocation(app_id, sign_id);
            if (location_infor == null)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region -----Control Application-----

        /// <summary>
        /// Dispatches on an exact, case-sensitive control string. A null control_type matches no
        /// case and falls through to null without throwing. licenseInfo is passed on only to edit
        /// and delete, because only those two update players.
        /// </summary>
        public static ApplicationInfor ControlApplication(string control_type, ApplicationInfor app_infor, LicenseInfo licenseInfo)
        {
            try
            {
                // Unknown control types return null, the same value callers get on failure.
                switch (control_type)
                {
                    case "new_application":
                        return CreateApplication(app_infor);

                    case "edit_application":
                        return EditApplication(app_infor, licenseInfo);

                    case "delete_application":
                        return DeleteApplication(app_infor, licenseInfo);

                    case "copy_application":
                        return CopyApplication(app_infor);
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Steps: check that a name is present, get a free id, stamp the object, create the package
        /// folder, then add the catalogue entry. CreateApplicationID and the later save load the
        /// catalogue separately, so creations must not overlap, or both may be given the same id.
        /// </summary>
        public static ApplicationInfor CreateApplication(ApplicationInfor app_infor)
        {
            try
            {
                Logger.info("[ApplicationUtil]Create Application");

                if (app_infor == null || String.IsNullOrEmpty(app_infor.AppName))
                {
                    Logger.severe("[ApplicationUtil]CreateApplication - Create Application error: Application Infor is null.");
                    return null;
                }

                String app_id = CreateApplicationID();
                if (String.IsNullOrEmpty(app_id))
                {
                    Logger.severe("[ApplicationUtil]CreateApplication - Create Application error: Cannot get Application ID.");
                    return null;
                }

                // Not a copy: the caller's object is given the type and new id, so it is changed
                // even if creation then fails.
                ApplicationInfor new_app = app_infor;
                new_app.AppType = "custom";
                new_app.AppID = app_id;

                // Files are created before the catalogue entry; if the name is a duplicate the
                // folder for the new id is left in place and null is returned.
                if (CreateApplicationFiles(new_app))
                {
                    // AddApplicationIntoConfigFile returns "ok|", "e1|" or "e0". The StartsWith
                    // check treats anything but "ok" as failure.
                    if (AddApplicationIntoConfigFile(new_app).StartsWith("ok"))
                    {
                        Logger.info("[ApplicationUtil]Create Application successfully: " + new_app.AppName);
                        return new_app;
                    }
                }

                return null;
            }
            catch(Exception e)
            {
                Logger.severe("[ApplicationUtil]CreateApplication - Create Application error:" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Appends one entry to the custom catalogue whatever the id prefix is, and creates the
        /// folder and the file when they are missing. It returns "ok|" after saving, "e1|" for a
        /// name that is already used, and "e0" for null input or any load, parse or save error.
        /// "e0" has no trailing bar, unlike the other two codes.
        /// </summary>
        public static String AddApplicationIntoConfigFile(ApplicationInfor app_infor)
        {
            try
            {
                if (app_infor == null)
                {
                    Logger.severe("[ApplicationUtil]AddApplicationIntoConfigFile - Create Application error: Application Infor is null.");
                    return "e0";
                }

                String configDirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath;

                // The folder must exist before CreateApplicationConfigFile runs, because that
                // method saves into it without creating it.
                if (!Directory.Exists(configDirPath))
                {
                    Directory.CreateDirectory(configDirPath);
                }

                String app_path = configDirPath + PathUtil.ApplicationConfigFile;

                if (!File.Exists(app_path))
                {
                    // Writes a catalogue holding only an empty "applications" root before the
                    // entry is added.
                    if (!CreateApplicationConfigFile())
                    {
                        Logger.severe("[ApplicationUtil]AddApplicationIntoConfigFile - Create Application error: Application config file does not exist.");
                        return "e0";
                    }
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]AddApplicationIntoConfigFile - Create Application error: Can not load application config file.");
                    return "e0";
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                // Names must be unique within the catalogue; the comparison is exact and
                // case-sensitive.
                bool check = true;

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        if (applicationElement.GetAttribute("name") == app_infor.AppName)
                        {
                            check = false;
                            break;
                        }
                    }
                }

                {
                    if (check)
                    {
                        XmlElement applicationElement = doc.CreateElement("application");
                        // New entries are always stored as custom with a custom template and "no"
                        // for multiple_sign, whatever the passed object holds.
                        applicationElement.SetAttribute("type", "custom");
                        applicationElement.SetAttribute("id", app_infor.AppID);
                        applicationElement.SetAttribute("name", app_infor.AppName);
                        applicationElement.SetAttribute("desc", app_infor.AppDescription);
                        applicationElement.SetAttribute("template_type", "custom");
                        applicationElement.SetAttribute("template", "custom");
                        DateTime d = DateTime.Now;
                        // The time is local and formatted with AppUtil.DateTimeFormat1, the same
                        // format used by every other write of last_modify_time in this class.
                        string str_date = d.ToString(AppUtil.DateTimeFormat1);
                        applicationElement.SetAttribute("last_modify_time", str_date);
                        applicationElement.SetAttribute("layout_id", app_infor.AppLayoutID);
                        applicationElement.SetAttribute("layout_type", app_infor.AppLayoutType);
                        applicationElement.SetAttribute("width", app_infor.AppWidth);
                        applicationElement.SetAttribute("height", app_infor.AppHeight);
                        applicationElement.SetAttribute("multiple_sign", "no");
                        applicationListElement.AppendChild(applicationElement);

                        // The file is rewritten only when an entry was added. On "e1|" the
                        // catalogue on disk is left as it was.
                        doc.Save(app_path);

                        return "ok|";
                    }
                    else
                    {
                        return "e1|";
                    }
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]AddApplicationIntoConfigFile - Create Application error: " + e.Message);
                return "e0";
            }
        }

        /// <summary>
        /// Writes an XML declaration and an empty "applications" root to the custom catalogue path.
        /// Any existing file there is replaced, so callers check File.Exists first. The folder is
        /// not created here, and a missing folder makes Save throw, which returns false.
        /// </summary>
        public static bool CreateApplicationConfigFile()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // An empty version string lets XmlDocument write its default declaration.
                doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

                XmlElement applicationListElement = doc.CreateElement("applications");
                doc.AppendChild(applicationListElement);

                String configDirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath;
                String configfilepath = configDirPath + PathUtil.ApplicationConfigFile;
                doc.Save(configfilepath);

                Logger.info("[ApplicationUtil]Create Application Config File successfully.");

                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]Create Application Config File error: "+e.Message);
                return false;
            }
        }

        /// <summary>
        /// Prepares the folder "app_&lt;id&gt;" for a new package, for example ".../app_00000003"
        /// with its playlist subfolder inside. It returns true even when no template is copied, and
        /// false for a missing id or name or for any I/O error.
        /// </summary>
        public static bool CreateApplicationFiles(ApplicationInfor app_infor)
        {
            try
            {
                if (app_infor == null || String.IsNullOrEmpty(app_infor.AppID) || String.IsNullOrEmpty(app_infor.AppName))
                {
                    Logger.severe("[ApplicationUtil]CreateApplicationFiles - Create Application error: Application Infor is null.");
                    return false;
                }

                String dirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_infor.AppID;
                // Any leftover folder for this id is cleared so the new package starts empty.
                FileUtil.DeleteFileByDirectory(dirPath);

                // The backslash separator is hard-coded, so these paths assume Windows-style
                // separators.
                String playlistDirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_infor.AppID + "\\" + PathUtil.PlaylistDirPath;
                FileUtil.DeleteFileByDirectory(playlistDirPath);
                // The playlist folder is always created, so every custom package has one even
                // without a template.
                Directory.CreateDirectory(playlistDirPath);

                // copy location and playlist template
                if (!String.IsNullOrEmpty(app_infor.AppTemplateType) && app_infor.AppTemplateType.ToLower()!="custom")
                {
                    // This base path is not prefixed with AppUtil.GetAppPath. A relative value is
                    // therefore resolved against the process's current directory, both by
                    // Directory.Exists and by Path.GetFullPath inside IsInsideDirectory.
                    String templateBasePath = PathUtil.SystemApplicationDirPath + PathUtil.ApplicationTemplateDirPath;
                    // For example, template type "retail" and template "t1" give base +
                    // "retail\t1\" + BasicPlaylistDirPath.
                    String templateDirPath = templateBasePath + app_infor.AppTemplateType + "\\" + app_infor.AppTemplate + "\\" + PathUtil.BasicPlaylistDirPath;
                    // AppTemplateType and AppTemplate come from the caller and are joined straight
                    // into a path, so the copy only runs when the result stays under the template
                    // base folder.
                    if (IsInsideDirectory(templateDirPath, templateBasePath) && Directory.Exists(templateDirPath))
                    {
                        // Copies the template's basic playlist folder into the new package's
                        // playlist folder.
                        FileUtil.DirectoryCopy(templateDirPath, playlistDirPath, true);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CreateApplicationFiles - Create Application error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the same object it was given when the catalogue update reports success. Because
        /// that update also reports success when the id is missing, a non-null result does not
        /// prove that an entry changed.
        /// </summary>
        public static ApplicationInfor EditApplication(ApplicationInfor app_infor, LicenseInfo licenseInfo)
        {
            Logger.info("[ApplicationUtil]Edit Application");

            if (EditApplicationInConfigFile(app_infor, licenseInfo))
            {
                Logger.info("[ApplicationUtil]Edit Application successfully: " + app_infor.AppName);
                return app_infor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rewrites every stored attribute of the entry with the matching id, in the catalogue
        /// chosen by the id prefix. Unlike AddApplicationIntoConfigFile, the template and
        /// multiple_sign values are taken from the caller, and a new name is not checked against
        /// the names of other entries.
        /// </summary>
        public static bool EditApplicationInConfigFile(ApplicationInfor app_infor, LicenseInfo licenseInfo)
        {
            try
            {
                if (app_infor == null)
                {
                    Logger.severe("[ApplicationUtil]EditApplicationInConfigFile - Edit Application error: Application Infor is null.");
                    return false;
                }

                String app_path = "";
                // AppID must be non-null here; a null id throws and is logged by the catch.
                if (app_infor.AppID.StartsWith("system"))
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationExampleConfigFile;
                }
                else
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;
                }

                if (!File.Exists(app_path))
                {
                    Logger.severe("[ApplicationUtil]EditApplicationInConfigFile - Edit Application error: Application config file does not exist.");
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]EditApplicationInConfigFile - Edit Application error: Can not load application config file.");
                    return false;
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        if (applicationElement.GetAttribute("id") == app_infor.AppID)
                        {
                            // Players are only updated when the name actually changes, since
                            // EditPlayersApplication touches other data.
                            if (applicationElement.GetAttribute("name") != app_infor.AppName)
                            {
                                // The rename is made only in memory at first. If the player update
                                // below throws, the catch returns false before Save, so the file
                                // keeps the old name.
                                applicationElement.SetAttribute("name", app_infor.AppName);

                                PlayerUtil.EditPlayersApplication(app_infor.AppID, app_infor.AppName, licenseInfo);
                            }

                            // The type is set to "custom" on every edit, including entries in the
                            // example catalogue.
                            applicationElement.SetAttribute("type", "custom");
                            applicationElement.SetAttribute("desc", app_infor.AppDescription);
                            applicationElement.SetAttribute("template_type", app_infor.AppTemplateType);
                            applicationElement.SetAttribute("template", app_infor.AppTemplate); 
                            
                            DateTime d = DateTime.Now;
                            string str_date = d.ToString(AppUtil.DateTimeFormat1);
                            applicationElement.SetAttribute("last_modify_time", str_date);
                            
                            applicationElement.SetAttribute("layout_id", app_infor.AppLayoutID);
                            applicationElement.SetAttribute("layout_type", app_infor.AppLayoutType);
                            applicationElement.SetAttribute("width", app_infor.AppWidth);
                            applicationElement.SetAttribute("height", app_infor.AppHeight);
                            applicationElement.SetAttribute("multiple_sign", app_infor.MultipleSign);
                            
                            // One save covers all attribute changes, and the break stops at the
                            // first entry with the id.
                            doc.Save(app_path);
                            break;
                        }                        
                    }
                }

                // Also returns true when no entry has the id; the file is then left unsaved.
                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]EditApplicationInConfigFile - Edit Application error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Updates only last_modify_time, in the catalogue chosen by the id prefix. Other
        /// attributes are not touched.
        /// </summary>
        public static bool EditApplicationLastModifyTime(String app_id)
        {
            try
            {
                if (app_id == null)
                {
                    Logger.severe("[ApplicationUtil]EditApplicationLastModifyTime - Edit Application error: Application Infor is null.");
                    return false;
                }

                String app_path = "";
                if (app_id.StartsWith("system"))
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationExampleConfigFile;
                }
                else
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;
                }

                if (!File.Exists(app_path))
                {
                    Logger.severe("[ApplicationUtil]EditApplicationLastModifyTime - Edit Application error: Application config file does not exist.");
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]EditApplicationLastModifyTime - Edit Application error: Can not load application config file.");
                    return false;
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        if (applicationElement.GetAttribute("id") == app_id)
                        {                            
                            DateTime d = DateTime.Now;
                            string str_date = d.ToString(AppUtil.DateTimeFormat1);
                            applicationElement.SetAttribute("last_modify_time", str_date);
                            
                            doc.Save(app_path);
                            break;
                        }
                    }
                }

                // True even when the id was not found.
                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]EditApplicationLastModifyTime - Edit Application error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Clears the layout from packages in both catalogues that use the custom layout with the
        /// given id. Packages whose layout_type is not "custom" keep their layout even when the id
        /// matches. All errors are logged and swallowed.
        /// </summary>
        public static void EditApplicationLayout(LayoutInfor layout_infor)
        {
            try
            {
                if (layout_infor == null)
                {
                    return;
                }

                String app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;
                if (!File.Exists(app_path))
                {
                    // If the custom catalogue is missing, the method returns at once without a log
                    // entry, and the example catalogue is not updated either.
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]EditApplicationLayout error: Can not load application config file.");
                    return;
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    // Runs without a null check, so a non-element child of the list throws and
                    // stops the update.
                    if (applicationElement.GetAttribute("layout_type") == "custom" && applicationElement.GetAttribute("layout_id") == layout_infor.LayoutID)
                    {                        
                        DateTime d = DateTime.Now;
                        string str_date = d.ToString(AppUtil.DateTimeFormat1);
                        applicationElement.SetAttribute("last_modify_time", str_date);
                        
                        // Packages that used the given custom layout have their layout cleared
                        // rather than removed, and are marked as changed.
                        applicationElement.SetAttribute("layout_type", "");
                        applicationElement.SetAttribute("layout_id", "");
                        applicationElement.SetAttribute("width", "");
                        applicationElement.SetAttribute("height", "");
                    }
                }

                // The custom catalogue is saved before the example catalogue is read, so a failure
                // below leaves the first change in place.
                doc.Save(app_path);

                // example application
                app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationExampleConfigFile;
                if (!File.Exists(app_path))
                {
                    return;
                }

                // A new document is loaded for the example catalogue. The root variables are then
                // reassigned from it, so nothing from the custom file is carried over.
                doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]EditApplicationLayout error: Can not load application config file.");
                    return;
                }

                applicationListNode = doc.SelectSingleNode("applications");                
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    // The same match as the custom loop above, including the missing null check,
                    // so the same rule about non-element children applies.
                    if (applicationElement.GetAttribute("layout_type") == "custom" && applicationElement.GetAttribute("layout_id") == layout_infor.LayoutID)
                    {
                        DateTime d = DateTime.Now;
                        string str_date = d.ToString(AppUtil.DateTimeFormat1);
                        applicationElement.SetAttribute("last_modify_time", str_date);
                        
                        applicationElement.SetAttribute("layout_type", "");
                        applicationElement.SetAttribute("layout_id", "");
                        applicationElement.SetAttribute("width", "");
                        applicationElement.SetAttribute("height", "");
                    }
                }

                // The file is saved even when no entry matched, so it is rewritten with unchanged
                // content.
                doc.Save(app_path);
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]EditApplicationLayout error: " + e.Message);
            }
        }

        /// <summary>
        /// Sets the layout, width and height of each package whose id is listed in app_ids, looking
        /// in both catalogues because an id may belong to either one. For example,
        /// "00000002|system01" updates "00000002" in the custom file and "system01" in the example
        /// file. All four layout values are required, while an empty id list is a successful no-op.
        /// </summary>
        public static bool AssignLayoutToApplications(string layout_id, string layout_type, string width, string height, string app_ids)
        {
            try
            {
                if (String.IsNullOrEmpty(layout_id) || String.IsNullOrEmpty(layout_type) || String.IsNullOrEmpty(width) || String.IsNullOrEmpty(height))
                {
                    Logger.severe("[ApplicationUtil]AssignLayoutToApplications error: Infor is null.");
                    return false;
                }

                if (String.IsNullOrEmpty(app_ids))
                {
                    return true;
                }

                // Ids are separated by "|"; an empty segment such as in "a||b" matches no package
                // since every id attribute is compared exactly.
                String[] apps = app_ids.Split('|');
                if (apps == null || apps.Length==0)
                {
                    return true;
                }

                String app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;
                // A missing custom catalogue returns false before the example catalogue is looked
                // at.
                if (!File.Exists(app_path))
                {
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]AssignLayoutToApplications error: Can not load application config file.");
                    return false;
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        bool check = false;
                        // Each entry's id is compared with each listed id, so the cost grows with
                        // entries times ids. Duplicate ids in the list have no extra effect.
                        String app_id = applicationElement.GetAttribute("id");
                        foreach (String s in apps)
                        {
                            if (s == app_id)
                            {
                                check = true;
                                break;
                            }
                        }

                        if (check)
                        {
                            DateTime d = DateTime.Now;
                            string str_date = d.ToString(AppUtil.DateTimeFormat1);
                            applicationElement.SetAttribute("last_modify_time", str_date);

                            applicationElement.SetAttribute("layout_id", layout_id);
                            applicationElement.SetAttribute("layout_type", layout_type);
                            applicationElement.SetAttribute("width", width);
                            applicationElement.SetAttribute("height", height);
                        }
                    }
                }

                // The custom catalogue is saved before the example one is loaded, so a later
                // failure still leaves the custom changes on disk.
                doc.Save(app_path);

                // example layout
                app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationExampleConfigFile;
                // A missing example catalogue returns false even though the custom catalogue was
                // already updated and saved.
                if (!File.Exists(app_path))
                {
                    return false;
                }

                doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]AssignLayoutToApplications error: Can not load application config file.");
                    return false;
                }

                applicationListNode = doc.SelectSingleNode("applications");
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        bool check = false;
                        String app_id = applicationElement.GetAttribute("id");
                        foreach (String s in apps)
                        {
                            if (s == app_id)
                            {
                                check = true;
                                break;
                            }
                        }

                        if (check)
                        {
                            DateTime d = DateTime.Now;
                            string str_date = d.ToString(AppUtil.DateTimeFormat1);
                            applicationElement.SetAttribute("last_modify_time", str_date);

                            applicationElement.SetAttribute("layout_id", layout_id);
                            applicationElement.SetAttribute("layout_type", layout_type);
                            applicationElement.SetAttribute("width", width);
                            applicationElement.SetAttribute("height", height);
                        }
                    }
                }

                doc.Save(app_path);

                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]EditApplicationInConfigFile - Edit Application error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The result is the same object on success or null. A null argument makes the first call
        /// return false, so the log line that reads AppName is never reached with null.
        /// </summary>
        public static ApplicationInfor DeleteApplication(ApplicationInfor app_infor, LicenseInfo licenseInfo)
        {
            Logger.info("[ApplicationUtil]Delete Application");
                                    
            // Files are only deleted after the catalogue entry removal succeeds, because of
            // short-circuit evaluation.
            if (DeleteApplicationFromConfigFile(app_infor, licenseInfo) && DeleteApplicationFiles(app_infor))
            {
                Logger.info("[ApplicationUtil]Delete Application successfully: " + app_infor.AppName);
                return app_infor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the first entry whose id matches, from the catalogue chosen by the id prefix,
        /// and then clears the package name on players. It returns true even when no entry has the
        /// id, so DeleteApplication still goes on to delete the files.
        /// </summary>
        public static bool DeleteApplicationFromConfigFile(ApplicationInfor app_infor, LicenseInfo licenseInfo)
        {
            try
            {
                if (app_infor == null)
                {
                    Logger.severe("[ApplicationUtil]DeleteApplicationFromConfigFile - Delete Application error: Application Infor is null.");
                    return false;
                }

                String app_path = "";
                // A null AppID throws here and the catch returns false, so DeleteApplication
                // deletes no files.
                if (app_infor.AppID.StartsWith("system"))
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationExampleConfigFile;
                }
                else
                {
                    app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;
                }

                if (!File.Exists(app_path))
                {
                    Logger.severe("[ApplicationUtil]DeleteApplicationFromConfigFile - Delete Application error: Application config file does not exist.");
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    Logger.severe("[ApplicationUtil]DeleteApplicationFromConfigFile - Delete Application error: Can not load application config file.");
                    return false;
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                foreach (XmlNode applicationNode in applicationListElement.ChildNodes)
                {
                    XmlElement applicationElement = (XmlElement)applicationNode;
                    if (applicationElement != null)
                    {
                        if (applicationElement.GetAttribute("id") == app_infor.AppID)
                        {
                            // Removing inside the foreach is safe only because the loop breaks
                            // right after.
                            applicationListElement.RemoveChild(applicationElement);
                            // The removal is saved before players are updated. If
                            // EditPlayersApplication throws, the entry is already gone but false
                            // is returned, and the package folder is kept.
                            doc.Save(app_path);

                            // Players pointing at this package get an empty name after removal.
                            PlayerUtil.EditPlayersApplication(app_infor.AppID, "", licenseInfo);
                            break;
                        }    
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]DeleteApplicationFromConfigFile - Delete Application error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// AppName is required although only AppID forms the path. An object with an empty name is
        /// refused and its folder is kept.
        /// </summary>
        public static bool DeleteApplicationFiles(ApplicationInfor app_infor)
        {
            try
            {
                if (app_infor == null || String.IsNullOrEmpty(app_infor.AppID) || String.IsNullOrEmpty(app_infor.AppName))
                {
                    Logger.severe("[ApplicationUtil]DeleteApplicationFiles - Delete Application error: Application Infor is null.");
                    return false;
                }

                // This is the same "app_<id>" folder that CreateApplicationFiles and
                // CopyApplicationFiles build.
                String dirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_infor.AppID;
                FileUtil.DeleteFileByDirectory(dirPath);

                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]DeleteApplicationFiles error: " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Gives a package a copy under a new id: the files first, then a catalogue entry in the
        /// custom catalogue.
        /// </summary>
        public static ApplicationInfor CopyApplication(ApplicationInfor app_infor)
        {
            Logger.info("[ApplicationUtil]Copy Application");

            // A null id here is rejected by CopyApplicationFiles, so nothing is copied or added.
            String app_id = CreateApplicationID();

            // This must run before AppID is overwritten below, because it reads the source id from
            // the same object.
            if (CopyApplicationFiles(app_infor, app_id))
            {
                // Like CreateApplication, this changes the caller's object; the copy keeps the
                // same name, so AddApplicationIntoConfigFile refuses it as a duplicate unless the
                // caller renamed it first, leaving the copied folder behind.
                ApplicationInfor new_app = app_infor;
                new_app.AppType = "custom";
                new_app.AppID = app_id;
                
                if (AddApplicationIntoConfigFile(new_app).StartsWith("ok"))
                {
                    Logger.info("[ApplicationUtil]Copy Application successfully: " + new_app.AppName);
                    return new_app;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the folder "app_&lt;old id&gt;" to "app_&lt;new id&gt;" after clearing the
        /// target. It returns false when the source id or the new id is missing, or on an I/O
        /// error.
        /// </summary>
        public static bool CopyApplicationFiles(ApplicationInfor app_infor, String new_app_id)
        {
            try
            {
                if (app_infor == null || String.IsNullOrEmpty(app_infor.AppID) || String.IsNullOrEmpty(new_app_id))
                {
                    Logger.severe("[ApplicationUtil]CopyApplicationFiles - Copy Application error: Application Infor is null.");
                    return false;
                }

                String exist_app_dirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_infor.AppID;
                String new_app_dirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + new_app_id;
                FileUtil.DeleteFileByDirectory(new_app_dirPath);

                // A source without a folder still counts as a successful copy, giving an entry
                // with no files.
                if (!Directory.Exists(exist_app_dirPath))
                {
                    return true;
                }

                Directory.CreateDirectory(new_app_dirPath);
                FileUtil.DirectoryCopy(exist_app_dirPath, new_app_dirPath, true);

                // Runs only after an actual folder copy and receives only the new id. When the
                // source has no folder, this step is skipped.
                LocationUtil.EditAppIDofLocation(new_app_id);

                return true;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CopyApplicationFiles - Copy Application error: " + e.Message);
                return false;
            }

        }

        #endregion

        #region -----Import Application-----

        /// <summary>
        /// Accepts only an existing file whose name ends in ".azip" in any letter case, so
        /// "PACK.AZIP" is accepted. Anything else returns "e0" without a bar, unlike the
        /// "code|name|id" results below.
        /// </summary>
        public static String ImportApplication(String file_Path, LicenseInfo licenseInfo)
        {
            try
            {
                if (File.Exists(file_Path) && file_Path.ToLower().EndsWith(".azip"))
                {
                    // Strips the five characters of ".azip" and unzips beside the archive into a
                    // new uniquely named folder, e.g. "C:\x\pack.azip" becomes "C:\x\pack_<guid>\",
                    // so no existing folder is touched.
                    String dir_path = file_Path.Substring(0, file_Path.Length - 5) + "_" + Guid.NewGuid().ToString("N") + "\\";

                    // If unzipping or a later step throws, the catch returns "e0" and skips the
                    // folder deletion below, so the extracted folder stays on disk.
                    UnZipClass.UnZip(file_Path, dir_path);

                    // app.xml is expected at the top level of the extracted folder, as written by
                    // CreateAppXML.
                    ApplicationInfor temp_app_infor = ReadAppXML(dir_path);

                    String new_app_name = "";
                    String new_app_id = "";
                    String return_string = "";

                    if (temp_app_infor == null || String.IsNullOrEmpty(temp_app_infor.AppName))
                    {
                        // The trailing bar keeps the three-part result format once the empty name
                        // and id are appended.
                        return_string = "e0|";
                    }
                    else
                    {
                        // create application
                        new_app_name = temp_app_infor.AppName;
                        new_app_id = ApplicationUtil.CreateApplicationID();

                        // new_app_infor and temp_app_infor are the same object. CopyLayout and
                        // CopyFiles below therefore see the new id and the "custom" type.
                        ApplicationInfor new_app_infor = temp_app_infor;
                        new_app_infor.AppType = "custom";
                        new_app_infor.AppID = new_app_id;

                        // The catalogue entry is written before the layout and files are copied;
                        // if it is refused ("e1|" for a duplicate name) nothing else is imported
                        // and the new id is still returned in the result.
                        return_string = AddApplicationIntoConfigFile(new_app_infor);

                        if (return_string.StartsWith("ok"))
                        {
                            // copy layout
                            CopyLayout(dir_path, temp_app_infor, licenseInfo);
                            // Uses temp_app_infor.AppID, which at this point is the new id, so
                            // files land in the new app_ folder.
                            CopyFiles(dir_path, temp_app_infor);

                            // edit location
                            LocationUtil.EditAppIDofLocation(new_app_id);

                            Logger.info("[LayoutUtil]Import Application successfully.");
                        }
                    }

                    // The unzipped folder is removed on every path out of this branch, whether the
                    // import succeeded or not.
                    FileUtil.DeleteFileByDirectory(dir_path);                    

                    // Result format is "code|name|id", e.g. "ok|Lobby|00000003"; on failure name
                    // and id are empty, giving "e0||".
                    return return_string + new_app_name + "|" + new_app_id;
                }
                else
                {
                    return "e0";
                }
            }
            catch (Exception e)
            {
                Logger.severe("[LayoutUtil]Import Application error: " + e.Message);
                return "e0";
            }
        }

        /// <summary>
        /// Reads a package from dirPath\app.xml, whose document element must be "application", as
        /// written by CreateAppXML. A missing file, a wrong root or any error gives null, and
        /// errors are logged.
        /// </summary>
        public static ApplicationInfor ReadAppXML(String dirPath)
        {
            try
            {
                // ImportApplication passes a folder that already ends in a backslash, so the path
                // holds a doubled separator, which Windows treats as one.
                String xmlPath = dirPath + "\\app.xml";

                if (!File.Exists(xmlPath))
                {
                    return null;
                }
                
                XmlDocument xmlDoc = new XmlDocument();
                // No resolver, so external entities and DTDs in an imported app.xml are not
                // fetched.
                xmlDoc.XmlResolver = null;

                xmlDoc.Load(xmlPath);

                if (xmlDoc == null)
                {
                    return null;
                }

                XmlNode xmlApp_Node = xmlDoc.SelectSingleNode("application");
                if (xmlApp_Node == null)
                {
                    return null;
                }

                return GetApplicationFromXMLNode((XmlElement)xmlApp_Node);
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]Read Application XML error: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Imports the layout file "layout_&lt;AppLayoutID&gt;.xml" from the extracted folder. With
        /// AppLayoutID "00000005" it reads "layout_00000005.xml". Every failure is swallowed
        /// without logging, and the package then keeps its layout id from app.xml.
        /// </summary>
        public static void CopyLayout(String dirPath, ApplicationInfor app_info, LicenseInfo licenseInfo)
        {
            try
            {
                // AppLayoutID comes from the imported app.xml, so the resulting path is checked
                // against the unzipped folder before it is read.
                String layoutPath = dirPath + "\\layout_" + app_info.AppLayoutID + ".xml";
                if (!IsInsideDirectory(layoutPath, dirPath) || !File.Exists(layoutPath))
                {
                    return;
                }

                // This parse only decides whether the file is a readable layout. The import below
                // reads the file again from its path.
                LayoutInfor layout_infor = LayoutUtil.GetLayoutFromFile(layoutPath);

                if (layout_infor == null)
                {
                    return;
                }

                // Only custom layouts are imported; the imported layout gets a new id, which is
                // written back to the package.
                if (app_info.AppLayoutType != null && app_info.AppLayoutType.ToLower() == "custom")
                {
                    LayoutInfor new_layout = LayoutUtil.importLayout(layoutPath);
                    if (new_layout != null)
                    {
                        app_info.AppLayoutID = new_layout.LayoutID;
                        // EditApplication saves the new layout id into the catalogue entry. The
                        // entry exists already because ImportApplication adds it before calling
                        // this method.
                        EditApplication(app_info, licenseInfo);
                    }                    
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Tells whether a path resolves to somewhere below baseDir. For example, base "C:\t"
        /// becomes "C:\t\", and the path "C:\t\..\x\a" resolves to "C:\x\a", which fails the test,
        /// while "C:\t\a\b" passes.
        /// </summary>
        private static bool IsInsideDirectory(String path, String baseDir)
        {
            // The base is normalised and given one trailing backslash so a sibling such as "dir2"
            // cannot pass as inside "dir"; an empty base means the current directory. The
            // comparison ignores case, as Windows paths do.
            String fullBase = Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? Directory.GetCurrentDirectory() : baseDir).TrimEnd('\\', '/') + "\\";
            String fullPath = Path.GetFullPath(path);
            // Both sides go through Path.GetFullPath first, so ".." segments in the checked path
            // are resolved before the prefix test and cannot step out of the base.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Merges up to three optional folders from the extracted archive: locations and playlists
        /// into the package folder "app_&lt;AppID&gt;", and media into the shared media folder.
        /// Missing source folders are skipped, and any error stops the remaining copies and is
        /// logged.
        /// </summary>
        public static void CopyFiles(String dirPath, ApplicationInfor app_info)
        {
            try
            {
                // copy location
                String locationPath = dirPath + "\\" + PathUtil.LocationDirPath;
                if (Directory.Exists(locationPath))
                {
                    // At import time AppID already holds the new id, so nothing is written into
                    // the folder of the package the archive came from.
                    String dest_locationPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_info.AppID + "\\" + PathUtil.LocationDirPath;
                    if (!Directory.Exists(dest_locationPath))
                    {
                        Directory.CreateDirectory(dest_locationPath);
                    }

                    FileUtil.DirectoryCopy(locationPath, dest_locationPath, true);
                }

                // copy playlist
                String playlistPath = dirPath + "\\" + PathUtil.PlaylistDirPath;
                if (Directory.Exists(playlistPath))
                {
                    String dest_playlistPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_info.AppID + "\\" + PathUtil.PlaylistDirPath;
                    if (!Directory.Exists(dest_playlistPath))
                    {
                        Directory.CreateDirectory(dest_playlistPath);
                    }

                    FileUtil.DirectoryCopy(playlistPath, dest_playlistPath, true);
                }

                // copy media
                String mediaPath = dirPath + "\\" + PathUtil.MediaDirPath;
                if (Directory.Exists(mediaPath))
                {
                    // Media go to the shared media folder, not the package folder, and are merged
                    // with what is there.
                    String dest_mediaPath = AppUtil.GetAppPath() + "resources\\MediaAssets\\";
                    if (!Directory.Exists(dest_mediaPath))
                    {
                        Directory.CreateDirectory(dest_mediaPath);
                    }

                    FileUtil.DirectoryCopy(mediaPath, dest_mediaPath, true);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CopyFiles error: " + e.Message);
            }
        }

        #endregion

        #region -----Export Application-----

        /// <summary>
        /// Writes the package as an ".azip" archive under dirPath and returns its path. The package
        /// is looked up through GetApplication, so system ids are exported from the example
        /// catalogue. A missing dirPath is created first.
        /// </summary>
        public static String ExportApplication(String dirPath, String app_id)
        {
            try
            {                
                ApplicationInfor app_info  = GetApplication(app_id);

                if (app_info == null || String.IsNullOrEmpty(app_info.AppName))
                {
                    Logger.severe("[ApplicationUtil]Export Application error. Application error: Application is empty.");
                    return null;
                }

                if (String.IsNullOrEmpty(dirPath))
                {
                    return null;
                }

                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                // The shared "zip" folder is cleared at the start and end of each export, so two
                // exports must not run at once.
                String tempFolderPath = AppUtil.GetAppPath() + "zip\\";
                FileUtil.DeleteFileByDirectory(tempFolderPath);
                Directory.CreateDirectory(tempFolderPath);

                String filepath = "";

                // CreateAppXML clears and recreates the temp folder itself, so it must run before
                // the other files are added.
                if (CreateAppXML(tempFolderPath, app_info))
                {
                    CreateLayoutFile(tempFolderPath, app_info);
                    CopyLocationsAndPlaylists(tempFolderPath, app_info);
                    CopyMediaFiles(tempFolderPath, app_info);

                    // The name is URL-decoded before AppUtil.generateFileName. A stored name
                    // "Lobby%20A" is decoded to "Lobby A" first.
                    filepath = dirPath + "\\app_" + AppUtil.generateFileName(HttpUtility.UrlDecode(app_info.AppName, System.Text.Encoding.UTF8)) + ".azip";

                    // Existing archives are never overwritten; a suffix is added, e.g.
                    // "app_Lobby(1).azip", then "(2)".
                    if (File.Exists(filepath))
                    {
                        int a = 1;
                        while (true)
                        {
                            filepath = dirPath + "\\app_" + AppUtil.generateFileName(HttpUtility.UrlDecode(app_info.AppName, System.Text.Encoding.UTF8)) + "("+a+").azip";

                            if (!File.Exists(filepath))
                            {
                                break;
                            }

                            a++;
                        }                    
                    }

                    // The archive is built from the whole temporary folder, so everything the
                    // steps above wrote into it goes into the package.
                    ZipClass.ZipFileMain(tempFolderPath, filepath, "");

                    Logger.info("[ApplicationUtil]Export Application successfully. Application: " + app_info.AppName + ", path: " + filepath);
                }

                // A separate try keeps a cleanup failure from discarding the archive path that was
                // already produced.
                try
                {
                    // Delete Temp file
                    FileUtil.DeleteFileByDirectory(tempFolderPath);
                }
                catch (Exception e)
                {
                    Logger.severe("[ApplicationUtil]Export Application error. Application: " + app_info.AppName+". "+e.Message);
                }
                
                // An empty string means app.xml could not be written; null means an earlier error.
                return filepath;
            }
            catch(Exception e)
            {
                Logger.severe("[ApplicationUtil]Export Application error. Application id: " + app_id+". "+e.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes app.xml for an export into dirPath. multiple_sign is not written, so an imported
        /// package reads it back as an empty string.
        /// </summary>
        public static bool CreateAppXML(String dirPath, ApplicationInfor app_info)
        {
            try
            {
                if (app_info == null || String.IsNullOrEmpty(app_info.AppName))
                {
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

                XmlElement applicationElement = doc.CreateElement("application");
                applicationElement.SetAttribute("type", "custom");
                // The exported id and time are blank; import assigns a fresh id.
                applicationElement.SetAttribute("id", "");
                applicationElement.SetAttribute("name", app_info.AppName);
                applicationElement.SetAttribute("desc", app_info.AppDescription);
                applicationElement.SetAttribute("template_type", app_info.AppTemplateType);
                applicationElement.SetAttribute("template", app_info.AppTemplate);
                applicationElement.SetAttribute("last_modify_time", "");
                applicationElement.SetAttribute("layout_id", app_info.AppLayoutID);
                applicationElement.SetAttribute("layout_type", app_info.AppLayoutType);
                applicationElement.SetAttribute("width", app_info.AppWidth);
                applicationElement.SetAttribute("height", app_info.AppHeight);
                doc.AppendChild(applicationElement);

                // Path.Combine adds the separator here, whereas most paths in this class are
                // joined by hand.
                String xmlPath = Path.Combine(dirPath, "app.xml");

                // Deletes everything already in dirPath, so callers must write other files after
                // this.
                FileUtil.DeleteFileByDirectory(dirPath);
                Directory.CreateDirectory(dirPath);
                doc.Save(xmlPath);

                Logger.info("[ApplicationUtil]Create Application AXML File successfully. Application: " + app_info.AppName);

                return true;
            }
            catch (Exception e)
            {
                // app_info is never null in this catch, because a null value returns false inside
                // the try without throwing.
                Logger.severe("[ApplicationUtil]Create Application AXML File error. Application: " + app_info.AppName+". "+e.Message);
                return false;
            }
        }

        /// <summary>
        /// Import reads back "layout_" + AppLayoutID + ".xml", so the copied file is only found on
        /// import when the layout file name returned by LayoutUtil follows that pattern.
        /// </summary>
        public static void CreateLayoutFile(String dirPath, ApplicationInfor app_info)
        {
            try
            {
                String layoutPath = LayoutUtil.GetLayoutPathFromApplication(app_info);
                if (!String.IsNullOrEmpty(layoutPath) && File.Exists(layoutPath))
                {
                    String newLayoutPath = dirPath + "\\"+Path.GetFileName(layoutPath);
                    // File.Copy without overwrite; a second file of the same name in the folder
                    // throws and is logged.
                    File.Copy(layoutPath, newLayoutPath);
                }
            }
            catch (Exception e)
            {
                if (app_info != null && !String.IsNullOrEmpty(app_info.AppName))
                {
                    Logger.severe("[ApplicationUtil]CreateLayoutFile error. Application: " + app_info.AppName+". "+e.Message);
                }
                else
                {
                    Logger.severe("[ApplicationUtil]CreateLayoutFile error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Copying the package folder into the export root puts its location and playlist
        /// subfolders next to app.xml, which is where CopyFiles looks for them on import.
        /// </summary>
        public static void CopyLocationsAndPlaylists(String dirPath, ApplicationInfor app_info)
        {
            try
            {
                String appDirPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_info.AppID;
                // Copies the whole package folder, locations and playlists alike.
                FileUtil.DirectoryCopy(appDirPath, dirPath, true);
            }
            catch (Exception e)
            {
                if (app_info != null && !String.IsNullOrEmpty(app_info.AppName))
                {
                    Logger.severe("[ApplicationUtil]CopyLocationsAndPlaylists error. Application: " + app_info.AppName+". "+e.Message);
                }
                else
                {
                    Logger.severe("[ApplicationUtil]CopyLocationsAndPlaylists error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Collects media referenced by the package's playlists and copies them into the export
        /// folder under the media folder name. DirectoryInfo.GetFiles without options lists only
        /// files directly in the playlist folder, so playlists in subfolders are not scanned.
        /// </summary>
        public static void CopyMediaFiles(String dirPath, ApplicationInfor app_info)
        {
            try
            {
                // Copy the media files
                String appPlaylistPath = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_info.AppID + "\\" + PathUtil.PlaylistDirPath;
                if (!Directory.Exists(appPlaylistPath))
                {
                    return;
                }

                ArrayList playlistFiles = new ArrayList();
                DirectoryInfo directoryInfo = new DirectoryInfo(appPlaylistPath);
                FileInfo[] fileInfos = directoryInfo.GetFiles();

                foreach (FileInfo fileInfo in fileInfos)
                {
                    playlistFiles.Add(fileInfo.FullName);
                }

                ArrayList mediaPaths = ContentUtil.GetAllMediaFiles(playlistFiles);

                foreach (String mediaPath in mediaPaths)
                {
                    if (File.Exists(mediaPath))
                    {
                        // Keeps the path from the last media folder name onward so the archive
                        // mirrors the media layout; a path lacking that name makes LastIndexOf
                        // return -1 and Substring throws, ending the copy.
                        String relative_path = mediaPath.Substring(mediaPath.LastIndexOf(PathUtil.MediaDirPath));
                        // With a media folder name of "media\", "D:\r\media\img\a.png" becomes
                        // "media\img\a.png", so import finds it under dirPath +
                        // PathUtil.MediaDirPath.
                        String fileFullPath = dirPath + "\\" + relative_path;
                        String targetDir = Path.GetDirectoryName(fileFullPath);
                        if (!Directory.Exists(targetDir))
                        {
                            Directory.CreateDirectory(targetDir);
                        }

                        // Overwrite is on, so a media file referenced by several playlists is
                        // simply copied again.
                        File.Copy(mediaPath, fileFullPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                if (app_info != null && !String.IsNullOrEmpty(app_info.AppName))
                {
                    Logger.severe("[ApplicationUtil]CopyMediaFiles error. Application: " + app_info.AppName+". "+e.Message);
                }
                else
                {
                    Logger.severe("[ApplicationUtil]CopyMediaFiles error: " + e.Message);
                }
            }
        }

        #endregion

        #region -----Backup Application-----

        /// <summary>
        /// Backs up the custom catalogue only. The example catalogue is not included. Errors are
        /// logged and swallowed.
        /// </summary>
        public static void BackupApplication()
        {
            try
            {
                String app_path = "";
                app_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.ApplicationConfigFile;

                if (!File.Exists(app_path))
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(app_path);

                if (doc == null)
                {
                    return;
                }

                XmlNode applicationListNode = doc.SelectSingleNode("applications");
                XmlElement applicationListElement;
                if (applicationListNode == null)
                {
                    applicationListElement = doc.CreateElement("applications");
                    doc.AppendChild(applicationListElement);
                }
                else
                {
                    applicationListElement = (XmlElement)applicationListNode;
                }

                // A catalogue with no packages is not backed up, so an empty file cannot replace
                // the last good backup.
                if (applicationListElement.ChildNodes.Count > 0)
                {
                    BackupUtil.BackupLastFile(app_path);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]BackupApplication - error: " + e.Message);
            }
        }

        #endregion

        #region -----Export Application of Player-----

        /// <summary>
        /// Builds an archive from the player's current settings instead of a catalogue entry:
        /// app.xml, one default sign, the site layout, the playlists and their media. The archive
        /// is written under the application folder, and the method returns its path, an empty
        /// string if app.xml fails, or null on an error.
        /// </summary>
        public static String ExportApplicationOfPlayer(String appName, String appDescription)
        {
            try
            {
                String layout_id = XMLSettings.readString("layout_id");
                if (String.IsNullOrEmpty(layout_id))
                {
                    // With no saved layout, the player export uses "00000001" and a custom type.
                    layout_id = "00000001";
                }

                String layout_type = XMLSettings.readString("layout_type");
                if (String.IsNullOrEmpty(layout_type))
                {
                    layout_type = "custom";
                }

                // The "false" given for multiple_sign is not exported, because CreateAppXML does
                // not write that attribute.
                ApplicationInfor app_info = new ApplicationInfor("", "", appName, appDescription, "", "", "", layout_id, layout_type, "", "", "false");

                // create temp folder
                String tempFolderPath = AppUtil.GetAppPath() + PathUtil.PlayerExportApplicationFolder;
                // The player export has its own temporary folder, separate from the "zip" folder
                // that ExportApplication uses.
                FileUtil.DeleteFileByDirectory(tempFolderPath);
                Directory.CreateDirectory(tempFolderPath);

                String filepath = "";

                // The steps depend on order: CreateAppXML clears the folder, and
                // CopyMediaFilesOfPlayer reads the playlists that CreatePlaylistOfPlayer copies
                // in.
                if (CreateAppXML(tempFolderPath, app_info))
                {
                    CreateSignOfPlayer(tempFolderPath);
                    CreateLayoutOfPlayer(tempFolderPath);
                    CreatePlaylistOfPlayer(tempFolderPath);
                    CopyMediaFilesOfPlayer(tempFolderPath);

                    filepath = AppUtil.GetAppPath() + "\\app_" + AppUtil.generateFileName(HttpUtility.UrlDecode(appName, System.Text.Encoding.UTF8)) + ".azip";
                    // Unlike the package export, an existing archive of the same name is replaced.
                    if (File.Exists(filepath))
                    {
                        FileUtil.DeleteFile(filepath);
                    }

                    ZipClass.ZipFileMain(tempFolderPath, filepath, "");

                    Logger.info("[ApplicationUtil]Export Application successfully. Application: " + appName + ", path: " + filepath);
                }

                try
                {
                    // Delete Temp file
                    FileUtil.DeleteFileByDirectory(tempFolderPath);
                }
                catch (Exception e)
                {
                    Logger.severe("[ApplicationUtil]ExportApplicationOfPlayer error: "+e.Message);
                }

                return filepath;
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]ExportApplicationOfPlayer error: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates the location folder of the export with a single default location. The name
        /// "Default%20Sign" is stored URL-encoded, the form that the exports decode with
        /// HttpUtility.UrlDecode.
        /// </summary>
        public static void CreateSignOfPlayer(string exportFolder)
        {
            try
            {
                String playerLocationPath = exportFolder + PathUtil.LocationDirPath;
                FileUtil.DeleteFileByDirectory(playerLocationPath);
                Directory.CreateDirectory(playerLocationPath);

                // default location
                LocationInfor locationInfor = new LocationInfor("", "", "Default%20Sign", "", "", "", "", "", "location_default");
                LocationUtil.NewLocation(locationInfor, playerLocationPath);
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CreateSignOfPlayer error: " + e.Message);
            }
        }

        public static void CreateLayoutOfPlayer(string exportFolder)
        {
            try
            {
                // If any of these settings is null, Path.Combine throws ArgumentNullException,
                // which is caught and logged. An absolute setting value replaces the parts that
                // come before it.
                String layout_path = Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root"), XMLSettings.readString("application"), XMLSettings.readString("location"), "site_layout.xml");

                if (!String.IsNullOrEmpty(layout_path) && File.Exists(layout_path))
                {
                    String layout_id = XMLSettings.readString("layout_id");
                    if (String.IsNullOrEmpty(layout_id))
                    {
                        layout_id = "00000001";
                    }

                    // Uses the same "00000001" default as ExportApplicationOfPlayer, so the file
                    // name matches the layout_id written to app.xml and CopyLayout finds it on
                    // import.
                    String newLayoutPath = Path.Combine(exportFolder, "layout_" + layout_id + ".xml");
                    // File.Copy does not overwrite. The file is new because CreateAppXML has just
                    // cleared the export folder.
                    File.Copy(layout_path, newLayoutPath);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CreateLayoutFileOfPlayer error: " + e.Message);
            }
        }

        public static void CreatePlaylistOfPlayer(string exportFolder)
        {
            try
            {
                // This is the same cache folder that holds site_layout.xml, and its whole contents
                // become the exported playlists.
                String srcplaylistPath = Path.Combine(AppUtil.GetAppPath(), XMLSettings.readString("cache.root"), XMLSettings.readString("application"), XMLSettings.readString("location"));
                if (!Directory.Exists(srcplaylistPath))
                {
                    return;
                }

                String playerplaylistPath = exportFolder + PathUtil.PlaylistDirPath;
                FileUtil.DeleteFileByDirectory(playerplaylistPath);
                Directory.CreateDirectory(playerplaylistPath);
                FileUtil.DirectoryCopy(srcplaylistPath, playerplaylistPath, true);

                String scheduleFile = Path.Combine(playerplaylistPath, "site_layout.xml");
                if (File.Exists(scheduleFile))
                {
                    // The schedule layout was already exported as the layout file, so it is
                    // removed from the playlists.
                    FileUtil.DeleteFile(scheduleFile);
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CreatePlaylistOfPlayer error: "+e.Message);
            }
        }

        /// <summary>
        /// Like CopyMediaFiles, but the media list comes from ContentUtil.GetMediaFilesOfPlayer and
        /// is read from the playlists inside the export folder. Only files directly in that folder
        /// are listed.
        /// </summary>
        public static void CopyMediaFilesOfPlayer(string exportFolder)
        {
            try
            {
                // Copy the media files
                String playerPlaylistPath = exportFolder + PathUtil.PlaylistDirPath;
                if (!Directory.Exists(playerPlaylistPath))
                {
                    return;
                }

                ArrayList playlistFiles = new ArrayList();
                DirectoryInfo directoryInfo = new DirectoryInfo(playerPlaylistPath);
                FileInfo[] fileInfos = directoryInfo.GetFiles();

                foreach (FileInfo fileInfo in fileInfos)
                {
                    playlistFiles.Add(fileInfo.FullName);
                }

                // Reads the playlists just copied into the export folder, so this must run after
                // CreatePlaylistOfPlayer.
                ArrayList mediaPaths = ContentUtil.GetMediaFilesOfPlayer(playlistFiles);

                foreach (String mediaPath in mediaPaths)
                {
                    if (File.Exists(mediaPath))
                    {
                        String relative_path = mediaPath.Substring(mediaPath.LastIndexOf(PathUtil.MediaDirPath));
                        // relative_path begins with the media folder name and not a drive or a
                        // root, so Path.Combine puts it under exportFolder.
                        String fileFullPath = Path.Combine(exportFolder, relative_path);
                        String targetDir = Path.GetDirectoryName(fileFullPath);
                        if (!Directory.Exists(targetDir))
                        {
                            Directory.CreateDirectory(targetDir);
                        }

                        File.Copy(mediaPath, fileFullPath, true);
                    }                    
                }
            }
            catch (Exception e)
            {
                Logger.severe("[ApplicationUtil]CopyMediaFiles error: "+e.Message);
            }

        }


        #endregion
    }
}
