/*
 * A scanner report of type 9 that carries the scanner state, m_fw, m_hw and the remaining time. It
 * always asks to be sent to the server, treats the database step as done without writing anything
 * and keeps no archive. ReportToServer passes the server's answer about pending data back through
 * the out flag.
 */
using Scanner.Server;

namespace Scanner.WebService
{
    class ScanningStateReport : ScannerReport
    {
        private ScannerState m_state;
        private int m_fw, m_hw, m_remainingTime;
        public ScanningStateReport(ScannerState state, int fw, int hw, int remainingTime)
            : base()
        {            
            m_state = state;
            m_fw = fw;
            m_hw = hw;
            m_remainingTime = remainingTime;
            m_reportType = 9;
        }
        public override bool IsServerReportRequired() { return true; }
        public override bool UpdateDb(Database database) { return true; }
        public override bool ReportToServer(ServerModule server, out bool doesServerHaveDataForMe) 
        { 
            return server._server.UpdateScannerState(m_state,m_fw, m_hw, m_remainingTime, out doesServerHaveDataForMe); 
        }
        public override void ArchiveReport(ServerModule server) { }
    }
}
