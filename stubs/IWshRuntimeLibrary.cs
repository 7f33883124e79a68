// Stand-in for Windows' COM scripting host (IWshRuntimeLibrary), which exists only on Windows.
// It holds only the members SystemTools.createShortCut calls; Save writes a plain text file at
// the shortcut's path holding its target and description, not a real .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut { FullName = PathLink };
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllText(FullName, "TargetPath=" + TargetPath + "\nDescription=" + Description + "\n");
        }
    }
}
