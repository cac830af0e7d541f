using System.Diagnostics;
using System.Threading;

namespace ProcessOverwatch
{
    class Program
    {
        //[0] - Split Tunnel Service PID
        //[1] - VST Sync PID
        static void Main(string[] args)
        {
            try
            {
                if(args.Length != 2)
                {
                    return;
                }

                // A PID that is not running, or an argument that is not a number, throws here, and
                // the outer catch ends the program quietly.
                Process process1 = Process.GetProcessById(int.Parse(args[0]));
                Process process2 = Process.GetProcessById(int.Parse(args[1]));

                bool waitForExit = true;

                //Let's wait for either of them to quit, so we know when to kill the other one
                try
                {
                    do
                    {
                        process1.Refresh();
                        process2.Refresh();

                        if(process1.HasExited)
                        {
                            if(!process2.HasExited)
                            {
                                // The loop ends only when the first process has exited and the
                                // second is still running.
                                waitForExit = false;
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            if(process2.HasExited)
                            {
                                return;
                            }
                        }

                        // Polling every 100 ms means the second process may outlive the first by
                        // up to about that long.
                        Thread.Sleep(100);
                    }
                    while(waitForExit);
                }
                catch
                {
                }

                //If we got here, one of them has quit - let's kill the other one
                try
                {
                    // The first process has already exited, so this normally throws and the
                    // exception is ignored.
                    process1.Kill();
                }
                catch
                {
                }

                try
                {
                    process2.Kill();
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
    }
}
