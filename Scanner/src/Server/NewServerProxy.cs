/*
 * Wraps the scanner's web service client: each service call sends the scanner's ID, license key
 * and properties, and turns the integer reply into a success flag plus a hint that the server has
 * more data queued. A shared failure counter and a connection status, each behind its own lock,
 * track health. Three consecutive exceptions mark the link Disconnected, and three negative
 * scanner-state replies mark it Unauthorized; after that, most calls return at once without
 * contacting the server. UpdateScannerState and EndResettingScannerFromServer skip that check, so
 * a success through one of them is what brings the status back to Connected. Command polling
 * acknowledges each delivered command and filters out IDs already in a received-command set, and
 * every outcome is pushed to the LCD's LAN and server-communication indicators.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Scanner.Console;
using Scanner.WebService;
using Scanner.Util;
using System.Runtime.InteropServices;
using Scanner.I2C;
namespace Scanner.Server
{
    public class NewServerProxy
    {
        /// <summary>
        /// Request timeout given to the shared web service client once, in the static constructor,
        /// and used by every call.
        /// </summary>
        const int DEFAULT_TIMEOUT = 100000;
        /// <summary>
        /// Shared threshold: the third consecutive communication exception switches the status to
        /// Disconnected, and the third negative scanner-state reply switches it to Unauthorized.
        /// The failure counter never climbs past this value.
        /// </summary>
        const int MAX_COMM_ERROR = 3;
        /// <summary>
        /// Tag that UpdateScannerState passes to HandleServerResponse. Only a negative reply
        /// carrying exactly this tag counts toward Unauthorized; the other calls pass tags such as
        /// "1,&lt;type&gt;" or "5,&lt;type&gt;", which can never match.
        /// </summary>
        const string SCANNER_STATE_SOURCE_ID = "4";


        /// <summary>
        /// Once the failure counter sits at MAX_COMM_ERROR, later errors re-test the IP/LAN state
        /// at most once per this many seconds.
        /// </summary>
        const int RECHECK_LAN_STATUS = 30; // seconds

        // webserver
        static ScannerService m_webService = null;

        /// <summary>
        /// Time of the last LAN re-check in CommunicationError. It starts at construction time, so
        /// the first re-check comes no sooner than RECHECK_LAN_STATUS seconds after the proxy is
        /// created.
        /// </summary>
        DateTime m_lastLanCheck = DateTime.Now;
        static object m_lastLanCheckLock = new object();
        /// <summary>
        /// Lock order: code holding this lock may take _connectionStatusLock or m_lastLanCheckLock
        /// inside it, never the reverse, and any new nested locking must keep that order.
        /// </summary>
        static object m_numCommFailedLock = new object();
        /// <summary>
        /// Counts negative scanner-state replies. It is reset only in CommunicationSuccess while
        /// the status is Unauthorized, so negative replies separated by successes still add up.
        /// </summary>
        static int m_numAuthorizationFailed = 0;
        /// <summary>
        /// Consecutive communication exceptions, kept in the range 0..MAX_COMM_ERROR. Any
        /// successful call and any negative server reply reset it to 0, since both show the server
        /// was reached.
        /// </summary>
        static int m_numCommFailed = 0;
        /// <summary>
        /// Set of command IDs (the values are unused) that were handed to the caller and have not
        /// yet had a final acknowledgement accepted. GetServerCommands uses it to drop repeat
        /// deliveries.
        /// </summary>
        Dictionary<string, object> m_receivedCommands = new Dictionary<string, object>();
        static object m_receivedCommandsLock = new object();

        /// <summary>
        /// Win32 clock setter from the Windows CE core library; it reads the SYSTEMTIME fields as
        /// UTC.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool SetSystemTime([In] ref SYSTEMTIME st);
        /// <summary>
        /// Passed by reference to native code, so the field order and the eight 16-bit fields must
        /// match the native SYSTEMTIME layout exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }
        /// <summary>
        /// Called before the clock is set in UpdateDateTimeFromServer; a false return is only
        /// logged at Trace level.
        /// </summary>
        [DllImport("coredll.dll", CharSet=CharSet.Auto)]
        private static extern bool SetTimeZoneInformation(ref TIME_ZONE_INFORMATION lpTimeZoneInformation);
        /// <summary>
        /// Mirrors the native TIME_ZONE_INFORMATION. With the Unicode charset, each ByValTStr name
        /// is marshaled as a fixed 32-character UTF-16 buffer inline, and the Bias fields are
        /// minutes in the Win32 convention.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct TIME_ZONE_INFORMATION
        {
            public int Bias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
            public string StandardName;
            public SYSTEMTIME StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DaylightName;
            public SYSTEMTIME DaylightDate;
            public int DaylightBias;
        }
        /// <summary>
        /// Starts as Connected, so calls are attempted right away; every read and write goes
        /// through _connectionStatusLock.
        /// </summary>
        private ConnectionStatus _connectionStatus = ConnectionStatus.Connected;
        private static object _connectionStatusLock = new object();
        /// <summary>
        /// True only for Connected. Both Disconnected and Unauthorized read as false, which makes
        /// the guarded calls return immediately.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                lock (_connectionStatusLock)
                {
                    if (_connectionStatus == ConnectionStatus.Connected)
                        return true;
                    else
                        return false;
                }
            }
        }
        /// <summary>
        /// Snapshot taken under the lock; the value can change as soon as the lock is released.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                lock (_connectionStatusLock)
                {
                    return _connectionStatus;
                }
            }
        }
        /// <summary>
        /// Runs once, before the first use of the type. Any failure, including a missing address
        /// key, is only logged, which can leave the client without a usable endpoint; each call
        /// then ends in its catch block.
        /// </summary>
        static NewServerProxy()
        {
            try
            {
                m_webService = new ScannerService();
                m_webService.Timeout = DEFAULT_TIMEOUT;
                string webServiceAddress;
                if (Configuration.Instance.TryGetValue(Configuration.KEY_WEB_SERVICE_ADDRESS, out webServiceAddress))
                {
                    // An empty stored address is replaced with the configured default. A restart
                    // is requested only when SetDefaultValue reports success and the scanner is
                    // not in factory mode. The URL below is still built from the value read here.
                    if (webServiceAddress.Equals("")) // if empty value, revert to default
                    {
                        if (Configuration.Instance.SetDefaultValue(Configuration.KEY_WEB_SERVICE_ADDRESS) && 
                            !ScannerProxy.IsInFactoryMode)
                        {
                            StartupManager.RestartScannerIfPossible(true, true, true);
                        }
                    }
                    // The stored value supplies only the host part of a fixed plain-HTTP path to
                    // the service.
                    m_webService.Url = String.Format("http://{0}/WebServices/ScannerService.asmx", webServiceAddress);
                    lock (m_numCommFailedLock)
                    {
                        if (m_numCommFailed > 0)
                        {
                            m_numCommFailed = 0;
                            Log.Instance.WriteLine("Success communicating with server.", Log.Severity.Info);
                        }
                    }
                }
                else
                    throw new Exception("Error reading web service address from config file");
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error initializing scanner web service: " + e.Message, Log.Severity.Error);
            }
        }
        /// <summary>
        /// Pre-seeds an ID so that GetServerCommands treats it as already received. Dictionary.Add
        /// throws ArgumentException if the ID is already present.
        /// </summary>
        internal void AddArchivedCommandID(string id)
        {
            lock (m_receivedCommandsLock)
            {
                m_receivedCommands.Add(id, null);
            }
        }
        /// <summary>
        /// Reads a service return code: 0 is success with nothing queued, a positive value is
        /// success with data waiting, and a negative value is a refusal. For example, res = 2 sets
        /// doesServerHaveDataForMe and returns true; res = -1 with tag "4" counts one authorization
        /// failure and returns false.
        /// </summary>
        private bool HandleServerResponse(int res, out bool doesServerHaveDataForMe, string sourceID)
        {
            doesServerHaveDataForMe = false;
            if (res >= 0)
            {
                if (res > 0)
                {
                    doesServerHaveDataForMe = true;
                }
                CommunicationSuccess();
                return true;
            }
            else
            {
                // Once the counter reaches MAX_COMM_ERROR the status flips to Unauthorized.
                // Further negatives are not counted until CommunicationSuccess clears that status.
                if (sourceID.Equals(SCANNER_STATE_SOURCE_ID))
                {
                    lock (_connectionStatusLock)
                    {
                        if (_connectionStatus != ConnectionStatus.Unauthorized)
                        {
                            m_numAuthorizationFailed++;
                            if (m_numAuthorizationFailed == MAX_COMM_ERROR)
                            {
                                Log.Instance.WriteLine("Scanner is not authorized in the server", Log.Severity.Warning);
                                _connectionStatus = ConnectionStatus.Unauthorized;
                            }
                        }
                    }
                }
                // A negative reply still proves the server is reachable, so the exception streak
                // is cleared; the connection status is left unchanged here.
                lock (m_numCommFailedLock)
                {
                    m_numCommFailed = 0;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns false when skipped because the status is not Connected, and also when the server
        /// answers negatively. Exceptions go through CommunicationError instead of propagating.
        /// </summary>
        public bool ScannerReport(ScannerReport report, out bool doesServerHaveDataForMe)
        {
            doesServerHaveDataForMe = false;
            if (!IsConnected)
                return false;

            try
            {
                int ret = m_webService.ScannerReport(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    report,
                    StartupManager.Instance.ScannerProxy.ScannerProperties);
                // The tag only labels the caller. It can never equal SCANNER_STATE_SOURCE_ID, so a
                // negative reply here never counts as an authorization failure.
                return HandleServerResponse(ret, out doesServerHaveDataForMe, "1," + report.m_reportType);
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return false;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return false;
            }
        }
        /// <summary>
        /// Batch variant: all reports go in one MultiScannerReport call. A null array throws inside
        /// the try and is handled as a communication error.
        /// </summary>
        public bool ScannerReport(ScannerReport[] reports, out bool doesServerHaveDataForMe)
        {
            doesServerHaveDataForMe = false;
            if (!IsConnected)
                return false;

            try
            {
                // Builds the tag from report type texts, skipping any type whose text already
                // occurs anywhere in the string. For example, types 1, 12, 2 give "112", because
                // "2" is found inside it.
                StringBuilder sb = new StringBuilder();
                foreach (ScannerReport sr in reports)
                {
                    if (sb.ToString().IndexOf(sr.m_reportType.ToString()) < 0)
                    {
                        sb.Append(sr.m_reportType.ToString());
                    }
                }
                int res = m_webService.MultiScannerReport(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    reports,
                    StartupManager.Instance.ScannerProxy.ScannerProperties);
                return HandleServerResponse(res, out doesServerHaveDataForMe, "2," + sb.ToString());
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return false;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return false;
            }
        }
        /// <summary>
        /// Sends the LAN1 MAC read from StartupManager. It is logged at Trace level before the
        /// call, even if the call then fails.
        /// </summary>
        public bool SendScannerMac(out bool doesServerHaveDataForMe)
        {
            doesServerHaveDataForMe = false;
            if (!IsConnected)
                return false;
            Log.Instance.WriteLine(string.Format("Sending scanner MAC: {0}", StartupManager.Lan1Mac), Log.Severity.Trace);
            try
            {
                int res = m_webService.SendScannerMac(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    StartupManager.Lan1Mac,
                    StartupManager.Instance.ScannerProxy.ScannerProperties);
                return HandleServerResponse(res, out doesServerHaveDataForMe, "3");
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return false;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return false;
            }
        }
        /// <summary>
        /// Unlike the other calls, this has no IsConnected guard, so it still reaches the server
        /// while Disconnected or Unauthorized. A success restores Connected through
        /// CommunicationSuccess, while negative replies feed the authorization counter through the
        /// "4" tag.
        /// </summary>
        internal bool UpdateScannerState(ScannerState state, int fwversion, int hwversion, int remainingTime, out bool doesServerHaveDataForMe)
        {
            doesServerHaveDataForMe = false;

            try
            {
                int status = m_webService.UpdateScannerState(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    state,
                    fwversion,
                    hwversion,
                    GeneralParams.SwVersionInt,
                    remainingTime,
                    StartupManager.Instance.ScannerProxy.ScannerProperties);
                return HandleServerResponse(status, out doesServerHaveDataForMe, SCANNER_STATE_SOURCE_ID);
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return false;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return false;
            }
        }
        /// <summary>
        /// Copies each field from the web service's time type into the layout the native call
        /// needs; the values pass through unchanged.
        /// </summary>
        private SYSTEMTIME WebTime2SystemTime(webSYSTEMTIME w)
        {
            SYSTEMTIME s;
            s.wDay = w.wDay;
            s.wDayOfWeek = w.wDayOfWeek;
            s.wHour = w.wHour;
            s.wMilliseconds = w.wMilliseconds;
            s.wMinute = w.wMinute;
            s.wMonth = w.wMonth;
            s.wSecond = w.wSecond;
            s.wYear = w.wYear;
            return s;
        }
        /// <summary>
        /// Sets the device time zone, then the clock, from the server. Each step has its own try
        /// with an empty catch, so a failure in the first does not stop the second, and neither
        /// step touches the failure counter or the LCD state.
        /// </summary>
        internal void UpdateDateTimeFromServer()
        {
            if (!IsConnected)
                return;
            try
            {
                webTIME_ZONE_INFORMATION tz = m_webService.GetServerZone();
                TIME_ZONE_INFORMATION zinfo;
                zinfo.Bias = tz.Bias;
                zinfo.DaylightBias = tz.DaylightBias;
                zinfo.DaylightDate = WebTime2SystemTime(tz.DaylightDate);
                zinfo.DaylightName = tz.DaylightName;
                zinfo.StandardBias = tz.StandardBias;
                zinfo.StandardDate = WebTime2SystemTime(tz.StandardDate);
                zinfo.StandardName = tz.StandardName;
                if (!SetTimeZoneInformation(ref zinfo))
                    Log.Instance.WriteLine("Failed to set time zone information", Log.Severity.Trace);
            }
            catch { }
            try
            {
                // The DateTime parts are copied without conversion and SetSystemTime reads them as
                // UTC, so the clock ends up at the server's value taken as UTC.
                DateTime t = m_webService.GetServerTime();
                SYSTEMTIME st;
                st.wDay = (ushort)t.Day;
                st.wDayOfWeek = (ushort)t.DayOfWeek;
                st.wHour = (ushort)t.Hour;
                st.wMilliseconds = (ushort)t.Millisecond;
                st.wMinute = (ushort)t.Minute;
                st.wMonth = (ushort)t.Month;
                st.wSecond = (ushort)t.Second;
                st.wYear = (ushort)t.Year;
                if (!SetSystemTime(ref st))
                    Log.Instance.WriteLine("Failed to set system time", Log.Severity.Trace);
            }
            catch { }
        }
        #region StartResettingScannerFromServer
        /// <summary>
        /// Starts the reset request asynchronously with no callback or state object; the caller
        /// must keep the returned handle and pass it to EndResettingScannerFromServer. Null means
        /// the status was not Connected or the request failed to start.
        /// </summary>
        public IAsyncResult StartResettingScannerFromServer()
        {
            if (!IsConnected)
                return null;
            try
            {
                IAsyncResult res = m_webService.BeginResetScannerFromServer(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    StartupManager.Instance.ScannerProxy.ScannerProperties,
                        null, null);
                return res;
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return null;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return null;
            }
        }
        /// <summary>
        /// Completes the request started above and blocks until it finishes if needed; there is no
        /// IsConnected check. Success runs CommunicationSuccess, and any exception returns null
        /// after CommunicationError.
        /// </summary>
        public System.Data.DataSet EndResettingScannerFromServer(IAsyncResult handler)
        {
            try
            {
                System.Data.DataSet res = m_webService.EndResetScannerFromServer(handler);
                CommunicationSuccess();
                return res;
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return null;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return null;
            }
        }
        #endregion
        //commands
        public List<ScannerCommand> GetServerCommands(out bool doesServerHaveDataForMe)
        {
            // Returns only commands not seen before. An empty list means nothing new, a status
            // other than Connected, or a failed call. doesServerHaveDataForMe ends up as reported
            // by the last acknowledgement sent.
            doesServerHaveDataForMe = false;
            List<ScannerCommand> cmds = new List<ScannerCommand>();
            ScannerCommand[] waitingCommands = null;
            bool callSucceeded = false;
            if (!IsConnected)
                return cmds;
            try
            {
                waitingCommands = m_webService.GetWaitingCommands(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    StartupManager.Instance.ScannerProxy.ScannerProperties);
                CommunicationSuccess();
                callSucceeded = true;
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
            }
            catch (Exception e)
            {
                CommunicationError(e);
            }

            if (waitingCommands != null)
            {
                foreach (ScannerCommand sc in waitingCommands)
                {
                    // Every delivered command is acknowledged as Received, including ones already
                    // in the set, and the ack goes out before the duplicate check; the out flag is
                    // overwritten on each pass.
                    CommandAck(sc.m_commandID, Status.Received, out doesServerHaveDataForMe, sc.nCommandType);
                    lock (m_receivedCommandsLock)
                    {
                        // Only IDs not yet in the set are returned and recorded. A command that
                        // arrives again before its final acknowledgement, or twice in one batch,
                        // is acknowledged but handed to the caller once.
                        if (!m_receivedCommands.ContainsKey(sc.m_commandID))
                        {
                            cmds.Add(sc);
                            m_receivedCommands.Add(sc.m_commandID, null);
                        }
                    }
                }
            }
            else if (callSucceeded)
            {
                lock (m_numCommFailedLock)
                {
                    if (m_numCommFailed > 0)
                    {
                        m_numCommFailed = 0;
                        Log.Instance.WriteLine("Success communicating with server.", Log.Severity.Info);
                    }
                }
            }
            return cmds;
        }
        /// <summary>
        /// commandType only goes into the source tag. A Received ack keeps the ID in the received
        /// set, while any other accepted status removes it, so the same ID could later be delivered
        /// and returned again. A rejected or failed ack leaves the set unchanged.
        /// </summary>
        public bool CommandAck(string commandId, Status status, out bool doesServerHaveDataForMe, int commandType)
        {
            doesServerHaveDataForMe = false;
            if (!IsConnected)
                return false;
            try
            {
                int ret = m_webService.CommandAck(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    commandId,
                    status,
                    StartupManager.Instance.ScannerProxy.ScannerProperties);
                if (HandleServerResponse(ret, out doesServerHaveDataForMe, "5," + commandType))
                {
                    if (status != Status.Received)
                    {
                        lock (m_receivedCommandsLock)
                        {
                            m_receivedCommands.Remove(commandId);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return false;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return false;
            }
        }
        /// <summary>
        /// Returns only whether the server accepted the request, plus the data-waiting hint; no
        /// commands come back from this call.
        /// </summary>
        public bool ResendCommands(out bool doesScannerHaveDataForMe)
        {
            doesScannerHaveDataForMe = false;
            if (!IsConnected)
                return false;
            try
            {
                int ret = m_webService.ResendCommands(
                    GeneralParams.ScannerId,
                    GeneralParams.ScannerLicenseKey,
                    StartupManager.Instance.ScannerProxy.ScannerProperties);
                return HandleServerResponse(ret, out doesScannerHaveDataForMe, "6");
            }
            catch (ThreadAbortException)
            {
                //Do nothing -> application should exit
                return false;
            }
            catch (Exception e)
            {
                CommunicationError(e);
                return false;
            }
        }
        private void CommunicationError(Exception e)
        {
            lock (m_numCommFailedLock)
            {
                // Below the threshold, each error raises the counter. The third error marks
                // Disconnected and checks the IP to pick the LCD state: if the IP is fine, LAN
                // shows Up and the server shows ComFailure; otherwise LAN shows Down.
                if (m_numCommFailed < MAX_COMM_ERROR)
                {
                    m_numCommFailed++;
                    Log.Instance.WriteLine("Error communicating with server.", Log.Severity.Error);
                    if (m_numCommFailed == MAX_COMM_ERROR)
                    {
                        lock (_connectionStatusLock)
                        {
                            _connectionStatus = ConnectionStatus.Disconnected;
                        }
                        Log.Instance.WriteLine("Scanner has no communication with the server", Log.Severity.Error);
                        bool ipOK = StartupManager.Instance.IsIpOk(true);
                        if (ipOK)
                        {
                            LCDController.Instance.ScannerServerCommState = LCDController.ScannerServerCommStateType.ComFailure;
                            LCDController.Instance.ScannerLanState = LCDController.ScannerLanStateType.Up;
                        }
                        else
                        {
                            LCDController.Instance.ScannerLanState = LCDController.ScannerLanStateType.Down;
                        }
                    }
                }
                else
                {
                    // At the threshold, the counter stays at MAX_COMM_ERROR and the IP check
                    // repeats only after more than RECHECK_LAN_STATUS seconds. For example, errors
                    // 10 s and 40 s after a check give one re-check, at 40 s; in between, only the
                    // server-failure indicator is refreshed.
                    lock (m_lastLanCheckLock)
                    {
                        if (DateTime.Now.Subtract(m_lastLanCheck).TotalSeconds > RECHECK_LAN_STATUS)
                        {
                            m_lastLanCheck = DateTime.Now;
                            bool ipOK = StartupManager.Instance.IsIpOk(true);
                            if (ipOK)
                            {
                                LCDController.Instance.ScannerServerCommState = LCDController.ScannerServerCommStateType.ComFailure;
                                LCDController.Instance.ScannerLanState = LCDController.ScannerLanStateType.Up;
                            }
                            else
                            {
                                LCDController.Instance.ScannerLanState = LCDController.ScannerLanStateType.Down;
                            }
                        }
                        else
                        {
                            LCDController.Instance.ScannerServerCommState = LCDController.ScannerServerCommStateType.ComFailure;
                        }                   
                    }
                }
            }
        }
        /// <summary>
        /// Called after every successful exchange. It sets the LCD to LAN Up and server success,
        /// logs any recovery, then sets Connected and clears the failure counter, all inside
        /// m_numCommFailedLock.
        /// </summary>
        private void CommunicationSuccess()
        {
            LCDController.Instance.ScannerLanState = LCDController.ScannerLanStateType.Up;
            LCDController.Instance.ScannerServerCommState = LCDController.ScannerServerCommStateType.CommSuccess;
            lock (m_numCommFailedLock)
            {
                // Recovery from a full outage logs "resumed" and leaves the authorization counter
                // as is. Otherwise, if the scanner had been marked Unauthorized, that counter is
                // cleared, so three fresh negative replies are needed to mark it again.
                if (m_numCommFailed == MAX_COMM_ERROR)
                {
                    Log.Instance.WriteLine("Scanner resumed communication with the server", Log.Severity.Info);
                }
                else
                {
                    lock (_connectionStatusLock)
                    {
                        if (_connectionStatus == ConnectionStatus.Unauthorized)
                        {
                            Log.Instance.WriteLine("The server authorized the scanner", Log.Severity.Info);
                            m_numAuthorizationFailed = 0; //give it a chance
                        }
                    }
                }
                // Any earlier failure streak, including a full one, also logs a generic success
                // line.
                if (m_numCommFailed > 0)
                {
                    Log.Instance.WriteLine("Success communicating with server.", Log.Severity.Info);
                }
                lock (_connectionStatusLock)
                {
                    // Success always restores Connected, whether the previous state was
                    // Disconnected or Unauthorized.
                    _connectionStatus = ConnectionStatus.Connected;
                }
                m_numCommFailed = 0;
            }
        }
    }
}
