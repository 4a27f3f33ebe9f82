/*
 * Keeps per-application location records in XML files on disk, along with each location's zone
 * files that list assigned content ids and the cropped icon images used for locations. Most public
 * methods first rebuild a file path from the application id and pass it through
 * IsInsideLocationFolder. They then load the XML with external resource resolution switched off,
 * read or change the elements, and save the file back. Location edits call ApplicationUtil and
 * PlayerUtil so that players see renamed or removed locations. Content changes call PlaylistUtil
 * so that the content side records the same link. Most methods catch every exception, log it, and
 * report failure as null or false rather than throwing.
 */
using com.bramero.logging;
using com.bramero.objects;
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;

namespace com.bramero.util
{
    /// <summary>
    /// All storage paths are joined by string concatenation under the same instance root, with a
    /// literal backslash after the app_ folder name. The location config file sits in the
    /// application's location folder. Each location's zone files sit in a subfolder named after the
    /// location id.
    /// </summary>
    public class LocationUtil
    {
        #region Get

        /// <summary>
        /// Returns every location element of the application's config as a LocationInfor, in
        /// document order. Null covers an empty id, a path that normalises outside the location
        /// folder, a missing file and any exception. An existing file whose root has no children
        /// gives an empty list.
        /// </summary>
        public static ArrayList GetLocationList(string app_id)
        {
            try
            {
                if (string.IsNullOrEmpty(app_id)) return null;
                // The config path is built from the same PathUtil parts that every other method
                // here uses, so changing one of these concatenations means changing them all.
                string location_config_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + PathUtil.LocationConfigFile;
                // The id is concatenated straight into the path, so this check rejects ids that,
                // once the path is normalised, would point outside this application's location
                // folder.
                if (!IsInsideLocationFolder(app_id, location_config_file_path))
                {
                    Logger.severe("[LocationUtil]GetLocationList error: Invalid application id: " + app_id);
                    return null;
                }
                if (!File.Exists(location_config_file_path))
                {
                    Logger.severe("[LocationUtil]GetLocationList error: Location Config does not exist.");
                    return null;
                }
                XmlDocument xDoc = new XmlDocument();
                // Clearing the resolver stops Load from fetching DTDs or external entities that
                // the file may reference.
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]GetLocationList error: Can not load location config file: " + location_config_file_path);
                    return null;
                }
                // The XPath is relative to the document, so it matches only a root element named
                // locations. If the file has some other root, appending a second root element
                // throws and the catch returns null. An empty in-memory root added here is never
                // saved by this method.
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                ArrayList locationList = new ArrayList();
                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    // This is a direct cast, so a child that is not an element, such as an XML
                    // comment, throws, and the whole call ends in the catch with null instead of a
                    // partial list.
                    XmlElement xeLocation = (XmlElement)childNode;
                    if (xeLocation != null)
                        locationList.Add(GetLocationFromXMLNode(xeLocation));
                }
                return locationList;
            }
            catch (Exception ex)
            {
                Logger.severe("[ApplicationUtil]GetLocationList - error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Does a linear search of the same config file for the first location whose id attribute
        /// equals location_id. Returns null when none matches, and also on each of the failure
        /// paths described for GetLocationList.
        /// </summary>
        public static LocationInfor GetLocation(string app_id, string location_id)
        {
            try
            {
                if (string.IsNullOrEmpty(app_id) || string.IsNullOrEmpty(location_id)) return null;
                string location_config_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + PathUtil.LocationConfigFile;
                if (!IsInsideLocationFolder(app_id, location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Get Location error: Invalid application id: " + app_id);
                    return null;
                }
                if (!File.Exists(location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Get Location error: Location Config does not exist.");
                    return null;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]Edit Location error: Can not load location config file: " + location_config_file_path);
                    return null;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    XmlElement xeLocation = (XmlElement)childNode;
                    // GetAttribute yields an empty string for a missing attribute, so elements
                    // without an id never match the non-empty location_id required above.
                    if (xeLocation != null && xeLocation.GetAttribute("id") == location_id)
                        return GetLocationFromXMLNode(xeLocation);
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.severe("[ApplicationUtil]GetLocation - error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Parses a command message through XMLUtil.readRootNodeCommand and converts only its first
        /// child, so any further children are ignored. A null string, a null command node or a node
        /// without children gives null.
        /// </summary>
        public static LocationInfor GetLocationFromXMLString(string xml_string)
        {
            try
            {
                if (xml_string == null) return null;

                XmlNode xNodeCommand = XMLUtil.readRootNodeCommand(xml_string);
                if (xNodeCommand == null) return null;
                XmlElement xeCommand = (XmlElement)xNodeCommand;
                XmlNodeList xChildNodeList = xNodeCommand.ChildNodes;
                if (xChildNodeList.Count > 0)
                {
                    XmlNode xNode = xChildNodeList[0];
                    // If the first child is not an element, the cast throws and the bare catch
                    // returns null without logging.
                    XmlElement xe = (XmlElement)xNode;
                    return GetLocationFromXMLNode(xe);
                }
                return null;
            }
            catch  
            {
                return null;
            }
        }

        /// <summary>
        /// Copies the nine attributes straight into a new LocationInfor. Missing attributes come
        /// through as empty strings, not null, because GetAttribute returns empty for them. The
        /// constructor takes app_id second, right after the id, which is not the order the
        /// attributes are read in.
        /// </summary>
        public static LocationInfor GetLocationFromXMLNode(XmlElement location_element)
        {
            try
            {
                if (location_element == null) return null;
                string location_id = location_element.GetAttribute("id");
                string location_name = location_element.GetAttribute("name");
                string app_id = location_element.GetAttribute("app_id");
                string location_phone = location_element.GetAttribute("phone");
                string location_city = location_element.GetAttribute("city");
                string location_address = location_element.GetAttribute("address");
                string location_province = location_element.GetAttribute("province");
                string location_zip = location_element.GetAttribute("zip");
                string location_icon = location_element.GetAttribute("icon");
                return new LocationInfor(location_id, app_id, location_name, location_phone, location_city, location_address, location_province, location_zip, location_icon);
            }
            catch  
            {
                return null;
            }
        }

        #endregion Get

        #region Control

        /// <summary>
        /// Dispatches on the control string to new, edit, delete or copy. Any other string gives
        /// null, and so does an exception escaping the chosen method, so callers cannot tell an
        /// unknown command from a failed one. The new branch uses the one-argument NewLocation
        /// overload, which ignores licenseInfo.
        /// </summary>
        public static LocationInfor ControlLocation(string control_type, LocationInfor location_infor, LicenseInfo licenseInfo)
        {
            try
            {
                switch (control_type)
                {
                    case "new_location": return NewLocation(location_infor);
                    case "edit_location": return EditLocation(location_infor, licenseInfo);
                    case "delete_location": return DeleteLocation(location_infor, licenseInfo);
                    case "copy_location": return CopyLocation(location_infor);
                    default: return null;
                }
            }
            catch  
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the smallest unused id by counting up from 1, formatting each candidate as eight
        /// zero-padded digits and comparing it with every stored location. Example: with 00000001
        /// and 00000003 stored, i=1 is taken and i=2 returns 00000002. If the list cannot be read
        /// and is null, 00000001 is returned at once. Null comes back only if 1 through 999999 are
        /// all taken. Each candidate rescans the whole list, so the cost grows with the square of
        /// the location count.
        /// </summary>
        public static string CreateLocationID(string app_id)
        {
            try
            {
                // The list is read once before the loop, so every candidate is compared against a
                // single snapshot of the file.
                ArrayList locationList = GetLocationList(app_id);
                bool isID = true;
                for (int i = 1; i < 1000000; i++)
                {
                    isID = true;
                    // D8 pads to eight digits, so 42 becomes 00000042. Every value this loop can
                    // reach fits in those eight digits.
                    string idString = i.ToString("D8");
                    if (locationList != null)
                    {
                        foreach (LocationInfor locationInfor in locationList)
                        {
                            if (locationInfor != null)
                            {
                                if (locationInfor.LocationID == idString)
                                {
                                    isID = false;
                                }
                            }
                        }
                    }
                    if (isID) return idString;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.severe("[ApplicationUtil]CreateApplicationID - error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Adds a location to its application's config, creating the location folder and an empty
        /// config file first when needed. The id comes from CreateLocationID, which reads the
        /// config through GetLocationList, so the file exists before the id is chosen. The chosen
        /// id is written into the new element and also set on the passed object, and that same
        /// object is returned. Only AppID is required; the other fields are written as given.
        /// </summary>
        public static LocationInfor NewLocation(LocationInfor location_infor)
        {
            try
            {
                Logger.info("[LocationUtil]New Location");
                if (location_infor == null || string.IsNullOrEmpty(location_infor.AppID))
                {
                    Logger.severe("[LocationUtil]New Location error: Location Infor is null.");
                    return null;
                }
                string location_folder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + location_infor.AppID + @"\" + PathUtil.LocationDirPath;
                // The check runs before the folder is created, so a rejected id leaves nothing on
                // disk.
                if (!IsInsideLocationFolder(location_infor.AppID, location_folder + PathUtil.LocationConfigFile))
                {
                    Logger.severe("[LocationUtil]New Location error: Invalid application id: " + location_infor.AppID);
                    return null;
                }
                if (!Directory.Exists(location_folder))
                {
                    Directory.CreateDirectory(location_folder);
                }
                string location_config_file_path = location_folder + PathUtil.LocationConfigFile;
                // A missing config is created empty here rather than treated as an error. The
                // edit, delete and copy methods instead refuse to run without the file.
                if (!File.Exists(location_config_file_path))
                {
                    if (!CreateLocationConfigFile(location_config_file_path))
                        return null;
                }
                string location_id = CreateLocationID(location_infor.AppID);
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]New Location error: Can not load location config file: " + location_config_file_path);
                    return null;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                XmlElement xeLocation = xDoc.CreateElement("location");
                xeLocation.SetAttribute("id", location_id);
                xeLocation.SetAttribute("app_id", location_infor.AppID);
                xeLocation.SetAttribute("name", location_infor.LocationName);
                xeLocation.SetAttribute("phone", location_infor.LocationPhone);
                xeLocation.SetAttribute("city", location_infor.LocationCity);
                xeLocation.SetAttribute("address", location_infor.LocationAddress);
                xeLocation.SetAttribute("province", location_infor.LocationProvince);
                xeLocation.SetAttribute("zip", location_infor.LocationZip);
                xeLocation.SetAttribute("icon", location_infor.LocationIcon);
                xeLocations.AppendChild(xeLocation);
                // Save rewrites the whole file: the loaded document plus the appended element.
                xDoc.Save(location_config_file_path);
                Logger.info("[LocationUtil]New Location successfully: " + location_id);
                location_infor.LocationID = location_id;
                return location_infor;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]New Location error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// This overload writes into a caller-supplied folder. It skips the app-id path check and
        /// id generation, and always writes id 00000001. signFolder is joined to the file name by
        /// plain concatenation, so it must end with a separator. Each call appends another element,
        /// so repeated calls on one folder leave several locations sharing that id.
        /// </summary>
        public static LocationInfor NewLocation(LocationInfor locationInfor, string signFolder)
        {
            try
            {
                Logger.info("[LocationUtil]New Location");
                if (locationInfor == null)
                {
                    Logger.severe("[LocationUtil]New Location error: Location Infor is null.");
                    return null;
                }
               
                if (!Directory.Exists(signFolder))
                {
                    Directory.CreateDirectory(signFolder);
                }
                string location_config_file_path = signFolder + PathUtil.LocationConfigFile;
                if (!File.Exists(location_config_file_path))
                {
                    if (!CreateLocationConfigFile(location_config_file_path))
                        return null;
                }
                // The fixed id means this overload never looks at CreateLocationID or at entries
                // already in the file.
                string location_id = "00000001";
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]New Location error: Can not load location config file: " + location_config_file_path);
                    return null;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                XmlElement xeLocation = xDoc.CreateElement("location");
                xeLocation.SetAttribute("id", location_id);
                xeLocation.SetAttribute("app_id", locationInfor.AppID);
                xeLocation.SetAttribute("name", locationInfor.LocationName);
                xeLocation.SetAttribute("phone", locationInfor.LocationPhone);
                xeLocation.SetAttribute("city", locationInfor.LocationCity);
                xeLocation.SetAttribute("address", locationInfor.LocationAddress);
                xeLocation.SetAttribute("province", locationInfor.LocationProvince);
                xeLocation.SetAttribute("zip", locationInfor.LocationZip);
                xeLocation.SetAttribute("icon", locationInfor.LocationIcon);
                xeLocations.AppendChild(xeLocation);
                xDoc.Save(location_config_file_path);
                Logger.info("[LocationUtil]New Location successfully: " + location_id);
                locationInfor.LocationID = location_id;
                return locationInfor;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]New Location error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Create location config file
        /// </summary>
        public static bool CreateLocationConfigFile(string location_config_file_path)
        {
            try
            {
                // Any existing file at this path is deleted first, so calling this on a populated
                // config discards its locations. The callers in this class only reach it after
                // File.Exists returned false.
                FileUtil.DeleteFile(location_config_file_path);
                XmlDocument xDoc = new XmlDocument();
                // The saved file holds only a declaration and an empty locations root, which is
                // the shape every reader in this class selects with SelectSingleNode.
                XmlNode xNodeInfo = xDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                xDoc.AppendChild(xNodeInfo);
                XmlElement xeLocations = xDoc.CreateElement("locations");
                xDoc.AppendChild(xeLocations);
                xDoc.Save(location_config_file_path);
                Logger.info("[LocationUtil]Create Location config file successfully: " + location_config_file_path);
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]]Create Location config file error: " + location_config_file_path + ". " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Duplicates an existing location under a new id. The location's zone folder is copied
        /// first and only then is the new element appended, so a failed folder copy leaves the
        /// config untouched. Attributes come from the passed object, not from the stored element.
        /// The passed object's LocationID is replaced by the new id before it is returned.
        /// </summary>
        public static LocationInfor CopyLocation(LocationInfor location_infor)
        {
            try
            {
                Logger.info("[LocationUtil]Copy Location");
                if (location_infor == null || string.IsNullOrEmpty(location_infor.AppID) || string.IsNullOrEmpty(location_infor.LocationID))
                {
                    Logger.severe("[LocationUtil]Copy Location error: Location Infor is null.");
                    return null;
                }
                string location_folder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + location_infor.AppID + @"\" + PathUtil.LocationDirPath;
                string location_config_file_path = location_folder + PathUtil.LocationConfigFile;
                if (!IsInsideLocationFolder(location_infor.AppID, location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Copy Location error: Invalid application id: " + location_infor.AppID);
                    return null;
                }
                // Unlike NewLocation, a missing config returns null here without creating the file
                // and without logging.
                if (!File.Exists(location_config_file_path))
                {
                   return null;
                }
                // The id is chosen before the folder copy, so the copied folder's name and the new
                // element's id are the same value.
                string location_id = CreateLocationID(location_infor.AppID);
                if (!CopyLocationPlaylist(location_infor.AppID, location_infor.LocationID, location_id))
                    return null;
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]Copy Location error: Can not load location config file: " + location_config_file_path);
                    return null;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                XmlElement xeLocation = xDoc.CreateElement("location");
                xeLocation.SetAttribute("id", location_id);
                xeLocation.SetAttribute("app_id", location_infor.AppID);
                xeLocation.SetAttribute("name", location_infor.LocationName);
                xeLocation.SetAttribute("phone", location_infor.LocationPhone);
                xeLocation.SetAttribute("city", location_infor.LocationCity);
                xeLocation.SetAttribute("address", location_infor.LocationAddress);
                xeLocation.SetAttribute("province", location_infor.LocationProvince);
                xeLocation.SetAttribute("icon", location_infor.LocationIcon);
                xeLocation.SetAttribute("zip", location_infor.LocationZip);
                xeLocation.SetAttribute("icon", location_infor.LocationIcon);
                xeLocations.AppendChild(xeLocation);
                xDoc.Save(location_config_file_path);
                Logger.info("[LocationUtil]Copy Location successfully: " + location_id);
                location_infor.LocationID = location_id;
                return location_infor;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]Copy Location error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies the folder named old_location_id to one named new_location_id under the
        /// application's location folder. Both paths are checked, so ids containing segments that
        /// climb out of that folder are rejected. A source folder that does not exist is not an
        /// error: nothing is copied and true is still returned.
        /// </summary>
        public static bool CopyLocationPlaylist(string app_id, string old_location_id, string new_location_id)
        {
            try
            {
                string old_location_folder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + old_location_id + @"\";
                string new_location_folder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + new_location_id + @"\";
                if (!IsInsideLocationFolder(app_id, old_location_folder) || !IsInsideLocationFolder(app_id, new_location_folder))
                {
                    Logger.severe("[LocationUtil]]CopyLocationPlaylist file error: Invalid location folder: " + old_location_id + " " + new_location_id);
                    return false;
                }
                if (Directory.Exists(old_location_folder))
                {
                    // The target folder is created before FileUtil.DirectoryCopy is called with
                    // true as its third argument.
                    Directory.CreateDirectory(new_location_folder);
                    FileUtil.DirectoryCopy(old_location_folder, new_location_folder, true);
                }
                Logger.info("[LocationUtil]CopyLocationPlaylist file successfully: " + new_location_folder);
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]]CopyLocationPlaylist file error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Finds the location by id and overwrites its attributes from location_infor, saving only
        /// when a match exists. With no match the file is left alone, yet the input is still
        /// returned, so a non-null result does not prove that a record changed. The id attribute
        /// itself is never rewritten.
        /// </summary>
        public static LocationInfor EditLocation(LocationInfor location_infor, LicenseInfo licenseInfo)
        {
            try
            {
                Logger.info("[LocationUtil]Edit Location");
                if (location_infor == null || string.IsNullOrEmpty(location_infor.AppID) || string.IsNullOrEmpty(location_infor.LocationID))
                {
                    Logger.severe("[LocationUtil]Edit Location error: Location Infor is null.");
                    return null;
                }
                string location_config_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + location_infor.AppID + @"\" + PathUtil.LocationDirPath + PathUtil.LocationConfigFile;
                if (!IsInsideLocationFolder(location_infor.AppID, location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Edit Location error: Invalid application id: " + location_infor.AppID);
                    return null;
                }
                if (!File.Exists(location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Edit Location error: Location Config does not exist.");
                    return null;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]Edit Location error: Can not load location config file: " + location_config_file_path);
                    return null;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    XmlElement xeLocation = (XmlElement)childNode;
                    if (xeLocation != null && xeLocation.GetAttribute("id") == location_infor.LocationID)
                    {
                        // app_id is set from the input as well, even though the match was found
                        // inside this application's own file.
                        xeLocation.SetAttribute("app_id", location_infor.AppID);
                        // Comparing before setting means players are updated only when the name
                        // actually differs. ApplicationUtil.GetApplication supplies the app name
                        // that PlayerUtil.EditPlayersLocation needs. If no application is found,
                        // the player update is skipped while the edit still goes ahead.
                        if (xeLocation.GetAttribute("name") != location_infor.LocationName)
                        {
                            xeLocation.SetAttribute("name", location_infor.LocationName);
                            ApplicationInfor applicationInfor = ApplicationUtil.GetApplication(location_infor.AppID);
                            if (applicationInfor != null)
                            {
                                PlayerUtil.EditPlayersLocation(applicationInfor.AppID, applicationInfor.AppName, location_infor.LocationID, location_infor.LocationName, licenseInfo);
                            }
                        }
                        xeLocation.SetAttribute("phone", location_infor.LocationPhone);
                        xeLocation.SetAttribute("city", location_infor.LocationCity);
                        xeLocation.SetAttribute("address", location_infor.LocationAddress);
                        xeLocation.SetAttribute("province", location_infor.LocationProvince);
                        xeLocation.SetAttribute("zip", location_infor.LocationZip);
                        xeLocation.SetAttribute("icon", location_infor.LocationIcon);
                        // Save and break sit inside the match, so at most one element is edited
                        // even if several share this id.
                        xDoc.Save(location_config_file_path);
                        Logger.info("[LocationUtil]Edit Location successfully: " + location_infor.LocationID);
                        break;
                    }
                }
                return location_infor;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]Edit Location error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Stamps app_id on every location element, resets each icon attribute to location_default,
        /// then saves. A rejected path is logged and returns. A missing file returns silently, and
        /// other errors are only logged.
        /// </summary>
        public static void EditAppIDofLocation(string app_id)
        {
            try
            {
                string location_config_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + PathUtil.LocationConfigFile;
                if (!IsInsideLocationFolder(app_id, location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Edit App ID of Location error: Invalid application id: " + app_id);
                    return;
                }
                if (!File.Exists(location_config_file_path))
                {
                    return;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    return;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;

                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    // A child that is not an element makes this cast throw, and the catch logs it
                    // before anything is saved.
                    XmlElement xeLocation = (XmlElement)childNode;
                    xeLocation.SetAttribute("app_id", app_id);
                    xeLocation.SetAttribute("icon", "location_default");
                }
                xDoc.Save(location_config_file_path);
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]Edit App ID of Location error: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes one location in three steps. First the element is deleted and the config saved.
        /// Then the location's zone folder is removed. Last, players pointing at the location get
        /// empty app and location names through PlayerUtil.EditPlayersLocation. As in EditLocation,
        /// the input is returned whether or not a matching element was found.
        /// </summary>
        public static LocationInfor DeleteLocation(LocationInfor location_infor, LicenseInfo licenseInfo)
        {
            try
            {
                Logger.info("[LocationUtil]Delete Location");
                if (location_infor == null || string.IsNullOrEmpty(location_infor.AppID) || string.IsNullOrEmpty(location_infor.LocationID))
                {
                    Logger.severe("[LocationUtil]Delete Location error: Location Infor is null.");
                    return null;
                }
                string location_config_file_path = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + location_infor.AppID + @"\" + PathUtil.LocationDirPath + PathUtil.LocationConfigFile;
                if (!IsInsideLocationFolder(location_infor.AppID, location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Delete Location error: Invalid application id: " + location_infor.AppID);
                    return null;
                }
                if (!File.Exists(location_config_file_path))
                {
                    Logger.severe("[LocationUtil]Delete Location error: Location Config does not exist.");
                    return null;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_config_file_path);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]Delete Location error: Can not load location config file: " + location_config_file_path);
                    return null;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("locations");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("locations");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    XmlElement xeLocation = (XmlElement)childNode;
                    if (xeLocation != null && xeLocation.GetAttribute("id") == location_infor.LocationID)
                    {
                        // Removing a child while enumerating ChildNodes would disturb the
                        // iteration, so the loop breaks right after this match is handled.
                        xeLocations.RemoveChild(xeLocation);
                        xDoc.Save(location_config_file_path);
                        // Folder deletion errors are swallowed here, so a leftover folder neither
                        // stops the player update nor turns the result into null.
                        try
                        {
                            string location_playlist_folder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + location_infor.AppID + @"\" + PathUtil.LocationDirPath + location_infor.LocationID;
                            if (IsInsideLocationFolder(location_infor.AppID, location_playlist_folder))
                                FileUtil.DeleteFileByDirectory(location_playlist_folder);
                        }
                        catch { }
                        // The player update runs after the config save whatever happened to the
                        // folder.
                        ApplicationInfor applicationInfor = ApplicationUtil.GetApplication(location_infor.AppID);
                        if (applicationInfor != null)
                        {
                            PlayerUtil.EditPlayersLocation(applicationInfor.AppID, "", location_infor.LocationID, "", licenseInfo);
                        }
                        Logger.info("[LocationUtil]Delete Location successfully: " + location_infor.LocationID);
                        break;
                    }
                }

                return location_infor;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]Delete Location error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Makes the set of locations holding a content item in a zone match new_location_id_list.
        /// It reads the current set through PlaylistUtil.GetLocationsFromContent. It then adds the
        /// content to ids found only in the new list and removes it from ids found only in the
        /// current set. Example: current A,B and new B,C call Add for C and Remove for A, leaving B
        /// untouched. Empty ids in either list are skipped.
        /// </summary>
        public static void ControlContentInLocations(string app_id, string[] new_location_id_list, string zone_name, string content_id)
        {
            try
            {
                // An empty app id, zone name or content id returns without any change.
                if (string.IsNullOrEmpty(app_id) || string.IsNullOrEmpty(zone_name) || string.IsNullOrEmpty(content_id))
                    return;
                ArrayList location_id_list = PlaylistUtil.GetLocationsFromContent(app_id, zone_name, content_id);
                foreach (string location_id in new_location_id_list)
                {
                    if (!string.IsNullOrEmpty(location_id))
                    {
                        bool isNew = true;
                        foreach (string location_id_2 in location_id_list)
                        {
                            if (location_id == location_id_2)
                            {
                                isNew = false;
                                break;
                            }
                        }
                        // Duplicate ids in the new list do no harm, because AddContentIntoLocation
                        // returns early when the content is already listed.
                        if (isNew) AddContentIntoLocation(app_id, location_id, zone_name, content_id);
                    }
                }

                foreach (string location_id in location_id_list)
                {
                    if (!string.IsNullOrEmpty(location_id))
                    {
                        bool isRemove = true;
                        foreach (string location_id_2 in new_location_id_list)
                        {
                            if (location_id_2 == location_id)
                            {
                                isRemove = false;
                                break;
                            }
                        }
                        // The bool results of the add and remove calls are ignored, so a failing
                        // location neither stops the loop nor gets reported to the caller.
                        if (isRemove) RemoveContentOutofLocation(app_id, location_id, zone_name, content_id);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]ControlContentInLocations error: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the two control strings onto the remove and add operations and returns their
        /// result. Any other string returns false without touching a file. There is no try block
        /// here; the called methods catch their own exceptions.
        /// </summary>
        public static bool ControlContentInLocation(string control_type, string app_id, string location_id, string zone_name, string content_id)
        {
            switch (control_type)
            {
                case "select_content": return RemoveContentOutofLocation(app_id, location_id, zone_name, content_id);
                case "disselect_content": return AddContentIntoLocation(app_id, location_id, zone_name, content_id);
                default: return false;
            }
        }

        /// <summary>
        /// Records content_id in the location's zone file, creating the file when it is missing. It
        /// then asks PlaylistUtil.AddLocationIntoContent to record the reverse link, and that
        /// call's result becomes this method's result. If the id is already listed, true comes back
        /// without touching the playlist side, so repeated calls leave the file unchanged.
        /// </summary>
        public static bool AddContentIntoLocation(string app_id, string location_id, string zone_name, string content_id)
        {
            try
            {
                // The zone file is named after zone_name inside the location id's folder, so a
                // zone called main becomes main.xml there. Both ids and the zone name feed the
                // path, which is why the containment check follows.
                string location_zone_file = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + location_id + @"\" + zone_name + ".xml";
                if (!IsInsideLocationFolder(app_id, location_zone_file))
                {
                    Logger.severe("[LocationUtil]AddContentIntoLocation error: Invalid location zone file: " + location_zone_file);
                    return false;
                }
                if (!File.Exists(location_zone_file))
                {
                    if (!CreateLocationZoneFile(app_id, location_id, zone_name))
                        return false;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_zone_file);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]AddContentIntoLocation error: Can not load location zone file: " + location_zone_file);
                    return false;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("contents");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("contents");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                // The content id is treated as a set member: the loop only looks for an existing
                // entry before deciding to append.
                bool isNew = true;
                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    XmlElement xeLocation = (XmlElement)childNode;
                    if (xeLocation != null && xeLocation.GetAttribute("id") == content_id)
                    {
                        isNew = false;
                        break;
                    }
                }
                if (isNew)
                {
                    XmlElement xeLocation = xDoc.CreateElement("content");
                    xeLocation.SetAttribute("id", content_id);
                    xeLocations.AppendChild(xeLocation);
                    // The zone file is saved before the PlaylistUtil call, so if that call fails
                    // the content stays listed here while false is returned.
                    xDoc.Save(location_zone_file);
                    return PlaylistUtil.AddLocationIntoContent(app_id, location_id, zone_name, content_id);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]AddContentIntoLocation error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the location's subfolder if needed and writes a zone file holding only a
        /// declaration and an empty contents root, replacing any existing file of that name. The
        /// containment check covers zone_name too, so a zone name with path segments is rejected
        /// before anything is created.
        /// </summary>
        public static bool CreateLocationZoneFile(string app_id, string location_id, string zone_name)
        {
            try
            {
                string zone_file_folder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + location_id + @"\";
                if (!IsInsideLocationFolder(app_id, zone_file_folder + zone_name + ".xml"))
                {
                    Logger.severe("[LocationUtil]]Create Location zone file error: Invalid location zone file: " + app_id + " " + location_id + " " + zone_name);
                    return false;
                }
                if (!Directory.Exists(zone_file_folder))
                {
                    Directory.CreateDirectory(zone_file_folder);
                }
                string zone_file = zone_file_folder + zone_name + ".xml";
                FileUtil.DeleteFile(zone_file);
                XmlDocument xDoc = new XmlDocument();
                XmlNode xNodeInfo = xDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                xDoc.AppendChild(xNodeInfo);
                XmlElement xel = xDoc.CreateElement("contents");
                xDoc.AppendChild(xel);
                xDoc.Save(zone_file);
                Logger.info("[LocationUtil]Create Location zone file successfully: " + zone_file);
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]]Create Location zone file error: " + app_id + " " + location_id + " " + zone_name + ". " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes the first content element with this id, then saves and calls
        /// PlaylistUtil.RemoveLocationOutofContent even when the id was not listed. A missing zone
        /// file is created empty first, so a file is left behind either way. The PlaylistUtil
        /// call's result is returned.
        /// </summary>
        public static bool RemoveContentOutofLocation(string app_id, string location_id, string zone_name, string content_id)
        {
            try
            {
                string location_zone_file = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + location_id + @"\" + zone_name + ".xml";
                if (!IsInsideLocationFolder(app_id, location_zone_file))
                {
                    Logger.severe("[LocationUtil]RemoveContentOutofLocation error: Invalid location zone file: " + location_zone_file);
                    return false;
                }
                if (!File.Exists(location_zone_file))
                {
                    if (!CreateLocationZoneFile(app_id, location_id, zone_name)) return false;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_zone_file);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]RemoveContentOutofLocation error: Can not load location zone file: " + location_zone_file);
                    return false;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("contents");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("contents");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;
                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    XmlElement xeLocation = (XmlElement)childNode;
                    if (xeLocation != null && xeLocation.GetAttribute("id") == content_id)
                    {
                        // Breaking right after RemoveChild keeps the enumeration valid, and means
                        // only the first of any duplicate entries is removed.
                        xeLocations.RemoveChild(xeLocation);
                        break;
                    }
                }
                xDoc.Save(location_zone_file);
                return PlaylistUtil.RemoveLocationOutofContent(app_id, location_id, zone_name, content_id);
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]RemoveContentOutofLocation error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the content ids listed in a location's zone file, skipping elements whose id is
        /// empty. Reading has a side effect: a missing zone file and its folder are created, so an
        /// unknown location or zone yields an empty list rather than null.
        /// </summary>
        public static ArrayList GetContentFromLocation(string app_id, string location_id, string zone_name)
        {
            try
            {
                string location_zone_file = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + "app_" + app_id + @"\" + PathUtil.LocationDirPath + location_id + @"\" + zone_name + ".xml";
                if (!IsInsideLocationFolder(app_id, location_zone_file))
                {
                    Logger.severe("[LocationUtil]GetContentFromLocation error: Invalid location zone file: " + location_zone_file);
                    return null;
                }
                if (!File.Exists(location_zone_file))
                {
                    if (!CreateLocationZoneFile(app_id, location_id, zone_name)) return null;
                }
                // The list is filled in document order as the elements are read.
                ArrayList arr = new ArrayList();
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(location_zone_file);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]GetContentFromLocation error: Can not load location zone file: " + location_zone_file);
                    return null;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("contents");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("contents");
                    xDoc.AppendChild(xeLocations);
                }
                else
                {
                    xeLocations = (XmlElement)xNodeLocations;
                }
                foreach (XmlNode childNode in xeLocations.ChildNodes)
                {
                    XmlElement xeLocation = (XmlElement)childNode;
                    if (xeLocation != null && !string.IsNullOrEmpty(xeLocation.GetAttribute("id")))
                    {
                        arr.Add(xeLocation.GetAttribute("id"));
                    }
                }
                return arr;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]GetContentFromLocation error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Crops and scales an uploaded image into a new icon pair, registers the icon name, and
        /// stores it as the location's icon through EditLocation. The returned object is whatever
        /// EditLocation returns. Coordinates arrive as strings; int.Parse throws on anything that
        /// is not an integer, and the bare catch turns that into null with no log entry.
        /// </summary>
        public static LocationInfor EditLocationIcon(LocationInfor location_info, string image_path, string x, string y, string width, string height, LicenseInfo licenseInfo)
        {
            try
            {
                if (location_info == null || string.IsNullOrEmpty(location_info.AppID) || string.IsNullOrEmpty(location_info.LocationID))
                {
                    Logger.severe("[LocationUtil]]EditLocationIcon error: Location info is null");
                    return null;
                }
                string icon_name = DrawLocationIcon(image_path, int.Parse(x), int.Parse(y), int.Parse(width), int.Parse(height));
                if (string.IsNullOrEmpty(icon_name)) return null;
                if (AddIconIntoConfig(icon_name))
                    return null;
                // Only LocationIcon changes on the passed object. EditLocation then rewrites all
                // other attributes from its fields too, so those fields must already hold the
                // current values.
                location_info.LocationIcon = icon_name;
                return EditLocation(location_info, licenseInfo);
            }
            catch  
            {
                return null;
            }
        }

        /// <summary>
        /// Cuts the rectangle (x, y, width, height) out of the source image and draws it scaled
        /// into a 50 by 50 bitmap, saved as name.png. It then scales that bitmap to 24 by 24 and
        /// saves it as name_small.png in the same icon folder. The name is a fresh code from
        /// AppUtil.getRandomCode(6) and is the return value. Null means the source file was missing
        /// or drawing or saving failed.
        /// </summary>
        public static string DrawLocationIcon(string image_path, int x, int y, int width, int height)
        {
            try
            {
                if (!File.Exists(image_path))
                {
                    return null;
                }

                Image image = Image.FromFile(image_path);
                Bitmap new_bitmap = new Bitmap(50, 50);
                Graphics graphic = Graphics.FromImage(new_bitmap);
                graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphic.FillRectangle(new SolidBrush(Color.Transparent), 0, 0, new_bitmap.Width, new_bitmap.Height);
                // The source and destination sizes set the scale on each axis. A 200 by 100 crop
                // is shrunk by 4 horizontally and by 2 vertically, so non-square crops are
                // stretched to fill the square.
                Rectangle srcRect = new Rectangle(x, y, width, height); /// Source image rect
                Rectangle dstRect = new Rectangle(0, 0, 50, 50); /// Draw rect
                graphic.DrawImage(image, dstRect, srcRect, GraphicsUnit.Pixel);
                // Disposing the Image releases the lock that Image.FromFile keeps on the source
                // file.
                image.Dispose();
                graphic.Dispose();

                string icon_floder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.IconDirPath;
                if (!Directory.Exists(icon_floder))
                {
                    Directory.CreateDirectory(icon_floder);
                }
                string icon_name = AppUtil.getRandomCode(6);
                string icon_path = icon_floder + icon_name + ".png";
                new_bitmap.Save(icon_path);

                // The small icon is drawn from the 50 by 50 bitmap, not from the source, so both
                // sizes show the same crop.
                Bitmap new_bitmap_2 = new Bitmap(24, 24);
                graphic = Graphics.FromImage(new_bitmap_2);
                graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphic.FillRectangle(new SolidBrush(Color.Transparent), 0, 0, new_bitmap_2.Width, new_bitmap_2.Height);

                srcRect = new Rectangle(0, 0, 50, 50); /// Source image rect
                dstRect = new Rectangle(0, 0, 24, 24); /// Draw rect
                graphic.DrawImage(new_bitmap, dstRect, srcRect, GraphicsUnit.Pixel);
                string icon_path_2 = icon_floder + icon_name + "_small.png";
                new_bitmap_2.Save(icon_path_2);
                graphic.Dispose();

                // The large bitmap is disposed only after the small one has been drawn from it.
                new_bitmap.Dispose();
                new_bitmap_2.Dispose();

                return icon_name;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]DrawLocationIcon error " + image_path + " : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Ensures the icon folder and its config file exist, then appends an icon element carrying
        /// icon_name under the icons root and saves. No duplicate check is made, so registering the
        /// same name twice adds two elements.
        /// </summary>
        public static bool AddIconIntoConfig(string icon_name)
        {
            try
            {
                // Icons live in one folder under the instance root rather than under an
                // application, so icon names are shared by all applications.
                string icon_floder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.IconDirPath;
                if (!Directory.Exists(icon_floder))
                {
                    Directory.CreateDirectory(icon_floder);
                }
                string icon_config_file = icon_floder + PathUtil.IconConfigFile;
                if (!File.Exists(icon_config_file))
                {
                    if (!CreateIconConfigFile())
                        return false;
                }
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                xDoc.Load(icon_config_file);
                if (xDoc == null)
                {
                    Logger.severe("[LocationUtil]AddIconIntoConfig error: Can not load Icon config file: " + icon_config_file);
                    return false;
                }
                XmlNode xNodeLocations = xDoc.SelectSingleNode("icons");
                XmlElement xeLocations;
                if (xNodeLocations == null)
                {
                    xeLocations = xDoc.CreateElement("icons");
                    xDoc.AppendChild(xeLocations);
                }
                else
                    xeLocations = (XmlElement)xNodeLocations;

                XmlElement xeLocation = xDoc.CreateElement("icon");
                xeLocation.SetAttribute("id", icon_name);
                xeLocations.AppendChild(xeLocation);
                xDoc.Save(icon_config_file);
                return false;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]AddIconIntoConfig error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the icon folder if needed and writes a fresh icon config holding only a
        /// declaration and an empty icons root, deleting any existing file first. The path is
        /// derived exactly as in AddIconIntoConfig, so both methods touch the same file.
        /// </summary>
        public static bool CreateIconConfigFile()
        {
            try
            {
                string icon_floder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath + PathUtil.IconDirPath;
                if (!Directory.Exists(icon_floder))
                {
                    Directory.CreateDirectory(icon_floder);
                }
                string icon_config_file = icon_floder + PathUtil.IconConfigFile;
                FileUtil.DeleteFile(icon_config_file);
                XmlDocument xDoc = new XmlDocument();
                XmlNode xNodeInfo = xDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                xDoc.AppendChild(xNodeInfo);
                XmlElement xeLocations = xDoc.CreateElement("icons");
                xDoc.AppendChild(xeLocations);
                xDoc.Save(icon_config_file);
                Logger.info("[LocationUtil]Create Icon config file successfully: " + icon_config_file);
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[LocationUtil]]Create Icon config file error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs a two-step containment test. First, the application's location folder must lie
        /// under the instance folder, which rejects app ids whose .. segments lead out of it.
        /// Second, path must lie under that location folder, which rejects location ids, zone names
        /// or file names that lead out. Path.GetFullPath throws on malformed paths; every caller
        /// runs this inside its own try block, so such input ends as that caller's null, false or
        /// logged error.
        /// </summary>
        private static bool IsInsideLocationFolder(string app_id, string path)
        {
            // Both folders are built exactly like the paths the callers build, so the prefix
            // comparison lines up with them.
            string instance_folder = AppUtil.GetAppPath() + PathUtil.CustomApplicationDirPath + PathUtil.ApplicationInstanceDirPath;
            string location_folder = instance_folder + "app_" + app_id + @"\" + PathUtil.LocationDirPath;
            return IsPathInside(location_folder, instance_folder) && IsPathInside(path, location_folder);
        }

        /// <summary>
        /// Normalises both paths with Path.GetFullPath and tests the prefix with an ordinal
        /// comparison that ignores case. The base gets a trailing separator first so that a sibling
        /// sharing a prefix does not pass. With base C:\data\loc, the path C:\data\location\f.xml
        /// fails because it does not start with C:\data\loc\. For the same reason, the base folder
        /// itself, written without a trailing separator, does not count as inside. An empty base
        /// stands for the current directory.
        /// </summary>
        private static bool IsPathInside(string path, string base_folder)
        {
            string full_base = Path.GetFullPath(string.IsNullOrEmpty(base_folder) ? "." : base_folder);
            if (!full_base.EndsWith(Path.DirectorySeparatorChar.ToString()))
                full_base += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(full_base, StringComparison.OrdinalIgnoreCase);
        }

        #endregion Control
    }
}
