using System;
using System.Runtime.InteropServices;
using com.bramero.util;

namespace com.bramero.util
{
	public class SystemTimeUtil
	{
		
		
		/// <summary>
		/// get local utc time
		/// </summary>
		/// <param name="st"></param>
		[DllImport("kernel32.dll", EntryPoint="GetSystemTime")]
		public static extern void GetSystemTime(ref SystemTime st);
		
		
		/// <summary>
		/// set loal utc timer
		/// </summary>
		/// <param name="st"></param>
		[DllImport("kernel32.dll", EntryPoint="SetSystemTime")]
		public static extern void SetSystemTime(ref SystemTime st);
		
		/// <summary>
		/// sync player timer with server, called when player started
		/// </summary>
		/// <returns></returns>
		public static bool syncTimeWithServer()
		{
			// Kept outside the try so the catch can log the offset text that failed to parse.
			string s_gmt_offset = null;
			try
			{
				// An empty or missing setting counts as "Yes", so sync (clock and time zone) is on
				// by default.
				string sync_flag = XMLSettings.readString("player_time_sync");
				if(sync_flag == null || sync_flag == "")
					sync_flag = "Yes";
				
				// "No" skips both the clock and the time zone; "TimeOnly" sets the clock and stops
				// before the time zone.
				if(sync_flag.Equals("No") || sync_flag.Equals("no"))
					return true;
				
				// The clock is set from the server before the time zone check, and a failure here
				// does not stop the time zone step.
				setLocalPCTime();
				if(sync_flag.Equals("TimeOnly") || sync_flag.Equals("timeonly"))
					return true;
				
				// set timer zone
				s_gmt_offset =  XMLSettings.readString("gmt_offset");
				// No time zone change is made when gmt_offset is absent; a non-numeric value
				// throws in int.Parse and the method returns false.
				if(s_gmt_offset != null){
					string timezone = XMLSettings.readString("timezone");
					int gmt_offset = int.Parse(s_gmt_offset);
					bool is_daylight_saving = XMLSettings.readBool("daylight_saving");
					// OS major version below 6 goes through TimeZoneInformation, later versions
					// through TimeZoneControl.
					if(AppUtil.getOSInfo() < 6){
						TimeZoneInformation.SetTimeZone(timezone, gmt_offset, is_daylight_saving);
					}else{
						TimeZoneControl.SetTimeZone(timezone, gmt_offset, is_daylight_saving);
					}
				}
				return true;
			}
			catch(Exception e){
				com.bramero.logging.Logger.info("[RESOURCE]Bad GMT offset value:" + s_gmt_offset);
        		com.bramero.logging.Logger.throwing(e);
        		return false;
			}
		}
		
		
		/// <summary>
		/// Set local pc time with doc management server(gmt time), return data format:
		/// year|month|day|hour|minute|second
		/// because system time format 0-23, not am/pm
		/// </summary>
		/// <returns></returns>
		public static bool setLocalPCTime()
		{
			try{
				string serverTime = getServerUTCTime();
				// The reply must hold at least 17 characters, as in "20240131 09:05:07": date
				// digits at 0-7, then hour at 9, minute at 12 and second at 15. The separators at
				// 8, 11 and 14 are never read.
				if(serverTime!=null && serverTime.Length>=17){
					int year, month, day, hour, minute, second;
					string s_year = serverTime.Substring(0,4);
					year = int.Parse(s_year);
					string s_month = serverTime.Substring(4, 2);
					month = int.Parse(s_month);
					string s_day = serverTime.Substring(6, 2);
					day = int.Parse(s_day);
					
					String s_hour = serverTime.Substring(9, 2);
					hour = int.Parse(s_hour);
					String s_minute = serverTime.Substring(12, 2);
					minute = int.Parse(s_minute);
					String s_second = serverTime.Substring(15, 2);
					second = int.Parse(s_second);
					
					// The parsed fields are passed as UTC because the request asks the server for
					// gmt=0.
					setSystemTime2(year, month, day, hour, minute, second);
					com.bramero.logging.Logger.info("[SYNC PC TIME]server time=" + serverTime);
					return true;
				}
				return false;
			}catch(Exception e){
				com.bramero.logging.Logger.info("[SYNC PC TIME]error " + e.Message);
				return false;
			}
		}
		
		
		/// <summary>
		/// Get server time in gmt time zone
		/// because system time format 0-23, not am/pm
		/// return null if fail
		/// </summary>
		/// <returns></returns>
		public static string getServerUTCTime()
		{
			string hostURL = XMLSettings.readString("content_url");
			// The random reload value makes every request URL different so no cached reply is
			// reused.
			string reqUrl = hostURL + "get_server_time.jsp?gmt=0&reload=" 
			+ new Random().Next();
			string respStr = HTTPFileUtil.getResponseText2(reqUrl);
			return respStr;
		}
		
		
		
		/// <summary>
		/// Get server time with pc local time zone, Return data format:
		/// year|month|day|hour|minute|second|timezone(timezone is useful for timing function)
		/// because system time format 0-23, not am/pm
		/// return null if fail
		/// </summary>
		/// <param name="gmtOffset">gmt offset</param>
		/// <param name="daylightSavingFlag">Y/N</param>
		/// <returns></returns>
		public static string getServerTime(int gmtOffset, string daylightSavingFlag) {

			// Offsets of 12 or more hours either way are refused with null before any request is
			// made.
			if(gmtOffset >= 12 || gmtOffset <= -12){
				return null;
			}
			string hostURL = XMLSettings.readString("content_url");
			String reqUrl = hostURL + "get_server_time.jsp?gmt=" + gmtOffset + "&daylight_saving=" 
				+ daylightSavingFlag + "&reload=" + new Random().Next();
			String respStr = HTTPFileUtil.getResponseText2(reqUrl);
			return respStr;
		}
		
		
		/// <summary>
		/// Set System Time, set with gmt time zone,not pc time zone
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <param name="day"></param>
		/// <param name="hour"></param>
		/// <param name="minute"></param>
		/// <param name="second"></param>
		public static void setSystemTime2(int year, int month, int day, int hour, int minute, int second)
		{
			//////////////////////////////////
		    // set timer with gmt time zone //
		    //////////////////////////////////
		    SystemTime ost = new SystemTime();
			// Day of week and milliseconds stay zero here; only the date and time fields are
			// filled.
			ost.wYear = (ushort)year; 
	        ost.wMonth = (ushort)month; 
	        ost.wDay = (ushort)day; 
	        ost.wHour = (ushort)hour; 
	        ost.wMinute = (ushort)minute; 
	        ost.wSecond = (ushort)second;
			
			SetSystemTime(ref ost);
		}
		
		/// <summary>
		/// set system time and input utctime
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <param name="day"></param>
		/// <param name="hour"></param>
		/// <param name="minute"></param>
		/// <param name="second"></param>
		public static void setSystemTimeWithUTCTime(int year, int month, int day, int hour, int minute, int second)
		{
			//////////////////////////////////////////////////////////////////
			// set system time, firt get local system time, then set server // 
			// time, this operation will not set system time zone           //  
			//////////////////////////////////////////////////////////////////
			SystemTime ost = new SystemTime();
			// The struct is first filled with the current UTC time, then its date and time fields
			// are overwritten; milliseconds and day of week keep the values read.
			GetSystemTime(ref ost);
			// Building a DateTime first makes an invalid date throw before SetSystemTime is
			// called.
			DateTime new_sys_time = new DateTime(year , month, day, hour, minute, second);
			ost.wYear = (ushort)new_sys_time.Year; 
	        ost.wMonth = (ushort)new_sys_time.Month; 
	        ost.wDay = (ushort)new_sys_time.Day; 
	        ost.wHour = (ushort)new_sys_time.Hour; 
	        ost.wMinute = (ushort)new_sys_time.Minute; 
	        ost.wSecond = (ushort)new_sys_time.Second; 
			
			SetSystemTime(ref ost);
		}

		/// <summary>
		/// system time structur definition
		/// </summary>
		public struct SystemTime
		{ 
	        /// <summary>
	        /// The fields keep the native SYSTEMTIME order, which the P/Invoke calls depend on; do
	        /// not reorder them.
	        /// </summary>
	        public ushort wYear; 
	        public ushort wMonth; 
	        public ushort wDayOfWeek; 
	        public ushort wDay; 
	        public ushort wHour; 
	        public ushort wMinute; 
	        public ushort wSecond; 
	        public ushort wMilliseconds; 
		}
		
		
		
		// Describe protocol & stuct.
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		internal struct TokPriv1Luid 
		{
		    public int Count;
		    public long Luid;
		    public int Attr;
		}
		
	}
}
