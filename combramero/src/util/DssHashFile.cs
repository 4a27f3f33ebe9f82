/*
 * Computes an MD5 fingerprint of sampled file content and returns it as a lower-case hex string,
 * salted by putting the keypad characters before the sampled bytes. getFileHashValue samples the
 * first 1024 and last 256 bytes, or the whole file when it is under 1280 bytes;
 * getFileHashValue1024 samples only the first 1024. Both turn every byte outside 0x20 to 0x7F into
 * a space before hashing and pass the digest to asHex. Both log and return null when opening or
 * reading throws an IOException.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using com.bramero.logging;
using com.bramero.util;

namespace com.bramero.util
{
	
    /// <summary>
    /// Computes salted hash values of file contents.
    /// </summary>
	public class DssHashFile
    {
		
		/// <summary>
		/// get file hashvalue of the first 1024 and the last 256 bytes
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string getFileHashValue(string filename)
		{
			FileStream fs = null;
			try{
				fs = File.OpenRead(filename);
				long fileSize = fs.Length;
				byte[] fBytes = null;
				// Files under 1280 bytes are hashed whole; for example, a 300-byte file fills a
				// 308-byte buffer with 8 keypad bytes followed by all 300 filtered bytes.
				if(fileSize < 1280){
					fBytes = new byte[(int)fileSize + keypad.Length];
					byte[] fbytes = new byte[(int)fileSize];
					int iIndex = 0;
					iIndex = 0;
					for(; iIndex < keypad.Length; iIndex++){
						// Masking with 0x7F keeps each keypad character within 7 bits before it is
						// written as the salt prefix.
						fBytes[iIndex] = (byte)(0x7F&keypad[iIndex]);
					}
					BinaryReader br1 = new BinaryReader(fs);
					fbytes = br1.ReadBytes((int)fileSize);
					
					for(int iNew = 0; iNew < fbytes.Length; iNew++)
					{
						fBytes[iIndex] = (byte)(0x7F & (fbytes[iNew]));
						// The stored byte ends up as the raw value when it lies in 0x20 to 0x7F,
						// and as a space (0x20) otherwise, the same rule the other loops use.
						if(fbytes[iNew] >= 0X20 && fbytes[iNew] <= 0X7F){
							fBytes[iIndex] = fbytes[iNew];
						}else{
							fBytes[iIndex] = 0x20;
						}
						iIndex++;
					}

				}else{
					// Larger files use a buffer of 8 keypad bytes, then 1024 head bytes, then 256
					// tail bytes.
					fBytes = new byte[1280+ keypad.Length];
					byte[] fbytes = new byte[1024];
					byte[] lbytes = new byte[256];
					
					int iIndex = 0;
					iIndex = 0;
					for(; iIndex < keypad.Length; iIndex++){
						fBytes[iIndex] = (byte)(0x7F&keypad[iIndex]);
					}
					BinaryReader br1 = new BinaryReader(fs);
					fbytes = br1.ReadBytes(1024);
					
					
					for(int iF = 0; iF < fbytes.Length; iF++)
					{
						if(fbytes[iF] >= 0X20 && fbytes[iF] <= 0X7F){
							fBytes[iIndex] = fbytes[iF];
						}else{
							fBytes[iIndex] = 0x20;
						}
						iIndex++;
					}
					// Moves to 256 bytes before the end; for a 5000-byte file the tail is bytes
					// 4744 to 4999. Since the file is at least 1280 bytes, the tail never overlaps
					// the head.
					fs.Seek(-256, SeekOrigin.End);
					lbytes = br1.ReadBytes(256);
					
					for(int iL = 0; iL < lbytes.Length; iL++)
					{
						if(lbytes[iL] >= 0X20 && lbytes[iL] <= 0X7F){
							fBytes[iIndex] = lbytes[iL];
						}else{
							fBytes[iIndex] = 0x20;
						}
						iIndex++;
					}
				}
		
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] result = md5.ComputeHash(fBytes);
				string hashvalue = asHex(result);
				return hashvalue;
		
			}catch(FileNotFoundException ex){
				Logger.throwing(ex);
				return null;
			}catch(IOException ex){
				Logger.throwing(ex);
				return null;
			}finally{
				if(fs != null){
					fs.Close();
				}
			}
		}
		
		/// <summary>
		/// Get file hashvalue of the first 1024
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string getFileHashValue1024(string filename)
		{
			FileStream fs = null;
			try{
				fs = File.OpenRead(filename);
				
				// The buffer is sized for a full 1024-byte read. If the file is shorter, ReadBytes
				// returns fewer bytes and the rest stays zero, so a 100-byte file hashes 8 keypad
				// bytes, 100 filtered bytes and 924 zero bytes.
				byte[] fBytes = new byte[1024 + keypad.Length];
				byte[] fbytes = new byte[1024];
				
				BinaryReader br1 = new BinaryReader(fs);
				fbytes = br1.ReadBytes(1024);
				
				int iIndex = 0;
				iIndex = 0;
				for(; iIndex < keypad.Length; iIndex++){
					fBytes[iIndex] = (byte)(0x7F&keypad[iIndex]);
				}
				for(int i = 0; i < fbytes.Length; i++)
				{
					if(fbytes[i] >= 0X20 && fbytes[i] <= 0X7F){
							fBytes[iIndex] = fbytes[i];
					}else{
						fBytes[iIndex] = 0x20;
					}
					iIndex++;
				}
		
				MD5 md5 = new MD5CryptoServiceProvider();
				byte[] result = md5.ComputeHash(fBytes);
				string hashvalue = asHex(result);
				return hashvalue;
			
			}catch(FileNotFoundException ex){
				Logger.throwing(ex);
				return null;
			}catch(IOException ex){
				Logger.throwing(ex);
				return null;
			}finally{
				if(fs != null){
					fs.Close();
				}
			}
		}

		
		/// <summary>
		/// from byte to string
		/// </summary>
		/// <param name="hash"></param>
		/// <returns></returns>
		private static string asHex(byte[] hash)
		{
            StringBuilder buf = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; ++i) {
                // Values below 0x10 get a leading zero so each byte yields exactly two lower-case
                // digits, e.g. 0x0A becomes "0a"; a 16-byte MD5 digest gives 32 characters.
                if ((hash[i] & 0xff) < 0x10)
                    buf.Append("0");
                buf.Append(Convert.ToString(hash[i] & 0xff, 16));
            }
            return buf.ToString();
		}
		
		/// <summary>
		/// Salt placed before every hashed buffer; changing it changes every hash both methods
		/// return.
		/// </summary>
		internal static char[] keypad = new char[]{'P', 'L', 'A', 'C', 'E', 'H', 'L', 'D'};
    }
}
