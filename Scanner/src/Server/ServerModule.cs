/*
 * Links a remote server with the local scanner through one shared instance, created on first
 * access. Commands fetched from the server are queued for the scanner side to consume one at a
 * time. Command acknowledgments and scanner reports are written to the database and also held in
 * memory, and SendArchives delivers them once the server is connected.
 * ResetScannerToLastSavedState reloads those archives from the database at startup. Run repeatedly
 * executes the current state machine state unless the module is suspended, and IsCycleFinished
 * lets other threads see whether a cycle is in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Scanner.WebService;
using Scanner.Util;
using Scanner.Console;
using Scanner.Server.State;

namespace Scanner.Server
{
    public class ServerModule : IScannerCommandSource
    {
        internal NewServerProxy _server;
        private ScannerProxy _scanner;
        private Database _database;

        private StateMachine _stateMachine;
        private bool _isSuspended;
        private bool _isCycleFinished;
        /// <summary>
        /// Created by the first read of Instance; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static ServerModule _instance = null;
        /// <summary>
        /// Each flag has its own static lock, so reading one flag never waits on the other.
        /// </summary>
        private static object _suspendedLocker = new Object();
        private static object _cycleLocker = new Object();
        private ConsumerProducer<ScannerCommand> _scannerCommandsQueue;

        private DateTime _lastClockUpdate = DateTime.MinValue;

        /// <summary>
        /// In-memory copies of what is archived in the database. An item leaves them only after the
        /// server accepts it.
        /// </summary>
        private List<ScannerReport> _scannerReportArchive;
        private List<KeyValuePair<String, Status>> _archivedAcks;
        
        public ScannerProxy Scanner
        {
            get { return _scanner; }
            set { _scanner = value; }
        }

        public Database Database
        {
            get { return _database; }
        }

        public static ServerModule Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new ServerModule();
                }
                return _instance;
            }
        }

        private ServerModule()
        {
            Init();
        }

        public StateMachine.StateNum state
        {
            get { return _stateMachine.stateNum; }
            set { _stateMachine.stateNum = value; }
        }

        public bool IsSuspended
        {
            get 
            {
                bool IsSuspended; 
                lock(_suspendedLocker) {
                    IsSuspended = _isSuspended;
                }
                return IsSuspended; 
            }
            set 
            {
                lock(_suspendedLocker) {
                    _isSuspended = value;
                }
            }
        }

        public bool IsCycleFinished
        {
            get 
            {
                bool isCycleFinished; 
                lock(_cycleLocker) {
                    isCycleFinished = _isCycleFinished;
                }
                return isCycleFinished; 
            }
            set 
            {
                lock(_cycleLocker) {
                    _isCycleFinished = value;
                }
            }
        }

        /// <summary>
        /// The server's "has data for me" flag is stored in shared state before queuing, so the
        /// state machine can react to it even when no commands arrive.
        /// </summary>
        public void GetServerCommands()
        {
            List<ScannerCommand> cmds;
            bool doesServerHaveDataForMe;
            cmds = _server.GetServerCommands(out doesServerHaveDataForMe);
            State.State.DoesServerHaveDataForMe = doesServerHaveDataForMe;

            foreach (ScannerCommand cmd in cmds)
            {
                _scannerCommandsQueue.produce(cmd);
            }

        }

        public bool GetNextScannerCommand(out ScannerCommand cmd)
        {
            // Returns whatever consume returns, passing 0 as its second argument; callers loop on
            // the result to drain the queue.
            return _scannerCommandsQueue.consume(out cmd, 0);
        }

        public void ArchiveAck(String id, Status status)
        {
            // Persisting first means an ack not yet sent survives a restart and is restored by
            // ResetScannerToLastSavedState.
            Database.ArchiveCommandAck(id, status);
            _archivedAcks.Add(new KeyValuePair<string, Status>(id, status));
        }

        public void ArchiveReports (ScannerReport report)
        {
            Database.ArchiveScannerReport(report);
            // The cutoff is 30 minutes ahead of now. At 10:00, a report stamped 10:45 is removed
            // and one stamped 10:20 is kept.
            DateTime maxTime = DateTime.Now.AddMinutes(30);
            _scannerReportArchive.RemoveAll(r => r.m_time > maxTime);
            _scannerReportArchive.Add(report);
        }

        internal void SendArchives()
        {
            // can't do this is we're not connected
            if (!_server.IsConnected)
                return;

            bool doesServerHaveDataForMe;
            bool success;
            if (_archivedAcks.Count > 0)
            {
                // Acks are sent oldest first. Sending stops at the first failure, so the order is
                // kept and the rest are retried on the next call.
                while (_archivedAcks.Count > 0)
                {
                    // The flag is overwritten after every server call, so the last response
                    // decides its value.
                    success = this._server.CommandAck(_archivedAcks[0].Key, _archivedAcks[0].Value, out doesServerHaveDataForMe, 0);
                    State.State.DoesServerHaveDataForMe = doesServerHaveDataForMe;
                    if (success)
                    {
                        // The ack is removed from the database before the list entry, while index
                        // 0 still refers to it.
                        Database.RemoveCommandAck(_archivedAcks[0].Key);
                        _archivedAcks.RemoveAt(0);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            bool doesServerHaveDataForMe2;
            if (_scannerReportArchive.Count > 0)
            {
                // All reports are sent in one call. On failure both copies stay for the next
                // attempt.
                success = this._server.ScannerReport(_scannerReportArchive.ToArray(), out doesServerHaveDataForMe2);
                State.State.DoesServerHaveDataForMe = doesServerHaveDataForMe2;
                if (success)
                {
                    _scannerReportArchive.Clear();
                    Database.ClearScannerReportArchive();
                }
            }

        }

        /// <summary>
        /// Main loop of the server module thread.
        /// </summary>
        public void Run()
        {
            
            while (!GeneralParams.IsShutdown)
            {
                try
                {
                    // While suspended, the loop polls every 250 ms instead of running states.
                    // IsCycleFinished stays true, so a thread that set IsSuspended can wait on it
                    // for the current cycle to end.
                    if (false == IsSuspended)
                    {
                        IsCycleFinished = false;
		                _stateMachine.state.Run();
                        // give others a chance to run
                        Thread.Sleep(0);
                        IsCycleFinished = true;
                    }
                    else
                    {
                        Thread.Sleep(250);
                    }

                }
                // There's not much we can do about this other than close the program
                catch (ThreadAbortException){
                }
                catch (Exception e)
                {
                    // Resetting the flag here keeps waiters from blocking after a state throws;
                    // the loop then continues with the next cycle.
                    IsCycleFinished = true;
                    Log.Instance.WriteLine("Error in run (Server Module): " +
                                      e.Message, Log.Severity.Error);
                }

            }

        }

        /// <summary>
        /// Initialize The Module
        /// </summary>
        /// <returns>True</returns>
        private Boolean Init()
        {
            // Failures are only logged and true is returned regardless, so later use may find some
            // of these fields still null.
            try
            {
                _stateMachine = new StateMachine(this);
                _database = new Database();
                _server = new NewServerProxy();
                _scannerCommandsQueue = new ConsumerProducer<ScannerCommand>(null);
                IsSuspended = false;
                IsCycleFinished = true;
                _scannerReportArchive = new List<ScannerReport>();
                _archivedAcks = new List<KeyValuePair<string, Status>>();

            }
            catch (ThreadAbortException){
            }
            catch (Exception e)
            {
                
                Log.Instance.WriteLine("Failed to initialize server module thread, Error:" + e.Message, Log.Severity.Error);
            }
            return true;
        }

        public Boolean ResetScannerToLastSavedState(ScannerProxy scanner, int oldVersion, int version)
        {
            // A zero oldVersion skips conversion. Conversion also fills the report archive, but a
            // successful reset below reloads it from the database.
            if ((0 != oldVersion) && (oldVersion != version))
            {
                if (!Database.ConvertDatabase(oldVersion, version, scanner, out _scannerReportArchive))
                    return false;
            }
            if (Database.ResetScannerToLastSavedState(scanner))
            {
                _scannerReportArchive = Database.GetArchivedScannerReports();
                _archivedAcks = Database.GetArchivedCommandAcks();
                foreach (KeyValuePair<String, Status> kvp in _archivedAcks)
                {
                    // Every restored ack ID is registered with the proxy before any new commands
                    // are processed.
                    _server.AddArchivedCommandID(kvp.Key);
                }

                return true;    
            }
            else
            {
                Log.Instance.WriteLine("Failed to initialize the scanner from the last saved state", Log.Severity.CriticalError);
                return false;

            }
        }

        internal void UpdateClock()
        {
            // _lastClockUpdate starts at DateTime.MinValue, so the first call always syncs. After
            // that, syncs happen only when more than 5 minutes have passed.
            TimeSpan timeSinceLastUpdate = DateTime.Now.Subtract(_lastClockUpdate);
            if (timeSinceLastUpdate.TotalMinutes > 5)
            {
                _server.UpdateDateTimeFromServer();
                // The timestamp is set only after the sync returns, so a sync that throws is
                // retried on the next call.
                _lastClockUpdate = DateTime.Now;
            }
        }
    }

}
