// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary COM interop), which
// only exists on Windows. Save writes the shortcut's target, arguments and description as
// plain text lines to the file at its location instead of a binary .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string FullName;

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }

        public WshShortcut(string FullName)
        {
            this.FullName = FullName;
        }

        public void Save()
        {
            File.WriteAllLines(FullName, new[] { TargetPath ?? "", Arguments ?? "", Description ?? "" });
        }
    }
}
