using Scanner.WebService;

namespace Scanner.Hardware {
  /// <summary>
  /// Contract for the scanner hardware layer. Most methods report success as a bool, and their out
  /// values are only meaningful when the call returns true.
  /// </summary>
  public interface HardwareAbstractionInterface {
    bool IsAvalible { get; }

    # region High level methods
    # region Control methods

    /// <summary>
    /// Closing a panel only returns a status. Nothing in the interface shows which panel is
    /// released, so callers should not assume a panel number.
    /// </summary>
    bool closePpPanel();
    bool closeCcPanel();

    # region Direct channel commands
    // Direct access to panel channel. Should use target-specific methitods like pp_getPannelInfo or cc_setPannelId.
    bool getPannelInfo(ScannerPortType type, byte number, out PanelInfo info);
    /// <summary>
    /// These direct channel calls pick the board by type (PP or CC) and address it by number. One
    /// call therefore serves both panel kinds.
    /// </summary>
    bool setPannelInfo(ScannerPortType type, byte number, PanelInfo info);
    bool getPannelId(ScannerPortType type, byte number, out int Id);
    bool setPannelId(ScannerPortType type, byte number, int id);
    bool isPannelConnected(ScannerPortType type, byte number, out bool isconnected);
    /// <summary>
    /// isFirstIteration lets the first read of a polling loop be handled apart from the later
    /// reads.
    /// </summary>
    bool getOutletStatus(byte ppPanel, byte ppPort, bool isFirstIteration, out TestResult status);
    # endregion
    # region High-level test methods
    /// <summary>
    /// The scanner unit and the cross-connect panel each get their own test mode here, so the two
    /// sides can measure differently in one test.
    /// </summary>
    bool testCCOutlet(byte panelNumber, byte portNumber, TestMode scannerMode, TestMode panelMode, PoeMode poe, out TestResult status);
    bool testOutlet(ScannerPortType type, byte panelNumber, byte portNumber, TestMode mode, PoeMode poe, bool isTestFromPanel, out TestResult status);
    /// <summary>
    /// ADC carries the raw converter reading next to the classified result, so it can be inspected
    /// when the result is borderline.
    /// </summary>
    bool testP2POutlet(ScannerPortType type, byte panelNumber, byte portNumber1, byte portNumber2, out TestResult status, out int ADC);
    /// <summary>
    /// halfMsecDelay is given in steps of half a millisecond. For example, a value of 10 means 5
    /// ms. It is a byte, so the delay is at most 255 steps, or 127.5 ms. The caller allocates
    /// results and the method fills it.
    /// </summary>
    bool testP2P(ScannerPortType type, byte panelNumber, byte portNumber1, byte portNumber2, byte halfMsecDelay, byte numRetries, TestResult[] results);
    /// <summary>
    /// The caller sizes results. The method writes one entry per tested port.
    /// </summary>
    bool testPortUseType1(ScannerPortType type, byte panelNumber, TestResult[] results);
    bool testPortUseType1High(ScannerPortType type, byte panelNumber, TestResult[] results);
    /// <summary>
    /// A single call switches the LEDs of a patch-cord port and a cross-connect port together, so
    /// both ends of a cord can be lit at once.
    /// </summary>
    bool setPortLeds(bool turnOn, byte ppPanel, byte ppPort, byte ccPanel, byte ccPort);
    bool setPortLed(bool turnOn, ScannerPortType type, byte panelNumber, byte portNumber);
    bool setPanelLed(bool turnOn, ScannerPortType type, byte panel);
    bool isPatchCordConnected(byte ppPanel, byte ppPort, byte ccPanel, byte ccPort, bool isFirstIteration, PoeMode poe, out bool isConnected);
    /// <summary>
    /// This overload returns an int code as well as the bool result, so a failure can give more
    /// detail than true or false.
    /// </summary>
    int isPatchCordConnected2(byte ppPanel, byte ppPort, byte ccPanel, byte ccPort, bool isFirstIteration, PoeMode poe, out bool isConnected);
    /// <summary>
    /// Same test as the overload above but with no out parameter. The return value is the
    /// connection state itself, not a success flag.
    /// </summary>
    bool isPatchCordConnected2(byte ppPanel, byte ppPort, byte ccPanel, byte ccPort, bool isFirstIteration, PoeMode poe);
    /// <summary>
    /// delay is an int, so it is not limited to the 127.5 ms ceiling of the halfMsecDelay
    /// parameters.
    /// </summary>
    int testPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, PoeMode poe, int delay, out TestResult testResult);
    /// <summary>
    /// A true cross-connect cord is checked with two cross-connect ports against one patch-panel
    /// port. isHigh picks which variant of the test is run.
    /// </summary>
    int isTrueCcPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber1, byte ccPortNumber2, PoeMode poe, bool isHigh, out TestResult result, out int ADC);
    /// <summary>
    /// This is the retrying form of isTrueCcPatchCord. It writes each try into the results array
    /// supplied by the caller.
    /// </summary>
    int testTrueCcPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber1, byte ccPortNumber2, PoeMode poe, bool isHigh, byte halfMsecDelay, byte numRetries, TestResult[] results);

    #endregion
    # endregion

    # region Low-level methods
    # region Panel port/scanner removal. Sets up powering on pin on ADC
    /// <summary>
    /// Cell-223. Must be called the some time after panel is connected
    /// Usual delay is 30-50 in Contact and 50-70 in Smart (according to HW test specs)
    /// </summary>
    bool initializePanel(ScannerPortType type, byte panelNumber);
    # endregion

    # region PpPanel-related methods
    /// <summary>
    /// Selects patch-cords panel (CP61), cell-14
    /// </summary>
    /// <param name="panel">panel number</param>
    /// <returns>true if the panel is connected, otherwise false</returns>
    bool selectPpPanel(byte panel);
    # endregion

    # region CcPanel-related methods
    /// <summary>
    /// Selects cross-connect panel number. Cell-14
    /// </summary>
    /// <param name="panel">panel number</param>
    bool selectCcPanel(byte panel);
    # endregion

    # region PpPanel *or* CcPanel-related methods
    /// <summary>
    /// Sends the call to selectPpPanel or selectCcPanel depending on portType.
    /// </summary>
    bool selectPanel(ScannerPortType portType, byte panel);
    # endregion

    # region Patch-cord panel port (*not panel!) manipulation methods
    /// <summary>
    /// Connects working port to panel
    /// Must not be overriden
    /// </summary>
    /// <param name="port">Port number</param>
    bool selectPpWO(byte port);
    /// <summary>
    /// Connects working port to panel
    /// Must not be overriden
    /// </summary>
    /// <param name="port">Port number</param>
    bool selectCcWO(byte port);

    /// <summary>
    /// Connects working port to outlet
    /// </summary>
    /// <param name="port">port number/</param>
    bool selectPpPort(byte port);

    /// <summary>
    /// Connects two working ports (GCCCD for mixed cassettes only)
    /// </summary>
    bool selectPpPorts(byte port1, byte port2, PairType pairType);

    #endregion

    # region Cross-connect panel port manipulation methods
    /// <summary>
    /// cell-16
    /// </summary>
    bool selectCcPort(byte port);

    /// <summary>
    /// Selects two ports from address 
    /// </summary>
    bool selectCcPorts(byte port1, byte port2, PairType pairType);

    #endregion

    # region Panel-independent methods
    /// <summary>
    /// Selects panel port. Depending on panel type executes either selectCcPort
    /// or selectPpPort method
    /// </summary>
    /// <param name="portType">portTYpe</param>
    /// <param name="portNum">Port number</param>
    bool selectPanelPort(ScannerPortType portType, byte portNum);

    /// <summary>
    /// Selects two ports on panel
    /// </summary>
    bool selectPanelPorts(ScannerPortType portType, byte port1, byte port2, PairType pairType);

    #endregion

    # region Test mode switching methods
    /// <summary>
    /// Selects test (resitor, capacitance, inductor, p2p, etc) for the scanner unit.
    /// </summary>
    bool setScanner(TestMode mode, PoeMode poeMode);

    /// <summary>
    /// Selects test mode on the PP panel
    /// </summary>
    bool setPpPanel(TestMode mode);

    /// <summary>
    /// Selects test mode on CC panel
    /// </summary>
    bool setCcPanel(TestMode mode);

    /// <summary>
    /// Selects test mode on PP or CC panel
    /// </summary>
    bool setPanel(ScannerPortType portType, TestMode mode);

    /// <summary>
    /// Second version of setPpPanel with support for Vt test modes
    /// </summary>
    bool setPpPanel2(TestMode mode, TestSubMode subMode);

    /// <summary>
    /// Second version of setCcPanel with support for Vt test modes
    ///  </summary>
    bool setCcPanel2(TestMode mode, TestSubMode subMode);

    /// <summary>
    /// Starts measurement on the scanner unit and returns the result. 
    /// </summary>
    bool getScanner(out TestResult result);

    /// <summary>
    /// Starts measurement of panel and returns the result.
    /// </summary> 
    bool getPpPanel(out TestResult result);
    /// <summary>
    /// Reads a measurement from the cross-connect panel, the same way getPpPanel reads the PP
    /// panel.
    /// </summary>
    bool getCcPanel(out TestResult result);
    /// <summary>
    /// Combined form for either panel. It always returns the ADC reading along with the result.
    /// </summary>
    bool getPanelResult(ScannerPortType portType, out TestResult result, out int ADC);

    /// <summary>
    /// This overload also returns the raw ADC value. The overload without it gives only the
    /// classified result.
    /// </summary>
    bool getPpPanel(out TestResult result, out int ADC);
    bool getCcPanel(out TestResult result, out int ADC);

    /// <summary>
    /// The number in the trailing comment names the device command that this call issues.
    /// </summary>
    bool getPpPanelP2P(out TestResult P2PResult, out int ADC);      // #101
    bool getCcPanelP2P(out TestResult P2PResult, out int ADC);      // #102
    /// <summary>
    /// Chooses command #101 or #102 based on portType.
    /// </summary>
    bool getPanelP2P(ScannerPortType portType, out TestResult p2pState, out int adc);  // #101/#102
    /// <summary>
    /// isHigh picks the variant of the patch-cord P2P measurement.
    /// </summary>
    bool getPpPanelPCP2P(out TestResult PCP2PResult, bool isHigh, out int ADC); // #103   
    bool getCcPanelPCP2P(out TestResult PCP2PResult, bool isHigh, out int ADC); // #104
    #endregion

    #endregion

    # region Panel ID and info manipulation methods
    /// <summary>
    /// Writes the info block to whichever PP panel is currently selected. Select the panel first.
    /// </summary>
    bool setPpPanelPanelInfo(PanelInfo info);
    bool setCcPanelPanelInfo(PanelInfo info);
    bool getPpPanelPanelInfo(out PanelInfo info);
    bool getCcPanelPanelInfo(out PanelInfo info);
    /// <summary>
    /// The scanner reports its version data in the same PanelInfo layout that the panels use.
    /// </summary>
    bool getScannerInfo(out PanelInfo info); // cell-209
    /// <summary>
    /// The ID is passed as raw bytes, but the matching getters return it as a PanelID.
    /// </summary>
    bool setPpPanelPanelID(byte[] id);
    bool setCcPanelPanelID(byte[] id);
    bool getPpPanelPanelID(out PanelID id);
    bool getCcPanelPanelID(out PanelID id);
    #endregion
    # region Fiber optics
    /// <summary>
    /// Uses the LedState codes. Only on and off are defined.
    /// </summary>
    bool setPpPanelLed(LedState state);
    bool setCcPanelLed(LedState state);
    bool setPpPortLed(byte port, LedState state);
    bool setCcPortLed(byte port, LedState state);
    # endregion
    # endregion

    # region Packet-level methods

    # region Firmware update
    /// <summary>
    /// These return void, so callers cannot learn from the return value whether the update worked.
    /// </summary>
    void updatePanelFirmware(byte[] data, ScannerPortType type, byte panelnumber);
    void updatePanelLcdFirmware(byte[] data, ScannerPortType type, byte panelnumber);
    void updateScannerFirmware(byte[] data);
    void updateLcdFirmware(byte[] data);
    # endregion
    # region Last request result
    /// <summary>
    /// Sends a raw request packet. The reply is only meaningful when the call returns true.
    /// </summary>
    bool executePpCommand(byte[] request, out Command reply);
    bool executeCcCommand(byte[] request, out Command reply);
    bool executeScannerCommand(byte[] request, out Command reply);

    /// <summary>
    /// The IAP variants talk over the firmware-update channel instead of the normal command
    /// channel.
    /// </summary>
    bool executePpCommandIAP(byte[] request, out Command reply);
    bool executeCcCommandIAP(byte[] request, out Command reply);
    bool executeScannerCommandIAP(byte[] request, out Command reply);
    # endregion
    # region Subunit access
    /// <summary>
    /// Writes data to panel
    /// </summary>
    bool FenratiaWriteCCCommand(byte[] request, int len);
    /// <summary>
    /// len gives the number of bytes of request to send.
    /// </summary>
    bool FenratiaWritePPCommand(byte[] request, int len);

    /// <summary>
    /// len gives how many bytes to expect in the reply.
    /// </summary>
    bool FenratiaReadCCCommand(out FenratiaCommand response, int len);
    bool FenratiaReadPPCommand(out FenratiaCommand response, int len);

    /// <summary>
    /// Clears any pending data on the channel so that stale bytes are not read as part of the next
    /// reply.
    /// </summary>
    bool FenratiaFlushPPCommand();
    bool FenratiaFlushCCCommand();
    # endregion
    # region ADC method
    /// <summary>
    /// Call this before taking readings from the PP panel ADC.
    /// </summary>
    bool initPpAdc();
    bool initCcAdc();
    # endregion
    # region Network
    /// <summary>
    /// Restarts the whole host computer, not just the scanner.
    /// </summary>
    void RestartComputer();
    void ConnectAll(bool connect);
    /// <summary>
    /// Checks over the IAP channel whether a panel answers on the given port.
    /// </summary>
    bool AreAlivePanelIAP(ScannerPortType portType, byte port);
    #endregion
    # endregion

    # region PanelLcd methods

    //========= Show panel port =============

    // process command #0x21, returns true if reply status is success
    bool PanelLcd_ShowPanelPort(ScannerPortType type, byte panelNumber);

    // process command #0x22, returns true if reply status is success
    bool PanelLcd_SetPanelPort(ScannerPortType type, byte panelNumber, byte panelPortNumber);

    //========= Show WO port =============

    // process command #0x23, returns true if reply status is success
    bool PanelLcd_ShowWoPort(ScannerPortType type, byte panelNumber);

    // process command #0x24, returns true if reply status is success
    bool PanelLcd_SetWoPort(ScannerPortType type, byte panelNumber, byte panelPortNumber);

    //========= Show panel ID =============

    // process command #0x25, returns true if reply status is success
    bool PanelLcd_ShowPanelId(ScannerPortType type, byte panelNumber);

    // process command #0x26, returns true if reply status is success
    bool PanelLcd_SetPanelId(ScannerPortType type, byte panelNumber, byte id);

    //========= Show panel hardware/firmware version =============

    // process command #0x27, returns true if reply status is success
    bool PanelLcd_ShowPanelHvFv(ScannerPortType type, byte panelNumber);

    // process command #0x28, returns true if reply status is success
    bool PanelLcd_SetPanelHvFv(ScannerPortType type, byte panelNumber, byte hv, byte fv);

    //========= Show scanner port  =============

    // process command #0x29, returns true if reply status is success
    bool PanelLcd_ShowScannerPort(ScannerPortType type, byte panelNumber);

    // process command #0x2A, returns true if reply status is success
    bool PanelLcd_SetScannerPort(ScannerPortType type, byte panelNumber, byte port);

    //========= Show panel info  =============

    // process command #0x2B, returns true if reply status is success
    bool PanelLcd_ShowPanelInfo(ScannerPortType type, byte panelNumber);

    //========= Show LCD info  =============

    // process command #0x2C, returns true if reply status is success
    bool PanelLcd_ShowPanelLcdInfo(ScannerPortType type, byte panelNumber);

    //========= Show scanner ID  =============

    // process command #0x2D, returns true if reply status is success
    bool PanelLcd_ShowScannerId(ScannerPortType type, byte panelNumber);

    //========= Show logo =============

    // process command #0x2E, returns true if reply status is success
    bool PanelLcd_ShowLogo(ScannerPortType type, byte panelNumber, byte brandId);

    //========= Erase LCD  =============

    // process command #0x2F, returns true if reply status is success
    bool PanelLcd_EraseLcd(ScannerPortType type, byte panelNumber);

    //========= Turn LCD on/off  =============

    // process command #0x30, returns true if reply status is success
    bool PanelLcd_TurnLcdOnOff(ScannerPortType type, byte panelNumber, bool state);

    //========= Set line forward  =============

    // process command #0x31, returns true if reply status is success
    bool PanelLcd_SetLine(ScannerPortType type, byte panelNumber, byte lineNumber);

    # endregion
  }
  /// <summary>
  /// The byte values name the boards in device packets. Do not renumber them.
  /// </summary>
  public enum HardwareObject : byte {
    PpBoard = 0x01,
    CcBoard = 0x02,
    ScannerBoard = 0x03
  }

  /// <summary>
  /// Encoded as a byte on the wire. None uses 0x0F rather than the next free number.
  /// </summary>
  public enum PairType : byte {
    Both = 0,
    TypeA = 1,
    TypeB = 2,
    None = 0x0F
  }
  /// <summary>
  /// The hex values are the codes sent to the device. InvalidMode, at -1, lies outside that set and
  /// is never a valid command.
  /// </summary>
  public enum TestMode {
    InvalidMode = -1,
    PatchCordTest = 0x11,
    ReversedPatchCordTest = 0x12,
    OutletResistorTest = 0x20,
    OutletCapacitanceTest = 0x21,
    OutletInductionTest = 0x22,
    SwitchInductionTest = 0x23,
    P2PTest = 0x24,
    SwitchResistorTest = 0x25
  }

  /// <summary>
  /// Sub-modes are used only by the setPpPanel2 and setCcPanel2 calls.
  /// </summary>
  public enum TestSubMode {
    InvalidSubMode = -1,
    Default = 0,
    TypeAPair = 1,
    TypeAPairP2P = 2,
    TypeBPair = 3,
    TypeBPairP2P = 4,
    NoVt = 5
  }
  /// <summary>
  /// The values follow the device result codes, with the same hex digit repeated in both nibbles.
  /// Changing any value breaks how replies are decoded.
  /// </summary>
  public enum TestResult : int
    {

    Connected = 0x00,      //// Corresponds to TR_CONNECTED in dut_interface
    Disconnected = 0x11,   //// Corresponds to TR_DISCONNECTED in dut_interface
    Open = 0x22,   //// Corresponds to TR_OPEN in dut_interface
    DeviceOrSwitch = 0x33,   //// Corresponds to TR_DEVICE_OR_SWITCH_INDUCTANCE in dut_interface
    DeviceAndSwitch = 0x44,   //// Corresponds to TR_DEVICE_AND_SWITCH_INDUCTANCE in dut_interface
    Outlet = 0x55,   //// Corresponds to TR_OUTLET in dut_interface
    NoDeviceNoSwitchDetected = 0x66,   //// Corresponds to TR_NO_DEVICE_NO_SWITCH_DETECTED in dut_interface
    Middle = 0x77,   //// Corresponds to TR_MIDDLE in dut_interface
    UndefState = 0x99   //// Corresponds to TR_UNDEF_STATE in dut_interface
  }

  /// <summary>
  /// These are device codes. Any value other than the two listed has no defined meaning.
  /// </summary>
  public enum LedState {
    on = 0x11,
    off = 0xFF
  }

  /// <summary>
  /// The field order is kept as three consecutive bytes.
  /// </summary>
  public struct PanelInfo {
    public byte softwareVersion;
    public byte hardwareVersion;
    public byte portsInfo;
  }
}
