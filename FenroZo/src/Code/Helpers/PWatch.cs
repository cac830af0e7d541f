using System.Diagnostics;

namespace FenroZo.Code.Helpers {

    public static class PWatch {

        /// <summary>
        /// Both ids are passed to the watcher as two space-separated arguments, parent first.
        /// </summary>
        public static void Start(int Parent, int Child) {
            Process Watcher = new Process();
            Watcher.StartInfo.WorkingDirectory = Configuration.AppData;
            Watcher.StartInfo.FileName = Configuration.AppDataWatch;
            Watcher.StartInfo.Arguments = Parent + " " + Child;
            // CreateNoWindow only takes effect when UseShellExecute is false.
            Watcher.StartInfo.UseShellExecute = false;
            Watcher.StartInfo.CreateNoWindow = true;
            Watcher.Start();
            // The watcher runs on by itself; only this handle to it is released.
            Watcher.Close();
        }

    }

}
