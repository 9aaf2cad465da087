/*
 * Gives the rest of the program access to the scanner hardware through one lazily created instance
 * whose methods forward to the static HardwareAbstractionLayerImpl calls, mostly one call each.
 * The constructor sets every port's timeout and then its baud rate, and IsAvalible reports the
 * outcome. Callers read that flag because construction catches its own exceptions. Many wrappers
 * replace UndefPoe with a default PoE mode, log failures to Log.Instance and reduce the outcome to
 * a bool, while the dispatch methods pick the PP or CC specific call from a ScannerPortType.
 * Firmware updates retry a fixed number of times and throw when every attempt fails, and two
 * static methods drive two GPIO LEDs without needing the instance.
 */
using System;
using Scanner.Console;
using Scanner.I2C;
using Scanner.PanelLCD;
using Scanner.Util;
using Scanner.WebService;

namespace Scanner.Hardware
{
    /// <summary>
    /// Single-instance class: the constructor is private, so the only way to obtain an object is
    /// the Instance property.
    /// </summary>
    public class HardwareAbstractionLayer : HardwareAbstractionInterface
    {
        /// <summary>
        /// Sets the availability flag to true first, then clears it and stops at the first setup
        /// step that reports failure. The timeout step runs before the baud rate step, so a timeout
        /// failure leaves the baud rate unset. A general exception is logged as critical and also
        /// clears the flag, so construction reports problems through IsAvalible rather than by
        /// throwing.
        /// </summary>
        private HardwareAbstractionLayer()
        {
            try
            {
                isAvalible = true;
                if (!HardwareAbstractionLayerImpl.setTimeoutAll(SCANNER_PORT_TIMEOUT))
                {
                    isAvalible = false;
                    Log.Instance.WriteLine("Error set timeout (HardwareAbstractionLayer).", Log.Severity.CriticalError);
                    return;
                }
                if (!HardwareAbstractionLayerImpl.setBaudRateAll(SCANNER_BAUDRATE))
                {
                    isAvalible = false;
                    Log.Instance.WriteLine("Error set baudrate (HardwareAbstractionLayer).", Log.Severity.CriticalError);
                    return;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                //Do nothing, it's enter from a main exit takesk 
            }
            catch (Exception ex)
            {
                isAvalible = false;
                Log.Instance.WriteLine("Error constructing HardwareAbstractionLayer." + ex.Message, Log.Severity.CriticalError);
                return;
            }
        }
        // Led masks
         private enum LedsState
         {
             /// <summary>
             /// Bit masks in which LED 1 is 0x08 and LED 2 is 0x02; the both-on value 0x0A is the
             /// OR of the two, and both-off is no bits set.
             /// </summary>
             Led1Off_Led2Off = 0x00,
             Led1On_Led2Off = 0x08,
             Led1Off_Led2On = 0x02,
             Led1On_Led2On = 0x0A
    }
        /// <summary>
        /// Stays null until the first read of Instance and afterwards holds the one object that
        /// Instance returns.
        /// </summary>
        static private HardwareAbstractionLayer _instance = null;
        /// <summary>
        /// Builds the object on first access and returns that same object on every later access.
        /// The object may be one whose hardware setup failed, so callers should check IsAvalible
        /// before relying on it.
        /// </summary>
        public static HardwareAbstractionLayer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HardwareAbstractionLayer();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Applied to every port by the constructor through setBaudRateAll, after the timeout step
        /// has succeeded.
        /// </summary>
        public static readonly int SCANNER_BAUDRATE = 115200;
        /// <summary>
        /// Applied to every port by the constructor through setTimeoutAll; this is the first setup
        /// step, and a failure here skips the baud rate step.
        /// </summary>
        public static readonly int SCANNER_PORT_TIMEOUT = 200; 

        /// <summary>
        /// GPIO identifiers for the two LEDs; openGPIO switches both to output mode, and
        /// setStateLeds turns each one on or off.
        /// </summary>
        private const int LED1 = 0x7B ;
        private const int LED2 = 0x80 ;
        
        /// <summary>
        /// Number of attempts each retrying firmware update method makes; with 3, the Impl update
        /// is called at most three times before an exception is thrown.
        /// </summary>
        private const int UPDATE_FIRMWARE_RETRIES = 3;
        
        /// <summary>
        /// Written only by the constructor: it is set true at the start, and a failed setup step or
        /// a caught general exception sets it back to false.
        /// </summary>
        private bool isAvalible;

        public bool IsAvalible
        {
            get { return isAvalible; }
        }

        /// <summary>
        /// Sets status to UndefState first so it has a defined value when the Impl call fails. On
        /// success the Impl's integer is cast directly to TestResult, so it is read by TestResult's
        /// numeric values. Failures are not logged.
        /// </summary>
        public bool getOutletStatus(byte ppPanel, byte ppPort, bool isFirstIteration, out TestResult status)
        {
            status = TestResult.UndefState;
            int ret;
            if (!HardwareAbstractionLayerImpl.getOutletStatus(ppPanel, ppPort, isFirstIteration, out ret))
                return false;
            status = (TestResult)ret;
            return true;
        }

        /// <summary>
        /// Replaces UndefPoe with TypeA before the call. The status comes straight from the Impl,
        /// and a failure is reported only by the false return, with no log entry.
        /// </summary>
        public bool testOutlet(ScannerPortType type, byte panelNumber, byte portNumber, TestMode mode, PoeMode poe, bool isTestFromPanel, out TestResult status)
        {
            if (poe == PoeMode.UndefPoe)
                poe = PoeMode.TypeA;
            if (!HardwareAbstractionLayerImpl.testOutlet(type, panelNumber, portNumber, mode, poe, isTestFromPanel, out status))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the Impl result unchanged and writes no log entry.
        /// </summary>
        public bool closePpPanel()
        {
            if (!HardwareAbstractionLayerImpl.closePpPanel())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the Impl result unchanged and writes no log entry, like closePpPanel.
        /// </summary>
        public bool closeCcPanel()
        {
            if (!HardwareAbstractionLayerImpl.closeCcPanel())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Forwards separate test modes for the scanner side and the panel side. UndefPoe becomes
        /// TypeA, and the status comes straight from the Impl.
        /// </summary>
        public bool testCCOutlet(byte panelNumber, byte portNumber, TestMode scannerMode, TestMode panelMode, PoeMode poe, out TestResult status)
        {
            if (poe == PoeMode.UndefPoe)
                poe = PoeMode.TypeA;
            if (!HardwareAbstractionLayerImpl.testCCOutlet(panelNumber, portNumber, scannerMode, panelMode, poe, out status))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Direct pass-through: both the status and the ADC value are the Impl's outputs, returned
        /// unchanged.
        /// </summary>
        public bool testP2POutlet(ScannerPortType type, byte panelNumber, byte portNumber1, byte portNumber2, out TestResult status,out int ADC)
        {
            return HardwareAbstractionLayerImpl.testP2POutlet(type, panelNumber, portNumber1, portNumber2, out status , out ADC);
        }

        /// <summary>
        /// The caller supplies the results array, and the Impl receives it as given; the
        /// half-millisecond delay and the retry count are forwarded unchanged.
        /// </summary>
        public bool testP2P(ScannerPortType type, byte panelNumber,  byte portNumber1, byte portNumber2, byte halfMsecDelay, byte numRetries, TestResult[] results)
        {
            return HardwareAbstractionLayerImpl.testP2P(type, panelNumber, portNumber1, portNumber2, halfMsecDelay, numRetries, results);
        }

        /// <summary>
        /// Here UndefPoe becomes Configuration.DefaultPoeMode, unlike the test methods, which use
        /// TypeA. isConnected is preset to false before the call, and a failed Impl call is logged
        /// as an error and returns false.
        /// </summary>
        public bool isPatchCordConnected(byte ppPanel, byte ppPort, byte ccPanel, byte ccPort, bool isFirstIteration, PoeMode poe, out bool isConnected)
        {
            isConnected = false;
            if (poe == PoeMode.UndefPoe)
                poe = Configuration.DefaultPoeMode;
            if (!HardwareAbstractionLayerImpl.isPatchCordConnected(ppPanel, ppPort, ccPanel, ccPort, isFirstIteration, poe, out isConnected))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute isPatchCordConnected function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reduces the int overload to one bool. The connection state is returned only when the
        /// status code is 0, and any other code gives false, so false can mean either that no cord
        /// is connected or that the call failed. UndefPoe is turned into TypeA before the call, so
        /// on this path the int overload's DefaultPoeMode substitution never applies.
        /// </summary>
        public bool isPatchCordConnected2(byte ppPanel, byte ppPort, byte ccPanel, byte ccPort, bool isFirstIteration, PoeMode poe)
        {
            bool res = false;
            if (poe == PoeMode.UndefPoe)
                poe = PoeMode.TypeA;
            int result = isPatchCordConnected2(ppPanel, ppPort, ccPanel, ccPort, isFirstIteration, poe, out res);
            if (result == 0 /*SUCCESS*/)
                return res;
            else
                return false;
        }
         

        /// <summary>
        /// Returns the Impl status code unchanged; 0 means success, which is how the bool overload
        /// reads it. Here UndefPoe becomes Configuration.DefaultPoeMode.
        /// </summary>
        public int isPatchCordConnected2(byte ppPanel, byte ppPort, byte ccPanel, byte ccPort, bool isFirstIteration, PoeMode poe, out bool isConnected)
        {
            if (poe == PoeMode.UndefPoe)
                poe = Configuration.DefaultPoeMode;
            return HardwareAbstractionLayerImpl.isPatchCordConnected2(ppPanel, ppPort, ccPanel, ccPort, isFirstIteration, poe, out isConnected);
        }

        /// <summary>
        /// Forwards the delay and returns the Impl's integer code unchanged; UndefPoe becomes
        /// TypeA.
        /// </summary>
        public int testPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber, PoeMode poe, int delay, out TestResult testResult)
        {
            if (poe == PoeMode.UndefPoe)
                poe = PoeMode.TypeA;
            return HardwareAbstractionLayerImpl.testPatchCord(ppPanelNumber, ppPortNumber, ccPanelNumber, ccPortNumber, poe, delay, out testResult);
        }

        /// <summary>
        /// Passes one PP port together with two CC ports. isHigh is forwarded unchanged, and both
        /// result and ADC come from the Impl. UndefPoe becomes TypeA.
        /// </summary>
        public int isTrueCcPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber1, byte ccPortNumber2, PoeMode poe, bool isHigh, out TestResult result, out int ADC)
        {
            if (poe == PoeMode.UndefPoe)
                poe = PoeMode.TypeA;
            return HardwareAbstractionLayerImpl.isTrueCcPatchCord(ppPanelNumber, ppPortNumber, ccPanelNumber, ccPortNumber1, ccPortNumber2, poe, isHigh, out result, out ADC);
        }

        /// <summary>
        /// Takes the same port set as isTrueCcPatchCord plus a delay and a retry count, and passes
        /// the caller's results array to the Impl.
        /// </summary>
        public int testTrueCcPatchCord(byte ppPanelNumber, byte ppPortNumber, byte ccPanelNumber, byte ccPortNumber1, byte ccPortNumber2, PoeMode poe, bool isHigh, byte halfMsecDelay, byte numRetries, TestResult[] results)
        {
            if (poe == PoeMode.UndefPoe)
                poe = PoeMode.TypeA;
            return HardwareAbstractionLayerImpl.testTrueCcPatchCord(ppPanelNumber, ppPortNumber, ccPanelNumber, ccPortNumber1, ccPortNumber2, poe, isHigh, halfMsecDelay, numRetries, results);
        }

        /// <summary>
        /// Logs an error when the Impl call fails; in either case info holds whatever the Impl
        /// assigned to it.
        /// </summary>
        public bool getScannerInfo(out PanelInfo info)
        {
            if (!HardwareAbstractionLayerImpl.getScannerInfo(out info))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute getScannerInfo function. ", Log.Severity.Error);
                return false;
            }
            return true;
        }
         
        /// <summary>
        /// Any exception other than ThreadAbortException is logged and then discarded, so the
        /// caller gets no signal that the restart request failed.
        /// </summary>
        public void RestartComputer()
        {
            try
            {
                HardwareAbstractionLayerImpl.RestartComputer();
            }
            catch (System.Threading.ThreadAbortException)
            {
                //Do nothing, it's enter from a main exit takesk 
            }
            catch (Exception)
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to restart computer.", Log.Severity.Error);
                return;
            }
        }

        /// <summary>
        /// Writes no log entry, unlike setPannelInfo; a failure is reported only by the false
        /// return.
        /// </summary>
        public bool  getPannelInfo(ScannerPortType type, byte number, out PanelInfo info)
        {
            if (!HardwareAbstractionLayerImpl.getPanelInfo(type, number, out info))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A failure is logged as an error before false is returned.
        /// </summary>
        public bool  setPannelInfo(ScannerPortType type, byte number, PanelInfo info)
        {
            if (!HardwareAbstractionLayerImpl.setPanelInfo(type, number, info))
            { 
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setPanelInfo function.", Log.Severity.Error);    
                return false;
            }
            return true;
        }

        /// <summary>
        /// Id stays 0 when the Impl call fails; on success the PanelID is turned into an integer
        /// with toInt. The PanelID created here is overwritten by the out argument.
        /// </summary>
        public bool getPannelId(ScannerPortType type, byte number, out int Id)
        {
            Id = 0;
            PanelID r = new PanelID();
            if (!HardwareAbstractionLayerImpl.getPanelID(type, number, out r))
                return false;
            Id = r.toInt();

            return true;            
        }

        /// <summary>
        /// Builds a PanelID from the integer and sends its three bytes to the Impl in the order
        /// byte1, byte2, byte3. A failure is logged.
        /// </summary>
        public bool setPannelId(ScannerPortType type, byte number, int id)
        {
            PanelID panelId = new PanelID(id);
            byte[] data = new byte[3];
            data[0] = panelId.byte1;
            data[1] = panelId.byte2;
            data[2] = panelId.byte3;
            if (!HardwareAbstractionLayerImpl.setPanelID(type, number, data))
            {
                
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setPanelId function.", Log.Severity.Error);                
                return false;
            }
            return true;
        }

        /// <summary>
        /// Depends only on hardwareAlivePanel. When the panel does not answer, the method returns
        /// false with isconnected false; when it answers, it returns true with isconnected true.
        /// The two outputs therefore always agree.
        /// </summary>
        public bool isPannelConnected(ScannerPortType type, byte number, out bool isconnected)
        {
            isconnected = false;
            if (!hardwareAlivePanel(type, number))
            {
                return false;
            }      
            isconnected = true;
            return true;         
        }

        /// <summary>
        /// Applies the same state to the PP port LED and then to the CC port LED. The CC call still
        /// runs when the PP call fails, each failure is logged on its own, and the result is false
        /// if either call failed.
        /// </summary>
        public bool setPortLeds(bool turnOn, byte ppPanel, byte ppPort, byte ccPanel, byte ccPort)
        {
            bool ret = true;
            LedState state = (turnOn == true ? LedState.on : LedState.off); 
            if (!HardwareAbstractionLayerImpl.setPortLed(ScannerPortType.PP, ppPanel, ppPort, state))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setPortLeds function.", Log.Severity.Error);
                ret = false;
            }
            if (!HardwareAbstractionLayerImpl.setPortLed(ScannerPortType.CC, ccPanel, ccPort, state))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setPortLeds function.", Log.Severity.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Turns the bool into a LedState and logs a failure before returning false.
        /// </summary>
        public bool setPortLed(bool turnOn, ScannerPortType type, byte panelNumber, byte portNumber)
        {
            LedState state = (turnOn == true ? LedState.on : LedState.off);  
            if (!HardwareAbstractionLayerImpl.setPortLed(type, panelNumber, portNumber, state))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setPortLed function.", Log.Severity.Error); 
                return false;
            }
            return true;
        }

        /// <summary>
        /// The panel LCD is updated only after the LED call succeeds: turning the LED on shows
        /// PanelActivated and turning it off shows Clear. A failed LED call returns before the LCD
        /// is touched.
        /// </summary>
        public bool setPanelLed(bool turnOn, ScannerPortType type, byte panel)
        {
            LedState state = (turnOn == true ? LedState.on : LedState.off);          
            if (!HardwareAbstractionLayerImpl.setPanelLed(type, panel, state))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setPanelLed function.", Log.Severity.Error); 
                return false;
            }

            /* Pop Message On Panel LCD */
            PanelLCDController.Instance.ShowInfo(state == LedState.on ? PanelLCDController.ScanEvent.PanelActivated : PanelLCDController.ScanEvent.Clear, type, panel);
            
            return true;
        }



        /// <summary>
        /// Per-object version of the setBaudRateAll step that the constructor runs for all ports;
        /// failures are logged.
        /// </summary>
        public bool setBaudRate(HardwareObject obj, int baudRate)
        {
            if (!HardwareAbstractionLayerImpl.setBaudRate(obj, baudRate))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setBaudRate function.", Log.Severity.Error);   
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the timeout in milliseconds for one hardware object; failures are logged.
        /// </summary>
        public bool setTimeout(HardwareObject obj, int mSec)
        {
            if (!HardwareAbstractionLayerImpl.setTimeout(obj, mSec))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute setTimeout function.", Log.Severity.Error); 
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes the caller's StringBuilder to the Impl to receive the message; a false return is
        /// logged as an error.
        /// </summary>
        public bool popLogMessage(System.Text.StringBuilder msg)
        {
            if (!HardwareAbstractionLayerImpl.popLogMessage(msg))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute popLogMessage function.", Log.Severity.Error); 
                return false;
            }
            return true;
        }

        /// <summary>
        /// lastError is whatever the Impl reports for the given object, and a false return is
        /// logged.
        /// </summary>
        public bool getLastError(HardwareObject obj, out int lastError)
        {
            if (!HardwareAbstractionLayerImpl.getLastError(obj, out lastError))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute popLogMessage function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses a 256-byte buffer and decodes ret minus 1 bytes as ASCII, so the count is taken to
        /// include one trailing byte. For example, ret 12 yields an 11-character string. A failed
        /// Impl call gives an empty string rather than null.
        /// </summary>
        public string getErrorDescription(int errorCode)
        {
            int ret;
            byte[] buf = new byte[256];
            if (!HardwareAbstractionLayerImpl.getErrorDescription(errorCode, buf, out ret))
                return string.Empty;
            return System.Text.Encoding.ASCII.GetString(buf, 0, ret - 1);
        }

        /// <summary>
        /// Returns the Impl result without logging; isPannelConnected builds its answer on this
        /// method.
        /// </summary>
        public bool hardwareAlivePanel(ScannerPortType type, byte number)
        {
            if (!HardwareAbstractionLayerImpl.AreAlivePanel(type, number))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes the flag straight through; the method has no return value, so a failure cannot be
        /// reported to the caller.
        /// </summary>
        public void ConnectAll(bool connect)
        {
            HardwareAbstractionLayerImpl.connectAll(connect);
        }

        /// <summary>
        /// Returns the Impl result without logging.
        /// </summary>
        public bool hardwareAliveScanner()
        {
            if (!HardwareAbstractionLayerImpl.AreAliveScanner())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A failure is logged as an error before false is returned.
        /// </summary>
        public bool initializePanel(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.initializePanel(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute initializePanel function.", Log.Severity.Error); 
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls the Impl with the whole buffer and its length up to UPDATE_FIRMWARE_RETRIES times
        /// and returns at the first success. If all three attempts fail, it throws
        /// InvalidOperationException, so callers detect failure by catching the exception, not by
        /// checking a return value.
        /// </summary>
        public void updatePanelFirmware(byte [] data, ScannerPortType type, byte panelnumber)
        {
            for (int i = 0 ; i < UPDATE_FIRMWARE_RETRIES ; ++i)
            {
                if (HardwareAbstractionLayerImpl.updatePanelFirmware(data,data.Length,type,panelnumber))
                    return;
            }

            throw new System.InvalidOperationException("Unable to update panel firmware.");
        }

        /// <summary>
        /// Uses the same retry-then-throw pattern as updatePanelFirmware, but calls the panel LCD
        /// update.
        /// </summary>
        public void updatePanelLcdFirmware(byte[] data, ScannerPortType type, byte panelnumber)
        {
            for (int i = 0; i < UPDATE_FIRMWARE_RETRIES; ++i)
            {
                if (HardwareAbstractionLayerImpl.updatePanelLcdFirmware(data, data.Length, type, panelnumber))
                    return;
            }
            throw new System.InvalidOperationException("Unable to update panel LCD firmware.");
        }

        /// <summary>
        /// Uses the same retry-then-throw pattern for the scanner, which takes no panel type or
        /// number.
        /// </summary>
        public void updateScannerFirmware(byte [] data)
        {
            for (int i = 0 ; i < UPDATE_FIRMWARE_RETRIES ; ++i)
            {
                if (HardwareAbstractionLayerImpl.updateScannerFirmware(data,data.Length))
                    return;
            }

            throw new System.InvalidOperationException("Unable to update scanner firmware.");
        }

        /// <summary>
        /// Checks the image against the LCD controller's hardware version byte and a byte derived
        /// from its memory and sector sizes. When the check passes, it gives the controller the
        /// image without its header. An image that fails the check is not retried and raises
        /// InvalidOperationException.
        /// </summary>
        public void updateLcdFirmware(byte[] data)
        {
            // The cast keeps only the low 8 bits of the memory size minus the sector size.
            byte HwByteInFile = (byte)(LCDController.Instance.LcdFwMemorySize - LCDController.Instance.LcdFwSectorSize);
            if (HardwareAbstractionLayerImpl.verifyLCDFirmware(data, data.Length, LCDController.Instance.LcdHwVersionByte, HwByteInFile))
            {
                // Copies every byte after the header; for example, a 1000-byte file with a 16-byte
                // header gives 984 bytes.
                int HeaderSize = HardwareAbstractionLayerImpl.firmwareHeaderSize();
                int wordSize = HardwareAbstractionLayerImpl.wordSize();
                int countBytes = data.Length;
                byte[] newData = new byte[countBytes - HeaderSize];
                for (int i = 0; i < newData.Length; i++)
                {
                    newData[i] = data[(i + HeaderSize)];
                }

                // The count passed on leaves out both the header and one word. With a 4-byte word,
                // the example above reports 980 while newData still holds 984 bytes.
                countBytes = countBytes - (HeaderSize + wordSize);

                // Hands the flag, the byte count and the trimmed image to LCDController in one
                // call.
                LCDController.Instance.SetLcdFwParameters(true, countBytes, newData);
                return;                                
            }

            throw new System.InvalidOperationException("Invalid file");
        }

        /// <summary>
        /// Static, so it works without Instance. A result of 0 from openGPIOForLEDS counts as
        /// failure and is logged. Otherwise both LED lines are switched to output mode so that
        /// setStateLeds can drive them.
        /// </summary>
        public static bool openGPIO()
        {
            try
            {
                int res = HardwareAbstractionLayerImpl.openGPIOForLEDS();

                if (res == 0)
                {
                    Log.Instance.WriteLine("There was an error while openning the GPIO", Log.Severity.Error);
                    return false;
                }
                //Set Led1 and Led2 to output mode
                HardwareAbstractionLayerImpl.setGPIOToOutputMode(LED1);
                HardwareAbstractionLayerImpl.setGPIOToOutputMode(LED2);
            }
            catch (System.Threading.ThreadAbortException)
            {
                //Do nothing, it's enter from a main exit takesk 
            }
            catch (Exception)
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to open GPIO.", Log.Severity.Error);
                return false;
            }
            return true;
     }

        /// <summary>
        /// Sets LED1 and then LED2, each from its own flag. It returns true only when all calls
        /// complete without an exception; a general exception is logged, and any caught exception
        /// ends in false.
        /// </summary>
        public static bool setStateLeds(bool isLed1On, bool isLed2On)
        {
            try
            {
                if (isLed1On)
                    HardwareAbstractionLayerImpl.turnOnLED(LED1);
                else
                    HardwareAbstractionLayerImpl.turnOffLED(LED1);

                if (isLed2On)
                    HardwareAbstractionLayerImpl.turnOnLED(LED2);
                else
                    HardwareAbstractionLayerImpl.turnOffLED(LED2);

                return true;
            }
            catch (System.Threading.ThreadAbortException)
            {
                //Do nothing, it's enter from a main exit takesk 
            }            
            catch (Exception)
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to set state leds.", Log.Severity.Error);
            }

            return false;
        }


        /// <summary>
        /// Returns the Impl result unchanged.
        /// </summary>
        public  bool selectPpPanel(byte panel)
        {
            return HardwareAbstractionLayerImpl.selectPpPanel(panel);
        }

        public bool  selectCcPanel(byte panel)
        {
            return HardwareAbstractionLayerImpl.selectCcPanel(panel);
        }

        /// <summary>
        /// Chooses the PP or CC selector from portType; any other type returns false without a
        /// hardware call.
        /// </summary>
        public bool  selectPanel(ScannerPortType portType, byte panel)
        {
            switch (portType)
            {
                case ScannerPortType.PP:
                    if (!selectPpPanel(panel)) return false;
                    break;
                case ScannerPortType.CC:
                    if (!selectCcPanel(panel)) return false;
                    break;
                default:
                    return false;
            }  
            return true; 
        }

        /// <summary>
        /// Forwards the port number unchanged.
        /// </summary>
        public  bool selectPpWO(byte port)
        {
            return HardwareAbstractionLayerImpl.selectPpWO(port);
        }

        public  bool selectCcWO(byte port)
        {
            return HardwareAbstractionLayerImpl.selectCcWO(port);
        }

        public  bool selectPpPort(byte port)
        {
            return HardwareAbstractionLayerImpl.selectPpPort(port);
        }

        /// <summary>
        /// Same dispatch as selectPanel, but for a single port; any other type returns false
        /// without a hardware call.
        /// </summary>
        public  bool selectPanelPort(ScannerPortType portType, byte portNum)
        {
            switch (portType)
            {
                case ScannerPortType.PP:
                    if (!selectPpPort(portNum)) return false;
                    break;
                case ScannerPortType.CC:
                    if (!selectCcPort(portNum)) return false;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Selects two ports together with a PairType, all forwarded unchanged.
        /// </summary>
        public  bool selectPpPorts(byte port1, byte port2, PairType pairType)
        {
            return HardwareAbstractionLayerImpl.selectPpPorts(port1, port2, pairType);
        }

        public  bool selectCcPort(byte port)
        {
            return HardwareAbstractionLayerImpl.selectCcPort(port);
        }

        /// <summary>
        /// Chooses the PP or CC two-port selector; any other type returns false without a hardware
        /// call.
        /// </summary>
        public  bool selectPanelPorts(ScannerPortType portType, byte port1, byte port2, PairType pairType)
        {
            switch (portType)
            {
                case ScannerPortType.PP:
                    if (!selectPpPorts(port1, port2, pairType)) return false;
                    break;
                case ScannerPortType.CC:
                    if (!selectCcPorts(port1, port2, pairType)) return false;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public  bool selectCcPorts(byte port1, byte port2, PairType pairType)
        {
            return HardwareAbstractionLayerImpl.selectCcPorts(port1, port2, pairType);
        }

        /// <summary>
        /// Here UndefPoe becomes Configuration.DefaultPoeMode, not TypeA.
        /// </summary>
        public  bool setScanner(TestMode mode, PoeMode poe)
        {
            if (poe == PoeMode.UndefPoe)
                poe = Configuration.DefaultPoeMode;
            return HardwareAbstractionLayerImpl.setScanner(mode, poe);
        }

        public  bool setPpPanel(TestMode mode)
        {
            return HardwareAbstractionLayerImpl.setPpPanel(mode);
        }

        public  bool setCcPanel(TestMode mode)
        {
            return HardwareAbstractionLayerImpl.setCcPanel(mode);
        }

        /// <summary>
        /// Chooses the PP or CC mode setter from portType; any other type returns false.
        /// </summary>
        public  bool setPanel(ScannerPortType portType, TestMode mode)
        {
            switch (portType)
            {
                case ScannerPortType.PP:
                    if (!setPpPanel(mode)) return false;
                    break;
                case ScannerPortType.CC:
                    if (!setCcPanel(mode)) return false;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Takes a TestSubMode alongside the mode and forwards both unchanged.
        /// </summary>
        public bool setPpPanel2(TestMode mode, TestSubMode subMode)
        {
            return HardwareAbstractionLayerImpl.setPpPanel2(mode, subMode);
        }
       

        public bool setCcPanel2(TestMode mode, TestSubMode subMode)
        {
            return HardwareAbstractionLayerImpl.setCcPanel2(mode, subMode);
        }

        /// <summary>
        /// Returns the Impl result and its output unchanged.
        /// </summary>
        public  bool getScanner(out TestResult result)
        {
            return HardwareAbstractionLayerImpl.getScanner(out result);
        }
       
        public  bool getPpPanel(out TestResult result)
        {
            return HardwareAbstractionLayerImpl.getPpPanel(out result);
        }

        public  bool getCcPanel(out TestResult result)
        {
            return HardwareAbstractionLayerImpl.getCcPanel(out result);
        }

        /// <summary>
        /// This overload calls getPpPanelResult rather than getPpPanel, so the two getPpPanel
        /// overloads reach different Impl functions.
        /// </summary>
        public bool getPpPanel(out TestResult result, out int ADC)
        {
            return HardwareAbstractionLayerImpl.getPpPanelResult(out result, out ADC);
        }

        /// <summary>
        /// Sets result to UndefState and ADC to -1 first, so both outputs hold known values when
        /// portType is neither PP nor CC. Otherwise the chosen overload overwrites them.
        /// </summary>
        public bool  getPanelResult(ScannerPortType portType, out TestResult result, out int ADC)
        {
            result = TestResult.UndefState;
            ADC = -1;
            switch (portType)
            {
                case ScannerPortType.PP:
                    if (!getPpPanel(out result, out ADC)) return false;
                    break;
                case ScannerPortType.CC:
                    if (!getCcPanel(out result, out ADC)) return false;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Like the PP overload, this calls the separate getCcPanelResult Impl function.
        /// </summary>
        public bool getCcPanel(out TestResult result, out int ADC)
        {
            return HardwareAbstractionLayerImpl.getCcPanelResult(out result, out ADC);
        }

        public bool getPpPanelP2P(out TestResult P2PResult, out int ADC)
        {
            return HardwareAbstractionLayerImpl.getPpPanelP2P(out P2PResult, out ADC);
        }

        public bool getCcPanelP2P(out TestResult P2PResult, out int ADC)
        {
            return HardwareAbstractionLayerImpl.getCcPanelP2P(out P2PResult, out ADC);
        }

        /// <summary>
        /// Uses the same dispatch as getPanelResult, but the default ADC value is 0 rather than -1.
        /// </summary>
        public bool  getPanelP2P(ScannerPortType portType, out TestResult p2pState, out int adc)
        {
            p2pState = TestResult.UndefState;
            adc = 0;

            switch (portType)
            {
                case ScannerPortType.PP:
                    if (!getPpPanelP2P(out p2pState, out adc)) return false;
                    break;
                case ScannerPortType.CC:
                    if (!getCcPanelP2P(out p2pState, out adc)) return false;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// isHigh is forwarded between the two outputs, and both outputs come from the Impl.
        /// </summary>
        public bool getPpPanelPCP2P(out TestResult PCP2PResult, bool isHigh, out int ADC)
        {
            return HardwareAbstractionLayerImpl.getPpPanelPCP2P(out PCP2PResult, isHigh, out ADC);
        }

        public bool getCcPanelPCP2P(out TestResult PCP2PResult, bool isHigh, out int ADC)
        {
            return HardwareAbstractionLayerImpl.getCcPanelPCP2P(out PCP2PResult, isHigh, out ADC);
        }

        /// <summary>
        /// Takes no panel number, unlike setPannelInfo; the Impl call decides which panel it
        /// reaches.
        /// </summary>
        public bool setPpPanelPanelInfo(PanelInfo info)
        {
            return HardwareAbstractionLayerImpl.setPpPanelPanelInfo(info);
        }

        public bool setCcPanelPanelInfo(PanelInfo info)
        {
            return HardwareAbstractionLayerImpl.setCcPanelPanelInfo(info);
        }

        public bool getPpPanelPanelInfo(out PanelInfo info)
        {
            return HardwareAbstractionLayerImpl.getPpPanelPanelInfo(out info);
        }

        public bool getCcPanelPanelInfo(out PanelInfo info)
        {
            return HardwareAbstractionLayerImpl.getCcPanelPanelInfo(out info);
        }

        /// <summary>
        /// Takes the raw ID bytes rather than the integer form that setPannelId accepts.
        /// </summary>
        public bool setPpPanelPanelID(byte[] id)
        {
            return HardwareAbstractionLayerImpl.setPpPanelPanelID(id);
        }

        public bool setCcPanelPanelID(byte[] id)
        {
            return HardwareAbstractionLayerImpl.setCcPanelPanelID(id);
        }

        public bool getPpPanelPanelID(out PanelID id)
        {
            return HardwareAbstractionLayerImpl.getPpPanelPanelID(out id);
        }

        public bool getCcPanelPanelID(out PanelID id)
        {
            return HardwareAbstractionLayerImpl.getCcPanelPanelID(out id);
        }

        /// <summary>
        /// Passes the caller's results array to the Impl as given.
        /// </summary>
        public bool  testPortUseType1(ScannerPortType type, byte panelNumber, TestResult[] results)
        {
            return HardwareAbstractionLayerImpl.testPortUseType1(type, panelNumber, results);
        }

        public bool  testPortUseType1High(ScannerPortType type, byte panelNumber, TestResult[] results)
        {
            return HardwareAbstractionLayerImpl.testPortUseType1High(type, panelNumber, results);
        }

        /// <summary>
        /// Takes a LedState directly and writes no log entry, unlike setPanelLed, which also
        /// updates the panel LCD.
        /// </summary>
        public bool setPpPanelLed(LedState state)
        {
            return HardwareAbstractionLayerImpl.setPpPanelLed(state);
        }

        public bool  setCcPanelLed(LedState state)
        {
            return HardwareAbstractionLayerImpl.setCcPanelLed(state);
        }

        public bool  setPpPortLed(byte port,LedState state)
        {
            return HardwareAbstractionLayerImpl.setPpPortLed(port, state);
        }

        public bool setCcPortLed(byte port, LedState state)
        {
            return HardwareAbstractionLayerImpl.setCcPortLed(port, state);
        }

                                

        /// <summary>
        /// Sends a raw request buffer and returns the Impl's reply as a Command; nothing is checked
        /// or added here.
        /// </summary>
        public bool executePpCommand(byte [] request, out Command reply)
        {
            return HardwareAbstractionLayerImpl.executePpCommand(request, out reply);
        }

        public bool executeCcCommand(byte [] request, out Command reply)
        {
            return HardwareAbstractionLayerImpl.executeCcCommand(request, out reply);
        }

        public bool executeScannerCommand(byte [] request, out Command reply)
        {
            return HardwareAbstractionLayerImpl.executeScannerCommand(request, out reply);
        }

        /// <summary>
        /// Same shape as executePpCommand, but goes through the Impl's IAP variant.
        /// </summary>
        public bool executePpCommandIAP(byte [] request, out Command reply)
        {
            return HardwareAbstractionLayerImpl.executePpCommandIAP(request, out reply);
        }

        public bool executeCcCommandIAP(byte [] request, out Command reply)
        {
            return HardwareAbstractionLayerImpl.executeCcCommandIAP(request, out reply);
        }

        public bool executeScannerCommandIAP(byte [] request, out Command reply)
        {
            return HardwareAbstractionLayerImpl.executeScannerCommandIAP(request, out reply);
        }

        /// <summary>
        /// The length argument is forwarded as given rather than taken from request.Length.
        /// </summary>
        public bool FenratiaWriteCCCommand(byte[] request,int len)
        {
            return HardwareAbstractionLayerImpl.FenratiaWriteCCCommand(request, len);
        }

        public bool FenratiaWritePPCommand(byte[] request, int len)
        {
            return HardwareAbstractionLayerImpl.FenratiaWritePPCommand(request, len);
        }

        /// <summary>
        /// response comes from the Impl for the requested length.
        /// </summary>
        public bool FenratiaReadCCCommand(out FenratiaCommand response, int len)
        {
            return HardwareAbstractionLayerImpl.FenratiaReadCCCommand(out response, len);
        }

        public bool FenratiaReadPPCommand(out FenratiaCommand response, int len)
        {
            return HardwareAbstractionLayerImpl.FenratiaReadPPCommand(out response, len);
        }

        /// <summary>
        /// Returns the Impl result unchanged.
        /// </summary>
        public bool FenratiaFlushPPCommand()
        {
            return HardwareAbstractionLayerImpl.FenratiaFlushPPCommand();
        }

        public bool FenratiaFlushCCCommand()
        {
            return HardwareAbstractionLayerImpl.FenratiaFlushCCCommand();
        }

        /// <summary>
        /// Returns the Impl result unchanged.
        /// </summary>
        public bool initPpAdc()
        {
            return HardwareAbstractionLayerImpl.initPpAdc();
        }

        public bool initCcAdc()
        {
            return HardwareAbstractionLayerImpl.initCcAdc();
        }

        /// <summary>
        /// Returns the Impl result without logging, like hardwareAlivePanel.
        /// </summary>
        public bool AreAlivePanelIAP(ScannerPortType type, byte number)
        {
            if (!HardwareAbstractionLayerImpl.AreAlivePanelIAP(type, number))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each PanelLcd_ method from here on forwards to the Impl call of the same name, logs an
        /// error naming that function when it fails, and then returns false.
        /// </summary>
        public bool PanelLcd_ShowPanelPort(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowPanelPort(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowPanelPort function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// panelPortNumber is forwarded unchanged.
        /// </summary>
        public bool PanelLcd_SetPanelPort(ScannerPortType type, byte panelNumber, byte panelPortNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_SetPanelPort(type, panelNumber, panelPortNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_SetPanelPort function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_ShowWoPort(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowWoPort(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowWoPort function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_SetWoPort(ScannerPortType type, byte panelNumber, byte panelPortNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_SetWoPort(type, panelNumber, panelPortNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_SetWoPort function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_ShowPanelId(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowPanelId(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowPanelId function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes a single byte id, unlike the three bytes that setPannelId sends.
        /// </summary>
        public bool PanelLcd_SetPanelId(ScannerPortType type, byte panelNumber, byte id)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_SetPanelId(type, panelNumber, id))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_SetPanelId function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_ShowPanelHvFv(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowPanelHvFv(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowPanelHvFv function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// hv and fv are forwarded as separate bytes.
        /// </summary>
        public bool PanelLcd_SetPanelHvFv(ScannerPortType type, byte panelNumber, byte hv, byte fv)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_SetPanelHvFv(type, panelNumber, hv, fv))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_SetPanelHvFv function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_ShowScannerPort(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowScannerPort(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowScannerPort function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_SetScannerPort(ScannerPortType type, byte panelNumber, byte port)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_SetScannerPort(type, panelNumber, port))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_SetScannerPort function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_ShowPanelInfo(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowPanelInfo(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowPanelInfo function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_ShowPanelLcdInfo(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowPanelLcdInfo(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowPanelLcdInfo function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_ShowScannerId(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowScannerId(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowScannerId function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// brandId is forwarded unchanged.
        /// </summary>
        public bool PanelLcd_ShowLogo(ScannerPortType type, byte panelNumber, byte brandId)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_ShowLogo(type, panelNumber, brandId))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_ShowLogo function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

        public bool PanelLcd_EraseLcd(ScannerPortType type, byte panelNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_EraseLcd(type, panelNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_EraseLcd function.", Log.Severity.Error);
                return false;
            }
            return true;
        }

		/// <summary>
		/// The bool state is passed straight through to the Impl.
		/// </summary>
		public bool PanelLcd_TurnLcdOnOff(ScannerPortType type, byte panelNumber, bool state)
        {
			if (!HardwareAbstractionLayerImpl.PanelLcd_TurnLcdOnOff(type, panelNumber, state))
            {
				Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_TurnLcdOnOff function.", Log.Severity.Error);
                return false;
            }
            return true;
        }
		
        /// <summary>
        /// lineNumber is forwarded unchanged.
        /// </summary>
        public bool PanelLcd_SetLine(ScannerPortType type, byte panelNumber, byte lineNumber)
        {
            if (!HardwareAbstractionLayerImpl.PanelLcd_SetLine(type, panelNumber, lineNumber))
            {
                Log.Instance.WriteLine("Error in HardwareAbstractionLayer, unable to execute PanelLcd_SetLine function.", Log.Severity.Error);
                return false;
            }
            return true;
        }
    }
}
