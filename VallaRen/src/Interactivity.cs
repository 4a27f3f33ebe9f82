using System;
using System.Runtime.InteropServices;
using com.bramero.logging;
using System.Windows.Forms;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using com.bramero.util;
using System.Windows.Media.TextFormatting;
using AxWMPLib;

namespace com.bramero{
    public class Interactivity
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why PlaySound returned false.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true)]
        private static extern bool PlaySound(string pszSound, IntPtr hMod, SoundFlags sf);

        /// <summary>
        /// SND_SYNC is zero, so a bitwise test for it always fails; it means SND_ASYNC is absent.
        /// </summary>
        [Flags]
        public enum SoundFlags : int
        {
            SND_SYNC = 0x0000,  /* play synchronously (default) */
            SND_ASYNC = 0x0001,  /* play asynchronously */
            SND_NODEFAULT = 0x0002,  /* silence (!default) if sound not found */
            SND_MEMORY = 0x0004,  /* pszSound points to a memory file */
            SND_LOOP = 0x0008,  /* loop the sound until next sndPlaySound */
            SND_NOSTOP = 0x0010,  /* don't stop any currently playing sound */
            SND_NOWAIT = 0x00002000, /* don't wait if the driver is busy */
            SND_ALIAS = 0x00010000, /* name is a registry alias */
            /// <summary>
            /// Includes the SND_ALIAS bit, so testing for SND_ALIAS also matches this.
            /// </summary>
            SND_ALIAS_ID = 0x00110000, /* alias is a predefined ID */
            SND_FILENAME = 0x00020000, /* name is file name */
            /// <summary>
            /// Includes the SND_MEMORY bit; compare the whole value, not a single bit.
            /// </summary>
            SND_RESOURCE = 0x00040004  /* name is resource name or atom */
        }
    }
}
