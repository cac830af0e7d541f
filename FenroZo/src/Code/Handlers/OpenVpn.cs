using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Helpers;
using File = System.IO.File;

namespace FenroZo.Code.Handlers
{
    /// <summary>
    /// Openvpn handler; runs and watches the OpenVPN process
    /// </summary>
    public static class OpenVpn
    {
        /// <summary>
        /// Delegator for None event
        /// </summary>
        public delegate void ENone();

        /// <summary>
        /// When the openvpn is connecting
        /// </summary>
        public static event ENone OnConnecting;

        /// <summary>
        /// When the OpenVPN Client is successfully connected
        /// </summary>
        public static event ENone OnConnected;

        /// <summary>
        /// When the openvpn is disconnecting
        /// </summary>
        public static event ENone OnDisconnecting;

        /// <summary>
        /// When the OpenVPN Client is disconnected
        /// </summary>
        public static event ENone OnDisconnect;

        /// <summary>
        /// When the openvpn authentication fails
        /// </summary>
        public static event ENone OnAuthFail;

        /// <summary>
        /// When the OpenVPN Client cannot connect to a server
        /// </summary>
        public static event ENone OnServerFail;

        /// <summary>
        /// When the OpenVPN Client requires a reconnect
        /// </summary>
        public static event ENone OnReconnectRequired;

        /// <summary>
        /// When the TAP interface does not come up
        /// </summary>
        public static event ENone OnTapFail;

        /// <summary>
        /// Client's OpenVPN process
        /// </summary>
        private static Process OpenVpnProcess;

        /// <summary>
        /// Handles the stdout redirects from the OpenVpnProcess
        /// </summary>
        private static Thread OutputThread;

        /// <summary>
        /// Handles the stderr redirects from the OpenVpnProcess
        /// </summary>
        private static Thread ErrorThread;

        /// <summary>
        /// Used for service shutdown when the client is in the process of an shutdown
        /// </summary>
        private static EventWaitHandle ExitHandle;

        /// <summary>
        /// Used after shutdown requests; when the process has been closed with success, this event will continue
        /// </summary>
        private static AutoResetEvent AExit;

        /// <summary>
        /// Used to make it possible to run loops
        /// </summary>
        private static bool Run = true;

        /// <summary>
        /// Counts the waits for the TUN/TAP interface
        /// </summary>
        private static byte TapTick;

        /// <summary>
        /// The VPN server you are connected to
        /// </summary>
        public static VpnServer ConnectedServer { get; set; }

        /// <summary>
        /// Check if you are connected to any VPN server
        /// </summary>
        public static bool Connected { get; set; }

        /// <summary>
        /// Makes it possible to suppress the OnDisconnect event.
        /// 
        /// Commonly used for authentication fails to prevent OnDisconnect from breaking things.
        /// </summary>
        private static bool SuppressDisconnect;

        /// <summary>
        /// False once client shutdown has begun; both reader loops stop on it.
        /// </summary>
        public static bool isRun()
        {
            return Run;
        }

        /// <summary>
        /// One-time initialization of the OpenVPN handler.
        /// </summary>
        public static void OpenVpnSetup()
        {
            // Named EventWaitHandle for the service 'install' watchdog timer
            ExitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "ServiceLorbeRel");

            // Exit handle synchronization
            AExit = new AutoResetEvent(false);

            // Kill running OpenVPN processes unless instructed otherwise
            if(!Configuration.NoKill)
            {
                // Kills every process named openvpn, including ones this client did not start. An
                // exception from Kill is not caught here.
                var OPVPNs = Process.GetProcessesByName("openvpn");
                foreach(var OPVPN in OPVPNs)
                {
                    OPVPN.Kill();
                }
            }

            // On client shutdown
            Coordinator.EOnShutDown += delegate
                                            {
                                                // Stop the loops
                                                Run = false;

                                                // Handle active connections
                                                if(OpenVpnProcess != null)
                                                {
                                                    // Suppressed, so the process exit during shutdown
                                                    // raises no OnDisconnect.
                                                    Disconnect(true);
                                                }

                                                // Wait 100ms for a proper shutdown
                                                Thread.Sleep(100);

                                                // Stop the 'install' watchdog timer
                                                ExitHandle.Reset();
                                                // After Close, calls on ExitHandle throw
                                                // ObjectDisposedException; the Exited handler
                                                // catches that.
                                                ExitHandle.Close();

                                                // Release the exit handle
                                                AExit.Reset();
                                                AExit.Close();
                                            };

            // Local tracker for OnConnected
            OnConnected += delegate
                            {
                                // Connected only follows these events, so an exit with
                                // SuppressDisconnect set leaves it unchanged.
                                Connected = true;
                            };

            // Local tracker for OnDisconnect
            OnDisconnect += delegate
                            {
                                Connected = false;
                            };
        }

        /// <summary>
        /// Connect to a server by using the OpenVPN integration
        /// </summary>
        /// <param name="Config">Config file name in LorbeRel-Client/OpenVPN/, extension exempt</param>
        public static void Connect(string Config)
        {
            // Stored before any check, even if the connection never starts.
            Configuration.LastConnectedServer = Config;

            bool dynamicConfigLoaded = false;

            // Both reads only log the config file; a missing or unreadable file is ignored.
            try
            {
                Log.Debug("Config file for: " + Config, File.ReadAllText(Configuration.OpenVPNConfig + "\\" + Config + ".ovpn"));
            }
            catch(Exception)
            {
            }

            try
            {
                Log.Debug("Config file for: " + Config, File.ReadAllText(Configuration.OpenVPNConfigDynamic + "\\" + Config + ".ovpn"));
                // Set only when the dynamic config could be read. StartProcess then uses it
                // instead of the static one.
                dynamicConfigLoaded = true;
            }
            catch(Exception)
            {
            }

            // Queue OpenVPN client connect
            Threaded.Add(delegate
                         {
                             // Are we running a valid OpenVPN process?
                             var PreviouslyConnected = false;
                             // When replacing a running connection, the old process is asked to
                             // exit with OnDisconnect suppressed. The new one starts only after
                             // the old process's Exited handler has set AExit.
                             if(OpenVpnProcess != null)
                             {
                                 // So is this an existing process?
                                 PreviouslyConnected = true;

                                 // Views hold the previous OPENVPN_EVENT; it is required to suppress that one. On stop we request a
                                 // shutdown connection only meaning that we exit out of this little island, but we already have queued
                                 // a connect request.
                                 Disconnect(true);

                                 // Wait for the process to exit (and stay closed)
                                 AExit.WaitOne();
                                 // AExit is auto-reset, so WaitOne already cleared it. Reset drops
                                 // any further Set before the new process starts.
                                 AExit.Reset();

                                 // Also wait half a second to reduce any failures
                                 Thread.Sleep(500);
                             }

                             Log.Add(LogType.Debug, "OpenVpn::Connect( !~Green~{0} )", Config);
                             // PreviouslyConnected lets an auth failure on the new process still
                             // raise OnDisconnect for the connection it replaced.
                             StartProcess(Config, PreviouslyConnected, dynamicConfigLoaded);
                         });
        }

        /// <summary>
        /// Disconnect from a VPN server
        /// </summary>
        /// <param name="Suppress">Suppress the event disconnecting (commonly used for authentication fails)</param>
        public static void Disconnect(bool Suppress = false)
        {
            // Raised even when no process is running. The flag set below is consumed once, by the
            // next Exited handler that runs.
            if(OnDisconnecting != null)
            {
                Log.Add(LogType.Event, "OpenVpn::OnDisconnecting()");
                OnDisconnecting();
            }

            if(Suppress)
            {
                SuppressDisconnect = true;
            }

            // openvpn runs with --service ServiceLorbeRel and exits when this named event is
            // signaled. The event is manual-reset, so it stays set until the Exited handler resets
            // it.
            ExitHandle.Set();
        }

        /// <summary>
        /// Starts the OpenVPN process.
        /// </summary>
        /// <param name="Config">Required, OpenVPN config name</param>
        /// <param name="PreviouslyConnected">Whether a previous connection was running</param>
        /// <param name="UseDynamicConfig">Use the config from the dynamic config folder</param>
        private static void StartProcess(string Config, bool PreviouslyConnected = false, bool UseDynamicConfig = false)
        {
            // Start the connecting event
            if(OnConnecting != null)
            {
                // Raised before the process exists, on the thread that called StartProcess.
                Log.Add(LogType.Event, "OpenVpn::OnConnecting()");
                OnConnecting();
            }

            // Create the OpenVPN process
            OpenVpnProcess = new Process();
            OpenVpnProcess.StartInfo.FileName = Configuration.OpenVPNBinary + "\\openvpn.exe";

            var configPath = UseDynamicConfig
                                 ? Configuration.OpenVPNConfigDynamic + "\\" + Config
                                 : Configuration.OpenVPNConfig + "\\" + Config;

            // --suppress-timestamps keeps a time prefix off each output line, which the exact
            // matches in the output reader depend on. --auth-retry none makes openvpn exit after
            // an auth failure instead of asking again. The final 0 is the exit event's initial
            // state.
            OpenVpnProcess.StartInfo.Arguments = "--config \"" + configPath + ".ovpn\" --script-security 3 --auth-retry none --suppress-timestamps --service ServiceLorbeRel 0";

            // Critical streams
            OpenVpnProcess.StartInfo.UseShellExecute = false;
            // Redirecting the streams requires UseShellExecute false. Stdin is redirected so the
            // error reader can answer the credential prompts.
            OpenVpnProcess.StartInfo.CreateNoWindow = true;
            OpenVpnProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            OpenVpnProcess.StartInfo.RedirectStandardError = true;
            OpenVpnProcess.StartInfo.RedirectStandardInput = true;
            OpenVpnProcess.StartInfo.RedirectStandardOutput = true;

            // send me when vpn dies
            OpenVpnProcess.EnableRaisingEvents = true;
            // Runs on another thread when openvpn exits. One suppression swallows exactly one
            // OnDisconnect and clears the flag. The flag is only checked when OnDisconnect has
            // handlers, which OpenVpnSetup adds.
            OpenVpnProcess.Exited += (sender, e) =>
                                        {
                                            Log.Add(LogType.Debug, "OpenVpn::OpenVpnProcess.Exited()");

                                            // Notify
                                            if(OnDisconnect != null)
                                            {
                                                if(SuppressDisconnect)
                                                {
                                                    SuppressDisconnect = false;
                                                }
                                                else
                                                {
                                                    Log.Add(LogType.Event, "OpenVpn::OnDisconnect()");
                                                    OnDisconnect();
                                                }
                                            }

                                            //Notify process exit
                                            OpenVpnProcess = null;
                                            // OpenVpnProcess is null from here, which ends both
                                            // reader loops. Resetting the event keeps the next
                                            // openvpn, which watches the same named event, from
                                            // exiting at once. AExit.Set then releases the wait in
                                            // Connect. The try covers both handles already closed
                                            // by shutdown.
                                            try
                                            {
                                                ExitHandle.Reset();
                                                AExit.Set();
                                            }
                                            catch(ObjectDisposedException)
                                            {
                                            }

                                            // Now just wait 1 second to prevent any issues
                                            DelayAction.Add(delegate
                                                                {
                                                                    // One second later the event is reset again, unless
                                                                    // a new process has started. The try covers an
                                                                    // ExitHandle already closed by shutdown.
                                                                    if(OpenVpnProcess == null)
                                                                    {
                                                                        try
                                                                        {
                                                                            ExitHandle.Reset();
                                                                        }
                                                                        catch
                                                                        {
                                                                        }
                                                                    }
                                                                }, 1000);
                                        };

            // The process Id exists only after Start, so PWatch gets both ids after it.
            OpenVpnProcess.Start();
            PWatch.Start(Process.GetCurrentProcess().Id, OpenVpnProcess.Id);
            // Readers start after the process so the redirected streams exist.
            StartHandlers(PreviouslyConnected);
        }

        /// <summary>
        /// Start the error and output redirect handlers
        /// </summary>
        /// <param name="PreviouslyConnected">Whether a previous connection was running</param>
        private static void StartHandlers(bool PreviouslyConnected = false)
        {
            // Set the TapTick to 0
            TapTick = 0;

            // Start the output thread
            OutputThread = new Thread(() =>
                                  {
                                      // The number of bytes being read every cycle
                                      var Size = 0;

                                      // Full log string
                                      var Row = "";

                                      // Variable to store the current character in
                                      var Char = new char[1];

                                      // Done configuring
                                      var DoneConfig = false;

                                      // Loop until we need to die
                                      try
                                      {
                                          // Reads one character at a time until end of stream,
                                          // then sleeps and checks again. The loop ends once the
                                          // Exited handler sets OpenVpnProcess to null. Any
                                          // exception, including one caused by that null, ends the
                                          // thread through the empty catch below.
                                          while(Run && OpenVpnProcess != null)
                                          {
                                              // Read one character at a time
                                              while((Size = OpenVpnProcess.StandardOutput.Read(Char, 0, Char.Length)) >= 1)
                                              {
                                                  // What character do we got?
                                                  switch(Char[0])
                                                  {
                                                      // Dealing with a new line?
                                                      case '\n':
                                                      {
                                                          // Output it
                                                          Log.Add(LogType.Openvpn, Row.EscapeBrackets());

                                                          // The row holds only the message, because '\r' and
                                                          // NUL are dropped below and timestamps are off, so
                                                          // exact comparison works.
                                                          if(Row == "Initialization Sequence Completed") // Connected
                                                          {
                                                              // Mark done configuring
                                                              DoneConfig = true;

                                                              // Callback
                                                              if(OnConnected != null)
                                                              {
                                                                  Log.Add(LogType.Event, "OpenVpn::OnConnected()");
                                                                  OnConnected();
                                                              }
                                                          }
                                                          else if(Row == "AUTH: Received control message: AUTH_FAILED") // Show auth error
                                                          {
                                                              // Suppress auto-reconnects to prevent unnecessary connections
                                                              SuppressDisconnect = true;

                                                              // Handle the callbacks
                                                              if(PreviouslyConnected)
                                                              {
                                                                  // SuppressDisconnect was just set, so the Exited
                                                                  // handler will not raise OnDisconnect. It is raised
                                                                  // here instead, but only when a previous connection
                                                                  // was replaced.
                                                                  if(OnDisconnect != null)
                                                                  {
                                                                      Log.Add(LogType.Event, "OpenVpn::OnDisconnect()");
                                                                      OnDisconnect();
                                                                  }
                                                              }

                                                              // Changed the order to show the authentication fail after the disconnect code has been executed
                                                              if(OnAuthFail != null)
                                                              {
                                                                  Log.Add(LogType.Event, "OpenVpn::OnAuthFail()");
                                                                  OnAuthFail();

                                                                  // DoneConfig is true only after this process printed
                                                                  // "Initialization Sequence Completed". Only then,
                                                                  // and only when OnAuthFail has handlers, is
                                                                  // ProcessHelper.KillAll called.
                                                                  if(DoneConfig)
                                                                  {
                                                                      ProcessHelper.KillAll();
                                                                      DoneConfig = false;
                                                                  }
                                                              }
                                                          }
                                                          else if(Row == "SIGTERM[hard,init_instance] received, process exiting")
                                                          {
                                                              // Terminate it
                                                              Disconnect(true);

                                                              // The Disconnect above is suppressed, so the
                                                              // resulting exit reports OnServerFail and no
                                                              // OnDisconnect.
                                                              if(OnServerFail != null)
                                                              {
                                                                  Log.Add(LogType.Event, "OpenVpn::OnServerFail()");
                                                                  OnServerFail();
                                                              }
                                                          }
                                                          else if(Row.StartsWith("ERROR:  This version of OpenVPN requires a TAP-Windows driver that is at least version"))
                                                          {
                                                              // Ignore the disconnect
                                                              SuppressDisconnect = true;

                                                              // Wait for OpenVPN to exit, cause we'll kill it anyway!
                                                              AExit.WaitOne();

                                                              // Driver is too outdated, reinstall it!
                                                              Driver.InstallDriver(true);

                                                              // This runs on the output reader thread, so reading
                                                              // stops until openvpn has exited and InstallDriver
                                                              // has returned. OnReconnectRequired comes after the
                                                              // install.
                                                              if(OnReconnectRequired != null)
                                                              {
                                                                  Log.Add(LogType.Event, "OpenVpn::OnReconnectRequired()");
                                                                  OnReconnectRequired();
                                                              }
                                                          }
                                                          else if(Row.StartsWith("There are no TAP-Windows adapters on this system."))
                                                          {
                                                              // Ignore the disconnect
                                                              SuppressDisconnect = true;

                                                              // Wait for OpenVPN to exit, cause we'll kill it anyway!
                                                              AExit.WaitOne();

                                                              // No TAP drivers installed on this system, install them
                                                              Driver.InstallDriver(true);

                                                              // Same order as for an outdated driver: wait for
                                                              // exit, install, then request a reconnect.
                                                              if(OnReconnectRequired != null)
                                                              {
                                                                  Log.Add(LogType.Event, "OpenVpn::OnReconnectRequired()");
                                                                  OnReconnectRequired();
                                                              }
                                                          }
                                                          else if(Row == "Route: Waiting for TUN/TAP interface to come up...")
                                                          {
                                                              // 3rd time try-fix
                                                              if(TapTick >= 3)
                                                              {
                                                                  // TapTick counts waiting lines per process. Lines 1
                                                                  // to 3 only count; lines 4 to 8 each disable and
                                                                  // re-enable the adapter. On line 8 TapTick reaches
                                                                  // 8, so the connection is dropped with OnTapFail,
                                                                  // and any later waiting line drops it again.
                                                                  Driver.DisableTapAdapter();
                                                                  Driver.EnableTapAdapter();
                                                              }

                                                              // Too many ticks made OpenVPN give up
                                                              if(++TapTick >= 8)
                                                              {
                                                                  // Give up
                                                                  Disconnect(true);

                                                                  if(OnTapFail != null)
                                                                  {
                                                                      Log.Add(LogType.Event, "OpenVpn::OnTapFail()");
                                                                      OnTapFail();
                                                                  }
                                                              }
                                                          }
                                                              // SDC: Fix for "ERROR: TCP connection to [ret] failed after 10 sec (WSAECONNREFUSED)" causes OpenVpnProcess to deadlock
                                                          else
                                                          {
                                                              // Rows ending in "(WSAECONNREFUSED)" or
                                                              // "(WSAETIMEDOUT)" count as server failures. '$'
                                                              // matches because '\r' never enters Row. A row ends
                                                              // in only one of them, so it raises OnServerFail at
                                                              // most once.
                                                              var Reg = new Regex(@"\(WSAECONNREFUSED\)$");

                                                              // Kill the process if the sequence matches a specific pattern
                                                              if(Reg.IsMatch(Row))
                                                              {
                                                                  // Terminate it
                                                                  Disconnect(true);

                                                                  if(OnServerFail != null)
                                                                  {
                                                                      Log.Add(LogType.Event, "OpenVpn::OnServerFail()");
                                                                      OnServerFail();
                                                                  }
                                                              }

                                                              Reg = new Regex(@"\(WSAETIMEDOUT\)$");

                                                              // Kill the process if the sequence matches a specific pattern
                                                              if(Reg.IsMatch(Row))
                                                              {
                                                                  // Terminate it
                                                                  Disconnect(true);

                                                                  if(OnServerFail != null)
                                                                  {
                                                                      Log.Add(LogType.Event, "OpenVpn::OnServerFail()");
                                                                      OnServerFail();
                                                                  }
                                                              }
                                                          }

                                                          // Flush the output buffer
                                                          Row = "";
                                                          // Cleared after every line, matched or not.
                                                          break;
                                                      }

                                                          // Carriage present, just another option?
                                                      case '\r':
                                                      {
                                                          // skip
                                                          break;
                                                      }

                                                      default:
                                                      {
                                                          // Ignore those NUL characters
                                                          if(Char[0] == '\0')
                                                          {
                                                              // NUL characters are dropped and never reach Row.
                                                              break;
                                                          }

                                                          // Concat the character output to create the stdout row
                                                          Row += Char[0];
                                                          break;
                                                      }
                                                  }
                                              }

                                              // Sleep 100ms
                                              Thread.Sleep(100);
                                          }
                                      }
                                      catch
                                      {
                                      }
                                  });

            // Start an error thread
            ErrorThread = new Thread(() =>
                                 {
                                     var Size = 0;
                                     string Row;
                                     // stderr is read in chunks of up to 64 characters and matched
                                     // as read, with no line assembly. A prompt is recognized only
                                     // when it starts a chunk.
                                     var Char = new char[64];

                                     // Continue while the client is running + there is an active process
                                     try
                                     {
                                         // Same loop shape as the output reader: it ends when the
                                         // Exited handler clears OpenVpnProcess, or on any
                                         // exception.
                                         while(Run && OpenVpnProcess != null)
                                         {
                                             // Read the error stream
                                             while((Size = OpenVpnProcess.StandardError.Read(Char, 0, Char.Length)) >= 1)
                                             {
                                                 // Only the Size characters from this read; the rest
                                                 // of the buffer holds older data.
                                                 Row = new string(Char, 0, Size);

                                                 // Error message
                                                 Log.Add(LogType.Openvpn, Row.Replace("\n", ""));

                                                 // Does the message start with Enter Auth Username: or Enter Auth Password:
                                                 if(Row.StartsWith("Enter Auth Username:"))
                                                 {
                                                     // The answer is written 100 ms later. The null check
                                                     // skips it if the process has exited in the
                                                     // meantime.
                                                     DelayAction.Add(delegate
                                                                         {
                                                                             if(OpenVpnProcess != null)
                                                                             {
                                                                                 OpenVpnProcess.StandardInput.WriteLine(Login.UserName);
                                                                             }
                                                                         }, 100);
                                                 }
                                                 else if(Row.StartsWith("Enter Auth Password:"))
                                                 {
                                                     DelayAction.Add(delegate
                                                                         {
                                                                             if(OpenVpnProcess != null)
                                                                             {
                                                                                 OpenVpnProcess.StandardInput.WriteLine(Login.Password);
                                                                             }
                                                                         }, 100);
                                                 }
                                             }

                                             // Sleep 100ms
                                             Thread.Sleep(100);
                                         }
                                     }
                                     catch
                                     {
                                     }
                                 });

            // Start both threads
            if(OutputThread != null)
            {
                OutputThread.Start();
            }

            if(ErrorThread != null)
            {
                ErrorThread.Start();
            }
        }
    }
}
