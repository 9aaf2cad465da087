/*
 * Support-port scan variant that also owns a PortConnector, built after the base constructor has
 * run from this port and the isNew flag, and exposed through IConnectorPort.
 */
using Scanner.Hardware;
using Scanner.WebService;

namespace Scanner
{
    class PatchCordOutletScanPortUseSupportPort : PatchCordOutletScanSupportPort, IConnectorPort
    {
        private PortConnector m_portConnector;

        public PortConnector PortConnector { get { return m_portConnector; } }

        // constructors
        #region 
        public PatchCordOutletScanPortUseSupportPort(ScannerProxy scanner, Panel panel, byte number, bool isNew)
            : base(scanner, panel, number, isNew)
        {
            m_portConnector = new PortConnector(this, isNew);
        }
        #endregion
    }
}
