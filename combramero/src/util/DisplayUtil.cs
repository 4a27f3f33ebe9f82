using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using com.bramero.logging;

namespace com.bramero.util
{
    /// <summary>
    /// 控制屏幕和光标的类
    /// 只处理主屏
    /// </summary>
    public class DisplayUtil
    {
        // Retrieves information about the display device specified by the lpDevice parameter.
        [DllImport("user32.dll")]
        public static extern int EnumDisplaySettings(String deviceName, int modeNum, ref DEVMODE devMode);
        /// <summary>
        /// Passed as the mode number so the current settings are read instead of a stored mode.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1;

        // Changes the display settings to the specified graphics mode.----修改屏幕分辨率，避免因分辨率太高不兼容某些视频
        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);
        public const int CDS_UPDATEREGISTRY = 0x01;
        public const int CDS_TEST = 0x02;
        public const int DM_PELSWIDTH = 0x80000;
        public const int DM_PELSHEIGHT = 0x100000;
        public const int DISP_CHANGE_SUCCESSFUL = 0;
        public const int DISP_CHANGE_RESTART = 1;
        public const int DISP_CHANGE_FAILED = -1;

        [DllImport("user32.dll")]
        private static extern bool SetSystemCursor(IntPtr hcur, Int32 id);
        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursorFromFile(String lpFileName);
        [DllImport("user32.dll")]
        private static extern IntPtr GetCursor();
        [DllImport("user32.dll")]
        private static extern IntPtr CopyImage(IntPtr hImage, Int32 uType, Int32 cxDesired, Int32 cyDesired, Int32 fuFlags);

        // Contains information about the initialization and environment of a printer or a display device.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public short dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        // Replaces the current system cursor with the contents of a cursor resource.
        public const int OCR_NORMAL = 32512;
        public const int OCR_APPSTARTING = 32650;
        public const int OCR_CROSS = 32515;
        public const int OCR_IBEAM = 32513;
        public const int OCR_ICON = 32641;
        public const int OCR_WAIT = 32514;
        public const int IMAGE_CURSOR = 2;
        public const int LR_COPYDELETEORG = 0x8;

        /// <summary>
        /// These hold the resolution before the first change. The value -1 means nothing is
        /// recorded yet, so resetScreenResolution does nothing until setScreenResolution has run
        /// once.
        /// </summary>
        private static int OLD_SCREEN_WIDTH = -1;
        private static int OLD_SCREEN_HEIGHT = -1;
        /// <summary>
        /// Changes the primary display's resolution and saves it in the registry. Only the first
        /// call records the old size, so after several calls a reset still returns to the original
        /// one. The log line is written whatever ChangeDisplaySettings returns, and exceptions are
        /// logged, not thrown.
        /// </summary>
        public static void setScreenResolution(int width, int height)
        {
            try
            {
                DEVMODE dm = new DEVMODE();
                // The 32-character strings fill the fixed ByValTStr fields of the marshalled
                // struct.
                dm.dmDeviceName = new String(new char[32]);
                dm.dmFormName = new String(new char[32]);
                // dmSize must hold the struct size before the call, because EnumDisplaySettings
                // uses it to tell which DEVMODE layout it was given.
                dm.dmSize = (short)Marshal.SizeOf(dm);
                // Zero means the current settings could not be read, and in that case nothing is
                // changed.
                if (0 != EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm))
                {
                    if (OLD_SCREEN_WIDTH == -1)//开始记录当前的屏幕分辨率
                    {
                        OLD_SCREEN_WIDTH = dm.dmPelsWidth;
                        OLD_SCREEN_HEIGHT = dm.dmPelsHeight;
                    }
                    // Only width and height change. The other fields keep the values just read, so
                    // colour depth and refresh rate stay as they were.
                    dm.dmPelsWidth = width;
                    dm.dmPelsHeight = height;
                    ChangeDisplaySettings(ref dm, CDS_UPDATEREGISTRY);
                    Logger.info("[LAYOUT]SetScreenResolution: width=" + width + " height=" + height);
                }
            }
            catch (Exception ex) {
                Logger.throwing(ex);
            }
        }

        /// <summary>
        /// Restores the size recorded by the first setScreenResolution call. The record is not
        /// cleared, so a later setScreenResolution keeps the same original size.
        /// </summary>
        public static void resetScreenResolution()
        {
            try
            {
                if (OLD_SCREEN_WIDTH != -1 && OLD_SCREEN_HEIGHT != -1)
                {
                    DEVMODE dm = new DEVMODE();
                    dm.dmDeviceName = new String(new char[32]);
                    dm.dmFormName = new String(new char[32]);
                    dm.dmSize = (short)Marshal.SizeOf(dm);
                    if (0 != EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm))
                    {
                        //recover-------call again while 'width' and 'height' is 'OLD_SCREEN_WIDTH','OLD_SCREEN_HEIGHT'
                        dm.dmPelsWidth = OLD_SCREEN_WIDTH;//
                        dm.dmPelsHeight = OLD_SCREEN_HEIGHT;
                        ChangeDisplaySettings(ref dm, CDS_UPDATEREGISTRY);
                        Logger.info("[LAYOUT]ResetScreenResolution: width=" + OLD_SCREEN_WIDTH + " height=" + OLD_SCREEN_HEIGHT);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.throwing(ex);
            }
        }

        /// <summary>
        /// SetSystemCursor takes ownership of the handle it is given. Each call except the last
        /// therefore gets its own CopyImage copy, and the loaded handle itself goes to the wait
        /// cursor.
        /// </summary>
        public static void set1PixelCursor()
        {
            IntPtr hcur = LoadCursorFromFile(Application.StartupPath + "\\p1.cur");
            SetSystemCursor(CopyImage(hcur, IMAGE_CURSOR, 0, 0, 0), OCR_NORMAL);
            SetSystemCursor(CopyImage(hcur, IMAGE_CURSOR, 0, 0, 0), OCR_APPSTARTING);
            SetSystemCursor(CopyImage(hcur, IMAGE_CURSOR, 0, 0, 0), OCR_IBEAM);
            SetSystemCursor(hcur, OCR_WAIT);
            // An x of 10000 is past any usual screen width, so the pointer ends up at the right
            // edge of the screen.
            System.Drawing.Point p = new System.Drawing.Point(10000, 0);
            Cursor.Position = p;
            Cursor.Hide();
            Logger.info("set1PixelCursor");
        }

        /// <summary>
        /// Same cursor replacement as set1PixelCursor but with transparent.cur. The pointer is
        /// neither moved nor hidden.
        /// </summary>
        public static void setTransparentCursor()
        {
            IntPtr hcur = LoadCursorFromFile(Application.StartupPath + "\\transparent.cur"); // Zero pixels.
            SetSystemCursor(CopyImage(hcur, IMAGE_CURSOR, 0, 0, 0), OCR_NORMAL);
            SetSystemCursor(CopyImage(hcur, IMAGE_CURSOR, 0, 0, 0), OCR_APPSTARTING);
            SetSystemCursor(CopyImage(hcur, IMAGE_CURSOR, 0, 0, 0), OCR_IBEAM);
            SetSystemCursor(hcur, OCR_WAIT);
            Logger.info("setTransparentCursor");
        }

        /// <summary>
        /// Each cursor id gets its own freshly loaded file, so no copies are needed. Only normal,
        /// app-starting and I-beam are set here.
        /// </summary>
        public static void restoreSystemCursor()
        {
            IntPtr hcur = LoadCursorFromFile(Application.StartupPath + "\\arrow_i2.cur");
            SetSystemCursor(hcur, OCR_NORMAL);
            hcur = LoadCursorFromFile(Application.StartupPath + "\\wait_m2.cur");
            SetSystemCursor(hcur, OCR_APPSTARTING);
            hcur = LoadCursorFromFile(Application.StartupPath + "\\beam_i2.cur");
            SetSystemCursor(hcur, OCR_IBEAM);
            Logger.info("restoreSystemCursor");
        }
    }
}
