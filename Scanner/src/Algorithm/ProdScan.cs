using System;
using System.Collections.Generic;
using System.Web;

using Scanner.WebService;

using Scanner.Console;

namespace Scanner.Algorithm
{
    /// <summary>
    /// ProdScan class contain all logic scan method that will be used in production mode (Factory mode)
    /// </summary>
    class ProdScan : BasicScan
    {
        //#*Final Test*#
        private const int NUMBER_OF_FIBER_PORTS_SCAN = 10;
        //Panels that have been tested for the fiber port
        private byte ppPanelTested = 25;
        /// <summary>
        /// 25 lies just past the documented panel range of 0 to 24, so no valid panel number
        /// matches before StartFiberPortTest has run, and the queries return false.
        /// </summary>
        private byte ccPanelTested = 25;
        //Lists of ports that are connected or not
        private List<byte> ppConnectedPorts = new List<byte>();
        private List<byte> ccConnectedPorts = new List<byte>();
        private List<byte> ppDisconnectedPorts = new List<byte>();
        private List<byte> ccDisconnectedPorts = new List<byte>();
  
        /// <summary>
        /// ProdScan constructor.
        /// </summary>
        public ProdScan()
        {
        }

        //#*Final Test*#
        /// <summary>
        /// Starts scanning to determine which fiber ports are connected, or which are disconnected.
        /// </summary>
        public void StartFiberPortTest(byte ppPanel, byte ccPanel)
        {
            //Scan the ports of the passed in panels
            InitializeScan(new ScannerProxy(ScannerState.Factory));
            // This is set before either panel is fetched, so both GetAndCheckPanel calls run with
            // new-panel scanning included.
            m_includeNewPanelScan = true;
            //Scan the PP panel
            bool factoryTest = false;
            Panel panel = GetAndCheckPanel(ScannerPortType.PP, ppPanel, out factoryTest);
            CheckPortStatus(panel, out ppConnectedPorts, out ppDisconnectedPorts);
            //Scan the CC panel
            factoryTest = false;
            panel = GetAndCheckPanel(ScannerPortType.CC, ccPanel, out factoryTest);
            CheckPortStatus(panel, out ccConnectedPorts, out ccDisconnectedPorts);
            //Mark the panels that have been tested
            ppPanelTested = ppPanel;
            // The tested numbers are stored only after both scans finish. An exception during
            // scanning leaves the old numbers in place, even though the lists for the PP panel may
            // already have been replaced.
            ccPanelTested = ccPanel;
        }

        //#*Final Test*#
        /// <summary>
        /// Checks which ports are connected or disconnected in a given panel, and adds them to their respective lists.
        /// </summary>
        /// <param name="panel">panel that is to be tested</param>
        /// <param name="connectedPortsList">list that will store the ports that are connected</param>
        /// <param name="disconnectedPortsList">list that will store the ports that are disconnected</param>
        private void CheckPortStatus(Panel panel, out List<byte> connectedPortsList, out List<byte> disconnectedPortsList)
        {
            // Both lists are replaced even when the panel is null, so a failed panel lookup clears
            // the results of any earlier test for that kind instead of keeping them.
            connectedPortsList = new List<byte>();
            disconnectedPortsList = new List<byte>();

            if (panel != null)
            {
                connectedPortsList = ScanPortUseOfPorts(panel);

                //Get ports that are disconnected
                for (byte i = 0; i < Panel.DEFAULT_NUMBER_OF_PORTS; i++)
                {
                    // Ports are numbered 0 to Panel.DEFAULT_NUMBER_OF_PORTS - 1; every port
                    // missing from the first scan starts out as a disconnected candidate.
                    if (!connectedPortsList.Contains(i))
                        disconnectedPortsList.Add(i);
                }

                //Scan fiber ports NUMBER_OF_FIBER_PORTS_SCAN time for more accurate result
                for (int i = 0; i <= NUMBER_OF_FIBER_PORTS_SCAN - 1; i++)
                {
                    // Each later scan can only shrink the two lists, never add to them. A port
                    // survives only if all 11 scans agree: the first scan plus
                    // NUMBER_OF_FIBER_PORTS_SCAN repeats. A port that flickers ends up in neither
                    // list, so it reads as neither connected nor disconnected.
                    List<byte> connectedPorts = new List<byte>();
                    connectedPorts = ScanPortUseOfPorts(panel);

                    //Remove any port that was marked as connected but was not
                    foreach (byte port in connectedPortsList.ToArray())
                        if (!connectedPorts.Contains(port))
                            connectedPortsList.Remove(port);

                    //Remove any port that was marked as disconnected but was actually connected
                    foreach (byte port in disconnectedPortsList.ToArray())
                        if (connectedPorts.Contains(port))
                            disconnectedPortsList.Remove(port);
                }
            }
        }

        //#*Final Test*#
        /// <summary>
        /// Checks to see if the specified fiber port is connected or not.  This is based on the latest starting of the fiber port test. 
        /// </summary>
        /// <param name="panelType">panel type: PP or CC</param>
        /// <param name="panelNumber">panel number: 0 to 24</param>
        /// <param name="portNumber">port number: 0 to 23</param>
        /// <param name="isConnected">port connection state, 1 if it is connected, 0 if not</param>
        /// <returns>status of the fiber port test status operation, true if it was successful, false if not</returns>
        public bool isFiberPortConnected(ScannerPortType panelType, byte panelNumber, byte portNumber, out int isConnected)
        {
            // isConnected stays 0 whenever the method returns false.
            isConnected = 0;

            //Determine which panel to check
            if (panelType == ScannerPortType.PP)
            {
                //Check to make sure the specified panel is the one that has been tested
                if (panelNumber != ppPanelTested)
                    return false;
                //Check the list of connected ports for the specified port
                if (ppConnectedPorts.Contains(portNumber))
                    isConnected = 1;
            }
            else
            {
                //Check to make sure the specified panel is the one that has been tested
                if (panelNumber != ccPanelTested)
                    return false;
                //Check the list of connected ports for the specified port
                if (ccConnectedPorts.Contains(portNumber))
                    isConnected = 1;
            }

            // True only means the panel matches the last tested one; isConnected then tells
            // connected (1) from not confirmed connected (0). A flickering port also reads as 0
            // here.
            return true;
        }

        //#*Final Test*#
        /// <summary>
        /// Checks to see if the specified fiber port is in a certain connection status.  This is based on the latest starting of the fiber port test. 
        /// </summary>
        /// <param name="panelType">panel type: PP or CC</param>
        /// <param name="panelNumber">panel number: 0 to 24</param>
        /// <param name="portNumber">port number: 0 to 23</param>
        /// <param name="connectionCheckStatus">connection status: true for connected, false for disconnected</param>
        /// <param name="isConnected">1 if the port is in the specified connection status, 0 if not</param>
        /// <returns>status of the fiber port test status operation, true if it was successful, false if not</returns>
        public bool isFiberPortConnectedStatus(ScannerPortType panelType, byte panelNumber, byte portNumber, bool connectionCheckStatus, out int isConnected)
        {
            isConnected = 0;
            List<byte> ppPortList = ppConnectedPorts;
            List<byte> ccPortList = ccConnectedPorts;
            // Asking for disconnected uses the disconnected lists, not the opposite of the
            // connected ones. A flickering port therefore gives 0 for both connected and
            // disconnected.
            if (!connectionCheckStatus)
            {
                ppPortList = ppDisconnectedPorts;
                ccPortList = ccDisconnectedPorts;
            }

            //Determine which panel to check
            if (panelType == ScannerPortType.PP)
            {
                //Check to make sure the specified panel is the one that has been tested
                if (panelNumber != ppPanelTested)
                    return false;
                //Check the list of connected/disconnected ports for the specified port
                if (ppPortList.Contains(portNumber))
                    isConnected = 1;
            }
            else
            {
                //Check to make sure the specified panel is the one that has been tested
                if (panelNumber != ccPanelTested)
                    return false;
                //Check the list of connected/disconnected ports for the specified port
                if (ccPortList.Contains(portNumber))
                    isConnected = 1;
            }

            // Any type other than PP is checked against the CC panel's results.
            return true;
        }

        //#*Factory*#
        /// <summary>
        /// Return a panel in factory mode
        /// </summary>
        /// <param name="type">Panel type: Front PP or Cross connect</param>
        /// <param name="panelNumber">Panel number</param>
        /// <returns></returns>
        public Panel GetPanelInFactoryMode(ScannerPortType type, byte panelNumber)
        {
            try
            {
                //Will delete any new panel schema inserted on the db and use from web service
                m_includeNewPanelScan = true;

                bool factoryTest = false;

                // The factoryTest flag from GetAndCheckPanel is not used by the caller.
                Panel panel = GetAndCheckPanel(type, panelNumber, out factoryTest);

                return panel;
            }
            catch (Exception exc)
            {
                Log.Instance.WriteLine("Error in GetPanelInFactoryMode (ProdScan) , Error:" + exc.Message, Log.Severity.Warning);
                // Any failure is logged as a warning and turned into null, so callers must check
                // for null rather than catch.
                return null;
            }
        }

        /// <summary>
        /// In production every panel, port and PC is scanned unconditionally; no user selection
        /// narrows the scan.
        /// </summary>
        protected override bool IsOutletScan(Panel panel)
        {
            //Production will scan all panel since they are return by factory.
            //User don't have an option to choose which panel will be scan as in Demo mode.
            //So all panel will be scans
            return true;
        }

        protected override bool IsPortOutletScan(Port port)
        {
            return true;
        }

        protected override bool IsPCScanForPanel(Panel panel)
        {
            return true;
        }
    }
}
