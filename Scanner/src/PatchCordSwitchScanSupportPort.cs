/*
 * A patch-cord port that owns one Switch, created in the constructor, and exposes that same
 * instance through both its Switch and Outlet properties.
 */
namespace Scanner
{
    class PatchCordSwitchScanSupportPort : PatchCordSupportPort, ISwitchPort, IOutletPort
    {
        private Switch m_switch;
        #region ISwitch Members

        public Switch Switch
        {
            get { return m_switch; }
        }

        #endregion

        #region IOutletPort Members

        public Outlet Outlet
        {
            get { return m_switch; }
        }

        #endregion

        #region SupportPort
        /// <summary>
        /// Adds no behaviour of its own: the result is exactly what the base connection check
        /// returns.
        /// </summary>
        public override bool SetConnectedPatchCord(PatchCord pc)
        {
            if(base.SetConnectedPatchCord(pc))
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

        #endregion

        /// <summary>
        /// The report flag is passed only to the Switch constructor; the base port receives no such
        /// flag.
        /// </summary>
        internal PatchCordSwitchScanSupportPort(ScannerProxy scanner, Panel panel, byte number, bool report)
            : base(scanner, panel, number)
        {
            m_switch = new Switch(this,report);
        }
    } // class PatchCordSwitchScanSupportPort
}  // namespace Scanner
