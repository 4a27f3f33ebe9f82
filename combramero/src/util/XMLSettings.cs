using System;
using System.IO;
using System.Xml;
using com.bramero.logging;
using System.Windows.Forms;
using System.Collections;

namespace com.bramero.util
{
    /// <summary>
    /// Key value pair
    /// </summary>
    public class KeyValuePair
    {
        string configKey = null;
        string configValue = null;

        public KeyValuePair(string configKey, string configValue)
        {
            this.configKey = configKey;
            this.configValue = configValue;
        }

        /// <summary>
        /// Get Or Set the ConfigKey
        /// </summary>
        public string ConfigKey
        {
            get { return this.configKey; }
            set { this.configKey = value; }
        }

        /// <summary>
        /// Get Or Set the ConfigValue
        /// </summary>
        public string ConfigValue
        {
            get { return this.configValue; }
            set { this.configValue = value; }
        }
    }

    /// <summary>
    /// 内存该类用于对程序配置文件的读写
    /// </summary>
    public class XMLSettings
    {
        private XMLSettings()
        {
        }

        private static bool IsBusy = false;
        private static ArrayList keyBuffer = new ArrayList();

        /// <summary>
        /// read key value from config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <returns>config value</returns>
        private static string read(string key)
        {
            // A missing file, an absent key and a load or parse error all give null, so callers
            // cannot tell them apart.
            try
            {
                string xmlPath = AppUtil.GetAppPath() + "Bramero.exe.config";
                if (File.Exists(xmlPath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, loading never fetches external DTDs or entities that the
                    // file refers to.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(xmlPath);
                    // Returns the value attribute of the first add element under appSettings whose
                    // key matches. An absent element gives null; an element with no value
                    // attribute gives an empty string.
                    XmlElement mynode = (XmlElement)xmlDoc.SelectSingleNode("//configuration/appSettings/add[@key=\"" + key + "\"]");
                    if (mynode == null) return null;
                    else
                    {
                        string returnvalue = mynode.GetAttribute("value");
                        return returnvalue;
                    }
                }
            }
            catch (Exception)
            { }

            return null;
        }

        /// <summary>
        /// write key value to the config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <param name="val">config value</param>
        /// <returns></returns>
        private static bool write(string key, string val)
        {

            try
            {
                // Every writer locks the shared buffer, so only one thread at a time loads, edits
                // and saves the file.
                lock ((keyBuffer.SyncRoot))
                {
                    keyBuffer.Add(new KeyValuePair(key, val));

                    if (IsBusy)
                    {
                        IsBusy = false;
                        return false;
                    }

                    IsBusy = true;
                    Boolean bSave = false;
                    string xmlPath = AppUtil.GetAppPath() + "Bramero.exe.config";
                    
                    // When the file is absent, nothing is written, the queued pairs stay in the
                    // buffer, and true is still returned.
                    if (File.Exists(xmlPath))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(xmlPath);

                        // Pending pairs are applied in order to one loaded document, so several
                        // writes cost one load and at most one save.
                        while (keyBuffer.Count > 0)
                        {
                            KeyValuePair keyValue = keyBuffer[0] as KeyValuePair;

                            XmlElement mynode = (XmlElement)xmlDoc.SelectSingleNode("//configuration/appSettings/add[@key=\"" + keyValue.ConfigKey + "\"]");
                            if (mynode == null)
                            {
                                // If appSettings is missing, AppendChild runs on null and throws;
                                // the catch below then returns false with the current pair still
                                // buffered.
                                XmlElement settingsElement = (XmlElement)xmlDoc.SelectSingleNode("//configuration/appSettings");
                                mynode = xmlDoc.CreateElement("add");
                                settingsElement.AppendChild(mynode);
                            }
                            if (val != mynode.GetAttribute("value"))
                            {
                                // The key is set even on an existing node, because a newly created
                                // node has no attributes yet.
                                mynode.SetAttribute("key", keyValue.ConfigKey);
                                mynode.SetAttribute("value", keyValue.ConfigValue);
                                bSave = true;
                            }
                            keyBuffer.RemoveAt(0);
                        }

                        // The file is saved only if some node was changed, so an unchanged write
                        // leaves it untouched.
                        if (bSave)
                        {
                            xmlDoc.Save(xmlPath);
                        }
                    }

                    IsBusy = false;
                    return true;
                }
            }
            catch 
            { }

            IsBusy = false;
            return false;
        }

        /// <summary>
        /// Gives true only when both strings are "true" or both are "false", ignoring case. For
        /// example, "TRUE" and "true" give true, while null or "yes" give false.
        /// </summary>
        private static bool boolCheck(string one, string two)
        {
            if (one == null || two == null) return false;

            if (one.ToLower() == "true" && two.ToLower() == "true") return true;
            else if (one.ToLower() == "false" && two.ToLower() == "false") return true;

            return false;
        }

        /// <summary>
        /// read string from config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <returns>config value string</returns>
        public static string readString(string key)
        {
            return read(key);
        }

        /// <summary>
        /// write string to config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <param name="val">config value</param>
        /// <returns></returns>
        public static bool writeString(string key, string val)
        {
            return write(key, val);
        }

        /// <summary>
        /// write bool to config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <param name="val">config boolean value</param>
        /// <returns></returns>
        public static bool writeBool(string key, bool val)
        {
            // bool.ToString gives "True" or "False"; Boolean.Parse ignores case, so readBool reads
            // these back.
            return write(key, val.ToString());
        }

        /// <summary>
        /// write int to config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <param name="val">config boolean value</param>
        /// <returns></returns>
        public static bool writeInt(string key, int val)
        {
            return write(key, val.ToString());
        }

        /// <summary>
        /// read bool from config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <returns>config boolean value</returns>
        public static bool readBool(string key)
        {
            try
            {
                // A missing key gives null here; Boolean.Parse then throws and the result is
                // false.
                return Boolean.Parse(readString(key));
            }
            catch (Exception ex)
            {
                Logger.finest("[XMLSettings]ERROR readBool: key=" + key + "..." + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// read int from config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <returns>config int value</returns>
        public static int readInt(string key)
        {
            try
            {
                // A missing or non-numeric value, such as "abc", makes int.Parse throw and gives
                // 0.
                return int.Parse(readString(key));
            }
            catch (Exception ex)
            {
                Logger.finest("[XMLSettings]ERROR readInt: key=" + key + "..." + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// read long from config file
        /// </summary>
        /// <param name="key">config key</param>
        /// <returns>config long value</returns>
        public static long readLong(string key)
        {
            try
            {
                // A missing or non-numeric value, such as "abc", makes long.Parse throw and gives
                // 0.
                return long.Parse(readString(key));
            }
            catch (Exception ex)
            {
                Logger.finest("[XMLSettings]ERROR readLong: key=" + key + "..." + ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// 备份Bramero.exe.config文件
        /// </summary>
        /// <returns></returns>
        public static Boolean BackupConfig()
        {
            try
            {
                string xmlPath = AppUtil.GetAppPath() + "Bramero.exe.config";
                if (File.Exists(xmlPath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(xmlPath);
                    // Only a file that loads and has an appSettings section is passed to
                    // BackupLastFile.
                    XmlElement mynode = (XmlElement)xmlDoc.SelectSingleNode("//configuration/appSettings");
                    if (mynode == null)
                    {
                        return false;
                    }
                    else
                    {
                        BackupUtil.BackupLastFile(xmlPath);
                        return true;
                    }
                }
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// 恢复Bramero.exe.config文件
        /// </summary>
        /// <returns></returns>
        public static Boolean RestoreConfig()
        {
            try
            {
                string xmlPath = AppUtil.GetAppPath() + "Bramero.exe.config";
                string backupPath = BackupUtil.GetBackupFilePath(xmlPath);
                if (File.Exists(backupPath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(backupPath);
                    // The backup is loaded and checked before the live file is deleted, so an
                    // unreadable backup leaves the current config in place.
                    XmlElement mynode = (XmlElement)xmlDoc.SelectSingleNode("//configuration/appSettings");
                    if (mynode == null)
                        return false;
                    else
                    {
                        // If the copy fails after this delete, the live config is gone and false
                        // is returned.
                        FileUtil.DeleteFile(xmlPath);
                        File.Copy(backupPath, xmlPath);
                        // The restored file is backed up again; the result of that call is
                        // ignored.
                        BackupConfig();
                        return true;
                    }
                }
            }
            catch (Exception)
            { }
            return false;
        }
    }
}
