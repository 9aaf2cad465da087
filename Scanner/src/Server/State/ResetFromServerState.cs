using System.Data;
using System.Threading;
using Scanner.Algorithm;
using Scanner.Util;
using Scanner.Hardware;
using Scanner.Console;
using Scanner.WebService;

namespace Scanner.Server.State
{
    class ResetFromServerState : State
    {
        bool failed = false;

        System.IAsyncResult m_handler = null;
        DataSet m_serverDB = null;
        Thread m_dbwriter = null;

        public ResetFromServerState(StateMachine stateMachine)
            : base(stateMachine) { }

        public override void Run()
        {
            base.Run();

            // After a failed reset this state does nothing more until something else changes the
            // state.
            if (failed)
                return;

            // While the writer thread is running, m_dbwriter stays set, so no second download is
            // started.
            if (m_dbwriter == null) // until the DB writer helper thread is done do not try to communicate with server
            {
                if (m_handler == null)
                {
                    m_handler = _stateMachine.m_serverModule._server.StartResettingScannerFromServer();
                    if (m_handler != null)
                        Log.Instance.WriteLine("Waiting for DB from server", Log.Severity.Trace);
                }

                if (m_handler != null)
                {
                    // Waits at most 5 s per Run, so one Run blocks the caller for no more than
                    // about that long.
                    m_handler.AsyncWaitHandle.WaitOne(5000, false); // is the AYSC call done ?
                    if (m_handler.IsCompleted)
                    {
                        m_serverDB = _stateMachine.m_serverModule._server.EndResettingScannerFromServer(m_handler);
                        if (m_serverDB != null)
                        {
                            m_dbwriter = new Thread(ResetDB); // the writer to the scanner DB can take a while
                            m_dbwriter.Start();
                        }
                        else
                            m_handler = null;
                    }
                }
            }
        }

        void ResetDB() // run in an helper thread created from the run thread
        {
            if (m_serverDB != null)
            {
                if (_stateMachine.m_serverModule.Database.ResetScannerFromServer(m_serverDB))
                {
                    // The received database is loaded into the running scanner only after it has
                    // been stored.
                    if (_stateMachine.m_serverModule.Database.ResetScannerToLastSavedState(_stateMachine.m_serverModule.Scanner)) // is set into the system
                    {
                        VerifyAttachedPanelsIDs();
                        Log.Instance.WriteLine("Scanner was reset to server DB", Log.Severity.Info);
                        // when we reset from server, we need to save the correct state to settings in case 
                        // the scanner will reboot later, we want it to resume from the new state
                        Configuration.Instance.Set(Configuration.KEY_SCANNING_METHOD, ((StartupManager.StartupState.ResumeLastState)).ToString());
                        Configuration.Instance.Save();
                        // Switching to Typical runs InitState and clears the shared server-data
                        // flag.
                        _stateMachine.stateNum = StateMachine.StateNum.Typical;
                        _stateMachine.m_serverModule.Scanner.State = AlgorithmManager.Algorithms.Typical; // change to active algorithm
                    }
                    else
                        failed = true;
                }
                else
                    failed = true;

                if (failed)
                {
                    Log.Instance.WriteLine("Failed to resume from server, deleting received DB", Log.Severity.Error);
                    // The received database is replaced with a new empty one, so the scanner falls
                    // back to a fresh install.
                    _stateMachine.m_serverModule.Database.CreateNew(); // create a new DB for the regular install.
                }
                m_serverDB = null;
            }
        }


        // whithout the hardware interaction there is no way to determine witch panels are attached.
        // and whithout this code the panels ids stay unassigned(=0)
        void VerifyAttachedPanelsIDs()
        {
            bool success = true;

            // PP and CC panels are handled in separate loops, and only attached panels are read
            // from hardware. One failure marks the whole pass failed, but the other panels are
            // still updated.
            for (byte index = 0; index < ScannerProxy.NUMBER_OF_PANELS; index++)  // we read the serial from the panel and update the id from the EEPROM
            {
                Panel panel = _stateMachine.m_serverModule.Scanner.GetPanel(ScannerPortType.PP, index);
                if (panel != null && panel.IsAttached) // only if there is a panel
                success &= panel.GeneratePanelID(true);
            }
            
            for (byte index = 0; index < ScannerProxy.NUMBER_OF_PANELS; index++)  // we read the serial from the panel and update the id from the EEPROM
            {
                Panel panel = _stateMachine.m_serverModule.Scanner.GetPanel(ScannerPortType.CC, index);
                if (panel != null && panel.IsAttached) // only if there is a panel
                success &= panel.GeneratePanelID(true);
            }
            
            if (!success)
            {
                Log.Instance.WriteLine(string.Format("Reset from Server Error: Failed in updating attached panels IDs"), Log.Severity.Error);
            }
        }
    }
}
