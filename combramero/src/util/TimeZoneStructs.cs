/*
 * Declares managed mirrors of the Win32 time zone records, for passing to native calls and reading
 * registry data. Field order is the binary layout and must not change.
 */
using System.Runtime.InteropServices;

namespace com.bramero.util
{
    /// <summary>
    /// Eight 16-bit fields in the Win32 SYSTEMTIME order, with dayOfWeek between month and day. No
    /// layout attribute is needed because C# structs default to sequential layout.
    /// </summary>
    public struct SYSTEM_TIME
    {
        public short year;
        public short month;
        public short dayOfWeek;
        public short day;
        public short hour;
        public short minute;
        public short second;
        public short milliseconds;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TIME_ZONE_INFORMATION
    {
        public int bias;
        /// <summary>
        /// Names are fixed 32-character Unicode buffers held inline in the structure, so longer
        /// strings do not fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string standardName;
        public SYSTEM_TIME standardDate;
        public int standardBias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string daylightName;
        public SYSTEM_TIME daylightDate;
        public int daylightBias;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DYNAMIC_TIME_ZONE_INFORMATION
    {
        public int bias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string standardName;
        public SYSTEM_TIME standardDate;
        public int standardBias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string daylightName;
        public SYSTEM_TIME daylightDate;
        public int daylightBias;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string timeZoneKeyName;
        public bool dynamicDaylightTimeDisabled;
    }

    /// <summary>
    /// Matches the order of the registry TZI value: the three biases come first, then the standard
    /// and daylight dates, unlike TIME_ZONE_INFORMATION, where the names sit between them.
    /// </summary>
    public struct REG_TZI_FORMAT
    {
        public int bias;
        public int standardBias;
        public int daylightBias;
        public SYSTEM_TIME standardDate;
        public SYSTEM_TIME daylightDate;
    }

    public struct TZI
    {
        public int bias;
        public int standardBias;
        public int daylightBias;
        public SYSTEM_TIME standardDate;
        public SYSTEM_TIME daylightDate;
    }
}
