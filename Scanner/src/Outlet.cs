/*
 * Tracks one scanned outlet port. It turns each hardware test result into an outlet status,
 * adjusts that status when PoE is in play, watches how often the status flips so it can mark the
 * outlet unstable or stable again, and pushes reports to the scanner. SetStatus is the entry point
 * for each scan cycle: it calls SetTestResult, which maps the result and runs ApplyPoeFilter, then
 * it updates the stability window and decides whether to report. While the outlet is unstable,
 * Report sends Unstable in place of the real status. SetPoe and Reset restart the stability
 * window.
 */
using System;
using System.Collections.Generic;
using Scanner.Hardware;
using Scanner.WebService;
using Scanner.Console;

namespace Scanner
{
    public class Outlet
    {
        protected Port m_port;
        private OutletStatus m_status;
        internal bool IsUnstable
        {
            get
            {
                return m_isUnstable;
            }
        }
        protected bool m_isEnabled;
        protected PoeMode m_poe;
        /// <summary>
        /// Scan cycle at which the current stability window began. -1 means there is no window yet,
        /// and the next SetStatus starts one.
        /// </summary>
        protected int m_startCounterCycleNum = -1;
        /// <summary>
        /// Counts only status changes that follow a change in the previous call, not every change.
        /// </summary>
        protected int m_changesCounter;
        protected bool m_wasChangeInPrevCycle;
        /// <summary>
        /// Set to true whenever Status is assigned Unstable. Only SetStatus, SetPoe or Reset clear
        /// it.
        /// </summary>
        private bool m_isUnstable;

        public Byte PortNum
        {
            get { return m_port.Number; }
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                // Only a change from disabled to enabled restarts the stability window; any other
                // assignment just stores the value.
                if (!this.m_isEnabled)
                    if (value)
                    {
                        this.m_startCounterCycleNum = -1;
                        this.m_changesCounter = 0;
                    }
                this.m_isEnabled = value;
            }
        }

        public PoeMode Poe
        {
            get { return m_poe; }
        }

        public Outlet(Port port, bool report)
        {
            this.m_port = port;
            // isNew true marks this as the first report for this outlet.
            if (report) Report(true, true);
        }

        public virtual void Report(bool isNew, bool isNewStatus)
        {
            // While the outlet is unstable, the real status is hidden and Unstable is sent
            // instead.
            m_port.panel.Scanner.Push(new OutletReport(m_port.panel.Type, m_port.panel.Number, m_port.Number, m_isUnstable ? OutletStatus.Unstable : Status, isNew, isNewStatus));
        }

        public virtual OutletStatus Status
        {
            get { return m_status; }
            set { m_status = value; if (m_status == OutletStatus.Unstable) m_isUnstable = true; }
        }

        protected void SetTestResult(TestResult result)
        {
            OutletStatus oldStatus = this.m_status;
            switch (result)
            {
                case TestResult.Open:
                    this.Status = OutletStatus.Open;
                    break;
                case TestResult.NoDeviceNoSwitchDetected:
                    this.Status = OutletStatus.Open;
                    break;
                case TestResult.Outlet:
                    this.Status = OutletStatus.Outlet;
                    break;
                case TestResult.DeviceOrSwitch:
                    this.Status = OutletStatus.DeviceOrSwitch;
                    break;
                case TestResult.DeviceAndSwitch:
                    this.Status = OutletStatus.DeviceAndSwitch;
                    break;
                // An unmapped result leaves the status Undefined and skips the PoE filter and the
                // logging; SetStatus then returns false.
                default:
                    this.Status = OutletStatus.Undefined;
                    return;
            }
            this.ApplyPoeFilter(oldStatus);
            if (this.Status != oldStatus)
            {
                if (!m_isUnstable)
                    Log.Instance.WriteLine(String.Format("{0} {1}:{2} Outlet status: {3}", m_port.panel.Type, m_port.panel.Number + 1, m_port.Number + 1, this.Status), Log.Severity.Trace);
            }
        }

        private void ApplyPoeFilter(OutletStatus oldStatus)
        {
            if (this.Status != OutletStatus.Undefined)
            {
                PatchCordOutletScanSupportPort pcOutlet;
                bool isPoeEnabled = false;
                // PoE counts as active if this outlet has a non-default mode, if the panel
                // suspects PoE, or if any patch cord connected to a patch-cord outlet leads to a
                // switch with a non-default mode.
                if (m_poe != PoeMode.Default || m_port.panel.IsPoeSuspected)
                    isPoeEnabled = true;
                else if (m_port is PatchCordOutletScanSupportPort)
                {
                    pcOutlet = m_port as PatchCordOutletScanSupportPort;
                    if (pcOutlet.ConnectedPatchCordsNum > 0)
                    {
                        IEnumerator<PatchCord> enu = pcOutlet.GetConnectedPatchCordsEnumerator();
                        while (enu.MoveNext())
                        {
                            PatchCordSwitchScanSupportPort pcSwitch = enu.Current.CcPort as PatchCordSwitchScanSupportPort;
                            if (pcSwitch.Switch.Poe != PoeMode.Default || m_port.panel.IsPoeSuspected)
                            {
                                isPoeEnabled = true;
                                break;
                            }
                        }
                    }
                }

                if (isPoeEnabled)
                {
                    // With PoE active, an Outlet or Open reading is not taken at face value. It
                    // becomes DeviceOrSwitch, and a drop from DeviceAndSwitch must first be
                    // confirmed by repeated hardware tests.
                    if (Status == Scanner.WebService.OutletStatus.Outlet || Status == Scanner.WebService.OutletStatus.Open)
                    {
                        int successRetriesDown = 0;
                        if (oldStatus == OutletStatus.DeviceAndSwitch)
                        {
                            List<TestResult> results = new List<TestResult>();
                            for (int i = 0; i < m_port.panel.Scanner.OutletRetriesDown; i++)
                            {
                                TestResult hwTestResult;
                                if (m_port.panel.Type == ScannerPortType.PP)
                                    m_port.panel.Scanner.HardwareState.testOutlet(m_port.Type, m_port.panel.Number, m_port.Number, TestMode.OutletResistorTest, m_port.panel.GetPoeMode(), true, out hwTestResult);
                                else
                                    m_port.panel.Scanner.HardwareState.testCCOutlet(m_port.panel.Number, m_port.Number, TestMode.SwitchResistorTest, TestMode.OutletResistorTest, m_port.panel.GetPoeMode(), out hwTestResult);
                                results.Add(hwTestResult);
                                if (hwTestResult == TestResult.NoDeviceNoSwitchDetected || hwTestResult == TestResult.Open || hwTestResult == TestResult.Outlet)
                                    successRetriesDown++;
                            }
                            Log.Instance.WriteLine(String.Format("{0} {1}:{2} Outlet changed from FC to {3}. {4} retries from {5} are succeeded", m_port.panel.Type, m_port.panel.Number + 1, m_port.Number + 1, this.Status, successRetriesDown, m_port.panel.Scanner.OutletRetriesDown), Log.Severity.Trace);
                            // Example: with OutletRetriesDown 5 and OutletSuccessRetriesDown 3, if
                            // only 2 of the 5 retests read Open, NoDeviceNoSwitchDetected or
                            // Outlet, DeviceAndSwitch is kept and each retest is logged. With 3 or
                            // more, the status falls to DeviceOrSwitch.
                            if (successRetriesDown < m_port.panel.Scanner.OutletSuccessRetriesDown)
                            {
                                this.Status = oldStatus;
                                foreach (TestResult result in results) Log.Instance.WriteLine(String.Format("Retry# {0} - {1}", results.IndexOf(result) + 1, result), Log.Severity.Trace);
                                return;
                            }
                        }
                        this.Status = OutletStatus.DeviceOrSwitch;
                    }
                    else if (Status == Scanner.WebService.OutletStatus.DeviceOrSwitch || Status == Scanner.WebService.OutletStatus.DeviceAndSwitch)
                    {
                        // An outlet that was DeviceAndSwitch stays DeviceAndSwitch without
                        // retesting.
                        if (oldStatus == OutletStatus.DeviceAndSwitch)
                        {
                            this.Status = OutletStatus.DeviceAndSwitch;
                            return;
                        }
                        else
                        {
                            int successRetriesUp = 0;
                            for (int i = 0; i < m_port.panel.Scanner.OutletRetriesUp; i++)
                            {
                                TestResult hwTestResult;
                                if (m_port.panel.Type == ScannerPortType.PP)
                                    m_port.panel.Scanner.HardwareState.testOutlet(m_port.Type, m_port.panel.Number, m_port.Number, TestMode.OutletResistorTest, m_port.panel.GetPoeMode(), true, out hwTestResult);
                                else
                                    m_port.panel.Scanner.HardwareState.testCCOutlet(m_port.panel.Number, m_port.Number, TestMode.SwitchResistorTest, TestMode.OutletResistorTest, m_port.panel.GetPoeMode(), out hwTestResult);
                                if (hwTestResult == TestResult.DeviceOrSwitch || hwTestResult == TestResult.DeviceAndSwitch)
                                    successRetriesUp++;
                            }
                            // Moving up needs enough retests that read DeviceOrSwitch or
                            // DeviceAndSwitch. For example, with OutletRetriesUp 3 and
                            // OutletSuccessRetriesUp 2, two such readings give DeviceAndSwitch and
                            // one reading leaves DeviceOrSwitch.
                            if (successRetriesUp >= m_port.panel.Scanner.OutletSuccessRetriesUp)
                                this.Status = OutletStatus.DeviceAndSwitch;
                            else
                                this.Status = OutletStatus.DeviceOrSwitch;
                        }
                    }
                }
            }
        }

        public virtual bool SetStatus(TestResult hwStatus, bool report, bool forceReport)
        {
            // A forced report sends the status held before this result is applied.
            if (forceReport)
            {
                this.Report(false, true);
            }
            OutletStatus oldStatus = Status;
            this.SetTestResult(hwStatus);

            if (Status == OutletStatus.Undefined)
            {
                return false;
            }
            if (Status != oldStatus)
            {
                Log.Instance.WriteLine(String.Format("{0} {1}:{2} Outlet status: {3}", m_port.panel.Type, m_port.panel.Number + 1, m_port.Number + 1, this.Status), Log.Severity.Trace);
            }
            bool prevUnstableState = m_isUnstable;
            if (this.m_startCounterCycleNum == -1)
            {
                m_startCounterCycleNum = m_port.panel.Scanner.GetCurrentScanCycleNumber();
                m_changesCounter = 0;
            }
            else
            {
                int num = m_port.panel.Scanner.GetCurrentScanCycleNumber();
                int period = num - m_startCounterCycleNum;
                // Cycle numbers wrap at ScannerProxy.MAX_CYCLE_NUM. For example, a window that
                // started at 990 and is now at 10 gives a period of MAX_CYCLE_NUM - 980.
                if (period < 0)
                    period = ScannerProxy.MAX_CYCLE_NUM - m_startCounterCycleNum + num;                

                // Changes out of Unstable are not counted. A change counts only when the previous
                // call also had a change, so a single flip leaves the counter at zero.
                if (Status != oldStatus && oldStatus != OutletStatus.Unstable)
                {
                    Log.Instance.WriteLine("Outlet " + m_port.panel.Type + (m_port.panel.Number + 1) + ":" + (m_port.Number + 1) + " changed. cycle: " + period, Log.Severity.Trace);
                    if (m_wasChangeInPrevCycle)
                        m_changesCounter++;
                    else
                        m_wasChangeInPrevCycle = true;
                }
                else
                    m_wasChangeInPrevCycle = false;
                if (!m_isUnstable)
                {
                    // Five counted back-to-back changes within a window mark the outlet unstable
                    // and start a fresh window. A window that reaches 500 cycles without five
                    // changes just restarts.
                    if (m_changesCounter >= 5)
                    {
                        m_isUnstable = true;
                        m_startCounterCycleNum = num;
                        m_changesCounter = 0;
                    }
                    else if (period >= 500)
                    {
                        m_startCounterCycleNum = num;
                        m_changesCounter = 0;
                    }
                }
                // unstable
                else
                {
                    // An unstable outlet becomes stable only after a full window of at least 500
                    // cycles with no counted changes.
                    if (period >= 500)
                    {
                        if (m_changesCounter == 0)
                        {
                            m_isUnstable = false;
                            Log.Instance.WriteLine("Outlet " + m_port.panel.Type + (m_port.panel.Number + 1) + ":" + (m_port.Number + 1) + " is stable", Log.Severity.Trace);
                        }
                        m_startCounterCycleNum = num;
                        m_changesCounter = 0;
                    }
                }
            }
            // A report goes out only when the status changed and either the outlet is stable and
            // reporting was requested, or its stability has just flipped.
            if ((!m_isUnstable && report) || prevUnstableState != m_isUnstable)
                if (Status != oldStatus)
                    Report(false, true);
            return true;
        }

        public bool SetPoe(PoeMode poe)
        {
            if (poe == m_poe)
                return true;
            // The panel must accept the new mode; if it refuses, nothing changes and false is
            // returned.
            if (m_port.panel.UpdatePoeStatus(poe))
            {
                Log.Instance.WriteLine(String.Format("{0}{1}:{2} Outlet PoE set to: {3}", m_port.Type, m_port.panel.Number + 1, m_port.Number + 1, poe), Log.Severity.Trace);
                m_poe = poe;
                m_changesCounter = 0;
                m_startCounterCycleNum=-1;
                // When the panel's port with this number is a switch port, its switch connections
                // are cleared, and any mode other than TypeB flags a P2P scan.
                ISwitchPort port = m_port.panel.GetPort(m_port.Number) as ISwitchPort;
                if (port != null)
                {
                    port.Switch.ClearAllSwitchConnections();
                    if (poe != PoeMode.TypeB)
                        m_port.panel.IsP2PScanNeeded = true;
                }
                // Enabling PoE on an unstable outlet clears the instability and reruns the filter
                // against the current status. It then reports so that the real status, hidden
                // until now, is sent.
                if (m_poe != PoeMode.Default && this.IsUnstable)
                {
                    m_isUnstable = false;
                    ApplyPoeFilter(this.Status);
                    this.Report(false, true);
                }
                return true;
            }
            return false;
        }

        public void Reset()
        {
            // Returns the outlet to Open and stable; the next SetStatus starts a new window.
            this.Status = OutletStatus.Open;
            this.m_isUnstable = false;
            this.m_changesCounter = 0;
            this.m_startCounterCycleNum = -1;
        }
    }
}
