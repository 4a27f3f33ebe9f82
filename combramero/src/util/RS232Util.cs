/*
 * Keeps RS232 definitions under the application's rs232 directory. Each imported file is copied
 * there as name.xml, and its name is recorded in an XML registry whose rs232s root holds one rs232
 * element per entry, with the name in a CDATA section. ImportRS232 copies first and registers
 * second, and the && means a failed copy skips registration. Every method catches exceptions, logs
 * them with Logger.severe and returns false instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using com.bramero.logging;

namespace com.bramero.util
{
    public class RS232Util
    {
        /// <summary>
        /// Writes a fresh registry that holds only the XML declaration and an empty rs232s root,
        /// replacing any existing file. It does not create the directory; CreateRS232 does that
        /// before calling it.
        /// </summary>
        public static bool CreateRS232ConfigFile()
        {
            try
            {

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.AppendChild(xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

                XmlElement element_RS232s = xmlDoc.CreateElement("rs232s");
                xmlDoc.AppendChild(element_RS232s);

                string currentPath = AppUtil.GetAppPath() + PathUtil.RS232DirPath + PathUtil.RS232ConfigFile;
                xmlDoc.Save(currentPath);

                Logger.info("[RS232Util]Create RS232 Config File successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[RS232Util]Create RS232 Config File error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Appends one rs232 entry for the name on each call without looking for an existing one,
        /// so registering the same name twice leaves two entries.
        /// </summary>
        public static bool CreateRS232(string name)
        {
            try
            {
                Logger.info("[RS232Util]Create RS232");

                // A null or empty name is refused before anything touches the disk.
                if (string.IsNullOrEmpty(name))
                {
                    Logger.severe("[RS232Util]CreateRS232 - Create RS232 error: name is null.");
                    return false;
                }

                string currentPath = AppUtil.GetAppPath() + PathUtil.RS232DirPath;
                // The directory and the registry file are created on first use, so the registry
                // exists before it is loaded.
                if (!Directory.Exists(currentPath))
                {
                    Directory.CreateDirectory(currentPath);
                }

                string rs232ConfigFile = currentPath + PathUtil.RS232ConfigFile;
                if (!File.Exists(rs232ConfigFile))
                {
                    CreateRS232ConfigFile();
                }

                // This check runs again because CreateRS232ConfigFile reports failure only through
                // its return value, which is ignored above.
                if (!File.Exists(rs232ConfigFile))
                {
                    Logger.severe("[RS232Util]CreateRS232 - Create RS232 error: RS232 config file does not exist.");
                    return false;
                }

                XmlDocument rs232XmlDocument = new XmlDocument();
                rs232XmlDocument.Load(rs232ConfigFile);
                if (rs232XmlDocument == null)
                {
                    Logger.severe("[RS232Util]CreateRS232 - Create RS232 error: Can not load player config file.");
                    return false;
                }

                XmlNode rs232ParentNode = rs232XmlDocument.SelectSingleNode("rs232s");

                XmlElement elementRS232s;
                if (rs232ParentNode == null)
                {
                    elementRS232s = rs232XmlDocument.CreateElement("rs232s");
                    rs232XmlDocument.AppendChild(elementRS232s);
                }
                else
                    elementRS232s = (XmlElement)rs232ParentNode;

                XmlElement elementRS232 = rs232XmlDocument.CreateElement("rs232");

                XmlElement elementRS232Name = rs232XmlDocument.CreateElement("name");
                // A CDATA section lets names that contain characters such as < or & be stored
                // without escaping.
                XmlCDataSection xmlCDataSectionElement = rs232XmlDocument.CreateCDataSection(name);
                elementRS232Name.AppendChild(xmlCDataSectionElement);

                elementRS232.AppendChild(elementRS232Name);
                elementRS232s.AppendChild(elementRS232);

                // Saving rewrites the whole registry file, so the new entry lasts only if this
                // call succeeds.
                rs232XmlDocument.Save(rs232ConfigFile);
                return true;

            }
            catch (Exception ex)
            {
                Logger.severe("[RS232Util]CreateRS232 error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the file to rs232\&lt;name&gt;.xml and replaces any existing copy. The name is
        /// used as a file name without changes. This method creates the rs232 directory when it is
        /// missing.
        /// </summary>
        public static bool CopyRS232File(string name, string file)
        {
            try
            {
                Logger.info("[RS232Util]Copy RS232");
                if (string.IsNullOrEmpty(name))
                {
                    Logger.severe("[RS232Util]CopyRS232File - Copy RS232 error: name is null.");
                    return false;
                }
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    Logger.severe("[RS232Util]CopyRS232File - Copy RS232 error: file does not exist.");
                    return false;
                }
                string rs232DirPath = AppUtil.GetAppPath() + PathUtil.RS232DirPath;
                if (!Directory.Exists(rs232DirPath))
                {
                    Directory.CreateDirectory(rs232DirPath);
                }
                string destFile = rs232DirPath + name + ".xml";
                // File.Copy without an overwrite flag throws when the target exists, so any
                // earlier copy is deleted first.
                if (File.Exists(destFile))
                {
                    FileUtil.DeleteFile(destFile);
                }
                File.Copy(file, destFile);
                return true;
            }
            catch (Exception ex)
            {
                Logger.severe("[RS232Util]CopyRS232File error: " + ex.Message);
                return false;
            }
        }

        public static bool ImportRS232(string name, string file)
        {
            try
            {
                Logger.info("[RS232Util]Import RS232");
                // If CreateRS232 fails after a successful copy, the copied file stays in place
                // while false is returned.
                if (CopyRS232File(name, file) && CreateRS232(name))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.severe("[RS232Util]Import RS232 error: " + ex.Message);
                return false;
            }
        }

    }
}
