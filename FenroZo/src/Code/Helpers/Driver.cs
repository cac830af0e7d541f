/*
 * Manages a TAP network adapter by running devcon.exe from the configured driver folder as a
 * hidden child process. DriverInit hooks the OpenVpn connecting event so that, before each
 * connection, the adapter's status is queried and the adapter is enabled if it is not reported as
 * running. InstallDriver either removes and reinstalls the tap0901 device, or installs it only
 * when a hardware-ID listing lacks it. Each devcon call waits for the child to exit and logs the
 * command line. Decisions rest on text found in standard output, not on exit codes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
using System.Windows;
using System.Windows.Controls;

using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;

namespace FenroZo.Code.Helpers
{
    public static class Driver
    {
        private enum DevConParameter
        {
            Disable,
            Enable
        }

        /// <summary>
        /// Each call adds another handler to OnConnecting, so calling this more than once repeats
        /// the status check and enable step that many times per connection.
        /// </summary>
        public static void DriverInit()
        {
            // Make sure the TAP adapter is enabled before connecting
            OpenVpn.OnConnecting += () => 
            {
                try
                {
                    Boolean enabled = IsTapAdapterEnabled();
                    if (!enabled)
                    {
                        EnableTapAdapter();
                    }
                }
                catch (Exception ex)
                {
                    // Only these exception types are logged, for example a Win32Exception when
                    // devcon.exe cannot be started. Any other exception is rethrown out of the
                    // handler to the code raising OnConnecting.
                    if (ex is InvalidOperationException || ex is Win32Exception || ex is ObjectDisposedException)
                    {
                        Log.Add(LogType.Error, "Unable to check if TAP adapter is installed or restarting the driver failed! Reason: {0}", ex.Message);
                    }
                    else
                        throw;
                }
            };
        }

        /// <summary>
        /// Installs the Tap device for the application to use.
        /// </summary>
        /// <param name="force">Forced re-install</param>
        public static void InstallDriver(Boolean force = false)
        {
            Log.Add(LogType.Debug, "Driver::InstallDriver( !~Green~{0} )", force);

            var proc = new System.Diagnostics.Process();
            // The forced path removes every device matching tap* and then installs tap0901 from
            // the driver folder's inf. Output is not redirected here, so nothing is inspected.
            if (force == true)
            {
                proc.StartInfo.WorkingDirectory = Configuration.OpenVPNDriver;
                proc.StartInfo.FileName = Configuration.OpenVPNDriver + "\\devcon.exe";
                proc.StartInfo.Arguments = @"remove tap*";
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                Log.Add(LogType.Debug, "Tap: {0} {1}", proc.StartInfo.FileName, proc.StartInfo.Arguments);
                proc.Start();
                proc.WaitForExit();
                proc.StartInfo.WorkingDirectory = Configuration.OpenVPNDriver;
                proc.StartInfo.FileName = Configuration.OpenVPNDriver + "\\devcon.exe";
                // The inf path is quoted so that a driver folder containing spaces still reaches
                // devcon as a single argument.
                proc.StartInfo.Arguments = String.Format(@"install ""{0}\OemWin2k.inf"" tap0901", Configuration.OpenVPNDriver);
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                Log.Add(LogType.Debug, "Tap: {0} {1}", proc.StartInfo.FileName, proc.StartInfo.Arguments);
                proc.Start();
                proc.WaitForExit();
            }
            else
            {
                proc.StartInfo.WorkingDirectory = Configuration.OpenVPNDriver;
                proc.StartInfo.FileName = Configuration.OpenVPNDriver + "\\devcon.exe";
                proc.StartInfo.Arguments = "hwids tap*";
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true ;
                proc.Start();
                // Standard output is read to the end before WaitForExit. Waiting first could block
                // if the child fills the output pipe while nothing is reading it.
                string output = proc.StandardOutput.ReadToEnd();
                Log.Debug($"Tap: {proc.StartInfo.FileName} {proc.StartInfo.Arguments}", output);
                proc.WaitForExit();

                // This is a plain substring test, so tap0901 appearing anywhere in the listing
                // counts as installed. Empty output leads to an install.
                if (!output.Contains("tap0901"))
                {
                    // The same Process object is reused. Its StartInfo is overwritten before the
                    // second Start.
                    proc.StartInfo.WorkingDirectory = Configuration.OpenVPNDriver;
                    proc.StartInfo.FileName = Configuration.OpenVPNDriver + "\\devcon.exe";
                    proc.StartInfo.Arguments = String.Format(@"install ""{0}\OemWin2k.inf"" tap0901", Configuration.OpenVPNDriver);
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    Log.Add(LogType.Debug, "Tap: {0} {1}", proc.StartInfo.FileName, proc.StartInfo.Arguments);
                    proc.Start();
                    proc.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Checks if the tap device driver is running.
        /// </summary>
        /// <returns>True, if tap device is running, otherwise false.</returns>
        public static Boolean IsTapAdapterEnabled()
        {
            Boolean enabled = false;
            var proc = new System.Diagnostics.Process();
            proc.StartInfo.WorkingDirectory = Configuration.OpenVPNDriver;
            proc.StartInfo.FileName = Configuration.OpenVPNDriver + "\\devcon.exe";
            proc.StartInfo.Arguments = "status tap*";
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.Start();
            string output = proc.StandardOutput.ReadToEnd();
            Log.Debug($"Tap: {proc.StartInfo.FileName} {proc.StartInfo.Arguments}", output);
            proc.WaitForExit();
            proc.Close();
            // Name: TAP-Windows Adapter V9
            //    Driver is running.
            if (output.Contains("Name: TAP-Windows Adapter V9\r\n    Driver is running."))
            {
                enabled = true;
            }

            Log.Add(LogType.Debug, "Driver::IsTapAdapterEnabled() = !~Green~{0}", enabled);
            return enabled;
        }

        public static void DisableTapAdapter()
        {
            SetupAndRunDevCon(DevConParameter.Disable);
        }

        public static void EnableTapAdapter()
        {
            SetupAndRunDevCon(DevConParameter.Enable);
        }

        /// <summary>
        /// Maps the enum to a devcon verb applied to every device matching tap*. The child's output
        /// is written to the debug log but is not checked for success.
        /// </summary>
        private static void SetupAndRunDevCon(DevConParameter param)
        {
            Log.Add(LogType.Debug, "Driver::SetupDevCon( !~Green~ )");

            var proc = new System.Diagnostics.Process();
            proc.StartInfo.WorkingDirectory = Configuration.OpenVPNDriver;
            proc.StartInfo.FileName = Configuration.OpenVPNDriver + "\\devcon.exe";
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;

            switch (param)
            {
                case DevConParameter.Disable:
                    proc.StartInfo.Arguments = @"disable tap*";
                    break;
                case DevConParameter.Enable:
                    proc.StartInfo.Arguments = @"enable tap*";
                    break;
                // Only reachable if a value outside the two declared members is cast into the
                // enum.
                default:
                    throw new Exception($"DevCon parameter not implemented - {param} ");
            }
            proc.Start();
            // Output is read here, before WaitForExit, for the same pipe-blocking reason as in the
            // other devcon calls.
            Log.Debug(
                $"Tap: {proc.StartInfo.FileName} {proc.StartInfo.Arguments}", 
                proc.StandardOutput.ReadToEnd());
            proc.WaitForExit();
            proc.Close();
        }
    }
}
