using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using com.bramero.logging;

namespace com.bramero.util
{
	/// <summary>
	/// Sets the time zone on Windows 6 and later: the zone is found as TimeZoneInformation finds
	/// it, its registry TZI value is read and set with SetDynamicTimeZoneInformation, after taking
	/// the time zone privilege. Where the registry's zones or the Windows API are not there (Mono)
	/// the call fails, is logged and nothing changes.
	/// </summary>
	public class TimeZoneControl
	{
		private const string SE_TIME_ZONE_NAME = "SeTimeZonePrivilege";

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetDynamicTimeZoneInformation([In] ref DYNAMIC_TIME_ZONE_INFORMATION lpTimeZoneInformation);

		/// <summary>
		/// Looks the zone up by code, then by GMT offset; false when none is found or the call fails.
		/// </summary>
		public static bool SetTimeZone(string timezoneCode, int gmtOffset, bool daylightSaving)
		{
			try
			{
				TimeZoneInformation zone = TimeZoneInformation.GetTimeZoneFromCode(timezoneCode);
				if (zone == null)
					zone = TimeZoneInformation.GetTimeZoneFormGmtOffset(gmtOffset, daylightSaving);
				if (zone == null)
				{
					Logger.info("[TimeZoneControl]no time zone for " + timezoneCode + ", GMT " + gmtOffset);
					return false;
				}

				REG_TZI_FORMAT tzi;
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones\" + zone.Name))
				{
					GCHandle data = GCHandle.Alloc((byte[])key.GetValue("TZI"), GCHandleType.Pinned);
					try
					{
						tzi = (REG_TZI_FORMAT)Marshal.PtrToStructure(data.AddrOfPinnedObject(), typeof(REG_TZI_FORMAT));
					}
					finally
					{
						data.Free();
					}
				}

				DYNAMIC_TIME_ZONE_INFORMATION dtzi = new DYNAMIC_TIME_ZONE_INFORMATION();
				dtzi.bias = tzi.bias;
				dtzi.standardName = zone.StandardName;
				dtzi.standardDate = tzi.standardDate;
				dtzi.standardBias = tzi.standardBias;
				dtzi.daylightName = zone.DaylightName;
				dtzi.daylightDate = tzi.daylightDate;
				dtzi.daylightBias = tzi.daylightBias;
				dtzi.timeZoneKeyName = zone.Name;

				SystemUtil.enablePrivilege(SE_TIME_ZONE_NAME);
				bool done = SetDynamicTimeZoneInformation(ref dtzi);
				Logger.info("[TimeZoneControl]set " + zone.Name + ": " + done);
				return done;
			}
			catch (Exception e)
			{
				Logger.severe("[TimeZoneControl]set time zone failed: " + e.Message);
				return false;
			}
		}
	}
}
