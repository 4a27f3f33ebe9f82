using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using com.bramero.logging;

namespace com.bramero.util
{
	/// <summary>
	/// Restarts or shuts down Windows through ExitWindowsEx, after taking the shutdown privilege
	/// with the token structs of TokenStructs.cs. Where the Windows API is not there (Mono) the
	/// call fails, is logged and nothing happens.
	/// </summary>
	public class SystemUtil
	{
		private const int TOKEN_QUERY = 0x0008;
		private const int TOKEN_ADJUST_PRIVILEGES = 0x0020;
		private const int SE_PRIVILEGE_ENABLED = 0x0002;
		private const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		private const int EWX_SHUTDOWN = 0x0001;
		private const int EWX_REBOOT = 0x0002;
		private const int EWX_FORCE = 0x0004;
		private const int EWX_POWEROFF = 0x0008;

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, ref LUID lpLuid);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool ExitWindowsEx(int uFlags, int dwReason);

		public static bool restart()
		{
			return exitWindows(EWX_REBOOT | EWX_FORCE, "restart");
		}

		public static bool shutdown()
		{
			return exitWindows(EWX_SHUTDOWN | EWX_POWEROFF | EWX_FORCE, "shutdown");
		}

		/// <summary>
		/// Takes a privilege (by its Windows name) for this process's token.
		/// </summary>
		internal static void enablePrivilege(string privilege)
		{
			IntPtr token = IntPtr.Zero;
			OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref token);
			TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
			tp.PrivilegeCount = 1;
			tp.Privileges.Attributes = SE_PRIVILEGE_ENABLED;
			LookupPrivilegeValue(null, privilege, ref tp.Privileges.pLuid);
			AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
		}

		private static bool exitWindows(int flags, string action)
		{
			try
			{
				enablePrivilege(SE_SHUTDOWN_NAME);
				bool done = ExitWindowsEx(flags, 0);
				Logger.info("[SystemUtil]" + action + ": " + done);
				return done;
			}
			catch (Exception e)
			{
				Logger.severe("[SystemUtil]" + action + " failed: " + e.Message);
				return false;
			}
		}
	}
}
