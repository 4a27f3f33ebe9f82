using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using com.bramero.logging;

namespace com.bramero.util
{
	/// <summary>
	/// The application's folder, its processes and the machine's identity. Programs start each
	/// other by file name from this folder.
	/// </summary>
	public class AppUtil
	{
		public const string DateTimeFormat1 = "yyyy-MM-dd HH:mm:ss";

		private const int WM_COPYDATA = 0x004A;
		private static Random random = new Random();

		/// <summary>
		/// The data of a WM_COPYDATA message; lpData carries the text.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			[MarshalAs(UnmanagedType.LPStr)]
			public string lpData;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		/// <summary>
		/// The folder of the running program, ending with a separator.
		/// </summary>
		public static string GetAppPath()
		{
			string path = AppDomain.CurrentDomain.BaseDirectory;
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				path += Path.DirectorySeparatorChar;
			}
			return path;
		}

		/// <summary>
		/// True when another process of this program is running.
		/// </summary>
		public static bool PrevInstance()
		{
			return getProcesses(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count > 1;
		}

		/// <summary>
		/// The processes of the program with this name. Under Mono a program that another one
		/// started runs under the name "mono-sgen": it is known by its command line.
		/// </summary>
		private static ArrayList getProcesses(string name)
		{
			ArrayList list = new ArrayList();
			foreach (Process p in Process.GetProcesses())
			{
				try
				{
					if (string.Equals(p.ProcessName, name, StringComparison.OrdinalIgnoreCase)
						|| (p.ProcessName.StartsWith("mono") && File.Exists("/proc/" + p.Id + "/cmdline")
							&& File.ReadAllText("/proc/" + p.Id + "/cmdline").IndexOf(name + ".exe", StringComparison.OrdinalIgnoreCase) >= 0))
					{
						list.Add(p);
					}
				}
				catch { }
			}
			return list;
		}

		/// <summary>
		/// Sends msg in WM_COPYDATA to the window with this title. False when there is no such
		/// window or no window messages (Mono).
		/// </summary>
		public static bool sendFormMessage(string windowTitle, string msg)
		{
			try
			{
				IntPtr hWnd = FindWindow(null, windowTitle);
				if (hWnd == IntPtr.Zero)
				{
					Logger.fine("[AppUtil]sendFormMessage: no window " + windowTitle);
					return false;
				}
				COPYDATASTRUCT cds = new COPYDATASTRUCT();
				cds.dwData = IntPtr.Zero;
				cds.cbData = Encoding.Default.GetBytes(msg).Length + 1;
				cds.lpData = msg;
				SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref cds);
				return true;
			}
			catch (Exception e)
			{
				Logger.fine("[AppUtil]sendFormMessage to " + windowTitle + " failed: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Starts the player; with need_restart a running player is stopped first, so that it
		/// starts anew (its callers restart the show).
		/// </summary>
		public static void startPlayer(bool need_restart, string path)
		{
			if (need_restart)
			{
				stopApp(Path.GetFileNameWithoutExtension(path));
			}
			startApp(path);
		}

		public static void startPlayer(string path)
		{
			startPlayer(false, path);
		}

		/// <summary>
		/// Starts a program by its path, or by its name in the application folder.
		/// </summary>
		public static void startApp(string app)
		{
			try
			{
				if (!Path.IsPathRooted(app))
				{
					app = GetAppPath() + app;
				}
				if (!File.Exists(app) && File.Exists(app + ".exe"))
				{
					app += ".exe";
				}
				ProcessStartInfo info = new ProcessStartInfo(app);
				info.WorkingDirectory = GetAppPath();
				Process.Start(info);
				Logger.info("[AppUtil]Started " + app);
			}
			catch (Exception e)
			{
				Logger.severe("[AppUtil]Start " + app + " error: " + e.Message);
			}
		}

		/// <summary>
		/// Kills every process of this name; true when one was found.
		/// </summary>
		public static bool stopApp(string name)
		{
			bool found = false;
			foreach (Process p in getProcesses(name))
			{
				try
				{
					p.Kill();
					p.WaitForExit(5000);
					found = true;
				}
				catch (Exception e)
				{
					Logger.severe("[AppUtil]Stop " + name + " error: " + e.Message);
				}
			}
			return found;
		}

		public static bool isAppRunning(string name)
		{
			return getProcesses(name).Count > 0;
		}

		public static void stopBramero(string name)
		{
			stopApp(name);
		}

		public static bool isBrameroRunning(string name)
		{
			return isAppRunning(name);
		}

		/// <summary>
		/// The physical address of the first network card that is up, as hex digits.
		/// </summary>
		public static string getMACAddress()
		{
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.OperationalStatus == OperationalStatus.Up)
				{
					string mac = nic.GetPhysicalAddress().ToString();
					if (!string.IsNullOrEmpty(mac))
					{
						return mac;
					}
				}
			}
			return "";
		}

		/// <summary>
		/// The MAC addresses of the network cards that Windows lists in the registry.
		/// </summary>
		public static ArrayList getAllMACAddressFromRegistry()
		{
			ArrayList list = new ArrayList();
			try
			{
				using (RegistryKey cards = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\NetworkCards"))
				{
					if (cards == null) return list;
					foreach (string card in cards.GetSubKeyNames())
					{
						using (RegistryKey cardKey = cards.OpenSubKey(card))
						{
							string service = cardKey == null ? null : cardKey.GetValue("ServiceName") as string;
							foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
							{
								if (nic.Id == service && !list.Contains(nic.GetPhysicalAddress().ToString()))
								{
									list.Add(nic.GetPhysicalAddress().ToString());
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.fine("[AppUtil]getAllMACAddressFromRegistry: " + e.Message);
			}
			return list;
		}

		/// <summary>
		/// Serial number of the first physical disk (WMI); "" where WMI is not there.
		/// </summary>
		public static string getDiskSerialNumber()
		{
			return getWmiValue("SELECT SerialNumber FROM Win32_PhysicalMedia", "SerialNumber");
		}

		/// <summary>
		/// Volume serial number of drive C: (WMI); "" where WMI is not there.
		/// </summary>
		public static string getDiskSerialNumberOld()
		{
			return getWmiValue("SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID='C:'", "VolumeSerialNumber");
		}

		private static string getWmiValue(string query, string property)
		{
			try
			{
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
				{
					foreach (ManagementObject mo in searcher.Get())
					{
						if (mo[property] != null)
						{
							return mo[property].ToString().Trim();
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.fine("[AppUtil]WMI " + property + ": " + e.Message);
			}
			return "";
		}

		/// <summary>
		/// The major version of the operating system (6 and above: Vista and later).
		/// </summary>
		public static int getOSInfo()
		{
			return Environment.OSVersion.Version.Major;
		}

		public static string getComputerName()
		{
			return Environment.MachineName;
		}

		/// <summary>
		/// The first IPv4 address of this machine.
		/// </summary>
		public static string getIPAddress()
		{
			try
			{
				foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
				{
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						return ip.ToString();
					}
				}
			}
			catch (Exception e)
			{
				Logger.fine("[AppUtil]getIPAddress: " + e.Message);
			}
			return "127.0.0.1";
		}

		public static string getSystemLanguage()
		{
			return CultureInfo.InstalledUICulture.Name;
		}

		/// <summary>
		/// Computer name, IP address, MAC address, OS version and free disk space, joined by "|".
		/// </summary>
		public static string getPlayerInfoString()
		{
			return getComputerName() + "|" + getIPAddress() + "|" + getMACAddress() + "|" + Environment.OSVersion.VersionString + "|" + getDiskFreeSpace(GetAppPath());
		}

		/// <summary>
		/// Free bytes on the drive of this path.
		/// </summary>
		public static long getDiskFreeSpace(string path)
		{
			try
			{
				return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
			}
			catch (Exception e)
			{
				Logger.severe("[AppUtil]getDiskFreeSpace " + path + ": " + e.Message);
				return 0;
			}
		}

		/// <summary>
		/// A code of this many letters and digits.
		/// </summary>
		public static string getRandomCode(int length)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			StringBuilder sb = new StringBuilder();
			lock (random)
			{
				for (int i = 0; i < length; i++)
				{
					sb.Append(chars[random.Next(chars.Length)]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The name with the characters a file name can't hold replaced by "_".
		/// </summary>
		public static string generateFileName(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			return name.Replace('\\', '_').Replace('/', '_');
		}

		/// <summary>
		/// The assembly version of a program file.
		/// </summary>
		public static Version GetCurrentVersion(string file)
		{
			return AssemblyName.GetAssemblyName(file).Version;
		}

		public static string GetLocalPlayerFolderPath()
		{
			return GetAppPath() + PathUtil.LocalPlayerDirPath;
		}

		public static bool CheckLocalPlayerExist()
		{
			return File.Exists(GetLocalPlayerFolderPath() + "sBramero.exe");
		}

		private const string BrowserEmulationKey = "SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";

		/// <summary>
		/// The browser emulation version that the registry holds for this program, or null.
		/// </summary>
		public static string ReadAppUserAgentRegFromLocalMachine(string appName)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(BrowserEmulationKey))
			{
				object value = key == null ? null : key.GetValue(appName);
				return value == null ? null : value.ToString();
			}
		}

		public static void WriteAppUserAgentRegIntoLocalMachine(string appName, int version)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BrowserEmulationKey))
			{
				key.SetValue(appName, version, RegistryValueKind.DWord);
			}
		}
	}
}
