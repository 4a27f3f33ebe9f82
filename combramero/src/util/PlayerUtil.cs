/*
 * Keeps the records of display players in XML files under the application folder. A player list
 * file has one element per player, with the player's details held as attributes. Each player also
 * has a settings file named by its ID. This machine's player, with ID "local", has a file of its
 * own whose settings are child elements of its single root. Each public method loads a file,
 * changes it in memory and saves it whole, so nothing is cached between calls. Requests for
 * "local" go to methods that rebuild its file through CreateLocalPlayer, and failures reach
 * callers as null, false or an unchanged list.
 */
using System;
using System.IO;

using System.Xml;
using System.Collections;

using com.bramero.objects;
using com.bramero.logging;

namespace com.bramero.util
{
    /// <summary>
    /// Holds only static methods and no state. Each call works from what is on disk at that moment,
    /// and every file path is rebuilt from AppUtil.GetAppPath and the PathUtil names each time.
    /// </summary>
    public class PlayerUtil
    {
        #region Public Methods

        /// <summary>
        /// Control Player
        /// </summary>
        /// <param name="control_type"></param>
        /// <param name="player_info"></param>
        /// <param name="licenseInfo"></param>
        /// <returns></returns>
        public static PlayerInfor ControlPlayer(string control_type, PlayerInfor player_info, LicenseInfo licenseInfo)
        {
            try
            {
                // Dispatches on the exact, case-sensitive command text. For example, "new_player"
                // creates the record and returns the same object with its new PlayerID filled in.
                // Any other text, such as "New_Player", returns null just as a failure does, so a
                // null result alone doesn't tell an unknown command from a failed one.
                switch (control_type)
                {
                    case "new_player":
                        return CreatePlayer(player_info, licenseInfo);
                    case "edit_player":
                        return EditPlayer(player_info, licenseInfo);
                    case "delete_player":
                        // Deleting needs no license data, because the record is matched by
                        // PlayerID alone.
                        return DeletePlayer(player_info);
                    default:
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region Application CRUD
        /// <summary>
        /// Returns the lowest free eight-digit ID, counting from 1. With stored IDs "00000001" and
        /// "00000003", i=1 gives "00000001", which is taken, then i=2 gives "00000002", which is
        /// free and returned, so gaps left by deleted players are reused. A missing player list
        /// file makes GetPlayerList return null, so "00000001" is returned at once. If all 999,999
        /// candidates are taken, the method returns null.
        /// </summary>
        public static string CreatePlayerID()
        {
            try
            {
                ArrayList player_list = GetPlayerList();
                bool flag = true;

                // Each candidate is compared with every player in the list, so the cost grows with
                // the number of players times the position of the first free number.
                for (int i = 1; i < 1000000; i++)
                {
                    flag = true;
                    // Format "D8" pads with leading zeros to eight digits, so 42 becomes
                    // "00000042". IDs are stored as these strings, so the test below is plain
                    // string equality.
                    string player_id = i.ToString("D8");

                    if (player_list != null)
                    {
                        foreach (PlayerInfor player_info in player_list)
                        {
                            // Null entries, which appear where GetPlayerFromXMLNode failed, are
                            // skipped and do not count as holding an ID.
                            if (player_info != null && player_info.PlayerID == player_id)
                            {
                                flag = false;
                            }
                        }
                    }

                    if (flag)
                    {
                        return player_id;
                    }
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
        /// Adds a remote player to the player list file and writes its own settings file with
        /// defaults. The caller's object is changed in place and returned: it gets the new PlayerID
        /// and, for a local player, this machine's name and MAC address. Null input or an empty
        /// name returns null before anything is written.
        /// </summary>
        public static PlayerInfor CreatePlayer(PlayerInfor player_info, LicenseInfo licenseInfo)
        {
            try
            {
                Logger.info("[PlayerUtil]Create Player");

                if (player_info == null || string.IsNullOrEmpty(player_info.PlayerName))
                {
                    Logger.severe("[PlayerUtil]CreatePlayer - Create Player error: Player Infor is null.");
                    return null;
                }

                // The ID is chosen before the file checks below, so the scan in CreatePlayerID
                // sees the player list file as it is now. If that file does not exist yet, the
                // first ID is chosen.
                string player_id = CreatePlayerID();
                player_info.PlayerID = player_id;

                // The player directory has to exist before CreatePlayerConfigFile runs, because
                // that method saves into it without creating it.
                string player_file_path = AppUtil.GetAppPath() + PathUtil.PlayerDirPath;
                if (!Directory.Exists(player_file_path))
                {
                    Directory.CreateDirectory(player_file_path);
                }

                // Only a missing file is created here; an existing one is kept with its players.
                string player_config_file = player_file_path + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    CreatePlayerConfigFile();
                }


                // Checked again because CreatePlayerConfigFile reports failure through its return
                // value and the log, not through an exception.
                if (!File.Exists(player_config_file))
                {
                    Logger.severe("[PlayerUtil]CreatePlayer - Create Player error: Player config file does not exist.");
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]CreatePlayer - Create Player error: Can not load player config file.");
                    return null;
                }


                // The root is looked up by name at the top of the document. If no "players"
                // element is there, one is created and appended so the new player still has a
                // parent.
                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }

                //Set MachineID and ComputerName for Local Player
                if (player_info.LocalPlayer == "true")
                {
                    // LocalPlayer is compared with the text "true", so any other value, including
                    // "True", keeps the computer name and machine ID the caller supplied.
                    player_info.ComputerName = AppUtil.getComputerName();
                    player_info.MachineID = AppUtil.getMACAddress();
                }

                //Create new player
                XmlElement elementNew = xmlDoc.CreateElement("player");
                // These attributes are the ones GetPlayerFromXMLNode reads back. "local" and
                // "display_status" are not set on creation, so a new record reads them as empty
                // strings. EditPlayer later writes both, and EditPlayersConnection writes
                // "display_status".
                elementNew.SetAttribute("machine_id", player_info.MachineID);
                elementNew.SetAttribute("id", player_info.PlayerID);
                elementNew.SetAttribute("name", player_info.PlayerName);
                elementNew.SetAttribute("desc", player_info.Description);

                elementNew.SetAttribute("computer_name", player_info.ComputerName);
                elementNew.SetAttribute("ip", player_info.IPAddress);
                elementNew.SetAttribute("port", player_info.Port);
                elementNew.SetAttribute("passcode", "bramero");
                // The publish time starts blank. Of the methods here, only EditPlayer later sets
                // it, copying it from the caller's object.
                elementNew.SetAttribute("last_publish_time", "");
                elementNew.SetAttribute("last_broadcast_time", player_info.LastBroadCastTime);
                elementNew.SetAttribute("version", player_info.CurrentVersion);
                elementNew.SetAttribute("activated", player_info.Activated);
                elementNew.SetAttribute("activate_key", player_info.ActivateKey);
                elementNew.SetAttribute("application_id", player_info.ApplicationID);
                elementNew.SetAttribute("application_name", player_info.ApplicationName);
                elementNew.SetAttribute("location_id", player_info.LocationID);
                elementNew.SetAttribute("location_name", player_info.LocationName);
                elementRoot.AppendChild(elementNew);

                // The player list file is saved before the settings file is written, so if that
                // second step fails the player stays registered. The settings file gets defaults
                // in PlayerConfigInfor's constructor order: video mode "wpf", top-most and
                // external scroller on, a fixed power-off schedule, mouse layer off with timeout
                // 120, serial port COM1, blank serial type, blank start, stop and daily schedule,
                // cursor hidden and internet access off.
                xmlDoc.Save(player_config_file);



                //Create new player config file
                CreateSinglePlayerConfigFile(new PlayerConfigInfor(player_info.PlayerID,
                    "wpf", "true", "true", 
                    "REBOOT;0300;Mon,Tue,Wed,Thu,Fri,Sat,Sun", "false", "120", 
                    "", "COM1", "", "", 
                    "", "false",
                    "false", "http://www.bramero.net"), licenseInfo);

                return player_info;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]CreatePlayer - Create Player error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes an empty player list file: an XML declaration followed by an empty "players"
        /// root. Any existing file at that path is overwritten, so CreatePlayer calls this only
        /// when the file is missing. The directory is not created here; CreatePlayer creates it
        /// first.
        /// </summary>
        public static bool CreatePlayerConfigFile()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

                //Create root element
                XmlElement elementRoot = xmlDoc.CreateElement("players");
                xmlDoc.AppendChild(elementRoot);


                string player_file_path = AppUtil.GetAppPath() + PathUtil.PlayerDirPath;
                string player_config_file = player_file_path + PathUtil.PlayerConfigFile;

                xmlDoc.Save(player_config_file);

                Logger.info("[PlayerUtil]Create Player Config File successfully.");

                return true;

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]Create Player Config File error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes one player's settings as child elements of a "player_configs" root. The file is
        /// named after the player ID in the player directory and replaces any earlier file. The
        /// element names match those GetPlayerConfigInforFromChildXMLNode looks up, so a saved
        /// value reads back unchanged. For ID "local", the settings go into the local player's file
        /// through EditLocalPlayerConfig, which keeps that file's attributes.
        /// </summary>
        public static bool CreateSinglePlayerConfigFile(PlayerConfigInfor player_config_infor, LicenseInfo licenseInfo)
        {
            try
            {
                // An empty ID is refused; it would otherwise produce a file name of just ".xml".
                if (player_config_infor == null || string.IsNullOrEmpty(player_config_infor.PlayerID))
                {
                    Logger.severe("[PlayerUtil]Create Single Player Config File error: infor is null");
                    return false;
                }

                if (player_config_infor.PlayerID == "local")
                {
                    return EditLocalPlayerConfig(player_config_infor, licenseInfo);
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

                //Create root element
                XmlElement elementRoot = xmlDoc.CreateElement("player_configs");
                xmlDoc.AppendChild(elementRoot);

                //Create child elements
                //video_mode
                XmlElement elementVideoMode = xmlDoc.CreateElement("video_mode");
                elementVideoMode.InnerText = player_config_infor.VideoMode;
                elementRoot.AppendChild(elementVideoMode);

                //top_most
                XmlElement elementTopMost = xmlDoc.CreateElement("top_most");
                elementTopMost.InnerText = player_config_infor.TopMost;
                elementRoot.AppendChild(elementTopMost);

                //external_scroller
                XmlElement elementExtScroller = xmlDoc.CreateElement("external_scroller");
                elementExtScroller.InnerText = player_config_infor.ExternalScroller;
                elementRoot.AppendChild(elementExtScroller);

                //system_poweroff_schedule
                XmlElement elementPowerOff = xmlDoc.CreateElement("system_poweroff_schedule");
                elementPowerOff.InnerText = player_config_infor.PowerOff;
                elementRoot.AppendChild(elementPowerOff);

                //mouse_click_event_layer
                XmlElement elementInteractive = xmlDoc.CreateElement("mouse_click_event_layer");
                elementInteractive.InnerText = player_config_infor.Interactive;
                elementRoot.AppendChild(elementInteractive);

                //event_layer_timeout_interval
                XmlElement elementInteractiveTimeout = xmlDoc.CreateElement("event_layer_timeout_interval");
                elementInteractiveTimeout.InnerText = player_config_infor.InteractiveTimeout;
                elementRoot.AppendChild(elementInteractiveTimeout);

                //rs232Port
                XmlElement elementRS232Port = xmlDoc.CreateElement("rs232Port");
                elementRS232Port.InnerText = player_config_infor.RS232Port;
                elementRoot.AppendChild(elementRS232Port);

                //rs232Type
                XmlElement elementRS232Type = xmlDoc.CreateElement("rs232Type");
                elementRS232Type.InnerText = player_config_infor.RS232Type;
                elementRoot.AppendChild(elementRS232Type);

                //playerStartTime
                XmlElement elementPlayerStartTime = xmlDoc.CreateElement("player_start_time");
                elementPlayerStartTime.InnerText = player_config_infor.StartTime;
                elementRoot.AppendChild(elementPlayerStartTime);

                //playerStopTime
                XmlElement elementPlayerStopTime = xmlDoc.CreateElement("player_stop_time");
                elementPlayerStopTime.InnerText = player_config_infor.StopTime;
                elementRoot.AppendChild(elementPlayerStopTime);

                //dailySchedule
                XmlElement elementDailySchedule = xmlDoc.CreateElement("daily_schedule");
                elementDailySchedule.InnerText = player_config_infor.DailySchedule;
                elementRoot.AppendChild(elementDailySchedule);

                //show_cursor
                XmlElement elementShowCursor = xmlDoc.CreateElement("show_cursor");
                elementShowCursor.InnerText = player_config_infor.ShowCursor;
                elementRoot.AppendChild(elementShowCursor);

                //production internet_access
                XmlElement element_production_internet_access = xmlDoc.CreateElement("internet_access");
                element_production_internet_access.InnerText = player_config_infor.InternetAccess;
                elementRoot.AppendChild(element_production_internet_access);

                //production internet_url
                XmlElement element_production_internet_url = xmlDoc.CreateElement("internet_url");
                element_production_internet_url.InnerText = player_config_infor.InternetURL;
                elementRoot.AppendChild(element_production_internet_url);


                //Save player config file
                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + player_config_infor.PlayerID + ".xml";
                // The old file is deleted first and the new document saved in its place. If the
                // save throws, the player has no settings file, and GetPlayerConfigFromFile
                // returns null for it.
                FileUtil.DeleteFile(player_config_file);
                xmlDoc.Save(player_config_file);


                Logger.fine("[PlayerUtil]Create Single Player Config File successfully.");

                return true;

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]Create Single Player Config File error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the local player's file from scratch on every call: the old file is deleted,
        /// then a single "player" root is filled and saved. Fixed attributes give ID "local", the
        /// loopback address and port 2020. Machine ID and computer name are read from this machine
        /// at write time, the version comes from the local player executable when it exists, and
        /// activation comes from the license check. The remaining attributes and the settings
        /// children come from player_info, whose ConfigInfor is set to defaults in place when it is
        /// null.
        /// </summary>
        public static void CreateLocalPlayer(PlayerInfor player_info, LicenseInfo licenseInfo)
        {
            try
            {
                Logger.fine("[PlayerUtil]Create Local Player");
                            
                if (player_info == null)
                {
                    // A null argument is replaced by a record of 19 empty strings, so each
                    // attribute copied below is written empty instead of throwing.
                    player_info = new PlayerInfor(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                        string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                }

                
                //player file
                string local_player_config_path = AppUtil.GetAppPath() + PathUtil.ConfigDirPath;
                string local_player_config_file = local_player_config_path + PathUtil.LocalPlayerConfigFile;
                // The file is deleted before the new document is built. If a later step throws,
                // the catch below only logs, and no local player file exists until the next
                // successful call; GetLocalPlayer returns null meanwhile.
                FileUtil.DeleteFile(local_player_config_file);


                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

               
                XmlElement elementRoot = xmlDoc.CreateElement("player");
                xmlDoc.AppendChild(elementRoot);


                //Create attributes
                elementRoot.SetAttribute("id", "local");
                elementRoot.SetAttribute("machine_id", AppUtil.getMACAddress());
                elementRoot.SetAttribute("name", "Local Player");
                elementRoot.SetAttribute("desc", "Local Player");
                elementRoot.SetAttribute("computer_name", AppUtil.getComputerName()); 
                elementRoot.SetAttribute("ip", "127.0.0.1");
                elementRoot.SetAttribute("port", "2020");
                elementRoot.SetAttribute("passcode", "bramero"); 
                elementRoot.SetAttribute("last_publish_time", player_info.LastPublishTime);
                elementRoot.SetAttribute("last_broadcast_time", player_info.LastBroadCastTime);
                
                //Get local player's version
                if (AppUtil.CheckLocalPlayerExist())
                {
                    // The version is the executable's version as text. CheckLocalPlayerModified
                    // builds the same text and compares it with this stored value, so both must be
                    // produced the same way.
                    elementRoot.SetAttribute("version", AppUtil.GetCurrentVersion(AppUtil.GetLocalPlayerFolderPath() + "sBramero.exe").ToString());
                }
                else
                {
                    elementRoot.SetAttribute("version", "");
                }
                            
                //Check Activation Key
                LicenseInfo local_license = LicenseUtil.CheckLicenseWithActivateKey(0, licenseInfo);
                // The "activated" attribute comes from the license check at write time, not from
                // player_info. A non-null result from CheckLicenseWithActivateKey called with 0
                // gives "true", and null gives "false".
                if (local_license != null)
                {
                    elementRoot.SetAttribute("activated", "true");
                }
                else
                {
                    elementRoot.SetAttribute("activated", "false");
                }
                                
                // The key is taken from player_info. When that object came from GetLocalPlayer, it
                // holds the key read through RegisterUtil, which is what CheckLocalPlayerModified
                // compares against later.
                elementRoot.SetAttribute("activate_key", player_info.ActivateKey);
                
                
                elementRoot.SetAttribute("application_id", player_info.ApplicationID);
                elementRoot.SetAttribute("application_name", player_info.ApplicationName);
                elementRoot.SetAttribute("location_id", player_info.LocationID);
                elementRoot.SetAttribute("location_name", player_info.LocationName);
                // EditPlayer writes "false" here for records in the player list file, so this
                // attribute tells the local record from the others.
                elementRoot.SetAttribute("local", "true");
                elementRoot.SetAttribute("display_status", player_info.DisplayStatus);
                
                
                //Create child
                if (player_info.ConfigInfor == null)
                {
                    // These defaults differ from CreatePlayer's: top-most stays off and the
                    // power-off schedule is empty, while the external scroller is still on.
                    player_info.ConfigInfor = new PlayerConfigInfor("local", "wpf",
                        "false", "true",
                        "", "false",
                        "120", 
                        "", "COM1",
                        "",
                        "", "", "false",
                        "false", "http://www.bramero.net");
                }

                //video_mode
                XmlElement elementVideoMode = xmlDoc.CreateElement("video_mode");
                // Settings are written as children of the same root that holds the attributes,
                // which is why GetLocalPlayer reads both from one element.
                elementVideoMode.InnerText = player_info.ConfigInfor.VideoMode;
                elementRoot.AppendChild(elementVideoMode);

                //top_most
                XmlElement elementTopMost = xmlDoc.CreateElement("top_most");
                elementTopMost.InnerText = player_info.ConfigInfor.TopMost;
                elementRoot.AppendChild(elementTopMost);

                //external_scroller
                XmlElement elementExtScroller = xmlDoc.CreateElement("external_scroller");
                elementExtScroller.InnerText = player_info.ConfigInfor.ExternalScroller;
                elementRoot.AppendChild(elementExtScroller);

                //system_poweroff_schedule
                XmlElement elementPowerOff = xmlDoc.CreateElement("system_poweroff_schedule");
                elementPowerOff.InnerText = player_info.ConfigInfor.PowerOff;
                elementRoot.AppendChild(elementPowerOff);

                //mouse_click_event_layer
                XmlElement elementInteractive = xmlDoc.CreateElement("mouse_click_event_layer");
                elementInteractive.InnerText = player_info.ConfigInfor.Interactive;
                elementRoot.AppendChild(elementInteractive);

                //event_layer_timeout_interval
                XmlElement elementInteractiveTimeout = xmlDoc.CreateElement("event_layer_timeout_interval");
                elementInteractiveTimeout.InnerText = player_info.ConfigInfor.InteractiveTimeout;
                elementRoot.AppendChild(elementInteractiveTimeout);

                //rs232Port
                XmlElement elementRS232Port = xmlDoc.CreateElement("rs232Port");
                elementRS232Port.InnerText = player_info.ConfigInfor.RS232Port;
                elementRoot.AppendChild(elementRS232Port);

                //rs232Type
                XmlElement elementRS232Type = xmlDoc.CreateElement("rs232Type");
                elementRS232Type.InnerText = player_info.ConfigInfor.RS232Type;
                elementRoot.AppendChild(elementRS232Type);

                //playerStartTime
                XmlElement elementPlayerStartTime = xmlDoc.CreateElement("player_start_time");
                elementPlayerStartTime.InnerText = player_info.ConfigInfor.StartTime;
                elementRoot.AppendChild(elementPlayerStartTime);

                //playerStopTime
                XmlElement elementPlayerStopTime = xmlDoc.CreateElement("player_stop_time");
                elementPlayerStopTime.InnerText = player_info.ConfigInfor.StopTime;
                elementRoot.AppendChild(elementPlayerStopTime);

                //dailySchedule
                XmlElement elementDailySchedule = xmlDoc.CreateElement("daily_schedule");
                elementDailySchedule.InnerText = player_info.ConfigInfor.DailySchedule;
                elementRoot.AppendChild(elementDailySchedule);

                //show_cursor
                XmlElement elementShowCursor = xmlDoc.CreateElement("show_cursor");
                elementShowCursor.InnerText = player_info.ConfigInfor.ShowCursor;
                elementRoot.AppendChild(elementShowCursor);


                //production internet_access
                XmlElement element_production_internet_access = xmlDoc.CreateElement("internet_access");
                element_production_internet_access.InnerText = player_info.ConfigInfor.InternetAccess;
                elementRoot.AppendChild(element_production_internet_access);


                //production internet_url
                XmlElement element_production_internet_url = xmlDoc.CreateElement("internet_url");
                element_production_internet_url.InnerText = player_info.ConfigInfor.InternetURL;
                elementRoot.AppendChild(element_production_internet_url);


                //Save into file
                xmlDoc.Save(local_player_config_file);
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]EditPlayer - Edit Player error: " + ex.Message);
            }
        }

        /// <summary>
        /// Updates an existing record, found by its "id" attribute, and overwrites every stored
        /// attribute with the caller's values, so fields left empty in player_info become empty in
        /// the file. A missing file, null input or an empty name returns null. An unknown ID leaves
        /// the file unsaved but still returns player_info, so a non-null result does not prove a
        /// match.
        /// </summary>
        public static PlayerInfor EditPlayer(PlayerInfor player_info, LicenseInfo licenseInfo)
        {
            try
            {
                Logger.info("[PlayerUtil]Edit Player");

                // Even an edit needs a non-empty name, so clearing the name is refused as if no
                // player had been given.
                if (player_info == null || string.IsNullOrEmpty(player_info.PlayerName))
                {
                    Logger.severe("[PlayerUtil]EditPlayer - Edit Player error: Player Infor is null.");
                    return null;
                }

                // The local player is not kept in the player list file. EditLocalPlayer rewrites
                // its own file and keeps the settings already stored there.
                if (player_info.PlayerID == "local")
                {
                    return EditLocalPlayer(player_info, licenseInfo);
                }

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    Logger.severe("[PlayerUtil]EditPlayer - Edit Player error: Player config file does not exist.");
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]EditPlayer - Edit Player error: Can not load player config file.");
                    return null;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                // Each child of the root is cast to XmlElement. A child of another node type, such
                // as an XML comment, makes the cast throw, and the method returns null through the
                // catch.
                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;
                    string id = element.GetAttribute("id");

                    if (id == player_info.PlayerID)
                    {
                        element.SetAttribute("machine_id", player_info.MachineID);
                        element.SetAttribute("name", player_info.PlayerName);
                        element.SetAttribute("desc", player_info.Description);

                        element.SetAttribute("computer_name", player_info.ComputerName);
                        element.SetAttribute("ip", player_info.IPAddress);
                        element.SetAttribute("port", player_info.Port);
                        // The passcode is copied from the caller here, whereas CreatePlayer writes
                        // a fixed value.
                        element.SetAttribute("passcode", player_info.Passcode);
                        element.SetAttribute("last_publish_time", player_info.LastPublishTime);
                        element.SetAttribute("last_broadcast_time", player_info.LastBroadCastTime);



                        element.SetAttribute("version", player_info.CurrentVersion);
                        element.SetAttribute("activated", player_info.Activated);
                        element.SetAttribute("activate_key", player_info.ActivateKey);



                        element.SetAttribute("application_id", player_info.ApplicationID);
                        element.SetAttribute("application_name", player_info.ApplicationName);
                        element.SetAttribute("location_id", player_info.LocationID);
                        element.SetAttribute("location_name", player_info.LocationName);
                        element.SetAttribute("version", player_info.CurrentVersion);

                        // The edited record is always marked as not local, because requests for
                        // the local ID were sent elsewhere above.
                        element.SetAttribute("local", "false");
                        element.SetAttribute("display_status", player_info.DisplayStatus);

                        // The save happens right after the first match, and the break ends the
                        // scan, so a later record with the same ID is left unchanged.
                        xmlDoc.Save(player_config_file);

                        break;
                    }
                }


                return player_info;

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]EditPlayer - Edit Player error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sets the application and location on each listed player. player_ids is split on '|': for
        /// example, "00000002|local|00000005" updates records 00000002 and 00000005 in the player
        /// list file and, because it contains "local", also rewrites the local player's file. An
        /// empty application or location ID returns false, while an empty player_ids returns true
        /// with nothing changed. Names may be empty and are written as given.
        /// </summary>
        public static bool AssignLocationToPlayers(string app_id, string app_name, string location_id,  string location_name, string player_ids, LicenseInfo licenseInfo)
        {
            try
            {
                Logger.info("[PlayerUtil]Assign Location To Players");

                if (string.IsNullOrEmpty(app_id) || string.IsNullOrEmpty(location_id))
                {
                    Logger.severe("[PlayerUtil]AssignLocationToPlayers error: Infor is null.");
                    return false;
                }

                if (string.IsNullOrEmpty(player_ids))
                {
                    return true;
                }

                string[] player_id_list = player_ids.Split('|');
                if (player_id_list == null || player_id_list.Length == 0)
                {
                    return true;
                }

                // The local player is handled first and on its own; the break only ends the search
                // for "local". If the player list file turns out to be missing, the local change
                // has already been made even though false is returned.
                foreach (string player_id in player_id_list)
                {
                    if (player_id == "local")
                    {
                        AssainLocationToLocalPlayer(app_id, app_name, location_id, location_name, licenseInfo);
                        break;
                    }
                }

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    Logger.severe("[PlayerUtil]AssignLocationToPlayers error: Player config file does not exist.");
                    return false;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]AssignLocationToPlayers error: Can not load player config file.");
                    return false;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                // Every record in the file is checked against the ID list. A record is updated at
                // most once, and listed IDs with no record are ignored.
                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;
                    bool found_flag = false;

                    string id = element.GetAttribute("id");
                    foreach (string player_id in player_id_list)
                    {
                        if (player_id == id)
                        {
                            found_flag = true;
                            break;

                        }
                    }

                    if (found_flag)
                    {
                        element.SetAttribute("application_id", app_id);
                        element.SetAttribute("application_name", app_name);
                        element.SetAttribute("location_id", location_id);
                        element.SetAttribute("location_name", location_name);
                    }
                }

                // Saved even when no record matched, in which case the file is rewritten
                // unchanged.
                xmlDoc.Save(player_config_file);

                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]AssignLocationToPlayers error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Merges players found by broadcast into the player list file, matching records by machine
        /// ID rather than player ID. On a match, the record's connection, version, activation and
        /// display status are overwritten, and that entry is removed from the caller's list. The
        /// list then holds only broadcast players with no record: a list of three where two machine
        /// IDs are stored comes back with one. On an early return or an error, the list is returned
        /// as it stands, possibly already partly reduced.
        /// </summary>
        public static ArrayList EditPlayersConnection(ArrayList player_list)
        {
            try
            {
                Logger.fine("[PlayerUtil]Edit Players by broadcasting");

                if (player_list == null || player_list.Count == 0)
                {
                    return player_list;
                }

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    return player_list;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    return player_list;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;

                    string machine_id = element.GetAttribute("machine_id");

                    // Removing the matched entry means one broadcast entry updates at most one
                    // record, so if two records share a machine ID, only the first in file order
                    // is refreshed. The break right after RemoveAt stops the loop from stepping
                    // over the shortened list.
                    for (int i = 0; i < player_list.Count; i++)
                    {
                        PlayerInfor player_in_list = player_list[i] as PlayerInfor;

                        // A record without a "machine_id" attribute reads as an empty string, so
                        // it matches an entry whose MachineID is an empty string but not one whose
                        // MachineID is null.
                        if (player_in_list != null && machine_id == player_in_list.MachineID)
                        {

                            element.SetAttribute("computer_name", player_in_list.ComputerName);
                            element.SetAttribute("ip", player_in_list.IPAddress);
                            element.SetAttribute("port", player_in_list.Port);
                            element.SetAttribute("last_broadcast_time", player_in_list.LastBroadCastTime);
                            element.SetAttribute("version", player_in_list.CurrentVersion);
                            element.SetAttribute("activated", player_in_list.Activated);
                            element.SetAttribute("activate_key", player_in_list.ActivateKey);
                            element.SetAttribute("display_status", player_in_list.DisplayStatus);
                            player_list.RemoveAt(i);

                            break;
                        }
                    }   
                }

                // Saved even when nothing matched, which rewrites the file unchanged.
                xmlDoc.Save(player_config_file);

                return player_list;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]EditPlayersConnection error: " + ex.Message);
                return player_list;
            }
        }


        //Application Name Changed
        public static void EditPlayersApplication(string app_id, string app_name, LicenseInfo licenseInfo)
        {
            // Passes a change of application on to every player assigned to app_id, starting with
            // the local one. A non-empty app_name renames the application on those records, while
            // an empty or null app_name clears application and location, leaving them unassigned.
            // Records assigned to other applications are untouched, and licenseInfo is used only
            // for the local rewrite.
            try
            {
                //Local Player
                EditLocalPlayerApplication(app_id, app_name, licenseInfo);


                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                // The local player is updated before this check, so it changes even when the
                // player list file does not exist.
                if (!File.Exists(player_config_file))
                {
                    return;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    return;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;

                    string element_app_id = element.GetAttribute("application_id");
                    // Matching uses the stored application ID. A null app_id matches nothing,
                    // because GetAttribute returns an empty string and never null. An empty app_id
                    // matches every unassigned record.
                    if (element_app_id == app_id)
                    {
                        if (string.IsNullOrEmpty(app_name))
                        {
                            element.SetAttribute("application_id", "");
                            element.SetAttribute("application_name", "");
                            element.SetAttribute("location_id", "");
                            element.SetAttribute("location_name", "");
                        }
                        else
                        {
                            element.SetAttribute("application_name", app_name);
                        }

                    }
                }

                xmlDoc.Save(player_config_file);
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]EditPlayersApplication error: " + ex.Message);
            }
        }


        //Application Name and Location Name Changed
        public static void EditPlayersLocation(string app_id, string app_name, string location_id, string location_name, LicenseInfo licenseInfo)
        {
            // Works like EditPlayersApplication but narrowed to one location: a record must carry
            // both app_id and location_id to be touched. If either new name is empty, all four
            // fields are cleared; otherwise both names are rewritten and the IDs kept. For
            // example, renaming location L2 of app A1 to "Shop" sets location_name "Shop" only on
            // records holding both A1 and L2.
            try
            {
                //Local Player
                EditLocalPlayerLocation(app_id, app_name, location_id, location_name, licenseInfo);

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    return;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    return;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;

                    string element_app_id = element.GetAttribute("application_id");
                    string element_location_id = element.GetAttribute("location_id");

                    if (element_app_id == app_id && element_location_id == location_id)
                    {
                        if (string.IsNullOrEmpty(app_name) || string.IsNullOrEmpty(location_name))
                        {
                            element.SetAttribute("application_id", "");
                            element.SetAttribute("application_name", "");
                            element.SetAttribute("location_id", "");
                            element.SetAttribute("location_name", "");
                        }
                        else
                        {
                            element.SetAttribute("application_name", app_name);
                            element.SetAttribute("location_name", location_name);
                        }

                    }
                }

                xmlDoc.Save(player_config_file);
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]EditPlayersApplication error: " + ex.Message);
            }
        }





        /// <summary>
        /// Saves edits to the local player while keeping the settings already in its file. The
        /// stored ConfigInfor replaces whatever the caller set, then the whole file is rebuilt from
        /// player_info. With no local file, the caller's ConfigInfor stays, and CreateLocalPlayer
        /// fills in defaults if it is null. Returns the same object, or null if something throws
        /// here, such as a null player_info when a file exists.
        /// </summary>
        public static PlayerInfor EditLocalPlayer(PlayerInfor player_info, LicenseInfo licenseInfo)
        {
            try
            {
                // Only the settings are taken from the file; all attributes come from the caller.
                PlayerInfor server_player_info = GetLocalPlayer();
                if (server_player_info != null)
                {
                    player_info.ConfigInfor = server_player_info.ConfigInfor;
                }

                CreateLocalPlayer(player_info, licenseInfo);

                return player_info;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The counterpart of EditLocalPlayer: it keeps the attributes read from the local file and
        /// replaces only the settings. Without a file, a blank record is used, so every attribute
        /// except the fixed ones and activation is written empty. CreateLocalPlayer logs its own
        /// failures without rethrowing, so a failed write still returns true here.
        /// </summary>
        public static bool EditLocalPlayerConfig(PlayerConfigInfor player_config_infor, LicenseInfo licenseInfo)
        {
            try
            {
                PlayerInfor player_info = GetLocalPlayer();
                if (player_info == null)
                {
                    player_info = new PlayerInfor(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                          string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                
                }
                // The given settings replace whatever the file had. Their ID field is not checked,
                // and CreateLocalPlayer writes the ID "local" in any case.
                player_info.ConfigInfor = player_config_infor;
                CreateLocalPlayer(player_info, licenseInfo);

                return true;
            }
            catch
            {
                return false;
            }
        }

        //Application Name Changed
        public static void EditLocalPlayerApplication(string app_id, string app_name, LicenseInfo licenseInfo)
        {
            // Rewrites the local file only when it exists and its application ID equals app_id. An
            // empty app_name clears application and location; otherwise only the application name
            // changes. Exceptions are swallowed, so the caller gets no sign of failure.
            try
            {
                PlayerInfor player_info = GetLocalPlayer();

                if (player_info != null && player_info.ApplicationID == app_id)
                {
                    if (string.IsNullOrEmpty(app_name))
                    {
                        player_info.ApplicationName = string.Empty;
                        player_info.ApplicationID = string.Empty;
                        player_info.LocationName = string.Empty;
                        player_info.LocationID = string.Empty;
                    }
                    else
                    {
                        player_info.ApplicationName = app_name;
                    }

                    CreateLocalPlayer(player_info, licenseInfo);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Assigns the application and location to the local player without checking its current
        /// assignment, starting from a blank record if there is no local file, then rebuilds the
        /// file. Exceptions are swallowed.
        /// </summary>
        public static void AssainLocationToLocalPlayer(string app_id, string app_name, string location_id, string location_name, LicenseInfo licenseInfo)
        {
            try
            {
                PlayerInfor player_info = GetLocalPlayer();

                if (player_info == null)
                {
                    player_info = new PlayerInfor(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                       string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
               
                }

                player_info.ApplicationID = app_id;
                player_info.ApplicationName = app_name;
                player_info.LocationID = location_id;
                player_info.LocationName = location_name;

                CreateLocalPlayer(player_info, licenseInfo);
            }
            catch
            {
            }
        }



        //Application Name and Location Name Changed
        public static void EditLocalPlayerLocation(string app_id, string app_name, string location_id, string location_name, LicenseInfo licenseInfo)
        {
            // The local counterpart of EditPlayersLocation: it acts only when the local player
            // holds both app_id and location_id. If either new name is empty, all four fields are
            // cleared; otherwise both names are rewritten. With no file or a different assignment,
            // nothing is written.
            try
            {
                PlayerInfor player_info = GetLocalPlayer();

                if (player_info != null && player_info.ApplicationID == app_id && player_info.LocationID == location_id)
                {
                    if (string.IsNullOrEmpty(app_name) || string.IsNullOrEmpty(location_name))
                    {
                        player_info.ApplicationName = string.Empty;
                        player_info.ApplicationID = string.Empty;
                        player_info.LocationName = string.Empty;
                        player_info.LocationID = string.Empty;
                    }
                    else
                    {
                        player_info.ApplicationName = app_name;
                        player_info.LocationName = location_name;
                    }

                    CreateLocalPlayer(player_info, licenseInfo);

                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Refreshes the local file when the local player executable exists and
        /// CheckLocalPlayerModified reports a change. The record passed on comes from
        /// GetLocalPlayer, so the key written is the one read through RegisterUtil, and the version
        /// is read again from the executable; this makes the next check return false. If the file
        /// was missing, GetLocalPlayer returns null and CreateLocalPlayer writes a blank record.
        /// </summary>
        public static void EditLocalPlayer(LicenseInfo licenseInfo)
        {
            try
            {
                if (AppUtil.CheckLocalPlayerExist())
                {
                    if (CheckLocalPlayerModified())
                    {
                        CreateLocalPlayer(GetLocalPlayer(), licenseInfo);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the record whose "id" attribute equals player_info.PlayerID from the player list
        /// file, leaving the player's settings and text files in place. Null input or an empty name
        /// returns null, even though only the ID is used for matching. An ID with no record returns
        /// player_info without saving.
        /// </summary>
        public static PlayerInfor DeletePlayer(PlayerInfor player_info)
        {
            try
            {
                Logger.info("[PlayerUtil]Delete Player");

                if (player_info == null || string.IsNullOrEmpty(player_info.PlayerName))
                {
                    Logger.severe("[PlayerUtil]DeletePlayer - Delete Player error: Player Infor is null.");
                    return null;
                }

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    Logger.severe("[PlayerUtil]DeletePlayer - Delete Player error: Player config file does not exist.");
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]DeletePlayer - Delete Player error: Can not load player config file.");
                    return null;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;
                    string id = element.GetAttribute("id");

                    // Removing a child while foreach walks ChildNodes would disturb the
                    // enumeration, so the save and the break follow the removal at once, and only
                    // the first matching record is removed.
                    if (id == player_info.PlayerID)
                    {
                        elementRoot.RemoveChild(element);
                        xmlDoc.Save(player_config_file);
                        break;
                    }
                }


                return player_info;

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]DeletePlayer - Delete Player error: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Returns every record in the player list file as one PlayerInfor per child of the root,
        /// in file order. A missing file returns null, while a file with no players returns an
        /// empty list, so the two cases can be told apart. An entry is null where
        /// GetPlayerFromXMLNode failed.
        /// </summary>
        public static ArrayList GetPlayerList()
        {
            try
            {
                ArrayList player_list = new ArrayList();

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]GetPlayerList - error: Can not load player config file.");
                    return null;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                // Each child is cast to XmlElement, so a child of another node type, such as an
                // XML comment, makes the cast throw and the whole method return null.
                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;
                    player_list.Add(GetPlayerFromXMLNode(element));
                }


                return player_list;

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]GetPlayerList - error: " + ex.Message);
                return null;
            }
        }




        /// <summary>
        /// Finds one player by ID. "local" reads the local player's own file, settings included.
        /// Any other ID is searched in the player list file, and that result's ConfigInfor is not
        /// filled here. An unknown ID returns null without logging, while an empty ID or a missing
        /// file logs and returns null.
        /// </summary>
        public static PlayerInfor GetPlayer(string player_id)
        {
            try
            {
                if (string.IsNullOrEmpty(player_id))
                {
                    Logger.severe("[PlayerUtil]GetPlayer - error: Player ID is null.");
                    return null;
                }

                if (player_id == "local")
                {
                    return GetLocalPlayer();
                }

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    Logger.severe("[PlayerUtil]GetPlayer - error: Player config file does not exist.");
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]GetPlayer - error: Can not load player config file.");
                    return null;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                foreach (XmlNode node in elementRoot.ChildNodes)
                {
                    XmlElement element = (XmlElement)node;
                    string id = element.GetAttribute("id");

                    if (id == player_id)
                    {
                        // The first record with a matching ID is returned; later duplicates are
                        // never read.
                        return GetPlayerFromXMLNode(element);
                    }

                }


                return null;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]GetPlayer - error: " + ex.Message);
                return null;
            }
        }



        /// <summary>
        /// Copies the record's attributes into a PlayerInfor, and a missing attribute reads as an
        /// empty string, so records without "local" or "display_status" still load. The argument
        /// list must follow the constructor's order, which differs from the reading order: for
        /// example, activation comes third, before the name, and location_id follows
        /// application_name.
        /// </summary>
        public static PlayerInfor GetPlayerFromXMLNode(XmlElement player_element)
        {
            try
            {
                if (player_element == null)
                {
                    return null;
                }

                string id = player_element.GetAttribute("id");
                string machine_id = player_element.GetAttribute("machine_id");
                string activated = player_element.GetAttribute("activated");
                string activate_key = player_element.GetAttribute("activate_key");
                string name = player_element.GetAttribute("name");
                string desc = player_element.GetAttribute("desc");
                string computer_name = player_element.GetAttribute("computer_name");
                string ip = player_element.GetAttribute("ip");
                string port = player_element.GetAttribute("port");
                string passcode = player_element.GetAttribute("passcode");
                string lastPublishTime = player_element.GetAttribute("last_publish_time");
                string lastBroadCastTime = player_element.GetAttribute("last_broadcast_time");
                string application_id = player_element.GetAttribute("application_id");
                string location_id = player_element.GetAttribute("location_id");
                string application_name = player_element.GetAttribute("application_name");
                string location_name = player_element.GetAttribute("location_name");
                string currentVersion = player_element.GetAttribute("version");
                string local_player = player_element.GetAttribute("local");
                string display_status = player_element.GetAttribute("display_status");

                return new PlayerInfor(id, machine_id, activated, activate_key, name, desc, computer_name, ip, port, passcode,
                    application_id, application_name, location_id, location_name, lastPublishTime, lastBroadCastTime, currentVersion, local_player, display_status);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the local player's file, taking attributes and settings from its single "player"
        /// root. The stored activation key is then replaced with the one read through RegisterUtil,
        /// so the result shows the current key rather than the saved one. Returns null when the
        /// file is missing or something throws.
        /// </summary>
        public static PlayerInfor GetLocalPlayer()
        {
            try
            {
                string local_player_config_path = AppUtil.GetAppPath() + PathUtil.ConfigDirPath;
                string local_player_config_file = local_player_config_path + PathUtil.LocalPlayerConfigFile;

               
                if (!File.Exists(local_player_config_file))
                {
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(local_player_config_file);

                if (xmlDoc == null)
                {
                    return null;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("player");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("player");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }




                PlayerInfor player_info = GetPlayerFromXMLNode(elementRoot);
                // This replacement of the key is the only difference from GetLocalPlayerFromFile.
                // CheckLocalPlayerModified needs the saved key, so it uses that other method.
                player_info.ActivateKey = RegisterUtil.GetFormatActivateKey(RegisterUtil.ReadActivatedKeyReg(0));
                player_info.ConfigInfor = GetPlayerConfigInforFromChildXMLNode(elementRoot);

                return player_info;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]GetLocalPlayer - error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same as GetLocalPlayer, except the activation key is kept exactly as saved in the file,
        /// so it can be compared with the current key.
        /// </summary>
        public static PlayerInfor GetLocalPlayerFromFile()
        {
            try
            {
                string local_player_config_path = AppUtil.GetAppPath() + PathUtil.ConfigDirPath;
                string local_player_config_file = local_player_config_path + PathUtil.LocalPlayerConfigFile;

               
                if (!File.Exists(local_player_config_file))
                {
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(local_player_config_file);

                if (xmlDoc == null)
                {
                    return null;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("player");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("player");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }



                PlayerInfor player_info = GetPlayerFromXMLNode(elementRoot);
                player_info.ConfigInfor = GetPlayerConfigInforFromChildXMLNode(elementRoot);

                return player_info;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]GetLocalPlayerFromFile - error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Decides whether the local file is out of date. It returns false when the local player
        /// executable is absent, so no rewrite happens without it. It returns true when the file is
        /// missing or unreadable, or when the saved key or saved version differs from the current
        /// one. An exception also yields true, which makes EditLocalPlayer rewrite the file.
        /// </summary>
        public static bool CheckLocalPlayerModified()
        {
            try
            {
                string local_player_file = AppUtil.GetLocalPlayerFolderPath() + "sBramero.exe";
                if (!File.Exists(local_player_file))
                {
                    return false;
                }

                // Null here means the file is missing or failed to load while the executable
                // exists, which counts as modified so that the file gets written.
                PlayerInfor local_player = GetLocalPlayerFromFile();
                if (local_player == null)
                {
                    return true;
                }
                //Check Activate Key
                string license_key = RegisterUtil.GetFormatActivateKey(RegisterUtil.ReadActivatedKeyReg(0));
                // The saved key is compared with the current formatted key. They are equal after
                // CreateLocalPlayer has written a record obtained from GetLocalPlayer.
                if (license_key != local_player.ActivateKey)
                {
                    return true;
                }
                // The version text is built the same way as in CreateLocalPlayer, so an unchanged
                // executable gives an equal string.
                string local_player_version = AppUtil.GetCurrentVersion(local_player_file).ToString();
                if (local_player_version != local_player.CurrentVersion)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]CheckLocalPlayerModified - error: " + ex.Message);
                return true;
            }
        }


        /// <summary>
        /// Reads the settings file named after player_id from the player directory. Missing
        /// elements take the defaults of GetPlayerConfigInforFromChildXMLNode, and the result's ID
        /// is "local" whatever player_id was given.
        /// </summary>
        public static PlayerConfigInfor GetPlayerConfigFromFile(string player_id)
        {
            try
            {
                if (string.IsNullOrEmpty(player_id))
                {
                    Logger.severe("[PlayerUtil]GetPlayerConfigFromFile - error: Player ID is null.");
                    return null;
                }

                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + player_id + ".xml";
                if (!File.Exists(player_config_file))
                {
                    Logger.severe("[PlayerUtil]GetPlayerConfigFromFile - error: Player config file does not exist.");
                    return null;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]GetPlayerConfigFromFile - error: Can not load player config file.");
                    return null;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("player_configs");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("player_configs");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }


                return GetPlayerConfigInforFromChildXMLNode(elementRoot);
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]GetPlayerConfigFromFile - error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds settings from the child elements of the given element, and each missing element
        /// keeps its default. For example, an element holding only a top_most child set to true
        /// yields top-most "true", timeout "120", port "COM1", video mode "wmp" and empty
        /// schedules. New files are written with video mode "wpf" instead. The ID in the result is
        /// the constant "local" and is not read from the element.
        /// </summary>
        public static PlayerConfigInfor GetPlayerConfigInforFromChildXMLNode(XmlElement player_element)
        {
            try
            {
                if (player_element == null)
                {
                    return null;
                }

                string video_mode = "wmp";
                string top_most = "false";
                string external_scroller = "false";
                string poweroff = "";
                string interactive = "false";
                string interactive_timeout = "120";
                string rs232type = "";
                string rs232port = "COM1";
                string player_start_time = "";
                string player_stop_time = "";
                string daily_schedule = "";
                string player_show_cursor = "false";
                string player_internet_access = "false";
                string player_internet_url = "http://www.bramero.net";
              


                // SelectSingleNode with a bare name looks only at direct children, so a setting
                // nested deeper is not found and keeps its default.
                XmlNode nodeVideoMode = player_element.SelectSingleNode("video_mode");
                if (nodeVideoMode != null)
                {
                    // InnerText joins all text inside the element, so an element that is present
                    // but empty replaces the default with an empty string.
                    video_mode = nodeVideoMode.InnerText;

                }

                XmlNode nodeTopMost = player_element.SelectSingleNode("top_most");
                if (nodeTopMost != null)
                {
                    top_most = nodeTopMost.InnerText;

                }

                XmlNode nodeExternalScroller = player_element.SelectSingleNode("external_scroller");
                if (nodeExternalScroller != null)
                {
                    external_scroller = nodeExternalScroller.InnerText;

                }

                XmlNode nodePoweroff = player_element.SelectSingleNode("system_poweroff_schedule");
                if (nodePoweroff != null)
                {
                    poweroff = nodePoweroff.InnerText;

                }

                XmlNode nodeInteractive = player_element.SelectSingleNode("mouse_click_event_layer");
                if (nodeInteractive != null)
                {
                    interactive = nodeInteractive.InnerText;

                }


                XmlNode nodeTimeout = player_element.SelectSingleNode("event_layer_timeout_interval");
                if (nodeTimeout != null)
                {
                    interactive_timeout = nodeTimeout.InnerText;

                }


                XmlNode nodeRs232Type = player_element.SelectSingleNode("rs232Type");
                if (nodeRs232Type != null)
                {
                    rs232type = nodeRs232Type.InnerText;

                }

                XmlNode nodeRs232 = player_element.SelectSingleNode("rs232Port");
                if (nodeRs232 != null)
                {
                    rs232port = nodeRs232.InnerText;

                }

                XmlNode nodePlayerStartTime = player_element.SelectSingleNode("player_start_time");
                if (nodePlayerStartTime != null)
                {
                    player_start_time = nodePlayerStartTime.InnerText;

                }


                XmlNode nodePlayerStopTime = player_element.SelectSingleNode("player_stop_time");
                if (nodePlayerStopTime != null)
                {
                    player_stop_time = nodePlayerStopTime.InnerText;

                }
                XmlNode nodeDaily = player_element.SelectSingleNode("daily_schedule");
                if (nodeDaily != null)
                {
                    daily_schedule = nodeDaily.InnerText;

                }

                XmlNode nodePlayerShowCursor = player_element.SelectSingleNode("show_cursor");
                if (nodePlayerShowCursor != null)
                {
                    player_show_cursor = nodePlayerShowCursor.InnerText;

                } 
                
                XmlNode nodePlayerInternetAccess = player_element.SelectSingleNode("internet_access");
                if (nodePlayerInternetAccess != null)
                {
                    player_internet_access = nodePlayerInternetAccess.InnerText;
                }

                XmlNode nodePlayerInternetURL = player_element.SelectSingleNode("internet_url");
                if (nodePlayerInternetURL != null)
                {
                    player_internet_url = nodePlayerInternetURL.InnerText;
                }
                

                return new PlayerConfigInfor("local", video_mode, top_most, external_scroller, poweroff, interactive, interactive_timeout,
                    rs232type, rs232port, player_start_time, player_stop_time, daily_schedule, player_show_cursor, player_internet_access, player_internet_url);

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]GetPlayerConfigInforFromChildXMLNode - error: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Reads the same settings from attributes of one element rather than from children, and
        /// takes the ID from its "id" attribute. There are no defaults: a missing attribute gives
        /// an empty string.
        /// </summary>
        public static PlayerConfigInfor GetPlayerConfigInforFromXMLNodeAttribute(XmlElement player_element)
        {
            try
            {
                if (player_element == null)
                {
                    return null;
                }

                string player_id = player_element.GetAttribute("id");

                
                string video_mode = player_element.GetAttribute("video_mode");
                string top_most = player_element.GetAttribute("top_most");
                string external_scroller = player_element.GetAttribute("external_scroller");
                string poweroff = player_element.GetAttribute("system_poweroff_schedule");
                string interactive = player_element.GetAttribute("mouse_click_event_layer");
                string interactive_timeout = player_element.GetAttribute("event_layer_timeout_interval");
                string rs232type = player_element.GetAttribute("rs232Type");
                string rs232port = player_element.GetAttribute("rs232Port");
                string player_start_time = player_element.GetAttribute("player_start_time");
                string player_stop_time = player_element.GetAttribute("player_stop_time");
                string daily_schedule = player_element.GetAttribute("daily_schedule");
                string player_show_cursor = player_element.GetAttribute("show_cursor");
                string player_internet_access = player_element.GetAttribute("internet_access");
                string player_internet_url = player_element.GetAttribute("internet_url");

                return new PlayerConfigInfor(player_id, video_mode, top_most, external_scroller, poweroff, interactive, interactive_timeout,
                    rs232type, rs232port, player_start_time, player_stop_time, daily_schedule, player_show_cursor, player_internet_access, player_internet_url);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the broadcast file with one listing the given players. The old file is deleted
        /// and an empty one written through CreateBroadcastPlayerConfigFile. Then one "player"
        /// element per entry is appended with connection, version and activation attributes. A null
        /// or empty list returns before the delete, so the previous file stays. A null entry, or
        /// one that is not a PlayerInfor, throws inside the loop, leaving the file with only its
        /// empty root.
        /// </summary>
        public static void CreateBroadcastPlayer(ArrayList player_list)
        {
            try
            {
                Logger.fine("[PlayerUtil]Create Broadcast Player File");

                if (player_list == null || player_list.Count == 0)
                {
                    return;
                }

                string broadcast_player_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.BroadcastPlayerConfigFile;
                FileUtil.DeleteFile(broadcast_player_file);
                
                // The file was just deleted, so this recreates it empty. The check that follows
                // catches a write that did not succeed.
                if (!File.Exists(broadcast_player_file))
                {
                    CreateBroadcastPlayerConfigFile();
                }

                if (!File.Exists(broadcast_player_file))
                {
                    Logger.severe("[PlayerUtil]CreatePlayer - Create Broadcast Player error: Broadcast Player config file does not exist.");
                    return;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(broadcast_player_file);

                if (xmlDoc == null)
                {
                    Logger.severe("[PlayerUtil]CreatePlayer - Create Broadcast Player error: Can not load Broadcast player config file.");
                    return;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;

                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }

                foreach (PlayerInfor player_info in player_list)
                {
                    XmlElement elementNew = xmlDoc.CreateElement("player");
                    elementNew.SetAttribute("machine_id", player_info.MachineID);
                    elementNew.SetAttribute("computer_name", player_info.ComputerName);
                    elementNew.SetAttribute("ip", player_info.IPAddress);
                    elementNew.SetAttribute("port", player_info.Port);
                    elementNew.SetAttribute("last_broadcast_time", player_info.LastBroadCastTime);
                    elementNew.SetAttribute("version", player_info.CurrentVersion);
                    elementNew.SetAttribute("activated", player_info.Activated);
                    elementNew.SetAttribute("activate_key", player_info.ActivateKey);

                    elementRoot.AppendChild(elementNew);
                }

                xmlDoc.Save(broadcast_player_file);
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]CreateBroadcastPlayer - Create Broadcast Player error: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes an empty broadcast file, an XML declaration and a "players" root, creating the
        /// player directory if needed and overwriting any existing file.
        /// </summary>
        public static bool CreateBroadcastPlayerConfigFile()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

                //Create root element
                XmlElement elementRoot = xmlDoc.CreateElement("players");
                xmlDoc.AppendChild(elementRoot);


                string broadcast_player_file_path = AppUtil.GetAppPath() + PathUtil.PlayerDirPath;
                if (!Directory.Exists(broadcast_player_file_path))
                {
                    Directory.CreateDirectory(broadcast_player_file_path);
                }
                string broadcast_player_config_file = broadcast_player_file_path + PathUtil.BroadcastPlayerConfigFile;

                xmlDoc.Save(broadcast_player_config_file);

                return true;

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]Create Broadcast Player Config File error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes the broadcast file; failures are logged and not rethrown.
        /// </summary>
        public static void DeleteBroadcastPlayerConfigFile()
        {
            try
            {
                string broadcast_player_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.BroadcastPlayerConfigFile;
                FileUtil.DeleteFile(broadcast_player_file);
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]Delete Broadcast Player Config File error: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one player's settings as key=value lines to a text file named after its ID,
        /// replacing any earlier one, and returns the settings read from its .xml file. ID, machine
        /// ID, application ID and location ID are all required. The output begins with lines such
        /// as "application=A1" and "location=L2". Layout lines follow if the application is found,
        /// then the settings if the .xml file exists; otherwise those lines are left out, and null
        /// may be returned even though the file was written.
        /// </summary>
        public static PlayerConfigInfor CreatePublishPlayerConfigFile(PlayerInfor player_info)
        {
            try
            {
                if (player_info == null || string.IsNullOrEmpty(player_info.PlayerID) || string.IsNullOrEmpty(player_info.MachineID)
                    || string.IsNullOrEmpty(player_info.ApplicationID) || string.IsNullOrEmpty(player_info.LocationID))
                {
                    Logger.severe("[PlayerUtil]CreatePublishPlayerConfigFile error: Player Infor is null.");
                    return null;
                }

                string publish_player_file_path = AppUtil.GetAppPath() + PathUtil.PlayerDirPath;
                if (!Directory.Exists(publish_player_file_path))
                {
                    Directory.CreateDirectory(publish_player_file_path);
                }
                // The text file sits beside the .xml settings file of the same name in the player
                // directory.
                string publish_player_config_file = publish_player_file_path + player_info.PlayerID + ".txt";
                FileUtil.DeleteFile(publish_player_config_file);

                //Get Config file
                PlayerConfigInfor player_config_infor = GetPlayerConfigFromFile(player_info.PlayerID);

                //Write file
                StreamWriter player_sw = File.CreateText(publish_player_config_file);

                player_sw.WriteLine("application=" + player_info.ApplicationID);
                player_sw.WriteLine("location=" + player_info.LocationID);
                
                // ApplicationUtil.GetApplication supplies the layout lines; if it returns null,
                // they are left out without error.
                ApplicationInfor app_info = ApplicationUtil.GetApplication(player_info.ApplicationID);
                if (app_info != null)
                {
                    player_sw.WriteLine("layout_id=" + app_info.AppLayoutID);
                    player_sw.WriteLine("layout_type=" + app_info.AppLayoutType);
                }


                if (player_config_infor != null)
                {
                    player_sw.WriteLine("video_mode=" + player_config_infor.VideoMode);
                    player_sw.WriteLine("top_most=" + player_config_infor.TopMost);
                    player_sw.WriteLine("external_scroller=" + player_config_infor.ExternalScroller);
                    player_sw.WriteLine("system_poweroff_schedule=" + player_config_infor.PowerOff);
                    player_sw.WriteLine("mouse_click_event_layer=" + player_config_infor.Interactive);
                    player_sw.WriteLine("event_layer_timeout_interval=" + player_config_infor.InteractiveTimeout);
                    player_sw.WriteLine("rs232Port=" + player_config_infor.RS232Port);
                    player_sw.WriteLine("rs232Type=" + player_config_infor.RS232Type);
                    // Keys here don't always match the XML element names: start time, stop time
                    // and daily schedule are written as playerStartTime, playerStopTime and
                    // dailySchedule.
                    player_sw.WriteLine("playerStartTime=" + player_config_infor.StartTime);
                    player_sw.WriteLine("playerStopTime=" + player_config_infor.StopTime);
                    player_sw.WriteLine("dailySchedule=" + player_config_infor.DailySchedule);
                    player_sw.WriteLine("show_cursor=" + player_config_infor.ShowCursor);
                    

                    player_sw.WriteLine("internet_access=" + player_config_infor.InternetAccess);
                    player_sw.WriteLine("internet_url=" + player_config_infor.InternetURL);
                }
                
                //Flush and close
                player_sw.Flush();
                player_sw.Close();

                return player_config_infor;
            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]CreatePublishPlayerConfigFile error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes the player list file to BackupUtil.BackupLastFile only when its root holds at
        /// least one child, so a file with no players is not backed up. A missing file returns
        /// without logging.
        /// </summary>
        public static void BackupPlayer()
        {
            try
            {
                string player_config_file = AppUtil.GetAppPath() + PathUtil.PlayerDirPath + PathUtil.PlayerConfigFile;
                if (!File.Exists(player_config_file))
                {
                    return;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(player_config_file);
                if (xmlDoc == null)
                {
                    return;
                }


                XmlNode nodeRoot = xmlDoc.SelectSingleNode("players");
                XmlElement elementRoot = null;
                if (nodeRoot == null)
                {
                    elementRoot = xmlDoc.CreateElement("players");
                    xmlDoc.AppendChild(elementRoot);
                }
                else
                {
                    elementRoot = (XmlElement)nodeRoot;
                }

                if (elementRoot.ChildNodes.Count > 0)
                {
                    BackupUtil.BackupLastFile(player_config_file);
                }

            }
            catch (Exception ex)
            {
                Logger.severe("[PlayerUtil]GetPlayer - error: " + ex.Message);
            }
        }

        #endregion
    }
}
