/*
 * Keeps a static set of lowercased executable paths and kills every running process whose main
 * module path is in that set. KillAll runs whenever OpenVpn raises a disconnect, server-failure or
 * TAP-failure event. The static constructor hooks those events the first time any member of this
 * class is used. RegisterKill and RemoveKill edit the set. Processes that throw while being
 * checked are remembered by name and skipped on later runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;

namespace FenroZo.Code.Helpers {

    public class ProcessHelper {

        /// <summary>
        /// Keys are full paths lowercased by each method before lookup, so matching ignores case;
        /// only the keys are ever looked up.
        /// </summary>
        private static Dictionary<string, bool> Names { get; set; }
        /// <summary>
        /// Keyed by ProcessName as reported, not by path, so one failure skips every later process
        /// with that name.
        /// </summary>
        private static Dictionary<string, bool> Ignore { get; set; }

        #region Constructor

        static ProcessHelper() {
            ProcessHelper.Names = new Dictionary<string, bool>();
            ProcessHelper.Ignore = new Dictionary<string, bool>();
            OpenVpn.OnDisconnect += () => ProcessHelper.KillAll();
            OpenVpn.OnServerFail += () => ProcessHelper.KillAll();
            OpenVpn.OnTapFail += () => ProcessHelper.KillAll();
        }

        #endregion

        #region Public Methods

        public static void RegisterKill(string Filename) {
            string NFilename = Filename.ToLower();
            Log.Add(LogType.Info, "ProcessHelper::RegisterKill( ~Green~{0}~Default~ )", Filename);
            // Registering the same path twice does nothing, so Add never meets a duplicate key.
            if (!ProcessHelper.Names.ContainsKey(NFilename))
                ProcessHelper.Names.Add(NFilename, true);
        }

        /// <summary>
        /// Each Proc contributes its Location path.
        /// </summary>
        public static void RegisterKill(Proc[] Filenames) {
            foreach (Proc Filename in Filenames)
                ProcessHelper.RegisterKill(Filename.Location);
        }

        public static void RemoveKill(string Filename) {
            string NFilename = Filename.ToLower();
            Log.Add(LogType.Info, "ProcessHelper::RemoveKill( ~Green~{0}~Default~ )", Filename);
            if (ProcessHelper.Names.ContainsKey(NFilename))
                ProcessHelper.Names.Remove(NFilename);
        }

        public static bool Contains(string Filename) {
            string NFilename = Filename.ToLower();
            return ProcessHelper.Names.ContainsKey(NFilename);
        }

        public static void KillAll() {
            Log.Add(LogType.Info, "ProcessHelper::KillAll()");
            Log.Add(LogType.Info, "    Count = {0}", ProcessHelper.Names.Count);
            if (ProcessHelper.Names.Count == 0)
                return;

            #region Debug

            Log.Debug("Kill list ( before run )", string.Join("\n", ProcessHelper.Names.Keys.ToArray()));

            #endregion

            Process[] Processes = Process.GetProcesses();
            foreach (Process Running in Processes) {
                try {
                    // Names that failed before are skipped without touching MainModule again.
                    if (ProcessHelper.Ignore.ContainsKey(Running.ProcessName))
                        continue;

                    // Reading MainModule of another process can throw, for example when access is
                    // denied or the process has exited; the catch handles that.
                    if (ProcessHelper.Names.ContainsKey(Running.MainModule.FileName.ToLower())) {
                        Log.Add(LogType.Info, "    !~Green~Kill {0}", Running.MainModule.FileName);
                        Running.Kill();
                    }
                } catch (Exception Ex) {
                    // Only names not yet in Ignore get here, because known ones are skipped at the
                    // top of the loop.
                    ProcessHelper.Ignore.Add(Running.ProcessName, true);
                    Log.Exception(Ex);
                } finally {
                    // Every Process object from GetProcesses is disposed, whether it was killed,
                    // skipped or failed.
                    Running.Dispose();
                }
            }
        }

        #endregion
    }

}
