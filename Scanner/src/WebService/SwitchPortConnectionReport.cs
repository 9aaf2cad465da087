/*
 * Carries one switch-port connection change as an IScannerStateReport and applies it to the local
 * database. UpdateDb picks add, update or remove from the connected and new flags. The server
 * members request nothing and report success without sending data.
 */
namespace Scanner.WebService
{
    public class SwitchPortConnectionReport : IScannerStateReport
    {

        #region Fields
        ScannerPortType m_scannerPortType;
        byte m_scannerPortNum;
        byte m_connectedFromPortNum;
        byte m_connectedToPortNum;
        bool m_isConnected;
        bool m_isHigh;
        bool m_isNew;

        /// <summary>
        /// Set to 10 by the constructor for every instance.
        /// </summary>
        public int m_reportType;
        #endregion
        //-------------------------------------------------------------------

        public SwitchPortConnectionReport(ScannerPortType scannerPortType, byte scannerPortNum, byte connectedFrom, byte connectedTo, bool isConnected, bool isHigh, bool isNew)
        {
            this.m_scannerPortType = scannerPortType;
            this.m_scannerPortNum = scannerPortNum;
            this.m_connectedFromPortNum = connectedFrom;
            this.m_connectedToPortNum = connectedTo;
            this.m_isConnected = isConnected;
            this.m_isHigh = isHigh;
            this.m_isNew = isNew;
            this.m_reportType = 10;            
        }

        #region IScannerStateReport Members
        public bool UpdateDb(Scanner.Server.Database database)
        {
            // A connected report adds a row when new and updates the existing one otherwise; any
            // disconnected report removes the connection, and m_isNew and m_isHigh play no part.
            if (m_isConnected == true)
            {
                if (m_isNew == true)
                {
                    return database.AddSwitchPortConnection(m_scannerPortType, m_scannerPortNum, m_connectedFromPortNum, m_connectedToPortNum, m_isHigh);
                }
                else
                {
                    return database.UpdateSwitchPortConnection(m_scannerPortType, m_scannerPortNum, m_connectedFromPortNum, m_connectedToPortNum, m_isHigh);
                }
            }
            return database.RemoveSwitchPortsConnection(m_scannerPortType, m_scannerPortNum, m_connectedFromPortNum, m_connectedToPortNum);
        }

        /// <summary>
        /// Always false, so this report is meant only for the database.
        /// </summary>
        public bool IsServerReportRequired()
        {
            return false;
        }

        public bool ReportToServer(Scanner.Server.ServerModule server, out bool doesServerHaveDataForMe)
        {
            // Reports success and tells the caller the server has nothing pending.
            doesServerHaveDataForMe = false;            
            return true;
        }

        public void ArchiveReport(Scanner.Server.ServerModule server)
        {
        }
        #endregion

    }
}
