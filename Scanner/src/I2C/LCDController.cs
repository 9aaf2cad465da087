/*
 * Drives the scanner's character LCD module over I2C. Each RunCycle call reads a one-byte command
 * from the module, answers it on the third line, and steps the fourth line through a status
 * sequence keyed to the cycle count. Before that, RunCycle serves work handed in from other
 * threads: a deferred line write, an LCD firmware upload through the module's IAP mode, and the
 * LCD and button production tests. Each of those takes over the cycle and returns early. Other
 * threads pass requests in through locked setters and AutoResetEvents and read results back the
 * same way. Every frame sent to the module ends in an 8-bit additive checksum built by SetCmd,
 * SetCmdFromString or the IAP senders.
 */
using System;
using System.Collections.Generic;
using Scanner.Util;
using System.Threading;
using Microsoft.Win32;

namespace Scanner.I2C
{
    /// <summary>
    /// Singleton reached through Instance. Line writes and the frame builders are static, so
    /// WriteLineAsync and Restart work without the instance. Test and firmware state is mostly
    /// instance data, guarded by one lock object per group of fields.
    /// </summary>
    class LCDController
    {
        #region DataMembers
        /// <summary>
        /// Payload bytes per firmware page. UpdateLcdFirmware slices the image by this size and
        /// SendFirmwarePage copies this many bytes into each page frame.
        /// </summary>
        private const int PAGE_SIZE = 64;
        /// <summary>
        /// Milliseconds to pause after a polled command has been handled, after a clear command and
        /// after Restart queues its text. It also sets the pace between RunCycle polls.
        /// </summary>
        private const int GET_COMMAND_DELAY = 1000;
        /// <summary>
        /// Seconds that a third-line value printed by a command stays up before the idle
        /// panel-status line may replace it.
        /// </summary>
        private const int POST_REPLY_DELAY = 5;
        /// <summary>
        /// Milliseconds PrintLcdFourthLine waits for the LAN, database or server-communication
        /// event before judging that state.
        /// </summary>
        private const int LCD_INFO_DELAY = 30000;
        /// <summary>
        /// Milliseconds to sleep before reading an acknowledge byte, or between non-matching
        /// replies while polling for one.
        /// </summary>
        private const int WAIT_ACKNOWLEDGE_TIMEOUT = 50;
        /// <summary>
        /// Reply byte meaning no command is pending. ExecuteLcdCommand treats it as a plain refresh
        /// of the third line.
        /// </summary>
        public const byte NO_COMMAND = 0xFF;
        /// <summary>
        /// Reply bytes the module returns on a one-byte read. ExecuteLcdCommand maps each one to a
        /// third-line printout or to an action on StartupManager.
        /// </summary>
        public const byte SCANNER_ID_COMMAND = 0x50;
        public const byte SCANNER_FIRMWARE_COMMAND = 0x51;
        public const byte SCANNER_HARDWARE_COMMAND = 0x53;
        public const byte SCANNER_SOFTWARE_COMMAND = 0x54;
        public const byte PP1_INFO_COMMAND = 0x55;
        public const byte PP2_INFO_COMMAND = 0x56;
        public const byte PP3_INFO_COMMAND = 0x57;
        public const byte PP4_INFO_COMMAND = 0x58;
        public const byte CC1_INFO_COMMAND = 0x59;
        public const byte CC2_INFO_COMMAND = 0x5A;
        public const byte CC3_INFO_COMMAND = 0x5B;
        public const byte CC4_INFO_COMMAND = 0x5C;
        /// <summary>
        /// Query opcodes that GetLcdInfo sends as 22-byte frames. The module answers each with a
        /// single byte.
        /// </summary>
        public const byte LCD_FIRMWARE_COMMAND = 0x13;
        public const byte LCD_HARDWARE_COMMAND = 0x14;
        /// <summary>
        /// Unlike LCD_FIRMWARE_COMMAND, this byte arrives as a polled command and prints the cached
        /// LCD firmware version string.
        /// </summary>
        public const byte LCD_FIRMWARE_COMMAND_PRINT = 0x52;
        public const byte PANEL_SCAN_FREQ_COMMAND = 0x23;
        public const byte PATCH_CORD_SCAN_FREQ_COMMAND = 0x24;
        public const byte DELAY_SETUP_PANEL_COMMAND = 0x25;
        public const byte DELAY_SETUP_PORT_COMMAND = 0x26;
        public const byte SCANNER_CONNECTION_TYPE_COMMAND = 0x27;
        public const byte SERVER_IP_COMMAND = 0x28;
        public const byte SERVER_WEBSERVICE_NAME_COMMAND = 0x29;
        public const byte CURRENT_SCAN_METHOD_COMMAND = 0x2E;
        public const byte RUN_PANEL_SCAN_COMMAND = 0x2A;
        public const byte RUN_PATCH_CORD_SCAN_COMMAND = 0x2B;
        public const byte SCANNER_RESET_COMMAND = 0x2C;
        public const byte RESTORE_TO_DEFAULT_COMMAND = 0x2D;
        public const byte NEW_INSTALLATION_COMMAND = 0x2F;
        public const byte QUICK_NEW_INSTALLATION_COMMAND = 0x30;
        public const byte RESUME_LAST_STATE_COMMAND = 0x31;
        public const byte RESUME_FROM_SERVER_COMMAND = 0x32;
        public const byte FACTORY_COMMAND = 0x33;
        public const byte DHCP_STATUS_COMMAND = 0x40;
        public const byte ENABLE_DHCP_COMMAND = 0x41;
        public const byte DISABLE_DHCP_COMMAND = 0x42;
        public const byte DOMAIN_COMMAND = 0x43;
        public const byte DEFAULT_GATEWAY_COMMAND = 0x44;
        public const byte SUBNET_MASK_COMMAND = 0x45;
        public const byte IP_ADDRESS_COMMAND = 0x46;
        public const byte DHCP_IP_ADDRESS_COMMAND = 0x47;
        public const byte DHCP_SUBNET_MASK_COMMAND = 0x48;
        public const byte DHCP_GATEWAY_COMMAND = 0x49;
        public const byte DHCP_DNS_COMMAND = 0x4A;
        public const byte DHCP_SERVER_COMMAND = 0x4B;
        public const byte RENEW_IP_ADDRESS_COMMAND = 0x4C;
        /// <summary>
        /// Sent as queries by GetLcdMemoryInfo. If the module echoes the opcode back, it is taken
        /// to have no memory information and defaults are used.
        /// </summary>
        public const byte LCD_MEMORY_SIZE = 0x4D;
        public const byte LCD_SECTOR_SIZE = 0x4E;
        /// <summary>
        /// Start and stop opcodes for the LCD production test. executetestWithAcknowledge waits for
        /// the module to echo them back.
        /// </summary>
        public const byte LCD_TEST_START_OPCODE = 0x18;
        public const byte LCD_TEST_STOP_COMMAND = 0x19;
        /// <summary>
        /// Button test opcodes. A test frame is BUTTON_TEST_FIRST_COMMAND or
        /// BUTTON_TEST_START_NO_TIMEOUT_COMMAND followed by one of the per-button codes below.
        /// BUTTON_TEST_FINISHED_OPCODE ends the test mode.
        /// </summary>
        public const byte BUTTON_TEST_FINISHED_OPCODE = 0x1B;
        public const byte BUTTON_TEST_FIRST_COMMAND = 0x1A;
        public const byte LEFT_BUTTON_TEST_SECOND_COMMAND = 0x01;
        public const byte DOWN_BUTTON_TEST_SECOND_COMMAND = 0x04;
        public const byte OK_BUTTON_TEST_SECOND_COMMAND = 0x05;
        public const byte UP_BUTTON_TEST_SECOND_COMMAND = 0x03;
        public const byte RIGHT_BUTTON_TEST_SECOND_COMMAND = 0x02;
        /// <summary>
        /// Result bytes the module returns while a button test runs. Any other byte is treated as
        /// "still waiting".
        /// </summary>
        public const byte BUTTON_TEST_FAILED = 0x66;
        public const byte BUTTON_TEST_SECCEDDED = 0x99;
        /// <summary>
        /// Opcodes that enter and leave the button test mode used by the for-ever test.
        /// ExecuteButtonTestForEver also reuses the start opcode as the first byte of each
        /// per-button request.
        /// </summary>
        public const byte BUTTON_TEST_START_NO_TIMEOUT_COMMAND = 0x1C;
        public const byte BUTTON_TEST_STOP_NO_TIMEOUT_COMMAND = 0x1D;
        /// <summary>
        /// Only this exact third-line text gets through WriteLineAsync and WriteLine once
        /// AppRestart is set.
        /// </summary>
        private const string THIRD_LINE_RESTART_TEXT = "Restarting...";

        public static uint LCD_I2C_ADDRESS = 0x0E;
        /// <summary>
        /// Length of a normal frame: one opcode byte, up to 20 payload bytes, and a trailing
        /// checksum byte.
        /// </summary>
        private static int COMMAND_SIZE = 22; 
        /// <summary>
        /// Frame length of the IAP alive query sent by AreAliveLcdIAP.
        /// </summary>
        private static int IAP_COMMAND_SIZE = 12;
        /// <summary>
        /// IAP frame length: SOM byte, length byte, opcode, page number, 64 data bytes and a
        /// checksum, which is 4 + 64 + 1 = 69.
        /// </summary>
        private static int PAGE_COMMAND_SIZE = 69;
        /// <summary>
        /// Both restart opcodes are 0x25. RestartToIAP sends it as the first byte of a 22-byte
        /// frame, while RestartToMain sends it third in a 69-byte frame after SOM_OPCODE and a zero
        /// length.
        /// </summary>
        private static int RESTART_TO_IAP_FIRST_COMMAND = 0x25;
        private static int RESTART_TO_MAIN_OPCODE = 0x25;
        private static int ARE_ALIVE_LCD_IAP_OPCODE = 0x22;
        /// <summary>
        /// Replies that AreAliveLcdIAP and RestartToMain require as proof of success.
        /// </summary>
        private static byte ARE_ALIVE_LCD_IAP_ANS = 0x72;
        private static byte RESTART_TO_MAIN_ANS = 0xFF;
        private static int SEND_FIRMWARE_PAGE_OPCODE = 0x26;
        /// <summary>
        /// First byte of every frame sent while the module is in IAP mode.
        /// </summary>
        private static int SOM_OPCODE = 0x16;
        /// <summary>
        /// Opcodes that SetCmdFromString puts in front of the text for the third and fourth display
        /// lines.
        /// </summary>
        private static byte THIRD_LINE_OPCODE = 0x11;
        private static byte FOURTH_LINE_OPCODE = 0x12;

        /// <summary>
        /// Guards _isLongTestInProgress, which other threads read through IsLongTestInProgress
        /// while RunCycle is busy in a test.
        /// </summary>
        private object _isLongTestInProgressLocker = new object();
        /// <summary>
        /// Set after a successful firmware upload, once the LCD properties have been read again.
        /// </summary>
        public AutoResetEvent InitAfterUpdateCompletedEvent = new AutoResetEvent(false);
        private object _lcdPropertiesLocker = new object();
        private object _lcdFwParamsLocker = new object();
        /// <summary>
        /// Set by ExecuteLcdProductionTest after each start or stop of the LCD test, once
        /// _lcdProductionTestResult holds the outcome.
        /// </summary>
        public AutoResetEvent ProductionTestFinishedEvent = new AutoResetEvent(false);
        private object _lcdProductionTestLocker = new object();
        private object _buttonTestLocker = new object();
        /// <summary>
        /// Set by ExecuteButtonsTest once _buttonsProductionTestResult is ready.
        /// </summary>
        public AutoResetEvent ButtonsTestFinishedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Start and stop signals for the for-ever button test, polled by RunCycle and
        /// ExecuteButtonTestForEver with 10 ms waits. Being auto-reset, each Set is consumed by
        /// whichever wait sees it first.
        /// </summary>
        public AutoResetEvent StartButtonsTestForEverEvent = new AutoResetEvent(false);
        public AutoResetEvent StopButtonsTestForEverEvent = new AutoResetEvent(false);
        private object _buttonToTestLocker = new object();
        private object _buttonTestResultsLocker = new object();
        /// <summary>
        /// One pass flag per button, at index button number minus one, for buttons 1 to 5. The
        /// button tests clear a flag before testing and write the outcome back afterwards.
        /// </summary>
        bool[] _buttonTestResults = new bool[5];
        /// <summary>
        /// Set by RunCycle each time a for-ever button run ends with its request acknowledged.
        /// </summary>
        public AutoResetEvent ButtonsTestResultsReadyEvent = new AutoResetEvent(false);

        /// <summary>
        /// States that PrintLcdFourthLine picks and PrintCurrentStateToFourthLine turns into
        /// fourth-line text. States without a case there, such as DefaultState, print a blank line.
        /// </summary>
        public enum LcdScannerState
        {
            PowerOk = 0,
            SoftwareOk = 1,
            FirmwareOk = 2,
            DatabaseOK = 3,
            DatabaseFailed = 4,
            LanOk = 5,
            LanFailed = 6,
            Scanning = 7,
            CommToSrvSuccess = 8,
            CommToSrvFailed = 9,
            PatchCordScan = 10,
            DefaultState = 11,
            ServerIsDown = 12,
            IdleState = 13
        }

        /// <summary>
        /// Each value is the RunCycle count at which the fourth line switches to that item, so the
        /// startup sequence advances every second cycle from 1 to 11.
        /// </summary>
        public enum ForthLineInfoType
        {
            Power = 0x01,
            Firmware = 0x03,
            Lan = 0x05,
            Database = 0x07,
            Software = 0x09,
            CommToSrv = 0x0B,
            DefaultInfo = 0x0D
        }

        /// <summary>
        /// Server-communication result, published through ScannerServerCommState. Only CommSuccess
        /// counts as OK on the display.
        /// </summary>
        public enum ScannerServerCommStateType
        {
            Undefined = 0,
            CommSuccess,
            ComFailure
        }
        /// <summary>
        /// LAN state, published through ScannerLanState. Only Up shows as OK; Undefined and Down
        /// both show as a failure.
        /// </summary>
        public enum ScannerLanStateType
        {
            Undefined = 0,
            Up,
            Down
        }
        /// <summary>
        /// The two display lines this class writes. WriteLine accepts only 3 and 4.
        /// </summary>
        public enum LinesPosition
        {
            THIRD_LINE = 3,
            FOURTH_LINE = 4
        }

        /// <summary>
        /// From cycle 13 on, Scanning keeps the fourth line in the scanning state and
        /// FinishedScanning switches it to the idle summary.
        /// </summary>
        public enum ScannerScanStateType
        {
            Scanning = 0,
            FinishedScanning = 1
        }


        /// <summary>
        /// Per-panel presence flags keyed by zero-based panel index. The constructor fills every
        /// index, so later lookups by index find an entry. Guarded by _panelsLocker.
        /// </summary>
        private Dictionary<byte, bool> _ccPanelsStatus = new Dictionary<byte, bool>();
        private Dictionary<byte, bool> _ppPanelsStatus = new Dictionary<byte, bool>();
        private object _panelsLocker = new object();
        /// <summary>
        /// Each lock guards the state field of the same name declared at the end of the class. The
        /// paired events wake PrintLcdFourthLine when that state is published.
        /// </summary>
        private object _scannerLanStateLock = new Object();
        public AutoResetEvent LanLoaded = new AutoResetEvent(false);
        private object _scannerScanStateLock = new Object();
        private object _scannerServerCommStateLock = new Object();
        public AutoResetEvent CommStateLoaded = new AutoResetEvent(false);
        public AutoResetEvent DbLoaded = new AutoResetEvent(false);

        /// <summary>
        /// Count of RunCycle calls. Zero means the first cycle, which does one-time setup, and the
        /// count also selects the fourth-line item.
        /// </summary>
        private int _loopNum;
        /// <summary>
        /// Time of the last command printout on the third line. The idle refresh waits
        /// POST_REPLY_DELAY seconds past it.
        /// </summary>
        private DateTime _lastUpdated;
        /// <summary>
        /// While false, ExecuteButtonTest keeps resending its button request. A success sets it
        /// back to true.
        /// </summary>
        private static bool _stopButtonTest = true;
        /// <summary>
        /// Tracks whether the module is already in no-timeout button test mode, so
        /// ExecuteButtonTestForEver sends the enter opcode only once per session.
        /// </summary>
        private static bool _doesMcInButtonTestMode = false;
        /// <summary>
        /// Set only when the module has acknowledged leaving the for-ever test. RunCycle checks it
        /// to decide whether a failed run ends the session.
        /// </summary>
        private static bool _exitButtonTestInI2cTest = false;
        /// <summary>
        /// Pending firmware upload: a flag, the image length and the image bytes.
        /// SetLcdFwParameters writes them under _lcdFwParamsLocker, and UpdateLcdFirmware reads
        /// them while RunCycle holds that lock.
        /// </summary>
        private static bool _updateLcdFirmwareParam = false;
        private static int _sizeLeft = 0;
        private static byte[] _allLeftData = null;
        private bool _isLongTestInProgress;
        private static object _appRestartLocker = new object();
        /// <summary>
        /// Once set by Restart, WriteLine drops every write except the restart text on the third
        /// line. This class has no code that clears it.
        /// </summary>
        private static bool _appRestart = false;

        /// <summary>
        /// Fourth-line state chosen by PrintLcdFourthLine. NO_COMMAND handling also reads it to
        /// tell idle from startup.
        /// </summary>
        private LcdScannerState _currentState;

        /// <summary>
        /// Values read from the module. Zero means not yet read, so each property getter queries
        /// the module again while its value is still zero.
        /// </summary>
        private byte _lcdFwVersionByte;
        private byte _lcdHwVersionByte;
        private byte _lcdFwMemorySize;
        private byte _lcdFwSectorSize;

        /// <summary>
        /// LCD production test state. SetLcdProductionTestParameters sets the request flags, and
        /// _lcdInMiddleOfTest keeps RunCycle parked between a start and its stop. All of it is
        /// guarded by _lcdProductionTestLocker.
        /// </summary>
        private bool _startLcdProductionTest;
        private bool _lcdProductionTestMode;
        private bool _lcdProductionTestResult;
        private bool _lcdInMiddleOfTest;

        /// <summary>
        /// One-shot button test request and result, guarded by _buttonTestLocker. The for-ever test
        /// uses _buttonsForEverTestMode and _buttonToBeTestedForEver instead.
        /// </summary>
        private bool _buttonsProductionTestResult;
        private int _buttonToBeTested;
        private bool _buttonsProductionTestMode;
        private bool _buttonsForEverTestMode;
        private int _buttonToBeTestedForEver;


        #endregion

        #region CTOR
        /// <summary>
        /// Private so that the class is only built through Instance. The panel dictionaries are
        /// filled inside the lock before the scan event is hooked, so an early status update finds
        /// every key already present.
        /// </summary>
        LCDController()
        {
            _lcdFwVersionByte = 0;
            _loopNum = 0;
            _currentState = LcdScannerState.PowerOk;
            _lastUpdated = DateTime.Now;
            lock (_panelsLocker)
            {
                // Adds one entry per panel index, 0 to NUMBER_OF_PANELS - 1, all false.
                // PreparePanelLineForLcd and UpdateDictionary index these keys directly.
                for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
                {
                    _ccPanelsStatus.Add(i, false);
                    _ppPanelsStatus.Add(i, false);
                }
            }

            // Panel presence changes arrive through this static event. SetScannerPanelsStatus
            // copies them into the dictionaries that the default third line reads.
            Algorithm.BasicScan.PanelsStatusUpdatedEvent += new Algorithm.BasicScan.PanelsStatusUpdated(SetScannerPanelsStatus);
        }
        #endregion

        /// <summary>
        /// RunCycle sets this to true while it is inside a production, button or for-ever button
        /// test, and back to false when it leaves.
        /// </summary>
        public bool IsLongTestInProgress
        {
            get
            {
                lock (_isLongTestInProgressLocker)
                {
                    return _isLongTestInProgress;
                }
            }
            set
            {
                lock (_isLongTestInProgressLocker)
                {
                    _isLongTestInProgress = value;
                }
            }
        }

        /// <summary>
        /// Static and not locked. ExecuteButtonTest sets it to true on success, and its retry loop
        /// runs only while it is false.
        /// </summary>
        public static bool StopButtonTest
        {
            get { return _stopButtonTest; }
            set { _stopButtonTest = value; }
        }

        /// <summary>
        /// True once a for-ever button session has been stopped with the module's acknowledge.
        /// ExecuteButtonTestForEver resets it at the start of each run.
        /// </summary>
        public static bool ExitButtonTestInI2cTest
        {
            get
            {
                return _exitButtonTestInI2cTest;
            }
        }

        /// <summary>
        /// Lazy read of the LCD firmware version. A zero value makes the getter run
        /// InitLcdProperties, which queries all four values and then sends a clear command, so the
        /// first access can block for more than a second.
        /// </summary>
        public byte LcdFwVersionByte
        {
            get
            {
                lock (_lcdPropertiesLocker)
                {
                    if (_lcdFwVersionByte == 0)
                    {
                        InitLcdProperties();
                    }
                    return _lcdFwVersionByte;
                }            
            }
        }

        public byte LcdHwVersionByte
        {
            get
            {
                lock (_lcdPropertiesLocker)
                {
                    if (_lcdHwVersionByte == 0)
                    {
                        InitLcdProperties();
                    }
                    return _lcdHwVersionByte;
                }
            }
        }

        /// <summary>
        /// Formats the firmware version byte with the same helper the panels use. Reading it can
        /// trigger the lazy module query.
        /// </summary>
        public string LcdFwVersionString
        {
            get
            {
                return Panel.GetDecoratedSoftwareVersion(LcdFwVersionByte);
            }           
        }

        /// <summary>
        /// Same lazy pattern as LcdFwVersionByte. GetLcdMemoryInfo stores a fallback value when the
        /// module echoes the query opcode or a read throws.
        /// </summary>
        public byte LcdFwMemorySize
        {
            get
            {
                lock (_lcdPropertiesLocker)
                {
                    if (_lcdFwMemorySize == 0)
                    {
                        InitLcdProperties();
                    }
                    return _lcdFwMemorySize;
                }
            }
        }

        public byte LcdFwSectorSize
        {
            get
            {
                lock (_lcdPropertiesLocker)
                {
                    if (_lcdFwSectorSize == 0)
                    {
                        InitLcdProperties();
                    }
                    return _lcdFwSectorSize;
                }
            }
        }

        /// <summary>
        /// Queries firmware and hardware versions, then memory and sector size, then refreshes the
        /// third line through SendClearCommand. Callers hold _lcdPropertiesLocker. The results of
        /// the two query helpers are not checked, so true only means no exception escaped.
        /// </summary>
        private bool InitLcdProperties()
        {
            try
            {
                GetLcdInfo(ref _lcdFwVersionByte, ref _lcdHwVersionByte);
                GetLcdMemoryInfo(ref _lcdFwMemorySize, ref _lcdFwSectorSize);
                SendClearCommand();
                return true;
            }
            // in case of ThreadAbortException by outside code 
            catch(ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Console.Log.Instance.WriteLine("Error in getLcdInfo (Console) , Error: " + ex.Message, Console.Log.Severity.Error);
                return false;
            }
        }




        #region Public Function

        /// <summary>
        /// Arms a firmware upload. The next RunCycle sees the flag, runs UpdateLcdFirmware, and
        /// clears the flag only after a full upload and restart succeed. Until then, each cycle
        /// tries the upload again.
        /// </summary>
        public void SetLcdFwParameters( bool updateLcdFwParams,int sizeLeft, byte[] allDataLeft )
        {
            lock( _lcdFwParamsLocker )
            {
                _updateLcdFirmwareParam = updateLcdFwParams;
                _sizeLeft = sizeLeft;
                _allLeftData = allDataLeft;
            }
        }

        /// <summary>
        /// A call with (true, true) starts the LCD test and keeps RunCycle waiting. A later call
        /// with (false, true) stops it. Each run sets ProductionTestFinishedEvent once the result
        /// is ready.
        /// </summary>
        public void SetLcdProductionTestParameters( bool startTest, bool testMode )
        {
            lock( _lcdProductionTestLocker )
            {
                _startLcdProductionTest = startTest;
                _lcdProductionTestMode = testMode;
            }
        }

        /// <summary>
        /// Result of the most recent LCD test start or stop, read after
        /// ProductionTestFinishedEvent.
        /// </summary>
        public bool GetLcdProductionTestResults()
        {
            lock( _lcdProductionTestLocker )
            {
                return _lcdProductionTestResult;
            }
        }

        /// <summary>
        /// Queues a one-shot test of button buttonNum, 1 to 5, which the next RunCycle runs through
        /// ExecuteButtonsTest.
        /// </summary>
        public void SetButtonsTestParameters( int buttonNum, bool testMode )
        {
            lock( _buttonTestLocker)
            {
                _buttonToBeTested = buttonNum;
                _buttonsProductionTestMode = testMode;
            }
        }

        public bool GetButtonsTestResults()
        {
            lock( _buttonTestLocker )
            {
                return _buttonsProductionTestResult;
            }
        }

        /// <summary>
        /// Button number, 1 to 5, used by the next for-ever run when StartButtonsTestForEverEvent
        /// fires.
        /// </summary>
        public int ButtonToTest
        {
            get 
            {
                lock (_buttonToTestLocker)
                {
                    return _buttonToBeTestedForEver;
                }
            }
            set
            {
                lock (_buttonToTestLocker)
                {
                    _buttonToBeTestedForEver = value;
                }
            }
        }
        /// <summary>
        /// Returns the live array, not a copy, so a reader sees the tests' later writes to its
        /// elements.
        /// </summary>
        public bool[] ButtonTestResults
        {
            get
            {
                lock (_buttonTestResultsLocker)
                {
                    return _buttonTestResults;
                }
            }
            set
            {
                lock (_buttonTestResultsLocker)
                {
                    _buttonTestResults = value;
                }
            }
        }

        public static bool AppRestart
        {
            get
            {
                lock (_appRestartLocker)
                {
                    return _appRestart;
                }
            }

            set
            {
                lock (_appRestartLocker)
                {
                    _appRestart = value;
                }
            }
        }

        #endregion

        #region Singelton

        /// <summary>
        /// Creates the controller on first access. The constructor subscribes to the panel status
        /// event, so that subscription also starts here.
        /// </summary>
        public static LCDController Instance
        {
            get
            {
                if ( _instance == null )
                {
                    _instance = new LCDController();
                }
                return _instance;
            }
        }

        #endregion
        #region Private Functions
        #region RunCycle
        private static LCDController _instance = null;

        /// <summary>
        /// One-slot queue for a line write that arrived outside the LCD's I2C cycle. A newer
        /// request overwrites an older one that has not yet been written.
        /// </summary>
        private static object _nextWriteLineDataLocker = new Object();
        private static bool _nextWriteLineRequested = false;
        private static int _nextWriteLineNumber;
        private static string _nextWriteLineText;

        /// <summary>
        /// Each command printout writes the third line and stamps _lastUpdated, so the idle panel
        /// line does not cover the answer for the next POST_REPLY_DELAY seconds.
        /// </summary>
        private void PrintScannerFirmwareToLcd()
        {
            WriteLine(3, ScannerProxy.FirmwareVersion);
            _lastUpdated = DateTime.Now;
        }

        private void PrintLcdFirmwareToLcd()
        {
            WriteLine(3, LcdFwVersionString);
            _lastUpdated = DateTime.Now;
        }

        private void PrintScannerHardwareToLcd()
        {
            WriteLine(3, ScannerProxy.HardwareVersion);
            _lastUpdated = DateTime.Now;
        }
        private void PrintScannerSoftwareToLcd()
        {
            WriteLine(3, GeneralParams.SwVersionString);
            _lastUpdated = DateTime.Now;
        }
        private void PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType type, byte panelNum)
        {
            WriteLine(3, PanelInfoLine(type,panelNum));
            _lastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Reads the answer from the TCP/IP parameters key of the adapter in the local machine
        /// registry. DHCP status becomes one of two fixed texts, and the other values go through
        /// RegVal2Str. Values that are missing fall back to an empty string, or to an all-zero
        /// address for the DHCP-assigned values.
        /// </summary>
        private void PrintNetworkInfoToLcd( NetworkInfoType infoType )
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Comm\\EMAC1\\Parms\\TCPIP", false);
            string textToDisplay;
            switch (infoType)
            {
                case NetworkInfoType.DhcpStatus:
                    {
                        // EnableDHCP is read as an integer that defaults to 0, so a missing value
                        // shows as disabled.
                        int isEnabled = (int)key.GetValue("EnableDHCP", 0);
                        if (isEnabled == 0)
                        {
                            textToDisplay = "DHCP disabled";
                        }
                        else
                        {
                            textToDisplay = "DHCP enabled";
                        }
                    } break;
                case NetworkInfoType.Domain:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("Domain", ""));
                    } break;
                case NetworkInfoType.DefaultGateway:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("DefaultGateway", ""));
                    } break;
                case NetworkInfoType.SubnetMask:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("Subnetmask", ""));
                    } break;
                case NetworkInfoType.IpAddress:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("IpAddress", ""));
                    } break;
                case NetworkInfoType.DhcpIpAddress:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("DhcpIpAddress", "0.0.0.0"));
                    } break;
                case NetworkInfoType.DhcpSubnetMask:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("DhcpSubnetMask", "0.0.0.0"));
                    } break;
                case NetworkInfoType.DhcpGateway:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("DhcpDefaultGateway", "0.0.0.0"));
                    } break;
                case NetworkInfoType.DhcpDns:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("DhcpDNS", "0.0.0.0"));
                    } break;
                case NetworkInfoType.DhcpServer:
                    {
                        textToDisplay = Scanner.Util.Configuration.RegVal2Str(key.GetValue("DhcpServer", "0.0.0.0"));
                    } break;
                default:
                    {
                        textToDisplay = "";
                    } break;
            }
            WriteLine(3, textToDisplay);
            _lastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Registry values PrintNetworkInfoToLcd can show, one per network query command in
        /// ExecuteLcdCommand.
        /// </summary>
        public enum NetworkInfoType
        {
            DhcpStatus = 0,
            Domain = 1,
            DefaultGateway = 2,
            SubnetMask = 3,
            IpAddress = 4,
            DhcpIpAddress = 5,
            DhcpSubnetMask = 6,
            DhcpGateway = 7,
            DhcpDns = 8,
            DhcpServer = 9
        }

        private void PrintScannerIdToLcd()
        {
            int scannerId = GeneralParams.ScannerId;
            // For example, scanner id 12 prints "SC12".
            string scannerIdString = "SC" + scannerId.ToString();
            WriteLine(3, scannerIdString);
            _lastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Unlike the command printouts, this leaves _lastUpdated alone, so while idle it repeats
        /// on every NO_COMMAND cycle.
        /// </summary>
        private void PrintDefaultThirdLine()
        {
            WriteLine(3, PreparePanelLineForLcd());
        }

        /// <summary>
        /// Builds "PP:" plus one character per panel, then " CC:" plus one per panel: the panel
        /// number if present, otherwise "-". For example, with four panels where PP 1 and 3 and CC
        /// 2 are present, the result is "PP:1-3- CC:-2--". Returns null if building the line
        /// throws.
        /// </summary>
        private string PreparePanelLineForLcd()
        {
            try
            {
                lock (_panelsLocker)
                {
                    string lcdThirdLineText = "PP:";
                    byte i;
                    for (i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
                    {
                        if (_ppPanelsStatus[i])
                        {
                            lcdThirdLineText += (i + 1).ToString();
                        }
                        else
                        {
                            lcdThirdLineText += "-";
                        }
                    }
                    lcdThirdLineText += " CC:";
                    for (i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
                    {
                        if (_ccPanelsStatus[i])
                        {
                            lcdThirdLineText += (i + 1).ToString();
                        }
                        else
                        {
                            lcdThirdLineText += "-";
                        }
                    }
                    return lcdThirdLineText;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Shown on the third line in every state except idle, as the startup text for the
        /// configured scan method.
        /// </summary>
        private void PrintThirdStartupLine()
        {
            PrintConfugurationParametersToLcd(ScannerParametersInfoType.ScanMethod);
        }

        /// <summary>
        /// Takes a one-based panel number but passes the zero-based index to GetPanel. The result
        /// reads like "PP2 SW:&lt;sw&gt; HW:&lt;hw&gt;", or "Disconnected Panel" when GetPanel
        /// returns null. On an exception, the text built so far, an empty string, is returned.
        /// </summary>
        private string PanelInfoLine(Scanner.WebService.ScannerPortType type, byte panelNum)
        {
            string panelInfo = "";
            try
            {
                Panel panel = StartupManager.Instance._scanner.GetPanel(type, (byte)(panelNum - 1));
                if (panel == null)
                {
                    panelInfo = "Disconnected Panel";
                }
                else
                {
                    string softwareVersion = Panel.GetDecoratedSoftwareVersion(panel.SoftwareVersion);
                    string hardwareVersion = Panel.GetDecoratedHardwareVersion(panel.HardwareVersion);
                    panelInfo = type.ToString() + panelNum.ToString() + 
                                " SW:" + softwareVersion + " HW:" + hardwareVersion;
                }
                return panelInfo;
            }
            catch (Exception)
            {
                return panelInfo;
            }
        }

        /// <summary>
        /// Looks up one configuration value, falling back to 0 or an empty string, and writes it to
        /// the third line. Types with no case, and scan methods the inner switch does not list,
        /// write an empty line.
        /// </summary>
        private void PrintConfugurationParametersToLcd(ScannerParametersInfoType type)
        {
            string value = "";
            switch(type)
            {
                case ScannerParametersInfoType.PanelDelay:
                    {
                        int panelDelay = GetIntConfigurationValueWithDefaultValue(Configuration.KEY_PANEL_DELAY, 0);
                        value = panelDelay.ToString();
                    } break;
                case ScannerParametersInfoType.PortDelay:
                    {
                        int portDelay = GetIntConfigurationValueWithDefaultValue(Configuration.KEY_PORT_DELAY,0);                        
                        value = portDelay.ToString();                        
                    } break;
                case ScannerParametersInfoType.ConnectionType:
                    {
                        value = GetStringConfigurationValueWithDefaulValue(Configuration.KEY_CONNECT_TYPE, "");
                    } break;
                case ScannerParametersInfoType.WebServiceIp:
                    {
                        // The web service address setting is split on '/'. For a value "a/b/c",
                        // the IP query shows "a" and the name query below shows "b". With no '/',
                        // the name query shows nothing.
                        value = GetStringConfigurationValueWithDefaulValue(Configuration.KEY_WEB_SERVICE_ADDRESS, "");
                        string[] splittedValue = value.Split(new Char[] { '/' });
                        value = splittedValue[0];
                    }break;
                case ScannerParametersInfoType.WebServiceName:
                    {
                        value = GetStringConfigurationValueWithDefaulValue(Configuration.KEY_WEB_SERVICE_ADDRESS, "");
                        string[] splittedValue = value.Split(new Char[] { '/' });
                        if(splittedValue.Length > 1)
                        {
                            value = splittedValue[1];
                        }
                        else
                        {
                            value = "";
                        }
                    }break;
                case ScannerParametersInfoType.PanelScanFreq:
                    {
                        value = GetStringConfigurationValueWithDefaulValue(Configuration.KEY_CONDUCT_FULL_PANEL_SCAN, "");
                    } break;
                case ScannerParametersInfoType.PatchCordScanFreq:
                    {
                        value = GetStringConfigurationValueWithDefaulValue(Configuration.KEY_CONDUCT_FULL_PATCHCORD_SCAN, "");
                    } break;
                case ScannerParametersInfoType.ScanMethod:
                    {
                        string scanMethod = GetStringConfigurationValueWithDefaulValue(Configuration.KEY_SCANNING_METHOD, "");
                        switch(scanMethod)
                        {
                            case "NewInstallation":
                                {
                                    value = "New Installation...";
                                }break;
                            case "QuickNewInstallation":
                                {
                                    value = "Quick New Install...";
                                } break;
                            case "ResumeFromServer":
                                {
                                    value = "Resume From Server..";
                                } break;
                            case "ResumeLastState":
                                {
                                    value = "Resume Last State...";
                                } break;
                            case "Factory":
                                {
                                    value = "Factory...";
                                } break;
                            default:
                                {
                                } break;
                        }
                    } break;

                default:
                    {
                    } break;
            }
            WriteLine(3, value);
            _lastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Uses Configuration's typed TryGetValue and returns defaultValue when it fails.
        /// </summary>
        private int GetIntConfigurationValueWithDefaultValue(string paramName, int defaultValue)
        {
            int value;
            if (!Configuration.Instance.TryGetValue(paramName, out value))
            {
                value = defaultValue;
            }
            return value;
        }
        private string GetStringConfigurationValueWithDefaulValue(string paramName, string defaultValue)
        {
            string value;
            if (!Configuration.Instance.TryGetValue(paramName, out value))
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Configuration values PrintConfugurationParametersToLcd can show, selected by the setup
        /// commands in ExecuteLcdCommand and by the startup third line.
        /// </summary>
        public enum ScannerParametersInfoType
        {
            PanelDelay = 0,
            PortDelay,
            ConnectionType,
            WebServiceIp,
            WebServiceName,
            PanelScanFreq,
            PatchCordScanFreq,
            ScanMethod            
        }

        #region Write line functions
        /// <summary>
        /// Writes at once when I2CController reports that the LCD cycle is running. Otherwise it
        /// stores the request, and RunCycle writes it at its next pass. Returns false only when a
        /// restart is in progress and the text is not the restart text; true does not mean the
        /// write reached the display.
        /// </summary>
        public static bool WriteLineAsync(int lineNumber, string text)
        {
            // return if restart in progress but is not destined for the 3rd line of LCD 
            if (AppRestart && text != THIRD_LINE_RESTART_TEXT)
            {
                return false;
            }

			// this condition is to avoid writing to the LCD right before the i2c rum cycle 
			// may cause blank LCD.
            if (I2CController.Instance.IsLCDCycle)
            {
                WriteLine(lineNumber, text);
            }
            // keep it to write in the next i2c cycle
			else
            {
                lock (_nextWriteLineDataLocker)
                {
                    _nextWriteLineNumber = lineNumber;
                    _nextWriteLineText = text;
                    _nextWriteLineRequested = true;
                }
            }
            return true;
        }
        /// <summary>
        /// Called near the start of every RunCycle. It holds the slot lock across the write, so a
        /// concurrent WriteLineAsync waits until the pending line has been sent.
        /// </summary>
        private static void WriteLineIfRequested()
        {
            lock (_nextWriteLineDataLocker)
            {
                if (_nextWriteLineRequested)
                {
                    WriteLine(_nextWriteLineNumber, _nextWriteLineText);
                    _nextWriteLineRequested = false;
                }
            }
        }
        /// <summary>
        /// Routes to the third or fourth line writer. During a restart, the third line accepts only
        /// the restart text and the fourth line accepts nothing. Any line number other than 3 or 4
        /// returns false.
        /// </summary>
        private static bool WriteLine(int lineNumber, string text)
        {
            if (lineNumber == 3)
            {
                if (AppRestart && text != THIRD_LINE_RESTART_TEXT)
                {
                    return false;
                }
                else
                {
                    return writeToLCDThirdLine(text);
                }
            }
            if (lineNumber == 4)
            {
                if(AppRestart)
                {
                    return false;
                }
                else
                {
                    return writeToLCDFourthLine(text);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets AppRestart first, so that from then on only the restart text can reach the display.
        /// The restart text is written or queued, then the method sleeps one poll delay to give
        /// RunCycle a chance to flush it.
        /// </summary>
        internal static void Restart()
        {
            AppRestart = true;
            LCDController.WriteLineAsync
                (
                     3, 
                     THIRD_LINE_RESTART_TEXT
                );
            Thread.Sleep(GET_COMMAND_DELAY);
        }
        #endregion

        #region Scanner Panels Status
        /// <summary>
        /// Handler for BasicScan.PanelsStatusUpdatedEvent. It merges PP or CC updates into the
        /// matching dictionary under _panelsLocker; other port types are ignored, and any exception
        /// is swallowed.
        /// </summary>
        private void SetScannerPanelsStatus(Scanner.WebService.ScannerPortType type, Dictionary<byte, bool> panelsStatus)
        {
            try
            {
                lock (_panelsLocker)
                {
                    if (type == WebService.ScannerPortType.PP)
                    {
                        UpdateDictionary(_ppPanelsStatus, panelsStatus);
                    }
                    else if (type == WebService.ScannerPortType.CC)
                    {
                        UpdateDictionary(_ccPanelsStatus, panelsStatus);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies only indices 0 to NUMBER_OF_PANELS - 1 that appear in the new dictionary. Missing
        /// indices keep their old value, and keys outside that range are ignored.
        /// </summary>
        private void UpdateDictionary(Dictionary<byte, bool> oldDictionary, Dictionary<byte, bool> newDictionary)
        {
            try
            {
                for (byte i = 0; i < ScannerProxy.NUMBER_OF_PANELS; i++)
                {
                    bool tempBool;
                    if (newDictionary.TryGetValue(i, out tempBool))
                    {
                        if (oldDictionary[i] != newDictionary[i])
                        {
                            oldDictionary[i] = newDictionary[i];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// One pass of the LCD loop. First-cycle setup, the pending line write and the update
        /// banners run first. Then the first active job among firmware upload, LCD test, one-shot
        /// button test and for-ever button test takes the cycle and returns. With none active, the
        /// pass reads one command byte, handles it, updates the fourth line and sleeps
        /// GET_COMMAND_DELAY. Any exception ends the pass silently.
        /// </summary>
        public void RunCycle()
        {
            try
            {
                #region update 1st line
                // The first cycle blanks both lines and reads the module properties. It takes the
                // same lock as the lazy property getters.
                if (_loopNum == 0)
                {
                    ClearLcd();
                    lock (_lcdPropertiesLocker)
                    {
                        InitLcdProperties();
                    }
                }

                // Incremented before any early return, so cycles taken by tests or uploads still
                // advance the fourth-line sequence count.
                _loopNum++;
                WriteLineIfRequested();

                // Both update banners can overwrite the third line on the same pass. When both
                // apply, "SW Update" is written last.
                if (StartupManager.Instance.FwInstallStatus.InstallStage == InstallStage.Installing)
                {
                    WriteLine(3, "FW Update");
                }

                // A software install is flagged by the InstallingSW value under SOFTWARE in the
                // local machine registry being 1.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE", false);
                int installingSw = (int)regkey.GetValue("InstallingSW", 0);
                if (installingSw == 1 )
                {
                    WriteLine(3, "SW Update");
                }
                #endregion 1st line

                #region updateLcdFw or productionTest modes and return
                // The parameter lock is held for the whole upload, so SetLcdFwParameters blocks
                // until the attempt ends. The cycle returns whether or not the upload succeeded.
                lock( _lcdFwParamsLocker )
                {
                    if( _updateLcdFirmwareParam )
                    {
                        if( UpdateLcdFirmware() )
                        {
                            lock( _lcdPropertiesLocker )
                            {
                                InitLcdProperties();
                                InitAfterUpdateCompletedEvent.Set();
                            }
                        }
                        GC.Collect();
                        return;
                    }

                }

                // While an LCD test is running or requested, RunCycle stays in this loop and
                // releases the lock between 500 ms sleeps, so a stop request from
                // SetLcdProductionTestParameters can get in. It returns once a stop has run and
                // _lcdInMiddleOfTest is false.
                while( true )
                {
                    lock( _lcdProductionTestLocker )
                    {
                        if( !_lcdProductionTestMode && !_lcdInMiddleOfTest )
                        {
                            break;
                        }
                        IsLongTestInProgress = true;
                        if ( _lcdProductionTestMode )
                        {
                            ExecuteLcdProductionTest();
                            GC.Collect();
                        }
                        if( !_lcdInMiddleOfTest )
                        {
                            IsLongTestInProgress = false;
                            return;
                        }
                    }
                    Thread.Sleep( 500 );
                }

                // A one-shot button test runs once per request, because ExecuteButtonsTest clears
                // the mode flag.
                lock( _buttonTestLocker )
                {
                    if( _buttonsProductionTestMode )
                    {
                        IsLongTestInProgress = true;
                        ExecuteButtonsTest();
                        GC.Collect();
                        IsLongTestInProgress = false;
                        return;
                    }
                 }
                #endregion

                // A start signal seen here both enters for-ever mode and counts as the first run
                // request, since the auto-reset event was consumed by this wait.
                bool startedListeningToRightEvent = false;
                if (StartButtonsTestForEverEvent.WaitOne(10, false))
                {
                    _buttonsForEverTestMode = true;
                    startedListeningToRightEvent = true;
                    IsLongTestInProgress = true;
                }

                // Stays in for-ever mode, checking for start and stop signals about every half
                // second. This blocks normal command polling until the session ends.
                while (_buttonsForEverTestMode)
                {
                    if (StartButtonsTestForEverEvent.WaitOne(10, false) || startedListeningToRightEvent)
                    {
                        startedListeningToRightEvent = false;
                        // ExecuteButtonTestForEver returns false if the out side code closed the master
                        if (ExecuteButtonTestForEver(ButtonToTest, StopButtonsTestForEverEvent))
                        {
                            ButtonsTestResultsReadyEvent.Set();
                        }
                        else if (ExitButtonTestInI2cTest)
                        {
                            _buttonsForEverTestMode = false;
                            SendClearCommand();
                            IsLongTestInProgress = false;
                            return;
                        }

                    }

                    // Handles a stop that arrives between runs. A stop during a run is consumed
                    // inside ExecuteButtonTestForEver and never reaches this wait.
                    if (StopButtonsTestForEverEvent.WaitOne(10, false))
                    {
                        StopExecuteButtonTestForEver();
                        _buttonsForEverTestMode = false;
                        SendClearCommand();
                        IsLongTestInProgress = false;
                        return;
                    }
                    Thread.Sleep(500);
                }

                #region read and execute command received in the cycle and return
                // One-byte read of the module's pending command. A null read skips command
                // handling and the fourth-line update for this pass.
                byte[] opcodePrevOutput = I2CController.Instance.readData(1);
                if (opcodePrevOutput == null)
                {
                    GC.Collect();
                    return;
                }
                ExecuteLcdCommand(opcodePrevOutput[0]);
                PrintLcdFourthLine();
                GC.Collect();
                Thread.Sleep(GET_COMMAND_DELAY);
                #endregion 
            }
            catch(Exception e)
            {
                string exceptionMessage = e.Message;
            }
        }
        #endregion

        #region I2C production commands
        #region FW update
        /// <summary>
        /// Up to three full attempts. Each attempt sends up to three restart-to-IAP frames, waits
        /// one poll delay, and sends up to three alive queries. Only the alive check's result
        /// decides whether pages are sent. The upload succeeds only when every byte was
        /// acknowledged and RestartToMain got its reply; then the request flag is cleared.
        /// </summary>
        private bool UpdateLcdFirmware()
        {
            for( int j = 0; j < 3; j++ )
            {
                bool isSuccess = false;
                for( int i = 0; i < 3; i++ )
                {
                    isSuccess = RestartToIAP();
                    if( isSuccess )
                    {
                        break;
                    }
                }
                Thread.Sleep( GET_COMMAND_DELAY );
                 for( int i = 0; i < 3; i++ )
                {
                    isSuccess = AreAliveLcdIAP();
                    if( isSuccess )
                    {
                        break;
                    }
                }
                if( isSuccess )
                {
                    // Rounds up to whole pages. For example, 130 bytes give (130 + 63) / 64 = 3
                    // pages, of 64, 64 and 2 bytes.
                    int amountOfPages = ( _sizeLeft + PAGE_SIZE - 1 ) / PAGE_SIZE ;
                    int sizeLeft = _sizeLeft;
                    byte[] newPage = _allLeftData;

                    Console.Log.Instance.WriteLine( "starting to send the LCD firmware", Console.Log.Severity.Profile );
                    
                    for( byte i = 0; i < amountOfPages; i++ )
                    {
                        // The last page carries only the remaining bytes. SendFirmwarePage pads it
                        // with zeros to the full page size.
                        int newSize = sizeLeft > PAGE_SIZE ? PAGE_SIZE : sizeLeft;
                                  
                        if( SendFirmwarePage( i, newSize, newPage, PAGE_SIZE ) )
                        {
                            // After an acknowledged page, newPage is rebuilt from the image at
                            // offset (i + 1) * 64. For 130 bytes, the copies start at offsets 64
                            // and 128 and end with an empty array once sizeLeft reaches 0. A
                            // refused page stops the loop with sizeLeft above 0, and the attempt
                            // fails.
                            sizeLeft -= newSize;
                            newPage = new byte[sizeLeft];
                            for( int j1 = 0; j1 < sizeLeft; j1++ )
                            {
                                newPage[j1] = _allLeftData[j1 + ( i + 1 ) * PAGE_SIZE];
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if( sizeLeft == 0 && RestartToMain() )
                    {
                        _updateLcdFirmwareParam = false;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region LCD production commands
        /// <summary>
        /// A start run leaves _lcdInMiddleOfTest true, so RunCycle keeps waiting for the stop. A
        /// stop run clears it and sleeps 2 s first. Both runs publish the result, signal
        /// ProductionTestFinishedEvent, and then refresh the third line.
        /// </summary>
        private void ExecuteLcdProductionTest()
        {
            if( _startLcdProductionTest )
            {
                _lcdProductionTestResult = executeLcdTest( true );
                _lcdProductionTestMode = false;
                _lcdInMiddleOfTest = true;
            }
            else
            {
                _lcdProductionTestResult = executeLcdTest( false );
                _lcdProductionTestMode = false;
                _lcdInMiddleOfTest = false;
                Thread.Sleep( 2000 );
            }
            ProductionTestFinishedEvent.Set();
            Thread.Sleep( 500 );
            SendClearCommand();
        }
        #endregion

        #region Buttons production commands
        /// <summary>
        /// Runs the requested button's test and clears the request. It signals
        /// ButtonsTestFinishedEvent before the clear command, so the waiter is not held up by the
        /// refresh and its one-second sleep.
        /// </summary>
        private void ExecuteButtonsTest()
        {
            _buttonsProductionTestResult = ExecuteButtonTest( _buttonToBeTested );
            _buttonsProductionTestMode = false ;
            ButtonsTestFinishedEvent.Set();
            Thread.Sleep( 1 );
            SendClearCommand();
        }
        #endregion
        #region Lcd Commands
        /// <summary>
        /// Maps a command byte read from the module to its action. Info commands print to the third
        /// line, setup commands print configuration values, and the scan, reset, restore,
        /// startup-state and DHCP commands call StartupManager. Unknown bytes print "No such
        /// command".
        /// </summary>
        private void ExecuteLcdCommand( byte opCode )
        {
            switch( opCode )
            {
                case SCANNER_FIRMWARE_COMMAND:
                    {
                        PrintScannerFirmwareToLcd();
                        break;
                    }
                case LCD_FIRMWARE_COMMAND_PRINT:
                    {
                        PrintLcdFirmwareToLcd();
                        break;
                    }
                case SCANNER_HARDWARE_COMMAND:
                    {
                        PrintScannerHardwareToLcd();
                        break;
                    }
                case SCANNER_SOFTWARE_COMMAND:
                    {
                        PrintScannerSoftwareToLcd();
                        break;
                    }
                case PP1_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.PP, 1);
                        break;
                    }
                case PP2_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.PP, 2);
                        break;
                    }
                case PP3_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.PP, 3);
                        break;
                    }
                case PP4_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.PP, 4);
                        break;
                    }
                case CC1_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.CC, 1);
                        break;
                    }
                case CC2_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.CC, 2);
                        break;
                    }
                case CC3_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.CC, 3);
                        break;
                    }
                case CC4_INFO_COMMAND:
                    {
                        PrintPanelInfoToLcd(Scanner.WebService.ScannerPortType.CC, 4);
                        break;
                    }
                case DELAY_SETUP_PANEL_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.PanelDelay);
                        break;
                    }
                case DELAY_SETUP_PORT_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.PortDelay);
                        break;
                    }
                case SCANNER_CONNECTION_TYPE_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.ConnectionType);
                        break;
                    }
                case SERVER_IP_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.WebServiceIp);
                        break;
                    }
                case SERVER_WEBSERVICE_NAME_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.WebServiceName);
                        break;
                    }
                case PANEL_SCAN_FREQ_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.PanelScanFreq);
                        break;
                    }
                case PATCH_CORD_SCAN_FREQ_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.PatchCordScanFreq);
                        break;
                    }
                case CURRENT_SCAN_METHOD_COMMAND:
                    {
                        PrintConfugurationParametersToLcd(ScannerParametersInfoType.ScanMethod);
                        break;
                    }
                // Starting a scan stamps _lastUpdated but prints nothing, so the idle refresh
                // holds off for POST_REPLY_DELAY seconds.
                case RUN_PANEL_SCAN_COMMAND:
                    {
                        StartupManager.Instance.RunPanelScan();
                        _lastUpdated = DateTime.Now;
                        break;
                    }
                case RUN_PATCH_CORD_SCAN_COMMAND:
                    {
                        StartupManager.Instance.RunPatchCordScan();
                        _lastUpdated = DateTime.Now;
                        break;
                    }
                // These commands all pass false for the three flags of the StartupManager calls.
                case SCANNER_RESET_COMMAND:
                    {
                        StartupManager.RestartScannerIfPossible(false, false, false);
                        break;
                    }
                case RESTORE_TO_DEFAULT_COMMAND:
                    {
                        StartupManager.Instance.RestoreToDefaultAndRestart(false, false, false);
                        break;
                    }
                case NEW_INSTALLATION_COMMAND:
                    {
                        StartupManager.Instance.ChangeScannerStartupStateAndRestart(StartupManager.StartupState.NewInstallation, false, false, false);
                        break;
                    }
                case QUICK_NEW_INSTALLATION_COMMAND:
                    {
                        StartupManager.Instance.ChangeScannerStartupStateAndRestart(StartupManager.StartupState.QuickNewInstallation, false, false, false);
                        break;
                    }
                case RESUME_LAST_STATE_COMMAND:
                    {
                        StartupManager.Instance.ChangeScannerStartupStateAndRestart(StartupManager.StartupState.ResumeLastState, false, false, false);
                        break;
                    }
                case RESUME_FROM_SERVER_COMMAND:
                    {
                        StartupManager.Instance.ChangeScannerStartupStateAndRestart(StartupManager.StartupState.ResumeFromServer, false, false, false);
                        break;
                    }
                case FACTORY_COMMAND:
                    {
                        StartupManager.Instance.ChangeScannerStartupStateAndRestart(StartupManager.StartupState.Factory, false, false, false);
                        break;
                    }
                case ENABLE_DHCP_COMMAND:
                    {
                        StartupManager.Instance.ChangeDhcpStatusAndRestart(true, false, false, false);
                        break;
                    }
                case DISABLE_DHCP_COMMAND:
                    {
                        StartupManager.Instance.ChangeDhcpStatusAndRestart(false, false, false, false);
                        break;
                    }
                case DHCP_STATUS_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.DhcpStatus);
                        break;
                    }
                case DOMAIN_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.Domain);
                        break;
                    }
                case DEFAULT_GATEWAY_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.DefaultGateway);
                        break;
                    }
                case SUBNET_MASK_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.SubnetMask);
                        break;
                    }
                case IP_ADDRESS_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.IpAddress);
                        break;
                    }
                case DHCP_IP_ADDRESS_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.DhcpIpAddress);
                        break;
                    }
                case DHCP_SUBNET_MASK_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.DhcpSubnetMask);
                        break;
                    }
                case DHCP_GATEWAY_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.DhcpGateway);
                        break;
                    }
                case DHCP_DNS_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.DhcpDns);
                        break;
                    }
                case DHCP_SERVER_COMMAND:
                    {
                        PrintNetworkInfoToLcd(NetworkInfoType.DhcpServer);
                        break;
                    }
                case RENEW_IP_ADDRESS_COMMAND:
                    {
                        StartupManager.Instance.RenewIpAddress();
                        _lastUpdated = DateTime.Now;
                        break;
                    }
                case SCANNER_ID_COMMAND:
                    {
                        PrintScannerIdToLcd();
                        break;
                    }
                // In the idle state, the panel-status line is written only once the Seconds part
                // of the time since _lastUpdated exceeds POST_REPLY_DELAY, so a command answer
                // stays visible for a few seconds. In every other state, the startup scan-method
                // line is written on every such pass.
                case NO_COMMAND:
                    {
                        if (_currentState == LcdScannerState.IdleState)
                        {
                            DateTime currentTime = DateTime.Now;
                            TimeSpan timePeriod = currentTime - _lastUpdated;
                            if (timePeriod.Seconds > POST_REPLY_DELAY)
                            {
                                PrintDefaultThirdLine();
                            }
                        }
                        else
                        {
                            PrintThirdStartupLine();
                        }
                        break;
                    }
                default:
                    {
                        WriteLine(3, "No such command");
                        break;
                    }
            }
        }

        /// <summary>
        /// Picks the fourth-line state from _loopNum. Cycles 1, 3, 5, 7, 9 and 11 step through
        /// power, firmware, LAN, database, software and server communication. Even cycles up to 12
        /// keep the previous state. From 13 on, the state follows the scan state. The line is
        /// rewritten on every pass.
        /// </summary>
        private void PrintLcdFourthLine()
        {
            switch (_loopNum)
            {
                case ((int)ForthLineInfoType.Power):
                    {
                        _currentState = LcdScannerState.PowerOk;
                        break;
                    }
                case ((int)ForthLineInfoType.Firmware):
                    {
                        _currentState = LcdScannerState.FirmwareOk;
                        break;
                    }
                case ((int)ForthLineInfoType.Lan):
                    {
                        // Waits up to 30 s for the LAN state to be published before judging it.
                        // ScannerLanState signals only on a change, so an unchanged value makes
                        // this cycle wait the full timeout.
                        LanLoaded.WaitOne(LCD_INFO_DELAY, false);
                        if (ScannerLanState == ScannerLanStateType.Up)
                        {
                            _currentState = LcdScannerState.LanOk;
                        }
                        else 
                        {
                            _currentState = LcdScannerState.LanFailed;
                        }
                        break;
                    }
                case ((int)ForthLineInfoType.Database):
                    {
                        // DbLoaded is set on every write of SuccessDbLoad, so a single write
                        // before cycle 7 ends this wait at once.
                        DbLoaded.WaitOne(LCD_INFO_DELAY, false);
                        if (SuccessDbLoad)
                        {
                            _currentState = LcdScannerState.DatabaseOK;
                        }
                        else
                        {
                            _currentState = LcdScannerState.DatabaseFailed;
                        }
                        break;
                    }
                case ((int)ForthLineInfoType.Software):
                    {
                        _currentState = LcdScannerState.SoftwareOk;
                        break;
                    }
                case ((int)ForthLineInfoType.CommToSrv):
                    {
                        CommStateLoaded.WaitOne(LCD_INFO_DELAY, false);
                        if (ScannerServerCommState == ScannerServerCommStateType.CommSuccess)
                        {
                            _currentState = LcdScannerState.CommToSrvSuccess;
                        }
                        else 
                        {
                            _currentState = LcdScannerState.CommToSrvFailed;
                        }
                        break;
                    }
                default:
                    {
                        // Cycles 12 and 2 to 10 that are not listed leave _currentState as it was,
                        // so each item stays up for two passes.
                        if (_loopNum >= 13)
                        {
                            if (ScannerScanState == ScannerScanStateType.Scanning)
                            {
                                _currentState = LcdScannerState.Scanning;
                            }
                            else 
                            {
                                _currentState = LcdScannerState.IdleState;
                            }
                        }
                        break;
                    }
            }

            PrintCurrentStateToFourthLine();
        }

        /// <summary>
        /// Turns _currentState into fixed text. Factory mode replaces the scanning and
        /// server-communication texts with "FACTORY", and the idle state shows the scanner summary
        /// line. States with no case write an empty line.
        /// </summary>
        private void PrintCurrentStateToFourthLine()
        {
            string lcdFourthLineText = "";
            switch (_currentState)
            {
                case LcdScannerState.PowerOk:
                    {
                        lcdFourthLineText = "POWER: OK";
                        break;
                    }
                case LcdScannerState.SoftwareOk:
                    {
                        lcdFourthLineText = "SOFTWARE: OK";
                        break;
                    }
                case LcdScannerState.FirmwareOk:
                    {
                        lcdFourthLineText = "FIRMWARE: OK";
                        break;
                    }
                case LcdScannerState.DatabaseOK:
                    {
                        lcdFourthLineText = "DATABASE: OK";
                        break;
                    }
                case LcdScannerState.DatabaseFailed:
                    {
                        lcdFourthLineText = "DATABASE: FAIL";
                        break;
                    }
                case LcdScannerState.LanOk:
                    {
                        lcdFourthLineText = "LAN: OK";
                        break;
                    }
                case LcdScannerState.LanFailed:
                    {
                        lcdFourthLineText = "LAN: FAIL";
                        break;
                    }
                case LcdScannerState.Scanning:
                    {
                        if (ScannerProxy.IsInFactoryMode)
                        {
                            lcdFourthLineText = "FACTORY";
                        }
                        else
                        {
                            lcdFourthLineText = "SCANNING...";
                        }
                        break;
                    }
                case LcdScannerState.CommToSrvSuccess:
                    {
                        if (ScannerProxy.IsInFactoryMode)
                        {
                            lcdFourthLineText = "FACTORY";
                        }
                        else
                        {
                            lcdFourthLineText = "COMM TO SRV: OK";
                        }
                        break;
                    }
                case LcdScannerState.CommToSrvFailed:
                    {
                        if (ScannerProxy.IsInFactoryMode)
                        {
                            lcdFourthLineText = "FACTORY";
                        }
                        else
                        {
                            lcdFourthLineText = "COMM TO SRV: FAIL";
                        }
                        break;
                    }
                case LcdScannerState.IdleState:
                    {
                        lcdFourthLineText = PrepareFourthLcdDefauLine();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            WriteLine(4, lcdFourthLineText);
        }

        /// <summary>
        /// Builds "SC&lt;id&gt; &lt;hardware version&gt; &lt;software version&gt;". If any part
        /// throws, the text built so far is returned.
        /// </summary>
        private string PrepareFourthLcdDefauLine()
        {
            string FourthLine = "";
            try
            {
                FourthLine = "SC" + GeneralParams.ScannerId.ToString() + " ";
                string lcdAddress = ScannerProxy.HardwareVersion;
                string platformSoftwareName = GeneralParams.SwVersionString;
                FourthLine = FourthLine + lcdAddress + " " + platformSoftwareName;
                return FourthLine;
            }
            catch (Exception)
            {
                return FourthLine;
            }
        }
        #endregion
        #region helpers
        /// <summary>
        /// Copies each opcode entry as a byte, sums them with 8-bit wraparound, zero-fills up to
        /// numOfCommands and puts the sum in the last byte. For example, {0x1A, 0x01} with size 22
        /// gives 0x1A, 0x01, nineteen zeros and checksum 0x1B. If opcode fills the whole buffer,
        /// its last entry is overwritten by the sum.
        /// </summary>
        private static byte[] SetCmd( int[] opcode, int numOfCommands )
        {
            byte chksum = 0;
            byte[] buffer = new byte[numOfCommands];
            for( int i = 0; i < opcode.Length; i++ )
            {
                buffer[i] = ( byte )( opcode[i] );
                chksum += buffer[i];
            }

            for( int i = opcode.Length; i < numOfCommands; i++ )
            {
                buffer[i] = 0x00;
            }
            buffer[numOfCommands - 1] = chksum;
            return buffer;
        }


        /// <summary>
        /// Byte-array form of the builder above, used for the test frames. It works the same way:
        /// the opcode bytes, zero padding, and their 8-bit sum in the last byte.
        /// </summary>
        private static byte[] SetCmd( byte[] opcode, int numOfCommands )
        {
            byte chksum = 0;
            byte[] buffer = new byte[numOfCommands];
            for( int i = 0; i < opcode.Length; i++ )
            {
                buffer[i] = opcode[i];
                chksum += buffer[i];
            }

            for( int i = opcode.Length; i < numOfCommands; i++ )
            {
                buffer[i] = 0x00;
            }
            buffer[numOfCommands - 1] = chksum;
            return buffer;
        }

        /// <summary>
        /// Builds a display-line frame: the opcode, then up to 20 characters each truncated to one
        /// byte, then spaces (0x20) up to index 20, and the sum of all of these in byte 21. For
        /// example, opcode 0x11 with "AB" sums to 17 + 65 + 66 + 18 × 32 = 724, which wraps to
        /// 0xD4. Text longer than 20 characters returns null.
        /// </summary>
        private static byte[] SetCmdFromString( byte opcode, string inputString )
        {
            byte chksum = opcode;
            byte[] buffer = new byte[COMMAND_SIZE];
            buffer[0] = opcode;
            if( inputString.Length > 20 )
            {
                return null;
            }

            for( int i = 0; i < inputString.Length; i++ )
            {
                buffer[i + 1] = ( byte )inputString[i];
                chksum += ( byte )inputString[i];
            }
      
            for( int i = inputString.Length + 1; i < COMMAND_SIZE - 1; i++ )
            {
                buffer[i] = 0x20;
                chksum += ( byte )( buffer[i] );
            }
            buffer[COMMAND_SIZE - 1] = chksum;
            return buffer;
        }
        #endregion
        /// <summary>
        /// Handles NO_COMMAND to redraw the default third line, then pauses one poll delay before
        /// the next I2C exchange.
        /// </summary>
        private void SendClearCommand()
        {
            ExecuteLcdCommand(NO_COMMAND);
            Thread.Sleep(GET_COMMAND_DELAY);
        }
        /// <summary>
        /// The input is padded with spaces to 20 characters, so shorter text also blanks the rest
        /// of the line.
        /// </summary>
        private static bool writeToLCDThirdLine( string input )
        {
            byte[] buffer = SetCmdFromString( THIRD_LINE_OPCODE, input.ToString());
            return I2CController.Instance.writeData(buffer);
        }
        private static bool writeToLCDFourthLine( string input )
        {
            byte[] buffer = SetCmdFromString( FOURTH_LINE_OPCODE, input.ToString() );
            return I2CController.Instance.writeData( buffer );
        }

        #region I2C execute test commands
        /// <summary>
        /// The LCD test is controlled only through the echo of its start or stop opcode. The return
        /// value is whether that echo arrived within the timeout.
        /// </summary>
        private static bool executeLcdTest( bool start )
        {
            byte testOpcode = 0x00;
            if( start )
            {
                testOpcode = LCD_TEST_START_OPCODE;
            }
            else
            {
                testOpcode = LCD_TEST_STOP_COMMAND;
            }
            return executeTestWithAcknowledge( testOpcode );
        }

        private static bool executeTestWithAcknowledge( byte command )
        {
            return executetestWithAcknowledge(new byte[] { command });
        }
        /// <summary>
        /// Sends the bytes as a 22-byte frame, then polls one-byte reads for up to 30 s until a
        /// reply equals the first byte sent. A non-matching reply waits 50 ms, and a null read
        /// retries at once. Returns false if the write fails or no echo arrives in time.
        /// </summary>
        private static bool executetestWithAcknowledge( byte[] commands )
        {
            byte[] buffer = SetCmd( commands, COMMAND_SIZE );
            if( !I2CController.Instance.writeData( buffer ) )
            {
                return false;
            }
            DateTime startTime = DateTime.Now;
            byte[] outputOpCode;
            while( DateTime.Now.Subtract( startTime ).TotalSeconds < 30 )
            {
                outputOpCode = I2CController.Instance.readData( 1 );
                if( outputOpCode != null )
                {
                    if( outputOpCode[0] == commands[0] )
                    {
                        return true;
                    }
                    else
                    {
                        Thread.Sleep( WAIT_ACKNOWLEDGE_TIMEOUT );
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Takes a button number from 1 to 5. It first sends the finished opcode to leave any
        /// earlier test, then sends the button request twice and waits up to 30 s for the pass or
        /// fail byte. While StopButtonTest is false, it resends and waits again. It ends by leaving
        /// test mode and storing the outcome in ButtonTestResults.
        /// </summary>
        private static bool ExecuteButtonTest( int buttonNum )
        {
            bool TestPassed = false;
            Instance.ButtonTestResults[buttonNum - 1] = false;
            // The argument 5 makes CloseButtonTestMode actually send the exit frames, ending any
            // test still open on the module before this one starts.
            CloseButtonTestMode( 5 );
            byte[] bufferToSend = new byte[2];
            bufferToSend[0] = BUTTON_TEST_FIRST_COMMAND;
            switch( buttonNum )
            {
                case 1:
                    {
                        bufferToSend[1] = LEFT_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 2:
                    {
                        bufferToSend[1] = DOWN_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 3:
                    {
                        bufferToSend[1] = OK_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 4:
                    {
                        bufferToSend[1] = UP_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 5:
                    {
                        bufferToSend[1] = RIGHT_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            // The frame carries the first opcode and the button code, followed by zeros and the
            // checksum.
            byte[] buffer = SetCmd( bufferToSend, COMMAND_SIZE );
            if( !I2CController.Instance.writeData( buffer ) )
            {
                return false;
            }
            
            // Sending the same command twice because it may stuck when using only one command.
            if (!I2CController.Instance.writeData(buffer))
            {
                return false;
            }
            
            byte[] outputcode;
            DateTime startTime = DateTime.Now;
            // Any reply other than the pass or fail byte sleeps 100 ms and reads again. A null
            // read retries without sleeping.
            while (DateTime.Now.Subtract(startTime).TotalSeconds < 30)
            {
                outputcode = I2CController.Instance.readData(1);
                if (outputcode != null)
                {
                    if (outputcode[0] == BUTTON_TEST_SECCEDDED)
                    {
                        StopButtonTest = true;
                        TestPassed = true;
                        break;
                    }
                    else if (outputcode[0] == BUTTON_TEST_FAILED)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
            }

            // Runs only when StopButtonTest was false on entry and the first round did not pass.
            // Each round resends the request and waits up to 30 s again, until a pass sets
            // StopButtonTest or another thread sets it.
            while (!StopButtonTest)
            {
                if (!I2CController.Instance.writeData(buffer))
                {
                    return false;
                }
                startTime = DateTime.Now;
                while (DateTime.Now.Subtract(startTime).TotalSeconds < 30)
                {
                    outputcode = I2CController.Instance.readData(1);
                    if (outputcode != null)
                    {
                        if (outputcode[0] == BUTTON_TEST_SECCEDDED)
                        {
                            StopButtonTest = true;
                            TestPassed = true;
                            break;
                        }
                        else if (outputcode[0] == BUTTON_TEST_FAILED)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                Thread.Sleep(100);
            }
            // Leaves test mode on the module before the result is recorded, then sleeps 500 ms
            // before returning.
            CloseButtonTestMode( 5 );
            Instance.ButtonTestResults[buttonNum - 1] = TestPassed; 
            Thread.Sleep( 500 );
            return TestPassed;
        }

        // returns false if it was closed by the outside code
        private static bool StopExecuteButtonTestForEver()
        {
            bool b = false;
            // Flags are cleared only when the module has acknowledged the stop opcode. Without
            // that acknowledge, _doesMcInButtonTestMode stays true and ExitButtonTestInI2cTest
            // stays false.
            b = SetMcButtonTestMode(false);
            if (!b)
            {
                return false;
            }
            _doesMcInButtonTestMode = false;
            _exitButtonTestInI2cTest = true;

            return true;
        }

        /// <summary>
        /// Enters no-timeout test mode once per session, then sends the start opcode with the
        /// button code and waits for its acknowledge. It keeps reading until the pass byte arrives
        /// or the stop event fires, with no time limit. It returns the acknowledge result, or false
        /// when stopped.
        /// </summary>
        private static bool ExecuteButtonTestForEver(int buttonNum, AutoResetEvent stopButtonsTestForEverEvent)
        {
            bool TestPassed = false;
            bool isWriteSuccess = false;
            // If entering test mode is not acknowledged, it returns false without touching
            // ButtonTestResults.
            if (!_doesMcInButtonTestMode)
            {
                if (!SetMcButtonTestMode(true))
                {
                    return false;
                }
                _doesMcInButtonTestMode = true;
            }
            _exitButtonTestInI2cTest = false;
            Instance.ButtonTestResults[buttonNum - 1] = false;
            byte[] bufferToSend = new byte[2];
            bufferToSend[0] = BUTTON_TEST_START_NO_TIMEOUT_COMMAND;
            switch (buttonNum)
            {
                case 1:
                    {
                        bufferToSend[1] = LEFT_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 2:
                    {
                        bufferToSend[1] = DOWN_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 3:
                    {
                        bufferToSend[1] = OK_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 4:
                    {
                        bufferToSend[1] = UP_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                case 5:
                    {
                        bufferToSend[1] = RIGHT_BUTTON_TEST_SECOND_COMMAND;
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            // The result of the acknowledge is kept, but reading continues even if the acknowledge
            // failed.
            isWriteSuccess = executetestWithAcknowledge(bufferToSend);            
            DateTime startTime = DateTime.Now;
            byte[] outputcode;
            while (true)
            {
                // A stop received here is consumed, so RunCycle's own stop check misses it. The
                // exit path instead depends on StopExecuteButtonTestForEver having set
                // ExitButtonTestInI2cTest.
                if (stopButtonsTestForEverEvent.WaitOne(10, false))
                {
                    StopExecuteButtonTestForEver();
                    isWriteSuccess = false;
                    break;
                }
                outputcode = I2CController.Instance.readData(1);
                if (outputcode != null)
                {
                    if (outputcode[0] == BUTTON_TEST_SECCEDDED)
                    {
                        TestPassed = true;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
            }

            // The flag stays false when the run was stopped before a pass.
            Instance.ButtonTestResults[buttonNum - 1] = TestPassed;
            return isWriteSuccess;
        }

        // This function needs to be called at the start & end of all buttons tests.
        private static bool SetMcButtonTestMode(bool start)
        {
            // Both directions go through executeTestWithAcknowledge, so success means the module
            // echoed the opcode within 30 s.
            byte testOpcode = 0x00;
            if (start)
            {
                testOpcode = BUTTON_TEST_START_NO_TIMEOUT_COMMAND;
            }
            else
            {
                testOpcode = BUTTON_TEST_STOP_NO_TIMEOUT_COMMAND;
            }
            return executeTestWithAcknowledge(testOpcode);
        }

        /// <summary>
        /// Sends the finished opcode twice, 100 ms apart, but only for buttonNum 5. Other numbers
        /// return true without touching the bus.
        /// </summary>
        private static bool CloseButtonTestMode( int buttonNum )
        {
            // This function instruct the MC to Exit the buttons test thus needs
            // to be executed for the last sub test (i.e. buttonNum=5)
            if( buttonNum == 5 )
            {
                byte[] bufferToSend = new byte[1] { BUTTON_TEST_FINISHED_OPCODE };
                byte[] buffer = SetCmd( bufferToSend, COMMAND_SIZE );
                if( !I2CController.Instance.writeData( buffer ) )
                {
                    return false;
                }
                Thread.Sleep( 100 );
                if( !I2CController.Instance.writeData( buffer ) )
                {
                    return false;
                }
            }
            return true;

        }
        #endregion
        #region I2C clear and write functions
        /// <summary>
        /// Empty text is padded to 20 spaces, which blanks both lines. The write results are
        /// ignored.
        /// </summary>
        private static void ClearLcd()
        {
            writeToLCDThirdLine("");
            writeToLCDFourthLine("");
        }
        #endregion

        #region I2C update firmware
        /// <summary>
        /// Sends a 12-byte IAP alive query, waits 50 ms and reads one byte. It succeeds only when
        /// that byte equals ARE_ALIVE_LCD_IAP_ANS. A null read throws inside the try and returns
        /// false.
        /// </summary>
        private static bool AreAliveLcdIAP()
        {
            try
            {
                Console.Log.Instance.WriteLine("AreAliveLcdIAP", Console.Log.Severity.Profile);
                // The frame begins with SOM, a zero length and the alive opcode. Its last byte
                // holds their sum.
                int[] opCode = new int[3] { SOM_OPCODE, 0X00, ARE_ALIVE_LCD_IAP_OPCODE };
                byte[] bufferToSend = SetCmd(opCode, IAP_COMMAND_SIZE);
                bufferToSend[1] = 0x00;
                if (!I2CController.Instance.writeData(bufferToSend))
                {
                    Console.Log.Instance.WriteLine("Error in I2C: restart to IAP", Console.Log.Severity.Error);
                    return false;
                }
                Thread.Sleep(WAIT_ACKNOWLEDGE_TIMEOUT);
                byte[] outputOpCode = I2CController.Instance.readData(1);
                if (outputOpCode[0] != ARE_ALIVE_LCD_IAP_ANS)
                {
                    Console.Log.Instance.WriteLine("Error in I2C: restart to IAP - wrong ans", Console.Log.Severity.Error);
                    return false;
                }
                return true;
            }
            // in case of ThreadAbortException by outside code 
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Console.Log.Instance.WriteLine("Error in I2C: restart to IAP" + ex.Message.ToString(), Console.Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Sends the restart opcode in a normal 22-byte frame and does not wait for a reply.
        /// UpdateLcdFirmware relies on its one-second sleep and the alive queries to confirm the
        /// switch.
        /// </summary>
        private static bool RestartToIAP()
        {
            try
            {
                Console.Log.Instance.WriteLine("RestartToIAP", Console.Log.Severity.Profile);
                byte[] bufferToSend = SetCmd(new int[2] { RESTART_TO_IAP_FIRST_COMMAND, 0x00 }, COMMAND_SIZE);
                if (!I2CController.Instance.writeData(bufferToSend))
                {
                    Console.Log.Instance.WriteLine("Error in I2C: restart to IAP", Console.Log.Severity.Error);
                    return false;
                }
                return true;
            }
            // in case of ThreadAbortException by outside code 
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Console.Log.Instance.WriteLine("Error in I2C: restart to IAP: " + ex.Message.ToString(), Console.Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds a 69-byte page frame: SOM, pageSize, the page opcode and the page number, then
        /// pageSize data bytes with zero padding when firmware is shorter, then the 8-bit sum of
        /// the first 68 bytes. After writing, it tries up to three times to read a one-byte
        /// acknowledge that must equal the page number.
        /// </summary>
        private static bool SendFirmwarePage(byte page, int size, byte[] firmware, int pageSize)
        {
            try
            {
                Console.Log.Instance.WriteLine("SendFirmwarePage", Console.Log.Severity.Profile);

                // Only the first three entries are set. SetCmd fills the rest with zeros, and its
                // checksum is overwritten further down once the page bytes are in place.
                int[] opCode = new int[PAGE_COMMAND_SIZE];
                opCode[0] = SOM_OPCODE;
                opCode[1] = pageSize;
                opCode[2] = SEND_FIRMWARE_PAGE_OPCODE;
                byte[] bufferToSend = SetCmd(opCode, (int)PAGE_COMMAND_SIZE);

                Console.Log.Instance.WriteLine( "firmware.Length: " + firmware.Length.ToString(), Console.Log.Severity.Profile );

                bufferToSend[3] = page;
                if( firmware.Length < pageSize )
                {
                    for( int i = 0; i < firmware.Length; i++ )
                    {
                        bufferToSend[i + 4] = firmware[i];
                    }
                    for( int i = firmware.Length; i < pageSize; i++ )
                    {
                        bufferToSend[i + 4] = 0x00;
                    }
                }
                else
                {
                    for( int i = 0; i < pageSize; i++ )
                    {
                        bufferToSend[i + 4] = firmware[i];
                    }
                }

                // The sum is taken over an int and truncated to its low byte when stored, which
                // matches the 8-bit wraparound of SetCmd.
                int chksum = 0;
                for( int i = 0; i < ( int )PAGE_COMMAND_SIZE - 1; i++ )
                {
                    chksum += bufferToSend[i];
                }

                bufferToSend[( int )PAGE_COMMAND_SIZE - 1] = ( byte )chksum;
                if( !I2CController.Instance.writeData( bufferToSend ) )
                {
                    Console.Log.Instance.WriteLine( "Error in I2C: send firmware page: ", Console.Log.Severity.Error );
                    return false;
                }
                byte[] outputOpCode = null;
                // Each try sleeps 50 ms before reading. Exceptions from a null read or a wrong
                // reply are swallowed, so all three tries are always available.
                for( int i = 0; i < 3; i++ )
                {
                    try
                    {
                        Console.Log.Instance.WriteLine( "the page is: " + page.ToString(), Console.Log.Severity.Profile );

                        Thread.Sleep( WAIT_ACKNOWLEDGE_TIMEOUT );
                        outputOpCode = I2CController.Instance.readData( 1 );
                        if( outputOpCode[0] == page )
                        {
                            return true;
                        }
                    }
                    // in case of ThreadAbortException by outside code 
                    catch (ThreadAbortException)
                    {
                    }
                    catch( Exception )
                    {
                    }
                }

                return false;
            }
            // in case of ThreadAbortException by outside code 
            catch (ThreadAbortException)
            {
                return false;
            }
            catch( Exception ex )
            {
                Console.Log.Instance.WriteLine( "Error in I2C: send firmware page: " + ex.Message.ToString(), Console.Log.Severity.Error );
                return false;
            }
        }

        /// <summary>
        /// Sends a 69-byte frame with SOM, a zero length and the restart opcode, with every other
        /// byte zero and a checksum at the end. It then waits 10 s before expecting
        /// RESTART_TO_MAIN_ANS.
        /// </summary>
        private static bool RestartToMain()
        {
            try
            {
                Console.Log.Instance.WriteLine("RestartToMain", Console.Log.Severity.Profile);

                int[] opCode = new int[PAGE_COMMAND_SIZE];
                opCode[0] = SOM_OPCODE;
                opCode[1] = 0;
                opCode[2] = RESTART_TO_MAIN_OPCODE;
                byte[] bufferToSend = SetCmd(opCode, (int)PAGE_COMMAND_SIZE);
                bufferToSend[1] = 0X00;
                // Bytes 3 to 67 are zeroed again after SetCmd. The checksum is recomputed over the
                // final frame below.
                for (int i = 3; i < ((int)PAGE_COMMAND_SIZE - 1); i++)
                {
                    bufferToSend[i] = 0X00;
                }

                int chksum = 0;
                for (int i = 0; i < (int)PAGE_COMMAND_SIZE - 1; i++)
                {
                    chksum += bufferToSend[i];
                }

                bufferToSend[(int)PAGE_COMMAND_SIZE - 1] = (byte)chksum;
                if (!I2CController.Instance.writeData(bufferToSend))
                {
                    Console.Log.Instance.WriteLine("Error in I2C: restart to main", Console.Log.Severity.Error);
                    return false;
                }
                // need to wait till the lcd will erase and write to the flash
                Thread.Sleep(10000);

                byte[] outputOpCode = I2CController.Instance.readData(1);
                if (outputOpCode[0] != RESTART_TO_MAIN_ANS)
                {
                    Console.Log.Instance.WriteLine("Error in I2C: restart to main - wrong answer", Console.Log.Severity.Error);
                    return false;
                }

                return true;
            }
            // in case of ThreadAbortException by outside code 
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Console.Log.Instance.WriteLine("Error in I2C: restart to main: " + ex.Message.ToString(), Console.Log.Severity.Error);
                return false;
            }
        }

        #endregion

        #region I2C get functions of the Lcd properties
        /// <summary>
        /// Sends the firmware and then the hardware version query as 22-byte frames with an empty,
        /// space-padded payload, reading one reply byte after each. The opCode arrays are built but
        /// not sent. A failed write returns false, and whatever was already stored through the refs
        /// stays.
        /// </summary>
        private static bool GetLcdInfo(ref byte fwVersion, ref byte hwVersion)
        {
            try
            {
                // Get Lcd FW version
                byte[] bufferToSend = SetCmdFromString(LCD_FIRMWARE_COMMAND, "");
                int[] opCode = new int[1] { 0X00 };
                if (!I2CController.Instance.writeData(bufferToSend))
                {
                    return false;
                }
                // The reply byte is stored as-is. A module that answers 0 leaves the property
                // looking unread, so the getter queries again on its next access.
                byte[] outputOpCode = I2CController.Instance.readData(1);
                fwVersion = outputOpCode[0];

                // Get Lcd HW version
                bufferToSend = SetCmdFromString(LCD_HARDWARE_COMMAND, "");
                opCode = new int[1] { 0X00 };
                if (!I2CController.Instance.writeData(bufferToSend))
                {
                    return false;
                }
                outputOpCode = I2CController.Instance.readData(1);
                hwVersion = outputOpCode[0];
                return true;
            }
            // in case of ThreadAbortException by outside code 
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Console.Log.Instance.WriteLine("Error in I2C: getLcdInfo: " + ex.Message, Console.Log.Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Same exchange as GetLcdInfo for memory size and sector size. An echoed opcode means the
        /// module has no such information, and memory size 8 and sector size 1 are stored instead.
        /// An exception stores 7 and 1.
        /// </summary>
        private static bool GetLcdMemoryInfo(ref byte fwMemorySize, ref byte fwSectorSize)
        {
            try
            {
                // Get Lcd FW Memory size
                byte[] bufferToSend = SetCmdFromString(LCD_MEMORY_SIZE, "");
                int[] opCode = new int[1] { 0X00 };
                if (!I2CController.Instance.writeData(bufferToSend))
                {
                    return false;
                }
                byte[] outputOpCode = I2CController.Instance.readData(1);
                if (outputOpCode[0] == LCD_MEMORY_SIZE)
                {
                    Console.Log.Instance.WriteLine("Scanner LCD has no device memory info. Using default values", Console.Log.Severity.Trace);
                    fwMemorySize = 8;
                }
                else
                {
                    fwMemorySize = outputOpCode[0];
                }

                // Get Lcd Sector Size
                bufferToSend = SetCmdFromString(LCD_SECTOR_SIZE, "");
                opCode = new int[1] { 0X00 };
                if (!I2CController.Instance.writeData(bufferToSend))
                {
                    return false;
                }
                outputOpCode = I2CController.Instance.readData(1);
                if (outputOpCode[0] == LCD_SECTOR_SIZE)
                {
                    Console.Log.Instance.WriteLine("Scanner LCD has no device memory info. Using default values", Console.Log.Severity.Trace);
                    fwSectorSize = 1;
                }
                else
                {
                    fwSectorSize = outputOpCode[0];
                }

                return true;
            }
            // in case of ThreadAbortException by outside code 
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception ex)
            {
                // The fallbacks are written here too, so the lazy getters see non-zero values and
                // do not query again after a failed read.
                fwMemorySize = 7;
                fwSectorSize = 1;
                Console.Log.Instance.WriteLine("Error in I2C: GetLcdMemorySize: " + ex.Message, Console.Log.Severity.Info);
                return false;
            }
        }
        #endregion
        #endregion
        #endregion

        #region Communication State
        /// <summary>
        /// The setter signals LanLoaded only when the value changes. Writing the same value again
        /// does not wake PrintLcdFourthLine.
        /// </summary>
        public ScannerLanStateType ScannerLanState
        {
            get
            {
                lock (_scannerLanStateLock)
                {
                    return _scannerLanState;
                }
            }
            set
            {
                lock (_scannerLanStateLock)
                {
                    if (_scannerLanState != value)
                    {
                        _scannerLanState = value;
                        LanLoaded.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Read by PrintLcdFourthLine from cycle 13 on to choose between the scanning and idle
        /// states. It is changed only through updateScannerScanState.
        /// </summary>
        public ScannerScanStateType ScannerScanState
        {
            get
            {
                lock (_scannerScanStateLock)
                {
                    return _scannerScanState;
                }
            }
        }

        /// <summary>
        /// Stores the new scan state under its lock. No event is signalled, because the fourth line
        /// reads this value again on every pass.
        /// </summary>
        public void updateScannerScanState(ScannerScanStateType newState)
        {
            lock (_scannerScanStateLock)
            {
                if (_scannerScanState != newState)
                {
                    _scannerScanState = newState;                    
                }
            }
        }

        /// <summary>
        /// Same change-only signalling as ScannerLanState, here through CommStateLoaded, which
        /// cycle 11 waits on.
        /// </summary>
        public ScannerServerCommStateType ScannerServerCommState
        {
            get
            {
                lock (_scannerServerCommStateLock)
                {
                    return _scannerServerCommState;
                }
            }
            set
            {
                lock (_scannerServerCommStateLock)
                {
                    if (_scannerServerCommState != value)
                    {
                        _scannerServerCommState = value;
                        CommStateLoaded.Set();
                    }
                }
            }
        }

        private bool _successDbLoad;
       
        /// <summary>
        /// Not locked. Every write signals DbLoaded, whether or not the value changed.
        /// </summary>
        public bool SuccessDbLoad
        {
            get { return _successDbLoad; }
            set 
            {
                _successDbLoad = value;
                DbLoaded.Set();
            }
        }

        /// <summary>
        /// All three default to their zero member: Undefined for LAN and server communication, and
        /// Scanning for the scan state.
        /// </summary>
        private ScannerLanStateType _scannerLanState;
        private ScannerScanStateType _scannerScanState;
        private ScannerServerCommStateType _scannerServerCommState;
        #endregion
    }
}
