using System;
using System.Windows.Forms;
using IWshRuntimeLibrary;

namespace com.bramero.util
{
    /// <summary>
    /// Helper class with methods to create a shortcut.
    /// </summary>
    public class ShortcutUtil
    {
        #region " Methods "

        /// <summary>
        /// Creates a link/shortcut to a file or folder.
        /// </summary>
        /// <param name="SourceFile">Source file or directory the link should point to.</param>
        /// <param name="ShortcutFile">Target where the shortcut will be created.</param>
        public static void CreateShortcut(string SourceFile, string ShortcutFile)
        {
            // Passes null for all optional settings, so the shortcut gets a null description and
            // no arguments, hotkey or working directory.
            CreateShortcut(SourceFile, ShortcutFile, null, null, null, null);
        }

        /// <summary>
        /// Creates a link/shortcut to a file or folder.
        /// </summary>
        /// <param name="SourceFile">Source file or directory the link should point to.</param>
        /// <param name="ShortcutFile">Target where the shortcut will be created.</param>
        /// <param name="Description">Description (optional).</param>
        /// <param name="Arguments">Arguments for the source file/folder (optional).</param>
        /// <param name="HotKey">Hotkey (optional).</param>
        /// <param name="WorkingDirectory">The working directory the linked file should have (optional).</param>
        public static void CreateShortcut(string SourceFile, string ShortcutFile, string Description, string Arguments, string HotKey, string WorkingDirectory)
        {
            // The source file must not be null.
            if (string.IsNullOrEmpty(SourceFile)) throw new ArgumentNullException("SourceFile");

            // The shortcut name must not be null.
            if (string.IsNullOrEmpty(ShortcutFile)) throw new ArgumentNullException("ShortcutFile");

            #region " Shortcut creation "

            // Creates an instance of IWshRuntimeLibrary.WshShell, which is the 
            // main object of this functionality.
            WshShell objShell = new WshShell();

            // Creates an shortcut, but doesn't save it yet.
            IWshShortcut objShortcut = (IWshShortcut)objShell.CreateShortcut(ShortcutFile);

            // Sets the shortcut's target to the SourceFile argument.
            objShortcut.TargetPath = SourceFile;

            // Sets the description.
            objShortcut.Description = Description;

            // Sets the argument string if any were provided.
            if (!string.IsNullOrEmpty(Arguments)) objShortcut.Arguments = Arguments;

            // Sets the hotkey if a value was provided.
            if (!string.IsNullOrEmpty(HotKey)) objShortcut.Hotkey = HotKey;

            // Sets the working directory if a value was provided.
            if (!string.IsNullOrEmpty(WorkingDirectory)) objShortcut.WorkingDirectory = WorkingDirectory;

            // Saves the lnk file.
            objShortcut.Save();

            #endregion
        }
        
        //Create the watcher shortcut for windows startup
        public static void SetPlayerStartShortcut()
        {
	        // Every failure ends silently here, including a missing registry key, a missing
	        // Startup value and COM errors from the shell.
	        try
	        {
	            
		        string appPath=AppUtil.GetAppPath();
                string sourceFile = appPath + "BrameroWatcher.exe";
		        if(!System.IO.File.Exists(sourceFile))
			        return;

                //Get the startup path
                Microsoft.Win32.RegistryKey regKey;
		        // The leading backslash is required because OpenRegistryPath strips the first
		        // character.
		        regKey=OpenRegistryPath(Microsoft.Win32.Registry.CurrentUser,@"\software\microsoft\windows\currentversion\explorer\shell folders");
		        // GetValue returns null when the value is absent, and ToString then throws
		        // NullReferenceException. The catch below swallows it.
		        string reg_path=regKey.GetValue("Startup").ToString();

		        if(string.IsNullOrEmpty(reg_path))
		        {
			        return;
		        }

		        // The per-user Startup folder; a shortcut placed there runs at that user's logon.
		        string shortcutFile = reg_path+"\\BrameroWatcher.lnk";
		        //create the shortcut
		        CreateShortcut(sourceFile,shortcutFile);
		        
	        }catch
	        {
					
	        }
        }

		/// <summary>
		/// Opens a key one path segment at a time. The first character is dropped and a trailing
		/// backslash is added so the last segment is also opened. For example, @"\a\b" becomes
		/// "a\b\", which opens a and then b. Keys are opened read-only. A missing segment makes
		/// OpenSubKey return null, and the next step throws NullReferenceException.
		/// </summary>
		private static Microsoft.Win32.RegistryKey OpenRegistryPath(Microsoft.Win32.RegistryKey root,string s)
		{
			s=s.Remove(0,1)+@"\";
			while(s.IndexOf(@"\")!=-1)
			{
				root=root.OpenSubKey(s.Substring(0,s.IndexOf(@"\")));
				s=s.Remove(0,s.IndexOf(@"\")+1);
			}
			return root;
		}

        #endregion

        
    }
}
