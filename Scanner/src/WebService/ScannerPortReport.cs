/*
 * Captures a snapshot of one panel's state at a scanner port and later applies it to the database.
 * The panel constructor copies the panel's fields and stores the port number 1-based. The
 * parameterless constructor sets only the report type, for deserialization. UpdateDb picks one of
 * three database calls from the snapshot: add when the panel is new, remove when it is neither
 * connected nor attached, and save otherwise, each time converting the number back to 0-based.
 */
using System;
using Scanner.Server;

namespace Scanner.WebService
{
    [System.ComponentModel.DesignerCategory("code")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.Xml.Serialization.XmlType(Namespace = "http://localhost/ScannerWebService")]
    public class ScannerPortReport : ScannerReport, IScannerStateReport
    {
        public ScannerPortType m_type;
        public byte m_number;
        public int m_id;
        public bool m_isConnected;
        public int m_fw;
        public int m_hw;
        /// <summary>
        /// UpdateDb depends on these private fields. XmlSerializer writes only public members, so a
        /// report rebuilt through the parameterless constructor leaves them at their defaults, with
        /// m_isNew and m_isAttached false.
        /// </summary>
        private bool m_isAttached;
        private bool m_isActive;
        private bool m_isNew;

        private ConnectType m_connectType;

        public PanelVersion m_version;
        public PanelHWType m_hwType;
        public int m_numOfPorts;
        public BoxType m_boxType;

        public ScannerPortReport(Panel panel, bool isNew)
            : base()
        {
            m_type = panel.Type;
            // Panel numbers are 0-based, so panel 0 is reported as 1 and UpdateDb subtracts 1
            // again.
            m_number = (byte)(panel.Number + 1);
            m_id = panel.ID;
            m_isConnected = panel.IsConnected;
            m_fw = panel.SoftwareVersion;
            m_hw = panel.HardwareVersion;
            m_isAttached = panel.IsAttached;
            m_isActive = panel.IsActivated;
            m_hwType = panel.HWType;
            m_boxType = panel.BoxType;
            m_version = panel.PanelVersion;
            m_numOfPorts = panel.NumOfPorts;
            m_connectType = panel.ConnectType;
            m_isNew = isNew;
            m_time = DateTime.Now;
            // Both constructors set the same report type code.
            m_reportType = 8;
        }

        public ScannerPortReport()
        {
            m_reportType = 8;
        }

        public override bool UpdateDb(Scanner.Server.Database database)
        {
            if (m_isNew)
                return database.AddPanel(
                    m_type,
                    (byte)(m_number - 1),
                    m_id,
                    m_isAttached,
                    m_isActive,
                    m_connectType,
                    m_hw,
                    m_fw,
                    m_hwType,
                    m_boxType,
                    (byte)m_numOfPorts);

            // A new panel is added and never reaches this check, even when it is disconnected.
            if (!m_isConnected && !m_isAttached)
                return database.RemovePanel(
                    m_type,
                    (byte)(m_number - 1),
                    m_hwType,
                    m_version,
                    m_connectType);

            return database.SavePanel(
                (byte)m_type,
                (byte)(m_number - 1),
                m_id,
                m_isConnected,
                m_hw,
                m_fw,
                (byte)m_hwType,
                (byte)m_boxType,
                (byte)m_numOfPorts);
        }

        public override string ToString()
        {
            return string.Format("Panel state report: {0} {1} Connected:{2} ID:{3} FW:{4} HW:{5}",
                m_type.ToString(),
                m_number,
                m_isConnected,
                m_id,
                Scanner.Panel.GetDecoratedSoftwareVersion(m_fw),
                Scanner.Panel.GetDecoratedHardwareVersion(m_hw));
        }

        /// <summary>
        /// Returns true unconditionally, whatever the panel state.
        /// </summary>
        public override bool IsServerReportRequired()
        {
            return true;
        }
    }
}
