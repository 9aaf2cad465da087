/*
 * Holds the connected and enabled state of one port and pushes a PortConnectionReport to the
 * panel's scanner. It raises the disconnect event when the port goes from connected to
 * disconnected. SetStatus counts flips in the hardware result over windows of scan cycles and
 * disables the port once the count reaches the threshold.
 */
using System;
using Scanner.Console;
using Scanner.WebService;
using Scanner.Hardware;
using Scanner.Algorithm;

namespace Scanner
{
    public class PortConnector
    {
        private bool m_isConnected;
        private bool m_isEnabled;
        /// <summary>
        /// -1 means no counting window is open; SetStatus opens one on its next call.
        /// </summary>
        protected int m_startCounterCycleNum = -1;
        protected int m_changesCounter;
        protected bool m_wasChangeInPrevCycle;

        private Port m_port;

        /// <summary>
        /// Raised only on a change to disconnected, after the report is pushed.
        /// </summary>
        public event PortDisonnected m_disconnectedEvent;

        public PortConnector(Port port, bool report)
        {
            m_port = port;
            m_isConnected = false;
            m_isEnabled = true;

            if (report)
            {
                Report(true);
            }
        }

        public void DisconnectPortUse()
        {
            // Does nothing if the port is disabled or already disconnected.
            if ((m_isEnabled) && (m_isConnected))
            {
                SetConnected(false, true);
            }
        }

        public void Report(bool isNew)
        {
            m_port.panel.Scanner.Push(new PortConnectionReport(m_port.panel.Type, m_port.panel.Number, m_port.Number, 
                                                               m_isConnected, isNew, m_isEnabled));
        }

        public bool IsConnected
        {
            get { return m_isConnected; }
            set { m_isConnected = value; }
        }

        public Port Port
        {
            get { return m_port; }
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set { m_isEnabled = value; }
        }

        public int StartCounterCycleNum
        {
            get { return m_startCounterCycleNum; }
            set { m_startCounterCycleNum = value; }
        }

        public void SetConnected(bool isConnected, bool report)
        {
            // An unchanged state pushes no report and raises no event.
            if (m_isConnected == isConnected)
            {
                return; // no change
            }

            m_isConnected = isConnected;
            
            if (report)
            {
                Report(false);
            }


            if (!isConnected)
            {
                // The delegate is copied into a local, so an unsubscribe between the null check
                // and the call cannot leave it null.
                PortDisonnected portDisonnected = m_disconnectedEvent;
                if (portDisonnected != null)
                {
                    portDisonnected(this);
                }
            }
        }

        public virtual void SetStatus(TestResult hwStatus, int threshold, int panelNumber, int portNumber)
        {
            // SetStatus never writes m_isConnected, so each call compares the hardware result
            // against the stored state.
            bool curStatus = m_isConnected;
            bool newStatus = (hwStatus == TestResult.Connected);
            if (m_isEnabled)
            {
                if (newStatus != curStatus)
                {
                    Scanner.Console.Log.Instance.WriteLine(String.Format("{0} {1}:{2} port status: {3}",
                        m_port.panel.Type, m_port.panel.Number + 1, m_port.Number + 1, newStatus),
                        Scanner.Console.Log.Severity.Trace);
                }
                // The first call opens a window and returns without counting.
                if (m_startCounterCycleNum == -1)
                {
                    m_startCounterCycleNum = m_port.panel.Scanner.GetCurrentScanCycleNumber();
                    m_changesCounter = 0;

                    return;
                }

                int currentCounterNum = m_port.panel.Scanner.GetCurrentScanCycleNumber();
                int diff = currentCounterNum - m_startCounterCycleNum;

                if (diff < 0)// overflow
                    diff = ScannerProxy.MAX_CYCLE_NUM - m_startCounterCycleNum + currentCounterNum;

                if (newStatus != curStatus)
                {
                    Log.Instance.WriteLine("port " + m_port.panel.Type + (m_port.panel.Number + 1) + ":" + (m_port.Number + 1) +
                                               " changed. cycle: " + diff, Log.Severity.Trace);

                    // The first mismatch only sets the flag. Each further mismatch in a row adds
                    // one. Example: mismatches in cycles 1, 2 and 3 give counts 0, 1 and 2, so a
                    // threshold of 2 disables the port at cycle 3.
                    if (m_wasChangeInPrevCycle)
                    {
                        m_changesCounter++;
                    }
                    else
                    {
                        m_wasChangeInPrevCycle = true;
                    }
                }
                else
                {
                    m_wasChangeInPrevCycle = false;
                }

                // A disabled port skips all later SetStatus processing. Setting the start back to
                // -1 makes the next window start fresh.
                if (m_changesCounter >= threshold)
                {
                    m_isEnabled = false;
                    m_startCounterCycleNum = -1;
                    BasicScan.unstablePorts[panelNumber, portNumber].unstable = false;
                    BasicScan.unstablePorts[panelNumber, portNumber].threshold = 0;
                    Report(false);
                    return;
                }
                else if (diff >= 500)
                {
                    m_startCounterCycleNum = currentCounterNum;
                    m_changesCounter = 0;
                }
            }
        }
    }
}
