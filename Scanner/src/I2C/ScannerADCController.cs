/*
 * Reads the scanner ADC on demand over the shared I2C bus. A caller asks with RequestADCCheck,
 * which refuses while a request is already pending or the LCD is in a long test. I2CController's
 * loop then calls RunCycle while in ADC mode; it writes two setup bytes, reads two bytes and
 * stores the result in ADCValue. ADCReadIsReadyEvent is signalled after every attempt, whether it
 * succeeded or not, so a waiter should check ADCValue for -1 to detect a failure.
 */
using System;
using System.Threading;

namespace Scanner.I2C
{
    internal class ScannerADCController
    {
        public static uint ADC_I2C_ADDRESS = 0x36;

        private const byte SETUP_BYTE = 0xD2;
        private const byte CONFIG_BYTE = 0x01;
        private const int WRITE_COMMAND_LENGTH = 0x01;
        private const int READ_COMMAND_LENGTH = 0x02;

        private object _isADCRequestedLocker = new object();
        /// <summary>
        /// Pending-request flag. RequestADCCheck sets it, and it is cleared only after a successful
        /// read, so a failed attempt is retried on the next RunCycle.
        /// </summary>
        private bool _isADCRequested;
        private bool IsADCRequested
        {
            get
            {
                lock (_isADCRequestedLocker)
                    return _isADCRequested;
            }
            set
            {
                lock (_isADCRequestedLocker)
                    _isADCRequested = value;
            }
        }

        private object _adcValueLocker = new object();
        /// <summary>
        /// -1 means there is no valid reading; a valid reading lies between 0 and 1023.
        /// </summary>
        private int _adcValue = -1;
        public int ADCValue
        {
            get
            {
                lock (_adcValueLocker)
                    return _adcValue;
            }
            set
            {
                lock (_adcValueLocker)
                    _adcValue = value;
            }
        }

        public static AutoResetEvent _adcReadIsReadyEvent = new AutoResetEvent(false);
        public static AutoResetEvent ADCReadIsReadyEvent
        {
            get { return ScannerADCController._adcReadIsReadyEvent; }
            set { ScannerADCController._adcReadIsReadyEvent = value; }
        }
        

        private static ScannerADCController _instance = null;
        public static ScannerADCController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScannerADCController();
                }
                return _instance;
            }
        }

        private ScannerADCController()
        {
        }


        public bool RequestADCCheck()
        {
            if (IsADCRequested || !I2CController.Instance.isI2CAvailableForScannerADC())
                return false;
            IsADCRequested = true;
            return true;
        }

        public void RunCycle()
        {
            if (IsADCRequested)
            {
                try
                {
                    //set config 
                    if (!writeCommand(SETUP_BYTE))
                    {
                        Scanner.Console.Log.Instance.WriteLine("Error in I2C: Scanner ADC Setup failed", Console.Log.Severity.Error);
                        return;
                    }
                    //set config 
                    if (!writeCommand(CONFIG_BYTE))
                    {
                        Scanner.Console.Log.Instance.WriteLine("Error in I2C: Scanner ADC Configuration failed", Console.Log.Severity.Error);
                        return;
                    }

                    // Cleared first so the previous reading is not left in place while this one is
                    // taken. On failure readADC returns -1, which leaves ADCValue at -1.
                    ADCValue = -1;
                    ADCValue = readADC();
                    if (ADCValue < 0)
                    {
                        Scanner.Console.Log.Instance.WriteLine("Error in I2C: Scanner ADC read failed", Console.Log.Severity.Error);
                        return;
                    }

                    IsADCRequested = false;
                }
                catch (Exception)
                {
                    Scanner.Console.Log.Instance.WriteLine("Error in I2C: Scanner ADC failed", Console.Log.Severity.Error);
                }
                finally
                {
                    // Runs even after the early returns and after the catch above, so a waiting
                    // thread is woken on every attempt.
                    ADCReadIsReadyEvent.Set();
                }
            }
        }

        private static bool writeCommand(byte input)
        {

            byte[] inputByteArray = { input };
            if (!I2CController.Instance.writeData(inputByteArray))
                return false;
            return true;

        }

        private static int readADC()
        {
            byte[] outputByteArray = I2CController.Instance.readData(READ_COMMAND_LENGTH);
            if (outputByteArray == null)
                return -1;

            // Builds a big-endian 32-bit integer from the low two bits of the first byte and all
            // of the second byte, which gives a 10-bit value. For example, bytes 0xFE, 0x10 give
            // 0x02 and 0x10, so the result is 0x0210 = 528.
            byte[] converted_output = new byte[4];
            converted_output[0] = 0x00;
            converted_output[1] = 0x00;
            byte mask = 0x03;
            converted_output[2] = (byte)(outputByteArray[0] & mask);
            converted_output[3] = outputByteArray[1];
            // BitConverter reads bytes in machine order, so on little-endian machines the
            // big-endian array is reversed first.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(converted_output);
            return BitConverter.ToInt32(converted_output, 0);
        }

    }
}
