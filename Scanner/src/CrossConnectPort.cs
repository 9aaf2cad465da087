/*
 * Builds the cross-connect port variants: the shared CrossConnectPort constructor runs first, then
 * each class adds its own parts. Copper patch-panel ports get an Outlet, and copper cross-connect
 * ports get a Switch that also serves as their Outlet. The G2 and fiber variants add a
 * PortConnector. Each part receives the port itself and the isNew or report flag.
 */
namespace Scanner 
{
    class CopperPpPort : CrossConnectPort, IOutletPort 
    {
        private Outlet m_outlet;

        public Outlet Outlet
        {
            get { return m_outlet; }
        }

        public CopperPpPort(ScannerProxy scanner, Panel panel, byte number, bool isNew) :
            base(scanner, panel, number)
        {
            // This runs after the base constructor but before any subclass field is set, so in
            // CopperG2PpPort the Outlet is built while m_portConnector is still null.
            m_outlet = new Outlet(this, isNew);
        }
    }

    class CopperCcPort : CrossConnectPort, ISwitchPort, IOutletPort
    {
        private Switch m_switch;

#region properties

        public Switch Switch
        {
            get { return m_switch; }
        }

        public Outlet Outlet
        {
            // Served from the m_switch field, so the IOutletPort and ISwitchPort views both reach
            // the switch built in the constructor.
            get { return m_switch; }
        }

#endregion

        /// <summary>
        /// Returns exactly what the CrossConnectPort implementation returns; CopperG2CcPort reaches
        /// this through base.
        /// </summary>
        public override bool SetConnectedPatchCord(PatchCord pc)
        {
            if (base.SetConnectedPatchCord(pc))
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        public override bool RemoveConnectedPatchCord(PatchCord pc)
        {
            if (base.RemoveConnectedPatchCord(pc))
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        internal CopperCcPort(ScannerProxy scanner, Panel panel, byte number, bool report) :
            base(scanner, panel, number)
        {
            // The report flag goes to the Switch, and CopperG2CcPort passes the same value to its
            // PortConnector.
            m_switch = new Switch(this, report);
        }
    }

	class CopperG2PpPort : CopperPpPort, IConnectorPort 
    {
        private PortConnector m_portConnector;

        public PortConnector PortConnector
        {
            get 
            { 
                return m_portConnector; 
            }
        }

        public CopperG2PpPort(ScannerProxy scanner, Panel panel, byte number, bool isNew) :
            base(scanner, panel, number, isNew)
        {
            // This is set after the inherited Outlet exists, so the Outlet constructor saw
            // PortConnector return null.
            m_portConnector = new PortConnector(this, isNew);
        }
    }

    class CopperG2CcPort : CopperCcPort, IConnectorPort
    {
        private PortConnector m_portConnector;

        public PortConnector PortConnector
        {
            get 
            { 
                return m_portConnector; 
            }
        }

        /// <summary>
        /// Chains through CopperCcPort's override to CrossConnectPort and returns that result
        /// unchanged.
        /// </summary>
        public override bool SetConnectedPatchCord(PatchCord pc)
        {
            if (base.SetConnectedPatchCord(pc))
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        public override bool RemoveConnectedPatchCord(PatchCord pc)
        {
            if (base.RemoveConnectedPatchCord(pc))
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        internal CopperG2CcPort(ScannerProxy scanner, Panel panel, byte number, bool report) :
            base(scanner, panel, number, report)
        {
            m_portConnector = new PortConnector(this, report);
        }
    }

    class FiberPort : CrossConnectPort, IConnectorPort 
    {
        private PortConnector m_portConnector;

#region properties

		public PortConnector PortConnector
		{
			get { return m_portConnector; }
		}

		#endregion

		internal FiberPort(ScannerProxy scanner, Panel panel, byte number, bool isNew) :
			base(scanner, panel, number)
		{
			// Fiber ports create only a PortConnector, with no Outlet or Switch.
			m_portConnector = new PortConnector(this, isNew);
		}
	}
}
