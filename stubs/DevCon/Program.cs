// Stand-in for the Windows device console (devcon.exe) as the client drives the TAP driver with
// it. The adapter's state is kept in the file tap0901.state in the working folder: absent when
// no adapter is installed, else "enabled" or "disabled".
using System;
using System.IO;

namespace DevCon
{
    class Program
    {
        const string StateFile = "tap0901.state";

        static int Main(string[] args)
        {
            string state = File.Exists(StateFile) ? File.ReadAllText(StateFile).Trim() : null;
            switch (args.Length > 0 ? args[0] : "")
            {
                case "hwids":
                    if (state == null) break;
                    Console.Write("ROOT\\NET\\0000\r\n    Name: TAP-Windows Adapter V9\r\n    Hardware IDs:\r\n        tap0901\r\n");
                    return 0;
                case "status":
                    if (state == null) break;
                    Console.Write("ROOT\\NET\\0000\r\n    Name: TAP-Windows Adapter V9\r\n" +
                        (state == "enabled" ? "    Driver is running.\r\n" : "    Device is disabled.\r\n"));
                    return 0;
                case "install":
                    if (args.Length < 3 || !File.Exists(args[1]))
                    {
                        Console.WriteLine("devcon failed.");
                        return 1;
                    }
                    File.WriteAllText(StateFile, "enabled");
                    Console.WriteLine("Device node created. Install is complete when drivers are installed...");
                    Console.WriteLine("Drivers installed successfully.");
                    return 0;
                case "remove":
                    if (state == null) break;
                    File.Delete(StateFile);
                    Console.WriteLine("1 device(s) were removed.");
                    return 0;
                case "enable":
                case "disable":
                    if (state == null) break;
                    // Only the state file changes here; unlike the real devcon, which acts on the
                    // devices matching the ID argument, this stub ignores that argument.
                    File.WriteAllText(StateFile, args[0] + "d");
                    Console.WriteLine("1 device(s) are {0}d.", args[0]);
                    return 0;
                default:
                    Console.WriteLine("devcon failed.");
                    return 1;
            }
            Console.WriteLine("No matching devices found.");
            return 0;
        }
    }
}
