/*
 * Activates or deactivates a panel, and on activation first applies per-port settings taken from
 * m_portsTable. Each row gives a port number, an outlet-scan flag, a port-use flag and a PoE type.
 * Outlet ports get enabled, reported and have PoE set; connector ports get enabled. Each port
 * touched is remembered in a list. Execute then records whether the panel supports P2P scanning,
 * sets IsActivated and checks that the value stuck. On success, UpdateDb saves every remembered
 * outlet and connector and then activates the panel in the database.
 */
namespace Scanner.WebService
{
    using System.Diagnostics;
    using System;
    using System.Xml.Serialization;
    using System.Data;
    using System.Collections.Generic;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://localhost/ScannerWebService")]
    public class ScannerPortActivateCommand : ScannerPortCommand
    {
        /// <summary>
        /// Selects activation or deactivation; the ports table is only read when this is true.
        /// </summary>
        public bool m_isActive;
        /// <summary>
        /// Columns read: port_num (1-based), outlet_scan and port_use as text, and poe_type as an
        /// integer PoeMode value.
        /// </summary>
        public DataTable m_portsTable;

        /// <summary>
        /// Filled by Execute and read by UpdateDb to save each port that was changed.
        /// </summary>
        private List<IOutletPort> m_outlet_ports = new List<IOutletPort>();
        private List<IConnectorPort> m_portUse_ports = new List<IConnectorPort>();
        /// <summary>
        /// Set when the panel supports P2P scanning and passed to ActivatePanel.
        /// </summary>
        private bool m_isP2PNeeded = false;

        public override int nCommandType
        {
            get { return (int)Type.ScannerPortActivate; }
            set { base.nCommandType = value; }
        }

        public override void Execute(ScannerProxy scanner)
        {
            --m_number;  // strings index is 0 based
            m_completionStatus = Status.Invalid;
            Panel panel = scanner.GetPanel(m_scannerPortType, m_number);
            if (panel != null)
            {
                if (m_isActive)
                {
                    foreach (DataRow row in m_portsTable.Rows)
                    {
                        // byte.Parse throws on text that is not numeric or is above 255.
                        byte port_num = byte.Parse(row["port_num"].ToString());
                        string outlet_scan = row["outlet_scan"].ToString();
                        // Only the exact text "True" enables; any other text, including an empty
                        // cell, counts as false.
                        bool isOutletScan = outlet_scan == "True" ? true : false;
                        string port_use = row["port_use"].ToString();
                        bool isPortUse = port_use == "True" ? true : false;
                        PoeMode poeMode = (PoeMode)int.Parse(row["poe_type"].ToString());
                        --port_num;  // ports index is 0 based
                        // Example: port_num 1 becomes index 0, while a row with 0 wraps to 255 and
                        // is dropped unless the panel has more than 255 ports.
                        if (port_num >= 0 && port_num < panel.NumOfPorts)
                        {
                            if (panel.GetPort(port_num) is IOutletPort)
                            {
                                IOutletPort port = panel.GetPort(port_num) as IOutletPort;
                                // An outlet port without an Outlet is skipped.
                                if (port != null && port.Outlet != null)
                                {
                                    port.Outlet.IsEnabled = isOutletScan;
                                    // Report runs only for outlets whose scan was just enabled.
                                    if (isOutletScan) port.Outlet.Report(false, false);
                                    if (!port.Outlet.SetPoe(poeMode))
                                    {
                                        // A failed SetPoe marks the command Failed, but the loop
                                        // carries on and the port is still recorded.
                                        m_completionStatus = Status.Failed;
                                    }
                                    m_outlet_ports.Add(port);
                                }
                            }
                            // A port can implement both interfaces, and each branch runs
                            // independently.
                            if (panel.GetPort(port_num) is IConnectorPort)
                            {
                                IConnectorPort port = panel.GetPort(port_num) as IConnectorPort;
                                port.PortConnector.IsEnabled = isPortUse;
                                m_portUse_ports.Add(port);
                            }
                        }
                    }
                }
                if (panel.SupportsP2pScan())
                {
                    m_isP2PNeeded = true;
                }
                panel.IsActivated = m_isActive;
                // Reading IsActivated back shows whether the setter accepted the value.
                if (panel.IsActivated != m_isActive)
                {
                    m_completionStatus = Status.Failed;
                }
                // Invalid here means nothing failed; a null panel skips all of this and stays
                // Invalid.
                if(m_completionStatus == Status.Invalid) m_completionStatus = Status.Succeeded;
            }
            scanner.Push(this);
        }

        public override bool UpdateDb(Scanner.Server.Database database)
        {
            if (m_completionStatus != Status.Succeeded)
                return true;
            if (m_isActive)
            {
                foreach (IOutletPort port in m_outlet_ports)
                {
                    // Saves the outlet's PortNum, Poe and IsEnabled as Execute left them.
                    database.SaveOutlet(m_scannerPortType, m_number, port.Outlet.PortNum, port.Outlet.Poe, port.Outlet.IsEnabled);
                }
                foreach (IConnectorPort port in m_portUse_ports)
                {
                    database.UpdatePortConnectorEnabled(m_scannerPortType, m_number, port.PortConnector.Port.Number, port.PortConnector.IsEnabled);
                }
            }
            // Only the activation result is returned; the results of the port saves are ignored.
            return database.ActivatePanel((byte)m_scannerPortType, m_number, m_isActive,m_isP2PNeeded);
        }
    }

}
