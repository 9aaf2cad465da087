using System;
using System.Threading;
using System.Text;
using Scanner.WebService;
using Scanner.Console;

namespace Scanner.Server
{
    /// <summary>
    /// Module which notifies the state of the scanner to the WebService module.
    /// </summary>
    public class UpdateScannerStateModule
    {
        /// <summary>
        /// Send an 'I'm alive' signal to the server anyway every SEND_ALIVE_EVERY_MSEC milliseconds
        /// when scanner is updating state.
        /// </summary>
        private const int SEND_ALIVE_EVERY_MSEC = 5000;
        
        /// <summary>
        /// Remember last reported state.
        /// </summary>
        private ScannerState _scannerStateAtServer = ScannerState.Error;

        /// <summary>
        /// Time when next I'm alive signal must be sent to the server
        /// even no state transition occurred.
        /// </summary>
        private DateTime _nextSendingTime = DateTime.MinValue;

        /// <summary>
        /// A reference to the server module.
        /// </summary>
        private ServerModule _serverModule;
        /// <summary>
        /// Must be set before Run, which uses it at once.
        /// </summary>
        public ServerModule ServerModule
        {
            set { _serverModule = value; }
        }

        /// <summary>
        /// Return state send at last by thread to the server.
        /// </summary>
        public ScannerState ScannerStateAtServer
        {
            get { lock (_scannerStateAtServerLock) return _scannerStateAtServer; }
        }

        #region Singleton
        /// <summary>
        /// The singleton instance of the UpdateScannerStateModule.
        /// </summary>
        private static UpdateScannerStateModule _instance = null;
        /// <summary>
        /// Static, so all instances share this lock.
        /// </summary>
        private static object _scannerStateAtServerLock = new object();

        /// <summary>
        /// The shared instance of the UpdateScannerStateModule.
        /// </summary>
        public static UpdateScannerStateModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UpdateScannerStateModule();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UpdateScannerStateModule()
        {
        }

        #endregion

        /// <summary>
        /// The main loop of this module has a minimum sleep time (because the module
        /// can't start events). It checks for I'm alive signals and it also reports
        /// scanner state transitions.
        /// </summary>
        public void Run()
        {
            // Listen for scanner state update to report to server immediately
            _serverModule.Scanner.StateUpdatedEvent += new ConnectionStateUpdated(SendStateUpdated);

            while (true)
            {
                // Send an I'm alive signal if timeout
                if (_nextSendingTime <= DateTime.Now)
                {
                    // Force a I'm alive signal if timeout
                    _nextSendingTime = DateTime.Now.AddMilliseconds(SEND_ALIVE_EVERY_MSEC);
                    // The first pass reports at once because the deadline starts at MinValue. The
                    // next deadline is set before sending, so the 5000 ms counts from the start of
                    // this report: a report that takes 1 s leaves about 4 s until the next.
                    SendScannerState(null);
                }
                
                // Sleep(0) only yields the rest of the time slice to other ready threads, so the
                // loop keeps checking the clock between reports.
                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// If the server is connected, then reports the scanner state transition.
        /// </summary>
        /// <param name="obj">Unused param</param>
        private void SendStateUpdated(Object obj)
        {
            // This runs on the thread that raises the event, so it can overlap a report from the
            // loop. The lock guards only the stored state. Unlike the timed report, this one is
            // skipped while the server is not connected.
            if (ServerModule.Instance._server.IsConnected)
            {
                SendScannerState(null);
            }
        }

        /// <summary>
        /// Call to webservice to notify the scanner state to the server.
        /// </summary>
        /// <param name="obj">Unused param</param>
        private void SendScannerState(Object obj)
        {
            // Get the scanner state data from scanner module
            ScannerState scannerState = ScannerState.Error;
            bool serverHasDataForMe;
            int durationInMinutes = 0;
            int speedPercentage = 0;
            int timeToEndInMinutes = 0;
            // If the scanner module leaves the state at Error, nothing is sent and nothing is
            // stored.
            _serverModule.Scanner.GetScanningStateData(ref scannerState, ref durationInMinutes,
                                                       ref speedPercentage, ref timeToEndInMinutes);
            
            // Check if the scanner state could be read.
            if (scannerState != ScannerState.Error)
            {
                // Send the scanner state through the webservice
                bool webServiceResult = _serverModule._server.UpdateScannerState(scannerState, durationInMinutes,
                                                                                 speedPercentage, timeToEndInMinutes,
                                                                                 out serverHasDataForMe);
                // Setup the flag that keeps the current status of the server
                Server.State.State.DoesServerHaveDataForMe = serverHasDataForMe;
                
                // The pending-data flag above is stored whatever the call returned, but the last
                // state changes only when the service accepts the report.
                if (webServiceResult == true)
                {
                    // Update the state (for rule comparison)
                    lock (_scannerStateAtServerLock)
                    {
                        _scannerStateAtServer = scannerState;
                    }

                    // Log the notified info
                    StringBuilder info = new StringBuilder();
                    // The Time field is the remaining time in minutes.
                    info.AppendFormat("Scanner state report: {0} Time:{1}", scannerState.ToString(), timeToEndInMinutes);
                    Log.Instance.WriteLine(info.ToString(), Log.Severity.Trace);
                }
            }
        }
    }
}
