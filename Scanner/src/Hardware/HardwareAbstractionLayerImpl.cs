using System;
using System.Linq;
using System.Runtime.InteropServices;
using Scanner.WebService;

namespace Scanner.Hardware
{
    /// <summary>
    /// Static P/Invoke surface over HardwareAbstractionLayer.dll; every entry uses StdCall, so a
    /// changed native signature or convention corrupts the stack rather than failing cleanly.
    /// Native bool results marshal as 4-byte Win32 BOOL, so any non-zero value arrives as true.
    /// </summary>
    internal class HardwareAbstractionLayerImpl
    {
        /// <summary>
        /// Both delays cross as plain ints with no unit or range checking on this side.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetDelays(int paneldelay, int portdelay);

        /// <summary>
        /// Counterpart to selecting a patch panel.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool closePpPanel();

        /// <summary>
        /// Counterpart to selecting a cross-connect panel.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool closeCcPanel();

        /// <summary>
        /// leds is passed as a single int, so several LEDs are expected to be encoded in its bits
        /// by the native side.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetLeds(int leds);

        /// <summary>
        /// isFirstIteration lets the native side tell the opening poll from repeats; status is only
        /// meaningful when the call returns true.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getOutletStatus(byte ppPanelNumber, byte ppPortNumber, bool isFirstIteration, out int status);

        /// <summary>
        /// isTestFromPanel selects which side drives the test; status holds a value only on a true
        /// return.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool testOutlet(ScannerPortType type, byte panelNumber, byte portNumber, TestMode mode, PoeMode poe, bool isTestFromPanel, out TestResult status);

        /// <summary>
        /// Scanner and panel modes are set independently for a cross-connect outlet test.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool testCCOutlet(byte panelNumber, byte portNumber, TestMode scannerMode, TestMode panelMode, PoeMode poe, out TestResult status);

        /// <summary>
        /// ADC is returned alongside status for the two-port test.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool testP2POutlet(ScannerPortType type, byte panelNumber, byte portNumber1, byte portNumber2, out TestResult status, out int ADC);

        /// <summary>
        /// The results array is pinned only for the duration of the call; it must already be sized
        /// for every result the native side writes, since LPArray passes no length.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool testP2P(ScannerPortType type, byte panelNumber, byte portNumber1, byte portNumber2, byte halfMsecDelay, byte numRetries, [MarshalAs(UnmanagedType.LPArray)] TestResult[] results);

        /// <summary>
        /// Boolean form; isPatchCordConnected2 returns an int that separates scanner from panel
        /// errors.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool isPatchCordConnected(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, bool isFirstIteration, PoeMode poe, out bool isConnected);

        /// <summary>
        /// Not used anymore, use specific functions.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool testPortUseType1(ScannerPortType type, byte panelNumber, [MarshalAs(UnmanagedType.LPArray)] TestResult[] results);
        
        /// <summary>
        /// Not used anymore, use specific functions.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool testPortUseType1High(ScannerPortType type, byte panelNumber, [MarshalAs(UnmanagedType.LPArray)] TestResult[] results);

        /// Returns 1 on scanner error, 2 on panel error, 0 on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int isPatchCordConnected2(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, bool isFirstIteration, PoeMode poe, out bool isConnected);

        /// Returns 1 on scanner error, 2 on panel error, 0 on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int testPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, PoeMode poe, int delay, out TestResult testResult);

        /// Returns 1 on scanner error, 2 on panel error, 0 on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int isTrueCcPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber1, byte ccPortNumber2, PoeMode poe, bool isHigh, out TestResult result, out int ADC);

        /// Returns 1 on scanner error, 2 on panel error, 0 on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int testTrueCcPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber1, byte ccPortNumber2, PoeMode poe, bool isHigh, byte halfMsecDelay, byte numRetries, [MarshalAs(UnmanagedType.LPArray)] TestResult[] results);

        /// Returns true on success and places values into out parameters.
        /// Possible values are 3, 4 (WO mode), or 5 (Multi-Panel).
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPanelInfo(ScannerPortType type, byte panelNumber, out PanelInfo info);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPanelInfo(ScannerPortType type, byte panelNumber, PanelInfo info);

        /// Returns true on success and puts barcode into ID.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPanelID(ScannerPortType type, byte panelNumber, out PanelID ID);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPanelID(ScannerPortType type, byte panelNumber, [MarshalAs(UnmanagedType.LPArray)] byte[] ID);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPortLed(ScannerPortType type, byte panelNumber, byte portNumber, LedState state);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPanelLed(ScannerPortType type, byte panelNumber, LedState state);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool connectAll(bool toConnect);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool AreAliveScanner();

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool AreAlivePanel(ScannerPortType type, byte panelNumber);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool AreAlivePanelIAP(ScannerPortType type, byte panelNumber);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setBaudRate(HardwareObject obj, int baudRate);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setBaudRateAll(int baudRate);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool areOnline(HardwareObject obj, out bool connected);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setTimeout(HardwareObject obj, int mSec);

        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setTimeoutAll(int mSec);

        /// <summary>
        /// The native side writes the message as ANSI text into msg, which must have the capacity
        /// for it: no length crosses the boundary.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool popLogMessage([MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder msg);
        
        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getLastError(HardwareObject obj, out int lastError);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getErrorDescription(int errorCode, [MarshalAs(UnmanagedType.LPArray)] byte[] msg, out int nBytes);

        /// Returns non-zero if success and panel is responding
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool initializePanel(ScannerPortType type, byte panelNumber);

        /// <summary>
        /// length travels separately from the array and is not checked against it here; pass the
        /// real byte count of firmware, never more.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool updatePanelFirmware([MarshalAs(UnmanagedType.LPArray)] byte[] firmware, int length, ScannerPortType type, byte panelnumber);

        /// <summary>
        /// Same contract as the panel firmware update: length must not exceed firmware.Length
        /// because only a raw pointer crosses the boundary.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool updatePanelLcdFirmware([MarshalAs(UnmanagedType.LPArray)] byte[] firmware, int length, ScannerPortType type, byte panelnumber);

        /// <summary>
        /// length is the only bound the native side receives for the scanner image; a value larger
        /// than the array reads past managed memory.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool updateScannerFirmware([MarshalAs(UnmanagedType.LPArray)] byte[] firmware, int length);
        
        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectPpWO(byte port);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectCcWO(byte port);

        /// Returns non-zero if header is valid until the point of validation, returns 0 if header differs
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool verifyLCDFirmware([MarshalAs(UnmanagedType.LPArray)] byte[] firmware, int lenght, byte version, byte fwMemorySize);

        /// Returns firmware header size in bytes
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int firmwareHeaderSize();

        /// Returns word size in bytes
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int wordSize();

        /// Returns non-zero on success. performs panel switch on the scanner
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectPpPanel(byte panel);

        /// Returns non-zero on success. performs panel switch on the scanner
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectCcPanel(byte panel);

        /// Returns non-zero on success. performs port switch on the scanner
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectPpPort(byte port);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectCcPort(byte port);

        /// <summary>
        /// Sets scanner test and PoE mode together, so both must be supplied on every change.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setScanner(TestMode mode, PoeMode poe);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPpPanel(TestMode mode);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setCcPanel(TestMode mode);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPpPanel2(TestMode mode, TestSubMode subMode);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setCcPanel2(TestMode mode, TestSubMode subMode);

        /// Return non-zero on success. Result indicates the RUN state of the scanner.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getScanner(out TestResult result);

        /// Return non-zero on success. Result indicates the RUN state of the panel.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPpPanel(out TestResult result);


        /// <summary>
        /// Return non-zero on success. Result indicates the RUN state of the panel.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getCcPanel(out TestResult result);
        
        /// <summary>
        /// Gets the result of outlet testing.
        /// </summary>
        /// <param name="result">The outlet test result</param>
        /// <param name="ADC">ADC value. Not used for now.</param>
        /// <returns>Non-zero in case of success.</returns>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPpPanelResult(out TestResult result, out int ADC);

        /// <summary>
        /// Gets the result of outlet testing.
        /// </summary>
        /// <param name="result">The outlet test result</param>
        /// <param name="ADC">ADC value. Not used for now.</param>
        /// <returns>Non-zero in case of success.</returns>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getCcPanelResult(out TestResult result, out int ADC);
        
        /// Returns non-zero on success. Result indicates the RUN state of the panel.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPpPanelP2P(out TestResult P2PResult, out int ADC);

        /// <summary>
        /// Cross-connect counterpart of getPpPanelP2P.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getCcPanelP2P(out TestResult P2PResult, out int ADC);

        /// <summary>
        /// isHigh picks which side of the pair test is read back.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPpPanelPCP2P(out TestResult PCP2PResult, bool isHigh, out int ADC);
        
        /// <summary>
        /// Cross-connect counterpart of getPpPanelPCP2P.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getCcPanelPCP2P(out TestResult PCP2PResult, bool isHigh, out int ADC);

        /// <summary>
        /// SizeConst is ignored for an array passed by value from managed code, so the caller must
        /// allocate at least two TestResult slots itself or the native side writes past the buffer.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getCcPanelPCP2PMulti(bool isHigh, byte retries, byte halfMsecDelay, [MarshalAs(UnmanagedType.LPArray, SizeConst = 2)] TestResult[] results);


        /// Returns non-zero on success. The (Portflex) panel becomes the SIW panel. The scanner will report being MP re-entry.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPpPanelPanelInfo(PanelInfo info);

        /// <summary>
        /// Cross-connect counterpart of setPpPanelPanelInfo.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setCcPanelPanelInfo(PanelInfo info);
        
        /// Returns non-zero on success.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPpPanelPanelID([MarshalAs(UnmanagedType.LPArray)] byte[] id);

        /// <summary>
        /// id is passed as a raw pointer with no length, so it must already be the size the native
        /// side reads.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setCcPanelPanelID([MarshalAs(UnmanagedType.LPArray)] byte[] id);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPpPanelPanelID(out PanelID id);

        /// <summary>
        /// Cross-connect counterpart of getPpPanelPanelID.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getCcPanelPanelID(out PanelID id);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getPpPanelPanelInfo(out PanelInfo info);

        /// <summary>
        /// Cross-connect counterpart of getPpPanelPanelInfo.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getCcPanelPanelInfo(out PanelInfo info);

        /// <summary>
        /// Scanner info is returned in the same PanelInfo layout used for panels.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool getScannerInfo(out PanelInfo info);

        /// Returns non-zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPpPanelLed(LedState state);

        /// <summary>
        /// Cross-connect counterpart of setPpPanelLed.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setCcPanelLed(LedState state);

        /// Returns non-zero on success. Performs port switch on panel.
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setPpPortLed(byte port, LedState state);

        /// <summary>
        /// Cross-connect counterpart of setPpPortLed.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool setCcPortLed(byte port, LedState state);

        /// Returns non-zero on success and if status of send is OK
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool send(HardwareObject obj, [MarshalAs(UnmanagedType.LPArray)] byte[] buff, int nBufSize);
        
        /// Reads all that serial port gave
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool recive(HardwareObject obj, [MarshalAs(UnmanagedType.LPArray)] byte[] buff, int nBufSize);
        
        /// Function send and reads until reply is ALL_OK or NONE_OK. Generates answer in reply output variable. Checks sum in answer
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool executePpCommand([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, out Command reply);
        
        /// Function send and reads until reply is ALL_OK or NONE_OK. Generates answer in reply output variable. Checks sum in answer
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool executeCcCommand([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, out Command reply);

        /// <summary>
        /// Request marshals as a raw pointer despite SizeConst 3, so the array must hold at least
        /// three bytes.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool executeScannerCommand([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, out Command reply);

        /// <summary>
        /// IAP variant of the panel command; the same three-byte minimum applies to request.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool executePpCommandIAP([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, out Command reply);

        /// <summary>
        /// Three-byte request minimum, as with the other execute calls.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool executeCcCommandIAP([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, out Command reply);

        /// <summary>
        /// Three-byte request minimum, as with the other execute calls.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool executeScannerCommandIAP([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, out Command reply);

        /// Function to provide interface for fenratia command write to CC uart
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool FenratiaWriteCCCommand([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, Int32 len);
                
        /// Function to provide interface for fenratia command write to PP uart
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool FenratiaWritePPCommand([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] byte[] request, Int32 len);

        /// Function to provide interface for fenratia command read from CC uart
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool FenratiaReadCCCommand(out FenratiaCommand response, Int32 len);
        
        /// Function to provide interface for fenratia command read from PP uart
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool FenratiaReadPPCommand(out FenratiaCommand response, Int32 len);

        /// Function to provide interface for flushing PP uart
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool FenratiaFlushPPCommand();

        /// Function to provide interface for flushing CC uart
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool FenratiaFlushCCCommand();

        /// <summary>
        /// port1 and port2 are selected together under pairType in one call, unlike selectPpPort
        /// which takes one port.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectPpPorts(byte port1, byte port2, PairType pairType);

        /// <summary>
        /// Cross-connect counterpart of selectPpPorts with the same pairing rule.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool selectCcPorts(byte port1, byte port2, PairType pairType);

        /// Delay
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void Delay(int msec);

        /// Returns non zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool initPpAdc();

        /// Returns non zero on success
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool initCcAdc();

        /// <summary>
        /// Returns int, not bool; the result code is passed straight back to the caller.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int openGPIOForLEDS();

        /// <summary>
        /// id is the same identifier later given to turnOnLED and turnOffLED.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int setGPIOToOutputMode(int id);

        /// <summary>
        /// Returns the native int result unchanged.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int turnOnLED(int id);

        /// <summary>
        /// Returns the native int result unchanged.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int turnOffLED(int id);
        
        
        /// Restarts the PC
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void RestartComputer();

        /// <summary>
        /// Each PanelLcd call addresses one panel by type and number.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowPanelPort(ScannerPortType type, byte panelNumber);
        
        /// <summary>
        /// Sets the panel port value shown by PanelLcd_ShowPanelPort.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_SetPanelPort(ScannerPortType type, byte panelNumber, byte panelPortNumber);
        
        /// <summary>
        /// Shows the WO port on the panel display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowWoPort(ScannerPortType type, byte panelNumber);
                
        /// <summary>
        /// Sets the WO port value shown by PanelLcd_ShowWoPort.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_SetWoPort(ScannerPortType type, byte panelNumber, byte panelPortNumber);

        /// <summary>
        /// Shows the panel ID on the display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowPanelId(ScannerPortType type, byte panelNumber);
        
        /// <summary>
        /// The ID here is a single byte, unlike the byte array used by setPanelID.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_SetPanelId(ScannerPortType type, byte panelNumber, byte id);

        /// <summary>
        /// Shows the hv and fv values on the display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowPanelHvFv(ScannerPortType type, byte panelNumber);
        
        /// <summary>
        /// hv and fv are one byte each.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_SetPanelHvFv(ScannerPortType type, byte panelNumber, byte hv, byte fv);

        /// <summary>
        /// Shows the scanner port on the display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowScannerPort(ScannerPortType type, byte panelNumber);
        
        /// <summary>
        /// Sets the scanner port value shown by PanelLcd_ShowScannerPort.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_SetScannerPort(ScannerPortType type, byte panelNumber, byte port);

        /// <summary>
        /// Shows panel info on the display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowPanelInfo(ScannerPortType type, byte panelNumber);

        /// <summary>
        /// Shows LCD info on the display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowPanelLcdInfo(ScannerPortType type, byte panelNumber);

        /// <summary>
        /// Shows the scanner ID on the display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowScannerId(ScannerPortType type, byte panelNumber);

        /// <summary>
        /// brandId selects which logo is drawn.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_ShowLogo(ScannerPortType type, byte panelNumber, byte brandId);

        /// <summary>
        /// Clears the panel display.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_EraseLcd(ScannerPortType type, byte panelNumber);

        /// <summary>
        /// state true turns the display on, false turns it off.
        /// </summary>
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_TurnLcdOnOff(ScannerPortType type, byte panelNumber, bool state);

        /// lineNumber from 1 to 4
        [DllImport("HardwareAbstractionLayer.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool PanelLcd_SetLine(ScannerPortType type, byte panelNumber, byte lineNumber);
    }
}
