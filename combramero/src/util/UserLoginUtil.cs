using System;
using System.IO;
using System.Xml;
using com.bramero.logging;
using System.Windows.Forms;
using com.bramero.objects;
using System.Security.Cryptography;

namespace com.bramero.util
{

    /// <summary>
    /// UserLoginUtil 用户登录操作类
    /// </summary>
    public class UserLoginUtil
    {
        /// <summary>
        /// Joined directly to AppUtil.GetAppPath(), so that path must end with a separator.
        /// </summary>
        private static String userConfigPath = @"resources\configs\user.xml";

        /// <summary>
        /// LoginSuccess gives the outcome and ErrorIndex the reason. The name is matched trimmed
        /// and case-insensitively, while the password is hashed as given. The method returns null
        /// only when an exception reaches the catch below.
        /// </summary>
        public static UserInfo CheckLoginInfor(string userName, string password)
        {
            try
            {
                UserInfo loginUserInfo = new UserInfo("", "", "", "", "", "", "", "", "", "", "", "", "");
                loginUserInfo.LoginSuccess = false;
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                {
                    loginUserInfo.ErrorIndex = 1;
                    return loginUserInfo;
                }
                else if (userName.Trim().ToLower() == "system")
                {
                    // System checks the same stored password as admin. The result is a fresh
                    // object, so none of the stored profile fields are returned.
                    UserInfo systemCheck = CheckPassword(GetMd5Str(password));
                    if (systemCheck != null && systemCheck.LoginSuccess)
                    {
                        loginUserInfo.LoginSuccess = true;
                        loginUserInfo.user_name = "System";
                    }
                    else
                        loginUserInfo.ErrorIndex = 3;
                    return loginUserInfo;
                }
                else if (userName.Trim().ToLower() == "admin")
                {
                    // Admin gets CheckPassword's own object, which carries the stored profile and
                    // hash.
                    password = GetMd5Str(password);         // 将密码32位加密
                    return CheckPassword(password);
                }
                else
                {
                    loginUserInfo.ErrorIndex = 4;
                    return loginUserInfo;
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]Check Login Information " + userName + " error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 检查验证密码
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        private static UserInfo CheckPassword(string password)
        {
            UserInfo userInfo = null;
            try
            {
                userInfo = GetUserInfoFromConfig();
                if (userInfo == null || string.IsNullOrEmpty(userInfo.password))
                {
                    userInfo = new UserInfo("", "admin", "", "", "", "", "", "", "", "", "", "", "");
                    userInfo.password = "3D2CF7A67A388609";
                }

                if (userInfo != null)
                {
                    if (string.IsNullOrEmpty(userInfo.password) || userInfo.password != password)
                    {
                        userInfo.ErrorIndex = 3;
                        userInfo.LoginSuccess = false;
                    }
                    else
                        userInfo.LoginSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]Check Password error: " + ex.Message);
            }
            return userInfo;
        }

        /// <summary>
        /// 提取保存在user.xml文件中的用户信息
        /// </summary>
        /// <returns></returns>
        private static UserInfo GetOldUserInfo()
        {
            //必须文件名相同，安装时会覆盖resources文件夹下的，原文件的配置失效了

            String filePath = AppUtil.GetAppPath() + userConfigPath;
            if (!File.Exists(filePath))
                return null;

            // The defaults here are user name Admin and a timeout of 60. Child elements that are
            // not listed below leave them unchanged.
            UserInfo userInfo = new UserInfo("", "Admin", "", "", "", "", "60", "", "", "", "", "", "");
            userInfo.LoginMessage = "Read user config file error!";
            userInfo.LoginSuccess = false;


            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, DTDs and external entities named in the file are not fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filePath);
                if (xmlDoc == null)
                {
                    return userInfo;
                }
                XmlNode xmlNode = xmlDoc.SelectSingleNode("user_info");
                if (xmlNode == null)
                    return null;

                XmlElement xmlElment = (XmlElement)xmlNode;

                foreach (XmlNode chfieldNode in xmlElment.ChildNodes)
                {
                    XmlElement chElement = (XmlElement)chfieldNode;
                    switch (chElement.Name)
                    {
                        case "password":
                            userInfo.password = chElement.InnerText;
                            break;
                        case "first_name":
                            userInfo.first_name = chElement.InnerText;
                            break;
                        case "last_name":
                            userInfo.last_name = chElement.InnerText;
                            break;
                        case "email":
                            userInfo.email = chElement.InnerText;
                            break;
                        case "phone":
                            userInfo.phone = chElement.InnerText;
                            break;
                        case "timeout":
                            userInfo.timeout = chElement.InnerText;
                            break;
                    }
                }

                // Here LoginSuccess only marks that the file was read.
                userInfo.LoginSuccess = true;
                return userInfo;
            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]Get Old User Information error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 提取保存在用户名txt文件里用户信息
        /// </summary>
        /// <returns></returns>
        public static UserInfo GetUserInfoFromConfig()
        {
            try
            {
                string firstname = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("firstname"));
                string lastname = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("lastname"));
                string phone = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("phone"));
                string useremail = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("useremail"));
                string timeout = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("timeout"));
                string organization = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("organization"));
                string country = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("country"));
                string state = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("state"));
                string city = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("city"));
                string address = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("address"));
                string zip = System.Web.HttpUtility.UrlDecode(XMLSettings.readString("zip"));

                var userInfo = new UserInfo("", "admin", firstname, lastname, useremail, phone, timeout, organization, country, state, city, address, zip);
                userInfo.password = XMLSettings.readString("password");

                return userInfo;

            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]GetUserInfoFromConfig error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Writes the profile fields URL-encoded. Password and timeout are not written here,
        /// because they have their own methods.
        /// </summary>
        public static bool EditUserInfoInConfig(UserInfo userInfo)
        {
            try
            {
                if (userInfo == null)
                {
                    return false;
                }

                XMLSettings.writeString("firstname", System.Web.HttpUtility.UrlEncode(userInfo.first_name));
                XMLSettings.writeString("lastname", System.Web.HttpUtility.UrlEncode(userInfo.last_name));
                XMLSettings.writeString("phone", System.Web.HttpUtility.UrlEncode(userInfo.phone));
                XMLSettings.writeString("useremail", System.Web.HttpUtility.UrlEncode(userInfo.email));
                XMLSettings.writeString("organization", System.Web.HttpUtility.UrlEncode(userInfo._organization));
                XMLSettings.writeString("country", System.Web.HttpUtility.UrlEncode(userInfo._country));
                XMLSettings.writeString("state", System.Web.HttpUtility.UrlEncode(userInfo._state));
                XMLSettings.writeString("city", System.Web.HttpUtility.UrlEncode(userInfo._city));
                XMLSettings.writeString("address", System.Web.HttpUtility.UrlEncode(userInfo._address));
                XMLSettings.writeString("zip", System.Web.HttpUtility.UrlEncode(userInfo._zip));

                return true;

            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]Edit User infor error: " + ex.Message);
            }
            return false;
        }

        public static void EditUserTimeout(string timeout)
        {
            try
            {
                XMLSettings.writeString("timeout", System.Web.HttpUtility.UrlEncode(timeout));
            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]Edit Timeout error: " + ex.Message);
            }
        }
        /// <summary>
        /// The old password must hash to the stored value, or to the built-in default when none is
        /// stored. Returns false on a mismatch or an error. The new password is saved as its hash.
        /// </summary>
        public static bool EditUserPasswordInConfig(string old_password, string new_password)
        {
            try
            {
                string current_password = XMLSettings.readString("password");
                if (string.IsNullOrEmpty(current_password))
                {
                    current_password = "3D2CF7A67A388609";
                }
                string encrypt_password = GetMd5Str(old_password);

                if (current_password == encrypt_password)
                {
                    string new_encrypt_password = GetMd5Str(new_password);
                    XMLSettings.writeString("password", new_encrypt_password);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]Edit Password error: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 用户密码在经过32位加密，转换为字符串保存在XMl的配置文件
        /// </summary>
        /// <param name="ConvertString"></param>
        /// <returns></returns>
        public static string GetMd5Str(string ConvertString)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                string t2 = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(ConvertString)), 4, 8);
                t2 = t2.Replace("-", "");
                return t2;
            }
            catch (Exception ex)
            {
                Logger.severe("[UserLoginUtil]Convert Password error: " + ex.Message);
            }
            return null;
        }
    }

}
