/*
 * Percent-decodes text while keeping literal plus signs, which UrlDecode would otherwise turn into
 * spaces, so "a+b%20c" becomes "a+b c".
 */
using System;
using System.Web;
using com.bramero.logging;

namespace com.bramero.util
{
	public class StringUtil
	{
		public static string GetDecodeStringFromFlash(string text)
		{
			try
			{	
				if(string.IsNullOrEmpty(text))
					return text;
				
				string decodeText = text.Replace("+", "thisisdplus");
				decodeText = HttpUtility.UrlDecode(decodeText);
				decodeText = decodeText.Replace("thisisdplus","+");
				return decodeText;
				
			}catch
			{
				// On any decoding exception the input comes back unchanged.
				return text;
			}
		}

	}
}
