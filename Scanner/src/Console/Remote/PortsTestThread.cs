/*
 * Lights a panel's LEDs and sweeps its port LEDs on one at a time, 100 ms apart, on a background
 * thread that starts as soon as the object is built. The sweep repeats until Stop sets the shared
 * _dispose flag. After that the thread switches the panel LEDs off and sends an off for port 0.
 */
using System.Threading;
using Scanner.Hardware;

namespace Scanner.Console.Remote
{
    // Cycles through the port LEDs of a panel until stopped
    public class PortsTestThread
    {
        int _paneltype;
        int _panelnumber;
        Thread _thread;
        Session _session;
        bool _dispose;

        public PortsTestThread(int paneltype, int panelnumber, Session session) {
            _panelnumber = panelnumber;
            _paneltype = paneltype;
            _session = session;
            _dispose = false;
            _thread = new Thread(new ThreadStart(RunTest));
            _thread.IsBackground = true;
            _thread.Priority = ThreadPriority.Highest;
            _thread.Start();
        }

        public void Abort() {
            _thread.Abort(10000);
        }

        public void Stop() {
            _dispose = true;
            _thread.Join(10000);
        }

        void RunTest() {
            _session.console.SetPanelLed(_session, true, 0, (byte)_panelnumber);
            _session.console.SetPanelLed(_session, true, 1, (byte)_panelnumber);

            // The flag is checked both here and in the inner loop, so Stop cuts a sweep short
            // after at most one 100 ms step instead of waiting for a full pass over the ports.
            while (!_dispose) {
                for (int port = 0; port < Panel.DEFAULT_NUMBER_OF_PORTS && !_dispose; port++) {
                    _session.console.setPpPortLed(_session, (byte)port, LedState.on);
                    _session.console.setCcPortLed(_session, (byte)port, LedState.on);
                    Thread.Sleep(100);
                }
            }

            _session.console.SetPanelLed(_session, false, 0, (byte)_panelnumber);
            _session.console.SetPanelLed(_session, false, 1, (byte)_panelnumber);
            _session.console.setPpPortLed(_session, 0, LedState.off);
            _session.console.setCcPortLed(_session, 0, LedState.off);
        }
    }
}
