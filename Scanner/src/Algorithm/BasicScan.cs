/*
 * Runs one scan cycle over the PP and CC panels of a scanner, keeping the in-memory panel, port,
 * outlet, switch and patch-cord model in step with what the hardware reports. ScanCycle first
 * resets per-cycle state in InitializeScan, then runs InterConnectScanCycle or
 * CrossConnectScanCycle, sleeps, and nulls the per-cycle collections. Every panel access goes
 * through GetAndCheckPanel, which caches each panel's connected status for the cycle, compares
 * hardware ID and version, and creates, refreshes or disconnects Panel objects. Failed hardware
 * calls raise per-side disconnect counters; once a counter reaches its limit, CheckPanelFailure
 * calls RetryHW, which can throw CCException or PPException to end work on that panel. For each PP
 * panel, the cross-connect cycle re-tests known patch cords against every CC panel, follows the
 * active patch-cord work order, and searches for new fiber or copper cords using port-use, outlet
 * and switch-to-switch (P2P) readings.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using Scanner.Hardware;
using Scanner.WebService;
using Scanner.Console;
using System.Threading;
using Scanner.PanelLCD;
 

namespace Scanner.Algorithm
{
	/// <summary>
	/// The mode flags such as m_includeNewPanelScan, m_includeNewPCScan, m_refreshOutlets and
	/// m_estimateScanTime are read here but never assigned in this class, so a subclass sets them
	/// along with the three abstract scan predicates.
	/// </summary>
	public abstract class BasicScan : ScanAlgorithm
	{
         

		/// <summary>
		/// The four millisecond costs below are used only by EstimateRemainingTime; CHECK_PC_MSEC
		/// is charged once per PP-port × CC-port pair, so a 24×24 copper pair adds 576 × 20 = 11520
		/// ms.
		/// </summary>
		protected const int CHECK_PC_MSEC = 20;
		protected const int COPPER_PANEL_OUTLETS_SCAN_MSEC = 450;
		protected const int FIBER_PANEL_TYPE_2_PORT_USE_SCAN_MSEC = 250;
		protected const int SELECT_PANEL_MSEC = 50;
		/// <summary>
		/// Its value 10 serves two roles: a seconds threshold in HandleWorkOrder, and the number of
		/// readings in the filtered patch-cord, true-CC and P2P tests. Changing it changes both
		/// timing and filter depth.
		/// </summary>
		protected const int RECHECK_WO_SEC = (5 * 2);
		/// <summary>
		/// The minimum age in seconds of a PP panel's last outlet scan before ScanAllPpOutlets
		/// rescans it.
		/// </summary>
		protected const int RECHECK_OUTLET_SEC = (3 * 10);
		/// <summary>
		/// The scan routines finish their hardware sequences by selecting this port number on the
		/// PP or CC side with selectPpPort or selectCcPort.
		/// </summary>
		protected const int CLOSE_PANEL_PORT = 31;
		/// <summary>
		/// The total number of induction readings per fiber port in ScanPortUseOfPortsType2: one
		/// first reading plus FIBER_FILTER_TIMES − 1 more, combined by a majority vote.
		/// </summary>
		private const int FIBER_FILTER_TIMES = 3;

        protected int m_conductFullPanelsScanEveryNumCycles = 150;
        protected int m_conductFullPatchcordScanEveryNumCycles = 150;

		/// <summary>
		/// Handlers receive the whole status dictionary for one side (panel number → connected),
		/// not only the changed entry, and the dictionary is the live instance that later calls
		/// keep mutating.
		/// </summary>
		public delegate void PanelsStatusUpdated(Scanner.WebService.ScannerPortType type, Dictionary<byte, bool> newStatus);

        /// <summary>
        /// The backing delegate is static, so every subscriber hears updates from every BasicScan
        /// instance.
        /// </summary>
        private static PanelsStatusUpdated u;
        /// <summary>
        /// The add and remove accessors only combine and remove delegates on the static field;
        /// NotifyPanelsUpdated is the single place that invokes it.
        /// </summary>
        public static event PanelsStatusUpdated PanelsStatusUpdatedEvent { add {u+=value; } remove { u-=value; } }

        /// <summary>
        /// Per-port override state. While unstable is set and the port's connector is enabled,
        /// ScanPortUseOfPortsType1 ignores the hardware reading and reports a value that alternates
        /// on each scan.
        /// </summary>
        public struct UnstablePort
        {
            /// <summary>
            /// Set elsewhere; when true, ScanPortUseOfPortsType1 replaces the hardware reading for
            /// this port.
            /// </summary>
            public bool unstable;
            /// <summary>
            /// Flipped on every type-1 scan of an unstable port; the port is reported Disconnected
            /// when the new value is true and Connected when it is false.
            /// </summary>
            public bool connected;
            /// <summary>
            /// Copied into thresholdNum and passed to PortConnector.SetStatus when the port is
            /// unstable.
            /// </summary>
            public int  threshold;
        }
        /// <summary>
        /// This is the column count of unstablePorts, so every port index used with that array must
        /// stay below it.
        /// </summary>
        protected static int MAX_OF_PANEL_PORTS = 48;
        /// <summary>
        /// Rows 0..NUMBER_OF_PANELS−1 hold PP panels and rows
        /// NUMBER_OF_PANELS..2×NUMBER_OF_PANELS−1 hold CC panels (row = CC number +
        /// NUMBER_OF_PANELS); columns are port indexes. The array is static, so its state survives
        /// cycles and is shared by all instances.
        /// </summary>
        public static UnstablePort[,] unstablePorts = new UnstablePort[ScannerProxy.NUMBER_OF_PANELS * 2, MAX_OF_PANEL_PORTS];
        /// <summary>
        /// InitializeScan reloads this from the scanner's port threshold each cycle, but
        /// ScanPortUseOfPortsType1 overwrites it with an unstable port's threshold, and that value
        /// then carries over to later ports in the same loop.
        /// </summary>
        protected int thresholdNum = 5;

        /// <summary>
        /// Thrown by RetryHW when the hardware reports a CC panel gone; the scan loops catch it and
        /// skip to the next panel.
        /// </summary>
        protected class CCException : Exception
        {
            public CCException()
            {
            }
        }

        /// <summary>
        /// The PP counterpart of CCException. ScanPCOfPpPanel does not catch it, so it ends the
        /// whole PP panel's pass in CrossConnectScanCycle.
        /// </summary>
        protected class PPException : Exception
        {
            public PPException()
            {
            }
        }

        /// <summary>
        /// Decides whether patch cords are scanned for a panel; ScanPCOfPpPanel checks it for both
        /// the PP and the CC side, and EstimateRemainingTime uses it to count costs.
        /// </summary>
        protected abstract bool IsPCScanForPanel(Panel panel);

        /// <summary>
        /// Gates ScanOutletsOfPanel and the outlet-scan cost in EstimateRemainingTime.
        /// </summary>
        protected abstract bool IsOutletScan(Panel panel);

        /// <summary>
        /// Checked for each port inside ScanOutletsOfPanel; ports for which it returns false are
        /// skipped without any hardware call.
        /// </summary>
        protected abstract bool IsPortOutletScan(Port port);
    
        /// <summary>
        /// Connected CC panels concurently connection status.
        /// </summary>
        protected Dictionary<byte, bool> _connectedCcPanels;
        
        /// <summary>
        /// Connected PP panels concurently connection status.
        /// </summary>
        protected Dictionary<byte, bool> _connectedPpPanels;

        /// <summary>
        /// Mapping panels ports that not yet conneced to PP port.
        /// </summary>
        protected Dictionary<byte, List<byte>> m_unmappedCcPanelsPorts;
        /// <summary>
        /// PP port numbers of the PP panel being scanned that look occupied but have no patch cord
        /// yet. They come from the type-2 port-use scan or from DisconnectFiberPC, and
        /// ScanNewFiberPC pairs them with the CC lists. It may be null, because InitializeScan does
        /// not create it.
        /// </summary>
        protected List<byte> m_unmappedPpPorts;
        /// <summary>
        /// One counter shared by all PP panels. It is incremented on each failed PP hardware call
        /// and reset to 0 whenever GetAndCheckPanel succeeds for any PP panel.
        /// </summary>
        protected byte m_ppPortDisconnectCount;
        /// <summary>
        /// One failure counter per CC panel number, sized in InitializeScan. ScanPCOfPpPanel resets
        /// a CC panel's counter before checking it, and GetAndCheckPanel resets it on success.
        /// </summary>
        protected byte[] m_ccPortDisconnectCount;
        /// <summary>
        /// CheckPanelFailure compares with &gt;=, so the fourth counted failure triggers RetryHW
        /// and so does every failure after it until a reset.
        /// </summary>
        protected static readonly int m_maxPortDisconnectCount = 4; // 0..4
        protected ScannerProxy m_scanner;
        /// <summary>
        /// When false, GetAndCheckPanel neither creates models for unknown panels (except the
        /// scanner's PortScan target) nor replaces a model whose ID or version changed.
        /// </summary>
        protected bool m_includeNewPanelScan;
        /// <summary>
        /// Enables the exhaustive copper search, a second verification stage and the post-pass in
        /// ConditionalScanNewCopperPC, switch scans, and periodic PP outlet rescans.
        /// </summary>
        protected bool m_includeNewPCScan;
        /// <summary>
        /// Enables recording outlet-scan timestamps and the periodic rescans in ScanAllPpOutlets.
        /// </summary>
        protected bool m_refreshOutlets;
        /// <summary>
        /// When false, EstimateRemainingTime reports nothing and ScanCycle reports −1 as the
        /// remaining time.
        /// </summary>
        protected bool m_estimateScanTime;       
        /// <summary>
        /// Passed to CreatePanel as the ID of every panel model created in this cycle.
        /// </summary>
        protected int m_newPanelId;
        protected bool m_generatePanelID;
        /// <summary>
        /// −1 means no estimate yet. EstimateRemainingTime adds milliseconds to it and then
        /// converts the total to whole minutes.
        /// </summary>
        protected int m_remainingTime;
        /// <summary>
        /// Time of the last work-order detection; HandleWorkOrder resets it to MinValue when a new
        /// work order appears so that the order is tested at once.
        /// </summary>
        protected DateTime m_workOrderTimestamp = DateTime.MinValue;
        /// <summary>
        /// Keyed only by panel number. ScanOutletsOfPanel writes it for any panel type when
        /// m_refreshOutlets is set, and ScanAllPpOutlets reads it to time PP rescans.
        /// </summary>
        protected Dictionary<byte, DateTime> m_outletScanTimestamp = new Dictionary<byte, DateTime>();
        /// <summary>
        /// Indexed by CC panel number and recreated each cycle; ScanSwitchConnections sets an entry
        /// so that P2P scanning runs at most once per panel per cycle.
        /// </summary>
        protected bool[] m_switchScannedCc;
        
        /// <summary>
        /// Set when a disconnect work order is first seen physically done; it stays set until the
        /// cord is finally removed, so the delay below is timed from the first observation.
        /// </summary>
        private bool m_woWasDisconnected = false;
        /// <summary>
        /// The start time compared with the scanner's DisconnectionWOLedDelay (in milliseconds)
        /// before a disconnected work-order cord is dropped from the model.
        /// </summary>
        private DateTime m_timeWoDisconnected = DateTime.Now;

        private static float AdcToVolt(float ADC)
        {
            return ADC / 1024f * 2.048f * 5.7f;
        }

        /// <summary>
        /// Must run before any other scan method in a cycle: it recreates the collections that
        /// ScanCycle nulls at its end, and it pushes empty status dictionaries to subscribers so
        /// they start the cycle with no known panels.
        /// </summary>
        protected virtual void InitializeScan(ScannerProxy scanner)
        {
            m_scanner = scanner;
            // The LCD controller is a singleton, so it always points at the scanner of the cycle
            // that ran last.
            PanelLCDController.Instance.Scanner = scanner;

            m_ccPortDisconnectCount = new byte[ScannerProxy.NUMBER_OF_PANELS];
            m_switchScannedCc = new bool[ScannerProxy.NUMBER_OF_PANELS];
            m_ppPortDisconnectCount = 0;
            m_unmappedCcPanelsPorts = new Dictionary<byte, List<byte>>();
            _connectedCcPanels = new Dictionary<byte, bool>();
            // Because the dictionary is new, the event hands subscribers a different instance each
            // cycle.
            NotifyPanelsUpdated(Scanner.WebService.ScannerPortType.CC, _connectedCcPanels);
            _connectedPpPanels = new Dictionary<byte, bool>();
            NotifyPanelsUpdated(Scanner.WebService.ScannerPortType.PP, _connectedPpPanels);
            // Setting −1 makes the first EstimateRemainingTime call of the cycle always report its
            // estimate.
            m_remainingTime = -1;
            thresholdNum = m_scanner._portThreshold;
        }

        /// <summary>
        /// Passes the live dictionary itself, so a subscriber that keeps the reference sees later
        /// changes without further events.
        /// </summary>
        private void NotifyPanelsUpdated(ScannerPortType type, Dictionary<byte, bool> newStatus)
        {
            if (u != null)
            {
                u(type,newStatus);
            }
        }

        /// <summary>
        /// The cache written here makes GetAndCheckPanel return the stored answer, without hardware
        /// calls, for the rest of the cycle. Types other than PP and CC are ignored.
        /// </summary>
        protected void SetPanelStatus(ScannerPortType type, byte index, bool isConnected)
        {
            switch (type)
            {
                case ScannerPortType.PP:
                    _connectedPpPanels[index] = isConnected;
                    NotifyPanelsUpdated(type, _connectedPpPanels);
                    break;
                case ScannerPortType.CC:
                    _connectedCcPanels[index] = isConnected;
                    NotifyPanelsUpdated(type, _connectedCcPanels);
                    break;
            }
        }

        /// <summary>
        /// Re-queries the hardware for a panel. If the panel is reported gone, RetryHW disconnects
        /// it and throws the exception for its side. If the ID or info cannot be read, it returns
        /// quietly and leaves the next step to the caller. Only when the ID and the version both
        /// still match is the panel marked connected again.
        /// </summary>
        protected void RetryHW(Panel panel)
        {
            if (panel == null)
            {
                if (panel.Type == ScannerPortType.PP)
                {
                    throw new PPException();
                }
                else
                {
                    throw new CCException();
                }
            }
            // Only the out value is used; the call's return value is ignored, so a failed query
            // leaves isConnected false and the panel is disconnected.
            bool isConnected = false;
            m_scanner.HardwareState.isPannelConnected(panel.Type, panel.Number, out isConnected);
            if (!isConnected)
            {
                DisconnectPanel(panel);
                if (panel.Type == ScannerPortType.PP)
                {
                    throw new PPException();
                }
                else
                {
                    throw new CCException();
                }
            }

            // A failed ID or info read is not treated as a disconnect here; callers such as
            // GetAndCheckPanel read again and disconnect on the second failure.
            int id;
            if (!m_scanner.HardwareState.getPannelId(panel.Type, panel.Number, out id))
            {
                return;
            }
            
            PanelInfo info;
            if (!m_scanner.HardwareState.getPannelInfo(panel.Type, panel.Number, out info))
            {
                return;
            }

            // A differing ID or hardware version leaves the connected flag as it was;
            // GetAndCheckPanel performs the comparison itself and disconnects on a mismatch.
            if (id == panel.ID && IsSamePanelVersion(panel, info))
            {
                panel.SetConnected(true, true);
            }
        }

        /// <summary>
        /// Call this after incrementing the matching counter. With the PP counter or the CC panel's
        /// counter at 4 or more it calls RetryHW, which may throw. Counters are not reset here, so
        /// each later failure retries again until GetAndCheckPanel succeeds.
        /// </summary>
        protected void CheckPanelFailure(Panel panel)
        {
            if (panel == null)
            {
                return;
            }

            // All PP panels share one counter, so failures spread over different PP panels add up
            // toward the same limit.
            if (panel.Type == ScannerPortType.PP)
            {
                if (m_ppPortDisconnectCount >= m_maxPortDisconnectCount)
                {
                    RetryHW(panel);
                }
            }
            else if (m_ccPortDisconnectCount[panel.Number] >= m_maxPortDisconnectCount)
            {
                RetryHW(panel);
            }
        }

        /// <summary>
        /// Marks the panel disconnected in both the status cache and the model. Because of the
        /// cache, GetAndCheckPanel then returns null for this panel until the next cycle.
        /// </summary>
        private void DisconnectPanel(Panel panel)
        {
            if (panel == null)
            {
                return;
            }
            if (panel.Type == ScannerPortType.CC)
            {
                SetPanelStatus(ScannerPortType.CC, panel.Number, false);
                // Dropping the panel's unmapped port list keeps ScanNewFiberPC from pairing ports
                // of a panel that is gone.
                m_unmappedCcPanelsPorts.Remove(panel.Number);
            }
            else
            {
                SetPanelStatus(ScannerPortType.PP, panel.Number, false);
            }
            panel.SetConnected(false, true);
        }
        
        /// <summary>
        /// Returns a usable panel model or null. Steps in order: model lookup, filtering of unknown
        /// panels, cycle cache, hardware presence, ID comparison, version comparison, then creation
        /// or refresh, status recording and counter reset. isNew is true only when a model was
        /// created here. Exceptions thrown by RetryHW become a null return.
        /// </summary>
        protected virtual Panel GetAndCheckPanel(ScannerPortType type, byte number, out bool isNew)
        {
            isNew = false;
            try
            {
                Panel panel = m_scanner.GetPanel(type, number);

                bool isConnected = false;
                // An unknown panel is probed only in new-panel mode or when it is exactly the
                // scanner's current PortScan target; otherwise it is recorded as disconnected
                // without any hardware call.
                if (panel == null && !m_includeNewPanelScan)
                {
                    if (m_scanner.PortScan == null || m_scanner.PortScan.Type != type || m_scanner.PortScan.Number != number)
                    {
                        SetPanelStatus(type, number, false);
                        return null;
                    }
                }

                // A panel already decided earlier in this cycle is not queried again: a cached
                // false gives null and a cached true gives whatever GetPanel returned.
                if(type == ScannerPortType.CC && _connectedCcPanels.ContainsKey(number))
                {
                    if(!_connectedCcPanels[number])
                    {
                        return null;
                    }
                    else
                    {
                        return panel;
                    }
                }
                else if(type == ScannerPortType.PP && _connectedPpPanels.ContainsKey(number))
                {
                    if(!_connectedPpPanels[number])
                    {
                        return null;
                    }
                    else
                    {
                        return panel;
                    }
                }

                // The return value of this hardware call is ignored; only the out flag decides
                // what follows.
                m_scanner.HardwareState.isPannelConnected(type, number, out isConnected);
                if(!isConnected && panel == null)
                {
                    SetPanelStatus(type,number,false);
                    return null;
                }

                // A known panel that reads as absent goes through RetryHW, which disconnects it
                // and throws when the hardware still reports it gone; the catch blocks below then
                // return null.
                if (!isConnected)
                {
                    RetryHW(panel);
                }

                int newId;
                // Panels whose stored ID is −1 skip the ID comparison and are checked by version
                // only.
                if (panel != null && panel.ID != -1)
                {
                    // One retry: RetryHW re-reads the hardware and the ID is read again. A second
                    // failure disconnects the panel.
                    if (!m_scanner.HardwareState.getPannelId(type, number, out newId))
                    {
                        RetryHW(panel);
                        if (!m_scanner.HardwareState.getPannelId(type, number, out newId))
                        {
                            DisconnectPanel(panel);
                            return null;
                        }
                    }

                    // A different ID means another physical panel now sits at this position. The
                    // old model is disconnected, and only in new-panel mode does the code go on to
                    // build a new one.
                    if (newId != panel.ID)
                    {
                        DisconnectPanel(panel);
                        if (!m_includeNewPanelScan)
                        {
                            return null;
                        }
                        // If the model still exists after disconnecting, the method returns null
                        // for this cycle; creation below happens only when GetPanel no longer
                        // returns a model.
                        panel = m_scanner.GetPanel(type, number);
                        if (panel != null)
                        {
                            return null;
                        }
                    }
                }

                PanelInfo info;
                // Without info, an unknown panel cannot be created and is marked disconnected; a
                // known panel gets one RetryHW and a second read.
                if (!m_scanner.HardwareState.getPannelInfo(type, number, out info))
                {
                    if (panel == null)
                    {
                        SetPanelStatus(type, number, false);
                        return null;
                    }
                    RetryHW(panel);
                    if (!m_scanner.HardwareState.getPannelInfo(type, number, out info))
                    {
                        DisconnectPanel(panel);
                        return null;
                    }
                }

                // A version mismatch is handled like an ID mismatch: disconnect, then replace only
                // in new-panel mode once the model is gone.
                if (panel != null && !IsSamePanelVersion(panel, info))
                {
                    DisconnectPanel(panel);
                    if (!m_includeNewPanelScan)
                    {
                        return null;
                    }
                    panel = m_scanner.GetPanel(type, number);
                    if (panel != null)
                    {
                        return null;
                    }
                }

                // Reaching here with a null panel means a new model is created from the hardware
                // info and m_newPanelId.
                if (panel == null)
                {
                    // The new model starts with no patch cords, which is why ScanPCOfPpPanel skips
                    // the known-cord pass when isNew is true.
                    panel = m_scanner.CreatePanel(type, number, m_newPanelId, true, info);
                    isNew = true;
                    if (type == ScannerPortType.CC)
                    {
                        m_unmappedCcPanelsPorts.Remove(number);
                    }
                    else
                    {
                        // For a new PP panel this writes false to the cache; the SetPanelStatus
                        // call below then overwrites it with true, so subscribers get two
                        // notifications.
                        SetPanelStatus(ScannerPortType.PP, panel.Number, false);
                    }

                    // Only For Installation & QuickNewInstallation

                    if (ScanStateParams.Instance.State == Scanner.WebService.ScannerState.NewInstallation ||
                        (ScanStateParams.Instance.State == Scanner.WebService.ScannerState.QuickNewInstallation))
                    {
                        // During new or quick new installation, every port LED of a newly created
                        // panel is switched off.
                        foreach (var port in panel.m_ports)
                        {
                            port.turnPortLedOff(true);
                        }
                    }
                }
                else
                {
                    // An existing model is refreshed from the new info and marked connected.
                    panel.SetVersions(info, true);
                    panel.SetConnected(true, true);
                }
                // Success path: caching true makes later calls this cycle return the panel at
                // once, and the matching failure counter restarts from 0; for PP that clears the
                // one counter shared by all PP panels.
                SetPanelStatus(panel.Type,number,true);
                // A newly created PP panel now reads true in the cache after the earlier false.
                if (panel.Type == ScannerPortType.CC)
                {
                    m_ccPortDisconnectCount[panel.Number] = 0;
                }
                else
                {
                    m_ppPortDisconnectCount = 0;
                }
                return panel;
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (CCException)
            {
                return null;
            }
            catch (PPException)
            {
                return null;
            }
        }

        /// <summary>
        /// Recomputes the hardware type, panel version and box type from fresh hardware info with
        /// the Panel static helpers, and returns false on the first field that differs from the
        /// stored model.
        /// </summary>
        private bool IsSamePanelVersion(Panel panel, PanelInfo info)
        {
            PanelHWType hwType = Panel.CalculateHWType(info, panel.Type.ToString(), panel.Number);
            if (panel.HWType != hwType)
            {
                return false;
            }

            PanelVersion panelVersion = Panel.CalculatePanelVersion(info.hardwareVersion, panel.Type.ToString(), panel.Number);
            if (panel.PanelVersion != panelVersion)
            {
                return false;
            }

            BoxType boxType = Panel.CalculateBoxType(info, panel.Type.ToString(), panel.Number);
            if (panel.BoxType != boxType)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Dispatches by capability. Type 1 updates the connectors in place and returns null. Type
        /// 2 returns the port numbers voted occupied that have no patch cord. A panel supporting
        /// neither also gets null. Callers use the list only when SupportsPortUseScanType2 is true.
        /// </summary>
        protected List<byte> ScanPortUseOfPorts(Panel panel)
        {
            if (panel.SupportsPortUseScanType1())
            {
                ScanPortUseOfPortsType1(panel);
            }
            else if (panel.SupportsPortUseScanType2())
            {
                return ScanPortUseOfPortsType2(panel);
            }
            return null;
        }


        /// <summary>
        /// Reads the port-use state of all ports with one or two hardware calls, then pushes each
        /// result, or the override for an unstable port, into that port's connector.
        /// </summary>
        protected void ScanPortUseOfPortsType1(Panel panel)
        {
            if (panel == null || !panel.SupportsPortUseScanType1())
            {
                return;
            }

            // The result array is sized to the full port count; the low call fills the first part
            // and the high call below fills the rest.
            TestResult[] result = new TestResult[panel.NumOfPorts];
            if (!m_scanner.HardwareState.testPortUseType1(panel.Type, panel.Number, result))
            {
                CheckPanelFailure(panel);
                return;
            }

            // Panels with more than DEFAULT_NUMBER_OF_PORTS ports need a second call for the upper
            // ports, and its results are copied in starting at index DEFAULT_NUMBER_OF_PORTS.
            if (panel.NumOfPorts > Panel.DEFAULT_NUMBER_OF_PORTS)
            {
                TestResult[] highResult = new TestResult[Panel.DEFAULT_NUMBER_OF_PORTS];
                if (!m_scanner.HardwareState.testPortUseType1High(panel.Type, panel.Number, highResult))
                {
                    CheckPanelFailure(panel);
                    return;
                }

                for (int j = 0; j < Panel.DEFAULT_NUMBER_OF_PORTS; j++)
                {
                    result[j + Panel.DEFAULT_NUMBER_OF_PORTS] = highResult[j];
                }
            }

            // set all PPs prot states.
            for (byte j = 0; j < panel.NumOfPorts; j++)
            {
                // Ports that are not IConnectorPort, or that have no connector, get no status
                // update.
                if ((panel.GetPort(j)) is IConnectorPort)
                {
                    PortConnector ppPortConnector = ((IConnectorPort)panel.GetPort(j)).PortConnector;
                    if (ppPortConnector != null)
                    {
                        // Gives the unstablePorts row. For example, PP panel 2 uses row 2, and CC
                        // panel 2 uses row 2 + NUMBER_OF_PANELS.
                        int tempPanelNumberForUnstablePorts = (panel.Type == ScannerPortType.PP) ? panel.Number : panel.Number + ScannerProxy.NUMBER_OF_PANELS;

                        // For an unstable, enabled connector the hardware result is replaced. If
                        // the stored connected was false it becomes true and the port reads
                        // Disconnected; on the next scan it flips back and reads Connected.
                        if ((unstablePorts[tempPanelNumberForUnstablePorts, j].unstable == true) && (ppPortConnector.IsEnabled == true))
                        {
                            unstablePorts[tempPanelNumberForUnstablePorts, j].connected = !unstablePorts[tempPanelNumberForUnstablePorts, j].connected;
                            result[j] = (unstablePorts[tempPanelNumberForUnstablePorts, j].connected == true) ? TestResult.Disconnected : TestResult.Connected;
                            thresholdNum = unstablePorts[tempPanelNumberForUnstablePorts, j].threshold;
                        }

                        // SetStatus receives the result, the threshold and the unstablePorts
                        // coordinates; this happens even for disabled connectors.
                        ppPortConnector.SetStatus(result[j], thresholdNum, tempPanelNumberForUnstablePorts, j);

                        // Only enabled connectors have their connected flag changed.
                        if (ppPortConnector.IsEnabled)
                        {
                            if (result[j] == TestResult.Connected)
                            {
                                ppPortConnector.SetConnected(true, true);
                            }
                            else
                            {
                                ppPortConnector.SetConnected(false, true);
                            }
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Fiber port-use scan. Each enabled port is tested up to FIBER_FILTER_TIMES times by
        /// induction and decided by majority; the ports chosen become candidates for
        /// ScanNewFiberPC. Disabled ports are skipped and keep their state.
        /// </summary>
        protected List<byte> ScanPortUseOfPortsType2(Panel panel)
        {
            if (panel == null || !panel.SupportsPortUseScanType2())
            {
                return null;
            }

			// Millisecond is only the 0–999 part of the current time, and the panel number is
			// logged 1-based.
			Log.Instance.WriteLine(
				string.Format("{0}\tScanning fiber ports of {1} panel {2} started",
					DateTime.Now.Millisecond, panel.Type == ScannerPortType.PP ? "PP" : "CC", panel.Number+1), Log.Severity.Profile);

            // PP panels are tested in outlet induction mode and CC panels in switch induction
            // mode; the PoE mode is fixed to TypeB for these calls.
            TestMode mode;
            if (panel.Type == ScannerPortType.PP)
            {
                mode = TestMode.OutletInductionTest;
            }
            else
            {
                mode = TestMode.SwitchInductionTest;
            }

            // Collects the ports set connected that have no patch cord attached.
            List<byte> connected3out3 = new List<byte>();
            for (byte i = 0; i < panel.NumOfPorts; i++)
            {
                // The counts restart for each port, so each vote covers only that port's readings.
                int disconnectCount = 0;
                int connectedCount = 0;
                
                IConnectorPort port = (IConnectorPort)panel.GetPort(i);
                if (port.PortConnector.IsEnabled)
                {
                    TestResult statusResult;
                    // If the first reading fails, the side's failure counter is incremented,
                    // RetryHW may run, and the port is skipped with its connector left unchanged.
                    if (!m_scanner.HardwareState.testOutlet(panel.Type, panel.Number, i, mode, PoeMode.TypeB, false, out statusResult))
                    {
                        if (panel.Type == ScannerPortType.PP)
                        {
                            m_ppPortDisconnectCount++;
                        }
                        else
                        {
                            m_ccPortDisconnectCount[panel.Number]++;
                        }
                        CheckPanelFailure(panel);
                        continue;
                    }
                    if (statusResult == TestResult.Disconnected)
                    {
                        disconnectCount++;
                    }
                    else
                    {
                        connectedCount++;
                    }

                    // Filtering the results
                    for (byte j = 1; j < FIBER_FILTER_TIMES; j++)
                    {
                        // Failures in these extra readings are neither counted in the vote nor
                        // added to the failure counter. For example, Disconnected, then a failure,
                        // then Connected gives 1 against 1, which is not a majority, so the port
                        // is set not connected.
                        if (!m_scanner.HardwareState.testOutlet(panel.Type, panel.Number, i, mode, PoeMode.TypeB, false, out statusResult))
                        {
                            CheckPanelFailure(panel);
                        }
                        else if (statusResult == TestResult.Disconnected)
                        {
                            disconnectCount++;
                        }
                        else
                        {
                            connectedCount++;
                        }
                    }


                    // The connector is set connected when Disconnected readings outnumber the
                    // others. For example, Disconnected, Disconnected, Connected gives 2 > 1, so
                    // it is set connected; one Disconnected out of three gives not connected.
                    if (disconnectCount > connectedCount)
                    {
                        port.PortConnector.SetConnected(true, true);
                        // A port already carrying a patch cord is not added to the list, so only
                        // occupied ports without a cord are offered to the new-fiber search.
                        if (!(panel.GetPort(i) is PatchCordPortUseSupportPort) ||
                            ((PatchCordPortUseSupportPort)panel.GetPort(i)).ConnectedPatchCordsNum <= 0)
                        {
                            connected3out3.Add(i);
                        }
                    }
                    else
                    {
                        port.PortConnector.SetConnected(false, true);
                    }
                }
            }

            // Ends the sequence on the side just tested.
            if (panel.Type == ScannerPortType.PP)
            {
                m_scanner.HardwareState.selectPpPort(CLOSE_PANEL_PORT);
            }
            else
            {
                m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);
            }

			Log.Instance.WriteLine(
				string.Format("{0}\tScanning fiber ports of {1} panel {2} done",
					DateTime.Now.Millisecond, panel.Type == ScannerPortType.PP ? "PP" : "CC", panel.Number+1), Log.Severity.Profile);

            return connected3out3;
        }
        
        // List<PatchCord> per CC panel
        protected List<PatchCord>[] SortPpPanelPC(Panel ppPanel)
        {
            // Groups a PP panel's patch cords by CC panel number for ScanKnownPatchcords. The
            // array stays null when nothing is found, and its entries stay null for CC panels
            // without cords. Every port is cast to PatchCordSupportPort, so the panel must contain
            // only such ports.
            List<PatchCord>[] results = null;
            if (ppPanel == null)
            {
                return results;
            }

            for (byte i = 0; i < ppPanel.NumOfPorts; i++)
            {
                PatchCordSupportPort srcPort = (PatchCordSupportPort)ppPanel.GetPort(i);
                PatchCord patchcord = null;

                // A designed cord is taken on its own when it is connected, or when neither of its
                // ends holds any connected cord; continue then skips the port's connected cords.
                patchcord = srcPort.GetDesignedPatchCord();
                if (patchcord != null)
                {
                    // For example, a designed cord from PP port 5 to a CC port whose ports both
                    // show zero connected cords is still listed and tested, although it is not
                    // connected.
                    if (patchcord.IsConnected ||
                        (srcPort.ConnectedPatchCordsNum == 0 && 
                        patchcord.CcPort.ConnectedPatchCordsNum == 0))
                    {
                        if (results == null)
                        {
                            results = new List<PatchCord>[ScannerProxy.NUMBER_OF_PANELS];
                        }
                        if (results[patchcord.CcPort.panel.Number] == null)
                        {
                            results[patchcord.CcPort.panel.Number] = new List<PatchCord>();
                        }
                        results[patchcord.CcPort.panel.Number].Add(patchcord);
                        continue;
                    }
                }

                // Otherwise every connected cord on the port is listed under its CC panel's
                // number.
                IEnumerator<PatchCord> patchcordsEnum = srcPort.GetConnectedPatchCordsEnumerator();
                while (patchcordsEnum.MoveNext())
                {
                    patchcord = patchcordsEnum.Current;
                    int dstPanelNumber = patchcord.CcPort.panel.Number;

                    if (results == null)
                    {
                        results = new List<PatchCord>[ScannerProxy.NUMBER_OF_PANELS];
                    }
                    if (results[dstPanelNumber] == null)
                    {
                        results[dstPanelNumber] = new List<PatchCord>();
                    }
                    results[dstPanelNumber].Add(patchcord);
                }
            }
            return results;
        }

        /// <summary>
        /// Re-tests each known cord between one PP and one CC panel. Newly seen cords are
        /// connected, fiber and copper G2 disconnects are collected and handled after the loop, and
        /// other disconnects are applied at once.
        /// </summary>
        protected void ScanKnownPatchcords(Panel ppPanel, Panel ccPanel, List<PatchCord> patchcords)
        {
            if (ppPanel == null || ccPanel == null || patchcords == null || patchcords.Count == 0)
            {
                return;
            }

			Log.Instance.WriteLine(
				string.Format("{0}\tKnown patch cords between PP {1} and CC {2} scan started",
					DateTime.Now.Millisecond, ppPanel.Number + 1, ccPanel.Number + 1), Log.Severity.Profile);

            // Fiber and copper G2 disconnects are deferred because their handlers run further
            // hardware tests that need the ports closed first.
            List<PatchCord> disconnectedFiberPC = new List<PatchCord>();
            List<PatchCord> disconnectedCopperG2PC = new List<PatchCord>();

            foreach (PatchCord patchcord in patchcords)
            {
                bool isConnected = false;
                // The cord's current state is passed as the prior. A false return (bad pair or
                // hardware error) leaves the cord untouched.
                if (IsPatchCordConnected(patchcord.PpPort, patchcord.CcPort,
                    patchcord.IsConnected, out isConnected))
                {
                    if (!isConnected) // check true connection status only if panel told us patchcord is disconnected 
                    {

                        //       check true connection status only if previous status (Driver's) is connected
                        //                                               or if PP & CC are not sharing same WO (?)
                        if (patchcord.IsConnected && 
                            (
                             m_scanner.PatchCordWorkOrder == null ||
                             m_scanner.PatchCordWorkOrder.CcPanelNumber != ccPanel.Number ||
                             m_scanner.PatchCordWorkOrder.CcPort.Number != patchcord.CcPort.Number ||
                             m_scanner.PatchCordWorkOrder.PpPanelNumber != ppPanel.Number ||
                             m_scanner.PatchCordWorkOrder.PpPort.Number != patchcord.PpPort.Number
                            )
                           )
                        {
                            // This is reached only when the model says connected and the cord is
                            // not exactly the current work order's pair; that pair is handled by
                            // DetectCurrentWorkOrder instead.
                            if (ppPanel.IsFiber)
                            {
                                disconnectedFiberPC.Add(patchcord);
                            }
                            else if (ppPanel.IsCopperG2 || ccPanel.IsCopperG2)
                            {
                                disconnectedCopperG2PC.Add(patchcord);
                            }
                            else
                            {
                                patchcord.PpPort.DisconnectAllPatchCords(true);
                                patchcord.CcPort.DisconnectAllPatchCords(true);
                            }
                        }
                    }
                    else
                    { 
                        // A cord the model held as disconnected now tests connected; port-use or
                        // P2P checks decide whether to accept it.
                        if( (!patchcord.IsConnected))
                        {// previos it wasn't connected, but now it identified as connected...
                            //Priviously it was detected as disconnected. Update Data-Base.
                            if(!ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan())
                            {
                                // Panels with port use but no outlet scan: both connectors are
                                // marked connected, and the ports are removed from the unmapped
                                // lists so that ScanNewFiberPC does not pair them again.
                                PatchCordPortUseSupportPort tmpPPPort = (PatchCordPortUseSupportPort)patchcord.PpPort;
                                PatchCordPortUseSupportPort tmpCCPort = (PatchCordPortUseSupportPort)patchcord.CcPort;
                                tmpPPPort.PortConnector.SetConnected(true,true);
                                tmpCCPort.PortConnector.SetConnected(true,true);
                                if(this.m_unmappedCcPanelsPorts.ContainsKey(ccPanel.Number))
                                    m_unmappedCcPanelsPorts[ccPanel.Number].Remove(tmpCCPort.Number);
                                this.m_unmappedPpPorts.Remove(tmpPPPort.Number);                                
                            }
                            else if(ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan()) // check p2p to know if PC was moved
                            {
                                // Copper panels with outlet and port-use support confirm the cord
                                // with a P2P-assisted true-CC test against a partner port chosen
                                // by the switch.
                                PatchCordSwitchScanSupportPort tmpCCPort = patchcord.CcPort as PatchCordSwitchScanSupportPort;
                                if(tmpCCPort != null)
                                {
                                    bool isCc1True;
                                    bool isHigh;
                                    // If no partner port is found, isConnected keeps the plain
                                    // patch-cord result.
                                    PatchCordSupportPort tmpCCPort2 = tmpCCPort.Switch.FindPortForPCP2PTest(out isCc1True,out isHigh);
                                    if(tmpCCPort2 != null)
                                    {
                                        // The true-CC majority result is written into isConnected;
                                        // a communication error skips this cord completely.
                                        if(!IsTrueCcPatchCord((PatchCordSupportPort)patchcord.PpPort,tmpCCPort,tmpCCPort2,isHigh,out isConnected))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            // The result is inverted when FindPortForPCP2PTest
                                            // reported isCc1True as false.
                                            if(!isCc1True)
                                                 isConnected = !isConnected;
                                        }
                                    }
                                
                                }                            
                            }
                        }
                        
                        // Only a cord still judged connected after these checks is connected in
                        // the model.
                        if(isConnected)
                            patchcord.Connect(true);
                    }
                    
                }
            }

            // Both sides are closed before the deferred handlers, which select ports again
            // themselves.
            m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);
            m_scanner.HardwareState.selectPpPort(CLOSE_PANEL_PORT);
            
            // The fiber disconnects run first, then the copper G2 ones; both lists may be empty,
            // and the handlers return at once in that case.
            DisconnectFiberPC(disconnectedFiberPC);
            DisconnectCopperG2PC(disconnectedCopperG2PC);

			Log.Instance.WriteLine(
				string.Format("{0}\tKnown patch cords between PP {1} and CC {2} scan done",
					DateTime.Now.Millisecond, ppPanel.Number + 1, ccPanel.Number + 1), Log.Severity.Profile);
        }

        /// <summary>
        /// Three passes: test every PP end and close the PP side, test every CC end and close the
        /// CC side, then remove all cords from the model. A test failure skips only that port's
        /// connector update; the cord is still disconnected in the last pass.
        /// </summary>
        private void DisconnectFiberPC(List<PatchCord> disconnectedFiberPC)
        {
            if (disconnectedFiberPC == null || disconnectedFiberPC.Count == 0)
            {
                return;
            }

            // One result variable serves both loops; each testOutlet call overwrites it.
            TestResult result;
            foreach(PatchCord patchcord in disconnectedFiberPC)
            {
                if (!m_scanner.HardwareState.testOutlet(ScannerPortType.PP, patchcord.PpPort.panel.Number, patchcord.PpPort.Number,
                TestMode.OutletInductionTest, PoeMode.TypeB, false, out result))
                {
                    m_ppPortDisconnectCount++;
                    CheckPanelFailure(patchcord.PpPort.panel);
                    continue;
                }

                // Any reading other than Connected keeps the port as an unmapped candidate for
                // ScanNewFiberPC instead of clearing its connector.
                if (result != TestResult.Connected)
                {
                    if (m_unmappedPpPorts == null)
                    {
                        // The list is created lazily because InitializeScan does not create it and
                        // no type-2 PP scan may have run yet.
                        m_unmappedPpPorts = new List<Byte>();
                    }
                    m_unmappedPpPorts.Add(patchcord.PpPort.Number);
                    continue;
                }

                ((PatchCordPortUseSupportPort)patchcord.PpPort).PortConnector.SetConnected(false, true);        
            }

            // The PP side is closed before the CC-side tests start.
            m_scanner.HardwareState.selectPpPort(CLOSE_PANEL_PORT);

            // CC ends are handled like the PP ends, but they go to the per-panel unmapped list.
            foreach (PatchCord patchcord in disconnectedFiberPC)
            {
                if (!m_scanner.HardwareState.testOutlet(ScannerPortType.CC, patchcord.CcPort.panel.Number, patchcord.CcPort.Number,
                TestMode.SwitchInductionTest, PoeMode.TypeB, false, out result))
                {
                    m_ccPortDisconnectCount[patchcord.CcPort.panel.Number]++;
                    CheckPanelFailure(patchcord.CcPort.panel);
                    continue;
                }

                // A CC panel without a list yet gets one, so that ScanNewFiberPC can find these
                // ports.
                if (result != TestResult.Connected)
                {
                    if (!m_unmappedCcPanelsPorts.ContainsKey(patchcord.CcPort.panel.Number))
                    {
                        m_unmappedCcPanelsPorts[patchcord.CcPort.panel.Number] = new List<byte>();
                    }
                    m_unmappedCcPanelsPorts[patchcord.CcPort.panel.Number].Add(patchcord.CcPort.Number);
                    continue;
                }
                ((PatchCordPortUseSupportPort)patchcord.CcPort).PortConnector.SetConnected(false, true);
            }

            m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);

            // Model removal happens last, after both sides were tested with their cords still
            // present.
            foreach (PatchCord patchcord in disconnectedFiberPC)
            {
                patchcord.Disconnect(true);
            }
        }

        /// <summary>
        /// The first cord stands for the whole batch. ScanKnownPatchcords only passes cords of a
        /// single PP/CC pair, and UpdateCopperWO passes one cord. Both panels' port use is
        /// rescanned before the cords are removed from the model.
        /// </summary>
        private void DisconnectCopperG2PC(List<PatchCord> disconnectedCopperG2PC)
        {
            if (disconnectedCopperG2PC == null || disconnectedCopperG2PC.Count == 0)
            {
                return;
            }

            // Port-use rescans refresh the connectors of both panels, so later decisions about
            // shared ports and other work orders see current values.
            PatchCord tempPatchcord = disconnectedCopperG2PC[0];
            // update common port and check wo of other panels
            ScanPortUseOfPorts(tempPatchcord.PpPort.panel);
            ScanPortUseOfPorts(tempPatchcord.CcPort.panel);

            // A G1 side gets DisconnectAllPatchCords on the representative cord's port.
            if (tempPatchcord.PpPort.panel.IsCopperG1)
            {
                tempPatchcord.PpPort.DisconnectAllPatchCords(true);
            }

            if (tempPatchcord.CcPort.panel.IsCopperG1)
            {
                tempPatchcord.CcPort.DisconnectAllPatchCords(true);
            }

            // Each cord in the batch is then disconnected individually.
            foreach (PatchCord patchcord in disconnectedCopperG2PC)
            {
                patchcord.Disconnect(true);
            }


            foreach (PatchCord patchcord in disconnectedCopperG2PC)
            {
                tempPatchcord.PpPort.DisconnectAllPatchCords(true);
            }
        }

        /// <summary>
        /// Maps the non-zero codes from the patch-cord tests to recovery steps. Two codes raise the
        /// PP or CC failure counter and call CheckPanelFailure; two others call RetryHW on the CC
        /// or the PP panel directly; any other code has no effect. RetryHW may throw to the caller.
        /// </summary>
        private void HandleIsPatchCordConnectedError(Panel ppPanel, Panel ccPanel, int res)
        {
            if (ppPanel == null || ccPanel == null)
            {
                return ;
            }

            // The codes are compared as raw integers; each selects one side and one kind of
            // recovery.
            if (res == -2086338557)
            {
                m_ppPortDisconnectCount++;
                CheckPanelFailure(ppPanel);
            }
            else if (res == -2086338556)
            {
                // Raises the failure counter of this CC panel only.
                m_ccPortDisconnectCount[ccPanel.Number]++;
                CheckPanelFailure(ccPanel);
            }
            else if (res == -2086338558)
            {
                RetryHW(ccPanel);
            }
            else if (res == -2086338559)
            {
                RetryHW(ppPanel);
            }
        }

        /// <summary>
        /// Returns false on an invalid pair or a hardware error; otherwise it returns true with
        /// isConnected set. It takes up to RECHECK_WO_SEC (10) readings. For copper with stable
        /// conditions, a first reading that agrees with wasConnected ends the test at once.
        /// Otherwise isConnected is true with more than 5.25 connected readings (6 of 10), or, when
        /// wasConnected is set, with more connected than disconnected readings.
        /// </summary>
        private bool IsPatchCordConnected(PatchCordSupportPort ppPort, PatchCordSupportPort ccPort, bool wasConnected, out bool isConnected)
        {
            isConnected = false;
            TestResult result;
            int connected = 0;
            int disconnected = 0;
            int middle = 0;
            
            // Both ends must be the same technology and both panels must support patch-cord
            // scanning; otherwise the method returns false and isConnected stays false.
            if (ppPort == null || ccPort == null ||
                ppPort.panel.IsFiber != ccPort.panel.IsFiber ||
                !ppPort.panel.SupportsPatchCordScan() ||
                !ccPort.panel.SupportsPatchCordScan())
            {
                return false;
            }

			// For Outlet Detection
			IOutletPort ppOutletPort = null;
			// The outlet and switch references stay null for fiber, which turns off the
			// first-reading shortcuts below.
			ISwitchPort ccSwitchPort = null;
			// Only copper ports carry outlet and switch objects for the shortcut checks.
			if (!ppPort.panel.IsFiber) // only for copper
			{
				ppOutletPort = ppPort as IOutletPort;
				ccSwitchPort = ccPort as ISwitchPort;
			}

            // Narrowing the int constant to a byte works because the value is 10.
            byte filterTimes = RECHECK_WO_SEC; // Filtering

            // The loop stops early only through the shortcuts or an error; otherwise all 10
            // readings are counted.
            for (byte i = 0; i < filterTimes; i++)
            {
                int err = m_scanner.HardwareState.testPatchCord(ppPort.panel.Number, ppPort.Number,
                   ccPort.panel.Number, ccPort.Number, ccPort.panel.GetPoeMode(), 0, out result);
                // Any error ends the test at once after recovery handling. Readings taken before
                // it are dropped, and RetryHW inside the handler may throw instead.
                if (err != 0)
                {
                    HandleIsPatchCordConnectedError(ppPort.panel, ccPort.panel, err);
                    return false;
                }

                // Readings that are neither Connected nor Disconnected count as middle and do not
                // vote.
                if (result == TestResult.Connected)
                {
					connected++;
					// Shortcut for a confirmed existing cord: the first reading is Connected, the
					// cord was connected, both outlet and switch are stable, the switch has no PoE
					// TypeA or TypeB, and the panel is not PoE-suspected.
					if (i == 0 && ppOutletPort != null && ccSwitchPort != null) // First one - check if already Connected PC
					{
						if (wasConnected && // Connected PC detected
							!ppOutletPort.Outlet.IsUnstable &&
							!ccSwitchPort.Switch.IsUnstable &&
							!(ccSwitchPort.Switch.Poe == PoeMode.TypeA || ccSwitchPort.Switch.Poe == PoeMode.TypeB) &&
							!ccPort.panel.IsPoeSuspected)
						{
							isConnected = true;
							return true; // Immediate return
						}
					}
                }
				else if (result == TestResult.Disconnected)
                {
                    disconnected++;
					// Symmetric shortcut: under the same stability and PoE conditions, a cord that
					// was disconnected and reads Disconnected first is settled after one reading.
					if (i == 0 && ppOutletPort != null && ccSwitchPort != null) // First one - check if already Disconnected PC
					{
						if (!wasConnected && // Disonnected PC detected
							!ppOutletPort.Outlet.IsUnstable &&
							!ccSwitchPort.Switch.IsUnstable &&
							!(ccSwitchPort.Switch.Poe == PoeMode.TypeA || ccSwitchPort.Switch.Poe == PoeMode.TypeB) &&
							!ccPort.panel.IsPoeSuspected)
						{
							isConnected = false;
							return true; // Immediate return
						}
					}
                }
                else
                {
                    middle++;
                }
            }

            // (10 + 0.5) / 2 = 5.25, so at least 6 connected readings out of 10 are needed without
            // the prior.
            if (connected > (filterTimes+0.5)/2)
            {
                isConnected = true; // majority!
            }
            else if (wasConnected && connected > disconnected)
            {
                // For example, 5 connected, 3 disconnected and 2 middle give true when
                // wasConnected is set and false when it is not.
                isConnected = true;
            }

            // A trace line is written only when the state changes, or when the cord is accepted
            // with some disconnected readings.
            if(wasConnected!=isConnected || (isConnected && disconnected > 0)) // in this speciale case, of first time we see a PC but it seems we do not see P2P, we want to perform trust PC
            {
               Log.Instance.WriteLine("Found " + ppPort.ToString() + " " + ccPort.ToString() + " connected:" + connected + " disconnected: " + disconnected + " middle: " + middle, Log.Severity.Trace);
               Log.Instance.DebugWriteLine("Found\t" + ppPort.ToString() + "\t" + ccPort.ToString() + "\tconnected:" + connected + "\tdisconnected: " + disconnected + "\tmiddle: " + middle);
            }

            return true; // communication passed without errors
        }


        /// <summary>
        /// Tests the path from the PP port through ccPort1, with ccPort2 as the P2P partner on the
        /// same CC panel; the hardware fills one result per reading. isCc1True becomes true when
        /// connected readings reach (filterTimes + 0.5) / 2. The method returns false on bad input
        /// or a hardware error.
        /// </summary>
        private bool IsTrueCcPatchCord(PatchCordSupportPort ppPort, PatchCordSupportPort ccPort1,PatchCordSupportPort ccPort2, bool isHigh, out bool isCc1True)
        {
            isCc1True = false;

            // Both CC ports must belong to the same panel, since the hardware call takes only
            // ccPort1's panel number.
            if (ppPort == null || ccPort1 == null || ccPort2 == null || ccPort1.panel.Number != ccPort2.panel.Number)
            {
                return false;
            }
            int connected = 0;
            int disconnected = 0;
            int middle = 0;

            byte filterTimes;
            byte preFilterTimes;

            // A single reading is used only for a TypeA panel that is not PoE-suspected, outside
            // the NewInstallation subclass. The threshold (1 + 0.5) / 2 = 0.75 then needs that one
            // reading to be Connected.
            if(ccPort1.panel.GetPoeMode() == PoeMode.TypeA &&
               !(this is NewInstallation) &&
               !ccPort1.panel.IsPoeSuspected ) // Known Type A panel - a single test is enough
            {
                filterTimes = 1;
                preFilterTimes = 0;
            }
            else // Otherwise perform a filtered test
            {
                // Filtered mode takes 10 readings after 3 pre-filter readings; with >= against
                // 5.25, 6 connected readings are needed.
                filterTimes = RECHECK_WO_SEC; 
                preFilterTimes = 3;
            }

            // The array length tells the hardware call how many readings to return.
            TestResult[] tr = new TestResult[filterTimes];

            // Builds a compact trace such as "1,1,m,0," from the readings, for the log below.
            string trRes = ", Results:";
            // With repeatTimes fixed at 1 the loop runs once, and the threshold is based on
            // filterTimes alone.
            byte repeatTimes = 1;
            for (int j = 0; j < repeatTimes; j++)            
            {

                // isHigh is passed through unchanged; callers supply the switch link flag or true
                // for TypeB.
                int err = m_scanner.HardwareState.testTrueCcPatchCord(ppPort.panel.Number, ppPort.Number,
                   ccPort1.panel.Number, ccPort1.Number, ccPort2.Number, ccPort1.panel.GetPoeMode(), isHigh, preFilterTimes, filterTimes, tr);
                if (err != 0)
                {
                    HandleIsPatchCordConnectedError(ppPort.panel, ccPort1.panel, err);
                    return false;
                }

                foreach (var result in tr)
                {
                    if (result == TestResult.Connected)
                    {
                        connected++;
                        trRes += "1,";
                    }
                    if (result == TestResult.Middle)
                    {
                        middle++;
                        trRes += "m,";
                    }
                    if (result == TestResult.Disconnected)
                    {
                        disconnected++;
                        trRes += "0,";
                    }
                }

            }
            
            // Middle readings count against the result because only connected readings are
            // compared with the threshold.
            if (connected >= (filterTimes * repeatTimes+0.5)/2)
            {
                isCc1True= true; // majority!
            }

            Log.Instance.WriteLine("PC+P2P " + ((isHigh) ? "High" : "Low") + " " + ppPort.ToString() + " " + ccPort1.ToString() + " " + ccPort2.ToString() + " " + 
                                    "Connected " + connected + ", " + "Disconnected:" + disconnected + ", " + "Middle:" + middle + trRes, Log.Severity.Trace);
            Log.Instance.DebugWriteLine("PC+P2P " + ((isHigh) ? "High" : "Low") + "\t" + ppPort.ToString() + "\t" + ccPort1.ToString() + "\t" + ccPort2.ToString() + " \tConnected:\t" + connected);
            
            return true; // communication passed without errors
        }


        /// <summary>
        /// Probes panels only for side effects: models are created and the status cache is filled.
        /// With scanOnlyDisconnectedPanels true, numbers that already have a model are skipped;
        /// with false, every number goes through GetAndCheckPanel. Thrown panel exceptions only
        /// skip that number.
        /// </summary>
        protected void CheckAllPanelsOfType(ScannerPortType type, bool scanOnlyDisconnectedPanels)
        {
            for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
            {
                try
                {
                    bool isNew;
                    Panel panel = null;
                    // When the flag is false, panel stays null, so every panel number is checked.
                    if (scanOnlyDisconnectedPanels)
                    {
                        panel = m_scanner.GetPanel(type, i);
                    }

                    if (panel == null)
                    {
                        GetAndCheckPanel(type, i, out isNew);
                    }

                }
                catch (ThreadAbortException) { }
                catch (CCException) { }
                catch (PPException) { }
            }
        }

        /// <summary>
        /// Searches new copper cords only between ports that show activity and have no cord: either
        /// a port-use connector is connected (on panels with outlet, patch-cord and port-use
        /// support) or the outlet is enabled, stable and reports DeviceAndSwitch. Both panels must
        /// support outlet scanning.
        /// </summary>
        private void ScanNewFullChannelPC(Panel ppPanel, Panel ccPanel, bool verifyPC)
        {            
            if (ppPanel == null || ccPanel == null || !ppPanel.SupportsOutletScan() || !ccPanel.SupportsOutletScan())
            {
                return;
            }

			Log.Instance.WriteLine(
				string.Format("{0}\tFull channel patch cords between PP {1} and CC {2} scan started",
					DateTime.Now.Millisecond, ppPanel.Number + 1, ccPanel.Number + 1), Log.Severity.Profile);

            // The port-use branch casts to the port-use port type, so it relies on such panels
            // using that type for every port.
            Predicate<PatchCordOutletScanSupportPort> ppPortCondition = (port) => port != null && port.ConnectedPatchCordsNum == 0 && port.IsEnabled &&
                ((port.panel.SupportsOutletScan() && port.panel.SupportsPatchCordScan() && port.panel.SupportsPortUseScan() &&
                    ((PatchCordOutletScanPortUseSupportPort)port).PortConnector.IsConnected) ||
                 (port.panel.SupportsOutletScan() && port.Outlet.IsEnabled && !port.Outlet.IsUnstable && port.Outlet.Status == OutletStatus.DeviceAndSwitch));

            Predicate<PatchCordSwitchScanSupportPort> ccPortCondition = (port) => port != null && port.ConnectedPatchCordsNum == 0 && port.IsEnabled && 
                ((port.panel.SupportsOutletScan() && port.panel.SupportsPatchCordScan() && port.panel.SupportsPortUseScan() && 
                    ((PatchCordSwitchScanPortUseSupportPort)port).PortConnector.IsConnected) ||
                 (port.panel.SupportsOutletScan() && port.Outlet.IsEnabled && !port.Outlet.IsUnstable && port.Outlet.Status == OutletStatus.DeviceAndSwitch));

            // verifyPC is passed on unchanged; it decides whether ambiguous matches are verified
            // and whether a second stage runs.
            ConditionalScanNewCopperPC(ppPanel, ccPanel, ppPortCondition, ccPortCondition, verifyPC);

        }

        /// <summary>
        /// For each eligible PP port, tests CC ports in rotated order until one reads connected. On
        /// CC panels with outlet, patch-cord and port-use support it then gathers other candidate
        /// CC ports, connects a single one, or verifies several. A second pass runs only with
        /// verifyPC, a non-TypeB CC panel and m_includeNewPCScan.
        /// </summary>
        private void ConditionalScanNewCopperPC(Panel ppPanel, Panel ccPanel, Predicate<PatchCordOutletScanSupportPort> ppPortCondition, 
            Predicate<PatchCordSwitchScanSupportPort> ccPortCondition, bool verifyPC)
        {

            // Checked again here because ScanNewCopperPC does not check patch-cord support before
            // calling.
            if (!ppPanel.SupportsPatchCordScan() || !ccPanel.SupportsPatchCordScan())
            {
                return;
            }

            // Each stage rebuilds its candidate state from scratch, so cords connected in the
            // first stage are excluded in the second by the ConnectedPatchCordsNum test.
            for(int retryStage = 0; retryStage < 2; retryStage++) // Found But Not Connected (Things are changing after connected) - StageC 
            {                                             // (Middle, connected possible) Middle data detected errors
            
                bool didWePcSearches = false;
                byte repeatTotalCount, repeatCycleCount;
                // The two outputs of this call are not read later in this method.
                Panel.GetInputMajorMinor(ccPanel.HardwareVersion, out repeatTotalCount, out repeatCycleCount);

			    // Reused for each hit: cleared and started with the hit port before the candidate
			    // search adds more.
			    List<PatchCordSwitchScanSupportPort> connectedCcPorts = new List<PatchCordSwitchScanSupportPort>();
                
                // Every port on either side must be present, enabled and free of cords, in
                // addition to the caller's predicates.
                Predicate<PatchCordSupportPort> basicPortCondition = (port) => port != null && port.ConnectedPatchCordsNum == 0 && port.IsEnabled;
                
                // Marks CC ports already tested or ruled out for the current PP port; it is
                // cleared for each PP port.
                bool[] checkedCcPorts = new bool[ccPanel.NumOfPorts];
                // Ambiguous matches that failed verification are kept per PP port for the
                // post-pass after the main loop.
                Dictionary<PatchCordOutletScanSupportPort, List<PatchCordSwitchScanSupportPort>> possibleButNotConnectedDic = 
                    new Dictionary<PatchCordOutletScanSupportPort,List<PatchCordSwitchScanSupportPort>>(); // For Second Stage
                


                // PP ports are visited in index order, so an earlier PP port can claim a CC port
                // before a later one is tested.
                for (byte i = 0; i < ppPanel.NumOfPorts; i++)
                {
                    PatchCordOutletScanSupportPort ppPort = (PatchCordOutletScanSupportPort)ppPanel.GetPort(i);
                    if (basicPortCondition(ppPort) && ppPortCondition(ppPort))
                    {
                        // Clearing the flags makes each PP port consider every CC port again.
                        for (int k = 0; k < checkedCcPorts.Length; k++)
                        {
                            checkedCcPorts[k] = false;
                        }
                        for (byte j = 0; j < ccPanel.NumOfPorts; j++)
                        {
                            // The CC scan starts at the PP port's own index and wraps. For
                            // example, PP port 3 on a 24-port CC panel tests CC ports 3, 4, …, 23,
                            // 0, 1, 2.
                            byte tmpCcPortNumber = (byte)((i + j) % ccPanel.NumOfPorts);

                            PatchCordSwitchScanSupportPort ccPort = (PatchCordSwitchScanSupportPort)ccPanel.GetPort(tmpCcPortNumber);
                            // Ports ruled out earlier, including P2P partners marked below, are
                            // skipped without a hardware call.
                            if (!basicPortCondition(ccPort) || !ccPortCondition(ccPort) || checkedCcPorts[ccPort.Number])
                            {
                                continue;
                            }

                            // Records that a hardware test ran, so both sides are closed at the
                            // end of the stage.
                            didWePcSearches = true;

                            bool isConnected = false;
                            // Marked before testing so the candidate searches below do not test
                            // this port again.
                            checkedCcPorts[ccPort.Number] = true;
                            
                            // A prior of false means a stable first Disconnected reading ends the
                            // test after one reading.
                            if (IsPatchCordConnected(ppPort, ccPort, false, out isConnected))
                            {
                                if (isConnected)
                                {
                                    // Only CC panels with outlet, patch-cord and port-use support
                                    // gather extra candidates; other panels connect the first hit
                                    // directly below.
                                    if (ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan())
                                    {
                                        // new optimisation - search for points on panel for P2P only if curently found connection
                                        // is disconnected by P2P (form second stage and beyond) and for start point only
                                        // Drivers Screen, New Installation And Second stage of New PC

                                        connectedCcPorts.Clear();
                                        connectedCcPorts.Add(ccPort);
                                        // Non-TypeB panels widen the candidates through switch P2P
                                        // links; TypeB panels test the remaining CC ports
                                        // directly.
                                        if(ccPanel.GetPoeMode() != PoeMode.TypeB)
                                        {
                                            FindPossiblePCConsiderinP2P(ccPort, ppPort, checkedCcPorts, basicPortCondition, connectedCcPorts);   
                                        }
                                        else
                                        {
                                            FindPossiblePCForTypeB(tmpCcPortNumber, ccPanel, i, checkedCcPorts, basicPortCondition, ppPort, isConnected, connectedCcPorts); // Might Find Additional CC Ports (typeB knows if its not done by PP side)
                                        }
                                                
                                        // A single remaining candidate is connected, unless the
                                        // P2P search swapped the hit for a partner port that fails
                                        // the eligibility predicates.
                                        if (connectedCcPorts.Count == 1)
                                        {
                                            if (!basicPortCondition(connectedCcPorts[0]) || !ccPortCondition(connectedCcPorts[0]))
                                            {// it was connected to only few points on panel, but we disconnected only one of them by P2P
                                                break;
                                            }
                                            // The break ends the CC search for this PP port, so
                                            // each PP port gets at most one cord per stage.
                                            PatchCord.Connect(m_scanner, ppPort, connectedCcPorts[0], true);
                                            break; // fix of lacking of light issue. need to investigate more why this fix prevetn lacking of light issue.
                                        }
                                        else
                                        {
                                            // Without verification an ambiguous match is dropped
                                            // for this stage.
                                            if (!verifyPC)
                                            {
                                                break;
                                            }

                                            PatchCordOutletScanSupportPort tmpPpPort = ppPort;
                                            List<PatchCordSwitchScanSupportPort> tmpconnectedCcPorts = connectedCcPorts;
                                            // Returns true only when a cord was actually
                                            // connected; otherwise, in exhaustive mode, the
                                            // candidates are kept for the post-pass.
                                            if (!VerifyPatchCord(tmpPpPort, tmpconnectedCcPorts, (port) => basicPortCondition(port) && ccPortCondition(port)))
                                            {
                                                if (this.m_includeNewPCScan) // New Connections Search
                                                {
                                                    // A copy is stored because connectedCcPorts is
                                                    // cleared and refilled for the next PP port.
                                                    possibleButNotConnectedDic[ppPort] = new List<PatchCordSwitchScanSupportPort>(connectedCcPorts);
                                                }
                                            }
                                            break; 
                                        }
                                    }
                                    else
                                    {
                                        PatchCord.Connect(m_scanner, ppPort, ccPort, true);
                                    }
                                    // After any connection the CC search for this PP port stops.
                                    break;
                                }
                                else
                                {
                                    // On a miss, CC ports whose switches report a connection to
                                    // this port's switch are marked checked and are not tested for
                                    // this PP port.
                                    if (ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan())
                                    {
                                        List<Switch> tmpConnectedToList = ccPort.Switch.GetConnectToList();
                                        foreach (Switch sw in tmpConnectedToList)
                                        {
                                            if(sw.IsConnectedToPort(ccPort.Switch))
                                            checkedCcPorts[sw.Port.Number] = true;
                                        }
                                    }
                                }
                            }
                        }
                        
                    }
                }
                // Post-pass: candidates that got a cord during the loop are dropped. One remaining
                // candidate is connected; several go through VerifyPatchCord again, whose result
                // is ignored.
                if (possibleButNotConnectedDic.Count > 0) // Only If There Are PCs that Stisfy This Condition
                    foreach (var key in possibleButNotConnectedDic)
                    {
                        key.Value.RemoveAll((port) => port.ConnectedPatchCordsNum > 0); // Remove Ports That Are Connected

                        if (key.Value.Count == 1)
                        {
                            PatchCord.Connect(m_scanner, key.Key, key.Value[0], true);
                        }
                        else if (key.Value.Count > 1)
                        {
                            PatchCordOutletScanSupportPort ppPort = key.Key;
                            List<PatchCordSwitchScanSupportPort> ccPortList = key.Value;
                            VerifyPatchCord(ppPort, ccPortList, (port) => basicPortCondition(port) && ccPortCondition(port)); // only to lowet noise.
                        }
                    }
                

                // Closing happens only when at least one hardware test ran this stage.
                if (didWePcSearches)
                {
                    m_scanner.HardwareState.selectPpPort(CLOSE_PANEL_PORT);
                    m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);
                }

                // Without verification there is only one stage.
                if (!verifyPC)
                {
                    break; // Only One Stage
                }

                // TypeB panels and non-exhaustive mode also stop after the first stage.
                if ((ccPanel).GetPoeMode() == PoeMode.TypeB || !m_includeNewPCScan)
                {
                    break; // No Third Stage
                }



            }
        }
        
        #region FindPossiblePC

        /// <summary>
        /// For TypeB panels, after a hit, tests the other CC ports in the same rotated order
        /// starting from the PP port's index and adds each one that reads connected. Ports are
        /// marked checked before testing, so the main loop does not test them again.
        /// </summary>
        private void FindPossiblePCForTypeB(byte ccPortRelativeNum, Panel ccPanel, byte ppPortNumber, bool[] checkedCcPorts, Predicate<PatchCordSupportPort> basicPortCondition, PatchCordOutletScanSupportPort ppPort, bool connected, List<PatchCordSwitchScanSupportPort> connectedCcPorts)
        {
            // Offset i is compared with ccPortRelativeNum, and the port actually visited is
            // (ppPortNumber + i) % NumOfPorts.
            for (byte i = 0; i < ccPanel.NumOfPorts; i++)
            {
                if (i != ccPortRelativeNum)
                {
                    byte tmpCcPortNumber2 = (byte)((ppPortNumber + i) % ccPanel.NumOfPorts);
                    PatchCordSwitchScanSupportPort ccPort2 = ccPanel.GetPort(tmpCcPortNumber2) as PatchCordSwitchScanSupportPort;
                    
                    // The as-cast result is dereferenced at once, so every port of the panel must
                    // be of the switch-scan type.
                    if (checkedCcPorts[ccPort2.Number] || !basicPortCondition(ccPort2))
                    {
                        continue;
                    }
                    checkedCcPorts[ccPort2.Number] = true;



                    // On CC panels with outlet, patch-cord and port-use support, a port whose
                    // enabled connector reads not connected is skipped without a patch-cord test.
                    if (ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan()) // new functionality scan only if connected to point on panel
                    {
                        PatchCordSwitchScanPortUseSupportPort tmpCcPort = ccPanel.GetPort((byte)((ppPortNumber + i) % ccPanel.NumOfPorts)) as PatchCordSwitchScanPortUseSupportPort;
                        if (tmpCcPort.PortConnector.IsEnabled && !tmpCcPort.PortConnector.IsConnected)
                        {
                            continue;
                        }
                    }

                    // The connected parameter is reused as the out target, so the value passed in
                    // by the caller is overwritten.
                    if (IsPatchCordConnected(ppPort, ccPort2, false, out connected))
                    {
                        if (connected)
                        {
                            connectedCcPorts.Add(ccPort2);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds CC ports whose switches report a link to the hit port's switch. If the hit port's
        /// switch has no switch-port links but is reached from others, one free partner is tested
        /// first: if the PP port reaches the partner, the hit port is removed from the candidates;
        /// if it does not, or no partner qualifies, no partners are added.
        /// </summary>
        private void FindPossiblePCConsiderinP2P(PatchCordSwitchScanSupportPort ccPort, PatchCordOutletScanSupportPort ppPort, bool[] checkedCcPorts, Predicate<PatchCordSupportPort> basicPortCondition, List<PatchCordSwitchScanSupportPort> connectedCcPorts)
        {
            
            bool connected = false;
            
            
            //Scenario - PC moved from free point to P2P
            // Copper detection - New WO Scenario - P2P (true CC test) can be used by PC for P2P (False CC test)
            #region Scenario - PC moved from free point to P2P

            List<Switch> tmpConnectedFromMe = ccPort.Switch.GetConnectedFromList();

            // The second if is the body of the first, and the else below belongs to the inner if.
            // When the outer condition is false, the list is kept whole and all eligible partners
            // are added.
            if (!ccPort.Switch.IsConnectedToSwitchPorts && tmpConnectedFromMe.Count > 0)
            if(tmpConnectedFromMe.Find((sw) => checkedCcPorts[sw.Port.Number]) != null)
            {
                tmpConnectedFromMe.Clear();
            }
            else
            {
                // Only the first partner that passes the basic condition is tested.
                Switch ccSwitch = tmpConnectedFromMe.Find((sw) => basicPortCondition(sw.Port as PatchCordSwitchScanSupportPort));
                if(ccSwitch == null)
                {
                    tmpConnectedFromMe.Clear();
                }
                else
                {
                    // A hardware error leaves the list unchanged, so all eligible partners are
                    // still added.
                    if(IsPatchCordConnected(ppPort,ccSwitch.Port as PatchCordSupportPort, false, out connected))
                    {
                        if(connected)
                        {
                            // The hit port leaves the candidates; the partners added below take
                            // its place.
                            connectedCcPorts.Remove(ccPort);
                        }
                        else
                        { // it is not problem we are doing copper pc scan. the pc is disconnected 
                            // A partner that does not read connected means no partners are added.
                            tmpConnectedFromMe.Clear();
                        }
                    }
                }   
            }
            #endregion
            
            
            // this is standart match - P2P boradcast is matching point on panel to it's switch status
			foreach (Switch sw in tmpConnectedFromMe)
			{
			    // Partners already tested for this PP port, or not free and enabled, are left out.
			    if (checkedCcPorts[sw.Port.Number] || !basicPortCondition(sw.Port as PatchCordSwitchScanSupportPort))
			    {
			        continue;
			    }
			    
			    // Partners are added without their own patch-cord test; VerifyPatchCord or the
			    // caller's count then decides.
			    connectedCcPorts.Add(sw.Port as PatchCordSwitchScanSupportPort);
			}
        }
            
        
        #endregion FindPossiblePC
        
        /// <summary>
        /// Resolves several CC candidates for one PP port with pairwise true-CC tests, and returns
        /// true only when a cord was connected. Stage 0 always runs. Later stages need a non-TypeA
        /// panel and m_includeNewPCScan, and they continue only while the previous stage set
        /// wasLowChangedToHigh.
        /// </summary>
        private bool VerifyPatchCord(PatchCordOutletScanSupportPort ppPort, List<PatchCordSwitchScanSupportPort> connectedCcPorts, Predicate<PatchCordSwitchScanSupportPort> ccCondition)
        {
            // The stage number is passed as retry to CheckTruePCForNotTypeB, which infers switch
            // links only when it is above 0.
            int retryStage = 0;
            bool connected = false;

            
            // Zero candidates return false, and one candidate is connected directly and returns
            // true, so the loop always starts with at least two.
            if (!CheckConnectedCcPortsList(ref connectedCcPorts, ppPort, out connected))
            {
                return connected;
            }
            
            // The loop allows stages 0, 1 and 2, but a stage that is not 0 ends the method unless
            // it set wasLowChangedToHigh.
            for (retryStage = 0; retryStage <= 2; retryStage++) // we need to handle first stage (#0) and second stage (#2) only.
            {
                // Skip flags and the flag below start over in every stage.
                bool[] skipPorts = new bool[connectedCcPorts.Count];// temporary all false.
                int numSkipped = 0;
                bool wasLowChangedToHigh = false; // like done by trueCcPc
                // Each candidate is tried as port1, paired in turn with every other candidate as
                // port2.
                for (int port1Index = 0; port1Index < connectedCcPorts.Count; port1Index++)
                {
                    if (skipPorts[port1Index] || !ccCondition(connectedCcPorts[port1Index]))
                    {
                        continue;
                    }

                    for (int port2Index = 0; port2Index < connectedCcPorts.Count; port2Index++)
                    {
                        // The pair is rejected when the two indexes are equal, or when port2 is
                        // already skipped and more than one unskipped candidate is left.
                        if (!CheckPpPortWithCurrentCcPorts(port1Index, port2Index, numSkipped, ref skipPorts))
                        {
                            continue;
                        }

                        if (connectedCcPorts[port1Index].panel.GetPoeMode() == PoeMode.TypeB)
                        {
                            // TypeB panels use the cheaper two-way test; a false result ends
                            // verification with its connected value.
                            connected = false;
                            // we can do this test without expensive actions on CC side.
                            if (CheckTruePCForTypeB(connectedCcPorts, port1Index, ppPort, port2Index, out connected))
                            {
                                break;
                            }
                            else
                            {
                                return connected;
                            }
                        }
                        else
                        {
                            bool continueToNextPort1;
                            // A false return ends verification at once. continueToNextPort1 moves
                            // on to the next port1, either because port1 was skipped or because
                            // the pair resolved as a loop.
                            if (!CheckTruePCForNotTypeB(connectedCcPorts, port1Index, port2Index, retryStage, ref wasLowChangedToHigh, ppPort, skipPorts, ref numSkipped, out continueToNextPort1, out connected))
                            {
                                return connected;
                            }
                            if (continueToNextPort1)
                            {
                                break;
                            }                            
                        }
                    }
                }
                // After stage 0 the method stops for TypeA panels or outside exhaustive mode.
                if (retryStage == 0)
                {

                    if ((connectedCcPorts[0].panel).GetPoeMode() == PoeMode.TypeA ||
                        !m_includeNewPCScan)
                        return false; // No Stage two
                }

                // A later stage that inferred no switch link ends the retries.
                if (retryStage > 0 && !wasLowChangedToHigh)
                {
                    return false; // nothing was changed from low to high so we don't need retry.
                }
            }
            // Reached only after all stages ran without resolving any candidate.
            return false;
        }           

        /// <summary>
        /// A false return tells VerifyPatchCord to stop with the value in connected, and true tells
        /// it to keep searching. continueToNextPort1 asks it to leave port1. Each pair needs the
        /// link that switch1's IsConnectedToPort reports; the PP→CC1 test (P2P via CC2) decides,
        /// and the reverse test is run when switch2 reports a link back.
        /// </summary>
        private bool CheckTruePCForNotTypeB(List<PatchCordSwitchScanSupportPort> connectedCcPorts, int port1Index, int port2Index,int retry, ref bool wasLowChangedToHigh, PatchCordOutletScanSupportPort ppPort,
            bool[] skipPorts, ref int numSkipped, out bool continueToNextPort1,out bool connected)
        {
            // Defaults mean "keep searching with the next port2" unless a branch below sets them.
            connected = false;
            continueToNextPort1 = false;
            

            // we get connected only if there is connection PP->CC_1> CC_2.Switch->PP2 or PP->CC_1> Something 
            bool switch1Connected = false; // but if we have more then one point it might be CC-1 switch not connected to CC-2.
            // The return value is kept as switch1ConnectedTwoWay and the out flag as
            // switch1Connected; only the out flag is passed on as isHigh.
            bool switch1ConnectedTwoWay = connectedCcPorts[port1Index].Switch.IsConnectedToPort(connectedCcPorts[port2Index].Switch,out switch1Connected);

            // but if there is P2P from CC-2 to CC-1
            bool switch2ConnectedOneWay = connectedCcPorts[port2Index].Switch.IsConnectedToPort(
                                                                                                    connectedCcPorts[port1Index].Switch);
            // Solved this issue - TrueCC  sends only one P2P, in this case it might me missing connection to some point.
            // second check - we already know there is connection which not directly?? or inrectly?? from switch 1 port, 
            // but CC-2 switch, says that there is conenction to CC-1 switch port we infered it to CC-1 Switch.IsConnectedToPort CC-2 Switch
            if (retry > 0 && !switch1Connected) 
            {
                // From stage 1 on, when switch2 also reports a link to switch1, switch1Connected
                // is inferred true, and wasLowChangedToHigh makes VerifyPatchCord run another
                // stage.
                if (switch1ConnectedTwoWay)
                {
                    if (switch2ConnectedOneWay) // it is interesting we need it, but before we must ask question if we passed full pc analysis? false...lets hope it will not create Isuue
                    {
                        switch1Connected = true;// infered connection cc port won't know about connection between switch-2 CC-2 Switch.IsConnectedToPort CC-1 Switch
                        // and this will also mean that one of old connected PCs was not diconnected.
                        wasLowChangedToHigh = true; // this is per requset of 27/08/13
                    }
                }
            }
            // Without that link from switch1 to switch2 this pair is not tested, and the search
            // goes on.
            if(!switch1ConnectedTwoWay)
            {
                return true;// no point for test this combination (PPblah blah<-->CC1) switch doesn't know(at the time) that is connected to CC-2 
            }
            // A communication error stops verification with connected false.
            if (!IsTrueCcPatchCord((PatchCordSupportPort)ppPort, connectedCcPorts[port1Index], connectedCcPorts[port2Index], switch1Connected, out connected))
            {
                connected = false;
                return false; // let's believe there is conection for now in case of IsConnectedToPort 
            }
            // If PP→CC1 reads not connected, the result depends on whether switch2 links back to
            // switch1.
            if (!connected)
            {
                // With no link back, the cord is taken to end at CC1, so it is connected and
                // verification stops.
                if (!switch2ConnectedOneWay) // So is PP -> CC1 -> CC-2 -> PP ???? 
                {
                    PatchCord.Connect(m_scanner, ppPort, connectedCcPorts[port1Index], true); // confidently is PP -> CC1
                    connected = true;
                    return false;
                }
                else
                {
                    // With a link back, port1 is skipped, and the next port1 is tried.
                    skipPorts[port1Index] = true;
                    numSkipped++;
                    continueToNextPort1 = true;
                    return true;
                }
            }

            // here connected == true and user might expect to see greens.
            if (!switch2ConnectedOneWay)
            {
                // Connected without a link back: the pair gives no decision, so the next port2 is
                // tried.
                return true;
            }
            // The same test with the CC roles swapped checks whether the cord ends at CC2 instead.
            if (!IsTrueCcPatchCord((PatchCordSupportPort)ppPort, connectedCcPorts[port2Index], connectedCcPorts[port1Index], switch1Connected, out connected))
            {
                connected = false;
                return false; // let's believe there is conection for now in case of IsConnectedToPort 
            }
            // If both directions read connected, both ports are skipped, and the next port1 is
            // tried.
            if(connected)
            {
                skipPorts[port1Index] = true;
                skipPorts[port2Index] = true;

                numSkipped+=2;
                continueToNextPort1 = true;
                return true; //PP -> CC1 -> CC-2 -> PP ???? yes because connected (changes all to conncted so it will fail to find exact CC by P2P)
            }
            // Connected only through CC1: the cord is connected there and verification stops.
            PatchCord.Connect(m_scanner, ppPort, connectedCcPorts[port1Index], true); // confidently is PP -> CC1
            // From stage 1 on, with an inferred link, the switch link is recorded in both
            // directions so that later scans trust it.
            if (switch1Connected && retry > 0)
            {
                // Solved this issue - TrueCC  sends only one P2P, in this case it might me missing connection to some point.
                // Nessery only if P2P was not sent - if P2P didn't send so we don't trust switch1 switch2 so it has conection which is not true
                // because there is no P2P (it is like copper detection of real case (connected case) where there is some unstable connection
                // without P2P!!! the below P2P code is the kind of workarround to trust the detection.
                connectedCcPorts[port1Index].Switch.ConnectToSwitchPort(connectedCcPorts[port2Index].Switch, true, true);
                connectedCcPorts[port2Index].Switch.ConnectToSwitchPort(connectedCcPorts[port1Index].Switch, true, true);
            }
            // connected true with a false return makes VerifyPatchCord return true.
            connected = true;
            return false; // we are done.

        }

        /// <summary>
        /// TypeB check for one pair. If PP→CC1 (via CC2) does not read connected, it returns true
        /// so the search goes on. If PP→CC1 reads connected and the reverse test does not, the cord
        /// is connected to CC1 and it returns false. If both read connected, it returns true. Any
        /// error returns false with connected false.
        /// </summary>
        private bool CheckTruePCForTypeB(List<PatchCordSwitchScanSupportPort> connectedCcPorts, int port1Index, PatchCordOutletScanSupportPort ppPort, int port2Index, out bool connected)
        {
            connected = false;
            // isHigh is always true for TypeB.
            if (!IsTrueCcPatchCord((PatchCordSupportPort)ppPort, connectedCcPorts[port1Index], connectedCcPorts[port2Index], true, out connected))
            {
                connected = false;
                return false;
            }
            // Only a positive first result needs the reverse test.
            if (connected)
            {
                if (!IsTrueCcPatchCord((PatchCordSupportPort)ppPort, connectedCcPorts[port2Index], connectedCcPorts[port1Index], true, out connected))
                {
                    connected = false;
                    return false;
                }
                // A false return here ends VerifyPatchCord with connected holding the reverse
                // test's false, although the cord was just connected.
                if (!connected)
                {
                    PatchCord.Connect(m_scanner, ppPort, connectedCcPorts[port1Index], true);                            
                    return false;            
                }
            }

            // Reached when the first test was negative or both tests were positive;
            // VerifyPatchCord then breaks to the next port1.
            return true;
        }

        /// <summary>
        /// Rejects self-pairs. A skipped port2 is rejected only while more than one candidate is
        /// unskipped: with 3 candidates and 2 skipped, (2 + 1) &lt; 3 is false, so skipped ports
        /// may still pair with the last one.
        /// </summary>
        private bool CheckPpPortWithCurrentCcPorts(int port1Index, int port2Index, int numSkipped, ref bool[] skipPorts)
        {
            if (port1Index == port2Index)
            {
                return false;
            }
            // The ref modifier is not needed, since the array is only read here.
            if ((numSkipped + 1) < skipPorts.Length)
            {
                if (skipPorts[port2Index])
                {
                    return false; // its already changed from middle to high
                }
            }
            return true;
        }


        /// <summary>
        /// Shared pre-check for VerifyPatchCord. An empty list gives false with connected false, a
        /// single candidate is connected directly (false with connected true), and two or more
        /// return true so that verification goes on.
        /// </summary>
        private bool CheckConnectedCcPortsList(ref List<PatchCordSwitchScanSupportPort> connectedCcPorts, PatchCordOutletScanSupportPort ppPort, out bool connected)
        {
            connected = false;
            if (connectedCcPorts.Count == 0)
            {
                return false;
            }
            else if (connectedCcPorts.Count == 1)
            {
                connected = true;
                PatchCord.Connect(m_scanner, ppPort, connectedCcPorts[0], true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exhaustive copper search between two copper panels. The predicates repeat
        /// basicPortCondition, so every free enabled PP port is tried against every free enabled CC
        /// port, without the activity filter that ScanNewFullChannelPC applies.
        /// </summary>
        private void ScanNewCopperPC(Panel ppPanel, Panel ccPanel, bool verifyPC)
        {
            if (ppPanel == null || ccPanel == null || ppPanel.IsFiber || ccPanel.IsFiber)
            {
                return;
            }

			Log.Instance.WriteLine(
				string.Format(":{0}\tSearch for new patchcords between PP {1} and CC {2} started",
					DateTime.Now.Millisecond, ppPanel.Number + 1, ccPanel.Number + 1), Log.Severity.Trace);

            // These predicates add no condition beyond the basic one inside
            // ConditionalScanNewCopperPC.
            Predicate<PatchCordOutletScanSupportPort> ppPortCondition = (port) => port != null && port.IsEnabled && port.ConnectedPatchCordsNum == 0;

            Predicate<PatchCordSwitchScanSupportPort> ccPortCondition = (port) => port != null && port.IsEnabled && port.ConnectedPatchCordsNum == 0;
            // verifyPC false gives one stage without verification of ambiguous matches.
            ConditionalScanNewCopperPC(ppPanel, ccPanel, ppPortCondition, ccPortCondition, verifyPC);

        }

        /// <summary>
        /// Pairs each unmapped PP port with the unmapped ports of this CC panel. The first pair
        /// that reads connected is connected, and the search moves to the next PP port. Ports that
        /// gained a cord are removed from both lists. Nothing happens when either list is missing
        /// or empty.
        /// </summary>
        private void ScanNewFiberPC(Panel ppPanel, Panel ccPanel)
		{
            // The guard prevents the null and missing-key lookups below, because the lists are
            // only filled by port-use scans and fiber disconnects.
            if (m_unmappedPpPorts == null || ppPanel == null || ccPanel == null ||
				!m_unmappedCcPanelsPorts.ContainsKey(ccPanel.Number) ||
				m_unmappedCcPanelsPorts[ccPanel.Number] == null ||
                m_unmappedCcPanelsPorts[ccPanel.Number].Count == 0 ||
                m_unmappedPpPorts.Count == 0)
            {
                return;
            }

            Log.Instance.WriteLine(
                string.Format("{0}\tSearch for new fiber patchcords of PP panel {1} and CC panel {2} started",
                    DateTime.Now.Millisecond, ppPanel.Number, ccPanel.Number), Log.Severity.Profile);
            
            bool isConnected;
            // The PP list belongs to the PP panel now being scanned and is shared by every CC
            // panel tested in the same ScanPCOfPpPanel call.
            foreach (byte ppPort in m_unmappedPpPorts)
			{
				// Only CC ports of this CC panel are paired.
				foreach(byte ccPort in m_unmappedCcPanelsPorts[ccPanel.Number])
				{
                    // The casts are unchecked, so a port of another type reaches
                    // IsPatchCordConnected as null and the pair is rejected there.
                    if (IsPatchCordConnected(ppPanel.GetPort(ppPort) as PatchCordSupportPort, ccPanel.GetPort(ccPort) as PatchCordSupportPort,false,out isConnected))
                    {
                        if (isConnected)
                        {
                            PatchCord.Connect(m_scanner, (PatchCordSupportPort)ppPanel.GetPort(ppPort), (PatchCordSupportPort)ccPanel.GetPort(ccPort), true);
                            // After the first match the PP port is done; a PP port never gets two
                            // new cords in one pass.
                            break;
                        }
                    }
                }
                // Pruning after each PP port stops a CC port that just got a cord from being
                // offered to later PP ports.
                m_unmappedCcPanelsPorts[ccPanel.Number].RemoveAll((port) => ((PatchCordPortUseSupportPort)ccPanel.GetPort(port)).ConnectedPatchCordsNum > 0);
			}
			// PP ports that got a cord are removed, so the next CC panel only sees PP ports that
			// are still free.
			m_unmappedPpPorts.RemoveAll((port) => ((PatchCordPortUseSupportPort)ppPanel.GetPort(port)).ConnectedPatchCordsNum > 0);

            m_scanner.HardwareState.selectPpPort(CLOSE_PANEL_PORT);
            m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);

            Log.Instance.WriteLine(
                string.Format("{0}\tSearch for new fiber patchcords of PP panel {1} and CC panel {2} done",
                    DateTime.Now.Millisecond, ppPanel.Number, ccPanel.Number), Log.Severity.Profile);
		}

        /// <summary>
        /// Scans all patch-cord activity of one PP panel against every CC panel. It refreshes port
        /// use, re-tests known cords, follows the work order for this pair, and then searches new
        /// fiber or copper cords. Interconnect PP panels and panels the subclass excludes are
        /// skipped.
        /// </summary>
        private void ScanPCOfPpPanel(Panel ppPanel, bool isNew)
        {
            if (ppPanel == null || ppPanel.ConnectType == ConnectType.InterConnect ||
                !IsPCScanForPanel(ppPanel) || !ppPanel.SupportsPatchCordScan())
            {
                return;
            }

            // Stays null for a newly created PP panel, because its new model has no cords to
            // re-test.
            List<PatchCord>[] sortedPpPC = null;
            // PP port use is scanned once per call; the type-2 result replaces the unmapped PP
            // list, which is used for every CC panel below.
            List<byte> connectedSuspectedPorts = ScanPortUseOfPorts(ppPanel);
            if (ppPanel.SupportsPortUseScanType2())
            {
                m_unmappedPpPorts = connectedSuspectedPorts;
            }
            if (!isNew)
            {
                sortedPpPC = SortPpPanelPC(ppPanel);
            }

            // Only CCException is caught per CC panel. A PPException from the PP side escapes to
            // CrossConnectScanCycle and ends this PP panel's pass.
            for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
            {
                try
                {
                    // Each CC panel's failure counter restarts before it is used with this PP
                    // panel.
                    this.m_ccPortDisconnectCount[i] = 0;

                    bool isCcNew;

                    Panel previosCcPanel = m_scanner.GetPanel(ScannerPortType.CC, i);
                    // A known CC model without patch-cord support is skipped before any hardware
                    // call.
                    if (previosCcPanel != null && !previosCcPanel.SupportsPatchCordScan())
                    {
                        continue;
                    }

                    // Both sides must share the same HWType, so fiber and copper panels are never
                    // paired.
                    Panel ccPanel = GetAndCheckPanel(ScannerPortType.CC, i, out isCcNew);
                    if (ccPanel == null || ppPanel.HWType != ccPanel.HWType || !IsPCScanForPanel(ccPanel))
                    {
                        continue;
                    }

                    // CC port use is refreshed before the known-cord pass; for type 2 it replaces
                    // this panel's unmapped list.
                    List<byte> tmpcconnectedSuspectedPorts = ScanPortUseOfPorts(ccPanel);
                    if (ccPanel.SupportsPortUseScanType2())
                    {
                        m_unmappedCcPanelsPorts[i] = tmpcconnectedSuspectedPorts;
                    }
                    // sortedPpPC[i] may be null; ScanKnownPatchcords returns at once for a null or
                    // empty list.
                    if (sortedPpPC != null)
                    {
                        ScanKnownPatchcords(ppPanel, ccPanel, sortedPpPC[i]);
                    }
                    // The work order is checked only when its PP and CC panel numbers match this
                    // pair.
                    if (this.m_scanner.PatchCordWorkOrder != null &&
                        this.m_scanner.PatchCordWorkOrder.PpPanelNumber == ppPanel.Number &&
                        this.m_scanner.PatchCordWorkOrder.CcPanelNumber == ccPanel.Number)
                    {
                        DetectCurrentWorkOrder(ppPanel, ccPanel);
                    }

                    // Fiber pairs only use the unmapped-port search; copper pairs use the switch,
                    // full-channel and exhaustive searches below.
                    if (ppPanel.IsFiber)
                    {
                        ScanNewFiberPC(ppPanel, ccPanel);
                    }
                    else
                    {
                        // Left null, so ScanSwitchConnections applies its accept-all condition.
                        Predicate<PatchCordSwitchScanSupportPort> ccPortCondition = null;
                        bool doFullScanForPanel = false;
                        // For PoE-suspected or non-TypeA CC panels, the costly scans run only with
                        // evidence of activity. A known TypeA panel always gets them.
                        if (ccPanel.IsPoeSuspected || ccPanel.GetPoeMode() != PoeMode.TypeA)
                        {
                            bool connectedPPPoint = false;
                            bool isPPPortActiveAndUnconnected = false;

                            
                            // Looks for any stable PP outlet reporting DeviceAndSwitch.
                            foreach (Port tmp in ppPanel.m_ports)
                            {
                                IOutletPort tmpOutlet = tmp as IOutletPort;
                                if (tmpOutlet != null && !tmpOutlet.Outlet.IsUnstable && tmpOutlet.Outlet.Status == OutletStatus.DeviceAndSwitch)
                                {
                                    connectedPPPoint = true;
                                    break;
                                }
                            }

                            // Looks for an enabled, connected PP port-use connector on a port
                            // without a cord.
                            if (ppPanel.SupportsOutletScan() && ppPanel.SupportsPatchCordScan() && ppPanel.SupportsPortUseScan())
                            {
                                foreach (Port tmp in ppPanel.m_ports)
                                {
                                    PatchCordOutletScanPortUseSupportPort portUse = tmp as PatchCordOutletScanPortUseSupportPort;
                                    if (portUse != null && portUse.PortConnector.IsEnabled && portUse.PortConnector.IsConnected && portUse.ConnectedPatchCordsNum == 0)
                                    {
                                        isPPPortActiveAndUnconnected = true;
                                        break;
                                    }
                                }
                            }


                            // The same two checks are made on the CC side.
                            bool connectedCCPoint = false;
                            bool isCCPortActiveAndUnconnected = false;
                      
                            foreach (Port tmp in ccPanel.m_ports)
                            {
                                IOutletPort tmpOutlet = tmp as IOutletPort;
                                if (tmpOutlet != null && !tmpOutlet.Outlet.IsUnstable && tmpOutlet.Outlet.Status == OutletStatus.DeviceAndSwitch)
                                {
                                    connectedCCPoint = true;
                                    break;
                                }
                            }
                            if (ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan())
                            {
                                foreach (Port tmp in ccPanel.m_ports)
                                {
                                    PatchCordOutletScanPortUseSupportPort portUse = tmp as PatchCordOutletScanPortUseSupportPort;
                                    if (portUse != null && portUse.PortConnector.IsEnabled && portUse.PortConnector.IsConnected && portUse.ConnectedPatchCordsNum == 0)
                                    {
                                        isCCPortActiveAndUnconnected = true;
                                        break;
                                    }
                                }
                            }

                            // Stable device-and-switch outlets on both panels justify a full scan.
                            if (connectedPPPoint && connectedCCPoint)
                            {
                                doFullScanForPanel = true;// backup
                            }
                            // An active PP or CC port without a cord also justifies a full scan.
                            if ((isPPPortActiveAndUnconnected || isCCPortActiveAndUnconnected))
                            {
                                doFullScanForPanel = true; // for the case of copper detection a client connected to a port and PC switch like PC+P2P copper detection
                            }
                        }
                        else
                        {
                            // Known TypeA panels always take the full scan.
                            doFullScanForPanel = true;
                        }
                        // Existing Installation but not Function, New Installation 
                        if(m_includeNewPCScan || (doFullScanForPanel && ccPanel.IsP2PScanNeeded) ||  
                            ((ScanStateParams.Instance.State == ScannerState.QuickNewInstallation)))
                            ScanSwitchConnections(ccPanel,ccPortCondition);
                        // Outside exhaustive mode the activity-filtered search runs. TypeB panels
                        // first get an unverified pass, then the verified pass with two stages.
                        if(doFullScanForPanel && !m_includeNewPCScan)// this is scan once and then periodically. (p2p will happen only once, full channel will duplicate for periodical rescans)
                        {
                            // scan 2 Stage - if optimistic Found point on CC Panel, it check it, all CC points or only relevant points
                            if(ccPanel.GetPoeMode() == PoeMode.TypeB)
                                ScanNewFullChannelPC(ppPanel, ccPanel, false); // TypeB scan - detect outlets, send P2P, detect outlets, only to verify
                            ScanNewFullChannelPC(ppPanel, ccPanel, true); // first stage optimistic - relevant CC Points only, full verification for each connection found
                                                              //second stage, now we know what is happening on CC points all CC points, detect only PP free points satesfied first condition
                        }

                        // Exhaustive mode replaces the filtered search with the all-ports search;
                        // TypeB panels again run an unverified pass first.
                        if (m_includeNewPCScan)
                        {// This is all search - third stage. But we don;t want to perform it if not needed
					        // The unverified TypeB pass connects only unambiguous matches.
					        if(ccPanel.GetPoeMode() == PoeMode.TypeB)
						        ScanNewCopperPC(ppPanel, ccPanel, false); // This performed to identify all the outlets, which will allow the second test to be performed.
					        ScanNewCopperPC(ppPanel, ccPanel, true);  // All Outlets and All PPs. Full test. but without physical detection of connected PCs.
                        }

                    }
                }
                catch (ThreadAbortException) { }
                catch (CCException) { }
            }
        }

        /// <summary>
        /// Tests every pair of CC ports i &lt; j in both directions with P2P and records switch
        /// links from the readings. It runs at most once per CC panel per cycle, and only on
        /// activated, P2P-capable, non-TypeB, non-interconnect CC panels. A fast single-reading
        /// mode switches to filtered mode the first time it sees a Middle reading.
        /// </summary>
        private void ScanSwitchConnections(Panel panel, Predicate<PatchCordSwitchScanSupportPort> portCondition)
        {
            if (panel == null || !panel.SupportsOutletScan() || panel.Type != ScannerPortType.CC ||
                panel.GetPoeMode() == PoeMode.TypeB || panel.ConnectType == ConnectType.InterConnect ||
                m_switchScannedCc[panel.Number] || !panel.IsActivated)
            {
                return;
            }
            // P2P support is checked separately from the conditions above.
            if (!panel.SupportsP2pScan())
            {
                return;
            }

            // A null condition accepts every port, so every pair is tested.
            if (portCondition == null)
            {
                portCondition = new Predicate<PatchCordSwitchScanSupportPort>((port)=>true);
            }

            // Set before scanning, so an exception during the scan still blocks a second attempt
            // in this cycle.
            m_switchScannedCc[panel.Number] = true;

            // Fast mode: a known TypeA panel that is not PoE-suspected, outside the
            // NewInstallation subclass.
            bool isPoeEffectDetected = (panel.GetPoeMode() == PoeMode.TypeA)  &&
                                        !panel.IsPoeSuspected &&
                                        !(this is NewInstallation);
            // Fast mode takes 1 reading with 0 allowed middle readings; filtered mode takes 10
            // readings with 1.
            byte max = (byte)((isPoeEffectDetected) ? 1 : RECHECK_WO_SEC);
            byte middleMax = (isPoeEffectDetected) ? (byte)0 : (byte)1;

            TestResult[] result = new TestResult[max];
            // Set when fast mode detects a PoE effect, which causes one rescan in filtered mode.
            bool scanAgain = false;
            // Stays true only while no pair shows a Middle reading or a one-way result; at the end
            // it decides whether PoE suspicion is cleared.
            bool firstPoeP2P = true;
            // The pair where the PoE effect appeared; the rescan uses it to skip earlier pairs
            // that already have a link.
            int prevPoeEffectPort1 = -1;
            int prevPoeEffectPort2 = -1;
            // At most two passes: the second runs only when scanAgain was set in the first.
            for(int retryStage = 0; retryStage < 2; retryStage++) // There was a first repeat stage for tc (first result) on PoE that we needed, now with 5 PE it is done automativally
            {
                scanAgain = false;
                // Pairs are visited in order (0,1), (0,2), …, (1,2), …, so each unordered pair is
                // tested once per pass.
                for (byte i = 0; i < panel.NumOfPorts; i++)
                {
                    PatchCordSwitchScanSupportPort port1 = panel.GetPort(i) as PatchCordSwitchScanSupportPort;
                    // Starting j at i + 1 gives each unordered pair once; both directions are
                    // tested inside.
                    for (byte j = (byte)(i + 1); j < panel.NumOfPorts; j++)
                    {
                        int numOfConnected = 0;
                        int numOfMiddle = 0;
                        int numOfConnectedAfterSwitch = 0;
                        int numOfMiddleAfterSwitch = 0;

                        bool isPortTwoWayConnected = false;
                        bool isWay2True = false;
                        bool isPortTwoWayConnectedAfterSwitch = false;
                        bool isWay2TrueAfterSwitch = false;
                        PatchCordSwitchScanSupportPort port2 = panel.GetPort(j) as PatchCordSwitchScanSupportPort;
                        // A pair is tested when either port meets the condition.
                        if (portCondition(port1) || portCondition(port2))
                        {
                            // In the second pass, pairs visited before the remembered pair, such
                            // as (0,5) when the effect appeared at (1,3), are skipped when a link
                            // is already recorded.
                            bool isExchangedPortOrder = (retryStage > 0) && (prevPoeEffectPort1 > i || 
                                                                            (prevPoeEffectPort1 == i && prevPoeEffectPort2 > j));


                            // Skipping avoids repeating P2P tests for links found before the
                            // switch to filtered mode.
                            if (isExchangedPortOrder && port1.Switch.IsConnectedToPort(port2.Switch))
                            {
                                continue;
                            }

                            // Forward direction, port i to port j; a hardware failure raises the
                            // CC counter and may trigger RetryHW.
                            if (m_scanner.HardwareState.testP2P(panel.Type, panel.Number, i, j, middleMax, max, result))
                            {
                                foreach(Scanner.Hardware.TestResult tr in result)
                                {
                                    if (tr == TestResult.Connected)
                                    {
                                        numOfConnected++;
                                    }
                                    else if (tr == TestResult.Middle)
                                    {
                                        numOfMiddle++;
                                    }
                                }

                                // A direction reads linked when every reading is Connected or
                                // Middle. For example, 8 Connected and 2 Middle of 10 is linked,
                                // while 9 Connected and 1 Disconnected is not.
                                isPortTwoWayConnected = (numOfMiddle + numOfConnected) == max;
                                // A linked direction with at least one Middle reading sets the
                                // true flag passed to ConnectToSwitchPort.
                                isWay2True = isPortTwoWayConnected && (numOfMiddle > 0);

                                // In fast mode a Middle reading marks the panel PoE-suspected,
                                // switches to 10 readings, records the pair, and leaves the j
                                // loop; scanAgain then leaves the i loop and starts the second
                                // pass.
                                if (isPoeEffectDetected && isWay2True)
                                {
                                    scanAgain = true;
                                    panel.IsPoeSuspected = true;
                                    firstPoeP2P = false;
                                    max = RECHECK_WO_SEC;
                                    middleMax = 1;
                                    result = new TestResult[max];
                                    prevPoeEffectPort1 = i;
                                    prevPoeEffectPort2 = j;
                                    isPoeEffectDetected = false;
                                    break;

                                }
                            }
                            else
                            {
                                m_ccPortDisconnectCount[panel.Number]++;
                                CheckPanelFailure(panel);
                            }


                            // The reverse direction is tested only in filtered mode; fast mode
                            // copies the forward result.
                            if (!isPoeEffectDetected) // In PoE detection We not care anout port2 -> port1
                            {
                                if (m_scanner.HardwareState.testP2P(panel.Type, panel.Number, j, i, middleMax, max, result)) 
                                {
                                    foreach (Scanner.Hardware.TestResult tr in result)
                                    {
                                        if (tr == TestResult.Connected)
                                        {
                                            numOfConnectedAfterSwitch++;
                                        }
                                        else if (tr == TestResult.Middle)
                                        {
                                            numOfMiddleAfterSwitch++;
                                        }
                                    }
                                }
                                else
                                {
                                    m_ccPortDisconnectCount[panel.Number]++;
                                    CheckPanelFailure(panel);
                                }
                                isPortTwoWayConnectedAfterSwitch = (numOfMiddleAfterSwitch + numOfConnectedAfterSwitch) == max;
                                isWay2TrueAfterSwitch = isPortTwoWayConnectedAfterSwitch && (numOfMiddleAfterSwitch > 0);

                            }
                            else
                            {
                                // In fast mode both directions share the single forward result.
                                isPortTwoWayConnectedAfterSwitch = isPortTwoWayConnected;
                                isWay2TrueAfterSwitch = isWay2True;
                            }
                            // command the port's switches and inform other function about the results
                            if (isPortTwoWayConnected)
                            {
                                // A Middle reading in either direction makes both recorded links
                                // use the true flag.
                                if (isWay2True || isWay2TrueAfterSwitch)
                                {
                                    
                                    port1.Switch.ConnectToSwitchPort(port2.Switch, true, true);
                                    
                                }
                                else
                                {
                                    port1.Switch.ConnectToSwitchPort(port2.Switch, false, true);
                                }
                                Log.Instance.WriteLine("ConnectToSwitchPort :" + (port1.Number + 1).ToString() + " -> " + (port2.Number + 1).ToString() + " , " + (isWay2True || isWay2TrueAfterSwitch).ToString() + ", Connected: " + numOfConnected + ", Middle:" + numOfMiddle, Log.Severity.Trace);
                            }
                            else
                            {
                                port1.Switch.DisconnectFromSwitchPort(port2.Switch, true);
                            }

                            // The reverse link is recorded or removed independently, so one-way
                            // links are possible.
                            if (isPortTwoWayConnectedAfterSwitch)
                            {
                                if (isWay2True || isWay2TrueAfterSwitch)
                                {
                                    
                                    port2.Switch.ConnectToSwitchPort(port1.Switch, true, true);
                                    
                                }
                                else
                                {
                                    port2.Switch.ConnectToSwitchPort(port1.Switch, false, true);
                                }
                                Log.Instance.WriteLine("ConnectToSwitchPort :" + (port2.Number + 1).ToString() + " -> " + (port1.Number + 1).ToString() + " , " + (isWay2True || isWay2TrueAfterSwitch).ToString() + ", Connected: " + numOfConnectedAfterSwitch + ", Middle:" + numOfMiddleAfterSwitch, Log.Severity.Trace);
                            }
                            else
                            {
                                port2.Switch.DisconnectFromSwitchPort(port1.Switch, true);
                            }

                            // In filtered mode, once port1's switch links to 3 or more ports, the
                            // remaining j values for this port1 are not tested.
                            if (port1.Switch.ConnectedToPortsCount >= 3)// there is no reason for futher scan
                            {
                                if (!isPoeEffectDetected)
                                {
                                    break;
                                }
                                // here p2p ended but we are not in stage 2 of retry so we need to cut short
                                // do a heavy download - maybe save state of port1 results (but for now it will be three times of P2P)
                                // p2p again from port1 untill its confirmed (we can save to save at leat one)

                            }

                            // Any one-way result or Middle reading counts as evidence against
                            // clearing PoE suspicion.
                            if ((isPortTwoWayConnected != isPortTwoWayConnectedAfterSwitch) || isWay2True || isWay2TrueAfterSwitch)
                            {
                                firstPoeP2P = false;
                            }
                        } // one loop per port pairs
                    } // two loops per checked ports

                    if (scanAgain)
                    {
                        break;
                    }

                } // do both (poe first test and) two way p2p tests

                // Without a detected PoE effect, the first pass is the only one.
                if(!scanAgain)
                    break;
                
            } // for retry stage


            // Only the CC side is selected by P2P tests, so only it is closed.
            m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);
            // Marks the panel as P2P-scanned once both passes are done.
            panel.SetP2PScanned();
            // play safe here
            if (firstPoeP2P && panel.IsPoeSuspected)
            {
                // A panel that was already PoE-suspected, and whose scan produced no Middle
                // reading and no one-way result, loses its suspicion.
                panel.IsPoeSuspected = false;
            }
        }

        /// <summary>
        /// Resistor-tests the outlet of each port the subclass selects and updates the outlet
        /// status. PP panels use the PP outlet test; CC panels use the combined switch and outlet
        /// test. A failed test raises the side's counter and skips the port.
        /// </summary>
        private void ScanOutletsOfPanel(Panel panel)
        {
            if (panel == null || !panel.SupportsOutletScan() || !IsOutletScan(panel))
            {
                return;
            }

            Log.Instance.WriteLine(
                    string.Format(":{0}\tOutlet scan of {1} {2} started",
                        DateTime.Now.Millisecond, panel.Type, panel.Number+1), Log.Severity.Profile);
            
            // Records whether any port was tested, so that the side is closed only after hardware
            // use.
            bool selectPanel = false;
            for (byte i = 0; i < panel.NumOfPorts; i++)
            {
                Port port = panel.GetPort(i);
                if (!IsPortOutletScan(port))
                {
                    continue;
                }

                bool forceSendReport = false;

                // The flag is cleared on every scanned switch-scan port, whether or not its test
                // succeeds.
                if (port is PatchCordSwitchScanSupportPort)
                {
                    ((PatchCordSwitchScanSupportPort)port).ScanPortEvenIfFoundPC = false;
                }



                IOutletPort outletPort = (IOutletPort)panel.GetPort(i);
                // Keeps this default only when the test fails, and the port is skipped in that
                // case.
                TestResult result = TestResult.NoDeviceNoSwitchDetected;

                selectPanel = true;
                bool ret = false;
                // PP outlets use the scan flag true; CC outlets pass the panel's PoE mode with
                // both resistor test modes.
                if (panel.Type == ScannerPortType.PP)
                {
                    ret = m_scanner.HardwareState.testOutlet(panel.Type, panel.Number, i,
                     TestMode.OutletResistorTest, panel.GetPoeMode(), true, out result);
                }
                else
                {
                    
                    // The CC test runs the switch test and the outlet test in one call and returns
                    // a single result.
                    ret = m_scanner.HardwareState.testCCOutlet(panel.Number, i,
                     TestMode.SwitchResistorTest, TestMode.OutletResistorTest, panel.GetPoeMode(), out result);
                   
                }

                // The failure path may throw through RetryHW once the counter reaches 4.
                if (!ret)
                {
                    if (panel.Type == ScannerPortType.PP)
                    {
                        m_ppPortDisconnectCount++;
                    }
                    else
                    {
                        m_ccPortDisconnectCount[panel.Number]++;
                    }
                    CheckPanelFailure(panel);
                    continue;
                }
                // The force-report flags are one-shot: they are consumed here, so only the first
                // successful scan after a cord deletion forces the report.
                if ((port is PatchCordSwitchScanSupportPort) && ((PatchCordSwitchScanSupportPort)port).ForceSendReportAfterDeletePC == true)
                {
                    forceSendReport = true;
                    ((PatchCordSwitchScanSupportPort)port).ForceSendReportAfterDeletePC = false;
                }
                
                if ((port is PatchCordOutletScanSupportPort) && ((PatchCordOutletScanSupportPort)port).ForceSendReportAfterDeletePC == true)

                {
                    forceSendReport = true;
                    ((PatchCordOutletScanSupportPort)port).ForceSendReportAfterDeletePC = false;
                }

                // The force flag makes the outlet send its report even when the status may be
                // unchanged.
                outletPort.Outlet.SetStatus(result, true, forceSendReport);


            }

            // Closing is skipped when no port was eligible.
            if (selectPanel)
            {
                if (panel.Type == ScannerPortType.PP)
                {
                    m_scanner.HardwareState.selectPpPort(CLOSE_PANEL_PORT);
                }
                else
                {
                    m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);
                }
            }
            // The timestamp is keyed by panel number only, so PP and CC panels with the same
            // number share an entry.
            if (this.m_refreshOutlets)
            {
                m_outletScanTimestamp[panel.Number] = DateTime.Now;
            }
            Log.Instance.WriteLine(
                string.Format(":{0}\tOutlet scan of {1} {2} done",
                    DateTime.Now.Millisecond, panel.Type, panel.Number + 1), Log.Severity.Profile);
        }

        /// <summary>
        /// Rescans PP outlets that have not been scanned for 30 seconds. It runs only with both
        /// m_refreshOutlets and m_includeNewPCScan, and only for panel numbers that already have a
        /// timestamp.
        /// </summary>
        private void ScanAllPpOutlets()
        {
            // Both flags are required; either one alone leaves outlet rescans to the normal
            // per-panel scan.
            if (!m_refreshOutlets || !m_includeNewPCScan)
            {
                return;
            }

            for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
            {
                // Panels never scanned with timestamps recorded are never picked up here.
                if (m_outletScanTimestamp.ContainsKey(i))
                {
                    TimeSpan timeFromLastScan = DateTime.Now.Subtract(m_outletScanTimestamp[i]);
                    // For example, a panel last scanned 31 seconds ago is rescanned, and one
                    // scanned 29 seconds ago is not.
                    if (timeFromLastScan.TotalSeconds >= RECHECK_OUTLET_SEC)
                    {
                        Panel ppPanel = m_scanner.GetPanel(ScannerPortType.PP, (byte)i);
                        if (ppPanel != null)
                        {
                            bool isNew;
                            // The panel is re-checked through GetAndCheckPanel; a known model that
                            // now fails the check is not scanned.
                            ppPanel = GetAndCheckPanel(ScannerPortType.PP, (byte)i, out isNew);

                            if (ppPanel != null)
                            {
                                ScanOutletsOfPanel(ppPanel);
                            }
                        }
                    }
                }                
            }
        }

        
        /// <summary>
        /// Tests the work order's pair with the opposite of the ordered state as the prior. A
        /// connect order that now reads connected is connected in the model. A disconnect order
        /// that reads disconnected starts the delay timer and then goes through the fiber, copper
        /// or timed removal path. Both sides are closed at the end.
        /// </summary>
        private void DetectCurrentWorkOrder(Panel ppPanel, Panel ccPanel)
        {
            if (ppPanel == null || ccPanel == null || m_scanner.PatchCordWorkOrder == null)
            {
                return;
            }
            if (!ppPanel.SupportsPatchCordScan() || !ccPanel.SupportsPatchCordScan())
            {
                return;
            }

            bool isConnected;
            // A connect order uses prior false and a disconnect order prior true, so the
            // first-reading shortcut fires only when the cord is still in its old state.
            if (IsPatchCordConnected(m_scanner.PatchCordWorkOrder.PpPort, m_scanner.PatchCordWorkOrder.CcPort,
                    !m_scanner.PatchCordWorkOrder.IsConnect, out isConnected))
            {
                // The ports are fetched from the given panels by the work order's port numbers.
                if (isConnected && m_scanner.PatchCordWorkOrder.IsConnect)
                {
                    PatchCord.Connect(m_scanner, 
                        (PatchCordSupportPort)ppPanel.GetPort(m_scanner.PatchCordWorkOrder.PpPortNumber),
                        (PatchCordSupportPort)ccPanel.GetPort(m_scanner.PatchCordWorkOrder.CcPortNumber),
                        true);
                }
                else if (!isConnected && !m_scanner.PatchCordWorkOrder.IsConnect)
                {
                    // The timer starts on the first detection only, so the delay counts from the
                    // first time the cord was seen removed.
                    if (!m_woWasDisconnected)
                    {
                        m_woWasDisconnected = true;
                        m_timeWoDisconnected = DateTime.Now;
                    }
                    
                    // this only tells us the patchcord physical connection state. not contact state!
                    PatchCordSupportPort ppPort = (PatchCordSupportPort)ppPanel.GetPort(m_scanner.PatchCordWorkOrder.PpPortNumber);
                    // Together with the PP port it identifies the cord the model still holds
                    // between the two work-order ports.
                    PatchCordSupportPort ccPort = (PatchCordSupportPort)ccPanel.GetPort(m_scanner.PatchCordWorkOrder.CcPortNumber);
                    // A null result means the model already has no cord between these ports, so
                    // there is nothing to remove.
                    PatchCord patchcord = ppPort.GetConnectedPatchCordToPort(ccPort);
                    // Removal logic runs only while the model still shows the cord connected.
                    if (patchcord != null && patchcord.IsConnected)
                    {
                        // Port-use panels without outlet scan take the fiber path, which waits for
                        // both connectors to clear.
                        if (!ppPanel.SupportsOutletScan() && ppPanel.SupportsPatchCordScan() && ppPanel.SupportsPortUseScan())
                        {
                            UpdateFiberWO(ppPanel, ccPanel, patchcord);
                        }
                        else if ((ppPanel.SupportsOutletScan() && ppPanel.SupportsPatchCordScan() && ppPanel.SupportsPortUseScan()) ||
                            (ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan()) )
                        {
                            UpdateCopperWO(ppPanel, ccPanel, patchcord); // check two way activate leds for copper
                        }
                        else if (DateTime.Now.Subtract(m_timeWoDisconnected).TotalMilliseconds > m_scanner.DisconnectionWOLedDelay)
                        {
                            // Panels without port use cannot confirm removal, so the cord is
                            // dropped only after DisconnectionWOLedDelay milliseconds have passed
                            // since the first detection.
                            patchcord.PpPort.DisconnectAllPatchCords(true);
                            patchcord.CcPort.DisconnectAllPatchCords(true);
                            m_woWasDisconnected = false;
                        }
                    }
                }
            }
            // After a detection the timestamp becomes now; HandleWorkOrder compares it with
            // RECHECK_WO_SEC to space out checks.
            if (m_scanner.PatchCordWorkOrder == null)
            {
                m_workOrderTimestamp = DateTime.MinValue;
            }
            else
            {
                m_workOrderTimestamp = DateTime.Now;
            }
            // Both sides are closed after the patch-cord tests.
            m_scanner.HardwareState.selectPpPort(CLOSE_PANEL_PORT);
            m_scanner.HardwareState.selectCcPort(CLOSE_PANEL_PORT);
        }

        /// <summary>
        /// Completes a copper disconnect work order. Each side with port-use support gets a
        /// port-use rescan, and a cleared connector counts that side finished and turns its LED
        /// off. The cord is removed when both sides finished or when the delay since first
        /// detection has passed.
        /// </summary>
        private void UpdateCopperWO(Panel ppPanel, Panel ccPanel, PatchCord patchcord)
        {
            int woFinished = 0;
            // Only sides with outlet, patch-cord and port-use support can count as finished. With
            // only one such side, woFinished never reaches 2, so completion waits for the delay.
            if (ppPanel.SupportsOutletScan() && ppPanel.SupportsPatchCordScan() && ppPanel.SupportsPortUseScan())
            {
                PatchCordOutletScanPortUseSupportPort tmpPpPort = (PatchCordOutletScanPortUseSupportPort)ppPanel.GetPort(m_scanner.PatchCordWorkOrder.PpPortNumber);
                ScanPortUseOfPorts(ppPanel);
                if (!tmpPpPort.PortConnector.IsConnected)
                {
                    woFinished++;
                    tmpPpPort.SetPortLed(false, true);
                    PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ppPanel);
                }
            }
            if (ccPanel.SupportsOutletScan() && ccPanel.SupportsPatchCordScan() && ccPanel.SupportsPortUseScan())
            {
                PatchCordSwitchScanPortUseSupportPort tmpCcPort = (PatchCordSwitchScanPortUseSupportPort)ccPanel.GetPort(m_scanner.PatchCordWorkOrder.CcPortNumber);
                ScanPortUseOfPorts(ccPanel);
                if (!tmpCcPort.PortConnector.IsConnected)
                {
                    woFinished++;
                    tmpCcPort.SetPortLed(false, true);
                    PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ccPanel);
                   
                }
            }
            // Completion removes the cord through the copper G2 handler, clears the tracking flag,
            // turns off both port LEDs and shows the closed message on both panels.
            if (woFinished == 2 || DateTime.Now.Subtract(m_timeWoDisconnected).TotalMilliseconds > m_scanner.DisconnectionWOLedDelay)
            {
                Port ccPort = ccPanel.GetPort(m_scanner.PatchCordWorkOrder.CcPortNumber);
                Port ppPort = ppPanel.GetPort(m_scanner.PatchCordWorkOrder.PpPortNumber);
                List<PatchCord> disconnectedCopperG2PC = new List<PatchCord>();
                disconnectedCopperG2PC.Add(patchcord);
                DisconnectCopperG2PC(disconnectedCopperG2PC);
                m_woWasDisconnected = false;
                ccPort.SetPortLed(false, true);
                ppPort.SetPortLed(false, true);
                PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ccPanel);
                PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ppPanel);
                
            }
        }

        /// <summary>
        /// Fiber version of UpdateCopperWO. Both sides always have port use, so both are rescanned
        /// and checked, and completion goes through DisconnectFiberPC, which runs its induction
        /// tests before removing the cord.
        /// </summary>
        private void UpdateFiberWO(Panel ppPanel, Panel ccPanel, PatchCord patchcord)
        {
            PatchCordPortUseSupportPort tmpPpPort = (PatchCordPortUseSupportPort)ppPanel.GetPort(m_scanner.PatchCordWorkOrder.PpPortNumber);
            PatchCordPortUseSupportPort tmpCcPort = (PatchCordPortUseSupportPort)ccPanel.GetPort(m_scanner.PatchCordWorkOrder.CcPortNumber);
            int woFinished = 0;
            // Both rescans run before either connector is read, so the two checks see fresh
            // values.
            ScanPortUseOfPorts(ppPanel);
            ScanPortUseOfPorts(ccPanel);
            if (!tmpPpPort.PortConnector.IsConnected)
            {
                woFinished++;
                tmpPpPort.SetPortLed(false, true);
                PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ppPanel);
            }
            if (!tmpCcPort.PortConnector.IsConnected)
            {
                woFinished++;
                tmpCcPort.SetPortLed(false, true);
                PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ccPanel);
            }
            // For example, if only the PP connector has cleared, woFinished is 1 and the cord
            // stays until DisconnectionWOLedDelay has passed since first detection.
            if (woFinished == 2 || DateTime.Now.Subtract(m_timeWoDisconnected).TotalMilliseconds > m_scanner.DisconnectionWOLedDelay)
            {
                List<PatchCord> disconnectedFiberPC = new List<PatchCord>();
                disconnectedFiberPC.Add(patchcord);
                DisconnectFiberPC(disconnectedFiberPC);
                m_woWasDisconnected = false;
                tmpCcPort.SetPortLed(false, true);
                tmpPpPort.SetPortLed(false, true);
                PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ccPanel);
                PanelLCDController.Instance.ShowInfo(PanelLCDController.ScanEvent.PatchCordWoClosed, ppPanel);
            }
        }

        /// <summary>
        /// Adds estimated milliseconds for connected PP panels from currentPpPanel to the last one,
        /// converts them to whole minutes (at least 1 when not 0), and reports the result only when
        /// it is the first estimate or lower than the previous one. For example, one 24-port copper
        /// PP with outlet scan and one 24-port copper CC gives 50 + 450 + 50 + 11520 = 12070 ms,
        /// which becomes 0 minutes and is raised to 1.
        /// </summary>
        private void EstimateRemainingTime(byte currentPpPanel)
        {
            if (!m_estimateScanTime)
            {
                m_remainingTime = -1;
                return;
            }
            // Kept so that only a first or a lower estimate is sent; the estimate shown can only
            // go down within a cycle.
            int oldRemainingTime = m_remainingTime;
            // Panels before currentPpPanel are already scanned and add no cost.
            for (byte i = currentPpPanel; i < ScannerProxy.NUMBER_OF_PANELS; i++)
            {
                Panel ppPanel = m_scanner.GetPanel(ScannerPortType.PP, i);
                // Each connected PP panel adds one panel selection.
                if (ppPanel != null && ppPanel.IsConnected)
                {
                    //SELECT_PANEL
                    m_remainingTime += SELECT_PANEL_MSEC;
                    //TestPortUse
                    if (IsOutletScan(ppPanel) && ppPanel.SupportsOutletScan())
                    {
                        m_remainingTime += COPPER_PANEL_OUTLETS_SCAN_MSEC;
                    }
                    if (IsPCScanForPanel(ppPanel) && ppPanel.SupportsPatchCordScan())
                    {
                        if (ppPanel.SupportsPortUseScanType2())
                        {
                            m_remainingTime += FIBER_PANEL_TYPE_2_PORT_USE_SCAN_MSEC;
                        }
                        for (byte j = 0; j < ScannerProxy.NUMBER_OF_PANELS; j++)
                        {
                            Panel ccPanel = m_scanner.GetPanel(ScannerPortType.CC, j);
                            if (ccPanel != null && ccPanel.IsConnected && IsPCScanForPanel(ccPanel) && ccPanel.SupportsPatchCordScan())
                            {
                                m_remainingTime += SELECT_PANEL_MSEC;
                                if (!ccPanel.IsFiber && !ppPanel.IsFiber)
                                {
                                    // A copper pair costs one CHECK_PC_MSEC per PP × CC port pair.
                                    m_remainingTime += ccPanel.NumOfPorts * ppPanel.NumOfPorts * CHECK_PC_MSEC;
                                }
                                else if (ccPanel.IsFiber && ppPanel.IsFiber)
                                {
                                    // A fiber CC panel with an unmapped list is charged only for
                                    // its unmapped ports × the PP ports.
                                    if (m_unmappedCcPanelsPorts.ContainsKey(j))
                                    {
                                        m_remainingTime += m_unmappedCcPanelsPorts[j].Count * ppPanel.NumOfPorts * CHECK_PC_MSEC;
                                    }
                                    else
                                    {
                                        // Without a list, a full port-use scan plus all port pairs
                                        // is charged.
                                        m_remainingTime += FIBER_PANEL_TYPE_2_PORT_USE_SCAN_MSEC + ppPanel.NumOfPorts * ccPanel.NumOfPorts * CHECK_PC_MSEC;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Integer division truncates, so any total under 60000 ms becomes 0 and is then raised
            // to 1 minute.
            if (m_remainingTime != 0)
            {
                m_remainingTime = m_remainingTime / 60000; // min
                if (m_remainingTime == 0)
                {
                    m_remainingTime = 1;
                }
            }
            // A higher estimate does not update the displayed state.
            if (oldRemainingTime == -1 || m_remainingTime < oldRemainingTime)
            {
                m_scanner.UpdateScanningState(ScanStateParams.Instance.State, m_remainingTime);
            }

        }
        
        /// <summary>
        /// For interconnect scanners: checks each PP panel and then each CC panel, scans outlets,
        /// and scans port use of activated panels. Configuration commands are handled after every
        /// panel, even when a panel's scan threw.
        /// </summary>
        private void InterConnectScanCycle()
        {
            // The estimate here is a fixed 500 ms per panel position on both sides; with the
            // minimum of 1 minute it is sent once at the start.
            if (m_estimateScanTime)
            {
                // SCAN_SWITCHES is the longest scan currently
                m_remainingTime = 500 * ScannerProxy.NUMBER_OF_PANELS * 2 / 60000; //min
                m_scanner.UpdateScanningState(ScanStateParams.Instance.State, (m_remainingTime == 0) ? 1 : m_remainingTime);
            }
            
            // Iterates every ScannerPortType value from PP to CC in numeric order.
            for(ScannerPortType type = ScannerPortType.PP;type<=ScannerPortType.CC;type++)
                for (byte k = 0; k < ScannerProxy.NUMBER_OF_PANELS; k++)
                {
                    bool isNew = false;
                    try
                    {
                        Panel tmpPanel = GetAndCheckPanel(type, k, out isNew);

                        // A null panel is passed on as is; ScanOutletsOfPanel returns at once for
                        // it.
                        ScanOutletsOfPanel(tmpPanel); // will not run if devices not supported or disable peration                    
                        if (tmpPanel != null && tmpPanel.IsActivated)
                        {
                            ScanPortUseOfPorts(tmpPanel);
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (PPException) { }
                    catch (CCException) { }
                    // Runs outside the try block, so it follows every panel, whether or not a
                    // panel exception was caught.
                    m_scanner.HandleConfigCommands();
                }
        }
        
        #region ScanCycle

        /// <summary>
        /// Full cycle: initialize, report −1 when no estimate is wanted, run the cycle for the
        /// scanner type, sleep, then null the per-cycle collections; InitializeScan recreates them
        /// on the next call.
        /// </summary>
        public override void ScanCycle(ScannerProxy scanner)
        {
            // Must come first; every scan method below relies on the collections created here.
            InitializeScan(scanner);
   
            if (!m_estimateScanTime)
            {
                m_scanner.UpdateScanningState(ScanStateParams.Instance.State, -1);
            }

            // The scanner type chosen here decides between the interconnect cycle and the PP-by-PP
            // cross-connect cycle.
            if (scanner.ScannerType == ConnectType.InterConnect)
            {
                InterConnectScanCycle();
            }
            else
            {
                CrossConnectScanCycle();
            }
            // Sleep is inherited; the collections are still present while it runs.
            Sleep();

            // Free
            m_ccPortDisconnectCount = null;
            // After this point, any per-cycle method used outside ScanCycle would find null
            // collections.
            m_unmappedCcPanelsPorts = null;
            _connectedCcPanels = null;
            _connectedPpPanels = null;
            m_unmappedPpPorts = null;
            m_switchScannedCc = null;
            GC.Collect();
        }
        #endregion ScanCycle

		/// <summary>
		/// Null or deactivated panels are skipped.
		/// </summary>
		public override bool SkipPanelScan(Panel panel)
		{
			return panel == null || !panel.IsActivated;
		}

        /// <summary>
        /// Optionally probes unknown panels first (CC, then PP). Then for each PP panel it updates
        /// the estimate, handles configuration commands and the work order, and runs the PP scans.
        /// A second loop checks each CC panel and scans its outlets and port use.
        /// </summary>
        private void CrossConnectScanCycle()
        {
            // In new-panel mode every unknown panel number is probed first, so the PP loop's
            // ScanPCOfPpPanel finds CC panels already created and cached.
            if (m_includeNewPanelScan)
            {
                CheckAllPanelsOfType(ScannerPortType.CC, true);
                CheckAllPanelsOfType(ScannerPortType.PP, true);
            }
            // Work orders are handled once per PP panel position, so a new order is picked up
            // between PP panels.
            for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
            {
                EstimateRemainingTime(i);
                // Captured before the configuration commands run, so HandleWorkOrder can tell that
                // an order arrived during them and test it at once.
                bool isOldWO = (m_scanner.PatchCordWorkOrder != null);
                m_scanner.HandleConfigCommands();
                HandleWorkOrder(isOldWO);

                try
                {
                    bool isNew = false;
                    // The LCD timer is serviced for any panel that exists, including panels that
                    // are skipped right after.
                    Panel ppPanel = GetAndCheckPanel(ScannerPortType.PP, i, out isNew);
                    
                    if (ppPanel != null)
                        ppPanel.CheckLcdTimer();
                    
                    if (this.SkipPanelScan(ppPanel))
                    {
                        continue;
                    }

                    // Patch-cord panels get port use (only when interconnect), then the cord scan,
                    // then their outlets, and then due rescans of other PP panels' outlets.
                    if (ppPanel.SupportsPatchCordScan())
                    {
                        if (ppPanel.ConnectType == ConnectType.InterConnect)
                        {
                            ScanPortUseOfPorts(ppPanel);
                        }
                        ScanPCOfPpPanel(ppPanel, isNew);
                        ScanOutletsOfPanel(ppPanel);
                        // Because this runs after each PP panel, a due PP panel's outlets may be
                        // rescanned in the middle of the loop.
                        ScanAllPpOutlets();
                    }
                    else if (ppPanel.IsContact)
                    {
                        ScanPortUseOfPorts(ppPanel);
                    }
                }
                catch (ThreadAbortException)
                {
                    ;
                }
                catch (PPException)
                {
                    ;
                }
            }

            // The CC pass runs after all PP panels, so CC outlets and port use reflect any cords
            // found above.
            for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
            {
                try
                {
                    bool isNew;
                    Panel ccPanel = GetAndCheckPanel(ScannerPortType.CC, i, out isNew);

					if(ccPanel == null)
					{
						continue;
					}
					
					ccPanel.CheckLcdTimer();

                    // CC outlets are scanned only on panels that support patch-cord scanning.
                    if (ccPanel.SupportsPatchCordScan())
                    {
                        ScanOutletsOfPanel(ccPanel);
                    }
                    // Port use is scanned for every activated CC panel, including those without
                    // patch-cord support.
                    if (!this.SkipPanelScan(ccPanel))
                    {
                        ScanPortUseOfPorts(ccPanel);
                    }
                }
                catch (ThreadAbortException)
                {
                    ;
                }
                catch (CCException)
                {
                    ;
                }
            }

        }

        /// <summary>
        /// Tests the work order's own pair when the order is new or its last check is older than
        /// RECHECK_WO_SEC, independently of which PP panel the loop is on. Panel exceptions are
        /// swallowed.
        /// </summary>
        private void HandleWorkOrder(bool isOldWO)
        {
            // A new order resets the timestamp to MinValue, so that its first check is not delayed
            // by an older one.
            if (m_scanner.PatchCordWorkOrder != null && !isOldWO)
            {
                m_workOrderTimestamp = DateTime.MinValue;
            }

            // Does nothing when there is no current work order.
            if (m_scanner.PatchCordWorkOrder != null)
            {
                TimeSpan timeFromPreviosWoTestSec = DateTime.Now.Subtract(m_workOrderTimestamp);
                if (timeFromPreviosWoTestSec.Seconds > RECHECK_WO_SEC)
                {
                    try
                    {
                        bool isNew;
                        // Both panels pass through GetAndCheckPanel, so a missing panel gives null
                        // and skips the detection.
                        Panel ppPanel = GetAndCheckPanel(ScannerPortType.PP, m_scanner.PatchCordWorkOrder.PpPanelNumber, out isNew);
                        Panel ccPanel = GetAndCheckPanel(ScannerPortType.CC, m_scanner.PatchCordWorkOrder.CcPanelNumber, out isNew);

                        // Detection needs both panels; DetectCurrentWorkOrder updates
                        // m_workOrderTimestamp when it runs.
                        if (ppPanel != null && ccPanel != null)
                        {
                            DetectCurrentWorkOrder(ppPanel, ccPanel);
                        }

                    }
                    catch (ThreadAbortException)
                    {
                        ;
                    }
                    catch (CCException)
                    {
                        ;
                    }
                    catch (PPException)
                    {
                        ;
                    }
                }
            }
        }



    }
}
