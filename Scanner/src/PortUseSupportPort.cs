/*
 * A Port that also exposes a PortConnector built around itself with the isNew flag, and that takes
 * its type from the panel it belongs to.
 */
using System;
using Scanner.Hardware;

namespace Scanner
{
    class PortUseSupportPort :Port , IConnectorPort
    {
        private PortConnector m_portConnector;
        public PortConnector PortConnector
        {
            get { return m_portConnector; }
        }

        public PortUseSupportPort(ScannerProxy scanner, Panel panel, byte number, bool isNew)
            : base(scanner, panel, number)
        {            
            m_portConnector = new PortConnector(this,isNew);
            m_type = panel.Type;
        }
    }
}
