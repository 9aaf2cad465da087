/*
 * Lets one thread queue a call for another thread to run, then wait until it has run. The worker
 * calls Execute, which runs the handler, keeps any exception and always sets the event. The
 * queuing thread blocks in WaitForCompletion, which rethrows a kept exception on its own stack.
 * RefreshTimeout moves the start of the timeout window, so time spent waiting in a queue can be
 * forgiven.
 */
using System;
using System.Threading;
using Scanner.WebService;
using Scanner.Console;

namespace Scanner
{
    public class ScannerAction
    {
        private ScannerActionHandler _handler;
        private ManualResetEvent _event;
        private object[] _args;
        private int _timeoutrefresh;
        private Exception _ex;

        public ScannerAction(ScannerActionHandler handler, object[] args)
        {
            _handler = handler;
            _event = new ManualResetEvent(false);
            _args = args;
            _timeoutrefresh = Environment.TickCount;
            _ex = null;
        }

        public virtual void Execute(ScannerProxy scanner)
        {
            try
            {
                RefreshTimeout();
                if (_handler != null)
                {
                    _handler(scanner, this);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                _ex = e;
            }
            finally
            {
                _event.Set();
            }
        }

        public void RefreshTimeout()
        {
            _timeoutrefresh = Environment.TickCount;
        }

        /// <summary>
        /// Waits in slices measured from the last refresh. For example, with timeout 1000 and a
        /// refresh 300 ms before the first wait expires, elapsed is 300, so it waits 700 ms more.
        /// It returns false once elapsed reaches timeout without the event being set.
        /// </summary>
        public bool WaitForCompletion(int timeout)
        {
            int elapsed = 0;
            do
            {
                if (_event.WaitOne(timeout - elapsed, false))
                {
                    if (_ex != null)
                        throw _ex;
                    return true;
                }
                elapsed = Environment.TickCount - _timeoutrefresh;
            } while (elapsed < timeout);

            return false;
        }

        public object this[int index]
        {
            get { return _args[index]; }
        }
    }
}
