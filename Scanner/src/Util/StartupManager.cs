/*
 * Boots the scanner application and owns its worker threads. Main first prepares the memory split,
 * the registry flags, the device identity, the host name, old install folders and LAN state. It
 * then reads the configured startup method and dispatches to a start routine; each routine calls
 * StartScannerRun, which wires a new ScannerProxy to the ServerModule singleton and starts their
 * threads. Main then blocks on RestartEvent. A caller that passes DoesScannerReadyToRestart
 * (firmware lock, registry install flag, database update) sets that event, and Main stops ports
 * and threads and reboots. The shared InstallStatus holds the firmware stage, and its transition
 * from locked to free releases a waiting restart check.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Scanner.Server;
using Scanner.Algorithm;
using Scanner.I2C;
using Scanner.Console.Remote;
using Scanner.LEDs;
using Scanner.WebService;
using static Scanner.Server.State.StateMachine;
using Scanner.Hardware;

namespace Scanner.Util
{
    // This class is manager for all threads of the scanner i.e. server module thread and scanner thread
    public class StartupManager 
    {
        /// <summary>
        /// Number of delayed IP checks CheckIpWhenDhcpIsEnabled makes at startup when DHCP is on.
        /// With the 5000 ms sleep below, that is up to 15 seconds of sleeping before the LAN is
        /// shown as down.
        /// </summary>
        const int CHECK_IP_TIMES = 3;
        const int CHECK_IP_SLEEP_PERIOD = 5000;
        /// <summary>
        /// Runs ServerModule.Run; created in Run and joined for at most one second in Stop.
        /// </summary>
        Thread _serverModuleThread;

        /// <summary>
        /// Holds the ServerModule singleton once StartScannerRun has given it the current scanner
        /// proxy and initial state.
        /// </summary>
        static ServerModule _server;
        /// <summary>
        /// Runs UpdateScannerStateModule.Run; started by InitUpdateScannerStateThread before the
        /// scanner and server threads.
        /// </summary>
        Thread _updateScannerThread;

        /// <summary>
        /// Runs _scanner.Run; ClosePortsAndThreads aborts it and Stop joins it.
        /// </summary>
        Thread _scannerThread;
        /// <summary>
        /// Replaced by a new ScannerProxy on every StartScannerRun, so RunPatchCordScan and
        /// RunPanelScan need a run to have started first.
        /// </summary>
        public ScannerProxy _scanner;

        private Thread _ledsThread;
        private Thread _i2cThread;
        private Thread _aspThread;
        private Thread _consoleThread;
        /// <summary>
        /// Created in Main after the chosen start routine has returned, and given the Configuration
        /// singleton.
        /// </summary>
        private Stub _stub;
        /// <summary>
        /// Batch file that IsIpOk runs from the install folder; IsIpOk then reads the result file
        /// named below.
        /// </summary>
        private static string ipCheckBatFile = "ipconfigcheck.bat";
        /// <summary>
        /// Root-relative path that IsIpOk opens after the batch file exits.
        /// </summary>
        private static string ipCheckResultFile = @"\ipcheckresult.txt";
        /// <summary>
        /// Set once in Main from GetLan1Mac as colon-separated hex bytes; stays empty until then.
        /// </summary>
        public static string Lan1Mac = string.Empty;

        /// <summary>
        /// Set from outside; ClosePortsAndThreads clears ConsoleProxy.IsAspValid and then joins
        /// this thread for up to 10 seconds.
        /// </summary>
        public Thread AspThread
        {
            get { return _aspThread; }
            set { _aspThread = value; }
        }

        public Thread ConsoleThread
        {
            get { return _consoleThread; }
            set { _consoleThread = value; }
        }

        /// <summary>
        /// Runs the I2C controller loop on a background thread, which does not keep the process
        /// alive. Main calls this right after the image copy, so I2C is running before the LED
        /// thread and the LCD calls. Exceptions while creating or starting the thread are
        /// swallowed. If construction fails, _i2cThread stays null, and ClosePortsAndThreads checks
        /// for that.
        /// </summary>
        private void InitI2CThread()
        {
            try
            {
                _i2cThread = new Thread(I2CController.Instance.Run);
                _i2cThread.Name = "I2CThread";
                _i2cThread.IsBackground = true;
                _i2cThread.Start();

            }
            catch (Exception /*ex*/)
            {
            }
        }

        /// <summary>
        /// Sets LEDsController.IsLedsThreadValid before Start, so the loop sees it set from its
        /// first pass. ClosePortsAndThreads clears the same flag before it joins this thread.
        /// </summary>
        private void InitLedsThread()
        {
            _ledsThread = new Thread(LEDsController.Instance.Run);
            _ledsThread.Name = "LedsThread";
            _ledsThread.IsBackground = true;
            LEDsController.IsLedsThreadValid = true;
            _ledsThread.Start();
        }

        static StartupManager _instance = null;
        /// <summary>
        /// Lazily created on first access; Main touches it first, through InitI2CThread.
        /// </summary>
        public static StartupManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StartupManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so the only instance comes from Instance. InstallStatus is created here because
        /// DoesScannerReadyToRestart and ClosePortsAndThreads read FwInstallStatus even before any
        /// start routine has run.
        /// </summary>
        private StartupManager()
        {
            _fwInstallStatus = new InstallStatus();
        }

        /// <summary>
        /// Auto-reset: each Set releases one wait in Main's loop and then re-arms.
        /// RestartScannerGracefully is what sets it.
        /// </summary>
        public static AutoResetEvent _restartEvent = new AutoResetEvent(false);
        public static AutoResetEvent RestartEvent
        {
            get { return StartupManager._restartEvent; }
            set { StartupManager._restartEvent = value; }
        }

        /// <summary>
        /// Shuts everything down before a reboot. It first marks firmware as LockedForInstall, so
        /// restart checks made meanwhile are denied or wait. Then, while holding
        /// Configuration.SaveSyncObj, it stops the ASP thread, the ports test, the scanner thread
        /// (aborted), the LED thread (flag then join) and the LCD, and finally aborts the I2C
        /// thread and stops the I2C controller. Each join has a 10 to 15 second timeout, so a stuck
        /// thread delays the sequence but cannot block it for good. Ordinary exceptions are logged
        /// rather than rethrown.
        /// </summary>
        public void ClosePortsAndThreads()
        {
            try
            {
                Instance.FwInstallStatus.InstallStage = InstallStage.LockedForInstall;
                lock (Configuration.Instance.SaveSyncObj)
                {
                    // close all ports
                    ConsoleProxy.IsAspValid = false;
                    // Waits up to 10 seconds for the ASP thread to finish after IsAspValid was
                    // cleared above.
                    if (AspThread != null)
                        AspThread.Join(10000);

                    if (ConsoleProxy.PortsTest != null)
                    {
                        ConsoleProxy.PortsTest.Stop();
                    }

                    if (_scannerThread != null)
                    {
                        // Aborts the scanner thread, then gives it up to 15 seconds to unwind
                        // before moving on.
                        _scannerThread.Abort();
                        _scannerThread.Join(15000);
                    }

                    LEDsController.IsLedsThreadValid = false;
                    if (_ledsThread != null)
                        _ledsThread.Join(10000);

                    LCDController.Restart();

                    if (_i2cThread != null)
                    {
                        _i2cThread.Abort();
                        _i2cThread.Join(10000);
                    }

                    // Runs only after the I2C thread has been aborted and joined, so the
                    // controller is stopped while nothing is looping on it.
                    I2CController.Stop();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("Startup Error: " + ex.Message, Scanner.Console.Log.Severity.Error);
            }
        }

        /// <summary>
        /// Only signals the event. The actual shutdown and reboot run on Main's thread, which waits
        /// on RestartEvent. Sleep(0) gives up the rest of the time slice so the waiting thread can
        /// be scheduled.
        /// </summary>
        public void RestartScannerGracefully()
        {
            RestartEvent.Set();
            Thread.Sleep(0);
        }

        public static AutoResetEvent _fwUpdateFinishedEvent = new AutoResetEvent(false);

        public static AutoResetEvent FWUpdateFinishedEvent
        {
            get { return StartupManager._fwUpdateFinishedEvent; }
            set { StartupManager._fwUpdateFinishedEvent = value; }
        }

        public static AutoResetEvent _dbUpdateFinishedEvent = new AutoResetEvent(false);

        public static AutoResetEvent DBUpdateFinishedEvent
        {
            get { return _dbUpdateFinishedEvent; }
            set { _dbUpdateFinishedEvent = value; }
        }

        /// <summary>
        /// Checks three conditions in order: the firmware lock, the registry InstallingSW flag and
        /// a database update. For each busy condition the matching wait flag chooses between
        /// waiting and refusing. Firmware waits on FWUpdateFinishedEvent for up to 60 seconds.
        /// Software sleeps 10 seconds, then polls 30 times 2 seconds apart, about 70 seconds in
        /// all. Database waits on DBUpdateFinishedEvent for up to 40 seconds. If the software
        /// install ends during polling, the method returns true at once and skips the database
        /// check. Example: InstallStage LockedForInstall with waitForFWUpdate false returns false
        /// immediately.
        /// </summary>
        public bool DoesScannerReadyToRestart(bool waitForSwUpdate, bool waitForFWUpdate, bool waitForDBUpdate)
        {

            if (Instance.FwInstallStatus.InstallStage == InstallStage.LockedForInstall)
            {
                if (waitForFWUpdate)
                {
                    // Reset drops any earlier signal, so only a Set from UpdateFwInstallStatus
                    // made after this point releases the wait.
                    FWUpdateFinishedEvent.Reset();
                    Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating fw. Waiting for fw update to finish before restart"), Scanner.Console.Log.Severity.Trace);
                    // After a signal, control falls through to the software and database checks
                    // instead of returning true.
                    bool gotSignal = FWUpdateFinishedEvent.WaitOne(60000, false); // maximum 60 seconds

                    if (!gotSignal)
                    {
                        Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating fw - restart denied"), Scanner.Console.Log.Severity.Trace);
                        return false;
                    }
                }
                else
                {
                    Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating fw - restart denied"), Scanner.Console.Log.Severity.Trace);
                    return false;
                }
            }

            // Main writes InstallingSW as 0 at every boot; a value of 1 here is treated as a
            // software install in progress.
            RegistryKey disCom = Registry.LocalMachine.OpenSubKey("SOFTWARE", false);
            Int32 swInstallStatus = (Int32)disCom.GetValue("InstallingSW", (Boolean)false);
            if (swInstallStatus == 1)
            {
                if (waitForSwUpdate)
                {
                    Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating sw. Waiting for sw update to finish before restart"), Scanner.Console.Log.Severity.Trace);
                    // First waits 10 seconds, then polls up to 30 times; if no poll reads 0,
                    // control falls to the refusal below.
                    System.Threading.Thread.Sleep(10000);
                    for (Int32 timer = 0; timer < 30; ++timer)
                    {
                        swInstallStatus = (Int32)disCom.GetValue("InstallingSW", (Boolean)false);
                        Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating sw. Waiting for sw update to finish before restart"), Scanner.Console.Log.Severity.Trace);
                        if (swInstallStatus == 0)
                        {
                            Scanner.Console.Log.Instance.WriteLine(String.Format("Installing sw finished - can restart now"), Scanner.Console.Log.Severity.Trace);
                            return true;
                        }
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating sw - restart denied"), Scanner.Console.Log.Severity.Trace);
                return false;
            }

            // Reached only after the firmware and software checks have passed or finished waiting.
            if (Scanner.Server.ServerModule.Instance.Database.IsDBUpdating == true)
            {
                if (waitForDBUpdate)
                {
                    // Reset so only a Set made after this point ends the 40-second wait.
                    DBUpdateFinishedEvent.Reset();
                    Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating db. Waiting for db update to finish before restart"), Scanner.Console.Log.Severity.Trace);
                    bool gotSignal = DBUpdateFinishedEvent.WaitOne(40000, false); //wait maximum 40 seconds

                    if (!gotSignal)
                    {
                        Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating db - restart denied"), Scanner.Console.Log.Severity.Trace);
                        return false;
                    }
                }
                else
                {
                    Scanner.Console.Log.Instance.WriteLine(String.Format("Scanner is updating fw - restart denied"), Scanner.Console.Log.Severity.Trace);
                    return false;
                }
            }

            Scanner.Console.Log.Instance.WriteLine(String.Format("DoesScannerReadyToRestart(" + waitForSwUpdate + "," + waitForFWUpdate + "," + waitForDBUpdate + ") returns true"), Scanner.Console.Log.Severity.Trace);
            return true;
        }

        /// <summary>
        /// Static entry used by the restart-triggering methods below; it combines the readiness
        /// check with signalling Main. Any exception from the check, such as a missing registry
        /// key, is logged and reported as false, so callers only ever get a bool.
        /// </summary>
        public static bool RestartScannerIfPossible(bool waitForSwUpdate, bool waitForFWUpdate, bool waitForDBUpdate)
        {
            try
            {
                if (Instance.DoesScannerReadyToRestart(waitForSwUpdate, waitForFWUpdate, waitForDBUpdate))
                {
                    StartupManager.Instance.RestartScannerGracefully();
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("Error in RestartScannerIfPossible (Console) , Error: " + ex.Message, Scanner.Console.Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Delegates the reboot to the hardware layer and always returns true; Main calls it after
        /// ClosePortsAndThreads.
        /// </summary>
        public bool RestartComputer()
        {
            HardwareAbstractionLayer.Instance.RestartComputer();
            return true;
        }
        #region FW Instalatied status

        /// <summary>
        /// Shared firmware install state. DoesScannerReadyToRestart reads it, ClosePortsAndThreads
        /// sets it to LockedForInstall, and StartScannerRun calls its Init.
        /// </summary>
        InstallStatus _fwInstallStatus;
        public InstallStatus FwInstallStatus { get { return _fwInstallStatus; } }

        /// <summary>
        /// Records the new stage and its time. Only a change from LockedForInstall to FreeToInstall
        /// sets FWUpdateFinishedEvent, which is what ends a waiting DoesScannerReadyToRestart. A
        /// second FreeToInstall in a row does not signal again.
        /// </summary>
        public void UpdateFwInstallStatus(InstallStage installStage, DateTime time)
        {
            InstallStage oldInstallStage = _fwInstallStatus.InstallStage;
            _fwInstallStatus.InstallStage = installStage;
            _fwInstallStatus.TimeStageChanged = time;
            if (oldInstallStage == InstallStage.LockedForInstall && installStage == InstallStage.FreeToInstall)
            {
                FWUpdateFinishedEvent.Set();
            }
        }

        #endregion
        /// <summary>
        /// Stored as text under KEY_SCANNING_METHOD. Main compares the stored string with each
        /// member's ToString(), so renaming a member would stop saved configurations from matching.
        /// </summary>
        public enum StartupState
        {
            NewInstallation, // auto configure the board with new barcodes
            ResumeLastState, // go back to the last saved state
            ResumeFromServer, // full update from server
            Factory, 
            QuickNewInstallation, // take the barcodes from the last DB
        };

        /// <summary>
        /// Native helpers: RenewIp and GetMac come from CommonOperations.dll, and the memory
        /// division calls come from coredll.
        /// </summary>
        [DllImport("CommonOperations.dll")]
        static extern void RenewIp();
        
        [DllImport("CoreDll.dll",CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, IntPtr lpOutBuf, int nOutBufSize, IntPtr lpBytesReturned);

        /// <summary>
        /// GetLan1Mac turns only the first size bytes of the buffer into text.
        /// </summary>
        [DllImport("CommonOperations.dll")]
        static extern void GetMac(byte[] address, out byte size);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern public bool GetSystemMemoryDivision(ref int lpdwStorePages, ref int lpdwRamPages, ref int lpdwPageSize);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern public bool SetSystemMemoryDivision(int dwStorePages);

        /// <summary>
        /// Entry point, and the thread that waits for restarts for the life of the process. The
        /// previous install path is read before anything else changes it, and it is passed to both
        /// DeleteOldVersions and ResumeLastSavedState. A scanner start happens only when
        /// KEY_SCANNING_METHOD exists. Without it, Main creates no Stub, never waits on
        /// RestartEvent and just returns.
        /// </summary>
        [MTAThread]
        public static void Main()
        {
            ImageUpdateManager.CopyImageFileIfNeeded();
            StartupManager.Instance.InitI2CThread();
            SetMemoryDivision();

            // get path of the db from the registry ( the path tells us the version of the DB)
            string oldVersion = Instance.GetDbPathFromRegistry();

			// mark that we are not installing SW
			RegistryKey disComm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
			// Resets the flag at every boot, so DoesScannerReadyToRestart starts from 0. Only a
			// later write of 1 makes it deny or delay restarts.
			disComm.SetValue("InstallingSW", 0);

            // read Device ID from files on disk
            Instance.ReadIdAndLicenseKey();

            // read delay times from configuration file and update
            Instance.UpdateConfigurationParameters();

            // set the host to be ScannerXXXX, where XXXX is the scanner's id
            Instance.UpdateHostName();

            // delete temporary file
            Instance.DeleteTempFiles();

            // Delete all old scanner versions except for scanner used currently and last used scanner
            Instance.DeleteOldVersions(oldVersion);

            // Save LAN1 MAC
            Lan1Mac = Instance.GetLan1Mac();

            // Renew LAN1 IP (if it is configured to be dynamic)
            Instance.RenewLan1Ip();

            {
                // Starts the LED thread after the host name and IP renewal, and before the LAN
                // status check updates the LCD.
                Instance.InitLedsThread();
            }

            try
            {
                RegistryKey commKeyLan1 = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP");

                try
                {
                    // With DHCP enabled, the check gets up to CHECK_IP_TIMES delayed attempts. A
                    // static address is checked once, and passing false makes IsIpOk run the real
                    // check instead of skipping.
                    if (commKeyLan1.GetValue("EnableDHCP", 0).Equals(1))
                    {
                        ChangeLanStatus(CheckIpWhenDhcpIsEnabled(CHECK_IP_TIMES));
                    }
                    else
                    {
                        ChangeLanStatus(Instance.IsIpOk(false));
                    }
                }
                catch (ThreadAbortException)
                {
                    // Rethrown so an abort reaches the outer handler, rather than being logged as
                    // an IP error that marks the LAN as down.
                    throw;
                }
                catch (Exception ipEx)
                {
                    Scanner.Console.Log.Instance.WriteLine("Error checking IP: " + ipEx.Message, Scanner.Console.Log.Severity.Error);
                    // Any failure in the check, such as a missing key, a missing result file or an
                    // unexpected line format, shows the LAN as down instead of stopping startup.
                    ChangeLanStatus(false);
                }

                // GetSwVersion from the installation path
                GeneralParams.SetSWVersion(Configuration.InstallDir);

                // A value that matches no StartupState still creates the Stub and enters the
                // restart loop, but starts no scanner run.
                string scanningMethod;
                if (Configuration.Instance.TryGetValue(Configuration.KEY_SCANNING_METHOD, out scanningMethod))
                {
                    if (scanningMethod == StartupManager.StartupState.NewInstallation.ToString())
                    {
                        Instance.NewInstallation(false);
                    }
                    else if (scanningMethod == StartupManager.StartupState.QuickNewInstallation.ToString())
                    {
                        Instance.NewInstallation(true);
                    }
                    else if (scanningMethod == StartupManager.StartupState.ResumeLastState.ToString())
                    {
                        Instance.ResumeLastSavedState(oldVersion);
                    }
                    else if (scanningMethod == StartupManager.StartupState.ResumeFromServer.ToString())
                    {
                        Instance.ResumeFromServer();
                    }
                    else if (scanningMethod == StartupManager.StartupState.Factory.ToString())
                    {
                        Instance.Factory();
                    }

                    Instance._stub = new Stub(Configuration.Instance);
                    Instance._stub.Run();


                    // This loop never ends normally. Each signal closes ports and threads and
                    // reboots, and if RestartComputer returns, Main waits for the next signal.
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                    while (true)
                    {
                        RestartEvent.WaitOne();
                        Instance.ClosePortsAndThreads();

                        Instance.RestartComputer();
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("Startup Error: " + ex.Message, Scanner.Console.Log.Severity.CriticalError);
            }

        }

        /// <summary>
        /// Reads a fixed binary layout from a file on the mounted volume: a 16-bit scanner id
        /// followed by the raw bytes of a GUID license key. On any failure the error is logged as
        /// critical, and the GeneralParams values stay as they were; UpdateHostName later builds
        /// the host name from that id.
        /// </summary>
        private void ReadIdAndLicenseKey()
        {
            try
            {
                string licenseOnFlashPath = "\\Mounted Volume";
                licenseOnFlashPath += @"\Documents and Settings\System.pbk";
                using (FileStream licenseOnFlashFile = new FileStream(licenseOnFlashPath, FileMode.Open))
                {
                    BinaryReader br = new BinaryReader(licenseOnFlashFile);
                    GeneralParams.ScannerId = br.ReadInt16();
                    // Guid.Empty.ToByteArray().Length is 16, the byte count the Guid(byte[])
                    // constructor needs. A file that is too short yields fewer bytes, the
                    // constructor throws, and the catch below handles it.
                    GeneralParams.ScannerLicenseKey = new Guid(br.ReadBytes(Guid.Empty.ToByteArray().Length));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                Scanner.Console.Log.Instance.WriteLine("Failed to get license key.", Scanner.Console.Log.Severity.CriticalError);
            }
        }
		
        // get path of the db from the registry ( the path tells us the version of the DB)
        private string GetDbPathFromRegistry()
        {
            RegistryKey scannerKey = Registry.LocalMachine.OpenSubKey(@"Software\ZENMEZO", false);
            if (scannerKey != null)
            {
                object installPath = scannerKey.GetValue("PrevInstallPath");
                if (installPath != null)
                {
                    return installPath as string;
                }
            }
            return null;
        }

        /// <summary>
        /// Passing false means no exception if the value is already gone. StartScannerRun calls
        /// this only after a successful resume, so the next boot sees no previous path and does not
        /// copy the database again.
        /// </summary>
        internal void DeleteDbPathFromRegistry()
        {
            RegistryKey scannerKey = Registry.LocalMachine.OpenSubKey(@"Software\ZENMEZO", true);
            if (scannerKey != null)
            {
                scannerKey.DeleteValue("PrevInstallPath", false);
            }
        }

        private void UpdateConfigurationParameters()
        {
            Configuration.Instance.UpdateDelays();
        }

        /// <summary>
        /// Builds a fresh Database and returns the result of CreateNew; NewInstallation stops the
        /// start if this returns false.
        /// </summary>
        public bool RecreateDatabase()
        {
            Database db = new Database();
            return db.CreateNew();
        }

        // Resumes last state saved in the database under scanningData
        public bool ResumeLastSavedState(string registryDbPath)
        {
            try
            {
                if (_isRunning == true)
                    Stop();

                int oldVersion = 0;
                if (registryDbPath != null)
                {
                    // get version (as an integer) from the path
                    oldVersion = GeneralParams.PathToVersion(registryDbPath);

                    // if version is old, re-do full install
                    if (oldVersion != 0 && oldVersion < GeneralParams.GenerateVersionNumber(1, 6, 174))
                    {
                        Configuration.Instance.Set(Configuration.KEY_SCANNING_METHOD, StartupState.ResumeFromServer.ToString());
                        Configuration.Instance.Save();

                        return Instance.ResumeFromServer();
                    }

                    string _databaseDataSource;
                    if (!Configuration.Instance.TryGetValue(Configuration.KEY_DATABASE_DATA_SOURCE, out _databaseDataSource))
                    {
                        Scanner.Console.Log.Instance.WriteLine("Missing data source in config file", Scanner.Console.Log.Severity.CriticalError);
                        return false;
                    }

                    //copy DB from old files
                    {
                        // LastIndexOf keeps the leading backslash, so appending it to the old
                        // folder path points inside that folder. Example: data source "\A\B\x.sdf"
                        // and old path "\Old" give "\Old\x.sdf".
                        string prevDbPath = registryDbPath + _databaseDataSource.Substring(_databaseDataSource.LastIndexOf(@"\"));

                        if (!File.Exists(prevDbPath))
                        {
                            throw new Exception("DB file at " + prevDbPath + " is missing");
                        }

                        // Equal paths mean the old and current databases are the same file;
                        // deleting it first would destroy the only copy, so nothing is copied.
                        if (prevDbPath != _databaseDataSource)
                        {

                            if (File.Exists(_databaseDataSource))
                            {
                                // File.Copy without the overwrite flag throws when the target
                                // exists, hence the delete first.
                                File.Delete(_databaseDataSource);
                            }
                            File.Copy(prevDbPath, _databaseDataSource);
                        }
                    }
                }
                string logStartupPrint = "START-UP: Resume last saved state";
                bool deleteDBPath = false;
                // The registry path is removed only when a previous install existed;
                // StartScannerRun does the removal, and only after the reset has succeeded.
                if (registryDbPath != null)
                {
                    deleteDBPath = true;
                }

                // The last saved state is restored inside StartScannerRun, using oldVersion and
                // the current software version; the scanning state is not pushed at start.
                return StartScannerRun(logStartupPrint, StateNum.Typical, AlgorithmManager.Algorithms.Typical, false, ScannerState.ResumeFromServer, deleteDBPath, true, oldVersion);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("START-UP: Error" + ex.Message, Scanner.Console.Log.Severity.CriticalError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts with the ResetFromServer server state and the NoScan algorithm, and pushes
        /// ResumeFromServer as the scanning state at start; no saved-state reset is done. The bool
        /// from StartScannerRun is not used, so this returns true unless an exception is thrown.
        /// </summary>
        public bool ResumeFromServer()
        {
            try
            {
                if (_isRunning == true)
                    Stop();

                
                string logStartupPrint = "START-UP: Resuming from server";
                StartScannerRun(logStartupPrint, StateNum.ResetFromServer, AlgorithmManager.Algorithms.NoScan, true, ScannerState.ResumeFromServer, false, false, 0);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("START-UP: Error" + ex.Message, Scanner.Console.Log.Severity.CriticalError);
                return false;
            }


            return true;
            
        }

        /// <summary>
        /// Recreates the database first, and a refusal stops the start. isQuick selects both the
        /// log text and the algorithm, QuickNewInstallation or NewInstallation. The scanner starts
        /// in state Off with no saved-state reset.
        /// </summary>
        public bool NewInstallation(bool isQuick)
        {
            string logStartupPrint = "START-UP: Quick new installation";
            if (!isQuick)
                logStartupPrint = "START-UP: New installation";

            try
            {
                if (_isRunning == true)
                    Stop();

                // safety check before recreating DB
                if (!RecreateDatabase())
                {
                    return false;
                }

                AlgorithmManager.Algorithms algorithm = AlgorithmManager.Algorithms.QuickNewInstallation;
                if (!isQuick)
                    algorithm = AlgorithmManager.Algorithms.NewInstallation;

                StartScannerRun(logStartupPrint, StateNum.NewInstallation, algorithm, false, ScannerState.Off, false, false,0);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("START-UP: Error" + ex.Message, Scanner.Console.Log.Severity.CriticalError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared start path for every startup method. It first connects the objects: new proxy,
        /// server singleton given the proxy and its state, proxy given its algorithm and the server
        /// as command source, and the state-update module given the server. Only after that does it
        /// start any thread. If a requested reset fails, it flags the failed load on the LCD and
        /// returns false before starting any thread. Otherwise it starts the state-update thread,
        /// initializes the hardware layer, optionally pushes the scanning state, and starts the
        /// server and scanner threads.
        /// </summary>
        private bool StartScannerRun(string logStartupPrint, StateNum serverState, AlgorithmManager.Algorithms scannerAlgorithm, bool updateScannerState, ScannerState scannerState, bool deleteDBPath, bool resetScannerLastState, int oldVersion)
        {
            Scanner.Console.Log.Instance.WriteLine(logStartupPrint, Scanner.Console.Log.Severity.Info);

            // call init for install status
            _fwInstallStatus.Init();

            // Create Scanner Proxy
            _scanner = new ScannerProxy(scannerState);

            //Create Server Module
            _server = ServerModule.Instance;
            _server.Scanner = _scanner; //provide scanner proxy
            _server.state = serverState; //initial state

            _scanner.State = scannerAlgorithm; //initial algorithm
            _scanner.CommandsSource = _server; //server to provide commands
            UpdateScannerStateModule.Instance.ServerModule = _server; //server to provide commands from ServerModule
			
			bool serverRes = true;
            // Only ResumeLastSavedState asks for this; the server gets the old version and the
            // current software version.
            if (resetScannerLastState)
            {
                serverRes = _server.ResetScannerToLastSavedState(_scanner, oldVersion, GeneralParams.SwVersionInt);
            }

            if (serverRes == false)
            {
                Scanner.Console.Log.Instance.WriteLine("Error resetting scanner to last saved state.", Scanner.Console.Log.Severity.CriticalError);
                LCDController.Instance.SuccessDbLoad = false;
                return false;
            }
            else
            {
                LCDController.Instance.SuccessDbLoad = true;
            }

            //delete previous DB version; DB is loaded - no point in keeping it
            if (deleteDBPath)
            {
                StartupManager.Instance.DeleteDbPathFromRegistry();
            }

            // Started before Run. Both methods return early while _isRunning is true, so on a
            // restart without Stop no new threads are made.
            InitUpdateScannerStateThread();

            _scanner.InitHAL();
            _scanner.HardwareState = HardwareAbstractionLayer.Instance;
            if (updateScannerState)
            {
                // Only ResumeFromServer and Factory ask for the scanning state to be pushed at
                // start.
                _scanner.UpdateScanningState(scannerState, -1);
            }

            Run();
            System.GC.Collect(); //collect garbage of DB load (over 1MB!!)

            return true;
        }

        /// <summary>
        /// Starts with the Typical server state and the NoScan algorithm, and pushes Factory as the
        /// scanning state at start, with no database reset.
        /// </summary>
        public bool Factory()
        {
            try
            {
                if (_isRunning == true)
                    Stop();

                string logStartupPrint = "START-UP: Factory";
                StartScannerRun(logStartupPrint, StateNum.Typical, AlgorithmManager.Algorithms.NoScan, true, ScannerState.Factory, false, false, 0);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("START-UP: Error" + ex.Message, Scanner.Console.Log.Severity.CriticalError);
                return false;
            }
            return true;
        }

        #region Threads

        /// <summary>
        /// Does nothing while running. These two threads are not marked as background, unlike the
        /// I2C and LED threads. _isRunning is set last, after both threads have started and
        /// IsShutdown has been cleared.
        /// </summary>
        private void Run()
        {
            if (_isRunning == true)
                return;

            _serverModuleThread = new Thread(_server.Run);
            _serverModuleThread.Name = "ServerThread";

            _scannerThread = new Thread(_scanner.Run);
            _scannerThread.Name = "ScannerThread";


            _serverModuleThread.Start();
            _scannerThread.Start();

            GeneralParams.IsShutdown = false;

            _isRunning = true;
        }

        /// <summary>
        /// Sets GeneralParams.IsShutdown and clears _isRunning, then waits at most one second for
        /// each thread. It returns true even if a thread is still alive after its timeout. "System
        /// is down!" is logged in every case through the finally block.
        /// </summary>
        public bool Stop()
        {
            if (_isRunning == false)
            {
                return true;
            }
            Scanner.Console.Log.Instance.WriteLine("System is stopping ...", Scanner.Console.Log.Severity.Info);

            try
            {
                GeneralParams.IsShutdown = true;
                _isRunning = false;
                _scannerThread.Join(1000);
                _serverModuleThread.Join(1000);
                return true;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("Failed attempt to stop Scanner threads, Error:" + ex.Message, Scanner.Console.Log.Severity.CriticalError);
                return false;
            }
            finally
            {
                Scanner.Console.Log.Instance.WriteLine("System is down!", Scanner.Console.Log.Severity.Info);
            }
        }

        #endregion

        /// <summary>
        /// Guard shared by Run, Stop, InitUpdateScannerStateThread and the start routines; Run is
        /// the only place that sets it, and Stop the only place that clears it.
        /// </summary>
        private bool _isRunning = false;

        public ScannerProxy ScannerProxy
        {
            get { return _scanner; }
        }

        // Always call this method after clean Commdriver.prm file
        private void RenewLan1Ip()
        {
            try
            {
                RegistryKey commKeyLan1 = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP");

                if (commKeyLan1.GetValue("EnableDHCP", 0).Equals(1))
                {
                    Scanner.Console.Log.Instance.WriteLine("Renewing LAN1 ip", Scanner.Console.Log.Severity.Trace);
                    RenewIp();
                    UpdateHostName();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("Error renewing IP: " + ex.Message, Scanner.Console.Log.Severity.Trace);
            }
        }

        /// <summary>
        /// Writes "Scanner" plus ScannerId to Ident\Name only when the value differs, so repeated
        /// calls do not rewrite the registry. Example: id 12 gives "Scanner12".
        /// </summary>
        private void UpdateHostName()
        {
            string hostName = "Scanner" + GeneralParams.ScannerId;

            try
            {
                RegistryKey identKey = Registry.LocalMachine.OpenSubKey("Ident", true);

                object _name = identKey.GetValue("Name", "");
                if (_name.ToString() != hostName)
                {
                    identKey.SetValue("Name", hostName);
                    Scanner.Console.Log.Instance.WriteLine("Host name has been changed. Will be available after restart.", Scanner.Console.Log.Severity.Info);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Scanner.Console.Log.Instance.WriteLine("Error updating host name. Error: " + ex.Message, Scanner.Console.Log.Severity.Trace);
            }
        }

        /// <summary>
        /// BitConverter.ToString gives hex pairs separated by hyphens, and the Replace turns them
        /// into colons. Example: bytes 00 1A 2B with size 3 give "00:1A:2B".
        /// </summary>
        private string GetLan1Mac()
        {
            byte[] address = new byte[16];
            byte size;

            GetMac(address, out size);
            string physicalAddress = BitConverter.ToString(address, 0, size);
            physicalAddress = physicalAddress.Replace('-', ':');

            return physicalAddress;
        }

        /// <summary>
        /// Deletes scanner folders under the mounted volume whose name matches the pattern and
        /// whose version is positive but below the previous install's version. The previous and
        /// current install folders are always kept. Folders that parse to version 0, or to a
        /// version at or above the previous one, are kept too. Example: previous version 1.6.180
        /// deletes a 1.6.170 folder and keeps a 1.6.190 one.
        /// </summary>
        private void DeleteOldVersions(string oldVersion)
        {
            // for no previous version - no need to delete old versions
            if (oldVersion == null)
            {
                return;
            }

            // get version (as an integer) from the path
            int oldVersionNum = GeneralParams.PathToVersion(oldVersion);

            string scannerBasePath = "\\Mounted Volume\\";
            // Construct an array of folders that fit the scanner names
            string[] scannersDirs = Directory.GetDirectories(scannerBasePath, "Scanner_?*_?*_?*");

            int tmpScannerVersion;
            foreach (string folder in scannersDirs)
            {
                // Prefix comparisons: a folder is protected only when its path starts with the
                // same text as the registry path or InstallDir.
                if (!folder.StartsWith(oldVersion) && !folder.StartsWith(Configuration.InstallDir))
                {
                    tmpScannerVersion = GeneralParams.PathToVersion(folder);
                    if (tmpScannerVersion > 0 && tmpScannerVersion < oldVersionNum)
                    {
                        DeleteDirectory(folder);
                    }
                }
            }
        }

        // This is temporary solution, call this method only after all resources need to be release or clean no need them
        private void DeleteDirectory(string path)
        {

            String[] files = System.IO.Directory.GetFiles(path);
            foreach (String file in files)
            {
                System.IO.File.Delete(file);
            }

            string[] subDirs = System.IO.Directory.GetDirectories(path + @"\");
            foreach (string subDir in subDirs)
            {
                DeleteDirectory(subDir);
            }

            System.IO.Directory.Delete(path);

        }

        /// <summary>
        /// Removes .tmp files only at the top level of the mounted volume, not in subfolders.
        /// </summary>
        private void DeleteTempFiles()
        {

            string scannerBasePath = "\\Mounted Volume\\";
            String[] files = System.IO.Directory.GetFiles(scannerBasePath, "*.tmp");
            foreach (String file in files)
            {
                System.IO.File.Delete(file);
            }   
        }

        /// <summary>
        /// Computes the store share of all pages as a percentage and, when it is below 75, sets the
        /// store to a quarter of the total. Example: 200 store and 800 RAM pages give 20 percent,
        /// so the store is set to ceil(0.25 × 1000) = 250 pages. The call is skipped when the query
        /// fails or reports no RAM pages, which also rules out dividing by zero.
        /// </summary>
        private static void SetMemoryDivision() // 25% OS, 75% Programs
        {
            int lpdwStorePages = 0;
            int lpdwRamPages = 0;
            int lpdwPageSize = 0;

            if (StartupManager.GetSystemMemoryDivision(ref lpdwStorePages, ref lpdwRamPages, ref lpdwPageSize) && lpdwRamPages > 0)
            {
                // The float cast comes before the division, so the ratio is not cut to 0 by
                // integer division.
                float memoryDivision = (float)lpdwStorePages / (lpdwStorePages + lpdwRamPages) * 100;
                if (memoryDivision < 75)
                {
                    int dwStorePages = (int)Math.Ceiling(0.25 * (lpdwRamPages + lpdwStorePages));
                    StartupManager.SetSystemMemoryDivision(dwStorePages);
                }
            }
        }


        /// <summary>
        /// Skipped while running. The 20 ms sleep gives the new thread a chance to start before
        /// StartScannerRun continues.
        /// </summary>
        private void InitUpdateScannerStateThread()
        {
            if (_isRunning == true)
                return;
            _updateScannerThread = new Thread(UpdateScannerStateModule.Instance.Run);
            _updateScannerThread.Name = "UpdateStateThread";
            _updateScannerThread.Start();
            Thread.Sleep(20);
        }

        /// <summary>
        /// Shows the action on the LCD, then calls RenewLan1Ip, which does nothing when LAN1 uses a
        /// static address.
        /// </summary>
        public void RenewIpAddress()
        {
            LCDController.WriteLineAsync((int)LCDController.LinesPosition.FOURTH_LINE, "Renewing IP Address");
            RenewLan1Ip();
        }

        /// <summary>
        /// Sets LAN1 to a fixed static configuration and resets the web service address. It then
        /// overwrites USERS.xml and CONF.xml in the install folder with their backup copies and
        /// asks for a restart. The registry writes and file copies stay in place even when the
        /// restart is denied, so they take effect at the next restart. Any exception before the
        /// restart request goes to the caller.
        /// </summary>
        public bool RestoreToDefaultAndRestart(bool waitForSwUpdate, bool waitForFWUpdate, bool waitForDBUpdate)
        {
            // query whether it is possible to do restart
            LCDController.WriteLineAsync((int)LCDController.LinesPosition.FOURTH_LINE, "Restore to default..");
            string writeMessage;
            RegistryKey ethernetKey = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP", true);
            writeMessage = "0";
            // Stored as an integer, because the EnableDHCP checks elsewhere compare the boxed
            // value with Equals(0) or Equals(1), which match only an int.
            ethernetKey.SetValue("EnableDHCP", Int32.Parse(writeMessage));
            ethernetKey.SetValue("Domain", "");
            ethernetKey.SetValue("IpAddress", "192.168.10.196");
            ethernetKey.SetValue("SubnetMask", "255.255.255.0");
            ethernetKey.SetValue("DefaultGateway", "192.168.10.1");

            Configuration.Instance.SetDefaultValue(Configuration.KEY_WEB_SERVICE_ADDRESS);

            ethernetKey = Registry.LocalMachine.OpenSubKey(@"Software\ZENMEZO", true);
            // Uses InstallPath, the current install folder, not PrevInstallPath.
            string sourcePath = ethernetKey.GetValue("InstallPath").ToString();
            string destinationPath = sourcePath + @"\USERS.xml";
            string backupFile = sourcePath + @"\USERSOriginal.xml";

            File.Copy(backupFile, destinationPath, true);

            //Back up CONF file from Backup
            backupFile = sourcePath + @"\CONF_Backup.xml";
            destinationPath = sourcePath + @"\CONF.xml";

            File.Copy(backupFile, destinationPath, true);

            return RestartScannerIfPossible(waitForSwUpdate, waitForFWUpdate, waitForDBUpdate);
        }

        /// <summary>
        /// Writes EnableDHCP as 1 or 0, shows the action on the LCD and asks for a restart. The
        /// registry value stays even when the restart is denied. All exceptions are swallowed, so
        /// the caller gets no sign of failure.
        /// </summary>
        public void ChangeDhcpStatusAndRestart(bool enable, bool waitForSwUpdate, bool waitForFWUpdate, bool waitForDBUpdate)
        {
                try
                {
                    // query whether it is possible to do restart

                    string writeMessage, enableOrDisable;
                    RegistryKey ethernetKey = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP", true);
                    if (enable == true)
                    {
                        enableOrDisable = "Enable DHCP...";
                        writeMessage = "1";
                    }
                    else
                    {
                        enableOrDisable = "Disable DHCP...";
                        writeMessage = "0";
                    }
                    ethernetKey.SetValue("EnableDHCP", Int32.Parse(writeMessage));
                    LCDController.WriteLineAsync((int)LCDController.LinesPosition.FOURTH_LINE, enableOrDisable);
                    RestartScannerIfPossible(waitForSwUpdate, waitForFWUpdate, waitForDBUpdate);

                }
                catch (Exception)
                {

                }
        }

        /// <summary>
        /// If the LCD write reports false, nothing is saved and no restart is asked for. Otherwise
        /// the state is saved as the startup method, which Main reads at the next boot.
        /// </summary>
        public void ChangeScannerStartupStateAndRestart(StartupManager.StartupState state, bool waitForSwUpdate, bool waitForFWUpdate, bool waitForDBUpdate)
        {
            string startUpMessage = "";
                
                switch (state)
                {
                    case StartupState.NewInstallation:
                        startUpMessage = "New Installation...";
                        break;
                    case StartupState.QuickNewInstallation:
                        startUpMessage = "Quick New Install...";
                        break;
                    case StartupState.ResumeFromServer:
                        startUpMessage = "Resume From Server..";
                        break;
                    case StartupState.ResumeLastState:
                        startUpMessage = "Resume Last State...";
                        break;
                    case StartupState.Factory:
                        startUpMessage = "Factory...";
                        break;
                }

                if (!LCDController.WriteLineAsync((int)LCDController.LinesPosition.FOURTH_LINE, startUpMessage))
                {
                    return;
                }

                Configuration.Instance.Set(Configuration.KEY_SCANNING_METHOD, state.ToString());
                Configuration.Instance.Save();

                RestartScannerIfPossible(waitForSwUpdate, waitForFWUpdate, waitForDBUpdate);
        }

        /// <summary>
        /// Each level sleeps 5 seconds and then checks, returning true at the first success.
        /// Example with 3: sleep and check three times, then the call with 0 returns false. A first
        /// call with 0 returns false without sleeping.
        /// </summary>
        private static bool CheckIpWhenDhcpIsEnabled(int numOfRetries)
        {
            if (numOfRetries == 0)
            {
                return false;
            }

            System.Threading.Thread.Sleep(CHECK_IP_SLEEP_PERIOD);

            if (Instance.IsIpOk(false))
            {
                return true;
            }

            return CheckIpWhenDhcpIsEnabled(numOfRetries -= 1);
        }

        /// <summary>
        /// Only updates the LAN state shown by the LCD controller.
        /// </summary>
        private static void ChangeLanStatus(bool lanStatus)
        {
            if (lanStatus)
                LCDController.Instance.ScannerLanState = LCDController.ScannerLanStateType.Up;
            else
                LCDController.Instance.ScannerLanState = LCDController.ScannerLanStateType.Down;
        }

        /// <summary>
        /// Shows the action on the LCD and sets CustomScan on the current proxy, which needs
        /// _scanner to have been created by StartScannerRun.
        /// </summary>
        public void RunPatchCordScan()
        {
            LCDController.WriteLineAsync((int)LCDController.LinesPosition.FOURTH_LINE, "P. Cord Scan...");
            _scanner.CustomScan = ScannerProxy.CustomScanType.PatchCordScan;
        }

        public void RunPanelScan()
        {
            LCDController.WriteLineAsync((int)LCDController.LinesPosition.FOURTH_LINE, "Panel Scan...");
            _scanner.CustomScan = ScannerProxy.CustomScanType.PanelScan;
        }

        public bool IsIpOk(bool skipForStaticIP)
        {
            RegistryKey commKeyLan1 = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP");

            if (skipForStaticIP && commKeyLan1.GetValue("EnableDHCP", 0).Equals(0))
            {
                return true;
            }

            using (Process ipCheckProcess = new Process())
            {
                // Configure the process using the StartInfo properties.
                ipCheckProcess.StartInfo.UseShellExecute = false;
                ipCheckProcess.StartInfo.FileName = "cmd.exe";
                // Splitting on backslashes puts the folder directly under the mounted volume at
                // index 2. Example: "\Mounted Volume\Scanner_1_7_2" splits into "", "Mounted
                // Volume" and "Scanner_1_7_2".
                string runningDir = Configuration.InstallDir.Split(new char[] { '\\' })[2];
                // The path is quoted because "Mounted Volume" contains a space.
                ipCheckProcess.StartInfo.Arguments = "/C " + "\"\\Mounted Volume\\" + runningDir + "\\" + ipCheckBatFile + "\"";
                ipCheckProcess.Start();
                ipCheckProcess.WaitForExit();// Waits here for the process to exit.
            }

            string ipResult;
            FileStream ipChekerResultFile = new FileStream(ipCheckResultFile, FileMode.Open);
            StreamReader srIpResult = new StreamReader(ipChekerResultFile);
            ipResult = srIpResult.ReadToEnd();
            // Splitting on '\n' leaves '\r' at each line end, which the value parsing below cuts
            // off.
            string[] lines = ipResult.Split(new char[] { '\n' });

            string ipAddress = null, subnetMask = null, defaultGateway = null;
            foreach (string line in lines)
            {
                if (line.StartsWith("\t"))
                {
                    // Drops the tab and the character after it, so the label has to begin at the
                    // third character of the line.
                    var tempLine = line.Substring(2);
                    if (tempLine.StartsWith("IPv4 Address"))
                    {
                        // The value is whatever follows the first colon, with one leading
                        // character dropped and everything from '\r' onward removed.
                        string[] words = tempLine.Split(new char[] { ':' });
                        ipAddress = words[1].Substring(1);

                        words = ipAddress.Split(new char[] { '\r' });
                        ipAddress = words[0];

                    }
                    if (tempLine.StartsWith("Subnet Mask"))
                    {
                        string[] words = tempLine.Split(new char[] { ':' });
                        subnetMask = words[1].Substring(1);

                        words = subnetMask.Split(new char[] { '\r' });
                        subnetMask = words[0];
                    }
                    if (tempLine.StartsWith("Default Gateway"))
                    {
                        string[] words = tempLine.Split(new char[] { ':' });
                        defaultGateway = words[1].Substring(1);

                        words = defaultGateway.Split(new char[] { '\r' });
                        defaultGateway = words[0];
                    }

                }
            }
            srIpResult.Close();
            // An all-zero address or gateway is treated as no usable connection; any other value,
            // including null, passes.
            if (ipAddress == "0.0.0.0" || defaultGateway == "0.0.0.0")
            {
                return false;
            }

            return true;
        }
    }
}
