// Stand-in for the Windows Script Host's COM library IWshRuntimeLibrary, which these machines
// lack. A shortcut takes its settings, and saving it fails as on a machine without the shell.
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string Arguments { get; set; }
        string Hotkey { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut();
        }

        private class WshShortcut : IWshShortcut
        {
            public string TargetPath { get; set; }
            public string Description { get; set; }
            public string Arguments { get; set; }
            public string Hotkey { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                throw new NotSupportedException("The Windows Script Host is not on this machine");
            }
        }
    }
}
