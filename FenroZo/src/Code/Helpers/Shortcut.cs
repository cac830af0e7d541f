/*
 * Creates a Windows shortcut file at Location through the WSH COM library, pointing at Target,
 * with Name as its description.
 */
using IWshRuntimeLibrary;

namespace FenroZo.Code.Helpers {
    public static class Shortcut {

        public static void Create(string Location, string Target, string Name, string Args = null) {
            WshShell shell = new WshShellClass();

            IWshShortcut Shortcut = (IWshShortcut)shell.CreateShortcut(Location);

            Shortcut.Description = Name;
            Shortcut.TargetPath = Target;
            // With a null Args the shortcut gets no arguments.
            if (Args != null)
                Shortcut.Arguments = Args;

            Shortcut.Save();
        }

    }
    
}
