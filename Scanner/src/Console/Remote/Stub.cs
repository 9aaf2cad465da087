/*
 * Connects to a remote configuration server using the IP and port read from configuration, then
 * runs two loops: one that accepts and handles remote requests, and one that reads commands typed
 * at the local keyboard. The constructor must run first, because it sets the static
 * ConsoleProxy.IsAspValid flag that keeps the remote loop going. The keyboard loop switches log,
 * trace and profile output, can enter a raw hardware command prompt, and ends after a successful
 * restart or at end of input. Run starts both loops on named background threads stored on
 * StartupManager.
 */
namespace Scanner.Console.Remote
{
    using System;
    using System.Threading;
    using Scanner.Util;

    /// <summary>
    /// ASP startup and remote management console.
    /// </summary>
    public class Stub
    {
        /// <summary>
        /// Set only from the restart result in RunConsole; once true, the console loop breaks at
        /// the start of its next pass.
        /// </summary>
        private bool _scannerRestarted;

        /// <summary>
        /// Connects as soon as the object is built, so the result is already in IsAspValid before
        /// Run or RunASP is called.
        /// </summary>
        public Stub(Configuration conf)
        {
            this.Init(conf);
        }

        /// <summary>
        /// Initialize IP and Port Configuration
        /// </summary>
        private void Init(Configuration conf)
        {
            string ip;
            int port;

            // A missing key only writes a log line; the values TryGetValue leaves in ip and port
            // are still passed to InitServerConnection.
            if (!conf.TryGetValue(Configuration.KEY_REMOTE_CONFIG_IP, out ip))
            {
                Log.Instance.WriteLine("Error missing remote_config_ip in configuration file.", Log.Severity.Warning);
            }

            if (!conf.TryGetValue(Configuration.KEY_REMOTE_CONFIG_PORT, out port))
            {
                Log.Instance.WriteLine("Error missing remote_config_port in configuration file.", Log.Severity.CriticalError);
            }

            // The flag is set before connecting so that a successful connection leaves it true; on
            // failure it becomes false and RunASP returns without a single pass.
            ConsoleProxy.IsAspValid = true;
            if (!ConsoleProxy.InitServerConnection(ip, port))
            {
                ConsoleProxy.IsAspValid = false;
                Log.Instance.WriteLine("Error initializing server connection (Stub)", Log.Severity.Error);
            }
        }

        /// <summary>
        /// RunASP, listen and replay requests from the configuration server.
        /// </summary>
        public void RunASP() 
        {
            // Each pass accepts one client and handles one request; the flag is checked again
            // before every accept.
            while (ConsoleProxy.IsAspValid)
            {
                try
                {
                    ConsoleProxy consoleProxy;
                    // A failed accept is logged, but the proxy is still checked, and only a
                    // non-null proxy is handled.
                    if (!ConsoleProxy.WaitForConnection(out consoleProxy))
                    {
                        Log.Instance.WriteLine("Error accepting client request (Stub)", Log.Severity.Error);
                    }
                    if (consoleProxy != null)
                    {
                        consoleProxy.HandleRequest();
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Error in remote console, Error:" + e.Message, Log.Severity.Error);
                }
                // A full garbage collection is forced after every pass, whether the request
                // succeeded or threw.
                GC.Collect();
            }
        } // RunASP

        /// <summary>
        /// Used for debugging purposes only. Allow tp inject HAL commands and read serial responses.
        /// </summary>
        private void HalMode()
        {
            while (true)
            {
                System.Console.Write("HAL>");
                // A command is ten characters: a two-letter target prefix and four hex bytes. For
                // example, "pp01020304" gives opCode 0x01, param1 0x02, param2 0x03, param3 0x04.
                string line = System.Console.ReadLine().Trim().ToLower();

                if ((line == "exit") || (line == "quit"))
                {
                    break;
                }

                bool command = false;

                // Any other length skips parsing. A non-hex pair makes Convert.ToByte throw, which
                // leaves HalMode and reaches the catch in RunConsole.
                if (line.Length == 10)
                {
                    Scanner.Hardware.Command c = new Scanner.Hardware.Command();
                    c.opCode = Convert.ToByte(line.Substring(2, 2), 16);
                    c.param1 = Convert.ToByte(line.Substring(4, 2), 16);
                    c.param2 = Convert.ToByte(line.Substring(6, 2), 16);
                    c.param3 = Convert.ToByte(line.Substring(8, 2), 16);
                
                    Scanner.Hardware.Command reply = new Scanner.Hardware.Command();
                    reply.opCode = reply.param1 = reply.param2 = reply.param3 = 0xFF;

                    // The prefix picks the hardware path: pp, cc or ss. An unknown prefix, or any
                    // prefix outside factory mode, leaves command false.
                    if (line.StartsWith("pp"))
                    {
                        if (ScannerProxy.IsInFactoryMode)
                        {
                            command = true;
                            Scanner.Hardware.HardwareAbstractionLayerImpl.executePpCommand(c.ToByteArray(), out reply);
                        }
                    }
                    else if (line.StartsWith("cc"))
                    {
                        if (ScannerProxy.IsInFactoryMode)
                        {
                            command = true;
                            Scanner.Hardware.HardwareAbstractionLayerImpl.executeCcCommand(c.ToByteArray(), out reply);
                        }
                    }
                    else if (line.StartsWith("ss"))
                    {
                        if (ScannerProxy.IsInFactoryMode)
                        {
                            command = true;
                            Scanner.Hardware.HardwareAbstractionLayerImpl.executeScannerCommand(c.ToByteArray(), out reply);
                        }
                    }

                    if (command)
                    {
                        // {0:X} does not pad with zeros, so bytes 0x01, 0x0A, 0x00, 0xFF print as
                        // "1A0FF".
                        System.Console.WriteLine(string.Format("Reply: {0:X}{1:X}{2:X}{3:X}", reply.opCode, 
                            reply.param1, reply.param2, reply.param3));
                    }
                }

                // One message covers a wrong length, an unknown prefix and a command refused
                // outside factory mode.
                if (!command)
                {
                    System.Console.WriteLine("invalid command or not in factory mode");
                }
            }
        } // HalMode

        /// <summary>
        /// RunConsole, listen and execute commands from the local keyboard.
        /// </summary>
        public void RunConsole()
        {
            System.Console.WriteLine("Scanner management console.");

            while (true)
            {
                try
                {
                    if (_scannerRestarted)
                    {
                        break;
                    }

                    System.Console.Write(">");
                    string input = System.Console.ReadLine();
                    // ReadLine returns null at end of input, for example with redirected input,
                    // and this ends the console loop.
                    if (input == null)
                    {
                        break;
                    }
                    // Commands match without regard to case or surrounding spaces; an unknown line
                    // does nothing and the prompt comes back.
                    string line = input.Trim().ToLower();

                    if ((line == "exit") || (line == "quit"))
                    {
                        // If the restart is not possible the flag stays false and the prompt
                        // returns; otherwise the check at the top of the loop ends it.
                        _scannerRestarted = StartupManager.RestartScannerIfPossible(false, false, false);
                        continue;
                    }
                    if (line == "traceon")
                    {
                        Log.Instance.ShowTraces(true);
                        continue;
                    }
                    if (line == "traceoff")
                    {
                        Log.Instance.ShowTraces(false);
                        continue;
                    }
                    if (line == "profon")
                    {
                        Log.Instance.ShowProfile(true);
                        continue;
                    }
                    if (line == "profoff")
                    {
                        Log.Instance.ShowProfile(false);
                        continue;
                    }
                    if (line == "logon")
                    {
                        Log.Instance.ShowLog(true);
                        continue;
                    }
                    if (line == "logoff")
                    {
                        Log.Instance.ShowLog(false);
                        continue;
                    }
                    if (line == "hal")
                    {
                        // keep log output off the console
                        Log.Instance.ShowLog(false);
                        HalMode();
                        // Log output is switched on after HalMode returns normally, whatever its
                        // state was before "hal".
                        Log.Instance.ShowLog(true);
                        continue;
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Error in managment console, Error:" + e.Message, Log.Severity.Error);
                }
            }
        } // RunConsole

        /// <summary>
        /// Returns right after starting both threads; the two loops then run at the same time.
        /// </summary>
        public void Run()
        {
            // Start ASP thread
            StartupManager.Instance.AspThread = new Thread(this.RunASP);
            StartupManager.Instance.AspThread.Name = "ASP Thread";
            // Background threads do not keep the process alive, so the loops stop when the
            // process's foreground threads end.
            StartupManager.Instance.AspThread.IsBackground = true;
            StartupManager.Instance.AspThread.Start();

            // Start console thread;
            StartupManager.Instance.ConsoleThread = new Thread(this.RunConsole);
            StartupManager.Instance.ConsoleThread.Name = "Console Thread";
            StartupManager.Instance.ConsoleThread.IsBackground = true;
            StartupManager.Instance.ConsoleThread.Start();
        }
    }
}
