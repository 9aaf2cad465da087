/*
 * Sets up a new installation scan cycle by overriding the BasicScan hooks: which panels are
 * skipped, which panels get a PC scan, and which panels and ports get an outlet scan.
 * InitializeScan runs the base setup first. It then marks the shared scan state as
 * NewInstallation, reports that state with -1 as the time, and sets flags that turn on new-panel
 * scanning, new-PC scanning and scan time estimation, with outlet refresh off.
 */
using Scanner.WebService;
using Scanner.Console;
using Scanner.Hardware;
using PatchCordSwitchScanSupportPort = Scanner.PatchCordSwitchScanSupportPort;

namespace Scanner.Algorithm
{
    /// <summary>
    /// This class implement the new installation scan cycle. It expectes the fact that no PC is connected to any panel
    /// </summary>
    class NewInstallation : BasicScan
    {
        /// <summary>
        /// Check if skip the panel scan
        /// </summary>
        /// <param name="panel">panel to scan</param>
        /// <returns>True for skips, else false</returns>
        public override bool SkipPanelScan(Panel panel)
        {
            // Only a null panel is skipped, so every real panel is scanned in this mode.
            if (panel == null)
            {
                return true;
            }

            return false;
        }

        protected override bool IsPCScanForPanel(Panel panel)
        {
            // Panels whose ConnectType is InterConnect get no PC scan; every other non-null panel
            // does.
            if (panel == null || panel.ConnectType == Scanner.WebService.ConnectType.InterConnect)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        protected override bool IsOutletScan(Panel panel)
        {
            if (panel == null)
            {
                return false;
            }

            // Whether a panel gets an outlet scan depends only on the panel's own support for it.
            if (!panel.SupportsOutletScan())
            {
                return false;
            }

            return true;
        }

        protected override void InitializeScan(ScannerProxy scanner)
        {
            base.InitializeScan(scanner);

            ScanStateParams.Instance.State = ScannerState.NewInstallation;
            // -1 is passed as the time here, while QuickNewInstallation reports its computed
            // SCAN_TIME.
            m_scanner.UpdateScanningState(ScanStateParams.Instance.State, -1);
            m_includeNewPanelScan = true;
            m_includeNewPCScan = true;
            m_refreshOutlets = false;
            m_estimateScanTime = true;
            m_newPanelId = -1;
        }

        /// <summary>
        /// A port that is not an IOutletPort is never outlet-scanned. A
        /// PatchCordSwitchScanSupportPort is skipped when its first connected patch cord leads to a
        /// PpPort whose outlet is enabled. Every other outlet port is scanned.
        /// </summary>
        protected override bool IsPortOutletScan(Port port)
        {
            if (port == null || !(port is IOutletPort))
            {
                return false;
            }

            if (port is PatchCordSwitchScanSupportPort)
            {
                Port ppPort = null;

                // With no connected patch cord, ppPort stays null and the port is scanned.
                if (((PatchCordSwitchScanSupportPort)port).GetFirstConnectedPatchCord() != null)
                {
                    ppPort = ((PatchCordSwitchScanSupportPort)port).GetFirstConnectedPatchCord().PpPort;
                }
                if (ppPort != null && ppPort is IOutletPort && ((IOutletPort)ppPort).Outlet.IsEnabled)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
