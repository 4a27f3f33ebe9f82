using System;
using com.bramero.logging;
using System.Xml;
using System.Collections;
using System.Web;
using System.Net.Sockets;
using System.Media;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Formatters.Binary;
using com.bramero.objects;
using Microsoft.DirectX.AudioVideoPlayback;
using System.Data;
using System.Net.Mail;
using Microsoft.Win32;

namespace com.bramero.util
{
    /// <summary>
    /// Reads and writes licensing state under HKEY_CURRENT_USER. Each method that takes a mode uses
    /// 0 for the player keys and any other value for the publisher keys. Most values have a plain
    /// copy under the product key and a hashed check copy under a separate Software\Microsoft
    /// subkey, and reads accept a value only when the two agree.
    /// </summary>
    public class RegisterUtil
    {
        /// <summary>
        /// Length of the trial in days. CheckStartDate counts it from the stored start date.
        /// </summary>
        public const int MaxDays = 45;

        /// <summary>
        /// Migrates a legacy "Activeted" marker in the publisher key. A stored value of "succ" is
        /// replaced by an "Activated" value hashed with the machine ID, the form CheckActivated
        /// compares against, and the legacy value is removed. Returns true only when that migration
        /// happened; any registry error gives false.
        /// </summary>
        static public bool ResetRegesitKeyValue()
        {
            bool ret = false;
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                string activated = null;
                RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\BrameroPublisherLE", true);
                if (sf != null &&  sf.GetValue("Activeted") != null)
                {
                    activated = sf.GetValue("Activeted").ToString();
                    if (activated == "succ")
                    {
                        // The new value is written before the old one is deleted, so a failure in
                        // between still leaves one marker in place.
                        sf.SetValue("Activated", LicenseUtil.HashString16("succ" + LicenseUtil.GetMachineID()));
                        sf.DeleteValue("Activeted");
                        ret = true;
                    }
                    sf.Close();
                }
            }
            catch
            { 
            }
            return ret;
        }



        #region activate key
        /// <param name="mode">0:player; 1: publisher</param>
        static public void WriteActivateKeyReg(string key, int mode)
        {
            // Stores the key in plain form, then its check copy hashed with the current MAC
            // address. Errors are swallowed, so a failed write is silent to the caller.
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.CreateSubKey("Software\\VallaRenLE");
                    rkPlayerLE.SetValue("key", key);
                    rkPlayerLE.Close();
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.CreateSubKey("Software\\BrameroPublisherLE");
                    sf.SetValue("key", key);
                    sf.Close();
                }
                // This runs only if the plain key write succeeded. A check copy without a plain
                // key is later reported as "Activate Key is missed".
                WriteActivateKeyMD5Reg(key, AppUtil.getMACAddress(), mode);
            }
            catch (Exception)
            {
            }  
        }

        /// <summary>
        /// Returns null when the key or value is absent. On a registry error it logs the message
        /// and also returns null.
        /// </summary>
        static public string ReadActivatedKeyReg(int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\VallaRenLE", true);
                    if (rkPlayerLE == null) return null;
                    if (rkPlayerLE.GetValue("key") == null) return null;
                    return rkPlayerLE.GetValue("key").ToString();
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\BrameroPublisherLE", true);
                    if (sf == null) return null;
                    if (sf.GetValue("key") == null) return null;
                    return sf.GetValue("key").ToString();
                }
            }
            catch (Exception e)
            {
                Logger.severe(e.Message);
                return null;
            }  
        }


        /// <summary>
        /// Deletes the plain key, then the check copy, skipping whatever is absent. An exception in
        /// the first part also skips removal of the check copy.
        /// </summary>
        static public void RemoveActivatedKeyReg(int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\VallaRenLE", true);
                    {
                        if (rkPlayerLE != null && rkPlayerLE.GetValue("key") != null)
                            rkPlayerLE.DeleteValue("key");
                    }
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\BrameroPublisherLE", true);
                    if (sf != null && sf.GetValue("key") != null)
                        sf.DeleteValue("key");
                }
                RemoveActivatedKeyMD5Reg(mode);

            }
            catch
            { }
        }


        #endregion

        #region activate key md5 with macaddress
        /// <summary>
        /// The check value is HashString32(key + macaddress), so a stored key validates only
        /// against the MAC it was written with.
        /// </summary>
        static public void WriteActivateKeyMD5Reg(string key, string macaddress,  int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.CreateSubKey("Software\\Microsoft\\DPL");
                    rkPlayerLE.SetValue("key", LicenseUtil.HashString32(key + macaddress));
                    rkPlayerLE.Close();
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.CreateSubKey("Software\\Microsoft\\DLE");
                    sf.SetValue("key", LicenseUtil.HashString32(key + macaddress));
                    sf.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns null when the check copy is absent or on any error.
        /// </summary>
        static public string ReadActivatedKeyMD5Reg(int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\Microsoft\\DPL", true);
                    if (rkPlayerLE == null) return null;
                    if (rkPlayerLE.GetValue("key") == null) return null;
                    return rkPlayerLE.GetValue("key").ToString();
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\Microsoft\\DLE", true);
                    if (sf == null) return null;
                    if (sf.GetValue("key") == null) return null;
                    return sf.GetValue("key").ToString();
                }
            }
            catch
            {
                return null;
            }
        }

        static public void RemoveActivatedKeyMD5Reg(int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\Microsoft\\DPL", true);
                    {
                        if (rkPlayerLE != null && rkPlayerLE.GetValue("key") != null)
                            rkPlayerLE.DeleteValue("key");
                    }
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\Microsoft\\DLE", true);
                    if (sf != null && sf.GetValue("key") != null)
                        sf.DeleteValue("key");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Decides whether a stored key validates on this machine. The result has MachineID set to
        /// the current MAC and ActivateKey left empty unless a key validates. Null is returned only
        /// when an exception escapes.
        /// </summary>
        static public PlayerInfor GetActivatedPlayerInfor(int mode)
        {
            try
            {
                PlayerInfor infor = new PlayerInfor("", "", "", "", "", "", "",
                    "", "", "", "", "", "", "",
                    "", "", "", "", "");
                infor.MachineID = AppUtil.getMACAddress();
                string activatekey = ReadActivatedKeyReg(mode);
                string activatekeymd5 = ReadActivatedKeyMD5Reg(mode);

                // With neither copy stored, the product has never been activated here.
                if (string.IsNullOrEmpty(activatekey) && string.IsNullOrEmpty(activatekeymd5))
                {
                    Logger.severe("Activate Key is empty");
                    return infor;
                }

                // A plain key without a check copy is accepted only if the legacy "Activated"
                // marker matches this machine. The check copy is then created and the marker
                // dropped, so later runs take the hash path below.
                if (!string.IsNullOrEmpty(activatekey) && string.IsNullOrEmpty(activatekeymd5))
                {
                    if (RegisterUtil.CheckActivated(mode))
                    {
                        RegisterUtil.WriteActivateKeyMD5Reg(activatekey, AppUtil.getMACAddress(), mode);
                        RegisterUtil.RemoveActivatedReg(mode);
                        Logger.info("Old MD5 Activate Key.");
                        infor.ActivateKey = activatekey;
                        return infor;
                    }
                    else
                    {
                        Logger.severe("MD5 Activate Key is empty");
                        return infor;
                    }
                }


                // A check copy cannot be verified without its plain key.
                if (string.IsNullOrEmpty(activatekey) && !string.IsNullOrEmpty(activatekeymd5))
                {
                    Logger.severe("Activate Key is missed");
                    return infor;
                }
 
                // Every MAC recorded in the registry is tried in turn. The first one that matches
                // becomes MachineID.
                ArrayList list = AppUtil.getAllMACAddressFromRegistry();
                if(list != null && list.Count > 0)
                {
                    bool isactivated = false;
                    string encrypt_str = null;
                    foreach (string mac in list)
                    {
                        // Three hash forms are accepted per MAC: key+mac, key+mac+current disk
                        // serial, and key+mac+old disk serial. A match on either disk form
                        // rewrites the check copy in the key+mac form, so the next run matches on
                        // the first test.
                        encrypt_str = LicenseUtil.HashString32(activatekey + mac);
                        if (encrypt_str == activatekeymd5)
                        {
                            isactivated = true;
                        }

                        if (!isactivated)
                        {
                            encrypt_str = LicenseUtil.HashString32(activatekey + mac + AppUtil.getDiskSerialNumber());
                            if (encrypt_str == activatekeymd5)
                            {
                                WriteActivateKeyMD5Reg(activatekey, mac, mode);
                                isactivated = true;
                            }
                        }

                        if (!isactivated)
                        {
                            encrypt_str = LicenseUtil.HashString32(activatekey + mac + AppUtil.getDiskSerialNumberOld());
                            if (encrypt_str == activatekeymd5)
                            {
                                WriteActivateKeyMD5Reg(activatekey, mac, mode);
                                isactivated = true;
                            }
                        }

                        if (isactivated)
                        {
                            Logger.info("Activate Key is right. Activated Mac Address is " + mac);
                            infor.MachineID = mac;
                            infor.ActivateKey = activatekey;
                            return infor;
                        }
                    }
                }
                Logger.info("All Mac Addresses are not activated.");
                return infor;
            }
            catch(Exception e)
            {
                Logger.severe("Get Activate Key or Mac Address error: " + e.Message);
                return null ;
            }
        }

        /// <summary>
        /// Splits a 20-character key into groups of 2-4-4-4-4-2, e.g. ABCDEFGHIJKLMNOPQRST becomes
        /// AB-CDEF-GHIJ-KLMN-OPQR-ST. Null, empty or any other length gives an empty string.
        /// </summary>
        static public string GetFormatActivateKey(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || key.Length != 20)
                {
                    return "";
                }
                return key.Substring(0, 2) + "-" + key.Substring(2, 4) + "-" + key.Substring(6, 4) + "-"
                        + key.Substring(10, 4) + "-" + key.Substring(14, 4) + "-" + key.Substring(18, 2);
            }
            catch
            {
                return "";
            }
        }




        #endregion

        #region License and register
        /// <summary>
        /// Records today's date as yyyy-MM-dd under the product key and its HashString16 under the
        /// check key. The hash is written first; if the plain write then fails, readStartDateReg
        /// finds only one copy and returns null.
        /// </summary>
        static public void writeStartDateReg(int mode)
        {
            try
            {
                DateTime today = DateTime.Now;
                string timestr = today.ToString("yyyy-MM-dd");
                writeStartDateMD5Reg(LicenseUtil.HashString16(timestr), mode);

                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.CreateSubKey("Software\\VallaRenLE");
                    rkPlayerLE.SetValue("started", timestr);
                    rkPlayerLE.Close();
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.CreateSubKey("Software\\BrameroPublisherLE");
                    sf.SetValue("started", timestr);
                    sf.Close();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Returns the sentinel "need write" when neither copy exists, and the date string when
        /// both exist and the hash matches. It returns null when only one copy exists, when the
        /// hash differs, or on error.
        /// </summary>
        static public string readStartDateReg(int mode)
        {
            try
            {
                string encrypt_time = readStartDateMD5Reg(mode);
                string timestr = null;
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\VallaRenLE", true);
                    if (rkPlayerLE != null && rkPlayerLE.GetValue("started") != null)
                        timestr = rkPlayerLE.GetValue("started").ToString();  
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\BrameroPublisherLE", true);
                    if (sf != null && sf.GetValue("started") != null)
                       timestr = sf.GetValue("started").ToString();                    
                }
                if (string.IsNullOrEmpty(encrypt_time) && string.IsNullOrEmpty(timestr))
                {
                    return "need write";
                }
                else if (!string.IsNullOrEmpty(encrypt_time) && !string.IsNullOrEmpty(timestr))
                {
                    if (encrypt_time == LicenseUtil.HashString16(timestr))
                        return timestr;
                    else
                        return null;
                }
                else
                {
                    return null;
                }
            }
            catch
            { return null; }
        }




        static public void writeStartDateMD5Reg(string timeStr,  int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.CreateSubKey("Software\\Microsoft\\DPL");
                    rkPlayerLE.SetValue("started", timeStr);
                    rkPlayerLE.Close();
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.CreateSubKey("Software\\Microsoft\\DLE");
                    sf.SetValue("started", timeStr);
                    sf.Close();
                }
            }
            catch
            { }
        }

        static public string readStartDateMD5Reg(int mode)
        {
            try
            {
                string timestr = null;
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\Microsoft\\DPL", true);
                    if (rkPlayerLE != null && rkPlayerLE.GetValue("started") != null)
                        timestr = rkPlayerLE.GetValue("started").ToString();
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\Microsoft\\DLE", true);
                    if (sf != null && sf.GetValue("started") != null)
                        timestr = sf.GetValue("started").ToString();
                }
                return timestr;
            }
            catch
            { return null; }
        }

        static public void RemoveStartFile()
        {
            try
            {
                string startfilepath = AppUtil.GetAppPath() + "system\\publisher.start";
                FileUtil.DeleteFile(startfilepath);
            }
            catch
            { }
        }

        /// <summary>
        /// Returns the trial days left, or 0 when the trial is over or the stored date cannot be
        /// verified. On the first run it writes today's date and reads it back, so a failed write
        /// also gives 0.
        /// </summary>
        static public int CheckStartDate(int mode)
        {
            try
            {
                string timestr = readStartDateReg(mode);
                if (string.IsNullOrEmpty(timestr))
                {
                    return 0;
                }
                else if (timestr == "need write")
                {
                    writeStartDateReg(mode);
                    timestr = readStartDateReg(mode);
                    if (string.IsNullOrEmpty(timestr))
                    {
                        return 0;
                    }
                }
                DateTime start_date = DateTime.Parse(timestr);
                TimeSpan diff = DateTime.Now - start_date;
                // Example: a start 10 days ago gives 45 - 10 = 35. A future start date makes diff
                // negative and left_days exceed MaxDays, which returns 0. A value of exactly 1
                // falls through to the final return 0.
                int left_days = MaxDays - diff.Days;
                if (left_days <= 0 || left_days > MaxDays)
                {
                    return 0;
                }
                else if (left_days > 1)
                {
                    return left_days;
                }
            }
            catch
            { }
            return 0;
        }

        /// <summary>
        /// Reads the legacy "Activated" marker. Returns null when it is absent or on error.
        /// </summary>
        static public string ReadActivatedReg(int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\VallaRenLE", true);
                    if (rkPlayerLE == null) return null;
                    if (rkPlayerLE.GetValue("Activated") == null) return null;
                    string aztivated = rkPlayerLE.GetValue("Activated").ToString();
                    return aztivated;
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\BrameroPublisherLE", true);
                    if (sf == null) return null;
                    if (sf.GetValue("Activated") == null) return null;
                    string aztivated = sf.GetValue("Activated").ToString();
                    return aztivated;
                }
            }
            catch
            { return null; }
        }

        /// <summary>
        /// Returns true whenever the marker is gone afterwards, including when it never existed. It
        /// returns false only on a registry error.
        /// </summary>
        static public bool RemoveActivatedReg(int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\VallaRenLE", true);
                    if (rkPlayerLE == null || rkPlayerLE.GetValue("Activated") == null)
                    {
                        return true;
                    }
                    else
                    {
                        rkPlayerLE.DeleteValue("Activated");
                        return true;
                    }
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\BrameroPublisherLE", true);
                    if (sf == null || sf.GetValue("Activated") == null)
                    {
                        return true;
                    }
                    else
                    {
                        sf.DeleteValue("Activated");
                        return true;
                    }
                }
            }
            catch
            { return false; }
        }

        /// <summary>
        /// True only when the stored marker equals HashString16("succ" + machine ID). Any exception
        /// gives false.
        /// </summary>
        static public bool CheckActivated(int mode)
        {
            try
            {
                string activated = ReadActivatedReg(mode);
                string str = "succ" + LicenseUtil.GetMachineID();
                string activate = LicenseUtil.HashString16(str);
                if (activated == activate)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region email
        /// <summary>
        /// This has no try/catch, unlike the other writers, so registry errors reach the caller.
        /// </summary>
        static public void WriteActivatedEmailReg(int mode, string email)
        {
            RegistryKey rkCurrentUser = Registry.CurrentUser;
            if (mode == 0)
            {
                RegistryKey rkPlayerLE = rkCurrentUser.CreateSubKey("Software\\VallaRenLE");
                rkPlayerLE.SetValue("email", email);
                rkPlayerLE.Close();
            }
            else
            {
                RegistryKey sf = rkCurrentUser.CreateSubKey("Software\\BrameroPublisherLE");
                sf.SetValue("email", email);
                sf.Close();
            }
        }

        static public string ReadActivatedEmailReg(int mode)
        {
            try
            {
                RegistryKey rkCurrentUser = Registry.CurrentUser;
                if (mode == 0)
                {
                    RegistryKey rkPlayerLE = rkCurrentUser.OpenSubKey("Software\\VallaRenLE", true);
                    if (rkPlayerLE == null) return null;
                    if (rkPlayerLE.GetValue("email") == null) return null;
                    string email = rkPlayerLE.GetValue("email").ToString();
                    return email;
                }
                else
                {
                    RegistryKey sf = rkCurrentUser.OpenSubKey("Software\\BrameroPublisherLE", true);
                    if (sf == null) return null;
                    if (sf.GetValue("email") == null) return null;
                    string email = sf.GetValue("email").ToString();
                    return email;
                }
            }
            catch
            { return null; }
        }
        #endregion

               #region register server
        /// <summary>
        /// Posts the registration and parses the saved reply. Returns "ok" for mode 0 or "ok-" plus
        /// the pub_key otherwise, and an error text in every other case.
        /// </summary>
        static public string ActivatServer(int mode, RegisterInfo register_info)
        {
            try
            {
                string url = "http://activation.example/le/le2_register2_do.php"; 
                string content = "";
                if (register_info != null)
                {
                    content = register_info.ToPostString();
                }

                string activationfilepath = AppUtil.GetAppPath() + "activation.xml";
                // The old reply file is deleted first, so a failed post cannot leave an earlier
                // reply behind to be parsed.
                FileUtil.DeleteFile(activationfilepath);

                bool isSucceced = HTTPFileUtil.PostData(url, content, activationfilepath);

                if (isSucceced)
                {
                    if (mode == 0)
                    {
                        return CheckActivationMsg(activationfilepath, register_info.MacAddress);
                    }
                    else
                    {
                        return CheckPublisherActivationMsg(activationfilepath, register_info.MacAddress);
                    }
                }
                else
                {
                    return "Cannot connect server!";
                }
            }
            catch(Exception e)
            {
                return "You must have Internet connection to activate the product: " + e.Message;
            }
        }

        /// <summary>
        /// Uses the short post form and the player-style reply check. ERR0001 means the post failed
        /// and ERR0002 means an exception.
        /// </summary>
        static public string DeactivatServer(RegisterInfo register_info)
        {
            try
            {
                string url = "http://activation.example/le/le2_deactivate_do.php";
                string content = "";
                if (register_info != null)
                {
                    content = register_info.ToShortPostString();
                }

                string activationfilepath = AppUtil.GetAppPath() + "deactivation.xml";
                FileUtil.DeleteFile(activationfilepath);

                bool isSucceced = HTTPFileUtil.PostData(url, content, activationfilepath);

                if (isSucceced)
                {
                    return CheckActivationMsg(activationfilepath, register_info.MacAddress);
                }
                else
                {
                    return "ERR0001";
                }
            }
            catch (Exception e)
            {
                return "ERR0002: " + e.Message;
            }
        }

        /// <summary>
        /// Accepts the reply only when stat is OK, pub_key is present, and hash equals
        /// HashString16("OK" + mac_address), which ties the reply to the MAC that was sent.
        /// Otherwise it reports the msg element's code and desc, then falls back to the err
        /// element's code and msg. If neither element exists, the outer catch returns ERR0003.
        /// </summary>
        static public string CheckPublisherActivationMsg(string localFilePath, string mac_address)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver keeps the parser from fetching external DTDs or entities.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(localFilePath);
                XmlElement rsp = (XmlElement)xmlDoc.GetElementsByTagName("rsp")[0];
                string stat = rsp.GetAttribute("stat");
                string hash = rsp.GetAttribute("hash");
                string pub_key = rsp.GetAttribute("pub_key");
                if (stat == "OK"
                    && !string.IsNullOrEmpty(hash)
                    && !string.IsNullOrEmpty(pub_key))
                {
                    string encrypt_str = LicenseUtil.HashString16(stat + mac_address);
                    if (encrypt_str == hash)
                    {
                        return "ok-" + pub_key;
                    }
                }
                // When there is no msg element the lookup yields null and the attribute read
                // throws. This catch lets such a reply fall through to the err form.
                try
                {
                    XmlElement msg = (XmlElement)rsp.GetElementsByTagName("msg")[0];
                    string desc = msg.GetAttribute("desc");
                    string code = msg.GetAttribute("code");
                    return code + ": " + desc;
                }
                catch
                { }
                XmlElement err = (XmlElement)rsp.GetElementsByTagName("err")[0];
                string errmsg = err.GetAttribute("msg");
                string errcode = err.GetAttribute("code");
                return errcode + ": " + errmsg;
            }
            catch (Exception e)
            {
                return "ERR0003: " + e.Message;
            }
        }


        /// <summary>
        /// Applies the same checks as the publisher variant but without pub_key, and returns plain
        /// "ok" on success.
        /// </summary>
        static public string CheckActivationMsg(string localFilePath, string mac_address)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(localFilePath);
                XmlElement rsp = (XmlElement)xmlDoc.GetElementsByTagName("rsp")[0];
                string stat = rsp.GetAttribute("stat");
                string hash = rsp.GetAttribute("hash");
                if (stat == "OK"
                    && !string.IsNullOrEmpty(hash))
                {
                    string encrypt_str = LicenseUtil.HashString16(stat + mac_address);
                    if (encrypt_str == hash)
                    {
                        return "ok";
                    }
                }
                try
                {
                    XmlElement msg = (XmlElement)rsp.GetElementsByTagName("msg")[0];
                    string desc = msg.GetAttribute("desc");
                    string code = msg.GetAttribute("code");
                    return code + ": " + desc;
                }
                catch
                { }
                XmlElement err = (XmlElement)rsp.GetElementsByTagName("err")[0];
                string errmsg = err.GetAttribute("msg");
                string errcode = err.GetAttribute("code");
                return errcode + ": " + errmsg;
            }
            catch (Exception e)
            {
                return "ERR0003: " + e.Message;
            }
        }


        /// <summary>
        /// The root element must be named "field". Null input, unparsable XML or any other root
        /// gives null.
        /// </summary>
        static public RegisterInfo GetRigsterInfoFromXMLString(string xml_string)
        {
            try
            {
                if (xml_string == null) return null;
                XmlNode rootNode = XMLUtil.readRootNode(xml_string);
                if (rootNode == null) return null;
                XmlElement register_element = (XmlElement)rootNode;
                return GetRegisterInfoFromXMLNode(register_element);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Free-text fields are URL-decoded, while mac, harddrive, keys, IPs and ports are taken
        /// verbatim. Any exception gives null.
        /// </summary>
        static public RegisterInfo GetRegisterInfoFromXMLNode(XmlElement register_element)
        {
            try
            {
                if (register_element == null) return null;
                string firstname = HttpUtility.UrlDecode(register_element.GetAttribute("firstname"));
                string lastname = HttpUtility.UrlDecode(register_element.GetAttribute("lastname"));
                string phone = HttpUtility.UrlDecode(register_element.GetAttribute("phone"));
                string useremail = HttpUtility.UrlDecode(register_element.GetAttribute("useremail"));
                string mac = register_element.GetAttribute("mac");
                string harddrive = register_element.GetAttribute("harddrive");
                string num_rplayers = register_element.GetAttribute("num_rplayers");
                string edition = register_element.GetAttribute("edition");
                string system_key = register_element.GetAttribute("system_key");
                string pub_key = register_element.GetAttribute("pub_key");
                string os = register_element.GetAttribute("os");
                string language = register_element.GetAttribute("language");
                string lan_ip = register_element.GetAttribute("lan_ip");
                string wan_ip = register_element.GetAttribute("wan_ip");
                string port1 = register_element.GetAttribute("port1");
                string port2 = register_element.GetAttribute("port2");
                string organization = HttpUtility.UrlDecode(register_element.GetAttribute("organization"));
                string country = HttpUtility.UrlDecode(register_element.GetAttribute("country"));
                string state = HttpUtility.UrlDecode(register_element.GetAttribute("state"));
                string city = HttpUtility.UrlDecode(register_element.GetAttribute("city"));
                string address = HttpUtility.UrlDecode(register_element.GetAttribute("address"));
                string zip = HttpUtility.UrlDecode(register_element.GetAttribute("zip"));
                RegisterInfo infor = new RegisterInfo(firstname, lastname, phone, useremail, mac, harddrive,
                    num_rplayers, edition, system_key, pub_key, os, language, lan_ip, wan_ip, port1, port2,
                    organization, country, state, city, address, zip);
                return infor;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes the same fields as GetRegisterInfoFromXMLNode, but reads them from the settings
        /// file. Any exception gives null.
        /// </summary>
        static public RegisterInfo GetRegisterInfoFromConfig()
        {
            try
            {
                string firstname = HttpUtility.UrlDecode(XMLSettings.readString("firstname"));
                string lastname = HttpUtility.UrlDecode(XMLSettings.readString("lastname"));
                string phone = HttpUtility.UrlDecode(XMLSettings.readString("phone"));
                string useremail = HttpUtility.UrlDecode(XMLSettings.readString("useremail"));

                string mac = XMLSettings.readString("mac");
                string harddrive = XMLSettings.readString("harddrive");
                string num_rplayers = XMLSettings.readString("num_rplayers");
                string edition = XMLSettings.readString("edition");
                string system_key = XMLSettings.readString("system_key");
                string pub_key = XMLSettings.readString("pub_key");

                string os = XMLSettings.readString("os");
                string language = XMLSettings.readString("language");
                string lan_ip = XMLSettings.readString("lan_ip");
                string wan_ip = XMLSettings.readString("wan_ip");
                string port1 = XMLSettings.readString("port1");
                string port2 = XMLSettings.readString("port2");


                string organization = HttpUtility.UrlDecode(XMLSettings.readString("organization"));
                string country = HttpUtility.UrlDecode(XMLSettings.readString("country"));
                string state = HttpUtility.UrlDecode(XMLSettings.readString("state"));
                string city = HttpUtility.UrlDecode(XMLSettings.readString("city"));
                string address = HttpUtility.UrlDecode(XMLSettings.readString("address"));
                string zip = HttpUtility.UrlDecode(XMLSettings.readString("zip"));

                RegisterInfo infor = new RegisterInfo(firstname, lastname, phone, useremail, mac, harddrive,
                    num_rplayers, edition, system_key, pub_key, os, language, lan_ip, wan_ip, port1, port2,
                    organization, country, state, city, address, zip);

                return infor;
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
