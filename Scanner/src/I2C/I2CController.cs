/*
 * Owns the one I2C bus that the LCD and the scanner ADC share, and uses a mode to choose the slave
 * address and which controller's cycle runs. Run must be started first: it retries prepareI2C
 * until it succeeds, selects LCD mode, then loops forever, running one LCD or ADC cycle per pass
 * according to the current mode. EnableScanerADC switches the mode from outside. The ADC side asks
 * isI2CAvailableForScannerADC before it requests a read. The mode and the LCD-cycle flag each have
 * their own lock because different threads read and write them.
 */
using System;
using Scanner.Console;

namespace Scanner.I2C
{
    class I2CController
    {

        private static I2CController _instance;
        public enum Mode
        {
            ScannerADC,
            LCD,
            Undefined
        };
        private object _isLCDCycleLocker = new object();
        /// <summary>
        /// True only while Run is inside LCDController.RunCycle, so other code can tell that the
        /// LCD is using the bus.
        /// </summary>
        private bool _isLCDCycle = false;
        public static I2CController Instance
        {
            get 
            {
                if (_instance == null)
                    _instance = new I2CController();
                return _instance;
            }
        }


        public bool IsLCDCycle
        {
          get
          {
              lock (_isLCDCycleLocker)
                  return _isLCDCycle;
          }
        }

        private bool SetLCDCycle
        {
            set 
            {
                lock (_isLCDCycleLocker)
                    _isLCDCycle = value;
            }
        }

        private Mode _i2cMode = Mode.Undefined;
        private Object _i2cModeLocker = new object();
        public Mode I2cMode
        {
            get
            {
                lock (_i2cModeLocker)
                    return _i2cMode;
            }
            // Changing the mode points the port at the new slave address. Assigning the current
            // mode again does nothing, and Undefined changes no address.
            private set
            {
                lock (_i2cModeLocker)
                {

                    if (_i2cMode == value)
                        return;
                    _i2cMode = value;
                    Log.Instance.WriteLine("I2C Mode changed to " + _i2cMode.ToString(), Log.Severity.Trace);
                    switch (_i2cMode)
                    {
                        case Mode.ScannerADC:
                            I2CPort.setSlaveAdress(ScannerADCController.ADC_I2C_ADDRESS);
                            break;
                        case Mode.LCD:
                            I2CPort.setSlaveAdress(LCDController.LCD_I2C_ADDRESS);
                            break;
                    }
                }
            }
        }

        internal void EnableScanerADC(bool enabled)
        {
            if(enabled)
                I2cMode = Mode.ScannerADC;
            else
                I2cMode = Mode.LCD;
        }

        private I2CController()
        {
        }


        public void Run()
        {
            // The empty body keeps calling prepareI2C until it returns true, so Run blocks here
            // until the port opens.
            for (bool result = false; result == false; result = I2CPort.prepareI2C())
            {
            }
            I2cMode = Mode.LCD;
            while (true)
            {
                if (I2cMode == Mode.LCD)
                {
                    SetLCDCycle = true;
                    LCDController.Instance.RunCycle();
                    SetLCDCycle = false;
                }
                if (I2cMode == Mode.ScannerADC)
                    ScannerADCController.Instance.RunCycle();
            }
        }

        public static void Stop()
        {
            I2CPort.closeI2C();
        }

        public Byte[] readData(Int32 numOfBytes)
        {
            return I2CPort.readFromI2C(numOfBytes);
        }

        public bool writeData(Byte[] input)
        {
            return I2CPort.writeToI2C(input);
        }

        public bool isI2CAvailableForScannerADC()
        {
            return !LCDController.Instance.IsLongTestInProgress;
        }
    }
}
