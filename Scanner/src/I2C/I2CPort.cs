/*
 * Wraps one static I2C device shared by all callers; each method logs a failure and reports it
 * through a null or false return instead of throwing. The expected order is prepareI2C to open
 * port "I2C2:" and set baud index 0, then setSlaveAdress to pick the target device, then
 * writeToI2C and readFromI2C, with closeI2C at the end. Every method works on the same _i2c field,
 * so the slave address set by one caller applies to the next read or write from any caller.
 */
using System;
using IOWrapper;
using Scanner.Console;

namespace Scanner.I2C
{
    class I2CPort
    {
        /// <summary>
        /// Null means the port is not open; prepareI2C sets this field and resets it to null when
        /// opening or configuring fails.
        /// </summary>
        private static IOWrapper.I2C _i2c;


        public static void closeI2C()
        {
            _i2c.Close();            
        }
        public static Byte[] readFromI2C( int numOfBytes)
        {
           
                // The buffer is allocated before the try, so a negative count throws to the caller
                // instead of being logged.
                Byte[] data = new byte[numOfBytes];
                try
                {
                    // If prepareI2C has not succeeded, _i2c is null and the resulting exception is
                    // caught below, which gives a logged error and a null result.
                    bool retVal = _i2c.Read(data, numOfBytes);
                    if (retVal == false)
                    {
                        Console.Log.Instance.WriteLine("Error in I2C: reading data", Console.Log.Severity.Error);
                        return null;
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception e)
                {
                    Console.Log.Instance.WriteLine("Error in I2C: reading data: " + e.Message.ToString(), Console.Log.Severity.Error);
                    return null;
                }
                return data;

        }
        public static Boolean writeToI2C(Byte[] input)
        {
            
                try
                {
                    // A null input fails here inside the try, so it is logged and the method
                    // returns false.
                    bool retVal = _i2c.Write(input, input.Length);
                    if (retVal == false)
                    {
                        Console.Log.Instance.WriteLine("Error in I2C: writing data", Console.Log.Severity.Error);
                        return false;
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch(Exception e)
                {
                    Console.Log.Instance.WriteLine("Error in I2C: writing data: "+e.Message.ToString(), Console.Log.Severity.Error);
                    return false;
                }
                return true;

        }
        public static Boolean prepareI2C()
        {
           
                try
                {
                    // Only the first successful call opens the port; later calls return true at
                    // once without touching the device.
                    if (_i2c == null)
                    {
                        Boolean retVal = false;
                        _i2c = new IOWrapper.I2C();
                        IntPtr handle = _i2c.Open(@"I2C2:");

                        // The open call signals failure with a handle of -1, and the field is
                        // cleared so that the next call tries again.
                        if (handle.ToInt32() == -1)
                        {
                            Console.Log.Instance.WriteLine("Error in I2C: open the I2C port.", Console.Log.Severity.Error);
                            _i2c = null;
                            return false;
                        }
                        retVal = _i2c.SetBaudIndex(0u);
                        if (retVal == false)
                        {
                            Console.Log.Instance.WriteLine("Error in I2C: set baud index.", Console.Log.Severity.Error);
                            // The port is closed before the field is cleared so that a failed
                            // setup does not leave the handle open.
                            _i2c.Close();
                            _i2c = null;
                            return false;
                        }

                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception e)
                {
                    Console.Log.Instance.WriteLine("Error in I2C: preparing I2C:" + e.Message.ToString(), Console.Log.Severity.Error);
                    _i2c = null;
                    return false;
                }
                return true;


        }
        public static Boolean setSlaveAdress(UInt32 address)
        {
           
                try
                {
                    // Returns false before touching the device when prepareI2C has not succeeded.
                    if (_i2c == null)
                    {
                        return false;
                    }
                    Boolean retVal = false;

                    retVal = _i2c.SetSlaveAddr(address);
                    if (retVal == false)
                    {
                        Console.Log.Instance.WriteLine("Error in I2C: set slave address", Console.Log.Severity.Error);

                        return false;
                    }
                    // Sub-address mode 0 is set after every address change, so each successful
                    // call leaves the device in the same mode.
                    retVal = _i2c.SetSubAddressMode(0u);
                    if (retVal == false)
                    {
                        Console.Log.Instance.WriteLine("Error in I2C: set sub address mode", Console.Log.Severity.Error);
                        return false;
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception e)
                {
                    Console.Log.Instance.WriteLine("Error in I2C: preparing I2C:" + e.Message.ToString(), Console.Log.Severity.Error);
                    return false;
                }
                return true;

        }


    }
}
