/*
 * A port on an outlet-scan panel that also owns a PortConnector, built once in the constructor
 * from this port and the isNew flag and exposed read-only.
 */
namespace Scanner
{
    class OutletScanPortUseSupportPort : OutletScanSupportPort, IConnectorPort
    {
        private PortConnector m_portConnector;
        public PortConnector PortConnector
        {
            get { return m_portConnector; }
        }

        public OutletScanPortUseSupportPort(ScannerProxy scanner, Panel panel, byte number, bool isNew)
            : base(scanner, panel, number, isNew)
        {
            m_portConnector = new PortConnector(this,isNew);
        }
    } // class OutletScanPortUseSupportPort
}  // namespace Scanner
