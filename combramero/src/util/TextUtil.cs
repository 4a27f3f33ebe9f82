namespace com.bramero.util
{
	public class TextUtil
	{
		//检查是否为数字
		public static bool IsNum(string str)
		{
			// Only digits and '-' are allowed, anywhere in the text; an empty string returns true,
			// and a null string throws.
			for(int i = 0; i < str.Length; i++)
			{
				if( ((str[i]<'0') || (str[i]>'9')) && ( (str[i] != '-') ) ){
					return false;
				}
			}
			return true;
		}
		//检查是否为有效的email地址
		public static bool IsValidEmail(string strIn)
		{ 
			// Return true if strIn is in valid e-mail format.
		  return System.Text.RegularExpressions.Regex.IsMatch(strIn, 
		 @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
		}
		public TextUtil()
		{
		}
	}
}
