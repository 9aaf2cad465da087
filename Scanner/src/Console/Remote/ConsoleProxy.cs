/*
 * Serves a remote console over a stream handle that is passed to TypedNetworkStreamImpl. The
 * server socket is opened once by InitServerConnection, and WaitForConnection then returns one
 * ConsoleProxy per accepted client. On that proxy, HandleRequest reads an int method id, checks
 * the session and role when the method needs it, and calls a handler from a static table. Each
 * handler reads its own arguments from the stream and writes its results back, usually ending with
 * an ActionStatus int, and most handlers close the stream in a finally block. The method table,
 * the session list, the unstable-port flag and the two test-thread slots are static, so every
 * proxy and thread shares them. Only the ASP-validity flag has a lock.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Text;
using Scanner.Util;
using Scanner.Hardware;
using System.Threading;
using Scanner.WebService;
using Scanner.Console.Remote;
using Scanner.Algorithm;

namespace Scanner.Console.Remote
{
    /// <summary>
    /// One instance per accepted connection. The instance owns the stream handle, the name of the
    /// method being served and the session found for the role check. Everything else it touches is
    /// static and shared with every other instance, including the dispatch table that each
    /// constructor rebuilds and the list of logged-in sessions.
    /// </summary>
    public class ConsoleProxy
    {
        /// <summary>
        /// HandleRequest sets this from the dispatched entry's GetName() just before it calls the
        /// handler. LogFile compares it with Method names to pick its variant. CheckSession,
        /// PerformConsoleProxyFunction and the parameter helpers put it in their log lines, so it
        /// must be set before any of them runs.
        /// </summary>
        private string _currentFunctionName;
        /// <summary>
        /// ReceiveSession sets this when the client sends a negative session id and clears it at
        /// the start of each lookup. GetPanelInfoForUnstableTest also clears it. In practice it
        /// changes only the GetPanelInfo call that follows the session check on the same request.
        /// Because the field is public and static, a request served on another thread in between
        /// would also see it.
        /// </summary>
        public static bool unstablePortTest = false;
        /// <summary>
        /// Scratch values for GetPanelInfoForUnstableTest, which decodes them from the packed
        /// arguments and sets both back to -1 once the port is recorded. They are static, so they
        /// carry no state from one decode to the next.
        /// </summary>
        private static int threshold = -1;
        private static int portNum = -1;

        /// <summary>
        /// Filled by CheckSession inside HandleRequest, and only for methods whose entry requires a
        /// session. HandleRequest reads it for the role check. The handlers look their session up
        /// again by id and do not use this field.
        /// </summary>
        private Session _currentSession;
        /// <summary>
        /// Maps each Method id to its entry. The field is static, but every constructor call builds
        /// a new dictionary whose delegates are bound to the constructing instance. Whichever proxy
        /// dispatches a request, the handler therefore runs on the most recently constructed proxy
        /// and reads and writes that proxy's stream.
        /// </summary>
        private static Dictionary<Method, ConsoleMethod> _methods;
        /// <summary>
        /// Size of the buffer handed to ReadString. ReadString drops the trailing terminator, so at
        /// most 255 characters come back, and that limit holds for names, passwords, file names,
        /// SQL text and configuration keys alike.
        /// </summary>
        private static readonly int Max_String_Size = 256;
        /// <summary>
        /// Every stored session, shared by all proxies and created once by the static constructor.
        /// Lookups remove an expired entry when they find it, LogIn adds through AddSession, and
        /// LogOut and RestoreToDefault empty the whole list. No lock guards it.
        /// </summary>
        private static List<Session> m_sessions = null;
        /// <summary>
        /// Guards _isValid. Reads and writes go through IsAspValid so that callers on different
        /// threads take turns on the flag.
        /// </summary>
        private static object _isValidLocker = new object();
        private static bool _isValid = true;

        /// <summary>
        /// Handle of this client's stream. WaitForConnection fills it, Close hands it to the stream
        /// implementation by ref, and every Read and Write helper passes it on. While it is
        /// IntPtr.Zero no connection has been accepted yet.
        /// </summary>
        private IntPtr m_stream = IntPtr.Zero;

        /// <summary>
        /// Slot for the single shared ports-test thread. StartPortsTest stops and clears the old
        /// thread before creating a new one, and StopPortsTest does the same without a replacement,
        /// so at most one thread is held here at a time.
        /// </summary>
        private static PortsTestThread _portstest = null;
        /// <summary>
        /// Slot for the back-LED test thread. The ALL, WO and PO variants share it, and each one
        /// stops whatever thread is there before doing anything else, so switching variant ends the
        /// earlier test.
        /// </summary>
        private static ScannerBackPortsTestThread _scannerBackPortsTest = null;
        
        /// <summary>
        /// Size of the buffers allocated before the Fenratia read replies. The buffer is replaced
        /// at once by FenratiaCommand.ToByteArray's result, so the number of bytes sent comes from
        /// that array, not from this constant.
        /// </summary>
        private static int numOfFenratiaCmdBytes = 10;
        /// <summary>
        /// Turns the wire id into a table entry by casting it straight to Method. An id with no
        /// entry is logged and answered with the error entry, so the caller always gets a
        /// ConsoleMethod and never a KeyNotFoundException. The method reads the static table, so a
        /// proxy must have been constructed first, or the lookup throws on a null dictionary.
        /// </summary>
        public static ConsoleMethod GetMethod(int invokeMethod)
        {
            if(_methods.ContainsKey((Method)invokeMethod)){
                return _methods[(Method)invokeMethod];
            }
            Log.Instance.WriteLine("Invalid console method:" + ((Method)invokeMethod).ToString(), Log.Severity.Error);
            return _methods[Method.error];
        }

        #region methods
        /// <summary>
        /// Builds the dispatch table from scratch on every call. Each entry pairs a Method id with
        /// two flags, which HandleRequest reads as CheckSessionRequired and UsesSystemResources,
        /// and with a handler taking the session id and the accessHwAllowed flag. Dictionary.Add
        /// throws ArgumentException on a repeated key, so registering the same Method twice makes
        /// the constructor throw.
        /// </summary>
        private void LoadMethods()
        {
            _methods = new Dictionary<Method, ConsoleMethod>();
            // The error entry is registered without a handler argument. GetMethod returns it for
            // any unknown id, and HandleRequest throws when an entry's CallbackHandler is null, so
            // unknown ids end in HandleRequest's catch, which logs and closes the stream.
            _methods.Add(Method.error, new ConsoleMethod(Method.error, false, false));
            _methods.Add(Method.logIn, new ConsoleMethod(Method.logIn, false, false, LogIn));
            _methods.Add(Method.logOut, new ConsoleMethod(Method.logOut, false, false, LogOut));
            _methods.Add(Method.logFile, new ConsoleMethod(Method.logFile, false, false, LogFile));
            // This line and the next route two more ids to the same LogFile handler as logFile.
            // The handler reads a filter string or a severity int depending on which id was
            // dispatched, so the three variants differ on the wire only in that extra argument.
            _methods.Add(Method.logFile_string, new ConsoleMethod(Method.logFile_string, false, true, LogFile));
            _methods.Add(Method.logFile_sevirity, new ConsoleMethod(Method.logFile_sevirity, false, true, LogFile));
            _methods.Add(Method.resumeLastSavedState, new ConsoleMethod(Method.resumeLastSavedState, false, true, ResumeLastSavedState));
            _methods.Add(Method.resumeScannerFromServerConfiguration, new ConsoleMethod(Method.resumeScannerFromServerConfiguration, false, true, ResumeScannerFromServerConfiguration));
            _methods.Add(Method.recreateDatabase, new ConsoleMethod(Method.recreateDatabase, false, true, RecreateDatabase));
            _methods.Add(Method.newInstallation, new ConsoleMethod(Method.newInstallation, false, true, NewInstallation));
            _methods.Add(Method.setConfigurationParamaters_session_string_string, new ConsoleMethod(Method.setConfigurationParamaters_session_string_string, false, true, SetConfigurationParamaters));
            // Both configuration-read ids share one handler, which does not look at which of the
            // two was sent, so they produce the same pair list.
            _methods.Add(Method.getConfigurationParamaters_session_pairs, new ConsoleMethod(Method.getConfigurationParamaters_session_pairs, false, true, GetConfigurationParameters));
            _methods.Add(Method.getConfigurationParamaters_string_array, new ConsoleMethod(Method.getConfigurationParamaters_string_array, false, true, GetConfigurationParameters));
            _methods.Add(Method.executeNonQuery_session_string_int, new ConsoleMethod(Method.executeNonQuery_session_string_int, false, true, ExecuteNonQuery));
            _methods.Add(Method.executeQuery_string_dataReader, new ConsoleMethod(Method.executeQuery_string_dataReader, false, true, ExecuteQuery));
            _methods.Add(Method.isPannelConnected, new ConsoleMethod(Method.isPannelConnected, true, true, IsPannelConnected));
            _methods.Add(Method.getOutletStatus, new ConsoleMethod(Method.getOutletStatus, true, true, GetOutletStatus));
            _methods.Add(Method.isPatchCordConnectd, new ConsoleMethod(Method.isPatchCordConnectd, true, true, IsPatchCordConnectd));
            _methods.Add(Method.setPanelLed, new ConsoleMethod(Method.setPanelLed, false, true, SetPanelLed));
            _methods.Add(Method.setPortLeds, new ConsoleMethod(Method.setPortLeds, false, true, SetPortLeds));
            _methods.Add(Method.activateScanner, new ConsoleMethod(Method.activateScanner, false, true, ActivateScanner));
            _methods.Add(Method.deactivateScanner, new ConsoleMethod(Method.deactivateScanner, false, true, DeactivateScanner));
            _methods.Add(Method.isScannerCycleFinished, new ConsoleMethod(Method.isScannerCycleFinished, false, true, IsScannerCycleFinished));
            _methods.Add(Method.selectPpPanel, new ConsoleMethod(Method.selectPpPanel, true, true, SelectPpPanel));
            _methods.Add(Method.selectCcPanel, new ConsoleMethod(Method.selectCcPanel, true, true, SelectCcPanel));
            _methods.Add(Method.selectPpPort, new ConsoleMethod(Method.selectPpPort, true, true, SelectPPPorts));
            _methods.Add(Method.selectCcPort, new ConsoleMethod(Method.selectCcPort, true, true, SelectCCPorts));
            _methods.Add(Method.setScanner, new ConsoleMethod(Method.setScanner, true, true, SetScanner));
            _methods.Add(Method.setPpPanel, new ConsoleMethod(Method.setPpPanel, true, true, SetPpPanel));
            _methods.Add(Method.setCcPanel, new ConsoleMethod(Method.setCcPanel, true, true, SetCcPanel));
            _methods.Add(Method.getScanner, new ConsoleMethod(Method.getScanner, true, true, GetScanner));
            _methods.Add(Method.getPpPanel, new ConsoleMethod(Method.getPpPanel, true, true, GetPpPanel));
            _methods.Add(Method.getCcPanel, new ConsoleMethod(Method.getCcPanel, true, true, GetCcPanel));
            _methods.Add(Method.setPpPanelPanelInfo, new ConsoleMethod(Method.setPpPanelPanelInfo, true, true, SetPpPanelPanelInfo));
            _methods.Add(Method.setCcPanelPanelInfo, new ConsoleMethod(Method.setCcPanelPanelInfo, true, true, SetCcPanelPanelInfo));
            _methods.Add(Method.getPpPanelPanelInfo, new ConsoleMethod(Method.getPpPanelPanelInfo, true, true, GetPpPanelPanelInfo));
            _methods.Add(Method.getCcPanelPanelInfo, new ConsoleMethod(Method.getCcPanelPanelInfo, true, true, GetCcPanelPanelInfo));
            _methods.Add(Method.setPpPanelPanelID, new ConsoleMethod(Method.setPpPanelPanelID, true, true, SetPpPanelPanelID));
            _methods.Add(Method.setCcPanelPanelID, new ConsoleMethod(Method.setCcPanelPanelID, true, true, SetCcPanelPanelID));
            _methods.Add(Method.getPpPanelPanelID, new ConsoleMethod(Method.getPpPanelPanelID, true, true, GetPpPanelPanelID));
            _methods.Add(Method.getCcPanelPanelID, new ConsoleMethod(Method.getCcPanelPanelID, true, true, GetCcPanelPanelID));
            _methods.Add(Method.setPpPanelLed, new ConsoleMethod(Method.setPpPanelLed, true, true, SetPpPanelLed));
            _methods.Add(Method.setCcPanelLed, new ConsoleMethod(Method.setCcPanelLed, true, true, SetCcPanelLed));
            _methods.Add(Method.setPpPortLed, new ConsoleMethod(Method.setPpPortLed, true, true, SetPpPortLed));
            _methods.Add(Method.setCcPortLed, new ConsoleMethod(Method.setCcPortLed, true, true, SetCcPortLed));
            _methods.Add(Method.setNetworkParameter_session_string_string, new ConsoleMethod(Method.setNetworkParameter_session_string_string, false, true, SetNetworkParamater));
            _methods.Add(Method.getNetworkParameters_session_pairs, new ConsoleMethod(Method.getNetworkParameters_session_pairs, false, true, GetNetworkParameters));
            // Registered without a handler argument, like error and restartScanner. When
            // HandleRequest finds no callback, a request for one of them goes down the same path
            // as an unknown method.
            _methods.Add(Method.shutdown_scanner, new ConsoleMethod(Method.shutdown_scanner, false, true));
            _methods.Add(Method.updateScannerFirmware, new ConsoleMethod(Method.updateScannerFirmware, false, true, UpdateScannerFirmware));
            _methods.Add(Method.updatePanelsFirmware, new ConsoleMethod(Method.updatePanelsFirmware, false, true, UpdatePanelsFirmware));
            _methods.Add(Method.updatePanelsLcdFirmware, new ConsoleMethod(Method.updatePanelsLcdFirmware, false, true, UpdatePanelsLcdFirmware));
            _methods.Add(Method.getPanelInfo, new ConsoleMethod(Method.getPanelInfo, false, true, GetPanelInfo));
            _methods.Add(Method.clearLog, new ConsoleMethod(Method.clearLog, false, true, ClearLog));
            _methods.Add(Method.startPortsTest, new ConsoleMethod(Method.startPortsTest, true, true, StartPortsTest));
            _methods.Add(Method.stopPortsTest, new ConsoleMethod(Method.stopPortsTest, true, true, StopPortsTest));
            _methods.Add(Method.StartPanelsTest, new ConsoleMethod(Method.StartPanelsTest, true, true, StartPanelsTest));
            _methods.Add(Method.getScannerInfo, new ConsoleMethod(Method.getScannerInfo, false, true, GetScannerInfo));
            _methods.Add(Method.executeScannerCommand, new ConsoleMethod(Method.executeScannerCommand, true, true, ExecuteScannerCommand));
            _methods.Add(Method.executePpCommand, new ConsoleMethod(Method.executePpCommand, true, true, ExecutePpCommand));
            _methods.Add(Method.executeCcCommand, new ConsoleMethod(Method.executeCcCommand, true, true, ExecuteCcCommand));
            _methods.Add(Method.getPpPanelP2P, new ConsoleMethod(Method.getPpPanelP2P, true, true, GetPpPanelP2P));
            _methods.Add(Method.getCcPanelP2P, new ConsoleMethod(Method.getCcPanelP2P, true, true, GetCcPanelP2P));
            _methods.Add(Method.getPpPanelPCP2P, new ConsoleMethod(Method.getPpPanelPCP2P, true, true, GetPpPanelPCP2P));
            _methods.Add(Method.getCcPanelPCP2P, new ConsoleMethod(Method.getCcPanelPCP2P, true, true, GetCcPanelPCP2P));
            _methods.Add(Method.initPpAdc, new ConsoleMethod(Method.initPpAdc, true, true, InitPpAdc));
            _methods.Add(Method.initCcAdc, new ConsoleMethod(Method.initCcAdc, true, true, InitCcAdc));
            _methods.Add(Method.restartScanner, new ConsoleMethod(Method.restartScanner, false, false));
            _methods.Add(Method.startSWUpdate, new ConsoleMethod(Method.startSWUpdate, false, false, StartSWUpdate));
            _methods.Add(Method.restartScannerIfPossible, new ConsoleMethod(Method.restartScannerIfPossible, false, false, RestartScannerIfPossible));
            _methods.Add(Method.executeScannerCommandIAP, new ConsoleMethod(Method.executeScannerCommandIAP, true, true, ExecuteScannerCommandIAP));
            _methods.Add(Method.executePpCommandIAP, new ConsoleMethod(Method.executePpCommandIAP, true, true, ExecutePpCommandIAP));
            _methods.Add(Method.executeCcCommandIAP, new ConsoleMethod(Method.executeCcCommandIAP, true, true, ExecuteCcCommandIAP));
            _methods.Add(Method.FenratiaWriteCCCommand, new ConsoleMethod(Method.FenratiaWriteCCCommand, true, true, FenratiaWriteCCCommand));
            _methods.Add(Method.FenratiaWritePPCommand, new ConsoleMethod(Method.FenratiaWritePPCommand, true, true, FenratiaWritePPCommand));
            _methods.Add(Method.FenratiaReadCCCommand, new ConsoleMethod(Method.FenratiaReadCCCommand, true, true, FenratiaReadCCCommand));
            _methods.Add(Method.FenratiaReadPPCommand, new ConsoleMethod(Method.FenratiaReadPPCommand, true, true, FenratiaReadPPCommand));
            _methods.Add(Method.FenratiaFlushPPCommand, new ConsoleMethod(Method.FenratiaFlushPPCommand, true, true, FenratiaFlushPPCommand));
            _methods.Add(Method.FenratiaFlushCCCommand, new ConsoleMethod(Method.FenratiaFlushCCCommand, true, true, FenratiaFlushCCCommand));
            _methods.Add(Method.renewIp, new ConsoleMethod(Method.renewIp, false, false, RenewIp));
            _methods.Add(Method.testPortUseType1, new ConsoleMethod(Method.testPortUseType1, true, true, TestPortUseType1));
            _methods.Add(Method.testPanelPortsLeds, new ConsoleMethod(Method.testPanelPortsLeds, true, true, TestPanelPortsLeds));
            _methods.Add(Method.executeScenario, new ConsoleMethod(Method.executeScenario, false, true, ExecuteScenario));
            _methods.Add(Method.uploadScenario, new ConsoleMethod(Method.uploadScenario, false, true, UploadScenario));

            _methods.Add(Method.updateLcdFirmware, new ConsoleMethod(Method.updateLcdFirmware, false, true, UpdateLcdFirmware));
            _methods.Add(Method.getLcdInfo, new ConsoleMethod(Method.getLcdInfo, false, true, GetLcdInfo));
            _methods.Add(Method.restoreToDefault, new ConsoleMethod(Method.restoreToDefault, false, false, RestoreToDefault));
            _methods.Add(Method.executeLcdTest, new ConsoleMethod(Method.executeLcdTest, true, false, ExecuteLcdTest));
            _methods.Add(Method.executeButtonTest, new ConsoleMethod(Method.executeButtonTest, true, false, ExecuteButtonTest));
            _methods.Add(Method.executeStatusLedTest, new ConsoleMethod(Method.executeStatusLedTest, true, false, ExecuteStatusLedTest));
            _methods.Add(Method.executeBackLedsTest, new ConsoleMethod(Method.executeBackLedsTest, true, false, ExecuteBackLedsTest));
            _methods.Add(Method.quickNewInstallation, new ConsoleMethod(Method.quickNewInstallation, true, false, QuickNewInstallation));
            _methods.Add(Method.isScannerInFactoryMode, new ConsoleMethod(Method.isScannerInFactoryMode, false, true, IsScannerInFactoryMode));
            _methods.Add(Method.updateImage, new ConsoleMethod(Method.updateImage, false, true,UpdateImage));
            _methods.Add(Method.executeBackWoLedsTest, new ConsoleMethod(Method.executeBackWoLedsTest, true, false, ExecuteBackWoLedsTest));
            _methods.Add(Method.executeBackPowerLedsTest, new ConsoleMethod(Method.executeBackPowerLedsTest, true, false,ExecuteBackPowerLedsTest));
            _methods.Add(Method.executebuttonTestForEver, new ConsoleMethod(Method.executebuttonTestForEver, true, false, ExecuteButtonTestForEver));
            _methods.Add(Method.getImageVersion, new ConsoleMethod(Method.getImageVersion, false, true, GetImageVersion));
            _methods.Add(Method.getScannerSwVersion, new ConsoleMethod(Method.getScannerSwVersion, false, true, GetScannerSwVersion));
            _methods.Add(Method.getLicenseGuid, new ConsoleMethod(Method.getLicenseGuid, false, true, GetLicenseGuid));
            _methods.Add(Method.getButtonTestResults, new ConsoleMethod(Method.getButtonTestResults, true, false, GetButtonTestResults));
            _methods.Add(Method.createLicense, new ConsoleMethod(Method.createLicense, true, true, CreateLicense));
            _methods.Add(Method.getEbootVersion, new ConsoleMethod(Method.getEbootVersion, false, true, GetEbootVersion));
            _methods.Add(Method.updateEbootVersion, new ConsoleMethod(Method.updateEbootVersion, true, true, UpdateEbootVersion));

            // From here on the handlers declare their argument and result layout as
            // ConsoleParameter lists, and PerformConsoleProxyFunction does the reading, the
            // writing and the close.
            _methods.Add(Method.getPanelFwAndHwVersion, new ConsoleMethod(Method.getPanelFwAndHwVersion, true, true, GetPanelFwAndHwVersion));
            _methods.Add(Method.setDefaultState, new ConsoleMethod(Method.setDefaultState, true, true, SetDefaultState));
            _methods.Add(Method.setChannelStateTest, new ConsoleMethod(Method.setChannelStateTest, true, true, SetChannelStateTest));
            _methods.Add(Method.testChannelState, new ConsoleMethod(Method.testChannelState, true, true, TestChannelState));
            _methods.Add(Method.testP2P, new ConsoleMethod(Method.testP2P, true, true, TestP2P));
            _methods.Add(Method.testPortUse, new ConsoleMethod(Method.testPortUse, true, true, TestPortUse));
            _methods.Add(Method.testInductorAndADC, new ConsoleMethod(Method.testInductorAndADC, true, true, TestInductorAndADC));
            _methods.Add(Method.testInductor, new ConsoleMethod(Method.testInductor, true, true, TestInductor));
            _methods.Add(Method.testPcP2p, new ConsoleMethod(Method.testPcP2p, true, true, TestPcP2p));
            _methods.Add(Method.testPatchingAndADC, new ConsoleMethod(Method.testPatchingAndADC, true, true, TestPatchingAndADC));
            _methods.Add(Method.testPatching, new ConsoleMethod(Method.testPatching, true, true, TestPatching));
            _methods.Add(Method.setLedsTestOn, new ConsoleMethod(Method.setLedsTestOn, true, true, SetLedsTestOn));
            _methods.Add(Method.setPortLedOn, new ConsoleMethod(Method.setPortLedOn, true, true, SetPortLedOn));
            _methods.Add(Method.checkPanelAlive, new ConsoleMethod(Method.checkPanelAlive, true, true, CheckPanelAlive));

        }
        #endregion

        /// <summary>
        /// Each construction rebuilds the shared method table with delegates bound to this
        /// instance, so creating a proxy also changes dispatch for proxies that already exist.
        /// </summary>
        public ConsoleProxy()
        {
            m_stream = IntPtr.Zero;
            LoadMethods();
        }

        /// <summary>
        /// Runs once per process, before the first use of the class, so the session list outlives
        /// every proxy and every connection.
        /// </summary>
        static ConsoleProxy()
        {
            m_sessions = new List<Session>();
        }

        #region public network functions
        /// <summary>
        /// Opens the listening socket before any client is accepted. The host string is sent as
        /// ASCII bytes followed by a zero byte; for example, a 9-character host becomes a 10-byte
        /// array. Characters outside ASCII become '?'. A thread abort returns false without a log
        /// line, and any other exception is logged and also returns false.
        /// </summary>
        public static bool InitServerConnection(string host, int port)
        {
            try
            {
                byte[] bHost = ASCIIEncoding.ASCII.GetBytes(host);
                // The extra byte holds the terminator. A new byte array starts zero-filled, so
                // copying the host into the front is enough and the last byte needs no explicit
                // write.
                byte[] bHostNull = new byte[bHost.Length + 1];
                bHost.CopyTo(bHostNull, 0);
                return TypedNetworkStreamImpl.initServerSocket(bHostNull, port);
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error initializing Server socket, error:" + e.Message, Log.Severity.Error);
                return false;
            }            
        }

        /// <summary>
        /// Creates the proxy first, which rebuilds the shared method table, then blocks in
        /// waitForConnection with a second argument of 0 until a client arrives and the stream
        /// handle is filled. On an ordinary exception the out value is set back to null. On a
        /// thread abort it keeps the proxy with its unfilled handle, so callers should act on the
        /// return value, not on whether the out value is null.
        /// </summary>
        public static bool WaitForConnection(out ConsoleProxy consoleProxy)
        {
            consoleProxy = null;
            try
            {
                consoleProxy = new ConsoleProxy();
                consoleProxy.m_stream = IntPtr.Zero;
                return TypedNetworkStreamImpl.waitForConnection(out consoleProxy.m_stream, 0);
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                consoleProxy = null;
                Log.Instance.WriteLine("Error accepting client connection socket, error:" + e.Message, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Process-wide flag, true at start. Its getter and setter take _isValidLocker, so reads
        /// and writes from different threads take turns.
        /// </summary>
        public static bool IsAspValid
        {
            get { lock (_isValidLocker) { return _isValid; } }
            set { lock (_isValidLocker) { _isValid = value; } }
        }
        #endregion

        #region console methods
        /// <summary>
        /// Serves one request on this proxy's stream. The client sends an int method id. For
        /// methods that need a session it then sends a session id and gets back an int status from
        /// IsValidSession, after which the handler reads its own arguments and writes its results.
        /// False covers an unreadable id, a session or role rejection and a failing handler alike.
        /// </summary>
        public bool HandleRequest()
        {
            int invokeMethod = -1;
            try
            {                               
                // Stays -1 for methods that skip the session check. Handlers that still call
                // GetSession with -1 then get a session created by Console.LogIn(null, null),
                // unless a stored session happens to have id -1.
                int sessionId = -1;
                if (!ReadInt(out invokeMethod))
                {
                    Log.Instance.WriteLine("Error, unable to read method invocation id.", Log.Severity.Error);
                    return false;
                }
                // Unknown ids come back as the error entry. That entry has no handler, so the
                // request later throws and ends in the catch block.
                ConsoleMethod method = GetMethod(invokeMethod);

                if (method.CheckSessionRequired)
                {
                    // IsValidSession has already written the session status to the client.
                    // Returning false here sends nothing more and leaves the stream open.
                    if(!IsValidSession(out sessionId)) {
                        return false;
                    }                

                    // Resolves the id again through GetSession. This stores the session in
                    // _currentSession for the role check; a null result stops the request without
                    // any further reply.
                    if(!CheckSession(sessionId, out _currentSession)){
                        return false;
                    }

                    // The request is refused when the user's roll is numerically greater than the
                    // method's MaxRoll. For example, MaxRoll 1 admits roll 0 or 1 and refuses roll
                    // 2. Nothing is written to the client for a refusal, and the stream is left
                    // open.
                    if (method.MaxRoll < _currentSession.user.roll)
                    {
                        return false;
                    }
                }

                _currentFunctionName = method.GetName();
                // This becomes the handler's accessHwAllowed argument. It is true only when the
                // entry uses system resources and Console.IsScannerInFactoryMode() is true at this
                // moment. Handlers that check it still read all their arguments when it is false,
                // then answer with Failed or zero results.
                bool fixCommandFlag = false;
                if(method.UsesSystemResources && (Console.IsScannerInFactoryMode()))
                    fixCommandFlag = true;
                Log.Instance.WriteLine(String.Format("New Console request - " + ((Method)invokeMethod).ToString() + " ...",new object[]{}), Log.Severity.Trace);
                // The check covers the error entry reached by unknown ids and any other entry
                // whose CallbackHandler is null. Throwing sends control to the catch below, which
                // logs the numeric id and closes the stream.
                if (method.CallbackHandler == null)
                {

                    throw new Exception("unknown method, id: " + invokeMethod);
                }
                // The session id passed in is the ID of the session that IsValidSession validated,
                // or -1 when the method needed no session.
                bool result = method.CallbackHandler(sessionId,fixCommandFlag);
                Log.Instance.WriteLine(String.Format(((Method)invokeMethod).ToString() + " ended " + (result ? "successfully" : "with errors"),new object[]{}), Log.Severity.Trace);
                return result;
            }
            catch (ThreadAbortException){
                return false;
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error, unable to handle client request, request id:" + invokeMethod + " error: " + e.Message, Log.Severity.Error);
                // Closes the connection for any exception that escaped the dispatch, such as the
                // null-handler case. Most handlers catch their own exceptions and close the stream
                // themselves.
                Close();
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Static access to the shared ports-test slot. The handlers stop the old thread before
        /// they replace or clear it.
        /// </summary>
        public static PortsTestThread PortsTest
        {
            get { return ConsoleProxy._portstest; }
            set { ConsoleProxy._portstest = value; }
        }

        /// <summary>
        /// Static access to the shared back-LED test slot, used by the three back-LED handlers with
        /// the same stop-then-replace order.
        /// </summary>
        public static ScannerBackPortsTestThread ScannerBackPortsTest
        {
            get { return ConsoleProxy._scannerBackPortsTest; }
            set { ConsoleProxy._scannerBackPortsTest = value; }
        }



        #region console method implementors

        #region exchange methods
        /// <summary>
        /// Reads a firmware file name and answers with one status int. On success the thread then
        /// blocks on the scanner's InitAfterUpdateCompletedEvent, so the client has its status
        /// while this request stays busy until the scanner signals. The handler has no try/finally,
        /// so it does not close the stream, and an exception reaches HandleRequest's catch, which
        /// logs it and closes the stream.
        /// </summary>
        private bool UpdateScannerFirmware(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (UpdateScannerFirmware), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            string fileName;
            if (!ReadString(out fileName, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading firmware filename", Log.Severity.Error);
                return false;
            }

            // The console's bool result decides both the status sent and this handler's return
            // value.
            bool bRet = session.console.UpdateScannerFirmware(fileName);

            ActionStatus status = bRet ? ActionStatus.Succeed : ActionStatus.Failed;
            WriteInt((int)status); 

            if (status == ActionStatus.Succeed)
            {
                // WaitOne without a timeout blocks until the event is set, and runs only after the
                // Succeed status has been written.
                session.console.scanner.InitAfterUpdateCompletedEvent.WaitOne();
            }

            return bRet;
        }

        /// <summary>
        /// The wire input is an int panel id followed by the file name string. Both come from the
        /// same stream, so the client must send them in that order. One status int is sent back,
        /// and the handler does not wait for completion, unlike the scanner firmware update.
        /// </summary>
        private bool UpdatePanelsFirmware(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (updatePanelsFirmware), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            int panelId;
            if (!ReadInt(out panelId))
            {
                Log.Instance.WriteLine("Error reading firmware panel id", Log.Severity.Error);
                return false;
            }

            string fileName;
            if (!ReadString(out fileName, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading firmware filename", Log.Severity.Error);
                return false;
            }

            // The console call takes the file name first and the panel id second, the reverse of
            // the order in which they arrived.
            bool bRet = session.console.UpdatePanelsFirmware(fileName, panelId);

            ActionStatus status = bRet ? ActionStatus.Succeed : ActionStatus.Failed;
            WriteInt((int)status);

            return bRet;
        }

        /// <summary>
        /// Same layout as UpdatePanelsFirmware: an int panel id and then the file name come in, and
        /// one status int goes out. The pair is passed to the console's LCD firmware update, and
        /// the handler does not wait for completion.
        /// </summary>
        private bool UpdatePanelsLcdFirmware(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (updatePanelsLcdFirmware), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            int panelId;
            if (!ReadInt(out panelId))
            {
                Log.Instance.WriteLine("Error reading firmware panel id", Log.Severity.Error);
                return false;
            }

            string fileName;
            if (!ReadString(out fileName, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading firmware filename", Log.Severity.Error);
                return false;
            }

            bool bRet = session.console.UpdatePanelsLcdFirmware(fileName, panelId);

            ActionStatus status = bRet ? ActionStatus.Succeed : ActionStatus.Failed;
            WriteInt((int)status);

            return bRet;
        }

        /// <summary>
        /// Reads two shorts, the panel port number and the panel type. The reply is three strings
        /// (software version, hardware version and serial number), then the PC-P2P and P2P results
        /// as 0/1 ints, then Succeed. When the session id for this request arrived negative, the
        /// same two shorts carry packed values and GetPanelInfoForUnstableTest takes over.
        /// </summary>
        private bool GetPanelInfo(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getPanelInfo), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                // ReceiveSession set the flag during this request's session check. The helper
                // clears it before reading anything, so the next request takes the normal path.
                if (unstablePortTest)
                    return GetPanelInfoForUnstableTest(session);

                Int16 panelPortNum;
                ReadShort(out panelPortNum);
                Int16 panelType;
                ReadShort(out panelType);

                string swVersionStr, hwVersionStr, serialNumberStr;
                bool PcP2pResult, p2pResult;
                // If the console lookup fails, nothing is written before the finally closes the
                // stream, so the client gets no status int in that case.
                if (!session.console.GetPanelInfo(session, panelPortNum, panelType, out swVersionStr, out hwVersionStr, out serialNumberStr, out PcP2pResult, out p2pResult))
                {
                    Log.Instance.WriteLine("Error getting panel info", Log.Severity.Error);
                    return false;
                }

                WriteString(swVersionStr);
                WriteString(hwVersionStr);
                WriteString(serialNumberStr);
                // Each bool is sent as an int, 1 for true and 0 for false, in the order PC-P2P and
                // then P2P.
                WriteInt(PcP2pResult ? 1 : 0);
                WriteInt(p2pResult ? 1 : 0);

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }

            catch (ThreadAbortException) {
                return false;
            }

            catch (Exception ex) { 
                Log.Instance.WriteLine("Error getting panel info, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }

        }


        /// <summary>
        /// Decodes two packed shorts. The first is the panel port number times 100 plus a 1-based
        /// port; the second is the threshold times 100 plus the panel type. For example, 1203 and
        /// 507 give panel port 12, port 3, threshold 5 and panel type 7. When both P2P results are
        /// true, the port is marked unstable with that threshold. The helper does not close the
        /// stream; GetPanelInfo's finally does.
        /// </summary>
        private bool GetPanelInfoForUnstableTest(Session session)
        {
            try
            {
                // Cleared before anything is read, so the flag covers one request even if decoding
                // or the console call fails later.
                unstablePortTest = false;
                Int16 panelPortNumPlusFarme;
                ReadShort(out panelPortNumPlusFarme);
                Int16 panelTypePlusThreshold;
                ReadShort(out panelTypePlusThreshold);

                // Short values divided by 100 stay within short range, at most 327, so the casts
                // below cannot overflow. Negative inputs give a negative remainder under C#'s %
                // operator.
                portNum = panelPortNumPlusFarme % 100;
                Int16 panelPortNum = (short)(panelPortNumPlusFarme / 100);
                threshold = panelTypePlusThreshold / 100;
                Int16 panelType = (short)(panelTypePlusThreshold % 100);                

                string swVersionStr, hwVersionStr, serialNumberStr;
                bool PcP2pResult, p2pResult;
                if (!session.console.GetPanelInfo(session, panelPortNum, panelType, out swVersionStr, out hwVersionStr, out serialNumberStr, out PcP2pResult, out p2pResult))
                {
                    Log.Instance.WriteLine("Error getting panel info", Log.Severity.Error);
                    return false;
                }

                // A port is recorded only when both P2P results are true. Otherwise the decoded
                // values are discarded and reset below.
                if (PcP2pResult && p2pResult) 
                {
                    int index;
                    // Chooses the row: panel port 0 uses panelType directly, and any other value
                    // adds ScannerProxy.NUMBER_OF_PANELS to move into the second block of rows.
                    // With panelType 7 and panel port 12, the row is 7 plus NUMBER_OF_PANELS. The
                    // column is the 1-based port minus one, so port 0 would index -1; that throws
                    // IndexOutOfRangeException, which the catch below logs.
                    if(panelPortNum == 0)
                        index = panelType;
                    else
                        index = panelType + ScannerProxy.NUMBER_OF_PANELS;
                    BasicScan.unstablePorts[index,portNum-1].unstable = true;
                    BasicScan.unstablePorts[index,portNum-1].threshold = threshold;
                }
                // Puts both scratch fields back to their -1 sentinels so no decoded value lingers
                // in static state after this request.
                portNum = -1;
                threshold = -1;

                //dummy
                WriteString("0");
                // The three strings are fixed to "0" here, so this variant reports real P2P flags
                // but no version data. The reply layout stays identical to the normal GetPanelInfo
                // reply.
                WriteString("0");
                WriteString("0");
                WriteInt(PcP2pResult ? 1 : 0);
                WriteInt(p2pResult ? 1 : 0);

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }

            catch (ThreadAbortException)
            {
                return false;
            }

            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting panel info, error:" + ex.Message, Log.Severity.Error);
                return false;
            }

        }



        /// <summary>
        /// Takes no arguments and answers the software version string, the hardware version string,
        /// the panel count as an int, then Succeed. If the console call fails, nothing is written
        /// before the finally closes the stream, so the client gets no status int in that case.
        /// </summary>
        private bool GetScannerInfo(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getScannerInfo), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                                                

                string swVersionStr, hwVersionStr;
                int numberOfPanels;

                if (!session.console.getScannerInfo(session, out swVersionStr, out hwVersionStr, out numberOfPanels))
                {
                    Log.Instance.WriteLine("Error getting scanner info", Log.Severity.Error);
                    return false;
                }
                                
                WriteString(swVersionStr);
                WriteString(hwVersionStr);
                WriteInt(numberOfPanels);

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting scanner info, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            
        }


        /// <summary>
        /// Clears the log through Log.Instance and answers one status int, Failed when Clear
        /// returns false. The session is looked up, but the clear does not use it.
        /// </summary>
        private bool ClearLog(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (clearLog), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }


                ActionStatus status = ActionStatus.Succeed;
                if (!Log.Instance.Clear())
                {
                    status = ActionStatus.Failed;
                }

                WriteInt((int)status);                
                return true;

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error clearing log, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Reads start and finish shorts. With hardware access it replaces the shared ports-test
        /// thread with a new one for that range and session, stopping the earlier thread first.
        /// Without access the shorts are still read and Failed is sent. The reply is the status int
        /// only; the new thread stays in the static slot after this connection is closed.
        /// </summary>
        private bool StartPortsTest(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (StartPortsTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                
                Int16 start, finish;

                // The results of the two reads are not checked, so a short read goes on with
                // whatever values ReadShort put into start and finish.
                ReadShort(out start);
                ReadShort(out finish);
                ActionStatus status = ActionStatus.Failed;

                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (PortsTest != null)
                    {
                        PortsTest.Stop();
                        PortsTest = null;
                    }
                    PortsTest = new PortsTestThread(start, finish, session);
                }
                
                WriteInt((int)status);
                return true;

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error starting ports test, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// With hardware access, stops and clears the shared ports-test thread and answers Succeed,
        /// whether or not a thread was running. Without access the thread is left alone and Failed
        /// is sent.
        /// </summary>
        private bool StopPortsTest(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (StopPortsTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }


                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (PortsTest != null)
                    {
                        PortsTest.Stop();
                        PortsTest = null;
                    }
                }

                WriteInt((int)status);                
                return true;

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error stopping ports test, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Polls panel presence for every number from start to finish, first for panel type 0 and
        /// then for type 1. The reply is a leading int, 1 when the hardware was polled or 0 when
        /// access was refused, followed by one short per probe, 2 × (finish − start + 1) in all.
        /// For example, start 1 and finish 3 give six shorts. If finish is below start, only the
        /// leading int goes out.
        /// </summary>
        private bool StartPanelsTest(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (StartPanelTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                
                Int16 start, finish;
                ReadShort(out start);
                ReadShort(out finish);
                List<bool> results = new List<bool>();

                // A refused request still writes the same number of shorts, all zero, so the reply
                // has the same size whether or not the hardware was polled.
                if (!accessHwAllowed)
                {
                    WriteInt(0);
                    for (byte i = 0; i < 2; i++)
                    {
                        for (Int16 j = start; j <= finish; j++)
                            WriteShort(0);
                    }
                    return true;
                }

                for (byte i = 0; i < 2; i++)
                {
                    for (Int16 j = start; j <= finish; j++)
                    {
                        bool bRet = false;
                        // The return value of IsPannelConnected is ignored; only the out flag is
                        // recorded. j is cast to byte, so numbers above 255 wrap around, with 256
                        // becoming 0.
                        session.console.IsPannelConnected(session, i, (byte)j, out bRet);                                                  
                        results.Add(bRet);
                    }
                }

                // The results are buffered in the list and written only after every probe has
                // finished, so an exception while polling leaves no partial short list on the
                // stream.
                WriteInt(1);
                foreach (bool r in results)
                {
                    WriteShort(r ? (Int16)1 : (Int16)0);
                }               

                
                return true;

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error starting panel test, error:" + ex.Message, Log.Severity.Error);
                // After an exception the client receives 0 followed by the message string, where a
                // normal reply would have the short list.
                WriteFailureStatus(ex);
                return false;
            }
            finally
            {
                Close();
            }
        }
        #endregion

        #region functional methods
        /// <summary>
        /// Reads the user name and the password, each up to 255 characters. An existing session for
        /// that name is reused only if Console.LogIn accepts the password again. Otherwise a new
        /// Console.LogIn result is stored through AddSession. Success is answered with 0 and then
        /// the session ID; rejected credentials get 3 and nothing more. The sessionId argument is
        /// not used.
        /// </summary>
        private bool LogIn(int sessionId, bool accessHwAllowed)
        {
            string userName = String.Empty;
            try
            {
                if (!ReadString(out userName, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading name (login):", Log.Severity.Error);
                    return false;
                }

                string password;
                if (!ReadString(out password, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading password (login)", Log.Severity.Error);
                    return false;
                }

                // IsLoggenIn refreshes the found session's last-access time, even when the
                // password check below then fails.
                Session session = IsLoggenIn(userName);
                // The session returned by this check is discarded. When the check succeeds, the
                // older session and its ID are kept. When it fails, the same credentials are tried
                // again below, so Console.LogIn runs twice for a wrong password on a name that
                // already has a session.
                if (session != null && Console.LogIn(userName, password) == null)
                {
                    session = null;
                }
                if (session == null) {
                    if ((session = Console.LogIn(userName, password)) == null)
                    {
                        Log.Instance.WriteLine("Error login (name/password)", Log.Severity.Error);
                        if (!WriteInt((int)3))
                        {
                            Log.Instance.WriteLine("Error writing session id", Log.Severity.Error);
                        }
                        return false;
                    }

                    // AddSession first removes a stored session with the same name and password,
                    // so this path leaves at most one session per credential pair.
                    if (!AddSession(session))
                    {
                        Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                        return false;
                    }
                }
               
                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }

                // The ID is sent after the 0, so a client reads two ints on success and a single 3
                // on failure.
                if (!WriteInt(session.ID))
                {
                    Log.Instance.WriteLine("Error writing session id", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console login" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {

                Close();
            }
            return true;
        }

        /// <summary>
        /// Calls Console.LogOut and, if it succeeds, empties the whole shared session list. After
        /// that no client's session id resolves any longer, not just the caller's. The reply is 0
        /// on success and 3 on failure, and no arguments are read.
        /// </summary>
        private bool LogOut(int sessionId, bool accessHwAllowed)
        {
            try
            {
                if (!Console.LogOut())
                {
                    Log.Instance.WriteLine("Error logout ", Log.Severity.Error);
                    if (!WriteInt((int)3))
                    {
                        Log.Instance.WriteLine("Error writing session id", Log.Severity.Error);
                    }
                    return false;
                }
                m_sessions.Clear();

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console logout" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Asks Console to start a software update. The reply is 3 when the update is refused and 0
        /// when it starts. No arguments are read and no session is looked up.
        /// </summary>
        private bool StartSWUpdate(int sessionId, bool accessHwAllowed)
        {
            try
            {
                if (!Console.StartSWUpdate())
                {
                    Log.Instance.WriteLine("Error starting SW update ", Log.Severity.Error);
                    if (!WriteInt((int)3))
                    {
                        Log.Instance.WriteLine("Error writing session id", Log.Severity.Error);
                    }
                    return false;
                }

                //WriteInt 3 - Error starting SW update
                if (!WriteInt((int)0))
                {
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in starting SW update" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads three bytes; each becomes a flag that is true when nonzero, and they are passed in
        /// the same order to StartupManager.RestartScannerIfPossible. For example, bytes 1, 0, 2
        /// pass true, false, true. The reply is 0 followed by a short, 1 or 0, holding the result.
        /// </summary>
        private bool RestartScannerIfPossible(int sessionId, bool accessHwAllowed)
        {
            try
            {
                byte waitForSwUpdate, waitedForSwUpdate, waitForDBUpdate;

                if (!ReadUnsigendChar(out waitForSwUpdate))
                {
                    Log.Instance.WriteLine("Error getting waitForSwUpdate parameter (restartScannerIfPossible), error:", Log.Severity.Error);
                    return false;
                }                
                if (!ReadUnsigendChar(out waitedForSwUpdate))
                {
                    Log.Instance.WriteLine("Error getting waitForFWUpdate parameter (restartScannerIfPossible), error:", Log.Severity.Error);
                    return false;
                }                
                if (!ReadUnsigendChar(out waitForDBUpdate))
                {
                    Log.Instance.WriteLine("Error getting waitForDBUpdate parameter (restartScannerIfPossible), error:", Log.Severity.Error);
                    return false;
                }
                
                bool res = Scanner.Util.StartupManager.RestartScannerIfPossible(waitForSwUpdate != 0 ? true : false, waitedForSwUpdate != 0 ? true : false, waitForDBUpdate != 0 ? true : false);
                
                // The leading 0 is written no matter what the restart check returned; the outcome
                // travels only in the short that follows.
                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
                WriteShort(res ? (Int16)1 : (Int16)0);

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console RestartScannerIfPossible" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// logFile, logFile_string (a filter read from the client) and logFile_sevirity (the least
        /// severity, an int): the count of matching log lines, each line, then the status.
        /// </summary>
        private bool LogFile(int sessionId, bool accessHwAllowed)
        {
            // The session comes from GetSession without a null check. A null result throws on the
            // first console call, and the catch below logs it with nothing written.
            try
            {
                Session session = GetSession(sessionId);
                LogFileIterator lines;
                // The three registered ids share this handler, and _currentFunctionName, set by
                // HandleRequest just before the call, decides what to read. Any other name,
                // including logFile itself, reads no argument and returns the full log.
                if (_currentFunctionName == Method.logFile_string.ToString())
                {
                    string filter;
                    if (!ReadString(out filter, Max_String_Size))
                    {
                        Log.Instance.WriteLine("Error reading log filter (logFile_string).", Log.Severity.Error);
                        return false;
                    }
                    lines = session.console.LogFile(session, filter);
                }
                else if (_currentFunctionName == Method.logFile_sevirity.ToString())
                {
                    int severity;
                    if (!ReadInt(out severity))
                    {
                        Log.Instance.WriteLine("Error reading log severity (logFile_sevirity).", Log.Severity.Error);
                        return false;
                    }
                    // The int is cast straight to Log.Severity. C# allows enum values with no
                    // named member, and such a value is passed on unchanged.
                    lines = session.console.LogFile(session, (Log.Severity)severity);
                }
                else
                {
                    lines = session.console.LogFile(session);
                }

                // All lines are collected before anything is written because the count must come
                // first on the wire. The whole result is therefore held in memory for the length
                // of the request.
                List<string> found = new List<string>();
                while (lines.next())
                {
                    found.Add(lines.currentLine);
                }
                WriteInt(found.Count);
                foreach (string line in found)
                {
                    WriteString(line);
                }
                WriteInt((int)ActionStatus.Succeed);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error reading the log, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Runs a query read from the client: the count of rows and of columns, every value as a
        /// string row by row, then the status.
        /// </summary>
        private bool ExecuteQuery(int sessionId, bool accessHwAllowed)
        {
            // The SQL text passes through ReadString's 256-byte buffer, so a statement can be at
            // most 255 characters long.
            try
            {
                string sql;
                if (!ReadString(out sql, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading sql (executeQuery).", Log.Severity.Error);
                    return false;
                }
                Session session = GetSession(sessionId);
                SqlCeDataReader data;
                List<string[]> rows = new List<string[]>();
                int columns = 0;
                ActionStatus status = ActionStatus.Failed;
                // The reader is disposed by the using block before anything is written, so all
                // rows are first buffered as strings. Convert.ToString turns a DBNull value into
                // an empty string. For example, a 2×3 result sends 2, 3, six strings row by row,
                // then Succeed. A failed query still sends 0 rows, 0 columns, then Failed.
                if (session.console.executeQuery(session, sql, out data))
                {
                    using (data)
                    {
                        // The column count is taken once from the reader's FieldCount and sized
                        // every row array, so each row contributes exactly that many strings.
                        columns = data.FieldCount;
                        while (data.Read())
                        {
                            string[] row = new string[columns];
                            for (int i = 0; i < columns; i++)
                            {
                                row[i] = Convert.ToString(data.GetValue(i));
                            }
                            rows.Add(row);
                        }
                    }
                    status = ActionStatus.Succeed;
                }
                WriteInt(rows.Count);
                WriteInt(columns);
                foreach (string[] row in rows)
                {
                    foreach (string value in row)
                    {
                        WriteString(value);
                    }
                }
                WriteInt((int)status);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error executing query, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>Runs a statement read from the client: the count of rows it changed, then the status.</summary>
        private bool ExecuteNonQuery(int sessionId, bool accessHwAllowed)
        {
            try
            {
                string sql;
                if (!ReadString(out sql, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading sql (executeNonQuery).", Log.Severity.Error);
                    return false;
                }
                Session session = GetSession(sessionId);
                int rows;
                // The row count is whatever executeNonQuery put in its out parameter. It is sent
                // even when the statement failed, and the status that follows tells the two cases
                // apart.
                ActionStatus status = session.console.executeNonQuery(session, sql, out rows) ? ActionStatus.Succeed : ActionStatus.Failed;
                WriteInt(rows);
                WriteInt((int)status);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error executing non query, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>Loads the scenario file whose path the client sends: the message, then the status.</summary>
        private bool UploadScenario(int sessionId, bool accessHwAllowed)
        {
            try
            {
                string path;
                if (!ReadString(out path, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading scenario path (uploadScenario).", Log.Severity.Error);
                    return false;
                }
                string msg;
                // The message is written whether the load succeeded or not, always before the
                // status int.
                ActionStatus status = Scanner.Console.Scenario.Scenario.LoadNewScenario(path, out msg) ? ActionStatus.Succeed : ActionStatus.Failed;
                WriteString(msg);
                WriteInt((int)status);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error uploading scenario, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>Runs the loaded scenario on the hardware: its output, then the status.</summary>
        private bool ExecuteScenario(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = GetSession(sessionId);
                string msg;
                // The status is Succeed whenever Execute returns. A failure inside the scenario
                // shows up only in the message text, or as an exception, which is logged and sends
                // nothing.
                Scanner.Console.Scenario.Scenario.Execute(session.console.scanner.HardwareState, out msg);
                WriteString(msg);
                WriteInt((int)ActionStatus.Succeed);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error executing scenario, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. The reply is an int pair count, then a key string and a value string
        /// for each pair, then the status. A failed fetch still writes whatever array the out
        /// parameter holds before it sends Failed.
        /// </summary>
        private bool GetConfigurationParameters(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetConfigurationParameters), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Succeed;

                Pair[] parameters;
                if (!session.console.getConfigurationParamaters(session, out parameters))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error getting configuration parameters.", Log.Severity.Error);
                }
                
                //write pairs number
                if (!WriteInt(parameters.Length))
                {
                    Log.Instance.WriteLine("Error writing configuration parameters, error:", Log.Severity.Error);
                    return false;
                }
                

                // Each pair is sent as two terminated strings in key-then-value order, so the
                // client reads 2 × count strings before the status.
                foreach (Pair p in parameters)
                {
                    WriteString(p.key);
                    WriteString(p.value);
                }
                
                WriteInt((int)status);
                
                

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting configuration parameters error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Uses the same pair layout as GetConfigurationParameters. The result of the console call
        /// is not checked, so the status sent is Succeed unless an exception stops the handler
        /// first.
        /// </summary>
        private bool GetNetworkParameters(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetNetworkParameters), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                Pair[] parameters;
                session.console.GetNetworkParameters(session, out parameters);

                ActionStatus status = ActionStatus.Succeed;

                //write pairs number
                if (!WriteInt(parameters.Length))
                {
                    Log.Instance.WriteLine("Error write number of parameters", Log.Severity.Error);
                    return false;
                }
                foreach (Pair p in parameters)
                {
                    WriteString(p.key);
                    WriteString(p.value);
                }
                
                WriteInt((int)status);



            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting network configurations, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments and answers one status int for the console's resume of its last saved
        /// state. A failed resume is logged and reported as Failed, but this handler still returns
        /// true.
        /// </summary>
        private bool ResumeLastSavedState(int sessionId, bool accessHwAllowed)
        {

            try
            {
                ActionStatus status = ActionStatus.Succeed;

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (ResumeLastSavedState), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                if (!session.console.ResumeLastSavedState(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error resuming last saved state", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (ResumeLastSavedState)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error resuming last saved state, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments and answers one status int from the console's resume using the server
        /// configuration. The handler's return value is false only for lookup, write or exception
        /// failures, not for a failed resume.
        /// </summary>
        private bool ResumeScannerFromServerConfiguration(int sessionId, bool accessHwAllowed)
        {

            try
            {
                ActionStatus status = ActionStatus.Succeed;

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (resumeScannerFromServerConfiguration), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                if (!session.console.ResumeScannerFromServerConfiguration(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error resuming scanner from server configurations.", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (ResumeScannerFromServerConfigurations)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error resuming scanner from server configurations, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. It asks the console to recreate the database and answers Succeed or
        /// Failed as one int.
        /// </summary>
        private bool RecreateDatabase(int sessionId, bool accessHwAllowed)
        {

            try
            {
                ActionStatus status = ActionStatus.Succeed;

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (recreateDatabase), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                if (!session.console.RecreateDatabase(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error performing recreateDatabase on scanner.", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing recreateDatabase function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. It starts a new installation through the console and answers one
        /// status int with its outcome.
        /// </summary>
        private bool NewInstallation(int sessionId, bool accessHwAllowed)
        {

            try
            {
                ActionStatus status = ActionStatus.Succeed;

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (newInstallation), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                if (!session.console.NewInstallation(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error starting new installation", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (NewInstallation)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error starting new installation, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the key and then the value before the session is looked up, so both strings are
        /// taken off the stream even if the lookup fails. One status int is sent back with the
        /// console's result.
        /// </summary>
        private bool SetConfigurationParamaters(int sessionId, bool accessHwAllowed)
        {

            try
            {
                string key = null, value = null;

                if (!ReadString(out key, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading configuration key (setConfigurationParamaters).", Log.Severity.Error);
                    return false;
                }

                if (!ReadString(out value, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading configuration value (setConfigurationParamaters).", Log.Severity.Error);
                    return false;
                }
                ActionStatus status = ActionStatus.Succeed;

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SetConfigurationParameters), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                if (!session.console.setConfigurationParamaters(session, key, value))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error setting configuration parameter.", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SetConfigurationParameter)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error setting configuration parameter, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Same key-then-value layout as SetConfigurationParamaters, but the outcome of
        /// SetNetworkParameter is not checked. Unless it throws, the client gets Succeed.
        /// </summary>
        private bool SetNetworkParamater(int sessionId, bool accessHwAllowed)
        {

            try
            {
                string key = null, value = null;

                if (!ReadString(out key, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading configuration key (SetNetworkParameter).", Log.Severity.Error);
                    return false;
                }

                if (!ReadString(out value, Max_String_Size))
                {
                    Log.Instance.WriteLine("Error reading configuration value (SetNetworkParameter).", Log.Severity.Error);
                    return false;
                }
                ActionStatus status = ActionStatus.Succeed;

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session(SetNetworkParameter), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                session.console.SetNetworkParameter(session, key, value);

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SetNetworkParameter)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error setting network parameter, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a panel type byte and a panel number byte. The reply is the connected flag as a
        /// 0/1 int, then the status. When hardware access is refused the flag stays false, so the
        /// client gets 0 with Failed rather than a reading.
        /// </summary>
        private bool IsPannelConnected(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (IsPanelConnected), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte panelType;
                if (!ReadUnsigendChar(out panelType))
                {
                    Log.Instance.WriteLine("Error reading panel type (IsPanelConnected)", Log.Severity.Error);
                    return false;
                }

                byte panelNum;
                if (!ReadUnsigendChar(out panelNum))
                {
                    Log.Instance.WriteLine("Error reading panel number (IsPanelConnected)", Log.Severity.Error);
                    return false;
                }

                bool isConnected = false;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    // A failed check turns the status back to Failed, and the flag sent is
                    // whatever the out parameter holds.
                    if (!session.console.IsPannelConnected(session, panelType, panelNum, out isConnected))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error checking if panel is connected.", Log.Severity.Error);
                    }
                }

                int result = isConnected ? 1 : 0;
                if (!WriteInt(result))
                {
                    Log.Instance.WriteLine("Error writing result (IsPanelConnected)", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error checking if panel is connected, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a panel number byte and a port byte. The reply is the outlet status as one byte,
        /// then the status int. When hardware access is refused, the byte is 0 and the status is
        /// Failed.
        /// </summary>
        private bool GetOutletStatus(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetOutletStatus), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte panelNum;
                if (!ReadUnsigendChar(out panelNum))
                {
                    Log.Instance.WriteLine("Error reading panel number (GetOutletStatus)", Log.Severity.Error);
                    return false;
                }

                byte portNum;
                if (!ReadUnsigendChar(out portNum))
                {
                    Log.Instance.WriteLine("Error reading port number (GetOutletStatus)", Log.Severity.Error);
                    return false;
                }

                byte status1 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    
                    // A failed outlet read counts as Failed only when panel type 0 with this
                    // number reports itself connected. If that panel is absent, Succeed is sent
                    // along with the byte the failed call left in its out parameter.
                    if (!session.console.GetOutletStatus(session, panelNum, portNum, out status1))
                    {
                        bool status2 = false;
                        // The return value of this check is ignored; only the out flag decides
                        // whether the failure is reported.
                        session.console.IsPannelConnected(session, 0, panelNum, out status2);
                        if (status2)
                        {
                            status = ActionStatus.Failed;
                            Log.Instance.WriteLine("Error getting outlet status", Log.Severity.Error);
                        }
                    }
                }
                
                if (!WriteUnsignedChar(status1))
                {
                    Log.Instance.WriteLine("Error writing result (GetOutletStatus)", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (GetOutletStatus)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting outlet status, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads five bytes in this order: PP panel, PP port, CC panel, CC port and PoE mode. The
        /// reply is the portsConnected int, which stays -1 when hardware access is refused, then
        /// the status.
        /// </summary>
        private bool IsPatchCordConnectd(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (IsPatchCordConnected), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte ppPanelNum;
                if (!ReadUnsigendChar(out ppPanelNum))
                {
                    Log.Instance.WriteLine("Error reading pp panel number (IsPatchCordConnected)", Log.Severity.Error);
                    return false;
                }

                byte ppPort;
                if (!ReadUnsigendChar(out ppPort))
                {
                    Log.Instance.WriteLine("Error reading pp port number (IsPatchCordConnected)", Log.Severity.Error);
                    return false;
                }

                byte ccPanelNum;
                if (!ReadUnsigendChar(out ccPanelNum))
                {
                    Log.Instance.WriteLine("Error reading cc panel number (IsPatchCordConnected)", Log.Severity.Error);
                    return false;
                }

                byte ccPort;
                if (!ReadUnsigendChar(out ccPort))
                {
                    Log.Instance.WriteLine("Error reading cc port number (IsPatchCordConnected)", Log.Severity.Error);
                    return false;
                }
                
                byte poeMode;
                if (!ReadUnsigendChar(out poeMode))
                {
                    Log.Instance.WriteLine("Error reading poe mode (IsPatchCordConnected)", Log.Severity.Error);
                    return false;
                }

                int portsConnected = -1;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.IsPatchCordConnected(session, ppPanelNum, ppPort, ccPanelNum, ccPort, poeMode, out portsConnected))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error checking if patch cord is connected.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(portsConnected))
                {
                    Log.Instance.WriteLine("Error writing result (IsPatchCordConnected)", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (IsPatchCordConnected)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error checking if patch cord is connected, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a panel type byte, a panel number byte and a port byte, then an on/off int. Only
        /// exactly 1 means on, so 0, 2 or -1 all turn the LED off. The port byte is read from the
        /// stream, but SetPanelLed receives only the state, the type and the number. This handler
        /// does not check accessHwAllowed.
        /// </summary>
        private bool SetPanelLed(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SetPanelLed), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte panelType;
                if (!ReadUnsigendChar(out panelType))
                {
                    Log.Instance.WriteLine("Error reading panel type (SetPanelLed)", Log.Severity.Error);
                    return false;
                }

                byte panelNum;
                if (!ReadUnsigendChar(out panelNum))
                {
                    Log.Instance.WriteLine("Error reading panel number (SetPanelLed)", Log.Severity.Error);
                    return false;
                }

                byte portNum;
                if (!ReadUnsigendChar(out portNum))
                {
                    Log.Instance.WriteLine("Error reading port number (SetPanelLed)", Log.Severity.Error);
                    return false;
                }

                int op;
                if (!ReadInt(out op))
                {
                    Log.Instance.WriteLine("Error resging on/off operation (SetPanelLed)", Log.Severity.Error);
                    return false;
                }
                
                bool turnLedOn = ((op == 1) ? true : false);

                ActionStatus status = ActionStatus.Succeed;
                if (!session.console.SetPanelLed(session, turnLedOn, panelType, panelNum))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error setting panel LED.", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SetPanelLed)", Log.Severity.Error);
                    return false;
                }                         
                                
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error setting panel LED" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the PP panel, PP port, CC panel and CC port bytes and an on/off int, where only 1
        /// means on. It answers one status int and does not check accessHwAllowed.
        /// </summary>
        private bool SetPortLeds(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SetPortLeds), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte ppPanelNum;
                if (!ReadUnsigendChar(out ppPanelNum))
                {
                    Log.Instance.WriteLine("Error reading pp panel number (SetPortLeds)", Log.Severity.Error);
                    return false;
                }

                byte ppPortNum;
                if (!ReadUnsigendChar(out ppPortNum))
                {
                    Log.Instance.WriteLine("Error reading pp port number (SetPortLeds)", Log.Severity.Error);
                    return false;
                }

                byte ccPanelNum;
                if (!ReadUnsigendChar(out ccPanelNum))
                {
                    Log.Instance.WriteLine("Error reading cc panel number (SetPortLeds)", Log.Severity.Error);
                    return false;
                }

                byte ccPortNum;
                if (!ReadUnsigendChar(out ccPortNum))
                {
                    Log.Instance.WriteLine("Error reading cc port number (SetPortLeds)", Log.Severity.Error);
                    return false;
                }

                int op;
                if (!ReadInt(out op))
                {
                    Log.Instance.WriteLine("Error reading on/off operation (SetPortLeds)", Log.Severity.Error);
                    return false;
                }

                bool turnLedOn = ((op == 1) ? true : false);

                ActionStatus status = ActionStatus.Succeed;
                if (!session.console.SetPortLeds(session, turnLedOn, ppPanelNum, ppPortNum, ccPanelNum, ccPortNum))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error setting port LEDs.", Log.Severity.Error);
                }

                // A failed status write throws instead of returning. The exception lands in the
                // catch below, which logs it with the port-LED message.
                if (!WriteInt((int)status))
                {
                    throw new Exception("Error writing action status (SetPortLeds).");
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error setting port LEDs, error: " + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. It asks the console to deactivate the scanner and answers one status
        /// int; it does not check accessHwAllowed.
        /// </summary>
        private bool DeactivateScanner(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (DeactivateScanner), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Succeed;
                if (!session.console.DeactivateScanner(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error deactivating scanner.", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (DeactivateScanner)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error deactivating scanner, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. It asks the console to activate the scanner and answers Succeed or
        /// Failed; it does not check accessHwAllowed.
        /// </summary>
        private bool ActivateScanner(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (ActivateScanner), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Succeed;
                if (!session.console.ActivateScanner(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error activating scanner.", Log.Severity.Error);
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (ActivateScanner)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error activating scanner, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. The reply is the finished flag as a 0/1 int, then the status. The
        /// flag comes from the out parameter even when the console call fails.
        /// </summary>
        private bool IsScannerCycleFinished(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (IsScannerCycleFinished), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                bool isFinished;

                ActionStatus status = ActionStatus.Succeed;
                if (!session.console.IsScannerCycleFinished(session, out isFinished))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error checking if scan cycle is finished.", Log.Severity.Error);
                }

                int result = isFinished ? 1 : 0;
                if (!WriteInt(result))
                {
                    Log.Instance.WriteLine("Error writing result (IsScannerCycleFinished)", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (IsScannerCycleFinished)", Log.Severity.Error);
                    return false;
                }


            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error checking if scanner cycle is finished, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads one panel number byte and, with hardware access, selects that PP panel. A refused
        /// request still reads the byte and sends Failed without touching the panel.
        /// </summary>
        private bool SelectPpPanel(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SelectPpPanel), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte panelNum;
                if (!ReadUnsigendChar(out panelNum))
                {
                    Log.Instance.WriteLine("Error reading panel number (SelectPpPanel)", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.selectPpPanel(session, panelNum))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error selecting PP panel", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SelectPpPanel)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error selecting PP panel, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Same one-byte layout as SelectPpPanel. The byte read here is the single argument of
        /// selectCcPanel.
        /// </summary>
        private bool SelectCcPanel(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SelectCcPanel), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte portNum;
                if (!ReadUnsigendChar(out portNum))
                {
                    Log.Instance.WriteLine("Error reading port number (SelectCcPanel)", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.selectCcPanel(session, portNum))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error selecting CC panel", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SelectCcPanel)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error selecting CC panel, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Both port-selection ids funnel into SelectPorts, which differs between them only in the
        /// console call it makes.
        /// </summary>
        private bool SelectCCPorts(int sessionId, bool accessHwAllowed)
        {
            return SelectPorts(sessionId, accessHwAllowed, Scanner.WebService.ScannerPortType.CC);
        }

        private bool SelectPPPorts(int sessionId, bool accessHwAllowed)
        {
            return SelectPorts(sessionId, accessHwAllowed, Scanner.WebService.ScannerPortType.PP);
        }

        /// <summary>
        /// Reads three bytes: a panel number, a selector cast to PairType and a value. The console
        /// receives them in a different order from the wire, as panel, value, PairType. For
        /// example, bytes 2, 1, 5 call selectPpPorts(session, 2, 5, (PairType)1). One status int is
        /// sent back.
        /// </summary>
        private bool SelectPorts(int sessionId, bool accessHwAllowed, ScannerPortType type)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SelectPort), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte panelNum;
                if (!ReadUnsigendChar(out panelNum))
                {
                    Log.Instance.WriteLine("Error reading port number (SelectPort)", Log.Severity.Error);
                    return false;
                }

                byte portNum;
                if (!ReadUnsigendChar(out portNum))
                {
                    Log.Instance.WriteLine("Error reading port number (SelectPort)", Log.Severity.Error);
                    return false;
                }

                byte val;
                if (!ReadUnsigendChar(out val))
                {
                    Log.Instance.WriteLine("Error reading port number (SelectPort)", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    switch (type)
                    {
                        case ScannerPortType.PP:
                            if (!session.console.selectPpPorts(session, panelNum, val, (PairType)portNum))
                            {
                                status = ActionStatus.Failed;
                                Log.Instance.WriteLine("Error selecting PP ports.", Log.Severity.Error);
                            }
                            break;
                        case ScannerPortType.CC:
                            if (!session.console.selectCcPorts(session, panelNum, val, (PairType)portNum))
                            {
                                status = ActionStatus.Failed;
                                Log.Instance.WriteLine("Error selecting CC ports.", Log.Severity.Error);
                            }
                            break;
                        // Only PP and CC are handled. Any other type throws NotSupportedException,
                        // and the catch logs it without sending a status.
                        default:
                            throw new NotSupportedException();
                    }

                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SelectPpPort)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error selecting " + type.ToString() + " port, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the mode and the PoE mode as ints and answers one status int. Without hardware
        /// access both ints are still read and Failed is sent.
        /// </summary>
        private bool SetScanner(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SetScanner), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int mode;

                if (!ReadInt(out mode))
                {
                    Log.Instance.WriteLine("Error reading hardware test mode (SetScanner)", Log.Severity.Error);
                    return false;
                }

                int poeMode;
                if (!ReadInt(out poeMode))
                {
                    Log.Instance.WriteLine("Error reading poe mode (SetScanner)", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setScanner(session, mode, poeMode))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error setting scanner test mode.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SetScanner)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error setting scanner test mode, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a mode int and a sub-mode int, in that order, for the PP panel and answers one
        /// status int. Without hardware access both ints are still read.
        /// </summary>
        private bool SetPpPanel(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SetPpPanel), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int mode;

                if (!ReadInt(out mode))
                {
                    Log.Instance.WriteLine("Error reading hardware test mode (SetPpPanel)", Log.Severity.Error);
                    return false;
                }

                int subMode;
                if (!ReadInt(out subMode))
                {
                    Log.Instance.WriteLine("Error reading hardware test submode (SetPpPanel)", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setPpPanel(session, mode, subMode))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error setting PP panel test mode", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SetPpPanel)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error setting PP panel test mode, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// The CC counterpart of SetPpPanel, with the same mode-then-sub-mode ints and a single
        /// status reply.
        /// </summary>
        private bool SetCcPanel(int sessionId,  bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (SetCcPanel), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int mode;

                if (!ReadInt(out mode))
                {
                    Log.Instance.WriteLine("Error reading hardware test mode (SetCcPanel)", Log.Severity.Error);
                    return false;
                }

                int subMode;
                if (!ReadInt(out subMode))
                {
                    Log.Instance.WriteLine("Error reading hardware test submode (SetCcPanel)", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setCcPanel(session, mode, subMode))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error setting CC panel test mode.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (SetCcPanel)", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error setting CC panel test mode, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. The reply is the test result int, then the status.
        /// </summary>
        private bool GetScanner(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetScanner), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                // 153 is the value the client receives whenever hardware access is refused,
                // because getScanner is then never called.
                int testResult = 153;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getScanner(session, out testResult))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error getting scanner test result.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(testResult))
                {
                    Log.Instance.WriteLine("Error writing test result (GetScanner)", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (GetScanner)", Log.Severity.Error);
                    return false;
                }


            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting scanner test result, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. The reply is the hardware result, the ADC result and the status, all
        /// ints. Both results are zero when hardware access is refused. The P2P and PC-P2P variants
        /// below keep this three-int layout.
        /// </summary>
        private bool GetPpPanel(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetPpPanel), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int hwResult = 0, hwADCResult = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getPpPanel(session, out hwResult, out hwADCResult))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getPpPanel on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(hwResult))
                {
                    Log.Instance.WriteLine("Error write hardware test result (getPpPanel), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt(hwADCResult))
                {
                    Log.Instance.WriteLine("Error write hardware ADC result (getPpPanel), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getPpPanel function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// PP P2P reading, with the same three-int reply: the hardware result, the ADC result, then
        /// the status.
        /// </summary>
        private bool GetPpPanelP2P(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetPpPanelP2P), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                
                int hwResult = 0, hwADCResult = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getPpPanelP2P(session, out hwResult, out hwADCResult))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getPpPanelP2P on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(hwResult))
                {
                    Log.Instance.WriteLine("Error write hardware test result (getPpPanelP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt(hwADCResult))
                {
                    Log.Instance.WriteLine("Error write hardware ADC result (getPpPanelP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
                                
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getPpPanelP2P function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads one byte, and any nonzero value selects the high variant. The console call takes
        /// this flag between its two out parameters. The reply keeps the three-int layout.
        /// </summary>
        private bool GetPpPanelPCP2P(int sessionId,bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getPpPanelPCP2P), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte isHigh;
                if (!ReadUnsigendChar(out isHigh))
                {
                    Log.Instance.WriteLine("Error getting is high parameter (getPpPanelPCP2P), error:", Log.Severity.Error);
                    return false;
                }

                int hwResult = 0, hwADCResult = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getPpPanelPCP2P(session, out hwResult, (isHigh == 0 ? false : true), out hwADCResult))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getPpPanelPCP2P on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(hwResult))
                {
                    Log.Instance.WriteLine("Error write hardware test result (getPpPanelPCP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt(hwADCResult))
                {
                    Log.Instance.WriteLine("Error write hardware ADc result (getPpPanelPCP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getPpPanelPCP2P function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// The CC counterpart of GetPpPanel, with the same three-int reply and zeros when hardware
        /// access is refused.
        /// </summary>
        private bool GetCcPanel(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getCcPanel), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int hwResult = 0, hwADCResult = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getCcPanel(session, out hwResult, out hwADCResult))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getCcPanel on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(hwResult))
                {
                    Log.Instance.WriteLine("Error write hardware test result (getCcPanel), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt(hwADCResult))
                {
                    Log.Instance.WriteLine("Error write hardware ADC result (getCcPanel), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }


            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getCcPanel function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// CC P2P reading. No input; the reply is the hardware result, the ADC result and the
        /// status.
        /// </summary>
        private bool GetCcPanelP2P(int sessionId, bool accessHwAllowed)
        {
            
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getCcPanelP2P), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int hwResult = 0, hwADCResult = 0;

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getCcPanelP2P(session, out hwResult, out hwADCResult))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getCcPanelP2P on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(hwResult))
                {
                    Log.Instance.WriteLine("Error write hardware test result (getCcPanelP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt(hwADCResult))
                {
                    Log.Instance.WriteLine("Error write hardware ADC result (getCcPanelP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getCcPanelP2P function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// The CC counterpart of GetPpPanelPCP2P. One byte comes in, nonzero meaning high, and
        /// three ints go out.
        /// </summary>
        private bool GetCcPanelPCP2P(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getCcPanelPCP2P), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte isHigh;
                if (!ReadUnsigendChar(out isHigh))
                {
                    Log.Instance.WriteLine("Error getting is high parameter (getCcPanelPCP2P), error:", Log.Severity.Error);
                    return false;
                }

                int hwResult = 0, hwADCResult = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getCcPanelPCP2P(session, out hwResult, (isHigh == 0 ? false : true), out hwADCResult))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getCcPanelPCP2P on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt(hwResult))
                {
                    Log.Instance.WriteLine("Error write hardware test result (getCcPanelPCP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt(hwADCResult))
                {
                    Log.Instance.WriteLine("Error write hardware ADC result (getCcPanelPCP2P), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getCcPanelPCP2P function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the software version, hardware version and port count as bytes, in that order, and
        /// answers one status int. Without hardware access the bytes are still read.
        /// </summary>
        private bool SetPpPanelPanelInfo(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setPpPanelPanelInfo), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte swVersion;
                if (!ReadUnsigendChar(out swVersion))
                {
                    Log.Instance.WriteLine("Error read panel's software version (isPanelConnected), error:", Log.Severity.Error);
                    return false;
                }

                byte hwVersion;
                if (!ReadUnsigendChar(out hwVersion))
                {
                    Log.Instance.WriteLine("Error read panel's hardware version (isPanelConnected), error:", Log.Severity.Error);
                    return false;
                }

                byte numberOfPorts;
                if (!ReadUnsigendChar(out numberOfPorts))
                {
                    Log.Instance.WriteLine("Error read number of ports (isPanelConnected), error:", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setPpPanelPanelInfo(session, swVersion, hwVersion, numberOfPorts))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setPpPanelPanelInfo on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
                
            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setPpPanelPanelInfo function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// The CC counterpart of SetPpPanelPanelInfo: three bytes in the same order and one status
        /// int back.
        /// </summary>
        private bool SetCcPanelPanelInfo(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setCcPanelPanelInfo), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte swVersion;
                if (!ReadUnsigendChar(out swVersion))
                {
                    Log.Instance.WriteLine("Error read panel's software version (setCcPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                byte hwVersion;
                if (!ReadUnsigendChar(out hwVersion))
                {
                    Log.Instance.WriteLine("Error read panel's hardware version (setCcPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                byte numberOfPorts;
                if (!ReadUnsigendChar(out numberOfPorts))
                {
                    Log.Instance.WriteLine("Error read number of ports (setCcPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setCcPanelPanelInfo(session, swVersion, hwVersion, numberOfPorts))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setPpPanelPanelInfo on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setCcPanelPanelInfo function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads one int panel id for the PP panel and answers one status int.
        /// </summary>
        private bool SetPpPanelPanelID(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setPpPanelPanelID), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int panelId;
                if (!ReadInt(out panelId))
                {
                    Log.Instance.WriteLine("Error read panel's id (setPpPanelPanelID), error:", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setPpPanelPanelID(session, panelId))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setPpPanelPanelID on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setCcPanelPanelInfo function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads one int panel id for the CC panel and answers one status int.
        /// </summary>
        private bool SetCcPanelPanelID(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setCcPanelPanelID), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int panelId;
                if (!ReadInt(out panelId))
                {
                    Log.Instance.WriteLine("Error read panel's id (setCcPanelPanelID), error:", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setCcPanelPanelID(session, panelId))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setCcPanelPanelID on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setCcPanelPanelInfo function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a state int and hands it to the console unchanged for the PP panel LED, then
        /// answers one status int.
        /// </summary>
        private bool SetPpPanelLed(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setPpPanelLed), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int state;
                if (!ReadInt(out state))
                {
                    Log.Instance.WriteLine("Error read panel's id (setPpPanelLed), error:", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setPpPanelLed(session, state))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setPpPanelLed on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

                
            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setPpPanelLed function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a state int and hands it to the console unchanged for the CC panel LED, then
        /// answers one status int.
        /// </summary>
        private bool SetCcPanelLed(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setCcPanelLed), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int state;
                if (!ReadInt(out state))
                {
                    Log.Instance.WriteLine("Error read panel's id (setCcPanelLed), error:", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setCcPanelLed(session, state))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setCcPanelLed on scanner.", Log.Severity.Error);
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }


            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setCcPanelLed function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads the state int before the LED number byte, so the client must send them in that
        /// order. State 0 means off and any other value means on; SetPanelLed, by contrast, treats
        /// only 1 as on.
        /// </summary>
        private bool SetPpPortLed(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setPpPortLed), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int state;
                if (!ReadInt(out state))
                {
                    Log.Instance.WriteLine("Error read panel's id (setPpPortLed), error:", Log.Severity.Error);
                    return false;
                }

                byte ledNum;
                if (!ReadUnsigendChar(out ledNum))
                {
                    Log.Instance.WriteLine("Error read panel's id (setPpPortLed), error:", Log.Severity.Error);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setPpPortLed(session, ledNum, state == 0 ? LedState.off : LedState.on))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setPpPortLed on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setPpPortLed function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// The CC counterpart of SetPpPortLed: the state int first, then the LED number byte, with
        /// 0 meaning off.
        /// </summary>
        private bool SetCcPortLed(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (setCcPortLed), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int state;
                if (!ReadInt(out state))
                {
                    Log.Instance.WriteLine("Error read panel's id (setCcPortLed), error:", Log.Severity.Error);
                    return false;
                }

                byte ledNum;
                if (!ReadUnsigendChar(out ledNum))
                {
                    Log.Instance.WriteLine("Error read panel's id (setPpPortLed), error:", Log.Severity.Error);
                    return false;
                }
                
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.setCcPortLed(session, ledNum, state == 0 ? LedState.off : LedState.on))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing setCcPortLed on scanner.", Log.Severity.Error);
                    }
                }

                

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing setCcPortLed function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. The reply is the software version, hardware version and port count
        /// as single bytes, then the status. The bytes are zero when hardware access is refused.
        /// The layout mirrors the input of SetPpPanelPanelInfo.
        /// </summary>
        private bool GetPpPanelPanelInfo(int sessionId, bool accessHwAllowed)
        {
            
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getPpPanelPanelInfo), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte swVersion = 0, hwVersion = 0, numberOfPorts = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getPpPanelPanelInfo(session, out swVersion, out hwVersion, out numberOfPorts))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getPpPanelPanelInfo on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteUnsignedChar(swVersion))
                {
                    Log.Instance.WriteLine("Error send panel's software version (getPpPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteUnsignedChar(hwVersion))
                {
                    Log.Instance.WriteLine("Error send panel's hardware version (getPpPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteUnsignedChar(numberOfPorts))
                {
                    Log.Instance.WriteLine("Error send number of ports (getPpPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getPpPanelPanelInfo function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// The CC counterpart of GetPpPanelPanelInfo: three bytes, then the status int.
        /// </summary>
        private bool GetCcPanelPanelInfo(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getCcPanelPanelInfo), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                byte swVersion = 0, hwVersion = 0, numberOfPorts = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getCcPanelPanelInfo(session, out swVersion, out hwVersion, out numberOfPorts))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getCcPanelPanelInfo on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteUnsignedChar(swVersion))
                {
                    Log.Instance.WriteLine("Error send panel's software version (getCcPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteUnsignedChar(hwVersion))
                {
                    Log.Instance.WriteLine("Error send panel's hardware version (getCcPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteUnsignedChar(numberOfPorts))
                {
                    Log.Instance.WriteLine("Error send number of ports (getCcPanelPanelInfo), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getCcPanelPanelInfo function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. The reply is the PP panel id as an int, 0 when hardware access is
        /// refused, then the status.
        /// </summary>
        private bool GetPpPanelPanelID(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getPpPanelPanelID), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int panelId = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getPpPanelPanelID(session, out panelId))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getPpPanelPanelID on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt(panelId))
                {
                    Log.Instance.WriteLine("Error send panel's id (getPpPanelPanelID), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getPpPanelPanelID function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Takes no arguments. The reply is the CC panel id as an int, then the status, with 0 when
        /// hardware access is refused.
        /// </summary>
        private bool GetCcPanelPanelID(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (getCcPanelPanelID), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int panelId = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.getCcPanelPanelID(session, out panelId))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing getCcPanelPanelID on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt(panelId))
                {
                    Log.Instance.WriteLine("Error send panel's id (getCcPanelPanelID), error:", Log.Severity.Error);
                    return false;
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) {}
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing getCcPanelPanelID function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a four-byte command (the opcode and three parameters). With hardware access it
        /// passes the command to the PP side, then answers four reply bytes and the status. The
        /// reply starts zeroed, so a refused request answers 0, 0, 0, 0 with Failed.
        /// </summary>
        private bool ExecutePpCommand(int sessionId,  bool accessHwAllowed)
        {

            try
            {
                Session session;
                Command cmd;
                // A failed read returns false before any reply is written. The finally block still
                // closes the stream.
                if (!ExecuteCommandRead(sessionId, out session, out cmd))
                    return false;
                Command replay = new Command();
                replay.opCode = 0;
                replay.param1 = 0;
                replay.param2 = 0;
                replay.param3 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.executePpCommand(session, cmd, out replay))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing executePpCommand on scanner.", Log.Severity.Error);
                    }
                }
                return ExecuteCommandWrite(replay, status);

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing executePpCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }

        }

        /// <summary>
        /// The CC version of ExecutePpCommand, with the same four-byte input, four-byte reply and
        /// trailing status.
        /// </summary>
        private bool ExecuteCcCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                Command cmd;
                if (!ExecuteCommandRead(sessionId, out session, out cmd))
                    return false;
                Command replay = new Command();
                replay.opCode = 0;
                replay.param1 = 0;
                replay.param2 = 0;
                replay.param3 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.executeCcCommand(session, cmd, out replay))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing executeCcCommand on scanner.", Log.Severity.Error);
                    }
                }
                return ExecuteCommandWrite(replay, status);

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing executeCcCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }
        /// <summary>
        /// The scanner version of the four-byte command exchange. The reply is zeroed when hardware
        /// access is refused.
        /// </summary>
        private bool ExecuteScannerCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                Command cmd;
                if (!ExecuteCommandRead(sessionId, out session, out cmd))
                    return false;
                Command replay = new Command();
                replay.opCode = 0;
                replay.param1 = 0;
                replay.param2 = 0;
                replay.param3 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.executeScannerCommand(session, cmd, out replay))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing executeScannerCommand on scanner.", Log.Severity.Error);
                    }
                }
                return ExecuteCommandWrite(replay, status);

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing executeScannerCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Takes no arguments and answers one status int. It has no try/finally, so it leaves the
        /// stream open and lets exceptions reach HandleRequest, whose catch closes the stream.
        /// </summary>
        private bool InitPpAdc(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (InitPpAdc), session id: " + sessionId, Log.Severity.Error);
                return false;
            }
            ActionStatus status = ActionStatus.Failed;
            if (accessHwAllowed)
            {
                status = ActionStatus.Succeed;
                if (!session.console.initPpAdc(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error performing initPpAdc on scanner.", Log.Severity.Error);
                }
            }
            if (!WriteInt((int)status))
            {
                Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                return false;
            }

            return true;
        }



        /// <summary>
        /// The CC counterpart of InitPpAdc, with no arguments, one status int and no close of its
        /// own.
        /// </summary>
        private bool InitCcAdc(int sessionId, bool accessHwAllowed)
        {

            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (InitCcAdc), session id: " + sessionId, Log.Severity.Error);
                return false;
            }
            ActionStatus status = ActionStatus.Failed;
            if (accessHwAllowed)
            {
                status = ActionStatus.Succeed;
                if (!session.console.initCcAdc(session))
                {
                    status = ActionStatus.Failed;
                    Log.Instance.WriteLine("Error performing initCcAdc on scanner.", Log.Severity.Error);
                }
            }
            if (!WriteInt((int)status))
            {
                Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads exactly ten bytes and then an int length. Each slot is set to 0xFF before its
        /// read, and a failed read stops at that slot. The length is not compared with the ten
        /// bytes; both go to the console as they are.
        /// </summary>
        private bool FenratiaWriteCommandRead(int sessionId, out Session session, out byte[] array, out int len)
        {
            session = null;
            array = new byte[10];
            len = 0;            

            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (FenratiaWriteCommandRead), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            for (int i = 0; i < 10; i++)
            {
                array[i] = 0xFF;
                if (!ReadUnsigendChar(out array[i]))
                {
                    Log.Instance.WriteLine("Error reading byte" + i + " %d param (FenratiaWriteCommandRead)", Log.Severity.Error);
                    return false;
                }
            }
            if (!ReadInt(out len))
            {
                Log.Instance.WriteLine("Error reading len param (FenratiaWriteCommandRead)", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Command is a struct filled field by field, and C# requires every field of an out struct
        /// to be assigned before the method returns. That is why all four fields are set to 0xFF
        /// before the session lookup. A read that fails part way leaves the remaining fields at
        /// 0xFF.
        /// </summary>
        private bool ExecuteCommandRead(int sessionId, out Session session, out Command cmd)
        {
            session = null;
            byte l = 0xFF;
            cmd.param3 = cmd.opCode = cmd.param1 = cmd.param2 = l;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (ExecuteCommand), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            if (!ReadUnsigendChar(out cmd.opCode))
            {
                Log.Instance.WriteLine("Error reading opcode (ExecuteCommand)", Log.Severity.Error);
                return false;
            }
            if (!ReadUnsigendChar(out cmd.param1))
            {
                Log.Instance.WriteLine("Error reading param1 (ExecuteCommand)", Log.Severity.Error);
                return false;
            }
            if (!ReadUnsigendChar(out cmd.param2))
            {
                Log.Instance.WriteLine("Error reading param2 (ExecuteCommand)", Log.Severity.Error);
                return false;
            }
            if (!ReadUnsigendChar(out cmd.param3))
            {
                Log.Instance.WriteLine("Error reading param3 (ExecuteCommand)", Log.Severity.Error);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Writes the four reply bytes and then the status int. The || chain stops at the first
        /// failed byte write, so a partial reply is not followed by a status.
        /// </summary>
        private bool ExecuteCommandWrite(Command reply, ActionStatus status)
        {
            if (!WriteUnsignedChar(reply.opCode) || !WriteUnsignedChar(reply.param1) || !WriteUnsignedChar(reply.param2) || !WriteUnsignedChar(reply.param3))
            {
                Log.Instance.WriteLine("Error send reply (executeCommand)", Log.Severity.Error);
                return false;
            }
            if (!WriteInt((int)status))
            {
                Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same four-byte exchange as ExecuteScannerCommand, routed to the scanner's IAP command
        /// path.
        /// </summary>
        private bool ExecuteScannerCommandIAP(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                Command cmd;
                if (!ExecuteCommandRead(sessionId, out session, out cmd))
                    return false;
                Command replay = new Command();
                replay.opCode = 0;
                replay.param1 = 0;
                replay.param2 = 0;
                replay.param3 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.executeScannerCommandIAP(session, cmd, out replay))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing executeScannerCommandIAP on scanner.", Log.Severity.Error);
                    }
                }
                return ExecuteCommandWrite(replay, status);

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing executeScannerCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Same four-byte exchange as ExecutePpCommand, routed to the PP IAP command path.
        /// </summary>
        private bool ExecutePpCommandIAP(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                Command cmd;
                if (!ExecuteCommandRead(sessionId, out session, out cmd))
                    return false;
                Command replay = new Command();
                replay.opCode = 0;
                replay.param1 = 0;
                replay.param2 = 0;
                replay.param3 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.executePpCommandIAP(session, cmd, out replay))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing executePpCommandIAP on scanner.", Log.Severity.Error);
                    }
                }
                return ExecuteCommandWrite(replay, status);

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing executePpCommandIAP function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Same four-byte exchange as ExecuteCcCommand, routed to the CC IAP command path.
        /// </summary>
        private bool ExecuteCcCommandIAP(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                Command cmd;
                if (!ExecuteCommandRead(sessionId, out session, out cmd))
                    return false;
                Command replay = new Command();
                replay.opCode = 0;
                replay.param1 = 0;
                replay.param2 = 0;
                replay.param3 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.executeCcCommandIAP(session, cmd, out replay))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing executeCcCommandIAP on scanner.", Log.Severity.Error);
                    }
                }
                return ExecuteCommandWrite(replay, status);

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing executeCcCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// The input is ten raw bytes and an int length, read by FenratiaWriteCommandRead. The
        /// output is one status int. The array created here is replaced by the helper's out value.
        /// </summary>
        private bool FenratiaWriteCCCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                byte[] array = new byte[10];
                int len = 0;
                if (!FenratiaWriteCommandRead(sessionId, out session, out array, out len))
                    return false;              
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.FenratiaWriteCCCommand(array, len))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing FenratiaWriteCCCommand on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing FenratiaWriteCCCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;

        }

        /// <summary>
        /// The PP counterpart of FenratiaWriteCCCommand: ten bytes and a length in, one status int
        /// out.
        /// </summary>
        private bool FenratiaWritePPCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                byte[] array = new byte[10];
                int len = 0;
                if (!FenratiaWriteCommandRead(sessionId, out session, out array, out len))
                    return false;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.FenratiaWritePPCommand(array, len))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing FenratiaWritePPCommand on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing FenratiaWritePPCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;

        }

        /// <summary>
        /// Reads an int length. The reply is the status int followed by the command bytes, the
        /// reverse of the value-then-status order most handlers use. All bytes are zero when
        /// hardware access is refused.
        /// </summary>
        private bool FenratiaReadCCCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                int len = 0;

                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (FenratiaReadCCCommand), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                if (!ReadInt(out len))
                {
                    Log.Instance.WriteLine("Error reading len param (FenratiaReadCCCommandRead)", Log.Severity.Error);
                    return false;
                }


                FenratiaCommand array = new FenratiaCommand();
                array.byte1 = array.byte2 = array.byte3 = array.byte4 = array.byte5 = array.byte6 = array.byte7 = array.byte8 = array.byte9 = array.byte10 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.FenratiaReadCCCommand(out array, len))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing FenratiaReadCCCommand on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
                // The allocated buffer is replaced at once by ToByteArray's result, so the number
                // of bytes on the wire is that array's length. The result of each byte write is
                // not checked.
                byte[] b = new byte[numOfFenratiaCmdBytes];
                b = array.ToByteArray();
                foreach (byte bb in b)
                    WriteUnsignedChar(bb);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing FenratiaReadCCCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;

        }

        /// <summary>
        /// The PP counterpart of FenratiaReadCCCommand: a length int in, then the status int
        /// followed by the bytes.
        /// </summary>
        private bool FenratiaReadPPCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;
                int len = 0;

                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (FenratiaReadPPCommand), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                if (!ReadInt(out len))
                {
                    Log.Instance.WriteLine("Error reading len param (FenratiaReadPPCommandRead)", Log.Severity.Error);
                    return false;
                }


                FenratiaCommand array = new FenratiaCommand();
                array.byte1 = array.byte2 = array.byte3 = array.byte4 = array.byte5 = array.byte6 = array.byte7 = array.byte8 = array.byte9 = array.byte10 = 0;
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.FenratiaReadPPCommand(out array, len))
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing FenratiaReadPPCommand on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
                byte[] b = new byte[numOfFenratiaCmdBytes];
                b = array.ToByteArray();
                foreach (byte bb in b)
                    WriteUnsignedChar(bb);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing FenratiaReadPPCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;

        }

        /// <summary>
        /// Takes no arguments. It flushes the PP side when hardware access is allowed and answers
        /// one status int.
        /// </summary>
        private bool FenratiaFlushPPCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;

                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (FenratiaFlushPPCommand), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.FenratiaFlushPPCommand())
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing FenratiaFlushPPCommand on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing FenratiaFlushPPCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;

        }

        /// <summary>
        /// Takes no arguments. It flushes the CC side when hardware access is allowed and answers
        /// one status int.
        /// </summary>
        private bool FenratiaFlushCCCommand(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session;

                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (FenratiaFlushCCCommand), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }
                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    status = ActionStatus.Succeed;
                    if (!session.console.FenratiaFlushCCCommand())
                    {
                        status = ActionStatus.Failed;
                        Log.Instance.WriteLine("Error performing FenratiaFlushCCCommand on scanner.", Log.Severity.Error);
                    }
                }
                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing FenratiaFlushCCCommand function, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;

        }

        /// <summary>
        /// Takes no arguments and asks StartupManager to renew the address, then answers 0 once
        /// that call returns. A failure shows up only as an exception, which is logged with nothing
        /// sent.
        /// </summary>
        private bool RenewIp(int sessionId, bool accessHwAllowed)
        {
            try
            {
                StartupManager.Instance.RenewIpAddress();
                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console RenewIp" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a port type byte, a 1-based port number byte and an LED state byte. Port type 1
        /// maps to ScannerPortType 1, every other value to 0, and an LED state of 1 means blink.
        /// The reply is the status, then exactly DEFAULT_NUMBER_OF_PORTS shorts, 1 for a Connected
        /// result and 0 otherwise.
        /// </summary>
        private bool TestPortUseType1(int sessionId, bool accessHwAllowed)
        {

            try
            {

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (TestPortUseType1), session id: " + sessionId, Log.Severity.Trace);
                    return false;
                }

                byte portType;
                if (!ReadUnsigendChar(out portType))
                {
                    Log.Instance.WriteLine("Error read panel's type (TestPortUseType1), error:", Log.Severity.Trace);
                    return false;
                }

                byte portNum;
                if (!ReadUnsigendChar(out portNum))
                {
                    Log.Instance.WriteLine("Error reading port number (TestPortUseType1)", Log.Severity.Trace);
                    return false;
                }

                byte ledState;
                if (!ReadUnsigendChar(out ledState))
                {
                    Log.Instance.WriteLine("Error reading isHigh (TestPortUseType1)", Log.Severity.Trace);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                byte numOfPorts = Scanner.Panel.DEFAULT_NUMBER_OF_PORTS;
                // The array is allocated up front so a refused request still has one result per
                // port to report. PanelPortUseTest replaces it through its out parameter.
                TestResult[] res = new TestResult[numOfPorts];
                if (accessHwAllowed)
                {
                    // Port numbers are 1-based on the wire. Byte arithmetic wraps, so port 0
                    // becomes index 255.
                    byte portIndex = (byte)(portNum - 1);
                    bool blink = (ledState == 1) ? true: false;
                    ScannerPortType type = (ScannerPortType)((portType == 1) ? 1 : 0);
                    if (session.console.PanelPortUseTest(type, portIndex, blink, out res))
                    {
                        status = ActionStatus.Succeed;                                                
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (TestPortUseType1)", Log.Severity.Trace);
                    return false;
                }

                for (int i = 0; i < numOfPorts; i++)
                {
                    WriteShort((res[i] == Scanner.Hardware.TestResult.Connected ? (short)1 : (short)0));
                }

                return true;
            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error testing panel port use(TestPortUseType1), error:" + ex.Message, Log.Severity.Trace);
                // The failure path sends 0 and then the message. Every log line in this handler
                // uses Trace severity.
                WriteFailureStatus(ex);
                return false;
            }
            finally
            {
                Close();
            }
            
        }

        /// <summary>
        /// Reads four bytes: the port number, the port type, the port count and the LED cycle
        /// count. The port number comes before the type here, the reverse of TestPortUseType1. Only
        /// the status int is returned.
        /// </summary>
        private bool TestPanelPortsLeds(int sessionId, bool accessHwAllowed)
        {

            try
            {

                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (TestPanelPortsLeds), session id: " + sessionId, Log.Severity.Trace);
                    return false;
                }

                byte portNum;
                if (!ReadUnsigendChar(out portNum))
                {
                    Log.Instance.WriteLine("Error read port number (TestPanelPortsLeds), error:", Log.Severity.Trace);
                    return false;
                }

                byte portType;
                if (!ReadUnsigendChar(out portType))
                {
                    Log.Instance.WriteLine("Error reading panel type (TestPanelPortsLeds)", Log.Severity.Trace);
                    return false;
                }

                byte numberOfPorts;
                if (!ReadUnsigendChar(out numberOfPorts))
                {
                    Log.Instance.WriteLine("Error reading number of ports (TestPanelPortsLeds)", Log.Severity.Trace);
                    return false;
                }

                byte ledCycles;
                if (!ReadUnsigendChar(out ledCycles))
                {
                    Log.Instance.WriteLine("Error reading LEDs cycles (TestPanelPortsLeds)", Log.Severity.Trace);
                    return false;
                }

                ActionStatus status = ActionStatus.Failed;
                if (accessHwAllowed)
                {
                    ScannerPortType type = (ScannerPortType)((portType == 1) ? 1 : 0);
                    
                    // The port number is made 0-based here, and the type is mapped as in
                    // TestPortUseType1, where only 1 selects ScannerPortType 1.
                    if (session.console.TestPanelPortsLeds((byte)(portNum - 1), type, numberOfPorts, ledCycles))
                    {
                        status = ActionStatus.Succeed;
                    }
                }

                if (!WriteInt((int)status))
                {
                    Log.Instance.WriteLine("Error writing action status (TestPanelPortsLeds)", Log.Severity.Trace);
                    return false;
                }
                
                return true;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error testing panel port use(TestPanelPortsLeds), error:" + ex.Message, Log.Severity.Trace);
                WriteFailureStatus(ex);
                return false;
            }
            finally
            {
                Close();
            }

        }

        #region lcd cpmmands

        /// <summary>
        /// Reads a file name and answers one status int. On success the thread then waits on the
        /// LCD controller's completion event, as UpdateScannerFirmware does for the scanner, with
        /// no timeout.
        /// </summary>
        private bool UpdateLcdFirmware(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (UpdateLcdFirmware), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            string fileName;
            if (!ReadString(out fileName, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading firmware filename", Log.Severity.Error);
                return false;
            }

            bool bRet = session.console.UpdateLcdFirmware(fileName);

            ActionStatus status = bRet ? ActionStatus.Succeed : ActionStatus.Failed;
            WriteInt((int)status);

            if (status == ActionStatus.Succeed)
            {
                Scanner.I2C.LCDController.Instance.InitAfterUpdateCompletedEvent.WaitOne();
            }
            return bRet;
        }

        /// <summary>
        /// Takes no arguments. The reply is the LCD version string, then Succeed. When the console
        /// call fails, nothing is written before the finally closes the stream.
        /// </summary>
        private bool GetLcdInfo(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetLcdInfo), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                string lcdVersionStr;

                if (!session.console.getLcdInfo(session, out lcdVersionStr))
                {
                    Log.Instance.WriteLine("Error getting LCD info", Log.Severity.Error);
                    return false;
                }

                WriteString(lcdVersionStr);                

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting scanner info, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }
        #endregion

        #region LcdTest
        /// <summary>
        /// Calls Console.RestoreToDefault and then empties the whole session list, as LogOut does.
        /// The reply is 0 on success and 3 on failure.
        /// </summary>
        private bool RestoreToDefault(int sessionId, bool accessHwAllowed)
        {
            try
            {
                if (!Console.RestoreToDefault())
                {
                    Log.Instance.WriteLine("Error logout ", Log.Severity.Error);
                    if (!WriteInt((int)3))
                    {
                        Log.Instance.WriteLine("Error writing session id", Log.Severity.Error);
                    }
                    return false;
                }
                m_sessions.Clear();

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console restore to default" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a start int. A start of 0 is passed to Console.ExecuteLcdTest even without
        /// hardware access, while any other value needs it. A refused request still answers 0, and
        /// a failing test answers 3.
        /// </summary>
        private bool ExecuteLcdTest(int sessionId, bool accessHwAllowed)
        {
            try
            {
                int start;
                if (!ReadInt(out start))
                {
                    Log.Instance.WriteLine("Error getting start param (ExecuteLcdTest)", Log.Severity.Error);
                    return false;
                }

                if (accessHwAllowed || start == 0)
                {
                    if (!Console.ExecuteLcdTest(start))
                    {
                        Log.Instance.WriteLine("Error executing LCD test ", Log.Severity.Error);
                        if (!WriteInt((int)3))
                        {
                            Log.Instance.WriteLine("Error writing session id", Log.Severity.Error);
                        }
                        return false;
                    }
                }

                if (!WriteInt((int)0))  
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console ExecuteLcdTest" + ex.Message, Log.Severity.Error);
                return false;
            }

            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads a button number. The reply is 0 followed by a short holding the button state,
        /// which is 0 when hardware access is refused.
        /// </summary>
        private bool ExecuteButtonTest(int sessionId, bool accessHwAllowed)
        {
            try
            {
                int buttonNum;
                if (!ReadInt(out buttonNum))
                {
                    Log.Instance.WriteLine("Error getting button number (ExecuteButtonTest)", Log.Severity.Error);
                    return false;
                }
                
                bool buttonState = false;
                if (accessHwAllowed)
                {
                    buttonState = Console.ExecuteButtonTest(buttonNum);
                }
               

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
                WriteShort(buttonState ? (short)1 : (short)0);

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console ExecuteButtonTest" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Like ExecuteLcdTest but keyed on an LED state int, where 0 is allowed without hardware
        /// access. It looks up a session first, but Console.ExecuteStatusLedTest does not receive
        /// it.
        /// </summary>
        private bool ExecuteStatusLedTest(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (ExecuteStatusLedTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int ledState;
                if (!ReadInt(out ledState))
                {
                    Log.Instance.WriteLine("Error getting start param (ExecuteStatusLedTest)", Log.Severity.Error);
                    return false;
                }
                if (accessHwAllowed || ledState == 0 )
                {
                    if (!Console.ExecuteStatusLedTest(ledState))
                    {
                        Log.Instance.WriteLine("Error executing status Led test ", Log.Severity.Error);
                        if (!WriteInt((int)3))
                        {
                            Log.Instance.WriteLine("Error writing session id", Log.Severity.Error);
                        }
                        return false;
                    }
                }

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console ExecuteStatusLedTest" + ex.Message, Log.Severity.Error);
                return false;
            }

            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads an LED state int. With hardware access, or when the state is 0, the shared
        /// back-LED thread is stopped first. State 1 then starts a new thread for ALL, and any
        /// other value clears the ALL LEDs. The reply is always 0.
        /// </summary>
        private bool ExecuteBackLedsTest(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (ExecuteBackLedsTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int ledState;
                if (!ReadInt(out ledState))
                {
                    Log.Instance.WriteLine("Error getting start param (ExecuteBackLedsTest)", Log.Severity.Error);
                    return false;
                }
                
                if (accessHwAllowed || ledState == 0)
                {
                    if (ScannerBackPortsTest != null)
                    {
                        ScannerBackPortsTest.Stop();
                        ScannerBackPortsTest = null;
                    }
                    if (ledState == 1)
                        ScannerBackPortsTest = new ScannerBackPortsTestThread(session, ScannerBackPortsTestThread.LEDsType.ALL);
                    else
                        ScannerBackPortsTestThread.ClearLEDs(session, ScannerBackPortsTestThread.LEDsType.ALL);
                }

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console ExecuteBackLedsTest" + ex.Message, Log.Severity.Error);
                return false;
            }

            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Same flow as ExecuteBackLedsTest for the WO group, except that state 0 is not exempt.
        /// Without hardware access nothing happens, but 0 is still sent.
        /// </summary>
        private bool ExecuteBackWoLedsTest(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (ExecuteBackWoLedsTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int ledState;
                if (!ReadInt(out ledState))
                {
                    Log.Instance.WriteLine("Error getting start param (ExecuteBackWoLedsTest)", Log.Severity.Error);
                    return false;
                }
                if (accessHwAllowed )
                {
                    if (ScannerBackPortsTest != null)
                    {
                        ScannerBackPortsTest.Stop();
                        ScannerBackPortsTest = null;
                    }
                    if (ledState == 1)
                        ScannerBackPortsTest = new ScannerBackPortsTestThread(session, ScannerBackPortsTestThread.LEDsType.WO);
                    else
                        ScannerBackPortsTestThread.ClearLEDs(session, ScannerBackPortsTestThread.LEDsType.WO);
                }

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console ExecuteBackWoLedsTest" + ex.Message, Log.Severity.Error);
                return false;
            }

            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Same flow as ExecuteBackWoLedsTest for the PO group. Only hardware access lets it stop,
        /// start or clear anything.
        /// </summary>
        private bool ExecuteBackPowerLedsTest(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (ExecuteBackPowerLedsTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                int ledState;
                if (!ReadInt(out ledState))
                {
                    Log.Instance.WriteLine("Error getting start param (ExecuteBackPowerLedsTest)", Log.Severity.Error);
                    return false;
                }
                if (accessHwAllowed)
                {
                    if (ScannerBackPortsTest != null)
                    {
                        ScannerBackPortsTest.Stop();
                        ScannerBackPortsTest = null;
                    }
                    if (ledState == 1)
                        ScannerBackPortsTest = new ScannerBackPortsTestThread(session, ScannerBackPortsTestThread.LEDsType.PO);
                    else
                        ScannerBackPortsTestThread.ClearLEDs(session, ScannerBackPortsTestThread.LEDsType.PO);
                }

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console ExecuteBackPowerLedsTest" + ex.Message, Log.Severity.Error);
                return false;
            }

            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Runs Console.QuickNewInstallation only with hardware access and answers 0 either way.
        /// The installation's own result is not reported.
        /// </summary>
        private bool QuickNewInstallation(int sessionId, bool accessHwAllowed)
        {
            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (StopPortsTest), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                if (accessHwAllowed)
                {
                    Console.QuickNewInstallation();
                }

                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
                return true;

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error stopping ports test, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Takes no arguments. The reply is 0, then a short, 1 or 0, from
        /// Console.IsScannerInFactoryMode, the same check HandleRequest uses for accessHwAllowed.
        /// </summary>
        private bool IsScannerInFactoryMode(int sessionId, bool accessHwAllowed)
        {
            try
            {
                bool res =  Console.IsScannerInFactoryMode();
                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
                WriteShort(res ? (Int16)1 : (Int16)0);

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console IsScannerInFactoryMode" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        /// <summary>
        /// Reads an image file name and answers one status int. The handler does not wait for
        /// completion and has no try/finally, so exceptions reach HandleRequest.
        /// </summary>
        private bool UpdateImage(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (UpdateImage), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            string fileName;
            if (!ReadString(out fileName, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading image filename", Log.Severity.Error);
                return false;
            }

            bool bRet = session.console.UpdateImage(fileName);

            ActionStatus status = bRet ? ActionStatus.Succeed : ActionStatus.Failed;
            WriteInt((int)status);

            return bRet;
        }

        /// <summary>
        /// Reads a button number and a start parameter; a failed read is only logged, and
        /// processing continues. The reply, 0 and a short 1, is written before any test runs, and
        /// both values are stored in Console. The handler returns false when access is refused,
        /// even though the client has already received the success-shaped reply.
        /// </summary>
        private bool ExecuteButtonTestForEver(int sessionId, bool accessHwAllowed)
        {
            try
            {
                int buttonNum;
                if (!ReadInt(out buttonNum))
                {
                    Log.Instance.WriteLine("Error getting button number (ExecutebuttonTestForEver)", Log.Severity.Error);
                }

                int startParam;
                if (!ReadInt(out startParam))
                {
                    Log.Instance.WriteLine("Error getting start param (ExecutebuttonTestForEver)", Log.Severity.Error);
                }

                bool valid = true;
                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                }
                WriteShort(valid ? (short)1 : (short)0);
                Console.StartParamForButtonNumTest = startParam;
                Console.ButtonNumTest = buttonNum;
                if (accessHwAllowed)
                {
                    if (!Console.ExecuteButtonTestForEver(buttonNum,startParam))
                    {
                        Log.Instance.WriteLine("Error executing button test ", Log.Severity.Error);
                        return false;
                    }
                    return true;
                }
                return false;

            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in executing button test for ever" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }
        #endregion

        /// <summary>
        /// Takes no arguments. The reply is the image version string, then Succeed. If the console
        /// call fails, no status is sent.
        /// </summary>
        private bool GetImageVersion(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetImageVersion), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                string stringVersion;

                if (!session.console.getImageVersion(session, out stringVersion))
                {
                    Log.Instance.WriteLine("Error getting scanner info", Log.Severity.Error);
                    return false;
                }

                WriteString(stringVersion);

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting scanner info, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Takes no arguments. The reply is the scanner software version string, then Succeed. If
        /// the console call fails, nothing is written.
        /// </summary>
        private bool GetScannerSwVersion(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetScannerSwVersion), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                string stringVersion;

                if (!session.console.getScannerSwVersion(session, out stringVersion))
                {
                    Log.Instance.WriteLine("Error getting scanner info", Log.Severity.Error);
                    return false;
                }

                WriteString(stringVersion);

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting scanner info, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Takes no arguments. The reply is the license GUID string, then Succeed. If the console
        /// call fails, the stream closes with nothing written.
        /// </summary>
        private bool GetLicenseGuid(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetLicenseGuid), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                string stringVersion;

                if (!session.console.getLicenseGuid(session, out stringVersion))
                {
                    Log.Instance.WriteLine("Error getting scanner info", Log.Severity.Error);
                    return false;
                }

                WriteString(stringVersion);

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }
            catch (ThreadAbortException) {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting license guid, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Takes no arguments. The reply is the eboot version string, then Succeed. If the console
        /// call fails, no status is sent.
        /// </summary>
        private bool GetEbootVersion(int sessionId, bool accessHwAllowed)
        {

            try
            {
                Session session = null;
                if ((session = GetSession(sessionId)) == null)
                {
                    Log.Instance.WriteLine("Error getting valid session (GetEbootVersion), session id: " + sessionId, Log.Severity.Error);
                    return false;
                }

                string stringVersion;

                if (!session.console.getEbootVersion(session, out stringVersion))
                {
                    Log.Instance.WriteLine("Error getting scanner info", Log.Severity.Error);
                    return false;
                }

                WriteString(stringVersion);

                ActionStatus status = ActionStatus.Succeed;
                WriteInt((int)status);

                return true;
            }
            catch (ThreadAbortException){
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error getting eboot version , error:" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Reads three strings in order: the source check, the scanner id and the license key. It
        /// answers one status int. Without hardware access no license is created and Failed is
        /// sent, and the return value matches the status.
        /// </summary>
        private bool CreateLicense(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (CreateLicense), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            string sourceCheck;
            if (!ReadString(out sourceCheck, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading sourceCheck", Log.Severity.Error);
                return false;
            }

            string scannerId;
            if (!ReadString(out scannerId, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading scannerId", Log.Severity.Error);
                return false;
            }

            string licenseKey;
            if (!ReadString(out licenseKey, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading licenseKey", Log.Severity.Error);
                return false;
            }


            bool isCreated = false;
            if (accessHwAllowed)
            {
                isCreated = session.console.CreateLicense(sourceCheck, scannerId, licenseKey);
            }

            ActionStatus status = isCreated ? ActionStatus.Succeed : ActionStatus.Failed;
            WriteInt((int)status);

            return isCreated;
        }

        /// <summary>
        /// Reads an eboot version string. With hardware access it passes the string to
        /// UpdateEbootVersion and answers one status int, which is Failed when access is refused.
        /// </summary>
        private bool UpdateEbootVersion(int sessionId, bool accessHwAllowed)
        {
            Session session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (UpdateEbootVersion), session id: " + sessionId, Log.Severity.Error);
                return false;
            }

            string ebootVersion = null;
            if (!ReadString(out ebootVersion, Max_String_Size))
            {
                Log.Instance.WriteLine("Error reading ebootVersion", Log.Severity.Error);
                return false;
            }

            bool isUpdated = false;
            if (accessHwAllowed)
            {
                isUpdated = session.console.UpdateEbootVersion(ebootVersion);
            }
            
            ActionStatus status = isUpdated ? ActionStatus.Succeed : ActionStatus.Failed;
            WriteInt((int)status);

            return isUpdated;
        }

        /// <summary>
        /// Reads a button number. The reply is 0 followed by a short holding
        /// Console.GetButtonTestForEverResults for that button, or 0 when hardware access is
        /// refused.
        /// </summary>
        private bool GetButtonTestResults(int sessionId, bool accessHwAllowed)
        {
            try
            {
                int buttonNum;
                if (!ReadInt(out buttonNum))
                {
                    Log.Instance.WriteLine("Error getting button number (GetButtonTestResults)", Log.Severity.Error);
                    return false;
                }
                
                bool buttonState = false;
                if (accessHwAllowed)
                {
                    buttonState = Console.GetButtonTestForEverResults(buttonNum);
                }
                      
                
                if (!WriteInt((int)0))
                {
                    Log.Instance.WriteLine("Error adding new session", Log.Severity.Error);
                    return false;
                }
                WriteShort(buttonState ? (short)1 : (short)0);

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error in console GetButtonTestResults" + ex.Message, Log.Severity.Error);
                return false;
            }
            finally
            {
                Close();
            }
            return true;
        }

        #region tests

        /// <summary>
        /// The I/O layout is declared rather than written out: two bytes come in (the panel type
        /// and port number), two strings go out, then the status. PerformConsoleProxyFunction does
        /// the reading, the writing and the close. Only the values go on the wire, in list order;
        /// the parameter names are never sent.
        /// </summary>
        private bool GetPanelFwAndHwVersion(int sessionId, bool accessHwAllowed)
        {
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));
                inputParameters.Add(new ConsoleParameter("portNum", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                outputParameters.Add(new ConsoleParameter("panelFW", typeof(string)));
                outputParameters.Add(new ConsoleParameter("panelHW", typeof(string)));
                
                Session session;
                // The session is resolved after the lists are built but before any input byte is
                // read. A failed lookup therefore leaves the inputs unread and the stream open.
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.GetPanelFwAndHwVersion, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// One byte comes in and one short goes out, then the status. The output is preset to 0
        /// before the handler runs.
        /// </summary>
        private bool SetDefaultState(int sessionId, bool accessHwAllowed)
        {
            //closePanels
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("closePanels", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                outputParameters.Add(new ConsoleParameter("returnValue", typeof(Int16)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.SetDefaultState, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// One panel type byte comes in. The reply is a single short result, then the status.
        /// </summary>
        private bool SetChannelStateTest(int sessionId, bool accessHwAllowed)
        {
            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                outputParameters.Add(new ConsoleParameter("returnValue", typeof(Int16)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.SetChannelStateTest, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// One panel type byte comes in. The output is DEFAULT_NUMBER_OF_PORTS channel-state ints
        /// followed by the same number of ADC ints. With a constant of 4, the client reads eight
        /// ints (named channelState0 to 3 and ADC4 to 7) and then the status.
        /// </summary>
        private bool TestChannelState(int sessionId, bool accessHwAllowed)
        {
            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("channelState" + i, typeof(int)));
                for (i = Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS*2; i++)
                    outputParameters.Add(new ConsoleParameter("ADC" + i, typeof(int)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestChannelState, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// Same shape as TestChannelState: one byte in, and twice DEFAULT_NUMBER_OF_PORTS ints out.
        /// The ADC names here restart at 0, which changes only the labels, not the order on the
        /// wire.
        /// </summary>
        private bool TestP2P(int sessionId, bool accessHwAllowed)
        {

            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("p2pState" + i, typeof(int)));
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("p2pADC" + i, typeof(int)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestP2P, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// One panel type byte comes in. The output is one short per port, DEFAULT_NUMBER_OF_PORTS
        /// in all, each preset to 0.
        /// </summary>
        private bool TestPortUse(int sessionId, bool accessHwAllowed)
        {
            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("portState" + i, typeof(Int16)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestPortUse, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }


        /// <summary>
        /// One panel type byte comes in. The output is the inductor-state ints for every port, then
        /// the inductor ADC ints for every port, then the status.
        /// </summary>
        private bool TestInductorAndADC(int sessionId, bool accessHwAllowed)
        {
            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("inductorState" + i, typeof(int)));
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("inductorADC" + i, typeof(int)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestInductorAndADC, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// One panel type byte comes in. The output is only the inductor-state ints, one per port,
        /// then the status.
        /// </summary>
        private bool TestInductor(int sessionId, bool accessHwAllowed)
        {
            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("inductorState" + i, typeof(int)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestInductor, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// Four bytes come in, in this order: the panel type, the PC type, the reversed-PC flag and
        /// the connected-test flag. The output is one result int per port, followed by one ADC int
        /// per port.
        /// </summary>
        private bool TestPcP2p(int sessionId, bool accessHwAllowed)
        {
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));
                inputParameters.Add(new ConsoleParameter("pcType", typeof(byte)));
                inputParameters.Add(new ConsoleParameter("reversedPC", typeof(byte)));
                inputParameters.Add(new ConsoleParameter("connectedTest", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("pcResult" + i, typeof(int)));
                for (i= Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS*2; i++)
                    outputParameters.Add(new ConsoleParameter("pcp2pADC" + i, typeof(int)));


                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestPcP2p, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// One PC type byte comes in. The output is the patching result ints for every port, then
        /// the patching ADC ints, then the status.
        /// </summary>
        private bool TestPatchingAndADC(int sessionId, bool accessHwAllowed)
        {
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("pctype", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("patchingResult" + i, typeof(int)));
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("patchingADC" + i, typeof(int)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestPatchingAndADC, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// One PC type byte comes in. The output is only the patching result ints, one per port.
        /// </summary>
        private bool TestPatching(int sessionId, bool accessHwAllowed)
        {
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("pctype", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                int i;
                for (i = 0; i < Scanner.Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                    outputParameters.Add(new ConsoleParameter("patchingResult" + i, typeof(int)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.TestPatching, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

       

        /// <summary>
        /// One panel type byte comes in, and one short return value goes out before the status.
        /// </summary>
        private bool SetLedsTestOn(int sessionId, bool accessHwAllowed)
        {
            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                outputParameters.Add(new ConsoleParameter("returnValue", typeof(Int16)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.SetLedsTestOn, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// The panel type and port number bytes come in, in that order, and one short return value
        /// goes out.
        /// </summary>
        private bool SetPortLedOn(int sessionId, bool accessHwAllowed)
        {
            //panelType,portNum
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));
                inputParameters.Add(new ConsoleParameter("portNum", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                outputParameters.Add(new ConsoleParameter("returnValue", typeof(Int16)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.SetPortLedOn, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        /// <summary>
        /// One panel type byte comes in. One short return value is sent, then the status int.
        /// </summary>
        private bool CheckPanelAlive(int sessionId, bool accessHwAllowed)
        {
            //panelType
            try
            {
                List<ConsoleParameter> inputParameters = new List<ConsoleParameter>();
                inputParameters.Add(new ConsoleParameter("panelType", typeof(byte)));

                List<ConsoleParameter> outputParameters = new List<ConsoleParameter>();
                outputParameters.Add(new ConsoleParameter("returnValue", typeof(Int16)));

                Session session;
                if (!CheckSession(sessionId, out session))
                    return false;

                return PerformConsoleProxyFunction(accessHwAllowed, session.console.CheckPanelAlive, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                return false;
            }

        }

        #endregion

        #endregion
           
        #endregion

        #region session methods
        /// <summary>
        /// Reads the client's session id. A negative id selects the unstable-port variant: the sign
        /// is dropped and unstablePortTest is set, so -42 looks up session 42 with the flag on. A
        /// match that has expired is removed and reported as null, like a missing session.
        /// </summary>
        private Session ReceiveSession()
        {
            int sessionId;
            if (!ReadInt(out sessionId))
            {
                Log.Instance.WriteLine("Error, unable to read session id from client.", Log.Severity.Error);
                return null;
            }
            // Reset on every lookup, so a flag left by an earlier request does not carry over
            // unless this id is negative too.
            unstablePortTest = false;
            if (sessionId < 0)
            {
                sessionId *= -1;
                unstablePortTest = true;
            }

            foreach (Session s in m_sessions)
            {
                if (s.m_id == sessionId)
                {
                   if (s.IsExpaired())
                    {
                        // The list is changed inside the foreach, and the loop ends at once
                        // through the return, so the enumerator is not used again after the
                        // change.
                        m_sessions.Remove(s);
                        return null;
                    }
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes one status int after trying to read the id: 0 for a live session, 1 when none was
        /// found (including an unreadable id or one just dropped as expired) and 2 when IsExpaired
        /// reports expiry at this second check. The result is false whenever the status is not 0 or
        /// the write fails.
        /// </summary>
        private bool IsValidSession(out int sessionId)
        {
            sessionId = -1;
            Session session;
            bool result = true;
            int writeStatus = 0;
                       
            session = ReceiveSession();
            if (session == null)
            {
                writeStatus = 1;
                result = false;
            }
            else
            {
                if (session.IsExpaired())
                {
                    Log.Instance.WriteLine("Info, attempt to invoke a method with expired session ID",Log.Severity.Info);
                    writeStatus = 2;
                    result = false;
                }
            }
            if (!WriteInt(writeStatus))
            {
                Log.Instance.WriteLine("Error, unable to write session status to client.", Log.Severity.Error);
                result = false;
            }
            // The out id is the found session's ID even when the result is false, for example
            // after a failed status write.
            if (session != null) { sessionId = session.ID; }
            return result;
        }

        /// <summary>
        /// Removes at most one stored session whose user has the same name and password, then
        /// appends the new one. The method always returns true. Stored sessions with a null user
        /// are skipped in the comparison.
        /// </summary>
        private bool AddSession(Session newSession)
        {
            foreach(Session session in m_sessions)
            {
                if (session.user != null && session.user.name == newSession.user.name && session.user.password == newSession.user.password){
                    m_sessions.Remove(session);
                    break;
                }
            }
            m_sessions.Add(newSession);
            return true;
        }

        /// <summary>
        /// Returns the first stored session whose user name matches and sets its last-access time
        /// to now. Expiry is not checked here, so an expired session can be found and refreshed.
        /// </summary>
        private Session IsLoggenIn(string username)
        {
            foreach (Session session in m_sessions)
            {
                if (session.user.name == username)
                {
                    session.m_lastAccessed = DateTime.Now;
                    return session;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the live session with this id. When the id is unknown, or its session has
        /// expired and is removed, a session from Console.LogIn(null, null) is created, stored and
        /// returned instead. The caller then holds a session whose ID may differ from the one it
        /// asked for.
        /// </summary>
        private Session GetSession(int sessionId)
        {
            foreach (Session session in m_sessions)
            {
                if (session.m_id == sessionId)
                {
                    if (session.IsExpaired())
                    {
                        m_sessions.Remove(session);
                        break;
                    }
                    return session;
                }
            }

            //create new session
            Session newSession = Console.LogIn(null, null);
            AddSession(newSession);
            return newSession;
        }
        #endregion

        #region network methods
        /// <summary>
        /// Reads into a maxLen buffer and decodes receivedSize − 1 bytes as ASCII, dropping the
        /// terminator that the size counts. For example, "abc" plus the zero byte gives
        /// receivedSize 4 and the string "abc". A receivedSize of 0 makes the count −1, so
        /// GetString throws and the catch returns false with str null.
        /// </summary>
        private bool ReadString(out string str, int maxLen)
        {
            str = null;
            try
            {
                int receivedSize = 0;
                byte[] buf = new byte[maxLen];

                bool retVal = TypedNetworkStreamImpl.readString(m_stream, buf, maxLen, out receivedSize);
                // The string is decoded before retVal is looked at, so a false return can still
                // come with a decoded string.
                str = ASCIIEncoding.ASCII.GetString(buf, 0, receivedSize - 1);
                return retVal;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error reading client string, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Fills a new buffer of maxLen bytes. The received size is not passed back, so a caller
        /// sees the full buffer length whatever arrived.
        /// </summary>
        private bool ReadBinary(out byte[] buf, int maxLen)
        {
            buf = null;
            try
            {
                buf = new byte[maxLen];
                int receivedSize;
                bool retVal = TypedNetworkStreamImpl.readBinary(m_stream, buf, maxLen, out receivedSize);
                return retVal;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error reading client binary data, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Passes the handle by ref so the stream implementation can update it. Handlers call this
        /// from their finally blocks once their reply is written.
        /// </summary>
        private bool Close()
        {
            
            bool retMid = TypedNetworkStreamImpl.close(ref  m_stream);
            return retMid;
        }

        private bool SetTimeout(int sec, int uSec)
        {
            bool retVal = TypedNetworkStreamImpl.setTimeout(m_stream, sec, uSec);
            return retVal;
        }

        private bool IsConnected()
        {
            bool retVal = TypedNetworkStreamImpl.isConnected(m_stream);
            return retVal;
        }

        private bool WriteInt(int i)
        {
            bool retVal = TypedNetworkStreamImpl.writeInt(m_stream, i);
            return retVal;
        }

        private bool WriteShort(short s) {
            bool retVal = TypedNetworkStreamImpl.writeShort(m_stream, s);            
            return retVal;
        }

        private bool WriteChar(byte c) {
            bool retVal = TypedNetworkStreamImpl.writeChar(m_stream, c);
            return retVal;
        }
        
        private bool WriteUnsignedChar(byte uc) {
            bool retVal = TypedNetworkStreamImpl.writeUnsignedChar(m_stream, uc);
            return retVal;
        }

        /// <summary>
        /// Appends a zero byte and encodes as ASCII, so characters outside ASCII go out as '?'. A
        /// null string becomes just the terminator, because null + "\0" is "\0" in C#.
        /// </summary>
        private bool WriteString(string str)
        {
            try
            {
                byte[] buf = ASCIIEncoding.ASCII.GetBytes(str + "\0");
                bool retVal = TypedNetworkStreamImpl.writeString(m_stream, buf);
                return retVal;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Log.Instance.WriteLine("Error writing string, error:" + ex.Message, Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes 0 and then the exception message, swallowing any error from either write so that
        /// the handler's own catch block cannot throw again.
        /// </summary>
        private void WriteFailureStatus(Exception ex)
        {
            try
            {
                WriteInt(0);
                WriteString(ex.Message);

            }
            catch
            { }

        }

        /// <summary>
        /// Sends the whole array; its length comes from buf.Length, so a null array throws here.
        /// </summary>
        private bool WriteBinary(byte[] buf)
        {
            bool retVal = TypedNetworkStreamImpl.writeBinary(m_stream, buf, buf.Length);
            return retVal;
        }

        private bool ReadInt(out int i)
        {
            bool retVal = TypedNetworkStreamImpl.readInt(m_stream, out i);
            return retVal;
        }

        private bool ReadShort(out Int16 s) {
            bool retVal = TypedNetworkStreamImpl.readShort(m_stream, out s);
            return retVal;
        }

        private bool ReadChar(out byte c) {
            bool retVal = TypedNetworkStreamImpl.readChar(m_stream, out c);
            return retVal;
        }

        private bool ReadUnsigendChar(out byte uc) {
            bool retVal = TypedNetworkStreamImpl.readUnsignedChar(m_stream, out uc);
            return retVal;
        }
        #endregion

        /// <summary>
        /// Presets an output so SendParameter can cast it even when the handler never runs: 0 for
        /// Int32, an empty string for String, a boxed short 0 for Int16 and null for anything else.
        /// The explicit Int16 cast matters because unboxing a boxed int as Int16 throws
        /// InvalidCastException.
        /// </summary>
        private void AssignDefaultValue(ref ConsoleParameter parameter)
        {
            parameter.Value = null;
            if (parameter.Type.FullName == "System.Int32")
            {
                parameter.Value = 0;
            }
            if (parameter.Type.FullName == "System.String")
            {
                parameter.Value = "";
            }
            if (parameter.Type.FullName == "System.Int16")
            {
                parameter.Value = (Int16)0;
            }
        }

        /// <summary>
        /// Only byte inputs are supported, and one unsigned char is read into Value. Any other
        /// declared type reads nothing and returns false, which makes PerformConsoleProxyFunction
        /// stop before the handler runs.
        /// </summary>
        private bool ReceiveParameter(ref ConsoleParameter parameter)
        {

            parameter.Value = null;
            if (parameter.Type.FullName == "System.Byte")
            {
                byte par;
                bool ret = ReceiveUnsignendCharParameter(out par);
                parameter.Value = par;
                return ret;
            }
            return false;
        }

        private bool ReceiveUnsignendCharParameter(out byte parameter)
        {
            if (!ReadUnsigendChar(out parameter))
            {
                Log.Instance.WriteLine("Error reading Unsignend Char parameter in " + _currentFunctionName, Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes Value according to the type it is given: an int for Int32, a terminated string
        /// for String, a short for Int16. Any other type writes nothing and returns false, which
        /// ends the reply before the status.
        /// </summary>
        private bool SendParameter(Type type, ConsoleParameter parameter)
        {
            if (type.FullName == "System.Int32")
            {
                return SendIntParameter((int)parameter.Value);
            }
            if (type.FullName == "System.String")
            {
                return SendStringParameter((string)parameter.Value);
            }
            if (type.FullName == "System.Int16")
            {
                return SendShortParameter((Int16)parameter.Value);
            }
            return false;
        }

        private bool SendShortParameter(Int16 parameter)
        {
            if (!WriteShort(parameter))
            {
                Log.Instance.WriteLine("Error writing Short parameter in " + _currentFunctionName, Log.Severity.Error);
                return false;
            }
            return true;

        }

        private bool SendIntParameter(int parameter)
        {
            if (!WriteInt(parameter))
            {
                Log.Instance.WriteLine("Error writing Int parameter in " + _currentFunctionName, Log.Severity.Error);
                return false;
            }
            return true;

        }

        private bool SendStringParameter(string parameter)
        {
            if (!WriteString(parameter))
            {
                Log.Instance.WriteLine("Error writing String parameter in " + _currentFunctionName, Log.Severity.Error);
                return false;
            }
            return true;

        }
        
        /// <summary>
        /// Writes the status int and then folds it into the return value. Failed returns false even
        /// after a successful write, so the caller's result reflects the operation's outcome, not
        /// just the I/O.
        /// </summary>
        private bool SendOperationStatus(ActionStatus status)
        {
            if (!WriteInt((int)status))
            {
                Log.Instance.WriteLine("Error sending operation status in " + _currentFunctionName, Log.Severity.Error);
                return false;
            }
            if (status == ActionStatus.Failed)
            { 
                return false; 
            }
            return true;
        }

        /// <summary>
        /// Wraps GetSession with a log line naming the current function. A false result is possible
        /// only if GetSession returns null.
        /// </summary>
        private bool CheckSession(int sessionId, out Session session)
        {
            session = null;
            if ((session = GetSession(sessionId)) == null)
            {
                Log.Instance.WriteLine("Error getting valid session (" + _currentFunctionName + "), session id: " + sessionId, Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Drives the table-described tests: it reads every input in list order, presets every
        /// output, runs the handler only with hardware access, writes every output in list order
        /// and finally the status. Outputs still hold their defaults when the handler did not run.
        /// Any read or write failure returns at once without a status, and the finally closes the
        /// stream in every case.
        /// </summary>
        bool PerformConsoleProxyFunction(bool accessHwAllowed, ConsoleMethodHandler methodHandler, List<ConsoleParameter> inputParameters, List<ConsoleParameter> outputParameters)
        {
            try
            {
                for (int i = 0; i < inputParameters.Count; i++)
                {
                    ConsoleParameter parameter = inputParameters[i];
                    if (!ReceiveParameter(ref parameter))
                    {
                        return false;
                    }

                }
                for (int j = 0; j < outputParameters.Count; j++)
                {
                    ConsoleParameter parameter = outputParameters[j];
                    AssignDefaultValue(ref parameter);
                }
                ActionStatus status = ActionStatus.Failed;
                // The && short-circuits, so the handler is never called without hardware access.
                // The handler gets outputParameters by ref and may replace the list; the contents
                // written below are whatever the list holds after the call.
                if (accessHwAllowed && methodHandler(inputParameters, ref outputParameters))
                {
                    status = ActionStatus.Succeed;
                }

                for (int k = 0; k < outputParameters.Count; k++)
                {
                    ConsoleParameter parameter = outputParameters[k];
                    // Each output's own Type is passed, so a handler that changes an output's
                    // declared type changes how that value is written.
                    if (!SendParameter(parameter.Type, parameter))
                    {
                        return false;
                    }
                }
                return SendOperationStatus(status);

            }
            catch (Exception ex)
            {
                // A thread abort returns false without a log line; every other exception is logged
                // with the current function name. In both cases nothing more is sent before the
                // finally closes the stream.
                if (ex.GetType() != typeof(System.Threading.ThreadAbortException))
                {
                    Log.Instance.WriteLine("Error performing " + _currentFunctionName + ex.Message, Log.Severity.Error);
                }
                return false;
            }
            finally
            {
                Close();
            }


        }
    }
}
