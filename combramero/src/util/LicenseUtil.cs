using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using com.bramero.objects;
namespace com.bramero.util
{
    public class LicenseUtil
    {
        public static int MaxTrailPlayerNum = 5;
        public static int MaxPlayerNum = 50;
        public static int MinPlayerNum = 1;//兼容从1开始的early key
        public static int ProPlayerNum = 30;
        public static string STANDARD = "st";
        public static string PROFESSIONAL = "pr";
        public static string PU_CODE = "PU";
        /// <summary>
        /// The array takes the edition strings when the class is initialized. Its order decides
        /// which edition the license searches try first at each player count.
        /// </summary>
        public static string[] Editions = new string[] { STANDARD, PROFESSIONAL };
        public static string DY_CODE = "DY";
        public static string AC_CODE = "AC";
        public static string AO_CODE = "AO";
        public static string PA_CODE = "PA";
        public static string DO_CODE = "DO";
        /// <summary>
        /// HashString16 
        /// </summary>
        /// <param name="ConvertString"></param>
        /// <returns></returns>
        public static string HashString16(string ConvertString)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Encoding.Default depends on the platform, so hashes of non-ASCII text can differ
            // between systems. BitConverter gives uppercase hex, and bytes 4 to 11 of the MD5
            // become 16 characters.
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(ConvertString));
            string interimResult_SixteenCharacters = BitConverter.ToString(hash, 4, 8);
            interimResult_SixteenCharacters = interimResult_SixteenCharacters.Replace("-", "");
            return interimResult_SixteenCharacters;
        }

        /// <summary>
        /// HashString32
        /// </summary>
        /// <param name="ConvertString"></param>
        /// <returns></returns>
        public static string HashString32(string ConvertString)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(ConvertString));
            // The 16 MD5 bytes become 32 uppercase hex characters once the dashes are removed.
            string interimResult_ThirtyTwoCharacters = BitConverter.ToString(hash);
            interimResult_ThirtyTwoCharacters = interimResult_ThirtyTwoCharacters.Replace("-", "");
            return interimResult_ThirtyTwoCharacters;
        }
       

        /// <summary>
        /// GetMachineID
        /// </summary>
        /// <returns></returns>
        public static string GetMachineID() 
        {
            try
            {
                string macAddr = AppUtil.getMACAddress();
                if(string.IsNullOrEmpty(macAddr))
                {
                    return null;
                }
                int macLength = macAddr.Length;
                string strMacLength = macLength.ToString("D2");
                // The ID is always 64 characters: the MAC and a 62-minus-MAC-length prefix of the
                // old ID fill 62, and the two digits of the MAC length wrap them. For example, a
                // 12-character MAC gives a prefix of 50, "1" + 24 interleaved + 38 remaining +
                // "2". A MAC longer than 62 makes the length negative, Substring throws and the
                // method returns null.
                int tmpLen = 62 - macLength;
                string tmpMachineID = GetMachineIDOld().Substring(0, tmpLen);
                string result = "";
                string tmp = "";
                int i = 0;
                if (macLength < tmpLen)
                {
                    for (i = 0; i < macLength; i++)
                    {
                        tmp = tmp + macAddr[i].ToString() + tmpMachineID[i].ToString();
                    }
                    tmp += tmpMachineID.Substring(i);
                }
                else
                {
                    for (; i < tmpLen; i++)
                    {
                        tmp = tmp + macAddr[i].ToString() + tmpMachineID[i].ToString();
                    }
                    tmp += macAddr.Substring(i);
                }
                result = strMacLength[0] + tmp + strMacLength[1];
                return result;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// GetMachineIDOld
        /// </summary>
        /// <returns></returns>
        private static string GetMachineIDOld()
        {
            string macAddr = HashString32(AppUtil.getMACAddress());
            string tmpInfo = HashString32("BrameroPublisher");
            // Going from 31 down to 0 keeps every lower insertion index on its original character,
            // so the result is t0 m0 t1 m1 … t31 m31. That is 64 characters, with each character
            // of the constant's hash placed before the MAC hash character of the same index.
            for (int j = 31; j >= 0; j--)
            {
                macAddr = macAddr.Insert(j, tmpInfo[j].ToString());
            }
            return macAddr;
        }
        
        /// <summary>
        /// GenerateLicense
        /// </summary>
        /// <param name="machine_key"></param>
        /// <returns></returns>
        private static string GetLicense( string machine_key, string player_num, string version)
        {
            try
            {
                string interim_result_1 = HashString32(machine_key + player_num) + HashString16(version+player_num);
                string interim_result_2 = LicenseUtil.HashString16("BrameroPublisher" + player_num + "MaxRemotePlayer");
                // Descending k keeps each insert at 3k in front of original character 3k. The 48
                // characters become groups of one interim_result_2 character plus three hash
                // characters, so every 4th position (0, 4, … 60) comes from interim_result_2. That
                // makes 64 characters in all.
                for (int k = 15; k >= 0; k--)
                {
                    interim_result_1 = interim_result_1.Insert((k * 3), interim_result_2[k].ToString());
                }
                return interim_result_1;
            }
            catch
            {
                return "";
            }
        }
        public static string OldGetLicense(string machine_key, string player_num)
        {
            try
            {
                string interim_result_1 = HashString32(machine_key) + HashString16(player_num);
                string interim_result_2 = LicenseUtil.HashString16("BrameroPublisher" + player_num + "MaxRemotePlayer");
                // Inserting at 2k puts one interim_result_2 character before each pair of the
                // first 32 characters. The last 16 characters, HashString16(player_num), stay as
                // they are. 48 + 16 gives 64, the length OldCheckLicense requires.
                for (int k = 15; k >= 0; k--)
                {
                    interim_result_1 = interim_result_1.Insert( k * 2, interim_result_2[k].ToString());
                }
                return interim_result_1;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// GetLicense-old method
        /// support :Professional 1 、2 and above
        /// </summary>
        /// <param name="machine_key"></param>
        /// <param name="player_num"></param>
        /// <returns></returns>
        private static string OldGetLicense(string machine_key, string player_num,string version)
        {
            try
            {
                // The player count enters this key only through interim_result_2, and the edition
                // only through the 16-character tail.
                string interim_result_1 = HashString32(machine_key) + HashString16(version);
                string interim_result_2 = LicenseUtil.HashString16("BrameroPublisher" + player_num + "MaxRemotePlayer");
                for (int k = 15; k >= 0; k--)
                {
                    interim_result_1 = interim_result_1.Insert(k * 2, interim_result_2[k].ToString());
                }
                return interim_result_1;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// CheckLicense base on license file
        /// </summary>
        /// <returns></returns> 

        private static LicenseInfo CheckLicense()
        {
            try
            {
                // The current key format is tried first, then the older ones, on the same string.
                string keyStr = LicenseUtil.ReadLicenseFile();
                LicenseInfo info = CheckLicense(keyStr);
                if(info==null)
                {
                    info = OldCheckLicense(keyStr);
                }
                return info;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// CheckLicense base on key's string
        /// </summary>
        /// <param name="keyStr"></param>
        /// <returns></returns>
        public static LicenseInfo CheckLicense(string keyStr)
        {
            try
            {
                // Only this format trims the key. OldCheckLicense compares the untrimmed string,
                // so a key with surrounding spaces can only match here.
                if (string.IsNullOrEmpty(keyStr) || keyStr.Trim().Length != 64)
                {
                    return null;
                }
                string key = keyStr.Trim();
                string machineKey = GetMachineID();
                LicenseInfo info = null;
                // Keys carry no readable fields, so every player count from 0 to MaxPlayerNum is
                // tried with each edition. The first match wins: lower counts first, and "st"
                // before "pr" at each count. A null machine ID concatenates as empty, so matching
                // is still attempted.
                for (int i = 0; i <= MaxPlayerNum; i++)
                {
                    if (info != null) break;
                    for (int j = 0; j < Editions.Length;j++ )
                    {
                        string str = GetLicense(machineKey, i.ToString(), Editions[j].ToLower());
                        if (string.IsNullOrEmpty(str)) continue;
                        if (str == key)
                        {
                            info = new LicenseInfo(LicenseUtil.DO_CODE, i, Editions[j].ToLower());
                            break;
                        }
                    }
                }
                if (info == null)
                {
                    return null;
                }
                // A matched count lies between 0 and MaxPlayerNum, so the clamp only matters if
                // these limits change. A standard key with any count above 0 is reduced to one
                // player.
                if (info.PlayerNumber <= 0)
                {
                    info.PlayerNumber = 0;
                }
                else
                {
                    if (info.EditionVersion == LicenseUtil.PROFESSIONAL)
                    {
                        if (info.PlayerNumber < LicenseUtil.MinPlayerNum)
                        {
                            info.PlayerNumber = LicenseUtil.MinPlayerNum;
                        }
                        else if (info.PlayerNumber > LicenseUtil.MaxPlayerNum)
                        {
                            info.PlayerNumber = LicenseUtil.MaxPlayerNum;
                        }
                    }
                    else
                    {
                        info.EditionVersion = LicenseUtil.STANDARD;
                        info.PlayerNumber = 1;
                    }
                }
                return info;
            }
            catch { return null; }
        }
        public static LicenseInfo OldCheckLicense(string keyStr)
        {
            try
            {
                if (string.IsNullOrEmpty(keyStr) || keyStr.Length != 64)
                {
                    return null;
                }
                string machineKey = GetMachineID();
                LicenseInfo info = null;
                for (int i = 0; i <= MaxPlayerNum; i++)
                {
                    if (info != null) break;
                    for (int j = 0; j < Editions.Length; j++)
                    {
                        string str = OldGetLicense(machineKey, i.ToString(),Editions[j].ToLower());
                        if (string.IsNullOrEmpty(str)) continue;
                        if (str == keyStr)
                        {
                            info = new LicenseInfo(LicenseUtil.DO_CODE, i, Editions[j].ToLower());
                            break;
                        }
                    }
                }
                // If the edition-bearing old format does not match, the oldest format is tried.
                // Its edition is always taken as professional, because the key does not encode
                // one.
                if (info == null)
                {
                    for (int i = 0; i <= MaxPlayerNum; i++)
                    {
                        string str = OldGetLicense(machineKey, i.ToString());
                        if (string.IsNullOrEmpty(str)) continue;
                        if (str == keyStr)
                        {
                            info = new LicenseInfo(LicenseUtil.DO_CODE, i, LicenseUtil.PROFESSIONAL);
                            break;
                        }
                    }
                }
                if (info == null)
                {
                    return null;
                }
                if (info.PlayerNumber <= 0)
                {
                    info.PlayerNumber = 0;
                }
                else
                {
                    if (info.EditionVersion == LicenseUtil.PROFESSIONAL)
                    {
                        if (info.PlayerNumber < LicenseUtil.MinPlayerNum)
                        {
                            info.PlayerNumber = LicenseUtil.MinPlayerNum;
                        }
                        else if (info.PlayerNumber > LicenseUtil.MaxPlayerNum)
                        {
                            info.PlayerNumber = LicenseUtil.MaxPlayerNum;
                        }
                    }
                    else
                    {
                        info.EditionVersion = LicenseUtil.STANDARD;
                        info.PlayerNumber = 1;
                    }
                }
                return info;
            }
            catch { return null; }
        }

        /// <summary>
        /// 读取授权文件<bramero.license>
        /// </summary>
        /// <returns></returns>
        public static string ReadLicenseFile()
        {
            string license_file_path_name = AppUtil.GetAppPath() + "system\\" + "bramero.license";
            try
            {
                if (!File.Exists(license_file_path_name))
                {
                    return null;
                }
                StreamReader srReader = File.OpenText(license_file_path_name);
                if (srReader != null)
                {
                    string strLine = srReader.ReadLine();
                    srReader.Close();
                    if (strLine != null)
                    {
                        // Only the first line is read, and the value is the trimmed text after the
                        // first '='. A line starting with '=', an empty value, a missing file or
                        // any I/O error all give null.
                        int lIndex = strLine.IndexOf("=");
                        if (lIndex > 0 && strLine.Length - lIndex > 0)
                        {
                            string strTempLine = strLine.Substring(lIndex + 1).Trim();
                            if (strTempLine != null && strTempLine.Length > 0)
                            {
                                return strTempLine;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        #region 支持选择其他授权模式
        /// <summary>
        /// 通过激活码获取授权信息
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="install_license"></param>
        /// <returns></returns>
        public static LicenseInfo CheckLicenseWithActivateKey(int mode,LicenseInfo install_license)
        {
            try
            {
                string act_key = "";
                PlayerInfor player = RegisterUtil.GetActivatedPlayerInfor(0);
                if (player != null && player.ActivateKey != null)
                {
                    act_key = player.ActivateKey;
                }
                // Only 20-character keys are accepted. The first two characters become the
                // upper-cased company code.
                if (string.IsNullOrEmpty(act_key) || act_key.Length != 20)
                {
                    return null;
                }
                string company_code = act_key.Substring(0, 2).ToUpper();
                if (mode == 0)//standalone
                {
                    // In standalone mode, only an "L1" suffix means standard, so "L2" and any
                    // other suffix fall through to professional.
                    if (act_key.EndsWith("PU"))
                    {
                        return new LicenseInfo(company_code, 0, LicenseUtil.PROFESSIONAL);
                    }
                    else if (act_key.EndsWith("L1"))
                    {
                        return new LicenseInfo(company_code, 0, LicenseUtil.STANDARD);
                    }
                    else
                    {
                        return new LicenseInfo(company_code, 0, LicenseUtil.PROFESSIONAL);
                    }
                }
                else
                {

                    // A null install_license throws here, and the method returns null.
                    if (install_license.PlayerNumber > 1)                        
                    {
                        return new LicenseInfo(company_code, install_license.PlayerNumber, LicenseUtil.PROFESSIONAL);
                    }
                    else
                    {
                        return new LicenseInfo(company_code, 1, LicenseUtil.STANDARD);
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// 根据授权生成激活码
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="install_license"></param>
        /// <returns></returns>
        public static string GetActivateKeyFromLicenseInfo(int mode, LicenseInfo install_license)
        {
            try
            {
                if (install_license == null)
                {
                    return null;
                }
                string company_code = "";
                string edition_code = "";
                company_code = install_license.CompanyCode;
                if (mode == 0)
                {
                    if (install_license.EditionVersion == LicenseUtil.STANDARD)
                    {
                        edition_code = "L1";
                    }
                    else
                    {
                        edition_code = "L2";
                    }
                }
                else
                {
                    if (install_license.EditionVersion == LicenseUtil.STANDARD)
                    {
                        edition_code = "P1";
                    }
                    else
                    {
                        edition_code = "P2";
                    }
                }
                // 2 + 16 + 2 gives the 20 characters CheckLicenseWithActivateKey requires. A null
                // company code concatenates as empty and gives 18.
                string str = company_code + "XXXXXXXXXXXXXXXX" + edition_code;
                return str;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// 保存授权于文件中
        /// </summary>
        /// <param name="key"></param>
        public static void WriteKeyFile(string key)
        {
            string fileName = "bramero.key";
            try
            {
                string okPath = AppUtil.GetAppPath() + "system\\";
                if (!Directory.Exists(okPath))
                {
                    Directory.CreateDirectory(okPath);
                }
                fileName = okPath + fileName;
                // The old file is removed first so it is replaced outright. The "key=" prefix is
                // what ReadKeyFile splits on, and failures are silently ignored.
                FileUtil.DeleteFile(fileName);
                StreamWriter okTxt = File.CreateText(fileName);
                okTxt.WriteLine("key=" + key);
                okTxt.Flush();
                okTxt.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 从文件读取授权
        /// </summary>
        /// <returns></returns>
        public static string ReadKeyFile()
        {
            string key_file_path_name = AppUtil.GetAppPath() + "system\\" + "bramero.key";
            try
            {
                if (!File.Exists(key_file_path_name))
                {
                    return null;
                }
                StreamReader srReader = File.OpenText(key_file_path_name);
                if (srReader != null)
                {
                    string strLine = srReader.ReadLine();
                    srReader.Close();
                    if (strLine != null)
                    {
                        // The value is the trimmed text after the first '=' on the first line,
                        // matching what WriteKeyFile writes. A missing file, a line without a
                        // usable '=', an empty value or any error gives null.
                        int lIndex = strLine.IndexOf("=");
                        if (lIndex > 0 && strLine.Length - lIndex > 0)
                        {
                            string strTempLine = strLine.Substring(lIndex + 1).Trim();
                            if (strTempLine != null && strTempLine.Length > 0)
                            {
                                return strTempLine;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// 验证授权文件
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static LicenseInfo CheckInstallKey(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return null;
                }
                if (key.Length != 41)
                {
                    return null;
                }
                string left_key = key.Substring(0, 8);
                // Layout of the 41 characters: 8 for the left part, index 8 for the separator, and
                // 32 for the hash. The left part is a 2-character company code, a 4-digit player
                // number and a 2-character edition, e.g. "DY0030P2". A non-numeric count makes
                // int.Parse throw, which returns null.
                string right_key = key.Substring(9, 32);
                string company_code = left_key.Substring(0, 2);
                int player_number = int.Parse(left_key.Substring(2, 4));
                string edition = left_key.Substring(6, 2);
                // The comparison is case-sensitive against the uppercase hex from HashString32, so
                // a lowercase hash is rejected.
                if (LicenseUtil.HashString32(left_key + "Bramero") != right_key)
                {
                    return null;
                }
                // Only L1 and P1 mean standard, and any other edition code is read as
                // professional.
                if (edition == "L1" || edition == "P1")
                {
                    edition = LicenseUtil.STANDARD;
                }
                else
                {
                    edition = LicenseUtil.PROFESSIONAL;
                }
                return new LicenseInfo(company_code, player_number, edition);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 读取并检验授权文件
        /// </summary>
        /// <returns></returns>
        public static LicenseInfo CheckLicenseWithInstallKey()
        {
            try
            {
                string key = ReadKeyFile();
                // When no key file exists, a key is derived from the legacy license, written, and
                // then checked like a read key. After that the key file exists, so later calls no
                // longer consult the license file.
                if (string.IsNullOrEmpty(key))
                {
                    LicenseInfo info = CheckLicense();
                    if (info != null)
                    {
                        string edition_code = "P2";
                        int player_num = 0;
                        string pre_code = "DY";
                        // Any multi-player license becomes 30 players, whatever count it matched.
                        // A single player becomes P1. Zero players keeps the edition as L1 or L2.
                        if(info.PlayerNumber>0)
                        {
                            if(info.PlayerNumber>1)
                            {
                                edition_code = "P2";
                                player_num = 30;
                            }
                            else
                            {
                                edition_code = "P1";
                                player_num = 1;
                            }
                        }
                        else
                        {
                            player_num = 0;
                            if(info.EditionVersion==LicenseUtil.PROFESSIONAL)
                            {
                                edition_code = "L2";
                            }
                            else
                            {
                                edition_code = "L1";
                            }
                        }
                        // D4 pads the count to the four digits CheckInstallKey parses, e.g. 30
                        // gives "0030".
                        string left_key = pre_code + player_num.ToString("D4") + edition_code;
                        string right_key = LicenseUtil.HashString32(left_key + "Bramero");
                        string new_key = left_key + "-" + right_key;
                        WriteKeyFile(new_key);
                        return CheckInstallKey(new_key);
                    }
                    return null;
                }
                return CheckInstallKey(key);
            }
            catch { }
            return null;
        }

        public static LicenseInfo CheckLicenseWithInstallKey(int mode)
        {
            LicenseInfo info = null;
            try
            {
                info = CheckLicenseWithInstallKey();                                
            }
            catch { }
            // When no install key or license validates, the fallback is a standard license: 0
            // players in mode 0, otherwise 1.
            if (info == null)
            {
                if(mode==0)
                {
                    return new LicenseInfo(LicenseUtil.DO_CODE, 0, LicenseUtil.STANDARD);
                }
                else
                {
                    return new LicenseInfo(LicenseUtil.DO_CODE, 1, LicenseUtil.STANDARD);
                }
            }
            return info;
        }
        #endregion
    }
}
