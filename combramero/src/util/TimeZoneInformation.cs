/*
 * Reads the Windows time zone list from the registry, caches it sorted by UTC offset, and lets
 * callers look up, read and change the system time zone and local clock through kernel32 calls.
 * EnumZones builds the shared cache that every lookup walks. GetTimeZoneFromCode turns a short
 * code or a GMT-style string into a display-name prefix, and GetTimeZoneFormGmtOffset builds a
 * prefix from whole hours; both return the first matching zone for SetTimeZone to apply.
 * SetTimeZone copies a zone's registry bias and transition dates into the native layout, while
 * CurrentTimeZone works the other way, matching the system's current settings against the cached
 * zones. GetTime and SetTime read and set the local clock directly.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;


namespace com.bramero.util
{
    /// <summary>
    /// Time zone information.
    /// </summary>
    public class TimeZoneInformation
    {
        #region API Calls

        /// <summary>
        /// Fills the passed structure with the current local date and time; GetTime reads the clock
        /// through this call.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern void GetLocalTime(out SYSTEMTIME st);

        /// <summary>
        /// Sets the local clock from the structure; it is declared void here, so the call reports
        /// no success flag back to managed code.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern void SetLocalTime(ref SYSTEMTIME st);

        #endregion

        #region SetTimeZone

        /// <summary>
        /// Copies the registry-derived bias and transition dates into the native layout and applies
        /// them. Returns false when SetTimeZoneInformation fails or throws.
        /// </summary>
        public static bool SetTimeZone(TimeZoneInformation TimeZone)
        {
            // Biases and transition dates come from the zone's raw registry blob, while the names
            // come from its Std and Dlt registry values through the properties, so the native
            // struct mirrors one registry entry.
            TIME_ZONE_INFORMATION tzi = new TIME_ZONE_INFORMATION();
            tzi.Bias = TimeZone.m_tzi.bias;
            tzi.DaylightBias = TimeZone.m_tzi.daylightBias;
            tzi.DaylightDate = TimeZone.m_tzi.daylightDate;
            tzi.DaylightName = TimeZone.DaylightName;
            tzi.StandardBias = TimeZone.m_tzi.standardBias;
            tzi.StandardDate = TimeZone.m_tzi.standardDate;
            tzi.StandardName = TimeZone.StandardName;

            try
            {
                // SetTimeZoneInformation returns zero on failure and nonzero on success; an
                // exception thrown by the interop call itself is turned into false by the catch
                // below.
                int rc = NativeMethods.SetTimeZoneInformation(ref tzi);

                return rc != 0;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Tries the named code first and uses the numeric offset only when the code gives no zone;
        /// gmtOffset is in whole hours, and daylightSaving chooses between zones with and without a
        /// daylight transition. Returns false when neither lookup finds a zone or applying the zone
        /// fails.
        /// </summary>
        public static bool SetTimeZone(string timezoneCode, int gmtOffset, bool daylightSaving)
        {
            TimeZoneInformation timeZone = GetTimeZoneFromCode(timezoneCode);

            if (timeZone != null)
            {
                return SetTimeZone(timeZone);
            }

            timeZone = GetTimeZoneFormGmtOffset(gmtOffset, daylightSaving);

            if (timeZone != null)
            {
                return SetTimeZone(timeZone);
            }

            return false;
        }


        /// <summary>
        /// Turns a code into a display-name prefix and returns the first cached zone, in offset
        /// order, whose display name starts with it; returns null for a null code, an unknown code
        /// that does not start with GMT, or no matching zone.
        /// </summary>
        internal static TimeZoneInformation GetTimeZoneFromCode(string timezoneCode)
        {
            if (timezoneCode == null)
            {
                return null;
            }

            string GMT = "";

            // There is no break, so if several entries shared a code the last one would win; Trim
            // drops the leading spaces some table entries carry so the prefix lines up with the
            // start of a registry display name.
            foreach (TimeZoneCode code in TimeZoneCodes)
            {
                if (code.Code.Equals(timezoneCode))
                {
                    GMT = code.DisplayName.Trim();
                }
            }

            // Codes missing from the table but shaped like GMT+h, GMT-hh or GMT+h:mm are parsed
            // into a prefix in the same "(GMT+hh:mm)" form the display names use.
            if (GMT == "" && timezoneCode.StartsWith("GMT"))
            {
                int index;
                string symbol;

                // A plus sign is looked for first; symbol stays "-" only when the code has no
                // plus, and index then points at the minus sign if there is one.
                index = timezoneCode.IndexOf("+");
                symbol = "-";

                if (index == -1)
                {
                    index = timezoneCode.IndexOf("-");
                }
                else
                {
                    symbol = "+";
                }

                // A GMT-prefixed code with no sign reduces to "(GMT)", which matches only display
                // names starting with "(GMT)" and none that carry an offset.
                if (index == -1)
                {
                    GMT = "(GMT)";
                }
                else
                {
                    // Everything after the sign is padded to hh:mm; for example "GMT+9" gives "9",
                    // then "09:00", and "GMT-5:30" gives "5:30", then "05:30", so the prefixes
                    // become "(GMT+09:00)" and "(GMT-05:30)".
                    string gap = timezoneCode.Substring(index + 1);

                    // The checks run in sequence on the updated value, but a padded one-digit gap
                    // is already five characters long, so it passes the later checks unchanged;
                    // lengths not handled here are used as given.
                    if (gap.Length == 1)
                    {
                        gap = "0" + gap + ":00";
                    }

                    if (gap.Length == 2)
                    {
                        gap = gap + ":00";
                    }

                    if (gap.Length == 4)
                    {
                        gap = "0" + gap;
                    }

                    GMT = "(GMT" + symbol + gap + ")";
                }
            }

            if (GMT != "")
            {
                // Zones come back sorted by offset and then display name, so when several display
                // names share the prefix the earliest in that order is returned.
                TimeZoneInformation[] zones = EnumZones();

                for (int i = 0; i < zones.Length; i++)
                {
                    if (zones[i].ToString().StartsWith(GMT))
                    {
                        return zones[i];
                    }
                }

                return null;
            }

            return null;
        }


        /// <summary>
        /// Builds a "(GMT+hh" or "(GMT-hh" prefix from whole hours without minutes, so it also
        /// matches half-hour zones with the same hour: "(GMT+05" matches "(GMT+05:30)" as well as
        /// "(GMT+05:00)".
        /// </summary>
        internal static TimeZoneInformation GetTimeZoneFormGmtOffset(int gmtOffset, bool daylightSaving)
        {
            string strGMT = "(GMT";

            if (gmtOffset < 0)
            {
                // Concatenation runs left to right, so the tens digit and the ones digit are
                // appended as two separate numbers; for -5 that is "0" then "5", giving "(GMT-05",
                // and for -12 it is "1" then "2", giving "(GMT-12".
                strGMT += "-" + gmtOffset / -10 + gmtOffset * -1 % 10;
            }

            // Zero closes the prefix at once, so it only matches display names beginning with
            // "(GMT)".
            if (gmtOffset == 0)
            {
                strGMT += ")";
            }

            if (gmtOffset > 0)
            {
                // The same digit split applies to positive hours: 9 gives "(GMT+09" and 13 gives
                // "(GMT+13".
                strGMT += "+" + gmtOffset / 10 + gmtOffset % 10;
            }

            TimeZoneInformation[] zones = EnumZones();

            for (int i = 0; i < zones.Length; i++)
            {
                if (zones[i].DisplayName.StartsWith(strGMT))
                {
                    // A daylight transition month of zero is the test for a zone without daylight
                    // saving; the first zone in sorted order that fits both the prefix and the
                    // requested setting is returned, otherwise the loop ends and null is returned.
                    if (daylightSaving)
                    {
                        if (!zones[i].m_tzi.daylightDate.wMonth.ToString().Equals("0"))
                        {
                            return zones[i];
                        }
                    }
                    else
                    {
                        if (zones[i].m_tzi.daylightDate.wMonth.ToString().Equals("0"))
                        {
                            return zones[i];
                        }
                    }
                }

            }

            return null;
        }


        #endregion


        #region GetTime


        /// <summary>
        /// Each read makes a fresh GetLocalTime call, so the value is the clock at the moment of
        /// access rather than a stored one.
        /// </summary>
        public static SYSTEMTIME GetTime
        {
            get
            {
                SYSTEMTIME systemTime = new SYSTEMTIME();

                GetLocalTime(out systemTime);

                return systemTime;
            }
        }

        #endregion


        #region SetTime

        /// <summary>
        /// Only year through second are copied; milliseconds and day of week stay zero in the new
        /// structure.
        /// </summary>
        public static bool SetTime(DateTime CurrentTime)
        {
            SYSTEMTIME systemTime = new SYSTEMTIME();

            systemTime.wYear = (ushort)CurrentTime.Year;
            systemTime.wMonth = (ushort)CurrentTime.Month;
            systemTime.wDay = (ushort)CurrentTime.Day;
            systemTime.wHour = (ushort)CurrentTime.Hour;
            systemTime.wMinute = (ushort)CurrentTime.Minute;
            systemTime.wSecond = (ushort)CurrentTime.Second;

            // Returns true whenever SetLocalTime does not throw, since its void declaration leaves
            // no result to check.
            try
            {
                SetLocalTime(ref systemTime);

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion


        /// <summary>
        /// Gets timezone currently selected
        /// </summary>
        public static TimeZoneInformation CurrentTimeZone
        {
            get
            {
                // The system's own settings are read fresh on each access and compared against the
                // cached registry zones; null is returned when no cached zone matches.
                TIME_ZONE_INFORMATION WindowsTimeZone;
                TimeZoneInformation[] TimeZones = EnumZones();

                NativeMethods.GetTimeZoneInformation(out WindowsTimeZone);

                for (int i = 0; i < TimeZones.Length; i++)
                {
                    // A zone must first agree with the system settings on base bias, standard bias
                    // and standard name.
                    if (TimeZones[i].m_tzi.bias == WindowsTimeZone.Bias && TimeZones[i].m_tzi.standardBias == WindowsTimeZone.StandardBias && TimeZones[i].m_standardName == WindowsTimeZone.StandardName)
                    {
                        // The daylight checks accept either the zone's daylight value or its
                        // standard value, so a zone still matches when the system reports its
                        // standard bias and name in the daylight fields.
                        if (TimeZones[i].m_tzi.daylightBias == WindowsTimeZone.DaylightBias || TimeZones[i].m_tzi.standardBias == WindowsTimeZone.DaylightBias)
                        {
                            if (TimeZones[i].m_daylightName == WindowsTimeZone.DaylightName || TimeZones[i].m_standardName == WindowsTimeZone.DaylightName)
                            {
                                return TimeZones[i];
                            }
                        }
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Pairs a short caller-facing code with the display-name prefix used to search the
        /// registry zones.
        /// </summary>
        private struct TimeZoneCode
        {
            public string Code;
            public string DisplayName;


            public TimeZoneCode(string code, string displayName)
            {
                Code = code;
                DisplayName = displayName;
            }
        }


        /// <summary>
        /// The whole trimmed display text is used as the prefix, so it must match the start of a
        /// registry display name exactly, not just its offset part.
        /// </summary>
        private static TimeZoneCode[] TimeZoneCodes = new TimeZoneCode[]
        {
            new TimeZoneCode("InternationalDateLineWest"    , "(GMT-12:00) International Date Line West"),
            new TimeZoneCode("Samoa"                        , "(GMT-11:00) Midway Island, Samoa"),
            new TimeZoneCode("Hawaii"                       , "(GMT-10:00) Hawaii"),
            new TimeZoneCode("Alaska"                       , "(GMT-09:00) Alaska"),
            new TimeZoneCode("PST"                          , "(GMT-08:00) Pacific Time (US & Canada)"),
            new TimeZoneCode("BajaCalifornia"               , "(GMT-08:00) Tijuana, Baja California"),
            new TimeZoneCode("Arizona"                      , "(GMT-07:00) Arizona"),
            new TimeZoneCode("ChihuahuaOld"                 , "(GMT-07:00) Chihuahua, La Paz, Mazatlan - Old"),
            new TimeZoneCode("MST"                          , "(GMT-07:00) Mountain Time (US & Canada)"),
            new TimeZoneCode("CentralAmerica"               , "(GMT-06:00) Central America"),
            new TimeZoneCode("CST"                          , "(GMT-06:00) Central Time (US & Canada)"),
            new TimeZoneCode("MexicoCity"                   , "(GMT-06:00) Guadalajara, Mexico City, Monterrey - New"),
            new TimeZoneCode("MexicoCityOld"                , "(GMT-06:00) Guadalajara, Mexico City, Monterrey - Old"),
            new TimeZoneCode("Saskatchewan"                 , "(GMT-06:00) Saskatchewan"),
            new TimeZoneCode("Bogota"                       , "(GMT-05:00) Bogota, Lima, Quito, Rio Branco"),
            new TimeZoneCode("EST"                          , "(GMT-05:00) Eastern Time (US & Canada)"),
            new TimeZoneCode("Indiana"                      , "(GMT-05:00) Indiana (East)"),
            new TimeZoneCode("AtlanticTime"                 , "(GMT-04:00) Atlantic Time (Canada)"),
            new TimeZoneCode("Caracas"                      , "(GMT-04:00) Caracas, La Paz"),
            new TimeZoneCode("Manaus"                       , " (GMT-04:00) Manaus"),
            new TimeZoneCode("Santiago"                     , "(GMT-04:00) Santiago"),
            new TimeZoneCode("Newfoundland"                 , " (GMT-03:30) Newfoundland"),
            new TimeZoneCode("Brasilia"                     , "(GMT-03:00) Brasilia"),
            new TimeZoneCode("BuenosAires"                  , "(GMT-03:00) Buenos Aires, Georgetown"),
            new TimeZoneCode("Greenland"                    , "(GMT-03:00) Greenland"),
            new TimeZoneCode("Montevideo"                   , "(GMT-03:00) Montevideo"),
            new TimeZoneCode("Mid-Atlantic"                 , "(GMT-02:00) Mid-Atlantic"),
            new TimeZoneCode("Azores"                       , "(GMT-01:00) Azores"),
            new TimeZoneCode("CapeVerdeIs"                  , "(GMT-01:00) Cape Verde Is."),
            new TimeZoneCode("Casablanca"                   , "(GMT) Casablanca, Monrovia, Reykjavik"),
            new TimeZoneCode("GMT"                          , "(GMT) Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London"),
            new TimeZoneCode("Amsterdam"                    , "(GMT+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna"),
            new TimeZoneCode("Belgrade"                     , " (GMT+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague"),
            new TimeZoneCode("Brussels"                     , "(GMT+01:00) Brussels, Copenhagen, Madrid, Paris"),
            new TimeZoneCode("Sarajevo"                     , "(GMT+01:00) Sarajevo, Skopje, Warsaw, Zagreb"),
            new TimeZoneCode("WestCentralAfrica"            , "(GMT+01:00) West Central Africa"),
            new TimeZoneCode("Amman"                        , "(GMT+02:00) Amman"),
            new TimeZoneCode("Athens"                       , "(GMT+02:00) Athens, Bucharest, Istanbul"),
            new TimeZoneCode("Beirut"                       , " (GMT+02:00) Beirut"),
            new TimeZoneCode("Cairo"                        , "(GMT+02:00) Cairo"),
            new TimeZoneCode("Harare"                       , "(GMT+02:00) Harare, Pretoria"),
            new TimeZoneCode("Helsinki"                     , "(GMT+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius"),
            new TimeZoneCode("Jerusalem"                    , "(GMT+02:00) Jerusalem"),
            new TimeZoneCode("Minsk"                        , "(GMT+02:00) Minsk"),
            new TimeZoneCode("Windhoek"                     , " (GMT+02:00) Windhoek"),
            new TimeZoneCode("Baghdad"                      , "(GMT+03:00) Baghdad"),
            new TimeZoneCode("Kuwait"                       , "(GMT+03:00) Kuwait, Riyadh"),
            new TimeZoneCode("Moscow"                       , "(GMT+03:00) Moscow, St. Petersburg, Volgograd"),
            new TimeZoneCode("Nairobi"                      , "(GMT+03:00) Nairobi"),
            new TimeZoneCode("Tbilisi"                      , "(GMT+03:00) Tbilisi"),
            new TimeZoneCode("Tehran"                       , "(GMT+03:30) Tehran"),
            new TimeZoneCode("AbuDhabi"                     , " (GMT+04:00) Abu Dhabi, Muscat"),
            new TimeZoneCode("Baku"                         , " (GMT+04:00) Baku"),
            new TimeZoneCode("CaucasusStandardTime"         , "(GMT+04:00) Caucasus Standard Time"),
            new TimeZoneCode("Yerevan"                      , " (GMT+04:00) Yerevan"),
            new TimeZoneCode("Kabul"                        , " (GMT+04:30) Kabul"),
            new TimeZoneCode("Ekaterinburg"                 , "(GMT+05:00) Ekaterinburg"),
            new TimeZoneCode("Islamabad"                    , "(GMT+05:00) Islamabad, Karachi, Tashkent"),
            new TimeZoneCode("Chennai"                      , " (GMT+05:30) Chennai, Kolkata, Mumbai, New Delhi"),
            new TimeZoneCode("SriJayawardenepura"           , "  (GMT+05:30) Sri Jayawardenepura"),
            new TimeZoneCode("Kathmandu"                    , " (GMT+05:45) Kathmandu"),
            new TimeZoneCode("Almaty"                       , " (GMT+06:00) Almaty, Novosibirsk"),
            new TimeZoneCode("Astana"                       , " (GMT+06:00) Astana, Dhaka"),
            new TimeZoneCode("Yangon"                       , " (GMT+06:30) Yangon (Rangoon)"),
            new TimeZoneCode("Bangkok"                      , " (GMT+07:00) Bangkok, Hanoi, Jakarta"),
            new TimeZoneCode("Krasnoyarsk"                  , "(GMT+07:00) Krasnoyarsk"),
            new TimeZoneCode("Beijing"                      , " (GMT+08:00) Beijing, Chongqing, Hong Kong, Urumqi"),
            new TimeZoneCode("Irkutsk"                      , " (GMT+08:00) Irkutsk, Ulaan Bataar"),
            new TimeZoneCode("Singapore"                    , "(GMT+08:00) Kuala Lumpur, Singapore"),
            new TimeZoneCode("Perth"                        , "(GMT+08:00) Perth"),
            new TimeZoneCode("Taipei"                       , " (GMT+08:00) Taipei"),
            new TimeZoneCode("Tokyo"                        , " (GMT+09:00) Osaka, Sapporo, Tokyo"),
            new TimeZoneCode("Seoul"                        , "(GMT+09:00) Seoul"),
            new TimeZoneCode("Yakutsk"                      , "(GMT+09:00) Yakutsk"),
            new TimeZoneCode("Adelaide"                     , "(GMT+09:30) Adelaide"),
            new TimeZoneCode("Darwin"                       , "(GMT+09:30) Darwin"),
            new TimeZoneCode("Brisbane"                     , " (GMT+10:00) Brisbane"),
            new TimeZoneCode("Canberra"                     , "(GMT+10:00) Canberra, Melbourne, Sydney"),
            new TimeZoneCode("Guam"                         , " (GMT+10:00) Guam, Port Moresby"),
            new TimeZoneCode("Hobart"                       , " (GMT+10:00) Hobart"),
            new TimeZoneCode("Vladivostok"                  , "(GMT+10:00) Vladivostok"),
            new TimeZoneCode("Magadan"                      , "(GMT+11:00) Magadan, Solomon Is., New Caledonia"),
            new TimeZoneCode("Auckland"                     , " (GMT+12:00) Auckland, Wellington"),
            new TimeZoneCode("Fiji"                         , "(GMT+12:00) Fiji, Kamchatka, Marshall Is."),
            new TimeZoneCode("Nuku"                         , "( GMT+13:00) Nuku'alofa")
        };



        #region Properties

        /// <summary>
        /// Registry subkey name this zone was read from.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Value of the registry Display entry; it also serves as ToString, as the text the prefix
        /// lookups test, and as the tie-breaker when sorting.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        /// <summary>
        /// Registry Index value of the zone.
        /// </summary>
        public int Index
        {
            get
            {
                return m_index;
            }
        }

        public string StandardName
        {
            get
            {
                return m_standardName;
            }
        }

        public string DaylightName
        {
            get
            {
                return m_daylightName;
            }
        }
        public override string ToString()
        {
            return m_displayName;
        }

        /// <summary>
        /// The registry bias counts minutes added to local time to get UTC, so negating it gives
        /// minutes east of UTC; a stored bias of -60 reads here as 60.
        /// </summary>
        public int Bias
        {
            get
            {
                return -m_tzi.bias;
            }
        }
        /// <summary>
        /// Offset in standard time, adding the standard bias to the base bias before negating; a
        /// bias of -60 with a standard bias of 0 gives 60.
        /// </summary>
        public int StandardBias
        {
            get
            {
                return -(m_tzi.bias + m_tzi.standardBias);
            }
        }
        /// <summary>
        /// Offset during daylight time; a bias of -60 with a daylight bias of -60 gives -(-120),
        /// which is 120.
        /// </summary>
        public int DaylightBias
        {
            get
            {
                return -(m_tzi.bias + m_tzi.daylightBias);
            }
        }
        #endregion


        #region Private Vars


        /// <summary>
        /// Holds every zone once EnumZones has built it, and is then returned as the same array
        /// object to all callers.
        /// </summary>
        private static TimeZoneInformation[] s_zones = null;
        /// <summary>
        /// Guards the one-time build so that concurrent first calls do not each read the registry.
        /// </summary>
        private static readonly object s_lockZones = new object();
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves all fields at their defaults; EnumZones fills each instance by setting the
        /// private fields directly.
        /// </summary>
        public TimeZoneInformation()
        {

        }
        #endregion

        #region Enumerate Time Zones


        /// <summary>
        /// Orders zones by Bias ascending, which is minutes east of UTC, then by display name; the
        /// lookups depend on this order when they take the first match.
        /// </summary>
        private class TimeZoneComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                TimeZoneInformation a = x as TimeZoneInformation;
                TimeZoneInformation b = y as TimeZoneInformation;

                if (a == null || b == null)
                    throw new ArgumentException("Parameter null or wrong type");

                // Bias is an int in minutes, so the difference stays small and its sign alone
                // gives the order.
                int nBias = a.Bias - b.Bias;
                if (nBias == 0)
                    return a.DisplayName.CompareTo(b.DisplayName);
                else
                    return nBias;
            }
        }


        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the cache is loaded, and
        /// the inner one stops a thread that waited on the lock from rebuilding it.
        /// </summary>
        public static TimeZoneInformation[] EnumZones()
        {
            if (s_zones == null)
            {
                lock (s_lockZones)
                {
                    if (s_zones == null)
                    {
                        System.Collections.ArrayList alZones = new System.Collections.ArrayList();

                        using (RegistryKey keyZones = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones"))
                        {
                            string[] keyNames = keyZones.GetSubKeyNames();
                            foreach (string name in keyNames)
                            {
                                using (RegistryKey keyZone = keyZones.OpenSubKey(name))
                                {
                                    // A subkey whose Index or Tzi value is missing or of another
                                    // type throws on the cast or in InitTzi; it is passed to
                                    // Logger.throwing and left out rather than failing the whole
                                    // list.
                                    try
                                    {
                                        TimeZoneInformation zone = new TimeZoneInformation();

                                        zone.m_name = name;
                                        zone.m_displayName = (string)keyZone.GetValue("Display");
                                        zone.m_standardName = (string)keyZone.GetValue("Std");
                                        zone.m_daylightName = (string)keyZone.GetValue("Dlt");
                                        zone.m_index = (int)keyZone.GetValue("Index");
                                        zone.InitTzi((byte[])keyZone.GetValue("Tzi"));

                                        alZones.Add(zone);
                                    }
                                    catch (Exception e)
                                    {
                                        com.bramero.logging.Logger.throwing(e);
                                    }
                                }
                            }
                        }

                        TimeZoneInformation[] zones = new TimeZoneInformation[alZones.Count];
                        alZones.CopyTo(zones);

                        // Sort zones by UTC offset
                        Array.Sort(zones, new TimeZoneComparer());
                        // The array is assigned only after it is complete and sorted, so a thread
                        // that passes the outer null test never sees a partial list.
                        s_zones = zones;
                    }
                }
            }
            
            return s_zones;


        }

        /// <summary>
        /// Copies the registry Tzi blob into the TZI struct; the blob must be exactly the
        /// marshalled size, which for three ints and two SYSTEMTIME values is 12 + 32 = 44 bytes.
        /// </summary>
        private void InitTzi(byte[] info)
        {
            if (info.Length != Marshal.SizeOf(m_tzi))
                throw new ArgumentException("Information size is incorrect", "info");

            // Pinning keeps the array from moving while PtrToStructure reads from its address, and
            // the finally block frees the handle even if marshalling throws.
            GCHandle pinfo = GCHandle.Alloc(info, GCHandleType.Pinned);
            try
            {
                m_tzi = (TZI)Marshal.PtrToStructure(pinfo.AddrOfPinnedObject(), typeof(TZI));
            }
            finally
            {
                pinfo.Free();
            }
        }

        /// <summary>
        /// Raw registry time zone data; the public bias properties derive signed offsets from it,
        /// and SetTimeZone copies it into the native struct.
        /// </summary>
        private TZI m_tzi;
        private string m_name;
        private string m_displayName;
        private int m_index;
        private string m_standardName;
        private string m_daylightName;

        #endregion


        #region NativeMethods

        /// <summary>
        /// kernel32 entry points for reading and writing the system time zone.
        /// </summary>
        private struct NativeMethods
        {
            private const string KERNEL32 = "kernel32.dll";

            [DllImport(KERNEL32)]
            public static extern uint GetTimeZoneInformation(
                out TIME_ZONE_INFORMATION lpTimeZoneInformation
            );

            /// <summary>
            /// SetLastError keeps the Win32 error code available to Marshal.GetLastWin32Error after
            /// a zero return, though SetTimeZone only checks the return value.
            /// </summary>
            [DllImport(KERNEL32, SetLastError = true)]
            public static extern int SetTimeZoneInformation(
                [In] ref TIME_ZONE_INFORMATION lpTimeZoneInformation
            );
        }


        /// <summary>
        /// Sequential Unicode layout with the names stored inline as 32-character buffers, matching
        /// the native structure both kernel32 time zone calls exchange.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct TIME_ZONE_INFORMATION
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String StandardName;
            public SYSTEMTIME StandardDate;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String DaylightName;
            public SYSTEMTIME DaylightDate;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 DaylightBias;
        }


        /// <summary>
        /// Eight 16-bit fields, 16 bytes in this order, shared by the kernel32 clock calls and by
        /// the two transition dates inside the Tzi blob.
        /// </summary>
        public struct SYSTEMTIME
        {
            public UInt16 wYear;
            public UInt16 wMonth;
            public UInt16 wDayOfWeek;
            public UInt16 wDay;
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
            public UInt16 wMilliseconds;
        }

        /// <summary>
        /// Field order follows the registry Tzi blob rather than TIME_ZONE_INFORMATION: the three
        /// biases come first and the two transition dates after, with no names.
        /// </summary>
        private struct TZI
        {
            public int bias;
            public int standardBias;
            public int daylightBias;
            public SYSTEMTIME standardDate;
            public SYSTEMTIME daylightDate;
        }

        #endregion
    }
}
