/*
 * Performs one pass of normal-mode server traffic per call: the base step, sending archived
 * acknowledgements, a one-time command resend after restart, handling at most one queued report,
 * and fetching server commands when the server has said it holds data.
 */
using IOWrapper;
using Scanner.WebService;
using Scanner.Console;
using Scanner.Util;
using System.Net.NetworkInformation;
using Scanner.Algorithm;
using Scanner.Hardware;

namespace Scanner.Server.State
{
    /// <summary>
    /// This is the "normal mode" : scanner resets itself from selected state and informs the server about changes
    /// </summary>
    public class TypicalState : State
    {
        private static bool m_isAfterRestart = true;
	    public TypicalState(StateMachine stateMachine) : base(stateMachine) 
	    {
	    }

        public override void Run()
	    {
            base.Run();

            _stateMachine.m_serverModule.SendArchives();

            if (m_isAfterRestart)
            {
                bool hasData;
 	            // The flag is static, so the resend is retried on every pass until ResendCommands
 	            // succeeds once in the process run, and it is never tried again afterwards.
 	            m_isAfterRestart = !(_stateMachine.m_serverModule._server.ResendCommands(out hasData));
                State.DoesServerHaveDataForMe = hasData;
            }

            IScannerStateReport report;

            if (_stateMachine.m_serverModule.Scanner.Pop(out report, State.COMMUNICATE_WITH_SERVER_EVERY_SEC))
            {
                Handle(report);
            }

            if (State.DoesServerHaveDataForMe)
            {
                _stateMachine.m_serverModule.GetServerCommands();
            }
	    }

        protected override void Handle(IScannerStateReport stateReport)
        {
            base.Handle(stateReport);
            if (stateReport.IsServerReportRequired())
            {
                bool hasData;
                bool sendData = stateReport.ReportToServer(_stateMachine.m_serverModule, out hasData);
                // Each reply overwrites the flag, so a report answered with false clears an
                // earlier true. A report that was not sent is archived for later instead of being
                // lost.
                State.DoesServerHaveDataForMe = hasData;
                if (!sendData)
                {
                    stateReport.ArchiveReport(_stateMachine.m_serverModule);
                }
            }
        }
    }
}
