/*
 * Mirrors the Win32 token privilege records with one-byte packing; TOKEN_PRIVILEGES has room for a
 * single entry, so PrivilegeCount can describe only one privilege.
 */
using System.Runtime.InteropServices;

namespace com.bramero.util
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LUID
    {
        public int LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct LUID_AND_ATTRIBUTES
    {
        public LUID pLuid;
        public int Attributes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct TOKEN_PRIVILEGES
    {
        public int PrivilegeCount;
        public LUID_AND_ATTRIBUTES Privileges;
    }
}
