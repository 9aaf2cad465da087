/*
 * Runs the scanner's main loop and is the shared point where other threads reach scanner state.
 * Run loops until shutdown. Each pass first drains actions that AddAction queued from other
 * threads, then may run one scan cycle through the AlgorithmManager's algorithm, then finishes the
 * cycle. Finishing means swapping in staged hardware, running pending commands and advancing the
 * cycle number. Panels live in a static [port type, panel number] table. Outgoing reports go
 * through a queue that drops consecutive duplicates. Scanning state and versions are guarded by
 * _scanStateLocker. Init reads and rewrites tuning values from Configuration at construction and
 * on RemoveAllObjects.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Scanner.WebService;
using Scanner.Console;
using Scanner.Hardware;
using Scanner.Util;
using Scanner.Algorithm;
using Scanner.PanelLCD;
using Scanner.LEDs;

namespace Scanner
{
    public class ScannerProxy
    {
        /// <summary>
        /// FIFO of pending actions, guarded by locking the list itself; filled by AddAction on any
        /// thread and emptied on the Run thread.
        /// </summary>
        private List<ScannerAction> _actions = new List<ScannerAction>();
        private HardwareAbstractionInterface _hardware;
        /// <summary>
        /// Staged replacement set through HardwareState; it becomes _hardware only in
        /// ThingsToDoAtEndOfCycle, so a running cycle keeps one hardware implementation throughout.
        /// </summary>
        private HardwareAbstractionInterface _changeHardwareImplTo;
        /// <summary>
        /// Cycle counter starting at 1; it is incremented after each completed cycle and wraps back
        /// to 1 after MAX_CYCLE_NUM.
        /// </summary>
        internal int _scanNumber = 1;
        private ConsumerProducer<IScannerStateReport> _stateChangeEventQueue;
        private int _remainingTime = -1;
        /// <summary>
        /// Starts with all bits set, so the first UpdateScanningState counts as a change unless a
        /// ScannerState member has that value.
        /// </summary>
        private ScannerState _scanningState = (ScannerState)(~0);
        private CustomScanType _customScan;
        /// <summary>
        /// Panels per port type. Passing this value, one past the last index, to
        /// selectPpWO/selectCcWO selects no panel, which is how WO LEDs are turned off.
        /// </summary>
        public readonly static byte NUMBER_OF_PANELS = 4;
        public readonly static byte DO_NOT_SCAN = 0;
        public readonly static int MAX_CYCLE_NUM = 65535;
        /// <summary>
        /// Set after scanner info has been read successfully; RefreshVersions resets it before
        /// reading again.
        /// </summary>
        public AutoResetEvent InitAfterUpdateCompletedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Static, so every instance and the static IsPanelConnected share it. Row is the port type
        /// cast to byte; column is the zero-based panel number 0..3.
        /// </summary>
        private static Panel[,] _panels = new Panel[2, NUMBER_OF_PANELS];
        private static object _currentScansNumberLocker = new object();
        private static object _scanStateLocker = new object();

        public enum CustomScanType
        {
            NoScan = 0,
            PanelScan = 1,
            PatchCordScan = 2,
            /// <summary>
            /// Flag combination: 1 | 2 = 3.
            /// </summary>
            PanelAndPatchCordScan = PanelScan | PatchCordScan
        }

        /// <summary>
        /// The getter returns the implementation in use, but the setter only stages a new one. A
        /// read right after a set still returns the old value until the current cycle ends.
        /// </summary>
        public HardwareAbstractionInterface HardwareState
        {
            get { return _hardware; }
            set { _changeHardwareImplTo = value; }
        }

        /// <summary>
        /// Drops a report only if it Equals the last queued element. For example, A, A gives one A,
        /// but A, B, A queues all three.
        /// </summary>
        internal void Push(IScannerStateReport evnt)
        {
            IScannerStateReport last = _stateChangeEventQueue.GetLastElement();
            if (last != null && last.Equals(evnt))
                return;
            _stateChangeEventQueue.produce(evnt);
        }

        /// <summary>
        /// Consumer side of the report queue; waits on the queue for up to timeout for the next
        /// report.
        /// </summary>
        public bool Pop(out IScannerStateReport evnt, int timeout)
        {
            return _stateChangeEventQueue.consume(out evnt, timeout);
        }

        public CustomScanType CustomScan
        {
            get { return _customScan; }
            set { _customScan = value; }
        }

        /// <summary>
        /// Any type other than CC reads the PP row. An empty slot gives null, and so does a panel
        /// number of 4 or more: its IndexOutOfRangeException is caught and logged.
        /// </summary>
        public Panel GetPanel(ScannerPortType type, byte scannerPortNumber)
        {
            lock (_panels)
            {
                int portType = (byte)ScannerPortType.PP;
                if (type == ScannerPortType.CC)
                {
                    portType = (byte)ScannerPortType.CC;
                }
                Panel aPanel = null;
                try
                {
                    aPanel = _panels[portType, scannerPortNumber];
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Error in GetPanel (ScannerProxy) , Error:" + e.Message, Log.Severity.Warning);
                    return null;
                }
                return aPanel;
            }
        }

        /// <summary>
        /// Uses the type value directly as the row, unlike GetPanel which maps non-CC types to PP.
        /// </summary>
        public void SetPanel(ScannerPortType type, byte scannerPortNumber, Panel aPanel)
        {
            lock (_panels)
            {
                _panels[(byte)type, scannerPortNumber] = aPanel;
            }
        }

        /// <summary>
        /// Derives hardware type, port count and box type from the PanelInfo for this type and
        /// port. It then replaces whatever panel held that slot. The log shows the port one-based.
        /// </summary>
        internal Panel CreatePanel(ScannerPortType type, byte scannerPortNumber, int id, bool reportStateChangeEvent, PanelInfo info)
        {
            PanelHWType hwType = Panel.CalculateHWType(info, type.ToString(), scannerPortNumber);
            byte numOfPorts = Panel.CalculateNumOfPorts(info, type.ToString(), scannerPortNumber);
            BoxType boxType = Panel.CalculateBoxType(info, type.ToString(), scannerPortNumber);

            Panel aPanel = new Panel(this, type, scannerPortNumber, id, reportStateChangeEvent, info.softwareVersion, info.hardwareVersion, hwType, boxType, numOfPorts);
            Log.Instance.WriteLine(String.Format("Create panel type {0}, port {1}, id {2}", type.ToString(), scannerPortNumber + 1, aPanel != null ? aPanel.ID : id), Log.Severity.Trace);
            _panels[(byte)type, scannerPortNumber] = aPanel;
            return aPanel;
        }

        /// <summary>
        /// Rebuilds a panel from stored values, casting the raw bytes to PanelHWType and BoxType,
        /// and overwrites the slot.
        /// </summary>
        public void LoadDbPanel(ScannerPortType type, byte panelNumber, int id, bool isAttached, bool isActive, bool isConnected, ConnectType connectType, int hwVersion, int swVersion, bool p2pScan, byte hwType, byte boxType, byte panelNumOfPorts)
        {
            _panels[(byte)type, panelNumber] = new Panel(this, type, panelNumber, id, isAttached, isActive, isConnected, connectType, hwVersion, swVersion, p2pScan, (PanelHWType)hwType, (BoxType)boxType, panelNumOfPorts, false);
        }

        /// <summary>
        /// True only when the slot holds a panel; an out-of-range number or a thread abort yields
        /// false.
        /// </summary>
        internal static bool IsPanelConnected(ScannerPortType portType, byte panelNum)
        {
            lock (_panels)
            {
                int panelType = (byte)ScannerPortType.PP;
                if (portType == ScannerPortType.CC)
                {
                    panelType = (byte)ScannerPortType.CC;
                }
                try
                {
                    return _panels[panelType, panelNum] != null;
                }
                catch (ThreadAbortException)
                {
                    return false;
                }
                catch (Exception e)
                {
                    Log.Instance.WriteLine("Error in IsPanelConnected (ScannerProxy) , Error:" + e.Message, Log.Severity.Warning);
                    return false;
                }
            }
        }

        /// <summary>
        /// Blocks the caller until the Run thread has executed the action, or the timeout passes.
        /// It returns false on timeout and rethrows any exception from the handler. Called from a
        /// handler already running on the Run thread, it cannot succeed: actions run one at a time
        /// there, so the new one only starts after this call returns.
        /// </summary>
        public bool AddAction(ScannerActionHandler handler, int timeout, params object[] args)
        {
            ScannerAction action = new ScannerAction(handler, args);
            lock (_actions)
            {
                _actions.Add(action);
            }
            return action.WaitForCompletion(timeout);
        }
        /// <summary>
        /// Takes one action at a time under the lock but executes it outside, so other threads can
        /// keep adding. Every dequeue refreshes the remaining actions' timeouts, so waiters time
        /// out only if the queue stops moving. Actions added while this loop runs are executed in
        /// the same pass.
        /// </summary>
        private void ExecuteAllActions()
        {
            while (true)
            {
                ScannerAction action = null;
                lock (_actions)
                {
                    if (_actions.Count == 0)
                        break;
                    action = _actions[0];
                    _actions.RemoveAt(0);
                    foreach (ScannerAction a in _actions)
                    {
                        a.RefreshTimeout();
                    }
                }
                try
                {
                    if (action != null)
                        action.Execute(this);
                }
                catch { }
            }
        }

        public int GetCurrentScanCycleNumber()
        {
            lock (_currentScansNumberLocker)
            {
                return _scanNumber;
            }
        }

        /// <summary>
        /// Backing delegate for StateUpdatedEvent; the Synchronized add/remove accessors serialize
        /// subscription changes on this instance.
        /// </summary>
        private ConnectionStateUpdated t;
        public event ConnectionStateUpdated StateUpdatedEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { t += value; } // the compiler will use Delegate.Combine()
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { t -= value; } // the compiler will use Delegate.Remove()
        }

        /// <summary>
        /// Static versions; 0 means not yet read, and UpdateScanningState retries the read while
        /// either one is 0.
        /// </summary>
        private static int _firmwareVersion = 0;
        private static int _hardwareVersion = 0;
        public static string FirmwareVersion
        {
            get
            {
                lock (_scanStateLocker)
                {
                    return Panel.GetDecoratedSoftwareVersion(_firmwareVersion);
                }
            }
        }
        public static string HardwareVersion
        {
            get
            {
                lock (_scanStateLocker)
                {
                    return Panel.GetDecoratedSoftwareVersion(_hardwareVersion);
                }
            }
        }
        /// <summary>
        /// Zeroes both versions and resets the event before querying. If the query fails, the
        /// versions read 0 and the event stays unset until a later successful read.
        /// </summary>
        public void RefreshVersions()
        {
            PanelInfo info;
            lock (_scanStateLocker)
            {
                InitAfterUpdateCompletedEvent.Reset();
                _firmwareVersion = 0;
                _hardwareVersion = 0;
                if (HardwareState.getScannerInfo(out info))
                {
                    _firmwareVersion = info.softwareVersion;
                    _hardwareVersion = info.hardwareVersion;
                    InitAfterUpdateCompletedEvent.Set();
                }
            }
        }

        /// <summary>
        /// Copies all four values under one lock so the caller gets a consistent snapshot.
        /// </summary>
        public void GetScanningStateData(ref ScannerState state, ref int fwversion, ref int hwverison, ref int remainingTime)
        {
            lock (_scanStateLocker)
            {
                state = _scanningState;
                fwversion = _firmwareVersion;
                hwverison = _hardwareVersion;
                remainingTime = _remainingTime;
            }
        }

        /// <summary>
        /// The LED controller hears only about real state changes. If the state is unchanged and
        /// remainingTime is -1, only the time is stored and subscribers are not called. A call with
        /// (Scanning, 30) after (Scanning, -1) does notify. Subscribers are invoked with null after
        /// the lock is released.
        /// </summary>
        internal void UpdateScanningState(ScannerState newState, int remainingTime)
        {
            if (newState != _scanningState)
            {
                LEDsController.Instance.NewScannerState = newState;
            }
            PanelInfo info;
            lock (_scanStateLocker)
            {
                if (newState == _scanningState && remainingTime == -1)
                {
                    _remainingTime = remainingTime;
                    _isInfactoryMode = _scanningState == ScannerState.Factory;
                    return;
                }
                if (_firmwareVersion == 0 || _hardwareVersion == 0)
                {
                    if (HardwareState.getScannerInfo(out info))
                    {
                        _firmwareVersion = info.softwareVersion;
                        _hardwareVersion = info.hardwareVersion;
                        InitAfterUpdateCompletedEvent.Set();
                    }
                }
                _scanningState = newState;
                _remainingTime = remainingTime;
                _isInfactoryMode = (_scanningState == ScannerState.Factory);
            }
            if (t != null)
                t(null);
        }

        /// <summary>
        /// Static flag set in the constructor and refreshed on every UpdateScanningState call.
        /// </summary>
        private static bool _isInfactoryMode = false;
        public static bool IsInFactoryMode
        {
            get
            {
                return _isInfactoryMode;
            }
        }

        private static object _cycleLocker = new object();
        private bool _isCycleFinished = false;
        /// <summary>
        /// False while Run is inside a scan cycle, true between cycles and after Init.
        /// </summary>
        public bool IsCycleFinished
        {
            get
            {
                lock (_cycleLocker)
                {
                    return _isCycleFinished;
                }
            }
            set
            {
                lock (_cycleLocker)
                {
                    _isCycleFinished = value;
                }
            }
        }

        private static object _suspendedLocker = new object();
        private bool _isSuspended = false;
        /// <summary>
        /// While true, Run skips scan cycles and sleeps 250 ms per pass but still executes queued
        /// actions.
        /// </summary>
        public bool IsSuspended
        {
            get
            {
                lock (_suspendedLocker)
                {
                    return _isSuspended;
                }
            }
            set
            {
                lock (_suspendedLocker)
                {
                    _isSuspended = value;
                }
            }
        }

        private static object _stateLocker = new object();
        private AlgorithmManager _algorithmManager;
        /// <summary>
        /// Stored in the AlgorithmManager. Run reads it to decide on LED shutdown at start and on
        /// limiting new-installation algorithms to one cycle.
        /// </summary>
        public AlgorithmManager.Algorithms State
        {
            get
            {
                lock (_stateLocker)
                {
                    return _algorithmManager.alogorithmNum;
                }
            }
            set
            {
                lock (_stateLocker)
                {
                    _algorithmManager.alogorithmNum = value;
                }
            }
        }
        private ConnectType _scannerType;
        public ConnectType ScannerType
        {
            get
            {
                return _scannerType;
            }
        }

        /// <summary>
        /// Always Size8; the connect flag follows ScannerType, anything other than InterConnect
        /// giving CrossConnect.
        /// </summary>
        public ScannerProperties ScannerProperties
        {
            get
            {
                if (ScannerType == ConnectType.InterConnect)
                    return (ScannerProperties.InterConnect | ScannerProperties.Size8);
                else
                    return (ScannerProperties.CrossConnect | ScannerProperties.Size8);
            }
        }

        /// <summary>
        /// Loaded from configuration in Init; it has no default constant, so it stays 0 unless
        /// configured.
        /// </summary>
        internal int _disconnectionWOLedDelay;
        public int DisconnectionWOLedDelay
        {
            get { return _disconnectionWOLedDelay; }
        }

        /// <summary>
        /// These initializers read static readonly constants, which are set before any instance
        /// exists. Defaults are therefore 10, 5, 10, 5 and 5 until Init overrides them.
        /// </summary>
        internal int _outletRetriesDown = OUTLET_RETRIES_DOWN;
        public int OutletRetriesDown
        {
            get { return _outletRetriesDown; }
        }

        internal int _outletSuccessRetriesDown = SUCCESS_RETRIES_DOWN;
        public int OutletSuccessRetriesDown
        {
            get { return _outletSuccessRetriesDown; }
        }

        internal int _outletRetriesUp = OUTLET_RETRIES_UP;
        public int OutletRetriesUp
        {
            get { return _outletRetriesUp; }
        }

        internal int _outletSuccessRetriesUp = SUCCESS_RETRIES_UP;
        public int OutletSuccessRetriesUp
        {
            get { return _outletSuccessRetriesUp; }
        }

        internal int _portThreshold = PORT_SCAN_THRESHOLD;
        public int PortThreshold
        {
            get { return _portThreshold; }
        }

        private IScannerCommandSource _commandsSource;
        public IScannerCommandSource CommandsSource
        {
            get { return _commandsSource; }
            set { _commandsSource = value; }
        }

        private ScannerPortScan _portScan;
        public ScannerPortScan PortScan
        {
            get
            {
                return _portScan;
            }
            // Logs the port number one-based, e.g. Number 0 as ":1"; setting null logs nothing.
            set
            {
                _portScan = value;
                if (_portScan != null)
                    Log.Instance.WriteLine("Scanning scanner port " + _portScan.Type + ":" + (_portScan.Number + 1), Log.Severity.Trace);
            }
        }

        private PatchCordWorkOrder _patchCordWorkOrder;
        public PatchCordWorkOrder PatchCordWorkOrder
        {
            get
            {
                return _patchCordWorkOrder;
            }
            // Only a change to null calls ClearWorkOrder on the old order; replacing one order
            // with another does not.
            set
            {
                if (_patchCordWorkOrder != null && value == null)
                {
                    _patchCordWorkOrder.ClearWorkOrder();
                }
                _patchCordWorkOrder = value;
            }
        }

        public static readonly int OUTLET_RETRIES_DOWN = 10;
        public static readonly int SUCCESS_RETRIES_DOWN = 5;
        public static readonly int OUTLET_RETRIES_UP = 10;
        public static readonly int SUCCESS_RETRIES_UP = 5;
        public static readonly int PORT_SCAN_THRESHOLD = 5;

        /// <summary>
        /// Factory mode is set before Init, and the proxy registers itself with the LCD controller
        /// only after Init.
        /// </summary>
        public ScannerProxy(ScannerState scannerState)
        {
            _isInfactoryMode = (scannerState == ScannerState.Factory);
            Init();
            PanelLCDController.Instance.Scanner = this;
        }

        /// <summary>
        /// Assigns both fields, discarding any replacement staged through HardwareState.
        /// </summary>
        public  void InitHAL()
        {
            _changeHardwareImplTo = _hardware = HardwareAbstractionLayer.Instance;
        }

        /// <summary>
        /// Each tuning key follows the same pattern: parse it if present, remove it, re-add it with
        /// the value in use, then save. The file thus always ends up holding each key, with the
        /// default written when the key was missing. A parse failure jumps to the outer catch,
        /// which logs it and skips every later step, including clearing the panel table. Because
        /// _algorithmManager is created only once, a re-run keeps the current algorithm, while the
        /// report queue is replaced and pending reports are dropped.
        /// </summary>
        private void Init()
        {
            try
            {
                InitHAL();
                CustomScan = CustomScanType.NoScan;
                _stateChangeEventQueue = new ConsumerProducer<IScannerStateReport>(null);
                _scanNumber = 1;
                if (_algorithmManager == null)
                {
                    _algorithmManager = new AlgorithmManager();
                    this.State = AlgorithmManager.Algorithms.Typical;
                }
                IsSuspended = false;
                IsCycleFinished = true;
                string res;
                byte l = 2;

                if (Configuration.Instance.TryGetValue(Configuration.KEY_SCANNER_ID, out res))
                {
                    // The configured ID is used only if no ID was set before; a non-numeric value
                    // throws and aborts Init.
                    if (GeneralParams.ScannerId == 0)
                        GeneralParams.ScannerId = short.Parse(res);
                }

                if (Configuration.Instance.TryGetValue(Configuration.KEY_CONNECT_TYPE, out res))
                {
                    if (res == ConnectType.InterConnect.ToString())
                        _scannerType = ConnectType.InterConnect;
                    else if (res == ConnectType.CrossConnect.ToString())
                        _scannerType = ConnectType.CrossConnect;
                    else
                    {
                        _scannerType = ConnectType.CrossConnect;
                        Log.Instance.WriteLine("Unknown scanner connect type, using as cross scanner", Log.Severity.Warning);
                    }
                }
                else
                {
                    Log.Instance.WriteLine("Scanner connect type is not defined. Setting type to cross connect", Log.Severity.Warning);
                    _scannerType = ConnectType.CrossConnect;
                    Configuration.Instance.AddPair(new Pair(Configuration.KEY_CONNECT_TYPE, Configuration.NAME_CONNECT_TYPE, true, l, ScannerType.ToString()));
                    Configuration.Instance.Save();
                }

                if (Configuration.Instance.TryGetValue(Configuration.KEY_OUTLET_RETRIES_DOWN, out res))
                {
                    _outletRetriesDown = int.Parse(res);
                    Configuration.Instance.RemoveKey(Configuration.KEY_OUTLET_RETRIES_DOWN);
                }
                Configuration.Instance.AddPair(new Pair(Configuration.KEY_OUTLET_RETRIES_DOWN, Configuration.NAME_OUTLET_RETRIES_DOWN, true, l, _outletRetriesDown.ToString()));
                Configuration.Instance.Save();

                if (Configuration.Instance.TryGetValue(Configuration.KEY_SUCCESS_RETRIES_DOWN, out res))
                {
                    _outletSuccessRetriesDown = int.Parse(res);
                    Configuration.Instance.RemoveKey(Configuration.KEY_SUCCESS_RETRIES_DOWN);
                }
                Configuration.Instance.AddPair(new Pair(Configuration.KEY_SUCCESS_RETRIES_DOWN, Configuration.NAME_SUCCESS_RETRIES_DOWN, true, l, _outletSuccessRetriesDown.ToString()));
                Configuration.Instance.Save();

                if (Configuration.Instance.TryGetValue(Configuration.KEY_OUTLET_RETRIES_UP, out res))
                {
                    _outletRetriesUp = int.Parse(res);
                    Configuration.Instance.RemoveKey(Configuration.KEY_OUTLET_RETRIES_UP);
                }
                Configuration.Instance.AddPair(new Pair(Configuration.KEY_OUTLET_RETRIES_UP, Configuration.NAME_OUTLET_RETRIES_UP, true, l, _outletRetriesUp.ToString()));
                Configuration.Instance.Save();

                if (Configuration.Instance.TryGetValue(Configuration.KEY_SUCCESS_RETRIES_UP, out res))
                {
                    _outletSuccessRetriesUp = int.Parse(res);
                    Configuration.Instance.RemoveKey(Configuration.KEY_SUCCESS_RETRIES_UP);
                }
                Configuration.Instance.AddPair(new Pair(Configuration.KEY_SUCCESS_RETRIES_UP, Configuration.NAME_SUCCESS_RETRIES_UP, true, l, _outletSuccessRetriesUp.ToString()));
                Configuration.Instance.Save();

                if (Configuration.Instance.TryGetValue(Configuration.KEY_DISCONNECTION_WO_LED_DELAY, out res))
                {
                    _disconnectionWOLedDelay = int.Parse(res);
                    Configuration.Instance.RemoveKey(Configuration.KEY_DISCONNECTION_WO_LED_DELAY);
                }
                Configuration.Instance.AddPair(new Pair(Configuration.KEY_DISCONNECTION_WO_LED_DELAY, Configuration.NAME_DISCONNECTION_WO_LED_DELAY, true, l, _disconnectionWOLedDelay.ToString()));
                Configuration.Instance.Save();

                if (Configuration.Instance.TryGetValue(Configuration.KEY_PORT_SCAN_THRESHOLD, out res))
                {
                    _portThreshold = int.Parse(res);
                    Configuration.Instance.RemoveKey(Configuration.KEY_PORT_SCAN_THRESHOLD);
                }
                Configuration.Instance.AddPair(new Pair(Configuration.KEY_PORT_SCAN_THRESHOLD, Configuration.NAME_PORT_SCAN_THRESHOLD, true, l, _portThreshold.ToString()));
                Configuration.Instance.Save();

                for (int i = 0; i < NUMBER_OF_PANELS; ++i)
                {
                    _panels[(byte)ScannerPortType.PP, i] = null;
                    _panels[(byte)ScannerPortType.CC, i] = null;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error initializing scanner proxy. error: " + e.Message, Log.Severity.Error);
            }
        }

        /// <summary>
        /// Body of the scanning thread. Actions are drained before every pass, even when scanning
        /// is skipped. A scan runs unless suspended, or unless a new-installation algorithm is past
        /// cycle 1. For example, NewInstallation scans at cycle 1, the count becomes 2, and later
        /// passes only sleep until Init resets the count. The runtime rethrows ThreadAbortException
        /// at the end of each catch, so an abort mid-cycle still reaches the outer handler, which
        /// disconnects all hardware.
        /// </summary>
        public void Run()
        {
            try
            {
                // In NoScan mode, selecting NUMBER_OF_PANELS on both sides turns all WO LEDs off
                // before the loop starts.
                if ((State == Scanner.Algorithm.AlgorithmManager.Algorithms.NoScan) && (HardwareState.IsAvalible))
                {
                    HardwareState.selectPpWO(ScannerProxy.NUMBER_OF_PANELS);
                    HardwareState.selectCcWO(ScannerProxy.NUMBER_OF_PANELS);
                }
                while (!GeneralParams.IsShutdown)
                {
                    ExecuteAllActions();

                    if ((!IsSuspended) && !((GetCurrentScanCycleNumber() > 1) &&
                        (State == Algorithm.AlgorithmManager.Algorithms.NewInstallation ||
                        State == Algorithm.AlgorithmManager.Algorithms.QuickNewInstallation)))
                    {
                        IsCycleFinished = false;
                        try
                        {
                            if (HardwareState.IsAvalible)
                            {
                                ThingsToDoAtBeginingOfCycle();
                                ScanCycle();
                                ThingsToDoAtEndOfCycle();
                                Thread.Sleep(0);
                            }
                        }
                        catch (ThreadAbortException) { }
                        catch (Exception e)
                        {
                            Log.Instance.WriteLine("Error run (scanner proxy), error: " + e.Message, Log.Severity.Error);
                        }
                        IsCycleFinished = true;
                    }
                    else
                    {
                        Thread.Sleep(250);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                HardwareAbstractionLayer.Instance.ConnectAll(false);
            }
            catch (Exception e)
            {
                Log.Instance.WriteLine("Error run (scanner proxy), error: " + e.Message, Log.Severity.Error);
            }
        }

        /// <summary>
        /// With ledState false, NUMBER_OF_PANELS is selected whatever number was passed, turning
        /// the LED off. Any type other than PP drives the CC side. The report still carries the
        /// given number.
        /// </summary>
        public void ChangeWoLedStatus(ScannerPortType type, byte number, bool ledState, bool sendReport)
        {
            byte panelNum = number;
            if (!ledState)
            {
                panelNum = ScannerProxy.NUMBER_OF_PANELS;
            }

            if (type == ScannerPortType.PP)
            {
                HardwareState.selectPpWO(panelNum);
            }
            else //type == ScannerPortType.CC
            {
                HardwareState.selectCcWO(panelNum);
            }

            if (sendReport)
            {
                SendLedScannerPortReport(type, number, ledState);
            }
        }

        public void SendLedScannerPortReport(ScannerPortType type, byte number, bool state)
        {
            // For example, panel index 3 becomes 4; Push then drops it if it matches the last
            // queued report.
            ++number; // [0-3] convert to [1-4]
            this.Push(new LedScannerPortReport(type, number, state));
        }

        /// <summary>
        /// The staged hardware is swapped in first, so config commands already use it. For example,
        /// cycle 65535 increments to 65536, which exceeds MAX_CYCLE_NUM and resets to 1.
        /// </summary>
        private void ThingsToDoAtEndOfCycle()
        {
            _hardware = _changeHardwareImplTo;
            HandleConfigCommands();
            lock (_currentScansNumberLocker)
            {
                _scanNumber++;
                if (_scanNumber > MAX_CYCLE_NUM)
                    _scanNumber = 1;
            }
        }

        private void ThingsToDoAtBeginingOfCycle()
        {
            // intentionally empty
        }
        /// <summary>
        /// Drains every available command, skipping nulls. A failing command is logged, marked
        /// Invalid and pushed onto the report queue so a consumer of Pop can see the failure.
        /// </summary>
        internal void HandleConfigCommands()
        {
            if (_commandsSource != null)
            {
                ScannerCommand command;
                while (_commandsSource.GetNextScannerCommand(out command))
                {
                    if (command != null)
                    {
                        try
                        {
                            command.Execute(this);
                        }
                        catch (ThreadAbortException) { }
                        catch (Exception e)
                        {
                            Log.Instance.WriteLine(String.Format("Error executing server command: {0}. Error: {1}", command.GetType(), e.Message), Log.Severity.Error);
                            command.m_completionStatus = Status.Invalid;
                            Push(command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-runs Init: the panel table is cleared, the cycle number resets to 1 and tuning values
        /// are reloaded.
        /// </summary>
        public void RemoveAllObjects()
        {
            Init();
        }

        /// <summary>
        /// Delegates one cycle to the current algorithm; with none set it sleeps 250 ms so Run does
        /// not spin.
        /// </summary>
        private void ScanCycle()
        {
            Scanner.Algorithm.ScanAlgorithm scanner = _algorithmManager.algorithm;
            if (scanner != null)
                scanner.ScanCycle(this);
            else
                Thread.Sleep(250);
        }
    }
}
