using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Threading;
using Microsoft.Win32;

using Scanner.LEDs;
using Scanner.Hardware;
using Scanner.I2C;
using Scanner.Util;
using Scanner.WebService;
using Scanner.Server;

namespace Scanner.Console
{
    public class Console
    {
        /// <summary>
        /// Created by the first LogIn call and never cleared afterwards, so every Session that
        /// LogIn builds shares this one instance and its user table.
        /// </summary>
        private static Console m_instance = null;
        /// <summary>
        /// Loaded by init and replaced by LogIn whenever a credential check fails, so a user added
        /// to the store after startup can still log in without a restart.
        /// </summary>
        private UserTable m_userTable;
        /// <summary>
        /// Configuration key whose change setConfigurationParamaters persists at once through
        /// Configuration.Instance.Save; values for every other key are only set, not saved, by that
        /// method.
        /// </summary>
        private static string lastKey = "DISCONNECTION_WO_LED_DELAY";

        #region Button test
        ////////////////////////
        // Button test variables
        ////////////////////////
        private static int m_buttonNumTest = 0;
        /// <summary>
        /// Static, so one value is shared by every caller and thread; the property is a plain
        /// pass-through with no validation or range check.
        /// </summary>
        public static int ButtonNumTest
        {
            get { return Console.m_buttonNumTest; }
            set { Console.m_buttonNumTest = value; }
        }

        private static int m_startParamForButtonNumTest = 0;
        /// <summary>
        /// Also a static pass-through with no checking; it is stored separately from the startParam
        /// arguments that the button-test methods below take directly.
        /// </summary>
        public static int StartParamForButtonNumTest
        {
            get { return Console.m_startParamForButtonNumTest; }
            set { Console.m_startParamForButtonNumTest = value; }
        }
        #endregion
        
        /// <summary>
        /// True until the first named login is logged; LogOut and the creation of m_instance set it
        /// back, so the login message appears once per login/logout cycle rather than on every
        /// LogIn call.
        /// </summary>
        private static bool firstLogIn = true;

        /// <summary>
        /// Private, so instances come only from LogIn; all real setup is done in init.
        /// </summary>
        private Console()
        {
            init();
        }

        // Real constructor. I had to decouple this constructor from the
        // default constructor because of a shared pointer issue belonging to the Proxy class.
        private bool init()
        {
            // This is only the first snapshot of the user store, because LogIn calls
            // UserTable.Load again whenever a name or password does not match.
            m_userTable = UserTable.Load(); // Load the users webService
            return true;
        }

        /// <summary>
        /// Looked up through ServerModule.Instance on every access rather than cached, so the
        /// Console always works with the module's current instance.
        /// </summary>
        public ServerModule server
        {
            get { return ServerModule.Instance; }
        }
        /// <summary>
        /// Goes through ServerModule.Instance.Scanner on each access; nearly every hardware method
        /// below reaches the device through scanner.HardwareState.
        /// </summary>
        public ScannerProxy scanner
        {
            get { return ServerModule.Instance.Scanner; }
        }

        /// <summary>
        /// Returns a Session for matching credentials or null when they do not match. A null user
        /// name or null password skips the check entirely and yields an anonymous user, so only
        /// callers that pass both strings are authenticated. On a mismatch the user table is
        /// reloaded once and the check repeated, which lets credentials changed in the store take
        /// effect without a restart; a second mismatch returns null without logging anything.
        /// </summary>
        static public Session LogIn(string userName, string userPassword)
        {
            // The first call builds the shared instance, whose constructor loads the user table
            // before the lookup below uses it.
            if (m_instance == null)
            {
                m_instance = new Console();
                firstLogIn = true;
            }

            User user = null;
            
            // Check if username and password exist in the login table.
            if (userName != null && userPassword != null)
            {
                // The password comparison uses string.Equals, an ordinal, case-sensitive match; an
                // unknown name gives a null user and takes the same reload path as a wrong
                // password.
                user = m_instance.m_userTable.GetUser(userName);
                if ((user == null) || !user.password.Equals(userPassword))
                {
                    // Log in information is invalid. We retry to load the username/password file :
                    m_instance.m_userTable = UserTable.Load(); // Load the users webService
                    
                    // Second and last attempt after the reload; for example a wrong password that
                    // is still wrong after reloading returns null here, and no session is created.
                    user = m_instance.m_userTable.GetUser(userName);
                    if ((user == null) || !user.password.Equals(userPassword))
                    {
                        return null;
                    }
                }
            }
            else
            {
                // Reached when either argument is null; the anonymous User carries an empty
                // password and the byte argument 0.
                user = new User("anonymous", "", (byte)0);
            }
            
            // The Session binds the shared Console instance to the chosen user; the 360 is passed
            // through to Session unchanged.
            Session session = new Session(m_instance, user, 360);

            // The userName check excludes the anonymous path, so anonymous logins neither write
            // the log line nor clear firstLogIn.
            if (firstLogIn && userName != null)
            {
                Log.Instance.WriteLine(userName + " is logged in to the console", Log.Severity.Info);
                firstLogIn = false;
            }

            // Log in Succeeded :
            return session;
        }

        /// <summary>
        /// Only re-arms the first-login log message; it does not end or invalidate any Session and
        /// always returns true.
        /// </summary>
        static public bool LogOut()
        {
            firstLogIn = true;
            return true;
        }

        /// <summary>
        /// Triggers the scanner's IAP process
        /// </summary>
        /// <returns>true on success, false otherwise.</returns>
        public static bool StartSWUpdate()
        {
            // The message goes to the third and fourth LCD lines before the registry flag is
            // raised.
            LCDController.WriteLineAsync((byte)LCDController.LinesPosition.THIRD_LINE, "Updating SW Version");
            LCDController.WriteLineAsync((byte)LCDController.LinesPosition.FOURTH_LINE, "Please wait");

            // Opened writable on HKLM\SOFTWARE; setting InstallingSW to 1 is the whole trigger
            // here, and the method returns true without waiting for or checking any result of it.
            RegistryKey HKLM_sw = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
            HKLM_sw.SetValue("InstallingSW", (int)1);

            return true;
        }
		
       /// <summary>
        /// Check if scanner is in factory mode
        /// </summary>
        /// <returns>Returns true only if the scanner is in factory mode, otherwise it returns false.</returns>
        public static bool IsScannerInFactoryMode()
        {
            // Reads a static flag on ScannerProxy, so no scanner instance, login or session is
            // needed to call it.
            return ScannerProxy.IsInFactoryMode;
        }

        #region Log functions
        /// <summary>
        /// Returns all the logs that have been logged during the session.
        /// </summary>
        /// <param name="session"> Session object containing information about the user and the client.</param>
        /// <returns>All the logs that have been logged during the session.</returns>
        public LogFileIterator LogFile(Session session)
        {
            // The session argument is not consulted; a fresh iterator is created on each call.
            return new LogFileIterator();
        }

        /// <summary>
        /// Returns the logs that match the given regular expression.
        /// </summary>
        /// <param name="session"> Session object containing information about the user and the client.</param>
        /// <param name="regularExpression">regular expression for filter</param>
        /// <returns>The logs that match the filter.</returns>

        public LogFileIterator LogFile(Session session, string regularExpression)
        {
            // The pattern is passed on as given; this method does no checking of it and does not
            // use session.
            return new LogFileIterator(regularExpression);
        }
        /// <summary>
        /// Passes the severity minType on to LogFileIterator instead of a pattern; like the other
        /// overloads it ignores session.
        /// </summary>
        public LogFileIterator LogFile(Session session, Log.Severity minType)
        {
            return new LogFileIterator(minType);
        }
        #endregion

        #region Database Management
        /// <summary>
        /// Resume last saved state before crash/shutdown.
        /// </summary>
        public bool ResumeLastSavedState(Session session)
        {
            // Passes null to StartupManager.ResumeLastSavedState and returns its result unchanged;
            // session is not used.
            return StartupManager.Instance.ResumeLastSavedState(null);
        }

        /// <summary>
        /// Resume scanner configuration from server.
        /// </summary>
        public bool ResumeScannerFromServerConfiguration(Session session)
        {
            // Straight delegation to StartupManager.ResumeFromServer; the result is returned as is
            // and session is not used.
            return StartupManager.Instance.ResumeFromServer();
        }

        public bool RecreateDatabase(Session session)
        {
            // Straight delegation to StartupManager.RecreateDatabase with no checks of its own.
            return StartupManager.Instance.RecreateDatabase();
        }

        /// <summary>
        /// Creates a new scanner DB.
        /// </summary>
        public bool NewInstallation(Session session)
        {
            // Calls NewInstallation with false and returns its result; the meaning of that flag
            // lies with StartupManager.
            return StartupManager.Instance.NewInstallation(false);
        }

        //Configuration
        /// <summary>
        /// Allows modification of configuration parameters.
        ///  The correct format for application configuration 
        ///   parameters is: "[app]:[param]" where [app] must begin with S.
        /// </summary>
        /// <param name="session">Session information</param>
        /// <param name="key">Configuration parameter name</param>
        /// <param name="value">Configuration parameter value</param>
        /// <returns>True if succesful, other wise false</returns>
        public bool setConfigurationParamaters(Session session, string key, string value)
        {
            // Rejects a null or empty key or value before touching the configuration, so a
            // parameter cannot be cleared to an empty string through this method.
            if (key == null || value == null || key.Length == 0 || value.Length == 0)
            {
                return false;
            }

            // Applies the value first; whether it is also persisted depends on the key and is
            // decided in the return below.
            Configuration.Instance.Set(key, value);

            // Short-circuit: for any key other than lastKey the method returns true without
            // saving; for lastKey it returns Save's result. For example a key "X" returns true at
            // once, while lastKey returns false if saving fails, even though the value was already
            // set in memory.
            return !key.Equals(lastKey) || Configuration.Instance.Save();
        }
        public bool getConfigurationParamaters(Session session, out Util.Pair[] pairs)
        {
            // The first assignment only gives the out parameter a value; it is replaced on the
            // next line.
            pairs = null;

            // Works on the array returned by Configuration.Instance.Pairs; the loop below writes
            // into its Pair objects.
            pairs = Configuration.Instance.Pairs;

            foreach (Pair p in pairs)
            {
                // The key is upper-cased before comparison, so it matches KEY_SCANNER_ID whatever
                // its case as long as that constant is upper case; the stored scanner id value is
                // then replaced by the live GeneralParams.ScannerId.
                if (p.key.ToUpper() == Configuration.KEY_SCANNER_ID)
                {
                    p.value = GeneralParams.ScannerId.ToString();
                }
            }
            // Returns true once the loop completes; there is no failure result.
            return true;
        }
        #endregion

        #region Execute sql
        /// <summary>
        /// Execute Non Query sqls
        /// </summary>
        /// <param name="sql">Non Query sql</param>
        /// <param name="nRowsEffected">count of effected rows</param>
        /// <returns>True/False</returns>
        public bool executeNonQuery(Session session, string sql, out int nRowsEffected)
        {
            // Set before the call so the out parameter holds 0; the transaction call then assigns
            // the actual count through its own out argument.
            nRowsEffected = 0;

            // Runs the SQL as a transaction through the server module's database; the boolean
            // result is passed straight back.
            return ServerModule.Instance.Database.ExecuteNonQueryTransaction(sql, out nRowsEffected);
        }

        /// <summary>
        /// Execute Query sqls
        /// </summary>
        /// <returns>True/False</returns>
        public bool executeQuery(Session session, string sql, out SqlCeDataReader data)
        {
            data = null;

            // Success is judged only by whether a reader came back; a null reader gives false.
            data = ServerModule.Instance.Database.ExecuteQuery(sql);

            return (data != null);
        }
        #endregion

        #region PE Golden Units Functions
        ////////////////
        // PE functions
        ////////////////

        /// <summary>
        /// Checks if a certain panel is connected.
        /// </summary>
        /// <returns></returns>
        public bool IsPannelConnected(Session session, byte type, byte number, out bool isconnected)
        {
            // Outside factory mode the access is logged as an error but not refused; the call
            // still goes to the hardware. The same pattern opens every factory method below.
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            // Default value the caller sees if the hardware call throws.
            isconnected = false;

            try
            {
                // For the external user, the first panel number is 1.
                --number;

                // The return value of isPannelConnected is not consulted; the method reports true
                // as long as nothing throws, with the answer in isconnected. No range check is
                // made, so a caller's 0 wraps the byte to 255 in C#'s default unchecked context
                // and is passed on as is.
                scanner.HardwareState.isPannelConnected((ScannerPortType)type, number, out isconnected);

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                // A stopping service aborts the thread; the method reports false without logging.
                return false;
            }
            catch (Exception error)
            {
                // Any other exception is logged at warning level and mapped to false, so callers
                // see the same result for a communication error and a rejected argument.
                Log.Instance.WriteLine("Error in IsPanelConnected (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the outlet status.
        /// </summary>
        /// <returns></returns>
        public bool GetOutletStatus(Session session, byte ppPanel, byte ppPort, out byte isconnected)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            // UndefState is what the caller receives when the range check fails or the hardware
            // call throws.
            isconnected = (byte)TestResult.UndefState;

            try
            {
                // For the external user, the first panel number is 1.
                --ppPanel;
                // Both values are now 0-based; a caller passing 0 wraps the byte to 255, which the
                // range check below rejects.
                --ppPort;

                // Example: a caller's panel 1, port 1 become 0, 0 and pass; panel NUMBER_OF_PANELS
                // + 1 becomes NUMBER_OF_PANELS and is rejected with false before any hardware
                // call.
                if (ppPanel >= ScannerProxy.NUMBER_OF_PANELS || ppPort >= Panel.DEFAULT_NUMBER_OF_PORTS)
                {
                    return false;
                }

                TestResult temp;
                // The true argument is passed through to getOutletStatus unchanged; status is that
                // call's own success flag and is returned as is.
                bool status = scanner.HardwareState.getOutletStatus(ppPanel, ppPort, true, out temp);
                // The TestResult is narrowed to a byte, so its numeric value is what crosses the
                // interface to the caller.
                isconnected = (byte)temp;

                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in GetOutletStatus (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Is a certain PP panel port leds state.
        /// </summary>
        /// <param name="session">session object</param>
        /// <param name="ppPanel">Number of the PP panel</param>
        /// <param name="ppPort">Number of the PP port</param>
        /// <param name="ccPanel">Number of the CC Panel</param>
        /// <param name="ccPort">Number of the CC port</param>
        /// <param name="poe">Poe mode</param>
        /// <param name="connectStatus">Returned PP panel port leds state</param>
        /// <returns>True/False</returns>
        public bool IsPatchCordConnected(Session session, byte ppPanel, byte ppPort, byte ccPanel, byte ccPort, byte poe, out int connectStatus)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            // -1 stays in connectStatus unless testPatchCord returns 0, so the method can return
            // true with -1 still set.
            connectStatus = -1; // error value.

            try
            {
                // For the external user, the first panel number is 1.
                --ppPanel;
                --ccPanel;
                --ppPort;
                // All four numbers are now 0-based; the two checks below reject any panel or port
                // past the last one as well as a caller's 0, which has wrapped to 255.
                --ccPort;

                if (ppPanel >= ScannerProxy.NUMBER_OF_PANELS || ccPanel >= ScannerProxy.NUMBER_OF_PANELS)
                {
                    return false;
                }

                if (ppPort >= Panel.DEFAULT_NUMBER_OF_PORTS || ccPort >= Panel.DEFAULT_NUMBER_OF_PORTS)
                {
                    return false;
                }

                TestResult result;
                // The 0 argument and the PoeMode cast of poe are passed through unchanged; a
                // status of 0 is the only value treated as a completed test.
                int status = scanner.HardwareState.testPatchCord(ppPanel, ppPort, ccPanel, ccPort, (PoeMode)poe, 0, out result);

                // Maps the test to LED states: Connected gives Busy and every other TestResult
                // gives Idle, so a failed reading and a clear disconnect report the same value.
                if (status == 0)
                {
                    if (result == TestResult.Connected)
                    {
                        connectStatus = (int)Panel.PanelLedsStatus.Busy;
                    }
                    else
                    {
                        connectStatus = (int)Panel.PanelLedsStatus.Idle;
                    }
                }

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in IsPatchCordConnected (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets a certain panel led.
        /// </summary>
        /// <param name="turnOn">true:panel led is on. false: panle led is off</param>
        /// <param name="type">PP/CC</param>
        /// <param name="panel">Number of the panel</param>
        /// <returns></returns>
        public bool SetPanelLed(Session session, bool turnOn, byte type, byte panel)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // For the external user, the first panel number is 1.
                --panel;
                
                // Only the panel index is bounded; type is cast to ScannerPortType without
                // checking that it is a defined member.
                if (panel >= ScannerProxy.NUMBER_OF_PANELS)
                {
                    return false;
                }

                // Returns setPanelLed's own success flag.
                return scanner.HardwareState.setPanelLed(turnOn, (ScannerPortType)type, panel);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in SetPanelLed (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Set pports leds on/off
        /// </summary>
        /// <param name="session">session object</param>
        /// <param name="turnOn">true - turn on, false - turn off</param>
        /// <param name="ppPanel">Number of the PP panel </param>
        /// <param name="ppPort">Port number on PP panel</param>
        /// <param name="ccPanel">Number of the CC panel</param>
        /// <param name="ccPort">Port number on CC panel</param>
        /// <returns></returns>
        public bool SetPortLeds(Session session, bool turnOn, byte ppPanel, byte ppPort, byte ccPanel, byte ccPort)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // For the external user, the first panel number is 1.
                --ppPanel;
                --ccPanel;
                --ppPort;
                --ccPort;

                // Both sides are checked before any LED changes, so a bad CC number never leaves
                // the PP LED half-set.
                if (ppPanel >= ScannerProxy.NUMBER_OF_PANELS || ccPanel >= ScannerProxy.NUMBER_OF_PANELS)
                {
                    return false;
                }

                if (ppPort >= Panel.DEFAULT_NUMBER_OF_PORTS || ccPort >= Panel.DEFAULT_NUMBER_OF_PORTS)
                {
                    return false;
                }

                // Both ends of the cord are set in a single hardware call and its flag is
                // returned.
                return scanner.HardwareState.setPortLeds(turnOn, ppPanel, ppPort, ccPanel, ccPort);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in SetPortLeds (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Loads a file from teh file system.
        /// </summary>
        private byte[] LoadFile(string filename)
        {
            // Reads the whole file into memory; the using block closes the stream on every path,
            // including the throw below.
            using (FileStream fs = File.OpenRead(filename))
            {
                byte[] data = new byte[fs.Length];
                // FileStream.Read may return fewer bytes than requested, and that short read is
                // treated as a failure rather than retried.
                int pos = fs.Read(data, 0, (int)fs.Length);
                if (data.Length != pos)
                {
                    // Raised inside the callers' try blocks, where it becomes a false return;
                    // every caller here loads a firmware image, hence the wording.
                    throw new InvalidOperationException("Failed to read the entire firmware file");
                }
                return data;
            }
        }

        /// <summary>
        /// Updates the Scanner's firmware.
        /// </summary>
        public bool UpdateScannerFirmware(string filename)
        {
            try
            {
                // Loading happens on the caller's thread, so a missing or unreadable file returns
                // false before anything is queued.
                byte[] data = LoadFile(filename);

                // The flash itself runs later as a ScannerAction, with data as action[0] and
                // Timeout.Infinite as the timeout; the method returns true once the action is
                // queued, not when the flash has finished.
                scanner.AddAction(UpdateScannerFirmwareAction, Timeout.Infinite, data);

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Failed to update scanner firmware, error:" + e.Message, Log.Severity.Error);

                return false;
            }
        }
        /// <summary>
        /// Updates the Scanner's firmware.
        /// </summary>
        internal void UpdateScannerFirmwareAction(ScannerProxy scanner, ScannerAction action)
        {
            // Runs as the queued action with the bytes from UpdateScannerFirmware. It refuses to
            // start unless StartupManager reports FreeToInstall, marks Installing for the
            // duration, and always resets to FreeToInstall in finally, so a failed flash cannot
            // leave the install stage stuck at Installing.
            Log.Instance.WriteLine("Starting scanner firmware update", Log.Severity.Info);

            // When another install is in progress the request is dropped after logging; nothing is
            // retried and no exception reaches the action runner.
            if (StartupManager.Instance.FwInstallStatus.InstallStage != InstallStage.FreeToInstall)
            {
                Log.Instance.WriteLine("Scanner firmware cannot be updated currently. Please try again later", Log.Severity.Error);
                return;
            }

            // action[0] holds the byte array passed to AddAction; the cast throws if the action
            // was queued with anything else.
            byte[] data = (byte[])action[0];
            // An empty message means success; the finally block uses it to choose the log line and
            // whether to throw.
            string errmsg = string.Empty;

            // Marks the install as running, so any other firmware action that checks the stage
            // declines while this one works.
            StartupManager.Instance.UpdateFwInstallStatus(InstallStage.Installing, DateTime.Now);

            try
            {
                // The version refresh that follows runs only if the flash did not throw, so the
                // reported firmware version changes only after a successful update.
                scanner.HardwareState.updateScannerFirmware(data);

                // re-read the fw-version string :
                scanner.RefreshVersions();                
            }
            catch (Exception exc)
            {
                // Only the message is kept; the original exception object is not carried further.
                errmsg = exc.Message;
            }
            finally
            {
                // Runs whether the flash succeeded or threw, restoring FreeToInstall before the
                // outcome is logged.
                StartupManager.Instance.UpdateFwInstallStatus(InstallStage.FreeToInstall, DateTime.Now);

                if (errmsg == string.Empty)
                {
                    Log.Instance.WriteLine("Scanner firmware has been successfully updated", Log.Severity.Info);
                }
                else
                {
                    Log.Instance.WriteLine("Scanner error: " + errmsg, Log.Severity.Error);
                }

                if (errmsg != string.Empty)
                {
                    // Thrown after the stage has been reset and the error logged, so the action
                    // runner sees the failure while the install stage is already free again.
                    throw new Exception(errmsg);
                }
            }
        }

        /// <summary>
        /// Updates the Scanner's LCD firmware.
        /// </summary>
        public bool UpdateLcdFirmware(string fileName)
        {
            try
            {
                // Same flow as UpdateScannerFirmware: the file is read now and the flash is queued
                // as UpdateLcdFirmwareAction with the bytes as action[0].
                byte[] data = LoadFile(fileName);

                // True means queued, not flashed; the outcome is only written to the log by the
                // action.
                scanner.AddAction(UpdateLcdFirmwareAction, Timeout.Infinite, data);

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Failed to update LCD firmware, error:" + e.Message, Log.Severity.Error);

                return false;
            }
        }
        /// <summary>
        /// Updates the Scanner's LCD firmware.
        /// </summary>
        internal void UpdateLcdFirmwareAction(ScannerProxy scanner, ScannerAction action)
        {
            // Mirrors UpdateScannerFirmwareAction, including the FreeToInstall guard and the
            // finally that resets the stage, except that no version refresh follows the LCD flash.
            Log.Instance.WriteLine("Starting scanner LCD firmware update", Log.Severity.Info);

            if (StartupManager.Instance.FwInstallStatus.InstallStage != InstallStage.FreeToInstall)
            {
                Log.Instance.WriteLine("Scanner LCD firmware cannot be updated currently. Please try again later", Log.Severity.Error);
                return;
            }

            byte[] data = (byte[])action[0];
            string errmsg = string.Empty;

            // Installing blocks every other firmware action that checks the stage until the
            // finally below runs.
            StartupManager.Instance.UpdateFwInstallStatus(InstallStage.Installing, DateTime.Now);

            try
            {
                scanner.HardwareState.updateLcdFirmware(data);
            }
            catch (Exception exc)
            {
                errmsg = exc.Message;
            }
            finally
            {
                // Reset in every case, before the outcome is logged.
                StartupManager.Instance.UpdateFwInstallStatus(InstallStage.FreeToInstall, DateTime.Now);

                if (errmsg == string.Empty)
                {
                    Log.Instance.WriteLine("Scanner LCD firmware has been successfully updated", Log.Severity.Info);
                }
                else
                {
                    Log.Instance.WriteLine("Scanner LCD error: " + errmsg, Log.Severity.Error);
                }

                if (errmsg != string.Empty)
                {
                    // Thrown only after the stage reset and the error log line.
                    throw new Exception(errmsg);
                }
            }
        }

        /// <summary>
        /// Updates the Panel's firmware.
        /// </summary>
        public bool UpdatePanelsFirmware(string filename, int panelid)
        {
            try
            {
                // Unlike the scanner and LCD variants, a load or queue error here returns false
                // without being logged.
                byte[] data = LoadFile(filename);

                // Queues data as action[0] and panelid as action[1]; 0 means every panel slot
                // whose connection query succeeds, 1 to NUMBER_OF_PANELS a PP panel, and the next
                // NUMBER_OF_PANELS a CC panel.
                scanner.AddAction(UpdatePanelsFirmwareAction, Timeout.Infinite, data, panelid);

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the Panel's firmware.
        /// </summary>
        private void UpdatePanelsFirmwareAction(ScannerProxy scanner, ScannerAction action)
        {
            // Unpacks the values queued by UpdatePanelsFirmware; action[1] must be a boxed int or
            // the cast throws.
            byte[] data = (byte[])action[0];
            int panelId = (int)action[1];

            string errmsg = string.Empty;

            // Walks PP panels 0 to NUMBER_OF_PANELS - 1, then CC panels over the same range,
            // flashing each one for which isPannelConnected returns true.
            if (panelId == 0) // update for all panels :
            {
                bool isConnected = false;
                for (int portTypeIndex = 0; portTypeIndex < 2; portTypeIndex++)
                {
                    ScannerPortType portType = portTypeIndex == 0 ? ScannerPortType.PP : ScannerPortType.CC;
                    for (byte panelNumber = 0; panelNumber < ScannerProxy.NUMBER_OF_PANELS; panelNumber++)
                    {
                        isConnected = false;
                        if (scanner.HardwareState.isPannelConnected(portType, panelNumber, out isConnected) == true) // panel is physically connected :
                        {
                            // The action's timeout is refreshed before each panel, so a long run
                            // across many panels gets a new allowance for each one.
                            action.RefreshTimeout();

                            string errMsg = string.Empty;
                            // UpdatePanelFW checks and sets the install stage per panel, so each
                            // panel is its own install cycle, with the 300 ms pause between them.
                            UpdatePanelFW(data, portType, panelNumber, ref errMsg);
                        }
                    }
                }
            }
            else if (panelId <= (ScannerProxy.NUMBER_OF_PANELS * 2)) // update only for one (selected) panel :
            {
                // Maps the 1-based combined id to a port type: with N panels, ids 1 to N are PP
                // and N + 1 to 2N are CC. For example with N = 4, id 6 gives CC, and the next line
                // turns it into CC index 6 - 4 - 1 = 1; id 3 stays PP as index 2.
                ScannerPortType portType = panelId <= ScannerProxy.NUMBER_OF_PANELS ? ScannerPortType.PP : ScannerPortType.CC;
                panelId = portType == ScannerPortType.PP ? panelId - 1 : panelId - ScannerProxy.NUMBER_OF_PANELS - 1;

                // Logs the 0-based index, while UpdatePanelFW logs the same panel as index + 1.
                Log.Instance.WriteLine(string.Format("Checking for " + portType + " panel {0} physical connection", panelId), Log.Severity.Trace);

                action.RefreshTimeout();
                // errmsg is passed by ref so that a failure of this single-panel update reaches
                // the throw below.
                UpdatePanelFW(data, portType, (byte)panelId, ref errmsg);
            }

            // Reached for every panelId; an id above 2N skips both branches and ends here with no
            // update and no error.
            action.RefreshTimeout();

            if (errmsg != string.Empty)
            {
                // Turns a single-panel failure into an exception for the action runner, after
                // UpdatePanelFW has already logged it and reset the stage.
                throw new Exception(errmsg);
            }
        }

        /// <summary>
        /// Updates the Panel's firmware.
        /// </summary>
        private void UpdatePanelFW(byte[] data, ScannerPortType portType, byte panelNumber, ref string  errMsg)
        {
            // Flashes one panel, with panelNumber 0-based and shown 1-based in the log. Like the
            // scanner update it refuses while another install is marked in progress and resets the
            // stage in finally, but failures are reported through errMsg rather than thrown.
            Log.Instance.WriteLine(string.Format("Starting panel firmware update for " + portType + " panel {0}", panelNumber + 1), Log.Severity.Info);

            // A refused panel leaves errMsg unchanged, so the caller sees no error for it.
            if (StartupManager.Instance.FwInstallStatus.InstallStage != InstallStage.FreeToInstall)
            {
                Log.Instance.WriteLine(string.Format(portType + " panel {0} firmware cannot be updated currently. Please try again later", panelNumber + 1), Log.Severity.Error);
                return;
            }

            StartupManager.Instance.UpdateFwInstallStatus(InstallStage.Installing, DateTime.Now);

            try
            {
                // Uses the Console's own scanner property rather than the ScannerProxy passed to
                // the action method.
                scanner.HardwareState.updatePanelFirmware(data, portType, panelNumber);
            }
            catch (Exception exc)
            {
                errMsg = exc.Message;
            }
            finally
            {
                // Delay to eliminate HTML status change before all units already update IAP in parallel
                Thread.Sleep(300);

                // Reset after the pause in every case, success or failure.
                StartupManager.Instance.UpdateFwInstallStatus(InstallStage.FreeToInstall, DateTime.Now);

                if (errMsg == string.Empty)
                {
                    Log.Instance.WriteLine(string.Format(portType + " panel {0} firmware has been successfully updated", panelNumber + 1), Log.Severity.Info);
                }
                else
                {
                    Log.Instance.WriteLine(string.Format(portType + " panel {0} error: "+errMsg, panelNumber + 1), Log.Severity.Error);
                }
            }
        }


        /// <summary>
        /// Updates the Panel's LCD firmware.
        /// </summary>
        public bool UpdatePanelsLcdFirmware(string filename, int panelid)
        {
            try
            {
                // Same queueing as UpdatePanelsFirmware: the file bytes and the combined panel id
                // travel as action[0] and action[1]; failures return false without logging.
                byte[] data = LoadFile(filename);

                scanner.AddAction(UpdatePanelsLcdFirmwareAction, Timeout.Infinite, data, panelid);

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the Panel's LCD firmware.
        /// </summary>
        private void UpdatePanelsLcdFirmwareAction(ScannerProxy scanner, ScannerAction action)
        {
            // Same dispatch as UpdatePanelsFirmwareAction, calling UpdatePanelLcdFW per panel: 0
            // means every panel whose connection query succeeds, 1 to N a PP panel, N + 1 to 2N a
            // CC panel, and anything larger nothing.
            byte[] data = (byte[])action[0];
            int panelId = (int)action[1];

            string errmsg = string.Empty;

            if (panelId == 0) // update for all panels :
            {
                bool isConnected = false;
                for (int portTypeIndex = 0; portTypeIndex < 2; portTypeIndex++)
                {
                    ScannerPortType portType = portTypeIndex == 0 ? ScannerPortType.PP : ScannerPortType.CC;
                    for (byte panelNumber = 0; panelNumber < ScannerProxy.NUMBER_OF_PANELS; panelNumber++)
                    {
                        isConnected = false;
                        if (scanner.HardwareState.isPannelConnected(portType, panelNumber, out isConnected) == true) // panel is physically connected :
                        {
                            action.RefreshTimeout();

                            string errMsg = string.Empty;
                            UpdatePanelLcdFW(data, portType, panelNumber, ref errMsg);
                        }
                    }
                }
            }
            else if (panelId <= (ScannerProxy.NUMBER_OF_PANELS * 2)) // update only for one (selected) panel :
            {
                ScannerPortType portType = panelId <= ScannerProxy.NUMBER_OF_PANELS ? ScannerPortType.PP : ScannerPortType.CC;
                // Example with N = 4: id 3 stays PP and becomes index 2; id 8 becomes CC index 8 -
                // 4 - 1 = 3.
                panelId = portType == ScannerPortType.PP ? panelId - 1 : panelId - ScannerProxy.NUMBER_OF_PANELS - 1;

                Log.Instance.WriteLine(string.Format("Checking for " + portType + " panel {0} physical connection", panelId), Log.Severity.Trace);

                action.RefreshTimeout();
                UpdatePanelLcdFW(data, portType, (byte)panelId, ref errmsg);

            }

            // Refreshed once more after the work, before any failure is rethrown.
            action.RefreshTimeout();

            if (errmsg != string.Empty)
            {
                throw new Exception(errmsg);
            }
        }

        /// <summary>
        /// Updates the Panel's LCD firmware.
        /// </summary>
        private void UpdatePanelLcdFW(byte[] data, ScannerPortType portType, byte panelNumber, ref string errMsg)
        {
            // Same guard, stage bracketing and logging as UpdatePanelFW, but for the panel's LCD
            // image.
            Log.Instance.WriteLine(string.Format("Starting panel LCD firmware update for " + portType + " panel {0}", panelNumber + 1), Log.Severity.Info);

            if (StartupManager.Instance.FwInstallStatus.InstallStage != InstallStage.FreeToInstall)
            {
                Log.Instance.WriteLine(string.Format(portType + " panel {0} LCD firmware cannot be updated currently. Please try again later", panelNumber + 1), Log.Severity.Error);
                return;
            }

            StartupManager.Instance.UpdateFwInstallStatus(InstallStage.Installing, DateTime.Now);

            try
            {
                scanner.HardwareState.updatePanelLcdFirmware(data, portType, panelNumber);
            }
            catch (Exception exc)
            {
                errMsg = exc.Message;
            }
            finally
            {
                // No pause here, unlike UpdatePanelFW, so the stage returns to FreeToInstall as
                // soon as the LCD flash ends.
                StartupManager.Instance.UpdateFwInstallStatus(InstallStage.FreeToInstall, DateTime.Now);

                if (errMsg == string.Empty)
                {
                    Log.Instance.WriteLine(string.Format(portType + " panel {0} LCD firmware has been successfully updated", panelNumber + 1), Log.Severity.Info);
                }
                else
                {
                    Log.Instance.WriteLine(string.Format(portType + " panel {0} error: " + errMsg, panelNumber + 1), Log.Severity.Error);
                }
            }
        }

        /// <summary>
        /// Deactivates the scanner.
        /// </summary>
        public bool DeactivateScanner(Session session)
        {
            try
            {
                // Suspends both sides; the chained assignment sets scanner.IsSuspended first and
                // then server.IsSuspended, so an exception from the scanner setter leaves the
                // server untouched.
                server.IsSuspended = scanner.IsSuspended = true;
                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in DeactivateScanner (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Activates the scanner.
        /// </summary>
        public bool ActivateScanner(Session session)
        {
            try
            {
                // Same order as DeactivateScanner: the scanner is resumed first, then the server.
                server.IsSuspended = scanner.IsSuspended = false;
                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in ActivateScanner (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }
        /// <summary>
        /// Check if the whole patching cycle is finished
        /// </summary>
        public bool IsScannerCycleFinished(Session session, out bool isFinish)
        {
            isFinish = false;

            try
            {
                // True only when both the scanner and the server report their cycle finished; the
                // same value is returned and placed in isFinish, so false can mean either
                // unfinished or failed.
                isFinish = scanner.IsCycleFinished && server.IsCycleFinished;
                return isFinish;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in suspendScanner (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }
        /// <summary>
        /// Selects PP panel. (Factory mode)
        /// </summary>
        /// <param name="panel">panel number</param>
        /// <returns></returns>
        public bool selectPpPanel(Session session, byte panel)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // For the external user, the first panel number is 1.
                --panel;

                // No range check here: a caller's 0 wraps to 255 and goes to the hardware as is.
                return scanner.HardwareState.selectPpPanel(panel);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in selectPpPanel (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Select CC panel (Factory mode)
        /// </summary>
        /// <param name="panel">panel number</param>
        /// <returns></returns>
        public bool selectCcPanel(Session session, byte panel)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // For the external user, the first panel number is 1.
                --panel;

                // Same as selectPpPanel for the CC side: the wrapped value of a caller's 0 reaches
                // the hardware unchecked.
                return scanner.HardwareState.selectCcPanel(panel);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in selectCcPanel (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Select PP panel ports (PC functionality).
        /// </summary>
        /// <param name="port1">PP port</param>
        /// <param name="port2">PP port</param>
        /// <returns></returns>
        public bool selectPpPorts(Session session, byte port1, byte port2, PairType pairType)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // For the external user, the first port number is 1.
                --port1;
                --port2;

                // Both ports are shifted to 0-based without a range check; pairType is passed
                // through unchanged.
                return scanner.HardwareState.selectPpPorts(port1, port2, pairType);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in selectPpPort (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Select CC panel ports (PC functionality).
        /// </summary>
        /// <param name="port1">CC port</param>
        /// <param name="port2">CC port</param>
        /// <returns></returns>
        public bool selectCcPorts(Session session, byte port1, byte port2, PairType pairType)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // For the external user, the first port number is 1.
                --port1;
                --port2;

                // Same conversion as selectPpPorts, forwarded to the CC side.
                return scanner.HardwareState.selectCcPorts(port1, port2, pairType);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in selectCcPort (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets the scanner's mode and POE mode (Factory mode)
        /// </summary>
        /// <param name="mode">Test mode</param>
        /// <param name="poe">POE mode</param>
        /// <returns></returns>
        public bool setScanner(Session session, int mode, int poe)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // mode and poe are cast to TestMode and PoeMode without checking that the values
                // are defined members.
                return scanner.HardwareState.setScanner(
                    (TestMode)mode,
                    (PoeMode)poe);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setScanner (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets the PP panel test mode (Factory mode)
        /// </summary>
        /// <param name="mode">Test mode</param>
        /// <param name="subMode">Submode</param>
        /// <returns></returns>
        public bool setPpPanel(Session session, int mode, int subMode)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // Calls setPpPanel2, the variant that also takes a sub-mode; both ints are cast
                // without checks.
                return scanner.HardwareState.setPpPanel2(
                    (TestMode)mode,
                    (TestSubMode)subMode);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setPpPanel (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets the CC panel test mode (Factory mode)
        /// </summary>
        /// <param name="mode">Test mode</param>
        /// <param name="subMode">Submode</param>
        /// <returns></returns>
        public bool setCcPanel(Session session, int mode, int subMode)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // CC counterpart of setPpPanel, likewise passing both casts through unchecked.
                return scanner.HardwareState.setCcPanel2(
                    (TestMode)mode,
                    (TestSubMode)subMode);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setCcPanel (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the scanner's status (Factory mode)
        /// </summary>
        /// <param name="result">Status returned</param>
        /// <returns></returns>
        public bool getScanner(Session session, out int result)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            result = 0;
            try
            {
                TestResult temp;
                // status is the hardware call's flag; result carries the TestResult as an int and
                // stays 0 if the call throws.
                bool status = scanner.HardwareState.getScanner(out temp);
                result = (int)temp;
                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getScanner (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the PP panel status (Factory mode)
        /// </summary>
        /// <param name="result">Status returned</param>
        /// <param name="ADC">ADC value returned</param>
        /// <returns></returns>
        public bool getPpPanel(Session session, out int result, out int ADC)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            result = 0;
            ADC = 0;

            try
            {
                TestResult temp;
                // ADC is written directly by getPpPanel as an out argument, so on success it holds
                // the reading unchanged.
                bool status = scanner.HardwareState.getPpPanel(out temp, out ADC);
                result = (int)temp;
                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getPpPanel (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the PP panel P2P status (Factory mode)
        /// </summary>
        /// <param name="P2PRes">P2P status</param>
        /// <param name="ADC">ADC value</param>
        /// <returns></returns>
        public bool getPpPanelP2P(Session session, out int P2PRes, out int ADC)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            P2PRes = 0;
            ADC = 0;

            try
            {
                TestResult temp;
                // Same shape as getPpPanel, reading the P2P result instead; both outputs stay 0 if
                // the call throws.
                bool status = scanner.HardwareState.getPpPanelP2P(out temp, out ADC);
                P2PRes = (int)temp;
                return status;
              
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getPpPanelP2P (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the PP panel PC P2P status (Factory mode)
        /// </summary>
        /// <param name="PCP2PRes">PC P2P status</param>
        /// <param name="isHigh">high or low P/C</param>
        /// <param name="ADC">ADC value</param>
        /// <returns></returns>
        public bool getPpPanelPCP2P(Session session, out int PCP2PRes, bool isHigh, out int ADC)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            PCP2PRes = 0;
            ADC = 0;

            try
            {
                TestResult temp;
                // isHigh is passed through as given; TestPcP2p derives the same flag from the port
                // index.
                bool status = scanner.HardwareState.getPpPanelPCP2P(out temp, isHigh, out ADC);
                PCP2PRes = (int)temp;
                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getPpPanelPCP2P (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the CC panel status (Factory mode)
        /// </summary>
        /// <param name="result">Status returned</param>
        /// <param name="ADC">ADC value returned</param>
        /// <returns></returns>
        public bool getCcPanel(Session session, out int result, out int ADC)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            result = 0;
            ADC = 0;

            try
            {
                TestResult temp;
                // CC counterpart of getPpPanel; the result code and raw ADC reading come back
                // unchanged.
                bool status = scanner.HardwareState.getCcPanel(out temp, out ADC);
                result = (int)temp;
                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getCcPanel (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the CC panel P2P status (Factory mode)
        /// </summary>
        /// <param name="P2PRes">P2P status</param>
        /// <param name="ADC">ADC value</param>
        /// <returns></returns>
        public bool getCcPanelP2P(Session session, out int P2PRes, out int ADC)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            P2PRes = 0;
            ADC = 0;

            try
            {
                TestResult temp;
                // CC counterpart of getPpPanelP2P.
                bool status = scanner.HardwareState.getCcPanelP2P(out temp, out ADC);
                P2PRes = (int)temp;
                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getCcPanelP2P (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the CC panel PC P2P status (Factory mode)
        /// </summary>
        /// <param name="PCP2PRes">PC P2P status</param>
        /// <param name="isHigh">high or low P/C</param>
        /// <param name="ADC">ADC value</param>
        /// <returns></returns>
        public bool getCcPanelPCP2P(Session session, out int PCP2PRes, bool isHigh, out int ADC)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            PCP2PRes = 0;
            ADC = 0;

            try
            {
                TestResult temp;
                // CC counterpart of getPpPanelPCP2P, with isHigh passed through.
                bool status = scanner.HardwareState.getCcPanelPCP2P(out temp, isHigh, out ADC);
                PCP2PRes = (int)temp;
                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getCcPanelPCP2P (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets the PP panel info in the scanner (Factory mode)
        /// </summary>
        /// <param name="softwareVersion">Software version</param>
        /// <param name="hardwareVersion">Hardware version</param>
        /// <param name="nPorts">Number of ports</param>
        /// <returns></returns>
        public bool setPpPanelPanelInfo(Session session, byte softwareVersion, byte hardwareVersion, byte nPorts)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                PanelInfo panelInfo;
                panelInfo.softwareVersion = softwareVersion;
                panelInfo.hardwareVersion = hardwareVersion;
                // The three bytes go into the struct unchanged; nPorts lands in portsInfo.
                panelInfo.portsInfo = nPorts;

                return scanner.HardwareState.setPpPanelPanelInfo(panelInfo);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setPpPanelPanelInfo (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets the CC panel info in the scanner (Factory mode)
        /// </summary>
        /// <param name="softwareVersion">Software version</param>
        /// <param name="hardwareVersion">Hardware version</param>
        /// <param name="nPorts">Nimber of ports</param>
        /// <returns></returns>
        public bool setCcPanelPanelInfo(Session session, byte softwareVersion, byte hardwareVersion, byte nPorts)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                PanelInfo panelInfo;
                panelInfo.softwareVersion = softwareVersion;
                panelInfo.hardwareVersion = hardwareVersion;
                // Same packing as setPpPanelPanelInfo, sent to the CC side.
                panelInfo.portsInfo = nPorts;

                return scanner.HardwareState.setCcPanelPanelInfo(panelInfo);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setCcPanelPanelInfo (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the PP panel info from the scanner (Factory mode)
        /// </summary>
        /// <param name="softwareVersion">Software version</param>
        /// <param name="hardwareVersion">Hardware version</param>
        /// <param name="nPorts">Number of ports</param>
        /// <returns></returns>
        public bool getPpPanelPanelInfo(Session session, out byte softwareVersion, out byte hardwareVersion, out byte nPorts)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            softwareVersion = hardwareVersion = nPorts = 0; // error values

            try
            {
                PanelInfo panelInfo;
                // The three out values are copied from the struct only after the call returns; if
                // it throws they keep the 0 values set above.
                bool status = scanner.HardwareState.getPpPanelPanelInfo(out panelInfo);

                softwareVersion = panelInfo.softwareVersion;
                hardwareVersion = panelInfo.hardwareVersion;
                nPorts = panelInfo.portsInfo;

                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getPpPanelPanelInfo (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the CC panel info from the scanner (Factory mode)
        /// </summary>
        /// <param name="softwareVersion">Software version</param>
        /// <param name="hardwareVersion">Hardware version</param>
        /// <param name="nPorts">Number of ports</param>
        /// <returns></returns>
        public bool getCcPanelPanelInfo(Session session, out byte softwareVersion, out byte hardwareVersion, out byte nPorts)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            softwareVersion = hardwareVersion = nPorts = 0; // error values

            try
            {
                PanelInfo panelInfo;
                // Same unpacking as getPpPanelPanelInfo for the CC panel.
                bool status = scanner.HardwareState.getCcPanelPanelInfo(out panelInfo);

                softwareVersion = panelInfo.softwareVersion;
                hardwareVersion = panelInfo.hardwareVersion;
                nPorts = panelInfo.portsInfo;

                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getCcPanelPanelInfo (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets the PP panel ID (Factory mode)
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns></returns>

        public bool setPpPanelPanelID(Session session, int id)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                //scale to the 0-999999 range
                PanelID panelID = new PanelID(id);

                // The PanelID's three bytes are sent in byte1, byte2, byte3 order as a 3-byte
                // array.
                byte[] val1Data = new byte[3];
                val1Data[0] = panelID.byte1;
                val1Data[1] = panelID.byte2;
                val1Data[2] = panelID.byte3;

                return scanner.HardwareState.setPpPanelPanelID(val1Data);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setPpPanelPanelID (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Sets the CC panel ID (Factory mode)
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns></returns>

        public bool setCcPanelPanelID(Session session, int id)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                //scale to the 0-999999 range
                PanelID panelID = new PanelID(id);

                // Same 3-byte layout as setPpPanelPanelID, sent to the CC panel.
                byte[] val1Data = new byte[3];
                val1Data[0] = panelID.byte1;
                val1Data[1] = panelID.byte2;
                val1Data[2] = panelID.byte3;

                return scanner.HardwareState.setCcPanelPanelID(val1Data);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setCcPanelPanelID (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the PP panel ID (Factory mode)
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns></returns>

        public bool getPpPanelPanelID(Session session, out int id)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            id = 0; // error value

            try
            {
                uint result;
                PanelID panelID;
                bool status = scanner.HardwareState.getPpPanelPanelID(out panelID);
                // toInt is cast to uint and then to int, so the caller gets the same bit pattern
                // as a signed int.
                result = (uint)panelID.toInt();

                id = (int)result;

                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getPpPanelPanelID (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Gets the CC panel ID (Factory mode)
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns></returns>

        public bool getCcPanelPanelID(Session session, out int id)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            id = 0; // error value

            try
            {
                uint result;
                PanelID panelID;
                bool status = scanner.HardwareState.getCcPanelPanelID(out panelID);
                // Same conversion as getPpPanelPanelID; id stays 0 if the call throws.
                result = (uint)panelID.toInt();

                id = (int)result;

                return status;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getCcPanelPanelID (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Turns the PP panel LED on/off (Factory mode)
        /// </summary>
        /// <param name="state">LED state</param>
        /// <returns></returns>
        public bool setPpPanelLed(Session session, int state)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // Convert.ToBoolean treats any nonzero int as true, so state 2 or -1 turns the LED
                // on and only 0 turns it off.
                if (Convert.ToBoolean(state))
                {
                    return scanner.HardwareState.setPpPanelLed(LedState.on);
                }
                else
                {
                    return scanner.HardwareState.setPpPanelLed(LedState.off);
                }
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setPpPanelLed (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Turns the CC panel LED on/off (Factory mode)
        /// </summary>
        /// <param name="state">LED state</param>
        /// <returns></returns>
        public bool setCcPanelLed(Session session, int state)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // Same mapping as setPpPanelLed: nonzero lights the CC panel LED, 0 turns it off.
                if (Convert.ToBoolean(state))
                {
                    return scanner.HardwareState.setCcPanelLed(LedState.on);
                }
                else
                {
                    return scanner.HardwareState.setCcPanelLed(LedState.off);
                }
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setCcPanelLed (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Changes the state of a certain PP port LED (Factory mode)
        /// </summary>
        /// <param name="portNumber">Port number</param>
        /// <param name="state">Led State</param>
        /// <returns></returns>
        public bool setPpPortLed(Session session, byte portNumber, LedState state)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // Unlike most methods here, portNumber is passed as is, with no 1-based shift and
                // no range check.
                return scanner.HardwareState.setPpPortLed(portNumber, state);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setPpPortLed (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        /// <summary>
        /// Changes the state of a certain CC port LED (Factory mode)
        /// </summary>
        /// <param name="portNumber">Port number</param>
        /// <param name="state">Led State</param>
        /// <returns></returns>
        public bool setCcPortLed(Session session, byte portNumber, LedState state)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                // Same as setPpPortLed for the CC side: the port number reaches the hardware
                // unchanged.
                return scanner.HardwareState.setCcPortLed(portNumber, state);
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in setCcPortLed (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }
        #endregion
        
        /////////////////////////////
        // Upgrade funcitons
        ////////////////////////////
        /// <summary>
        /// Performs upgrade from one version to another.
        /// </summary>
        public bool upgrade()
        {
            // Performs no work and always returns true.
            return true;
        }

        #region Configuration
        /////////////////////////////
        // Configuration functions
        ////////////////////////////

        /// <summary>
        /// Sets network parameter.
        /// </summary>
        public void SetNetworkParameter(Session session, string key, string value)
        {
            // Only keys starting with Dhcp, matched case-sensitively, are ignored silently;
            // EnableDHCP starts differently and is written.
            if (key.StartsWith("Dhcp"))
                return;

            Log.Instance.WriteLine(string.Format("SET NP '{0}' = '{1}'", key, value), Log.Severity.Info);

            // Opens the adapter's TCP/IP settings writable; this method has no try block, so a
            // missing key or a non-numeric EnableDHCP value throws to the caller.
            RegistryKey TCPIP = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP", true);

            if (key == "EnableDHCP")
            {
                // EnableDHCP is stored as a number and every other key as a string; for example
                // the value "1" is parsed and written as the integer 1.
                TCPIP.SetValue(key, int.Parse(value));
            }
            else
            {
                TCPIP.SetValue(key, value);
            }
        }

        /// <summary>
        /// Gets network parameters.
        /// </summary>
        public void GetNetworkParameters(Session session, out Pair[] pairs)
        {
            List<Pair> list = new List<Pair>();

            RegistryKey TCPIP = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP");

            list.Add(new Pair("EnableDHCP", "Enable DHCP", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("EnableDHCP", 0))));
            list.Add(new Pair("Domain", "Domain Name", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("Domain", string.Empty))));
            list.Add(new Pair("DefaultGateway", "Default Gateway", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("DefaultGateway", string.Empty))));
            list.Add(new Pair("Subnetmask", "Subnet Mask", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("Subnetmask", string.Empty))));
            list.Add(new Pair("IpAddress", "IP address", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("IpAddress", string.Empty))));
            list.Add(new Pair("DhcpIpAddress", "DHCP Obtained IP Address", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("DhcpIpAddress", "0.0.0.0"))));
            list.Add(new Pair("DhcpSubnetMask", "DHCP Obtained Subnet Mask", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("DhcpSubnetMask", "0.0.0.0"))));
            list.Add(new Pair("DhcpDefaultGateway", "DHCP Obtained Default Gateway", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("DhcpDefaultGateway", "0.0.0.0"))));
            // The pair key is DhcpDns while the registry value read is DhcpDNS.
            list.Add(new Pair("DhcpDns", "DHCP DNS Server", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("DhcpDNS", "0.0.0.0"))));
            list.Add(new Pair("DhcpServer", "DHCP Server", true, (byte)1, Configuration.RegVal2Str(TCPIP.GetValue("DhcpServer", "0.0.0.0"))));
				
            pairs = list.ToArray();
        }

        /// <summary>
        /// Gets a certain panel's information(including virtual ID).
        /// </summary>
        public bool GetPanelInfo(Session session, short type, short panelnumber,
            out string sversion, out string hversion, out string panelid, out bool isConnected, out bool isActivated)
        {
            // Error values :
            sversion = "0.0.0";
            hversion = "0.0.0";
            panelid = "";
			isConnected = false;
            isActivated = false;

            try
            {
                // type 0 selects port type 0 and any other value port type 1; panelnumber is used
                // as given, without the 1-based shift applied by the factory methods.
                Panel panel = scanner.GetPanel((ScannerPortType)(type == 0 ? 0 : 1), (byte)panelnumber);

                if (panel == null)
                {
                    // A missing panel is not an error: the call succeeds with the default values
                    // set above, including isConnected false.
                    return true;
                }

                isConnected = panel.IsConnected;
                isActivated = panel.IsActivated;
                // The Panel helpers format the raw ID and versions into display strings.
                panelid = Panel.GetDecoratedId(panel.ID);
                sversion = Panel.GetDecoratedSoftwareVersion(panel.SoftwareVersion);
                hversion = Panel.GetDecoratedHardwareVersion(panel.HardwareVersion);

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getPanelInfo (Console) , Error:" + error.Message, Log.Severity.Warning);

                return false;
            }
        }

        /// <summary>
        /// Gets all the scanner's information.
        /// </summary>
        public bool getScannerInfo(Session session,
            out string sversion, out string hversion, out int connectionStatus)
        {
            //Default values:
            sversion = "0.0.0";
            hversion = "0.0.0";
            connectionStatus = 0;

            try
            {
                // Reads the status from the server module's _server field and casts it to int for
                // the caller.
                connectionStatus = (int)ServerModule.Instance._server.ConnectionStatus;
                // Both versions come from static members of ScannerProxy, not from the scanner
                // instance.
                sversion = ScannerProxy.FirmwareVersion;
                hversion = ScannerProxy.HardwareVersion;

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getPanelInfo (Console) , Error:" + error.Message, Log.Severity.Warning);

                // Communication Error has occurred :
                return false;
            }
        }

        ///////////
        // Misc
        ///////////

        /// <summary>
        /// Executes a command on the PP panel (Factory mode)
        /// </summary>
        /// <param name="request">Command</param>
        /// <param name="reply">Command response</param>
        /// <returns></returns>
        public bool executePpCommand(Session session, Command request, out Command reply)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            reply.opCode = reply.param1 = reply.param2 = reply.param3 = (byte)0xFF;

            // The request is serialized with ToByteArray and the hardware flag is returned as is;
            // there is no try block, so a hardware exception reaches the caller instead of
            // becoming false.
            if (scanner.HardwareState.executePpCommand(request.ToByteArray(), out reply) == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Executes a command on the CC panel (Factory mode)
        /// </summary>
        /// <param name="request">Command</param>
        /// <param name="reply">Command response</param>
        /// <returns></returns>
        public bool executeCcCommand(Session session, Command request, out Command reply)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            reply.opCode = reply.param1 = reply.param2 = reply.param3 = (byte)0xFF;

            // Same as executePpCommand for the CC panel, with exceptions likewise left to the
            // caller.
            if (scanner.HardwareState.executeCcCommand(request.ToByteArray(), out reply) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes a command on the Scanner (Factory mode)
        /// </summary>
        /// <param name="request">Command</param>
        /// <param name="reply">Command response</param>
        /// <returns></returns>
        public bool executeScannerCommand(Session session, Command request, out Command reply)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            reply.opCode = reply.param1 = reply.param2 = reply.param3 = (byte)0xFF;

            // Scanner-level counterpart of the panel command methods; the boolean result of the
            // hardware call is the only outcome.
            if (scanner.HardwareState.executeScannerCommand(request.ToByteArray(), out reply) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initialized the ADC (PP panel)
        /// </summary>
        /// <returns></returns>
        public bool initPpAdc(Session session)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            // Returns initPpAdc's flag unchanged; unlike most hardware methods here, exceptions
            // are not caught.
            if (scanner.HardwareState.initPpAdc() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initialized the ADC (CC panel)
        /// </summary>
        /// <returns></returns>
        public bool initCcAdc(Session session)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }
            
            // CC counterpart of initPpAdc, also without exception handling.
            if (scanner.HardwareState.initCcAdc() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes a command on the PP panel (IAP)
        /// </summary>
        /// <param name="request">Command</param>
        /// <param name="reply">Command response</param>
        /// <returns></returns>
        public bool executePpCommandIAP(Session session, Command request, out Command reply)
        {
            // IAP variants skip the factory-mode check entirely, so they behave the same in or out
            // of factory mode.
            reply.opCode = reply.param1 = reply.param2 = reply.param3 = (byte)0xFF;

            if (scanner.HardwareState.executePpCommandIAP(request.ToByteArray(), out reply) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes a command on the CC panel (IAP)
        /// </summary>
        /// <param name="request">Command</param>
        /// <param name="reply">Command response</param>
        /// <returns></returns>
        public bool executeCcCommandIAP(Session session, Command request, out Command reply)
        {
            reply.opCode = reply.param1 = reply.param2 = reply.param3 = (byte)0xFF;

            // Same as executePpCommandIAP for the CC panel.
            if (scanner.HardwareState.executeCcCommandIAP(request.ToByteArray(), out reply) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a command to the CC panel (Fenratia)
        /// </summary>
        /// <returns></returns>
        public bool FenratiaWriteCCCommand(byte[] arr, int len)
        {
            // Forwards arr and len unchanged; neither is checked against the other here.
            if (scanner.HardwareState.FenratiaWriteCCCommand(arr, len) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a command to the PP panel (Fenratia)
        /// </summary>
        /// <returns></returns>
        public bool FenratiaWritePPCommand(byte[] arr, int len)
        {
            // PP counterpart of FenratiaWriteCCCommand, also forwarding arr and len unchecked.
            if (scanner.HardwareState.FenratiaWritePPCommand(arr, len) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a Fenratia response from the CC panel
        /// </summary>
        /// <param name="response">Command Response</param>
        /// <returns></returns>
        public bool FenratiaReadCCCommand(out FenratiaCommand response, int len)
        {
            // response is zeroed field by field so every byte has a value before the read assigns
            // it through its out argument.
            response.byte1 = response.byte2 = response.byte3 = response.byte4 = response.byte5 = response.byte6 = response.byte7 = response.byte8 = response.byte9 = response.byte10 = (byte)0;

            if (scanner.HardwareState.FenratiaReadCCCommand(out response, len) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a Fenratia response from the PP panel
        /// </summary>
        /// <param name="response">Command Response</param>
        /// <returns></returns>
        public bool FenratiaReadPPCommand(out FenratiaCommand response, int len)
        {
            response.byte1 = response.byte2 = response.byte3 = response.byte4 = response.byte5 = response.byte6 = response.byte7 = response.byte8 = response.byte9 = response.byte10 = (byte)0;

            // Same as FenratiaReadCCCommand for the PP panel.
            if (scanner.HardwareState.FenratiaReadPPCommand(out response, len) == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flush a Fenratia response from the PP panel
        /// </summary>
        /// <returns></returns>
        public bool FenratiaFlushPPCommand()
        {
            // Takes no session and makes no factory-mode check; returns the hardware flag.
            if (scanner.HardwareState.FenratiaFlushPPCommand() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flush a Fenratia response from the CC panel
        /// </summary>
        /// <returns></returns>
        public bool FenratiaFlushCCCommand()
        {
            // CC counterpart of FenratiaFlushPPCommand.
            if (scanner.HardwareState.FenratiaFlushCCCommand() == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes a command on the SCANNER (IAP)
        /// </summary>
        /// <param name="request">Command</param>
        /// <param name="reply">Command response</param>
        /// <returns></returns>
        public bool executeScannerCommandIAP(Session session, Command request, out Command reply)
        {
            // Same as the panel IAP methods but addressed to the scanner itself, again without a
            // factory-mode check.
            reply.opCode = reply.param1 = reply.param2 = reply.param3 = (byte)0xFF;
            if (scanner.HardwareState.executeScannerCommandIAP(request.ToByteArray(), out reply) == true)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Production Line
        // Production Line Calls functions
        /// <summary>
        /// Performs general port-use test.
        /// </summary>
        /// <param name="scannerPortType">Pp or Cc</param>
        /// <param name="panelNum">Panel number</param>
        /// <param name="isHigh">same as always = true </param>
        /// <param name="testResults">the retrieved results, 12 integers with values from 1-3</param>
        /// <returns>returns true iff the test completes succesfully</returns>
        /// <remarks>The results returned in testResult come as follows: index 0-5 “SP out1-6”, 6 “Faults input B”, 7-10 “TP out 7-10”</remarks>

        public bool PanelPortUseTest(ScannerPortType scannerPortType, byte panelNum, bool isHigh, out TestResult[] testResults)
        {
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            // The array is sized to DEFAULT_NUMBER_OF_PORTS and pre-filled with Disconnected, so
            // any entry the hardware call does not write reads as Disconnected.
            testResults = new TestResult[Panel.DEFAULT_NUMBER_OF_PORTS];
            for(int i = 0 ; i < Panel.DEFAULT_NUMBER_OF_PORTS ; i++)
                testResults[i] = TestResult.Disconnected;

            try
            {
                if (isHigh)
                {
                    // isHigh chooses testPortUseType1High over testPortUseType1; both fill
                    // testResults in place, and panelNum is used as given.
                    if (!scanner.HardwareState.testPortUseType1High(scannerPortType, panelNum, testResults))
                    {
                        return false;
                    }
                }
                else if (!scanner.HardwareState.testPortUseType1(scannerPortType, panelNum, testResults))
                {
                    return false;
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    // Errors are logged at Trace level, lower than the Warning used elsewhere, and
                    // the thread-abort case is not logged at all.
                    Log.Instance.WriteLine("Error in PanelPortUseTest , Error:" + error.Message, Log.Severity.Trace);
                }
                return false;
            }
        }


        /// <summary>
        /// Tests the panel ports leds by turning them looping them on and off for numOfCycles
        /// </summary>
        /// <param name="panelNum">panel number</param>
        /// <param name="scannerPortType">PP or CC</param>
        /// <param name="numOfPanelPorts">num of ports on the panel</param>
        /// <param name="numOfCycles">num of times to loop </param>
        /// <returns>successfull/failed</returns>

        public bool TestPanelPortsLeds(byte panelNum, ScannerPortType scannerPortType, byte numOfPanelPorts, int numOfCycles)
        {
            // Blinks each port LED in turn and checks after every switch that the panel still
            // reports the same hardware type, failing on the first mismatch or failed LED write;
            // panelNum is used as given.
            if (!ScannerProxy.IsInFactoryMode)
            {
                Log.Instance.WriteLine("Console is accessing hardware while not in factory mode", Log.Severity.Error);
            }

            try
            {
                if (scannerPortType == ScannerPortType.PP)
                {
                    bool temp = false;

                    // Selects the panel before querying it, so the port LED calls below address
                    // this panel.
                    if (!scanner.HardwareState.selectPpPanel(panelNum))
                    {
                        return false;
                    }

                    // Both the query itself failing and the panel being reported absent give
                    // false.
                    if (!scanner.HardwareState.isPannelConnected(ScannerPortType.PP, panelNum, out temp))
                    {
                        return false;
                    }

                    // Couldn't deside what to do when there's no panel so
                    if (!temp)
                        return false;

                    PanelHWType panelType;

                    PanelID id;
                    PanelInfo panelInfo;

                    // Making sure the panel is initialized
                    if (!scanner.HardwareState.getPpPanelPanelID(out id) ||
                        !scanner.HardwareState.getPpPanelPanelInfo(out panelInfo))
                    {
                        return false;
                    }

                    // Baseline hardware type taken once before blinking; each later reading is
                    // compared with it.
                    PanelHWType ppPanelType = Panel.CalculateHWType(panelInfo, scannerPortType.ToString(), panelNum);

                    // Timing: each port stays lit for at least 200 ms, so if a panel had 24 ports,
                    // 3 cycles would take at least 24 × 3 × 0.2 = 14.4 s plus hardware time.
                    for (int test1 = 0; test1 < numOfCycles; test1++)
                    {
                        for (byte i = 0; i < numOfPanelPorts; i++)
                        {
                            // turn on for port i
                            if (!scanner.HardwareState.setPpPortLed(i, LedState.on))
                            {
                                // turn off for port i
                                System.Threading.Thread.Sleep(3000);
                                // After a failed switch-on the code waits 3 s, then still tries to
                                // switch the port off before returning false.
                                scanner.HardwareState.setPpPortLed(i, LedState.off);
                                
                                return false;
                            }

                            // Panel info is read fresh after every LED change; a different
                            // computed hardware type ends the test.
                            scanner.HardwareState.getPannelInfo(scannerPortType, panelNum, out panelInfo);
                            panelType = Panel.CalculateHWType(panelInfo, scannerPortType.ToString(), panelNum);
                            if (ppPanelType != panelType)
                            {
                                System.Threading.Thread.Sleep(3000);
                                scanner.HardwareState.setPpPortLed(i, LedState.off);
                                return false;
                            }

                            // sleep for 0.2 second
                            System.Threading.Thread.Sleep(200);

                            // turn off for port i
                            if (!scanner.HardwareState.setPpPortLed(i, LedState.off))
                            {
                                // The port has just failed to switch off, so only the 3 s wait
                                // precedes the false return.
                                System.Threading.Thread.Sleep(3000); 
                                return false;
                            }

                            scanner.HardwareState.getPannelInfo(scannerPortType, panelNum, out panelInfo);
                            panelType = Panel.CalculateHWType(panelInfo, scannerPortType.ToString(), panelNum);
                            if (ppPanelType != panelType)
                            {
                                System.Threading.Thread.Sleep(3000); 
                                return false;
                            }
                        }
                    }

                    // Reached only after every port in every cycle passed both checks; numOfCycles
                    // of 0 returns true without touching any LED.
                    return true;
                }
                else
                {
                    // CC branch: the same sequence as above using selectCcPanel, the CC panel ID
                    // and info, and setCcPortLed.
                    bool temp = false;

                    if (!scanner.HardwareState.selectCcPanel(panelNum))
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.isPannelConnected(ScannerPortType.CC, panelNum, out temp))
                    {
                        return false;
                    }

                    // Couldn't deside what to do when there's no panel so
                    if (!temp)
                        return false;

                    PanelHWType panelType;

                    PanelID id;
                    PanelInfo panelInfo;

                    // Making sure the panel is initialized
                    if (!scanner.HardwareState.getCcPanelPanelID(out id) ||
                        !scanner.HardwareState.getCcPanelPanelInfo(out panelInfo))
                    {
                        return false;
                    }

                    // Baseline hardware type for the CC comparisons.
                    PanelHWType ccPanelType = Panel.CalculateHWType(panelInfo, scannerPortType.ToString(), panelNum);

                    for (int test1 = 0; test1 < numOfCycles; test1++)
                    {
                        for (byte i = 0; i < numOfPanelPorts; i++)
                        {
                            // turn on for port i
                            if (!scanner.HardwareState.setCcPortLed(i, LedState.on))
                            {
                                // turn off for port i
                                System.Threading.Thread.Sleep(3000);
                                scanner.HardwareState.setCcPortLed(i, LedState.off);
                                
                                return false;
                            }

                            scanner.HardwareState.getPannelInfo(scannerPortType, panelNum, out panelInfo);
                            panelType = Panel.CalculateHWType(panelInfo, scannerPortType.ToString(), panelNum);
                            if (ccPanelType != panelType)
                            {
                                System.Threading.Thread.Sleep(3000);
                                scanner.HardwareState.setCcPortLed(i, LedState.off);
                                
                                return false;
                            }

                            // sleep for 0.2 second
                            System.Threading.Thread.Sleep(200);

                            // turn off for port i
                            if (!scanner.HardwareState.setCcPortLed(i, LedState.off))
                            {
                                System.Threading.Thread.Sleep(3000);
                                return false;
                            }

                            scanner.HardwareState.getPannelInfo(scannerPortType, panelNum, out panelInfo);
                            panelType = Panel.CalculateHWType(panelInfo, scannerPortType.ToString(), panelNum);
                            if (ccPanelType != panelType)
                            {
                                System.Threading.Thread.Sleep(3000);
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestPanelPortsLeds , Error:" + error.Message, Log.Severity.Trace);
                }

                // On an exception port 0 is switched off on both sides, whichever side was under
                // test; an exception from these calls leaves the method.
                scanner.HardwareState.setCcPortLed(0, LedState.off);
                scanner.HardwareState.setPpPortLed(0, LedState.off);
                return false;
            }
        }

        #endregion

        #region Misc init functions
        /// <summary>
        /// Sets the scanner into QuickNewInstallaion state.
        /// </summary>
        /// <returns>True if the process has started successfully; false otherwise.</returns>
        public static bool RestoreToDefault()
        {
            // The three flags are passed to StartupManager unchanged; the result reports whether
            // the restore-and-restart was started.
            return StartupManager.Instance.RestoreToDefaultAndRestart(true, false, true);
        }

    #endregion

        #region Button Test
        public static bool ExecuteButtonTest(int buttonNum)
        {
            // Blocks the calling thread with no timeout until LCDController signals
            // ButtonsTestFinishedEvent, then returns its result.
            LCDController.Instance.SetButtonsTestParameters(buttonNum, true);

            LCDController.Instance.ButtonsTestFinishedEvent.WaitOne();

            return LCDController.Instance.GetButtonsTestResults();
        }
        public static bool GetButtonTestForEverResults(int buttonNum)
        {
            // Waits at most 5 s (5 × 1000 ms) for results; the false argument is WaitOne's
            // exitContext flag. A timeout returns false, the same as a failed button.
            if (LCDController.Instance.ButtonsTestResultsReadyEvent.WaitOne(5 * 1000, false))
            {
                // buttonNum is 1-based: button 1 reads ButtonTestResults[0].
                return LCDController.Instance.ButtonTestResults[buttonNum - 1];
            }

            return false;
        }

        public static bool ExecuteButtonTestForEver(int buttonNum, int startParam)
        {
            // Only startParam 1 starts the endless test; every other value, including 0 and 2,
            // signals the stop event.
            if (startParam == 1)
            {
                // The button number is stored before the start event is set, so whoever waits on
                // that event can read it once signalled.
                LCDController.Instance.ButtonToTest = buttonNum;
                LCDController.Instance.StartButtonsTestForEverEvent.Set();
            }
            else
            {
                LCDController.Instance.StopButtonsTestForEverEvent.Set();
            }

            return true;
        }

        public static bool QuickNewInstallation()
        {
            // Always returns true; the result of the state change is not reported.
            StartupManager.Instance.ChangeScannerStartupStateAndRestart(StartupManager.StartupState.QuickNewInstallation, true, true, true);

            return true;
        }
        #endregion

        public static bool ExecuteLcdTest(int startParam)
        {
            // 1 starts the LCD production test; any other value passes false.
            bool start = (startParam == 1);

            LCDController.Instance.SetLcdProductionTestParameters(start, true);

            // Blocks with no timeout until the LCD controller signals completion, whether starting
            // or stopping.
            LCDController.Instance.ProductionTestFinishedEvent.WaitOne();

            return LCDController.Instance.GetLcdProductionTestResults();
        }

        /// <summary>
        /// Static LED state saved when the status LED test starts, shared by all callers and
        /// restored by the stop call.
        /// </summary>
        static ScannerState _oldScannerLedsState = ScannerState.Off;

        public static bool ExecuteStatusLedTest(int startParam)
        {
            if (startParam == 1)
            {
                // Records the current state so the stop call can restore it.
                _oldScannerLedsState = LEDsController.Instance.NewScannerState;
                LEDsController.Instance.NewScannerState = ScannerState.StatusLedsTest;
            }
            else
            {
                // Restores only if the test state is still active, so a state set by another part
                // of the program in the meantime is kept.
                if (LEDsController.Instance.NewScannerState == ScannerState.StatusLedsTest)
                    LEDsController.Instance.NewScannerState = _oldScannerLedsState;
            }

            return true;
        }

        /// <summary>
        /// Perform Image Update.
        /// </summary>
        public bool UpdateImage(string filename)
        {
            // Delegates to ImageUpdateManager with the file name as given and returns its result.
            return ImageUpdateManager.UpdateImage(filename);
        }

        /// <summary>
        /// Gets PP or CC panel HW and FW Version  
        /// </summary>
        public bool GetPanelFwAndHwVersion(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            try
            {
                // inputParameters[0] is the port type and [1] a 1-based panel number, so input 1
                // selects panel 0.
                byte type = (byte)inputParameters[0].Value;
                byte panel = (byte)((byte)inputParameters[1].Value - 1);
                bool isconnected = false;
                PanelInfo panelInfo = new PanelInfo();
                string hardwareVersion = "";
                string softwareVersion = "";

                scanner.HardwareState.isPannelConnected((ScannerPortType)type, panel, out isconnected);
                // Versions are read only when isconnected comes back true; otherwise both outputs
                // are empty strings and the method still returns true.
                if (isconnected == true)
                {
                    scanner.HardwareState.getPannelInfo((ScannerPortType)type, panel, out panelInfo);
                    softwareVersion = Panel.GetDecoratedSoftwareVersion(panelInfo.softwareVersion);
                    hardwareVersion = Panel.GetDecoratedHardwareVersion(panelInfo.hardwareVersion);
                }

                // outputParameters must already hold at least two entries; the method writes into
                // them rather than adding.
                outputParameters[0].Value = softwareVersion;
                outputParameters[1].Value = hardwareVersion;
                return true;
            }
            catch (Exception error)
            {
                // Communication Error has occurred :
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in GetPanelFwAndHwVersion (Console) , Error:" + error.Message, Log.Severity.Warning);
                }

                return false;
            }
        }
        /// <summary>
        /// Sets default state for all panels and led 
        /// </summary>
        public bool SetDefaultState(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Turns off the PP and CC panel and port LEDs, initialises both panels at index 0,
            // optionally closes them, and reports through outputParameters[0]: 0 while running or
            // after any failure, 1 only when every step succeeded. resetAfterFinish comes from
            // inputParameters[0], and only the value 1 closes the panels.
            try
            {
                // Step 1
                byte resetAfterFinish = (byte)inputParameters[0].Value;

                // Step 2
                outputParameters[0].Value = (short)0;

                // Step 3
                if (!scanner.HardwareState.setPanelLed(false, (ScannerPortType)ScannerPortType.PP, 0))
                {
                    return false;
                }

                // Step 4
                if (!scanner.HardwareState.setPortLed(false, (ScannerPortType)ScannerPortType.PP, 0, 0))
                {
                    return false;
                }

                if (!scanner.HardwareState.setPanelLed(false, (ScannerPortType)ScannerPortType.CC, 0))
                {
                    return false;
                }

                if (!scanner.HardwareState.setPortLed(false, (ScannerPortType)ScannerPortType.CC, 0, 0))
                {
                    return false;
                }

                // Step 5
                if (!scanner.HardwareState.initializePanel(ScannerPortType.PP, 0))
                {
                    return false;
                }

                if (!scanner.HardwareState.initializePanel(ScannerPortType.CC, 0))
                {
                    return false;
                }

                // Step 6
                if (resetAfterFinish == 1)
                {
                    // Closing comes last, after initialisation, and a failure on the PP side skips
                    // closing CC.
                    if (!scanner.HardwareState.closePpPanel())
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.closeCcPanel())
                    {
                        return false;
                    }
                }

                // Step 7
                outputParameters[0].Value = (short)1;

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in SetDefaultState (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

		/// <summary>
		/// This function initialize the panel to send the Iap Command and check if the Panel is Alive.
		/// </summary>
		/// <param name="inputParameters"></param>
		/// <param name="outputParameters"></param>
		/// <returns></returns>
        public bool CheckPanelAlive(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Reports through outputParameters[0] whether panel 0 of the given type answers its
            // IAP check and then its connection query; 1 means both passed.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                outputParameters[0].Value = (short)0;

                Log.Instance.WriteLine(string.Format("CheckPanelAlive - verify IAP"), Log.Severity.Trace);

                // Step 3
                if (((!scanner.HardwareState.AreAlivePanelIAP((ScannerPortType)type, 0)) && (!scanner.HardwareState.AreAlivePanelIAP((ScannerPortType)type, 0)))
                    && (!scanner.HardwareState.AreAlivePanelIAP((ScannerPortType)type, 0)))
                {
                    // The && chain stops at the first true, so AreAlivePanelIAP is tried at most
                    // three times; only three failures in a row reach this line.
                    outputParameters[0].Value = (short)0;
                    return false;
                }

                Log.Instance.WriteLine(string.Format("CheckPanelAlive - verify main"), Log.Severity.Trace);

                // Step 4
                bool isconnected = false;
                // This step fails only when the query call itself returns false.
                if (!scanner.HardwareState.isPannelConnected((ScannerPortType)type, 0, out isconnected))
                {
                    outputParameters[0].Value = (short)0;
                    return false;
                }

                // step 5
                outputParameters[0].Value = (short)1;
                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in CheckPanelAlive (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the Channel test state 
        /// </summary>
        public bool SetChannelStateTest(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Prepares a channel resistor test on panel 0: the scanner gets a mode chosen by port
            // type, the panel is selected, and the panel is set to OutletResistorTest for either
            // type. outputParameters[0] goes from 0 to 1 only if all steps pass.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                outputParameters[0].Value = (short)0;

                // Step 3
                TestMode testMode = TestMode.InvalidMode;
                // Unknown types fail here, before any hardware call.
                if (!GetChannelTestModeBasedOnType(type, out testMode))
                {
                    return false;
                }

                // Step 4
                if (!scanner.HardwareState.setScanner(
                    testMode,
                    PoeMode.Default))
                {
                    return false;
                }

                // Step 5
                if (!scanner.HardwareState.selectPanel(
                    (ScannerPortType)type,
                    0))
                {
                    return false;
                }

                // Step 6
                if (!scanner.HardwareState.setPanel(
                    (ScannerPortType)type,
                    TestMode.OutletResistorTest))
                {
                    return false;
                }

                // Step 7
                outputParameters[0].Value = (short)1;

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in SetChannelStateTest (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

	    /// <summary>
		/// This function return channel test mode based on channel type
	    /// </summary>
	    private bool GetChannelTestModeBasedOnType(byte type, out TestMode testMode)
	    {
		    // Maps PP to OutletResistorTest and CC to SwitchResistorTest; any other byte leaves
		    // InvalidMode and returns false.
		    testMode = TestMode.InvalidMode;

            switch ((ScannerPortType)type)
            {
                case ScannerPortType.PP:
                    testMode = TestMode.OutletResistorTest;
                    break;
                case ScannerPortType.CC:
                    testMode = TestMode.SwitchResistorTest;
                    break;
                default:
				    {
					    return false;
				    }
            }

		    return true;
	    }    

        /// <summary>
        /// Tests the channel State
        /// </summary>
        public bool TestChannelState(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Reads a result and an ADC value for each port of panel 0 of the given type. It sets
            // no test mode itself, so the scanner and panel must already be configured, as
            // SetChannelStateTest does.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                TestResult testResult = TestResult.UndefState;
                int ADC = -1;
                // Output layout: entries 0 to P - 1 hold TestResult codes and P to 2P - 1 the ADC
                // readings, where P is DEFAULT_NUMBER_OF_PORTS; presetting both halves leaves
                // UndefState and -1 for ports not reached, and the list needs at least 2P entries.
                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    outputParameters[i].Value = (int)testResult;
                }

                for (int i = Panel.DEFAULT_NUMBER_OF_PORTS; i < Panel.DEFAULT_NUMBER_OF_PORTS*2; i++)
                {
                    outputParameters[i].Value = -1;
                }

                // Step 3
                bool isconnected = false;
                if (!scanner.HardwareState.isPannelConnected((ScannerPortType)type, 0, out isconnected))
                {
                    return false;
                }

                if (!isconnected)
                {
                    return false;
                }

                // Step 4..12
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    // Each port is selected on its own before its result is read, so results
                    // arrive in port order.
                    if (!scanner.HardwareState.selectPanelPort(
                        (ScannerPortType)type,
                        i))
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.getPanelResult(
                        (ScannerPortType)type,
                        out testResult,
                        out ADC))
                    {
                        return false;
                    }

                    outputParameters[i].Value = (int)testResult;

                    // Port i's ADC lands at i + P; if P were 24, port 3 would write entries 3 and
                    // 27.
                    outputParameters[i + Panel.DEFAULT_NUMBER_OF_PORTS].Value = (int)ADC;
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestChannelState (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// Tests the P2P
        /// </summary>
        public bool TestP2P(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Runs a point-to-point test on panel 0 in port pairs: the scanner goes into the
            // type's resistor mode, the panel into P2PTest, and each pair (0,1), (2,3) and so on
            // is read once.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                TestResult testResult = TestResult.UndefState;
                int ADC = -1;

                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    outputParameters[i].Value = (int)testResult;
                }

                for (int i = Panel.DEFAULT_NUMBER_OF_PORTS; i < Panel.DEFAULT_NUMBER_OF_PORTS * 2; i++)
                {
                    outputParameters[i].Value = -1;
                }

                // Step 3..5
                TestMode testMode = TestMode.InvalidMode;
                // Uses the same PP/CC mapping to resistor-test modes as the channel test.
                if (!GetP2PTestModeBasedOnType(type, out testMode))
                {
                    return false;
                }

                if (!scanner.HardwareState.setScanner(
                    testMode,
                    PoeMode.Default))
                {
                    return false;
                }

                if (!scanner.HardwareState.selectPanel(
                   (ScannerPortType)type,
                   0))
                {
                    return false;
                }

                if (!scanner.HardwareState.setPanel(
                    (ScannerPortType)type,
                    TestMode.P2PTest))
                {
                    return false;
                }

                // Step 6
                bool isconnected = false;
                if (!scanner.HardwareState.isPannelConnected((ScannerPortType)type, 0, out isconnected))
                {
                    return false;
                }
                if (!isconnected)
                {
                    return false;
                }

                // Steps by two; one reading covers both ports of a pair, so its result and ADC are
                // written to both entries. If P were 24 there would be 12 readings.
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i = (byte)(i + 2))
                {
                    if (!scanner.HardwareState.selectPanelPorts(
                        (ScannerPortType)type,
                        i,
                        (byte)(i + 1),
                        PairType.Both))
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.getPanelP2P(
                    (ScannerPortType)type,
                    out testResult,
                    out ADC))
                    {
                        return false;
                    }

                    outputParameters[i].Value = (int)testResult;
                    
                    outputParameters[i + 1].Value = (int)testResult;

                    outputParameters[i + Panel.DEFAULT_NUMBER_OF_PORTS].Value = (int)ADC;

                    outputParameters[i + 1 + Panel.DEFAULT_NUMBER_OF_PORTS].Value = (int)ADC;
                }

			    return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestP2P (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

		/// <summary>
		/// This function return P2P test mode based on Panel type.
		/// </summary>
        private bool GetP2PTestModeBasedOnType(byte type, out TestMode testMode)
        {
			// Same mapping as GetChannelTestModeBasedOnType: PP to OutletResistorTest, CC to
			// SwitchResistorTest, anything else false.
			testMode = TestMode.InvalidMode;

            switch ((ScannerPortType)type)
            {
                case ScannerPortType.PP:
                    testMode = TestMode.OutletResistorTest;
                    break;
                case ScannerPortType.CC:
                    testMode = TestMode.SwitchResistorTest;
                    break;
                default:
                    {
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Tests the port use
        /// </summary>
        public bool TestPortUse(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Runs the port-use test on panel 0; a failed hardware test becomes Disconnected for
            // every port rather than a false return, so only an exception yields false.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                TestResult[] testResults = new TestResult[Panel.DEFAULT_NUMBER_OF_PORTS];

                // Step 3
                if (!scanner.HardwareState.testPortUseType1(
                    (ScannerPortType)type,
                    0,
                    testResults))
                {
                    for(int i=0; i<Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    {
                        testResults[i] = TestResult.Disconnected;
                    }               
                }

                // Step 4
                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    // Results are stored as short here, whereas the other production tests store
                    // int values.
                    outputParameters[i].Value = (short)testResults[i];
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestPortUse (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// Tests the inductor and ADC
        /// </summary>
        public bool TestInductorAndADC(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Like TestInductor but also reads the scanner ADC for each port; the ADC is enabled
            // for the loop and disabled in finally on every exit, including early returns before
            // it was enabled.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                TestResult testResult = TestResult.UndefState;

                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    outputParameters[i].Value = (int)testResult;
                }

                for (int i = Panel.DEFAULT_NUMBER_OF_PORTS; i < Panel.DEFAULT_NUMBER_OF_PORTS * 2; i++)
                {
                    outputParameters[i].Value = -1;
                }

                // Step 3..5
                TestMode testMode = TestMode.InvalidMode;
                // PP maps to OutletInductionTest and CC to SwitchInductionTest; the same mode is
                // given to both scanner and panel.
                if (!GetInductorTestModeBasedOnType(type, out testMode))
                {
                    return false;
                }

                if (!scanner.HardwareState.setScanner(
                    testMode,
                    PoeMode.Default))
                {
                    return false;
                }

                if (!scanner.HardwareState.selectPanel(
                    (ScannerPortType)type,
                    0))
                {
                    return false;
                }

                if (!scanner.HardwareState.setPanel(
                    (ScannerPortType)type,
                    testMode))
                {
                    return false;
                }

                // Step 6
                bool isconnected = false;
                if (!scanner.HardwareState.isPannelConnected((ScannerPortType)type, 0, out isconnected))
                {
                    return false;
                }

                if (!isconnected)
                {
                    return false;
                }

                // Step 7
                I2CController.Instance.EnableScanerADC(true);

                // Step 8..17
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    // Only the first port of the pair is used; 0xff marks the second as unused and
                    // TypeB is fixed.
                    if (!scanner.HardwareState.selectPanelPorts(
                        (ScannerPortType)type,
                        i,
                        0xff, // not in use,
                        PairType.TypeB))
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.getScanner(
                        out testResult))
                    {
                        return false;
                    }

                    // Requests an ADC reading, then waits without a timeout on ADCReadIsReadyEvent
                    // before reading ADCValue into the second half.
                    if (!ScannerADCController.Instance.RequestADCCheck())
                    {
                        return false;
                    }

                    // Wait for next interval ADC read 
                    ScannerADCController.ADCReadIsReadyEvent.WaitOne();

                    // Get number_of_readings from ADC Register
                    outputParameters[i + Panel.DEFAULT_NUMBER_OF_PORTS].Value = ScannerADCController.Instance.ADCValue;

                    outputParameters[i].Value = (int)testResult;
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestInductorAndADC (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
            finally
            {
                //Step 18
                I2CController.Instance.EnableScanerADC(false);
            }
        }

        /// <summary>
        /// Tests the inductor 
        /// </summary>
        public bool TestInductor(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Same setup and port loop as TestInductorAndADC without the ADC: only TestResult
            // codes are written, to entries 0 to P - 1, and the ADC half of outputParameters is
            // not touched.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                TestResult testResult = TestResult.UndefState;

                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    outputParameters[i].Value = (int)testResult;
                }

                // Step 3..5
                TestMode testMode = TestMode.InvalidMode;
                if (!GetInductorTestModeBasedOnType(type, out testMode))
                {
                    return false;
                }

                if (!scanner.HardwareState.setScanner(
                   testMode,
                   PoeMode.Default))
                {
                    return false;
                }

                if (!scanner.HardwareState.selectPanel(
                   (ScannerPortType)type,
                   0))
                {
                    return false;
                }

                if (!scanner.HardwareState.setPanel(
                    (ScannerPortType)type,
                    testMode))
                {
                    return false;
                }

                // Step 6
                bool isconnected = false;
                if (!scanner.HardwareState.isPannelConnected((ScannerPortType)type, 0, out isconnected))
                {
                    return false;
                }

                if (!isconnected)
                {
                    return false;
                }

                // Step 7..16
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    if (!scanner.HardwareState.selectPanelPorts(
                        (ScannerPortType)type,
                        i,
                        0xff, // not in use
                        PairType.TypeB))
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.getScanner(
                        out testResult))
                    {
                        return false;
                    }

                    outputParameters[i].Value = (int)testResult;
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestInductor (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// This function return inductor test mode based panel type
        /// </summary>
        private bool GetInductorTestModeBasedOnType(byte type, out TestMode testMode)
        {
            // PP to OutletInductionTest, CC to SwitchInductionTest, other types false with
            // InvalidMode.
            testMode = TestMode.InvalidMode;

            switch ((ScannerPortType)type)
            {
                case ScannerPortType.PP:
                    testMode = TestMode.OutletInductionTest;
                    break;
                case ScannerPortType.CC:
                    testMode = TestMode.SwitchInductionTest;
                    break;
                default:
                    {
                        return false;
                    }
            }

            return true;
        }

        /// <summary>
        /// Tests the PC P2P 
        /// </summary>
        public bool TestPcP2p(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Tests patch cords between PP panel 0 and CC panel 0 in port pairs; poeMode doubles
            // as the PairType for every port selection and as the selector of the TestSubModes,
            // and panelType decides which side takes the reading.
            try
            {
                // Step 1
                byte poeMode = (byte)inputParameters[1].Value; // 1 = normal, 2 = POE+

                byte panelType = (byte)inputParameters[0].Value;
                byte reversedPC = (byte)inputParameters[2].Value; // 0 = Stright, 1 = Cross
                byte activeSink = (byte)inputParameters[3].Value; // 1 for Re-route

                // Step 2
                TestResult testResult = TestResult.UndefState;
                int ADC = -1;

                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    outputParameters[i].Value = (int)testResult;
                }

                for (int i = Panel.DEFAULT_NUMBER_OF_PORTS; i < Panel.DEFAULT_NUMBER_OF_PORTS * 2; i++)
                {
                    outputParameters[i].Value = -1;
                }

                // Step 3
                if (reversedPC == 1)
                {
                    // The scanner mode follows the cord direction; the PoE mode is cast from the
                    // input byte unchecked.
                    if (!scanner.HardwareState.setScanner(
                    TestMode.ReversedPatchCordTest,
                   (PoeMode)poeMode))
                    {
                        return false;
                    }
                }
                else if (reversedPC == 0)
                {
                    if (!scanner.HardwareState.setScanner(
                    TestMode.PatchCordTest,
                   (PoeMode)poeMode))
                    {
                        return false;
                    }
                }
                else
                {
                    // A reversedPC value other than 0 or 1 ends the test here, before any panel is
                    // selected.
                    return false;
                }

                // Step 4
                if (!scanner.HardwareState.selectPpPanel(0))
                {
                    return false;
                }

                // Step 5
                if (!scanner.HardwareState.selectCcPanel(0))
                {
                    return false;
                }

                // Step 6..8
                TestSubMode ppSubMode = TestSubMode.Default;
                TestSubMode ccSubMode = TestSubMode.Default;
                // poeMode is the pcType argument here, so a PoE value other than 1 or 2 fails even
                // though setScanner above has already accepted it.
                if (!InitSubModesBasedOnReversedPcAndPcType(
                    reversedPC,
                    poeMode,
                    ref ppSubMode,
                    ref ccSubMode))
                {
                    return false;
                }

                // Both panels stay in PatchCordTest; only the sub-modes differ with cord
                // direction.
                if (!scanner.HardwareState.setPpPanel2(
                    TestMode.PatchCordTest,
                    ppSubMode))
                {
                    return false;
                }

                if (!scanner.HardwareState.setCcPanel2(
                    TestMode.PatchCordTest,
                    ccSubMode))
                {
                    return false;
                }

                // Step 9
                bool isconnected = false;
                if (!scanner.HardwareState.isPannelConnected(
                    ScannerPortType.CC,
                    0,
                    out isconnected))
                {
                    return false;
                }

                if (!isconnected)
                {
                    return false;
                }

                // Step 10
                if (!scanner.HardwareState.isPannelConnected(
                    ScannerPortType.PP,
                    0,
                    out isconnected))
                {
                    return false;
                }

                if (!isconnected)
                {
                    return false;
                }

                // Step 11..20
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i = (byte)(i + 2))
                {
                    // Pairs starting at ports 0 to 10 are read as the low panel and those from 12
                    // up as the high panel.
                    bool isHighPanel = true;

                    // This is the way to determine whether this is high or low panel, as stated in PR #801
                    if (i < 12)
                    {
                        isHighPanel = false;
                    }

                    byte ccPort = i;
                    // activeSink 1 keeps the pair in order and any other value swaps it: for i = 4
                    // the paired ports are (4, 5) with activeSink 1 and (5, 4) otherwise.
                    byte ppPort1 = (activeSink == 1) ? i : (byte)(i + 1);
                    byte ppPort2 = (activeSink == 1) ? (byte)(i + 1) : i;

                    switch ((ScannerPortType)panelType)
                    {
                        // Testing PP: the single port i is selected on CC and the pair on PP, then
                        // the PP PC P2P reading is taken.
                        case ScannerPortType.PP:
                            if (!scanner.HardwareState.selectPanelPorts(
                                ScannerPortType.CC,
                                ccPort,
                                0xff, // not in use
                                (PairType)poeMode))
                            {
                                return false;
                            }
                            if (!scanner.HardwareState.selectPanelPorts(
                                ScannerPortType.PP,
                                ppPort1,
                                ppPort2,
                                (PairType)poeMode))
                            {
                                return false;
                            }
                            if (!scanner.HardwareState.getPpPanelPCP2P(
                               out testResult,
                               isHighPanel,
                               out ADC))
                            {
                                return false;
                            }
                            break;
                        // Testing CC: the roles swap, the single port goes to PP and the pair to
                        // CC; ccPort and ppPort1/2 keep their names though they now address the
                        // other side.
                        case ScannerPortType.CC:
                            if (!scanner.HardwareState.selectPanelPorts(
                                ScannerPortType.PP,
                                ccPort,
                                0xff, // not in use
                                (PairType)poeMode))
                            {
                                return false;
                            }
                            if (!scanner.HardwareState.selectPanelPorts(
                                ScannerPortType.CC,
                                ppPort1,
                                ppPort2,
                                (PairType)poeMode))
                            {
                                return false;
                            }
                            if (!scanner.HardwareState.getCcPanelPCP2P(
                              out testResult,
                              isHighPanel,
                              out ADC))
                            {
                                return false;
                            }
                            break;
                        default:
                            // An unknown panel type fails on the first pair, after the scanner and
                            // panels have already been set up.
                            return false;
                    }

                    // One reading per pair is copied to both ports' entries, and the ADC likewise
                    // into the second half.
                    outputParameters[i].Value = (int)testResult;

                    outputParameters[i + 1].Value = (int)testResult;

                    outputParameters[i + Panel.DEFAULT_NUMBER_OF_PORTS].Value = (int)ADC;

                    outputParameters[i + 1 + Panel.DEFAULT_NUMBER_OF_PORTS].Value = (int)ADC;
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestPcP2p (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// This function set test submodes based on message parameters
        /// </summary>
        private bool InitSubModesBasedOnReversedPcAndPcType(byte reversedPC, byte pcType, ref TestSubMode ppSubMode, ref TestSubMode ccSubMode)
        {
            // Direction and PoE decide which side gets the P2P sub-mode: reversed cords put it on
            // PP, straight cords on CC; pcType 1 uses the TypeA pair and 2 the TypeB pair. For
            // example reversed with pcType 2 gives PP TypeBPairP2P and CC TypeBPair.
            if (reversedPC == 1 && pcType == 1)
            {
                ppSubMode = TestSubMode.TypeAPairP2P;
                ccSubMode = TestSubMode.TypeAPair;
            }
            else if (reversedPC == 1 && pcType == 2)
            {
                ppSubMode = TestSubMode.TypeBPairP2P;
                ccSubMode = TestSubMode.TypeBPair;
            }
            else if (reversedPC == 0 && pcType == 1)
            {
                ccSubMode = TestSubMode.TypeAPairP2P;
                ppSubMode = TestSubMode.TypeAPair;
            }
            else if (reversedPC == 0 && pcType == 2)
            {
                ccSubMode = TestSubMode.TypeBPairP2P;
                ppSubMode = TestSubMode.TypeBPair;
            }
            else
            {
                // Any other combination fails and leaves both sub-modes as the caller passed them.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests the patching and ADC functionality
        /// </summary>
        public bool TestPatchingAndADC(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Patch-cord test between PP panel 0 and CC panel 0, port by port, with an ADC reading
            // per port; the input byte serves as both PoeMode and PairType.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                TestResult testResult = TestResult.UndefState;

                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    outputParameters[i].Value = (int)testResult;
                }

                for (int i = Panel.DEFAULT_NUMBER_OF_PORTS; i < Panel.DEFAULT_NUMBER_OF_PORTS * 2; i++)
                {
                    outputParameters[i].Value = -1;
                }

                // Step 3
                if (!scanner.HardwareState.setScanner(
                   TestMode.PatchCordTest,
                  (PoeMode)type))
                {
                    return false;
                }

                // Step 4
                if (!scanner.HardwareState.selectPpPanel(0))
                {
                    return false;
                }

                // Step 5
                if (!scanner.HardwareState.setPpPanel(
                    TestMode.PatchCordTest))
                {
                    return false;
                }

                // Step 6
                if (!scanner.HardwareState.selectCcPanel(0))
                {
                    return false;
                }

                // Step 7
                if (!scanner.HardwareState.setCcPanel(
                    TestMode.PatchCordTest))
                {
                    return false;
                }

                // Step 8
                bool isconnected = false;
                // The CC panel is checked before the PP panel; either one missing fails the test.
                if (!scanner.HardwareState.isPannelConnected(ScannerPortType.CC, 0, out isconnected))
                {
                    return false;
                }
                if (!isconnected)
                {
                    return false;
                }
     
                if (!scanner.HardwareState.isPannelConnected(ScannerPortType.PP, 0, out isconnected))
                {
                    return false;
                }
                if (!isconnected)
                {
                    return false;
                }

                // Step 9
                I2CController.Instance.EnableScanerADC(true);
              

                // Step 10..19
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    // The same port index i is selected on both panels, with 0xff marking the
                    // unused second port.
                    if (!scanner.HardwareState.selectPpPorts(
                        i,
                        0xff, // not in use,
                        (PairType)type))
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.selectCcPorts(
                        i,
                        0xff, // not in use,
                        (PairType)type))
                    {
                        return false;
                    }

                    if (i == 0)
                    {
                        // A 500 ms settle time is taken once, before the first reading; later
                        // ports are read right after selection.
                        System.Threading.Thread.Sleep(500);
                    }

                    if (!scanner.HardwareState.getScanner(
                        out testResult))
                    {
                        return false;
                    }


                    // ADC readings follow the same request-then-wait pattern as
                    // TestInductorAndADC.
                    if (!ScannerADCController.Instance.RequestADCCheck())
                    {
                        return false;
                    }

                    // Wait for next interval ADC read 
                    ScannerADCController.ADCReadIsReadyEvent.WaitOne();

                    // Get number_of_readings from ADC Register
                    outputParameters[i + Panel.DEFAULT_NUMBER_OF_PORTS].Value = ScannerADCController.Instance.ADCValue;

                    outputParameters[i].Value = (int)testResult;
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestPatchingAndADC (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
            finally
            {
                // Step 20
                I2CController.Instance.EnableScanerADC(false);
            }
        }

        /// <summary>
        /// Tests the patching
        /// </summary>
        public bool TestPatching(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Same sequence as TestPatchingAndADC without the scanner ADC; only TestResult codes
            // are written and the ADC entries are left untouched.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                TestResult testResult = TestResult.UndefState;

                for (int i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    outputParameters[i].Value = (int)testResult;
                }

                // Step 3
                if (!scanner.HardwareState.setScanner(
                   TestMode.PatchCordTest,
                  (PoeMode)type))
                {
                    return false;
                }

                // Step 4
                if (!scanner.HardwareState.selectPpPanel(0))
                {
                    return false;
                }

                // Step 5
                if (!scanner.HardwareState.setPpPanel(
                    TestMode.PatchCordTest))
                {
                    return false;
                }

                // Step 6
                if (!scanner.HardwareState.selectCcPanel(0))
                {
                    return false;
                }

                // Step 7
                if (!scanner.HardwareState.setCcPanel(
                    TestMode.PatchCordTest))
                {
                    return false;
                }

                // Step 8
                bool isconnected = false;
                if (!scanner.HardwareState.isPannelConnected(ScannerPortType.CC, 0, out isconnected))
                {
                    return false;
                }
                if (!isconnected)
                {
                    return false;
                }

                if (!scanner.HardwareState.isPannelConnected(ScannerPortType.PP, 0, out isconnected))
                {
                    return false;
                }
                if (!isconnected)
                {
                    return false;
                }

                // Step 9..20
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    if (!scanner.HardwareState.selectPpPorts(
                    i,
                    0xff, // not in use,
                    (PairType)type))
                    {
                        return false;
                    }

                    if (!scanner.HardwareState.selectCcPorts(
                    i,
                    0xff, // not in use,
                    (PairType)type))
                    {
                        return false;
                    }

                    if (i == 0)
                    {
                        System.Threading.Thread.Sleep(500);
                    }

                    if (!scanner.HardwareState.getScanner(
                    out testResult))
                    {
                        return false;
                    }

                    outputParameters[i].Value = (int)testResult;
                }

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in TestPatching (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the leds test on
        /// </summary>
        public bool SetLedsTestOn(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // inputParameters[0] selects the panel LEDs to light on panel 0: 0 PP, 1 CC, 2 both,
            // and anything above 2 fails. outputParameters[0] becomes 1 only if every requested
            // LED was set.
            try
            {
                // Step 1
                byte type = (byte)inputParameters[0].Value;

                // Step 2
                outputParameters[0].Value = (short)0;

                // Step 3
                if (type > 2)
                {
                    return false;
                }

                // Step 4 
                if (type == 2 || type == 0)
                {
                    // For type 2, PP is lit first; if it fails, CC is not attempted.
                    if (!scanner.HardwareState.setPanelLed(true, ScannerPortType.PP, 0))
                    {
                        return false;
                    }
                }
                    
                // Step 5
                if (type == 2 || type == 1)
                {
                    if (!scanner.HardwareState.setPanelLed(true, ScannerPortType.CC, 0))
                    {
                        return false;
                    }
                }
                
                // Step 6
                outputParameters[0].Value = (short)1;
              
                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in SetLedsTestOn (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the port led on
        /// </summary>
        public bool SetPortLedOn(List<ConsoleParameter> inputParameters, ref List<ConsoleParameter> outputParameters)
        {
            // Same type coding as SetLedsTestOn, lighting port portNum on panel 0 of the chosen
            // side or sides; portNum is used as given with no range check.
            try
            {
                 // Step 1
                byte type = (byte)inputParameters[0].Value;
                byte portNum = (byte)inputParameters[1].Value;

                // Step 2
                outputParameters[0].Value = (short)0;

                // Step 3
                if (type > 2)
                {
                    return false;
                }

                // Step 4 
                if (type == 2 || type == 0)
                {
                    if (!scanner.HardwareState.setPortLed(true, ScannerPortType.PP, 0, portNum))
                    {
                        return false;
                    }
                }

                // Step 5
                if (type == 2 || type == 1)
                {
                    if (!scanner.HardwareState.setPortLed(true, ScannerPortType.CC, 0, portNum))
                    {
                        return false;
                    }
                }

                // Step 6
                outputParameters[0].Value = (short)1;

                return true;
            }
            catch (Exception error)
            {
                if (error.GetType() != typeof(System.Threading.ThreadAbortException)) // Happens when service is stopped
                {
                    Log.Instance.WriteLine("Error in SetPortLedOn (Console) , Error:" + error.Message, Log.Severity.Warning);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the version string held by LCDController; the literal set first is what the
        /// caller gets if that read throws.
        /// </summary>
        public bool getLcdInfo(Session session, out string lcdSoftwareVersion)
        {
            // Error values :
            lcdSoftwareVersion = "1.2.3";

            try
            {
                lcdSoftwareVersion = LCDController.Instance.LcdFwVersionString;

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getLcdInfo (Console) , Error: " + error.Message, Log.Severity.Error);

                return false;
            }
        }

        /// <summary>
        /// Reads HKLM\SOFTWARE\ImageVersion read-only; when the key is absent OpenSubKey returns
        /// null, the GetValue call throws, and the method logs and returns false with imageVersion
        /// still 0.0.0.
        /// </summary>
        public bool getImageVersion(Session session, out string imageVersion)
        {
            // Error values :
            imageVersion = "0.0.0";

            try
            {
                RegistryKey imageVersionRegistryKey =
        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ImageVersion", false);
                // A Version value stored as a non-string type makes the cast throw and takes the
                // same error path.
                imageVersion = (string)imageVersionRegistryKey.GetValue("Version", "0.0.0");

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getImageVersion (Console) , Error: " + error.Message, Log.Severity.Error);

                return false;
            }
        }
        /// <summary>
        /// Copies GeneralParams.SwVersionString; the literal default remains only if that read
        /// throws.
        /// </summary>
        public bool getScannerSwVersion(Session session, out string scannerSwVersion)
        {
            // Error values :
            scannerSwVersion = "2.0.000";

            try
            {
                scannerSwVersion = GeneralParams.SwVersionString;

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getScannerSwVersion (Console) , Error: " + error.Message, Log.Severity.Error);

                return false;
            }
        }

        /// <summary>
        /// Formats GeneralParams.ScannerLicenseKey, which CreateLicense sets, with Guid.ToString's
        /// default dashed form.
        /// </summary>
        public bool getLicenseGuid(Session session, out string licenseGuid)
        {
            // Error values : 
            licenseGuid = "{00000000-0000-0000-0000-000000000000}";

            try
            {
                licenseGuid = GeneralParams.ScannerLicenseKey.ToString();
                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getLicenseGuid (Console) , Error: " + error.Message, Log.Severity.Error);

                return false;
            }
        }
        /// <summary>
        /// Same pattern as getImageVersion, reading Version from HKLM\SOFTWARE\EbootVersion, which
        /// UpdateEbootVersion writes.
        /// </summary>
        public bool getEbootVersion(Session session, out string ebootVersion)
        {
            // Error values :
            ebootVersion = "0.0";

            try
            {
                RegistryKey EbootVersionRegistryKey =
        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EbootVersion", false);
                ebootVersion = (string)EbootVersionRegistryKey.GetValue("Version", "0.0");

                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in getEbootVersion (Console) , Error: " + error.Message, Log.Severity.Error);

                return false;
            }
        }
        #region License and eboot secured write

        /// <summary>
        /// Writes the license file once and updates GeneralParams. guid must equal a fixed constant
        /// or nothing happens; an existing file returns true with nothing written and GeneralParams
        /// left as it was.
        /// </summary>
        public bool CreateLicense(string guid, string scannerId, string licenseKey)
        {
            try
            {
                if (guid != "<LICENSE_MANAGEMENT_KEY>")
                    return false;

                // URL to System.pbk
                string URL = @"\Mounted Volume\Documents and Settings\System.pbk";

                // If the license file already exist the function returns true
                if (File.Exists(URL))
                    return true;

                // Create license file
                using (FileStream fs = new FileStream(URL, FileMode.Create))
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    // Write scannerId
                    w.Write((short)Convert.ToInt64(scannerId));

                    // Write licenseKey
                    Guid license = new Guid(licenseKey);
                    // The file holds the scanner id as a 16-bit little-endian value followed by
                    // the 16-byte GUID, 18 bytes in all. The id is parsed as a 64-bit number and
                    // truncated, so 70000 is stored as 70000 - 65536 = 4464.
                    w.Write(license.ToByteArray());
                }

                // Set new license guid
                GeneralParams.ScannerLicenseKey = new Guid(licenseKey);

                // Reached after the using blocks have closed the file and GeneralParams holds the
                // new key.
                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch
            {
                // Bare catch: a bad scannerId or licenseKey format and any file error all return
                // false without logging.
                return false;
            }
        }

        public bool UpdateEbootVersion(string ebootVersion)
        {
            try
            {
                // Opened writable; OpenSubKey returns null for a missing key, in which case
                // CreateSubKey makes it, so the first call on a fresh system also succeeds.
                RegistryKey EbootVersionRegistryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EbootVersion", true);
                if (EbootVersionRegistryKey == null)
                {
                    EbootVersionRegistryKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\EbootVersion");
                }

                // Stored as a string, matching the string cast getEbootVersion applies when
                // reading it back.
                EbootVersionRegistryKey.SetValue("Version", ebootVersion);
                return true;
            }
            catch (System.Threading.ThreadAbortException) // Happens when service is stopped
            {
                return false;
            }
            catch (Exception error)
            {
                Log.Instance.WriteLine("Error in UpdateEbootVersion (Console) , Error: " + error.Message, Log.Severity.Error);

                return false;
            }
        }
        #endregion
    }
}
