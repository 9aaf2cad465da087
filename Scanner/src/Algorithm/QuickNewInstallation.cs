/*
 * Runs a fast new-installation cycle that only looks for new panels. The PC, outlet and
 * port-outlet hooks all return false, so ScanCycle reports the state with an estimated time,
 * checks all PP panels and then all CC panels, sleeps, and forces a garbage collection. ScanCycle
 * calls InitializeScan before reporting, because the report reads the state that InitializeScan
 * sets.
 */
using System;
using Scanner.WebService;
using Scanner.Console;
using Scanner.Hardware;
using PatchCordSwitchScanSupportPort = Scanner.PatchCordSwitchScanSupportPort;


namespace Scanner.Algorithm
{
    /// <summary>
    /// This class implement the new installation scan cycle. It expectes the fact that no PC is connected to any panel
    /// </summary>
    class QuickNewInstallation : BasicScan
    {
        /// <summary>
        /// This uses integer division, so the value is NUMBER_OF_PANELS*100/60000 truncated. For
        /// example, 100 panels give 10000/60000 = 0, and any count below 600 gives 0.
        /// </summary>
        readonly int SCAN_TIME = (ScannerProxy.NUMBER_OF_PANELS * 2 * 50) / 60000;

        protected override void InitializeScan(ScannerProxy scanner)
        {
            base.InitializeScan(scanner);

            ScanStateParams.Instance.State = ScannerState.QuickNewInstallation;
            m_includeNewPanelScan = true;
            m_includeNewPCScan = false;
            m_refreshOutlets = false;
            m_estimateScanTime = true;
            m_newPanelId = -1;
        }

        protected override bool IsPCScanForPanel(Panel panel)
        {
            return false;
        }

        protected override bool IsOutletScan(Panel panel)
        {
            return false;
        }

        protected override bool IsPortOutletScan(Port port)
        {
            return false;
        }

        public override void ScanCycle(ScannerProxy scanner)
        {
            this.InitializeScan(scanner);

            // A zero estimate is raised to 1 before it is reported, so the reported time is never
            // 0.
            m_scanner.UpdateScanningState(ScanStateParams.Instance.State, 
                                          SCAN_TIME == 0 ? SCAN_TIME+1 : SCAN_TIME);

            // PP panels are checked before CC panels.
            CheckAllPanelsOfType(ScannerPortType.PP, false);
            CheckAllPanelsOfType(ScannerPortType.CC, false);

            Sleep();

            //Do memory collection
            System.GC.Collect();
        }
    }
}
