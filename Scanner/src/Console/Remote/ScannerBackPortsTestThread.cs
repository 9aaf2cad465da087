/*
 * Runs a background test that keeps cycling panel selection through the hardware state so each
 * panel's LEDs can be checked in turn. The constructor starts the thread at once. RunTest steps
 * every index through the Pp selectors, then through the Cc selectors, and repeats until Stop sets
 * the _dispose flag. After the loop exits, ClearLEDs selects index NUMBER_OF_PANELS, the step past
 * the last panel, so no panel stays lit. LEDsType chooses which selectors run: PO the panel
 * selectors, WO the WO selectors, ALL both.
 */
using System.Threading;
using Scanner.I2C;

namespace Scanner.Console.Remote
{
    /// <summary>
    /// This class implements a thread that continuously sends either "frame-color" or "soft-web-off" command to each panel:
    /// Normal scan of Back Port to Panel unit               Panel1->Panel2->...->Panel16->None->Panel1->Panel2->...
    /// Reverse scan of Panel unit to PC/Camera connection   Panel1-<Panel2-<...<Panel16-<None-<Panel1-<Panel2-<...
    /// </summary>
    public class ScannerBackPortsTestThread
    {
        Thread _thread;
        Session _session;
        /// <summary>
        /// Stop flag, read only at the top of the outer loop, so a stop request takes effect only
        /// after both sweeps of the current pass end.
        /// </summary>
        bool _dispose;
        LEDsType _type;

        /// <summary>
        /// the test object creator
        /// </summary>
        /// <param name="session">the session</param>
        public ScannerBackPortsTestThread(Session session, LEDsType type)
        {
            _session = session;
            _dispose = false;
            _type = type;
            _thread = new Thread(new ThreadStart(RunTest));
            // A background thread, so it does not keep the process alive if Stop is never called.
            _thread.IsBackground = true;
            _thread.Priority = ThreadPriority.Highest;
            _thread.Start();
        }
        /// <summary>
        /// Abort the thread
        /// </summary>
        public void Abort()
        {
            _thread.Abort(10000);
        }
        /// <summary>
        /// Stop the test
        /// </summary>
        public void Stop()
        {
            _dispose = true;
            // With 16 panels and ALL, each index costs 50 + 200 = 250 ms, and one pass covers 17
            // indexes twice, 34 × 250 = 8.5 s, which fits inside this 10 s wait.
            _thread.Join(10000); // 10 secs timeout
        }
        /// <summary>
        /// runs the test
        /// </summary>
        private void RunTest()
        {
            while (!_dispose)
            {
                // The bound includes NUMBER_OF_PANELS, so the last step selects that index, the
                // same value ClearLEDs uses to leave no panel selected.
                for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS + 1; i++)
                {
                    if (_type == LEDsType.PO || _type == LEDsType.ALL)
                    {
                        _session.console.scanner.HardwareState.selectPpPanel(i);
                        Thread.Sleep(50);
                    }
                    if (_type == LEDsType.WO || _type == LEDsType.ALL)
                    {
                        _session.console.scanner.HardwareState.selectPpWO(i);
                        Thread.Sleep(200);
                    }
                }
                for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS + 1; i++)
                {
                    if (_type == LEDsType.PO || _type == LEDsType.ALL)
                    {
                        _session.console.scanner.HardwareState.selectCcPanel(i);
                        Thread.Sleep(50);
                    }
                    if (_type == LEDsType.WO || _type == LEDsType.ALL)
                    {
                        _session.console.scanner.HardwareState.selectCcWO(i);
                        Thread.Sleep(200);
                    }
                }
            }

            ClearLEDs(_session, _type);
            _type = LEDsType.None;
        }

        /// <summary>
        /// Selects index NUMBER_OF_PANELS on both the Pp and the Cc selectors for the chosen kind;
        /// None matches neither branch, so nothing is cleared.
        /// </summary>
        internal static void ClearLEDs(Session session, LEDsType type)
        {
            if (type == LEDsType.WO || type == LEDsType.ALL)
            {
                session.console.scanner.HardwareState.selectPpWO(ScannerProxy.NUMBER_OF_PANELS);
                session.console.scanner.HardwareState.selectCcWO(ScannerProxy.NUMBER_OF_PANELS);
            }
            if (type == LEDsType.PO || type == LEDsType.ALL)
            {
                session.console.scanner.HardwareState.selectPpPanel(ScannerProxy.NUMBER_OF_PANELS);
                session.console.scanner.HardwareState.selectCcPanel(ScannerProxy.NUMBER_OF_PANELS);
            }
        }

        public enum LEDsType
        {
            None,
            WO,
            PO,
            ALL
        }
    }
}
