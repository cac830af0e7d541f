using System.Diagnostics;

namespace FenroZo.Code.Helpers {

    public static class PWatch {

        /// <summary>
        /// Both ids are passed to the watcher as two space-separated arguments, parent first.
        /// </summary>
        public static void Start(int Parent, int Child) {
            Process PWatch = new Process();
            PWatch.StartInfo.WorkingDirectory = Configuration.AppData;
            PWatch.StartInfo.FileName = Configuration.AppDataWatch;
            PWatch.StartInfo.Arguments = Parent + " " + Child;
            // CreateNoWindow only takes effect when UseShellExecute is false.
            PWatch.StartInfo.UseShellExecute = false;
            PWatch.StartInfo.CreateNoWindow = true;
            PWatch.Start();
            // The watcher runs on by itself; only this handle to it is released.
            PWatch.Close();
        }

    }

}
