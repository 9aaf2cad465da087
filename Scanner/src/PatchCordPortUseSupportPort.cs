/*
 * Extends a patch-cord support port with a PortConnector that is created once in the constructor
 * and exposed read-only.
 */
using Scanner.Server;
using Scanner.Util;
using Scanner.WebService;

namespace Scanner
{
    class PatchCordPortUseSupportPort : PatchCordSupportPort, IConnectorPort {
        private PortConnector m_portConnector;
        
        public PortConnector PortConnector
        {
            get { return m_portConnector; }
        }
       
        internal PatchCordPortUseSupportPort(ScannerProxy scanner, Panel panel,  byte number, bool isNew):
            base(scanner, panel, number)
        {
            // The connector is handed this port itself and the isNew flag, after the base
            // constructor has already run.
            m_portConnector = new PortConnector(this, isNew);            
        }
    }

}
