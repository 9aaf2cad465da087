/*
 * State-machine step used during a new installation. Each Run waits up to
 * COMMUNICATE_WITH_SERVER_EVERY_SEC for a scanner state report and keeps those that need to reach
 * the server. When none arrives, the scan cycle number is above 1, and the server still has the
 * scanner in new or quick new installation, the kept reports are sent in one batch as the scanner
 * image. Once the server accepts them, or if none were kept, the state saves ResumeLastState as
 * the scanning method and switches both the state machine and the scanner algorithm to Typical.
 */
using System;
using System.Collections.Generic;
using Scanner.WebService;
using Scanner.Algorithm;

namespace Scanner.Server.State
{
    class NewInstallationState : State
    {
        /// <summary>
        /// Reports gathered across Run calls; cleared only after the server accepts them, so a
        /// failed send keeps them for the next idle Run.
        /// </summary>
        private List<ScannerReport> m_reports = new List<ScannerReport>();

        public NewInstallationState(StateMachine stateMachine) :
            base(stateMachine)
        { }
        
        public override void Run()
        {
            base.Run();
            IScannerStateReport stateReport;
            // wait for states
            if (_stateMachine.m_serverModule.Scanner.Pop(out stateReport, COMMUNICATE_WITH_SERVER_EVERY_SEC) == true)
            {
                // A report arrived, so the transition check waits; it runs only when Pop times
                // out.
                Handle(stateReport);
            }
            else if (_stateMachine.m_serverModule.Scanner.GetCurrentScanCycleNumber() > 1)
            {
                // try to move to another state only if server's state is "Install", otherwise there is no reason
                if (UpdateScannerStateModule.Instance.ScannerStateAtServer == ScannerState.NewInstallation ||
                    UpdateScannerStateModule.Instance.ScannerStateAtServer == ScannerState.QuickNewInstallation)
                {
                    bool moveToTypicalState = false;

                    // transmit image to server
                    if (m_reports.Count == 0)
                    {
                        moveToTypicalState = true;
                        Scanner.Console.Log.Instance.WriteLine("Scanner image is empty, starting typical state", Console.Log.Severity.Info); 
                    }
                    else
                    {
                        Scanner.Console.Log.Instance.WriteLine("Trying to send scanner image to server", Console.Log.Severity.Trace);

                        bool hasDataForMe;
                        // The whole collection goes in one call, and the server's has-data answer
                        // is stored whether or not the send succeeded.
                        bool reportSent = _stateMachine.m_serverModule._server.ScannerReport(m_reports.ToArray(), out hasDataForMe);
                        DoesServerHaveDataForMe = hasDataForMe;
                        if (reportSent == true)
                        {
                            Scanner.Console.Log.Instance.WriteLine("Scanner image has been sent to the server, starting typical state", Console.Log.Severity.Info); 

                            m_reports.Clear();
                            moveToTypicalState = true;
                        }
                    }

                    // move to typical state (both according if server has sent ah "ok" or already has the image)
                    if (moveToTypicalState == true)
                    {
                        // The scanning-method setting is written and saved before the state
                        // switch.
                        Util.Configuration.Instance.Set(Util.Configuration.KEY_SCANNING_METHOD, Util.StartupManager.StartupState.ResumeLastState.ToString());
                        Util.Configuration.Instance.Save();
                        _stateMachine.stateNum = StateMachine.StateNum.Typical;
                        _stateMachine.m_serverModule.Scanner.State = AlgorithmManager.Algorithms.Typical;
                    }
                }
            }

            // Runs a full garbage collection at the end of every Run, whether or not a report
            // arrived.
            GC.Collect();
        }

        protected override void Handle(IScannerStateReport stateReport)
        {
            base.Handle(stateReport);

            if (stateReport.IsServerReportRequired() == true)
            {
                // Only ScannerReport instances are collected; other report types that require a
                // server report are not kept here.
                if (stateReport is ScannerReport)
                {
                    m_reports.Add((stateReport as ScannerReport));
                }
            }
        }
    }
}
