/*
 * Adds a PortConnector to a support port and exposes it through IConnectorPort. The patch-cord
 * overrides return the base class result unchanged.
 */
using Scanner.WebService;
using Scanner.Console;
using Scanner.Hardware;


namespace Scanner
{
    class PatchCordSwitchScanPortUseSupportPort : PatchCordSwitchScanSupportPort, IConnectorPort
    {
        private PortConnector m_portConnector;
       
        public PortConnector PortConnector
        {
            get
            {
                return m_portConnector;
            }
        }

        public override bool SetConnectedPatchCord(PatchCord pc)
        {
            if (base.SetConnectedPatchCord(pc))
            {
                return true;
            }

            return false;
        }

        public override bool RemoveConnectedPatchCord(PatchCord pc)
        {
            if (base.RemoveConnectedPatchCord(pc))
            {
                return true;
            }

            return false;
        }

        internal PatchCordSwitchScanPortUseSupportPort(ScannerProxy scanner, Panel panel, byte number, bool report) : base(scanner, panel, number, report)
        {
            // The connector is built once the base constructor has run, so it gets a complete
            // port. With report true, it pushes an initial report marked as new.
            m_portConnector = new PortConnector(this, report);
        }
    }
}
