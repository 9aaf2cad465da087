/*
 * Drives the scanner's two state LEDs from a loop that Run executes on its own thread. Other code
 * writes NewScannerState, which stores the state under a lock and signals an auto-reset event only
 * when the value actually changes. Run wakes on that event or after 500 ms, re-reads the state and
 * shows either a steady or an alternating LED pattern. The loop runs only while the static
 * IsLedsThreadValid flag is true, so the flag must be set before Run starts and cleared to stop
 * it; both LEDs are then switched off.
 */
using System;
using System.Threading;
using Scanner.WebService;
using Scanner.Hardware;


namespace Scanner.LEDs
{
    /// <summary>
    /// Controls the leds on the Scanner
    /// </summary>
    internal class LEDsController
    {
        private static Object _isLedsThreadValidLocker = new Object();
        /// <summary>
        /// Read by Run at the top of every loop pass and written from other threads, so every
        /// access goes through _isLedsThreadValidLocker.
        /// </summary>
        private static Boolean _isLedsThreadValid = false;

        /// <summary>
        /// Property that specifies if the OutputLedThreadFunction should run
        /// </summary>
        public static Boolean IsLedsThreadValid
        {
            get
            {
                Boolean isValid;
                lock (_isLedsThreadValidLocker)
                {
                    isValid = _isLedsThreadValid;
                }

                return isValid;
            }
            set
            {
                lock (_isLedsThreadValidLocker)
                {
                    _isLedsThreadValid = value;
                }
            }

        }

        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        private static LEDsController _instance = null;
        public static LEDsController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LEDsController();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set by the NewScannerState setter and consumed by Run's timed wait, which lets a state
        /// change show at once instead of after the next 500 ms tick.
        /// </summary>
        private AutoResetEvent _stateChangedEvent = new AutoResetEvent(false);
        private Object _stateLocker = new Object();
        /// <summary>
        /// Starts at -1 cast to ScannerState; unless -1 matches a defined member, Run's switch
        /// takes the default case and both LEDs stay off until a state is written.
        /// </summary>
        private ScannerState _newstate = (ScannerState)(-1);
        
        private LEDsController() { }

        private void SetStateLeds(bool led1On, bool led2On)
        {
            
            HardwareAbstractionLayer.setStateLeds(led1On, led2On);
        }

        /// <summary>
        /// Thread function that controlls Leds showing the scanner status.
        /// </summary>
        internal void Run()
        {
            try
            {
                // If GPIO cannot be opened, Run returns without touching the LEDs.
                if (!HardwareAbstractionLayer.openGPIO())
                {
                    return;
                }
                
                SetStateLeds(false, false);

                
                // i counts the 500 ms timeouts since the last state change; blinking states pick
                // their pattern from its parity.
                int i = 0;
                DateTime now = DateTime.Now;
                while (IsLedsThreadValid)
                {
                    // A signal before the timeout resets i to 0, so a blinking state always begins
                    // with its even-phase pattern.
                    if (_stateChangedEvent.WaitOne(500, false)) 
                    {
                        i = 0;
                    }
                    else
                    {
                        i++;
                    }

                    ScannerState newState = NewScannerState;

                    // Once at least 60 seconds have passed since the last time, forces a garbage
                    // collection, waits for finalizers and restarts the timer.
                    if (DateTime.Now.Subtract(now).TotalSeconds >= 60)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        now = DateTime.Now;
                    }
                    
                    switch (newState)
                    {
                        case ScannerState.NewInstallation:
                        case ScannerState.QuickNewInstallation:
                            SetStateLeds(true, false);
                            break;

                        case ScannerState.Factory:
                            SetStateLeds(false, true);
                            break;


                        // Example: i = 0 gives both LEDs on, i = 1 gives only LED 1, i = 2 both
                        // again, so the second LED toggles every 500 ms for a one-second cycle.
                        case ScannerState.Typical:
                            if (i % 2 == 0)
                                SetStateLeds(true, true);
                            else
                                SetStateLeds(true, false);
                                

                            break;

                        case ScannerState.PanelScan:
                            SetStateLeds(true, true);
                            break;

                        case ScannerState.PatchCordScan:
                            if (i % 2 == 0)
                                SetStateLeds(true, true);
                            else
                                SetStateLeds(false, true);
                                
                            break;

                        case ScannerState.StatusLedsTest:
                            if (i % 2 == 0)
                                SetStateLeds(true, true);
                            else
                                SetStateLeds(false, false);
                            
                            break;

                        case ScannerState.ResumeFromServer:
                            if (i % 2 == 0)
                                SetStateLeds(true, false);
                            else
                                SetStateLeds(false, false);

                            break;


                        // Any state without a case here, including the initial -1 value, shows
                        // both LEDs off.
                        default:
                            SetStateLeds(false, false);
                            break;
                    }
                }
               // Reached only when the flag is cleared; if an exception ends the loop, both catch
               // blocks swallow it and this reset is skipped.
               SetStateLeds(false, false);
            }
            catch (ThreadAbortException) { }
            catch (Exception) { }
        }
     

        public ScannerState NewScannerState
        {
            get
            {
                ScannerState retVal;
                lock (_stateLocker)
                {
                    retVal = _newstate;
                }
                return retVal;
            }
            set
            {
                lock (_stateLocker)
                {
                    // Writing the current value again does not signal the event, so a repeated
                    // state keeps its blink phase instead of restarting at i = 0.
                    if (_newstate != value)
                    {
                        _newstate = value;
                        _stateChangedEvent.Set();
                    }
                }
            }
        }
    } 
}
