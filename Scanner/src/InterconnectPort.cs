/*
 * Interconnect ports derive directly from Port, not from CrossConnectPort, and each one builds an
 * Outlet from itself. The G2 variant adds a PortConnector after that Outlet exists.
 */
using System;

namespace Scanner 
{
    class InterconnectPort : Port, IOutletPort
    {
        private Outlet m_outlet;
        
        public Outlet Outlet
        {
            get { return m_outlet; }
        }

        public InterconnectPort(ScannerProxy scanner, Panel panel, byte number, bool isNew) :
            base(scanner, panel, number)
        {
            m_outlet = new Outlet(this, isNew);
            // This is copied from the panel only after the Outlet is built, so the Outlet
            // constructor sees m_type as the base Port left it.
            m_type = panel.Type;
        }
    }

    class InterconnectG2Port : InterconnectPort, IConnectorPort 
    {
        private PortConnector m_portConnector;

        public PortConnector PortConnector
        {
            get { return m_portConnector; }
        }

        public InterconnectG2Port(ScannerProxy scanner, Panel panel, byte number, bool isNew) :
            base(scanner, panel, number, isNew)
        {
            m_portConnector = new PortConnector(this, isNew);
        }
    }
}
