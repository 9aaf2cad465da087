/*
 * A patch-cord port that also owns an Outlet, built once in the constructor from this port and
 * isNew; isNew goes only to the Outlet, not to the base port.
 */
namespace Scanner
{
    class PatchCordOutletScanSupportPort : PatchCordSupportPort, IOutletPort
    {
        private Outlet m_outlet;
        public Outlet Outlet
        {
            get { return m_outlet; }
        }

        public PatchCordOutletScanSupportPort(ScannerProxy scanner, Panel panel, byte number, bool isNew)
            : base(scanner, panel, number)
        {
            m_outlet = new Outlet(this,isNew);
        }
    } // class PatchCordOutletScanSupportPort
}  // namespace Scanner
