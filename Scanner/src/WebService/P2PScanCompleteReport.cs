/*
 * Reports that a panel's point-to-point scan has finished: it records the panel's type and number,
 * updates the database, and needs no server report.
 */
using System;
using Scanner.Server;

namespace Scanner.WebService
{
    public class P2PScanCompleteReport : ScannerPortReport
    {
        public P2PScanCompleteReport(Panel panel)
        {
            m_type = panel.Type;
            m_number = panel.Number;
            m_reportType = 5;
        }
        public override Boolean UpdateDb(Database database)
        {
            // The panel type is narrowed to a byte for the database call.
            return database.PanelP2PScanComplete((byte)m_type, m_number);
        }
        public override Boolean IsServerReportRequired()
        {
            return false;
        }
    }
}
