/*
 * Keeps one process-wide scanner state in a lazily created shared instance, taking every read and
 * write of that state under one lock.
 */
namespace Scanner.Algorithm
{
    public class ScanStateParams
    {
        private static ScanStateParams _instance = null;

        private Scanner.WebService.ScannerState m_state;

        public static ScanStateParams Instance
        {
            get
            {
                // Built on first access and reused after that.
                if (_instance == null)
                {
                    _instance = new ScanStateParams();
                }
                return _instance;
            }
        }

        private object _scannerStateLocker = new object();

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private ScanStateParams() { }

        public Scanner.WebService.ScannerState State
        {
            get
            {
                Scanner.WebService.ScannerState r;
                // Copies the field under the lock and returns the copy after releasing it.
                lock (_scannerStateLocker)
                {
                    r = m_state;
                }
                return r;
            }
            set
            {
                lock (_scannerStateLocker)
                {
                    m_state = value;
                }
            }
        }
    }
}
