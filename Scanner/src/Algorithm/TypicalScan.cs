using System;
using Scanner.WebService;
using Scanner.Console;
using Scanner.I2C;
using Scanner.Util;

namespace Scanner.Algorithm
{
    /// <summary>
    /// TypicalScan implements the logic used in this scanner application to detect
    /// patchcords and panels.
    /// </summary>
    class TypicalScan : BasicScan
    {

        /// <summary>
        /// Constructor for the class. It sets the scan interval and reads from the configuration
        /// how often full panel and full patchcord scans are conducted.
        /// </summary>
        public TypicalScan()
            : base()
        {
            try
            {
                MSec = 10;

                string val;
                if (Configuration.Instance.TryGetValue(Configuration.KEY_CONDUCT_FULL_PANEL_SCAN, out val))
                {
                    // int.Parse throws on a non-numeric value. The catch below then only logs it,
                    // so a bad panel setting also leaves the patch-cord setting unread.
                    m_conductFullPanelsScanEveryNumCycles = int.Parse(val);
                }
                if (Configuration.Instance.TryGetValue(Configuration.KEY_CONDUCT_FULL_PATCHCORD_SCAN, out val))
                {
                    m_conductFullPatchcordScanEveryNumCycles = int.Parse(val);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Do nothing, expected behaviour
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error creating TypicalScanAlgorithm object. exception: " + e.Message, Log.Severity.Error);
            }
        }

        /// <summary>
        /// Hook method that is invoked before scanning is performed.
        /// </summary>
        /// <param name="scanner">reference to the electronical appliance object</param>
        protected override void InitializeScan(ScannerProxy scanner)
        {
            LCDController.Instance.updateScannerScanState(LCDController.ScannerScanStateType.FinishedScanning);
            base.InitializeScan(scanner);

            // Typical is the default for the cycle. The checks below may override it.
            ScanStateParams.Instance.State = ScannerState.Typical;

            m_includeNewPanelScan = false;
            m_includeNewPCScan = false;
            m_refreshOutlets = true;

            m_newPanelId = 0;

            // Check to see if we should conduct a full panel scan this cycle.
            if (m_scanner.GetCurrentScanCycleNumber() % m_conductFullPanelsScanEveryNumCycles == 0 ||
                m_scanner.CustomScan == ScannerProxy.CustomScanType.PanelScan ||
                m_scanner.CustomScan == ScannerProxy.CustomScanType.PanelAndPatchCordScan)
            {
                ScanStateParams.Instance.State = ScannerState.PanelScan;
                m_includeNewPanelScan = true;
            }

            // Check to see if we should do a patchcord scan (e.g. Full patchcord scan) this cycle.
            if (m_scanner.GetCurrentScanCycleNumber() % m_conductFullPatchcordScanEveryNumCycles == 0 ||
                m_scanner.CustomScan == ScannerProxy.CustomScanType.PatchCordScan ||
                m_scanner.CustomScan == ScannerProxy.CustomScanType.PanelAndPatchCordScan)
            {
                // This check runs after the panel check, so when both apply the state ends as
                // PatchCordScan. The panel flag stays set either way.
                ScanStateParams.Instance.State = ScannerState.PatchCordScan;
                m_includeNewPCScan = true;
            }

            // The request is cleared only after both checks have read it, so a requested scan
            // applies to this one cycle.
            m_scanner.CustomScan = ScannerProxy.CustomScanType.NoScan; //clear the state

            // Scan time is estimated only in cycles that include a patch-cord scan.
            if (m_includeNewPCScan)
            {
                m_estimateScanTime = true;
            }
            else
            {
                m_estimateScanTime = false;
            }
        }

        /// <summary>
        /// Checks whether a specific panel should be included in patchcord scanning for
        /// the current scan cycle. If a panel does not support patchcord scanning, then
        /// false is returned.
        /// </summary>
        /// <param name="panel">the panel to check</param>
        /// <returns>true if the panel should be included, false otherwise</returns>
        protected override bool IsPCScanForPanel(Panel panel)
        {
            if (panel == null)
            {
                // Cannot scan patchcords without panel to conduct scan on.
                return false;
            }

            // Interconnect panels are never patch-cord scanned, even when activated.
            if (panel.ConnectType == ConnectType.InterConnect)
            {
                // Do not check interconnects during runtime...
                return false;
            }

            if (panel.IsActivated)
            {
                // Inlcude this panel only if it is included in the active set (that was enabled by the controller).
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether a specific panel should be included in outlet scanning for
        /// the current scan cycle. If a panel does not support outlet scanning, then
        /// false is returned.
        /// </summary>
        /// <param name="panel">the panel to check</param>
        /// <returns>true if the panel should be included, false otherwise</returns>
        protected override bool IsOutletScan(Panel panel)
        {
            if (panel == null)
            {
                // Cannot scan patchcords without panel to conduct scan on.
                return false;
            }

            if (!panel.SupportsOutletScan())
            {
                // Do not include this panel if the panel driver do not support outlet scanning.
                return false;
            }

            if (panel.IsActivated)
            {
                // Inlcude this panel only if it is included in the active set (that was enabled by the controller).
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether a specific port should be included in outlet scanning for
        /// the current scan cycle.
        /// </summary>
        /// <param name="port">the port to check</param>
        /// <returns>true if the port should be included, false otherwise</returns>
        protected override bool IsPortOutletScan(Port port)
        {
            // The short-circuit order matters: the cast to IOutletPort runs only after the type
            // test has passed.
            if (port == null || !(port is IOutletPort) || !((IOutletPort)port).Outlet.IsEnabled)
            {
                return false;
            }

            // Only ports of this type can be skipped for having a cord to an outlet. Every other
            // enabled outlet port is always scanned.
            if (port is PatchCordSwitchScanSupportPort)
            {
                // Check to see if the port has connected PC. If that is the case
                // check the connect port for outlet. If no connected PC continue as normal.
                Port connectedPort = null;
                if (((PatchCordSwitchScanSupportPort)port).GetFirstConnectedPatchCord() != null)
                {
                    connectedPort = ((PatchCordSwitchScanSupportPort)port).GetFirstConnectedPatchCord().PpPort;
                }
                // The port is skipped only when its first cord leads to a port whose outlet is
                // enabled. That outlet is scanned through the other port instead.
                if (connectedPort != null && connectedPort is IOutletPort && ((IOutletPort)connectedPort).Outlet.IsEnabled)
                {
                    // This port flag forces the scan despite the connected outlet.
                    if (((PatchCordSwitchScanSupportPort)port).ScanPortEvenIfFoundPC)
                    {
                        return true;
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Invoked each scanning cycle in order to scan for changes in the electronic
        /// appliances that are attached to this scanner appliance.
        /// </summary>
        /// <param name="scanner">reference to the electronical appliance object</param>
        public override void ScanCycle(ScannerProxy scanner)
        {
            // TickCount counts milliseconds, so the difference logged below is the cycle time in
            // milliseconds.
            Int64 start = System.Environment.TickCount;
            Scanner.Console.Log.Instance.WriteLine("Typical Scan Start", Scanner.Console.Log.Severity.Profile);
            base.ScanCycle(scanner);
            Scanner.Console.Log.Instance.WriteLine(String.Format("Typical Scan End = {0} ms", System.Environment.TickCount - start), Scanner.Console.Log.Severity.Profile);
        }
    }
}
